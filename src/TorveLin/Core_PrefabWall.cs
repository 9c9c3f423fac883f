/*
 * Lays a wall out as a row of copies of one bundle prefab, computing each copy's world and
 * wall-local position, rotation and scale along the segment from StartCorner. Assigning BundleID
 * pulls the bundle's size and prefab from BundleLibrary, and Height and Thick are kept as ratios
 * of that size, so the bundle must be known before a height becomes a ratio. Build fills four
 * parallel PrefabObj lists and trims the last copy to fit the wall length.
 * InitSimpleCornersAndWalls splits the wall at its sorted doors and windows into sub walls between
 * sub corners, and BuildHeadAndFootWall adds pieces below and above each opening, each set up by
 * copying this wall's decorate parameters.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using Create_WallCorner = TorveLin.Core_WallCorner;

namespace TorveLin
{
	public class Core_PrefabWall : Core_Wall
	{
		public UnityEngine.Transform mCore_PrefabWalls;

		protected GameObject realObject = null;
		protected GameObject dumpObject = null;
		protected Material dumpMaterial = null;
		protected Vector3[] mBasePoints = null;
		protected Vector3[] mSelfPathPoints = new Vector3[2];
		private float mOrignalHeight = -1;
		protected string mBundleID = null;
		protected Vector3 bundleSize = Vector3.zero;
		protected GameObject bundlePrefab = null;
		protected float mPrefabLen = 1;
		protected float mHeightRatio = 1;
		protected float mThickRatio = 1;
		/// <summary>
		/// Count of prefab copies from the last _Build; the four lists below hold one entry per
		/// copy, with index i in each describing the same copy.
		/// </summary>
		public int PrefabNum = 0;
		public List<Vector3> PrefabObjPosList = new List<Vector3>();
		public List<Vector3> PrefabObjLocalPosList = new List<Vector3>();
		public List<Quaternion> PrefabObjRotList = new List<Quaternion>();
		public List<Vector3> PrefabObjScaleList = new List<Vector3>();

		public Core_PrefabWall ()
		{
			Thick = Core_Wall.DefaultThick;
			// -1 marks the height as unset, so the Height setter stores it without touching
			// HeightRatio.
			Height = -1;
		}

		public Vector3 BundleSize
		{
			get
			{
				return bundleSize;
			}
			set
			{
				bundleSize  = value;
			}
		}

		/// <summary>
		/// The prefab.
		/// </summary>
		public GameObject BundlePrefab
		{
			get
			{
				return bundlePrefab;
			}
			set
			{
				bundlePrefab = value;
			}
		}

		public virtual string BundleID
		{
			get
			{
				return mBundleID;
			}
			set
			{
				mBundleID = value;
				// A new ID replaces both the size and the prefab, and later Height and Thick
				// assignments are converted against this size.
				BundleSize = BundleLibrary.Instance.GetBundleSize(mBundleID);
				BundlePrefab = BundleLibrary.Instance.GetBundlePrefab(mBundleID);
			}
		}

		public float HeightRatio
		{
			get
			{
				return mHeightRatio;
			}
			set
			{
				mHeightRatio = value;

			}
		}

		public float ThickRatio
		{
			get{
				return mThickRatio;
			}
			set{
				mThickRatio = value;
				if(mThickRatio < 0.01f)
				{
					Debug.Log ("2222222");
				}

			}
		}

		public override float Height{
			get
			{
				return BundleSize.y * HeightRatio;
			}
			set
			{
				height = value;
				if(BundleSize != Vector3.zero && height != -1)
				{
					// Example: BundleSize.y 3 and height 2.4 give HeightRatio 0.8, and the getter
					// returns 3 × 0.8; with no bundle size or a -1 height only the raw field is
					// stored.
					HeightRatio = height / BundleSize.y;
				}
			}
		}

		public override float Thick
		{
			get
			{
				return BundleSize.z * ThickRatio;
			}
			set
			{
				thick = value;
				if(BundleSize != Vector3.zero && thick != -1)
				{
					// Same conversion as Height, against the bundle's depth: z 0.2 and thick 0.1
					// give ThickRatio 0.5.
					ThickRatio = thick / BundleSize.z;
				}
			}
		}

		protected virtual void _Build()
		{
			PrefabObjPosList.Clear ();
			PrefabObjRotList.Clear ();
			PrefabObjScaleList.Clear ();
			PrefabObjLocalPosList.Clear ();

			// Without a usable bundle size the lists stay empty and PrefabNum keeps its previous
			// value.
			if(BundleSize.Equals(Vector3.zero) || BundleSize.magnitude < 0.01f){
				Debug.LogError(BundleID+" size is zero");
				return;
			}

			mPrefabLen = BundleSize.x;
			thick = BundleSize.z;
			height = BundleSize.y * HeightRatio;
			
			Vector3 direction = GetDirection();

			float totalLen = Length;
			// Example: Length 5 and piece length 2 give 2.5, truncated to 2 and rounded up to 3
			// copies, laid out over 6 units.
			float prefabNumFloat = totalLen/mPrefabLen;
			int prefabNumInt = (int)prefabNumFloat;
			int prefabNumInt2 = Mathf.CeilToInt(prefabNumFloat);

			PrefabNum = prefabNumInt2;

			float totalLen2 = prefabNumInt2*mPrefabLen;
			Vector3 lastPosition = this.StartCorner.Position + direction*totalLen2;
			// The cross product with up is the wall's horizontal normal; looking along it turns
			// local x onto the wall direction, and a vertical direction gives zero, leaving the
			// identity rotation.
			Vector3 deltaVector = Vector3.Cross(direction,Vector3.up);
			deltaVector.Normalize();
			Quaternion rotation = Quaternion.identity;
			//在两者平行的情况出此问题
			if(!deltaVector.Equals(Vector3.zero))
				rotation = Quaternion.LookRotation(deltaVector);

			float bundlehalfLen = mPrefabLen * 0.5f;
			// Shifts each copy from its start point to its center, half a piece further along the
			// wall.
			Vector3 halflocaldeltaVector = rotation * new Vector3(bundlehalfLen,0,0);

			Vector3 wallposition = this.Position;

			for (int i = 0; i < prefabNumInt2 ; i++)
			{
				// With 3 copies over 6 units, t is 0, 1/3 and 2/3, so copies start at 0, 2 and 4.
				float tempT = (float)i/(float)prefabNumInt2;
				Vector3 beginCenter = Vector3.Lerp(this.StartCorner.Position,
				                                   lastPosition,
				                                   tempT);
				Vector3 halflocalPos = halflocaldeltaVector + beginCenter;

				PrefabObjPosList.Add(halflocalPos);
				PrefabObjLocalPosList.Add(halflocalPos - wallposition);
				PrefabObjRotList.Add(rotation);
				// The y scale equals HeightRatio, since Height is BundleSize.y times that ratio.
				PrefabObjScaleList.Add(new Vector3(1,Height/BundleSize.y,1));
			}

			// Continuing the example, 0.5 × 2 leaves 1 unit: the last copy is scaled to 0.5 in x
			// and moved back 0.5, so its center goes from 5 to 4.5 and it ends exactly at 5.
			float remainLen = (prefabNumFloat - prefabNumInt) * mPrefabLen;
			float endincreaseRatio = remainLen/mPrefabLen;
			if(prefabNumInt2 > 0 && remainLen > 0)
			{
				PrefabObjScaleList[prefabNumInt2 - 1] = new Vector3(endincreaseRatio,Height/BundleSize.y,1);
				float bundlehalfLenforV2 = mPrefabLen * 0.5f;
				Vector3 halflocaldeltaVector2 = new Vector3(-bundlehalfLenforV2*(1-endincreaseRatio),0,0);
				PrefabObjPosList[prefabNumInt2-1] += rotation*halflocaldeltaVector2;
				PrefabObjLocalPosList[prefabNumInt2-1] = PrefabObjPosList[prefabNumInt2-1] - wallposition;
			}
				
		
		}

		public override void Build ()
		{
			base.Build();

			// A zero-length wall returns before _Build, so the PrefabObj lists keep what the
			// previous build left.
			if (Length == 0) {
				return;
			}
			
			_Build();
		}

		//clear wall corner and sub walls, renew begin and end walls
		public override void InitSimpleCornersAndWalls ()
		{
			//clear here
			List<Core_Wall> tempDeleteWall = new List<Core_Wall> ();
			// Each old sub wall is cleared before the lists are dropped.
			for (int i = 0; i < subWallList.Count; i++) {
				Core_Wall w = subWallList [i];
				w.Clear();
			}
			subWallList.Clear ();
			subCornerList.Clear ();

			//sort by windows
			List<Core_DoorOrWindow> dws = SortDoorOrWins ();
			// Zero-size openings are dropped; if none remain, no sub walls are created.
			dws = dws.FindAll (d => !d.Size.Equals (Vector3.zero));

			//decorate here
			WallDecorateParam param = GetDecorateParam ();

			for (int i = 0; i < dws.Count; i++) {
				Core_DoorOrWindow dw = dws [i];

				if(dw.Size.Equals(Vector3.zero))
				{
					continue;
				}


				Vector3[] positions = GetDoorOrWinStartAndEndPos (dw);
			
				// c1 marks where the opening starts and c2 where it ends, pairing positions 0 with
				// 2 and 1 with 3.
				Core_WallCorner c1 = Create_WallCorner.CreateSubWallCorner(null,positions[0],positions[2],this);
				Core_WallCorner c2 = Create_WallCorner.CreateSubWallCorner(null,positions[1],positions[3],this);
				if (i == 0)
				{
					TorveLin.Core_SubPrefabWall w1 = new TorveLin.Core_SubPrefabWall ();
					subWallList.Add (w1);
					w1.StartCorner = mStartCorner;
					w1.EndCorner = c1;
					w1. SetWallDecorateParam(param);

				} else
				{
					Core_DoorOrWindow dwtemp = dws [i - 1];
					Vector3[] positionstemp = GetDoorOrWinStartAndEndPos (dwtemp);
					// The previous opening's end corner is found by position in subCornerList;
					// null comes back unless a corner lies within 0.01 of it.
					Core_WallCorner ctemp = GetWallCornerByPos (positionstemp [1]);
					TorveLin.Core_SubPrefabWall w1 = new TorveLin.Core_SubPrefabWall ();
					subWallList.Add (w1);
					w1.StartCorner = ctemp;
					w1.EndCorner = c1;
					
					w1. SetWallDecorateParam(param);
				}
				
				// Only after the last opening does a piece run from its end corner to the wall's
				// own end.
				if (i == dws.Count - 1)
				{
					TorveLin.Core_SubPrefabWall w2 = new TorveLin.Core_SubPrefabWall ();
					subWallList.Add (w2);
					w2.StartCorner = c2;
					w2.EndCorner = EndCorner;
					
					w2.SetWallDecorateParam(param);
				}
				
				BuildHeadAndFootWall (dw, c1, c2);
			}
		}

		/// <summary>
		/// Gets all the sub wall corners.
		/// </summary>
		/// <returns>The all corners.</returns>
		private List<Core_WallCorner> GetAllCore_WallCorners ()
		{
			return subCornerList;
		}

		private Core_WallCorner GetWallCornerByPos (Vector3 pos)
		{
			// Returns the nearest corner within 0.01 of pos, or null if none is that close.
			Core_WallCorner maxC = null;
			float distance = -1;
			List<Core_WallCorner> corners = GetAllCore_WallCorners ();
			for (int i = 0; i < corners.Count; i++)
			{
				float d = Vector3.Distance (pos, corners [i].Position);
				if (d < 0.01f)
				{
					if (maxC == null)
					{
						maxC = corners [i];
						distance = d;
					} else if (d < distance)
					{
						distance = d;
						maxC = corners [i];
					}
					
				}
				
			}
			return maxC;
		}


		public void BuildHeadAndFootWall (Core_DoorOrWindow Core_DoorOrWindow, Core_WallCorner startCorner, Core_WallCorner endCorner)
		{
			float suspendPercent = Core_DoorOrWindow.SuspendPercent;
			Core_PrefabWallDecorateParam param = GetDecorateParam () as Core_PrefabWallDecorateParam;
			bool isHaveSplitSection = false;


			if (BundlePrefab == null)
			{
				return;
			}

			//BundlePrefab是否有Body
			Transform Body = BundlePrefab.transform.Find ("Body");
			// Head and foot pieces are only built when the prefab has both a Body and a
			// splitsection child.
			if (Body != null)
			{
				Transform splitsection = BundlePrefab.transform.FindChild ("splitsection");
				if (splitsection != null)
				{
					isHaveSplitSection = true;
				} else
				{
					return;
				}
			} else
			{
				return;
			}

			// A nonzero suspend fills the gap under the opening, up to Height × SuspendPercent.
			if (!Core_DoorOrWindow.SuspendPercent.Equals(0))
			{
				Core_PrefabWall con;
				if(isHaveSplitSection){
					con = new Core_SubDoorWinPrefabWall();
					subWallList.Add (con);
				}else{
					con = new Core_SubPrefabWall();
					subWallList.Add(con);
				}
				con.StartCorner = startCorner;
				con.EndCorner = endCorner;
				// The parameters copy this wall's height, so the piece's own height has to be set
				// after them.
				con.SetWallDecorateParam (param);
				con.Height = Height * suspendPercent;
			} 
			
			Vector3 doorScale = Core_DoorOrWindow.Size;
			// Example: Height 3, SuspendPercent 0.3 and opening height 1.2 give a 0.9 lower piece
			// and top 2.1, so an upper piece starts at 2.1 with height 0.9.
			float doorHeight = (doorScale.y + Height * suspendPercent);
			if (doorHeight < Height)
			{
				Core_PrefabWall con;
				if(isHaveSplitSection){
					con = new Core_SubDoorWinPrefabWall();
					subWallList.Add (con);
				}else{
					con = new Core_SubPrefabWall();
					subWallList.Add(con);
				}
				con.StartCorner = startCorner;
				con.EndCorner = endCorner;
				con.SetWallDecorateParam (param);
				con.Suspend = doorHeight;
				con.Height = Height - doorHeight;
			}
		}

		/// <summary>
		/// Gets the decorate parameters.
		/// </summary>
		/// <returns>The decorate parameters.</returns>
		public override WallDecorateParam GetDecorateParam ()
		{
			// BundleSize is left at its default; a receiver gets the size back from BundleID.
			Core_PrefabWallDecorateParam param = new Core_PrefabWallDecorateParam ()
			{
				Thick = Thick,
				Height = Height,
				HeightRatio = HeightRatio,
				ThickRatio = ThickRatio,
				BundlePrefab = BundlePrefab,
				Type = typeof(Core_PrefabWall).Name,
				ShowStatus = IsShowStatus,
				BundleID = BundleID,
			};
			return param;
		}

		//内部子类实现的时候注意转化
		public override  void SetWallDecorateParam(WallDecorateParam param){
			// Only a Core_PrefabWallDecorateParam works here; the as cast turns any other type
			// into null, which the typed overload then dereferences.
			Core_PrefabWallDecorateParam tempparam = param as Core_PrefabWallDecorateParam;
			SetWallDecorateParam (tempparam);
		}

		/// <summary>
		/// Sets the wall decorate parameters.
		/// </summary>
		/// <param name="param">Parameter.</param>
		public void SetWallDecorateParam (Core_PrefabWallDecorateParam param)
		{
			base.SetWallDecorateParam(param);			
			BundlePrefab = param.BundlePrefab;
			// Height is set before BundleID may have loaded a size, so the ratio is copied
			// explicitly last.
			Height = param.Height;
			BundleID = param.BundleID;
			HeightRatio = param.HeightRatio;
			ThickRatio = param.ThickRatio;
		}
	}
}
