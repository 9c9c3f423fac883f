/*
 * Builds a wall segment from door or window prefab copies whose frame and split body are scaled
 * and placed separately. When the asset bundle reports it is created, any placeholder copies are
 * destroyed, the split parts are measured, and Build runs. _Build keeps one copy per core prefab
 * slot and copies rotation, scale and position into each copy by index from the
 * Core_SubDoorWinPrefabWall lists. Bundle ids containing "_splitsection" hold Frame and Splitbody
 * at the prefab root; other prefabs hold them under a "splitsection" child.
 */
using Dranonor;
using TorveLin;
using UnityEngine;
using System.Collections.Generic;

namespace GallaTo
{
public class SubDoorWinPrefabWall : SubPrefabWall
{
	private Vector3 frameSize;
	private Vector3 bodySize;
	private GameObject frameObj;
	private GameObject bodyObj;

	public SubDoorWinPrefabWall():base()
	{
	}

	public override string Cls
	{
		get{ return "SubDoorWinPrefabWall";}
	}

	public override int ClsID
	{
		get{ return ObjectFactory.CLSID_SUBDOORWINPREFABWALL;}
	}

	protected override void BundleCallback(BundleState state, float prog, string msg)
	{
        // Unity's overloaded equality makes a destroyed component compare equal to null, so a
        // callback that arrives after destruction does nothing.
        if (this == null)
        {
            return;
        }

		if (state == BundleState.Progress)
		{
        }

		if (state == BundleState.Created)
		{
			// dumpObject marks that placeholders stood in for the unloaded bundle. They are
			// destroyed and the list is emptied so that Build makes fresh copies of the real
			// prefab.
			if (dumpObject)
			{
				for (int i = 0; i < mWallObjList.Count; i++)
				{
					Object.Destroy(mWallObjList[i]);
				}
				mWallObjList.Clear();
				dumpObject = null;
			}

			SetupPrefabObject();

			InitSplitObjSize();
			
			BuildAboutDoorOrWinsInfo();
			Build();
			// The select cube is shown while the bundle loads (see CalSelectCubeInfo) and hidden
			// once the real geometry is built.
			mSelectCube.GetComponent<Renderer>().enabled = false;
		}

		if (state == BundleState.Error)
		{
			Color color = Color.red;
			color.a = 0.15f + prog * 0.75f;
		}
    }

    /// <summary>
    /// Sizes the select cube from the measured split body depth, not the bundle size that
    /// SubPrefabWall uses. A body thinner than 0.5 gets a fixed depth of 0.5 and 1.1 times the wall
    /// height, e.g. depth 0.3 gives 0.5. Otherwise the depth is 1.2 times the body depth, e.g. 0.6
    /// gives 0.72.
    /// </summary>
    public override void CalSelectCubeInfo()
    {
		float height;
		if (bodySize.z < 0.5f)
		{
			height = bodySize.y * 1.1f;
			mSelectCube.transform.localScale = new Vector3(Length, Height * 1.1f, 0.5f);
		}
		else
		{
			height = mBundleObj.size.y;
			mSelectCube.transform.localScale = new Vector3(Length, Height, bodySize.z * 1.2f);
		}
		
        // Crossing the wall direction with up gives the horizontal normal. LookRotation points the
        // cube's forward along that normal, so its local x runs along the wall. A vertical or zero
        // direction crosses to zero, and in that case the identity rotation is kept.
        Vector3 dir = Vector3.Cross(GetDirection(), Vector3.up);
        dir.Normalize();

        Quaternion rotate = Quaternion.identity;
        if (!dir.Equals(Vector3.zero))
        {
            rotate = Quaternion.LookRotation(dir, Vector3.up);
        }

        mSelectCube.transform.localRotation = rotate;

		Vector3 offset = GetCenter();
		// Unlike SubPrefabWall, the cube centre includes Suspend, so it follows a raised door or
		// window.
		offset.y = Suspend + Height / 2 + ParentObject.transform.position.y;
        mSelectCube.transform.position = offset;
		if (!mBundleObj.ready)
		{
			mSelectCube.GetComponent<Renderer>().enabled = true;
		}
    }
    
	/// <summary>
	/// Measures the frame and split body by briefly adding a BoxCollider to each "Body" child,
	/// which Unity fits to the mesh bounds. It then swaps y and z into (x, z, y) and destroys the
	/// collider. Prefabs matching neither layout leave the previous sizes in place.
	/// </summary>
	void InitSplitObjSize()
	{
		BundleObj bundleObj = Dranonor.BundleLibrary.Instance.FindBundleObj(mBundleID);
		
		if (mBundleID.IndexOf("_splitsection") != -1)
		{
			if(null != bundleObj)
			{
				frameObj = bundleObj.prefab.transform.FindChild("Frame").gameObject;
				GameObject frameBodyObj = frameObj.transform.FindChild("Body").gameObject;
				BoxCollider bc = frameBodyObj.AddComponent<BoxCollider>();
				frameSize = bc.size;
				frameSize = new Vector3(frameSize.x, frameSize.z, frameSize.y);
				Object.Destroy(bc);
				
				bodyObj = bundleObj.prefab.transform.FindChild("Splitbody").gameObject;
				GameObject bodyBodyObj = bodyObj.transform.FindChild("Body").gameObject;
				bc = bodyBodyObj.AddComponent<BoxCollider>();
				bodySize = bc.size;
				bodySize = new Vector3(bodySize.x , bodySize.z , bodySize.y);
				Object.Destroy(bc);
			}
		}
		else
		{
			// Prefabs without "_splitsection" in their id are measured only when the root has
			// exactly two children, the nested "splitsection" one among them.
			if (bundleObj.prefab.transform.childCount == 2)
			{
				Transform traSplastion = bundleObj.prefab.transform.FindChild("splitsection");
				GameObject goFrame = traSplastion.FindChild("Frame").gameObject;
				
				frameObj = goFrame.gameObject;
				GameObject frameBodyObj = frameObj.transform.FindChild("Body").gameObject;
				BoxCollider bc = frameBodyObj.AddComponent<BoxCollider>();
				frameSize = bc.size;
				frameSize = new Vector3(frameSize.x, frameSize.z, frameSize.y);
				Object.Destroy(bc);
				
				GameObject goBody = traSplastion.FindChild("Splitbody").gameObject;
				
				bodyObj = goBody.gameObject;
				GameObject bodyBodyObj =  bodyObj.transform.FindChild("Body").gameObject;
				bc = bodyBodyObj.AddComponent<BoxCollider>();
				bodySize = bc.size;
				bodySize = new Vector3(bodySize.x , bodySize.z , bodySize.y);
				Object.Destroy(bc);
			}
		}
	}

	/// <summary>
	/// Returns the split body in either layout. A missing "Splitbody" child makes the lookup
	/// throw.
	/// </summary>
	public GameObject GetBodyObj(GameObject parent)
	{
		Transform tra = parent.transform.FindChild("splitsection");
		if (tra != null)
		{
			return tra.FindChild("Splitbody").gameObject; 
		}
		return parent.transform.FindChild("Splitbody").gameObject; 
	}

    /// <summary>
    /// Appends addObjNum copies to mWallObjList, so list index i matches slot i of the core lists
    /// read in _Build. When the bundle is ready each entry is a full copy of the prefab; otherwise
    /// a placeholder from GetDumpObject is used.
    /// </summary>
    protected override void IncreaseWallObjList(int addObjNum)
    {
        for (int i = 0; i < addObjNum; i++)
        {
            GameObject obj = null;
            if (mBundleObj.ready)
            {

				//因为分段模型，删除Body Inactive的BoxCollider，就不能选到模型本生
				//所以，直接Instant 出来模型，把Body直接删除
				obj = GameObject.Instantiate(mBundleObj.prefab, StartCorner.Position, Quaternion.identity) as GameObject;
				//处理分段门和窗的Body物体的碰撞盒，因为BundleObj.prefab没法直接移除碰撞盒
				if (BundleID.IndexOf("_splitsection") == -1)
				{
					GameObject bodyObj = obj.transform.FindChild("Body").gameObject;
					Object.Destroy(bodyObj);
					GameObject splitSectionObj = obj.transform.FindChild("splitsection").gameObject;
					splitSectionObj.SetActive(true);
				}

				//移除碰撞盒
				BoxCollider[] bcs = obj.GetComponentsInChildren<BoxCollider>();
				// Destroy is deferred to the end of the frame, so these colliders still exist for
				// the rest of this call.
				for (int j = 0; j < bcs.Length; j ++)
				{
			 		Object.Destroy(bcs[j]);
				}
            }
            else
            {
                obj = GetDumpObject(mBundleObj);
            }

            obj.name = "SubWall";
            // The layer switches between Default and Ignore Raycast, so raycasts hit the copy only
            // while picking is enabled.
            if (isPickEnabled)
            {
                obj.layer = LayerMask.NameToLayer("Default");
            }
            else
            {
                obj.layer = LayerMask.NameToLayer("Ignore Raycast");
            }

            obj.transform.parent = mPrefabWalls;
			//分段模型的Y值是浮点型，后面通过GetLocalYAsix就能一直显示
			//所以为了在射线打到门窗边缘的时候不弹回去，在这里把Y轴置0
			Util.KeepLocalYAxisIsZero(obj);
            mWallObjList.Add(obj);
        }
    }

	/// <summary>
	/// Mirrors GetBodyObj for the "Frame" child in either layout; a missing "Frame" makes the
	/// lookup throw.
	/// </summary>
	public GameObject GetFrameObj(GameObject parent)
	{
		Transform traFrame = parent.transform.FindChild("splitsection");
		if (traFrame != null)
		{
			return traFrame.FindChild("Frame").gameObject; 
		}
		
		return parent.transform.FindChild("Frame").gameObject; 
	}

    protected override void _Build()
    {
		if (mWallObjList == null)
		{
			mWallObjList = new List<GameObject>();
		}
		
		GetBundleObj(mBundleID);
		
		// Returns before touching any copy while the bundle is unloaded or reports a zero size, so
		// existing copies keep their last layout.
		if (!mBundleObj.ready || mBundleObj.size.Equals(Vector3.zero))
		{
			return;
		}
		
		// The copy count follows coreWall.PrefabNum. With 3 copies and PrefabNum 5, two are added;
		// with PrefabNum 1, two are removed.
		int prefabCount = coreWall.PrefabNum;
		if (prefabCount > mWallObjList.Count)
		{
			IncreaseWallObjList(prefabCount - mWallObjList.Count);
		}
		else if (prefabCount < mWallObjList.Count)
		{
			DecreaseWallObjList(mWallObjList.Count - prefabCount);
		}

        Core_SubDoorWinPrefabWall subPrefab = coreWall as Core_SubDoorWinPrefabWall;
		// Each index i reads slot i of every core list, so each list must hold at least PrefabNum
		// entries. Frame and body scales are local, but their positions are set in world space.
		for (int i = 0; i < mWallObjList.Count; i++)
		{
            GameObject obj = mWallObjList[i];
			
			GameObject bodyObj = GetBodyObj(obj);
			GameObject frameObj = GetFrameObj(obj);
			
            obj.transform.localRotation = subPrefab.PrefabObjRotList[i];
			if (mBundleObj.ready)
			{
                if (bodyObj != null)
                {
                    bodyObj.transform.localScale = subPrefab.SplitBodyObjScaleList[i];
                    frameObj.transform.localScale = subPrefab.FrameObjScaleList[i];
                    frameObj.transform.position = subPrefab.FrameObjPosList[i];
                    bodyObj.transform.position = subPrefab.SplitBodyObjPosList[i];
                }
                else
                {
                    obj.transform.localScale = subPrefab.PrefabObjScaleList[i];
                }
			}
			Util.KeepLocalYAxisIsZero(obj);//修改父节点位置后，重新设一下 Y轴位置!
		}
		
	}

}
}
