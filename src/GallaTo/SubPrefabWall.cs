/*
 * A prefab wall that lives inside a parent Wall rather than directly on a floor plan. On parenting
 * it joins the wall's subWallList under subWallRoot, and Clear undoes that and detaches it from
 * its corners. Build runs the base build, _Build, select cube sizing and visibility in that order.
 * Selection is forwarded to the parent wall.
 */
using UnityEngine;
using LitJson;
using System.Collections.Generic;
using Dranonor;

namespace GallaTo
{
    public class SubPrefabWall : PrefabWall
    {
		public SubPrefabWall():base()
		{
		}

		public override string Cls
		{
			get{ return "SubPrefabWall";}
		}
		
		public override int ClsID
		{
			get{ return ObjectFactory.CLSID_SUBPREFABWALL;}
		}
	
        protected override void NotifyParentChanged()
        {
			// parentObject must be a Wall, because it serves both as the registry and as the
			// transform parent.
			Wall wall = parentObject as Wall;
			wall.subWallList.Add(this);
			transform.parent = wall.subWallRoot;
			Util.KeepLocalYAxisIsZero(gameObject);
        }

        public override void Build()
        {
			BaseBuild();
			_Build();
			CalSelectCubeInfo();
			ShowWithSaveStatus(IsShowStatus);
			BuildAfterCallback();
        }
		
        public override void CalSelectCubeInfo()
        {
			float height;
			// Bundles shallower than 0.5 get a fixed cube depth of 0.5; deeper ones get 1.2 times
			// the bundle depth, e.g. 1.0 becomes 1.2.
			if (mBundleObj.size.z < 0.5f)
			{
				height = mBundleObj.size.y * 1.1f;
				mSelectCube.transform.localScale = new Vector3(Length, Height * 1.1f, 0.5f);
			}
			else
			{
				height = mBundleObj.size.y;
				mSelectCube.transform.localScale = new Vector3(Length, Height, mBundleObj.size.z * 1.2f);
			}

            Vector3 dir = Vector3.Cross(GetDirection(), Vector3.up);
            dir.Normalize();

            Quaternion rotate = Quaternion.identity;
            if (!dir.Equals(Vector3.zero))
            {
                rotate = Quaternion.LookRotation(dir, Vector3.up);
            }

            mSelectCube.transform.localRotation = rotate;

			Vector3 offset = GetCenter();
			// The cube is centred Height/2 above the parent, without Suspend.
			offset.y = Height / 2 + ParentObject.transform.position.y;
            mSelectCube.transform.position = offset;
        }

        public override void Clear()
        {
			ClearBeforeCallback();
            // Detaches from each corner and destroys a corner whose Walls list is then empty.
            // Walls leaves out sub prefab and sub straight walls, so only other kinds of wall keep
            // a corner alive here.
            if (StartCorner)
            {
                StartCorner.RemoveWall(this);
                if (StartCorner.Walls.Count == 0)
                {
                    ObjectManager.Instance.DestroyObject(StartCorner);
                }
            }

            if (EndCorner)
            {
                EndCorner.RemoveWall(this);
                if (EndCorner.Walls.Count == 0)
                {
                    ObjectManager.Instance.DestroyObject(EndCorner);
                }
            }

			Wall wall = parentObject as Wall;
			wall.subWallList.Remove(this);
        	transform.parent = null;
        }

        public override void OnSelect()
        {
            parentObject.OnSelect();
        }
        

        public override void OnDeselect()
        {
            parentObject.OnDeselect();
        }
    }
}
