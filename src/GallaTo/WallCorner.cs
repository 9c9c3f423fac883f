/*
 * A scene-side wall corner on a floor plan that mirrors its position into a Core_WallCorner data
 * object and tracks the walls meeting at it. The loading paths (LoadJson, memento Restore, Clone)
 * only store a position in the core data and clear mIsLoaded. The next Build moves the transform
 * there, creates the marker prefab once and scales it above the tallest counted wall. The marker
 * icon appears only under an orthographic camera. Walls hides sub walls from callers, while mWalls
 * keeps them all.
 */
using UnityEngine;
using LitJson;
using Dranonor;
using System.Collections.Generic;
using TorveLin;

namespace GallaTo
{
	public class WallCorner : Dranonor.WallCorner
	{
		public Core_WallCorner coreWallCorner;
		/// <summary>
		/// Holds every attached wall, sub walls included; the Walls property returns a filtered
		/// copy.
		/// </summary>
		protected List<Wall> mWalls = null;
		protected bool mEnableReferenceMode = false;				
		
		/// <summary>
		/// A fixed height given to the marker's CapsuleCollider in RefreshPrefabInfo.
		/// </summary>
		static float Height = Brush.MANUALWALL_HEIGHT;
		/// <summary>
		/// mPrefab is the instantiated marker root, and mRealPrefab below it is its first child,
		/// which carries the CapsuleCollider and the renderers.
		/// </summary>
		protected GameObject mPrefab;
		protected GameObject mRealPrefab;
		protected Transform trans;
		/// <summary>
		/// The marker's CapsuleCollider, switched on and off with picking.
		/// </summary>
		protected Collider iconCollider;

		private bool mIsLoaded = true;//零件非强制性加载，需要类型强制转转换，如果物件未加载，转转换后没有相应的寄存器，会报错。
		/// <summary>
		/// Creates the corner under floor, places it, builds the marker and applies Layer to the
		/// whole hierarchy.
		/// </summary>
		public static WallCorner Create(string id, Vector3 position, BaseObject floor)
		{
			WallCorner corner = ObjectManager.Instance.CreateObject<WallCorner>(id, floor);
			corner.Position = position;
            corner.name = "wallCorner";
			corner.Build();
            GameObjectUtil.SetLayerRecursively(corner.gameObject, Layer);
			return corner;
		}
		
		/// <summary>
		/// Unlike Create, this neither builds nor sets layers, so the marker prefab exists only
		/// after a later Build.
		/// </summary>
		public static WallCorner CreateSubWallCorner(string id, Vector3 position , BaseObject parent)
		{
			SubWallCorner corner = ObjectManager.Instance.CreateObject<SubWallCorner>(id, parent);
			corner.Position = position;
            corner.name = "SubWallCorner";
			
			return corner;
		}

		public override string Cls
		{
			get{ return "WallCorner";}
		}
		
		public override int ClsID
		{
			get{ return ObjectFactory.CLSID_WALLCORNER;}
		}

		public override string TagString
		{
			get{ return "WallCorner";}
		}

		public override bool EnableReferenceMode
		{
			set
			{
				// While the corner is shown the new value is ignored; otherwise it sets both the
				// flag and picking.
				if (IsShown)
				{
					return;
				}
				mEnableReferenceMode = value;
				PickEnabled = value;
			}
			get
			{
				return mEnableReferenceMode;
			}
		}

		public Rect Bound
		{
			get
			{
				// Rect takes its minimum corner first, so the 0.3 by 0.3 box extends from the
				// position rather than around it: position (2, y, 5) gives x 2 to 2.3 and z 5 to
				// 5.3.
				Rect rect = new Rect(Position.x, Position.z, 0.3f, 0.3f);
				return rect;
			}
		}

		public override Vector3 Position
        {
            set
            {
                // The corner always sits at its parent's height, and LocalPosition is the offset
                // from the parent. For example, value (4, 7, 1) under a floor at (0, 3, 0) stores
                // (4, 3, 1) with local (4, 0, 1).
                value.y = ParentObject.transform.position.y;
                transform.position = value;

                CoreWallCorner.Position = value;
                CoreWallCorner.LocalPosition = value - ParentObject.transform.position;
            }
			get
			{
				Vector3 pos = Vector3.zero;

				//场景解析未完成，不是真正位置。
				if (!mIsLoaded)
				{
					// Until Build applies a loaded position the transform is not yet placed, so
					// the stored core position is reported instead.
					return CoreWallCorner.Position;
				}

				if (trans == null)
				{
					trans = transform;
				}

				// Reading also refreshes the core data, keeping it in step with direct moves of
				// the transform.
				pos = trans.position;
                CoreWallCorner.Position = pos;        
                CoreWallCorner.LocalPosition = pos - ParentObject.transform.position;

				return pos;
			}
		}
		
		public Vector2 PositionV2
		{
			get
			{
				return new Vector2(Position.x, Position.z);
			}
		}
		
		public override List<Wall> Walls 
		{
			set
			{
				mWalls = value;
			}
			get
			{
                // A new list is built on every access, so changes to it do not reach mWalls. Sub
                // prefab and sub straight manual walls are left out by ClsID.
                List<Wall> wallList = new List<Wall>();
				for (int i = 0; i < mWalls.Count; i++)
				{
                    Wall wall = mWalls[i];
					if (wall.ClsID != ObjectFactory.CLSID_SUBPREFABWALL && wall.ClsID != ObjectFactory.CLSID_SUBSTRAIGHTMANUALWALL)
					{
                        wallList.Add(wall);
					}
				}
				return wallList;
			}
		}

        public override Core_WallCorner CoreWallCorner
        {
            get
            {
                // Created on first use with this corner's ID at the origin, as Awake also does.
                if (coreWallCorner == null)
                {
                    coreWallCorner = Core_WallCorner.Create(ID, Vector3.zero);
                }
                return coreWallCorner;
            }
            set { coreWallCorner = value; }
        }

		public bool IsLoaded
		{
			get { return mIsLoaded;}
			set { mIsLoaded = value;}
		}

		private void Awake()
		{
			trans = transform;
			if (coreWallCorner == null)
			{
                coreWallCorner = Core_WallCorner.Create(ID, Vector3.zero);
			}
		}

		public void SetColor(Color color)
		{
			// cachedRenderers is filled in Build, so the colour reaches every renderer of the
			// marker.
			for (int j = 0; j < cachedRenderers.Length; j++)
			{
				MatChanger.SetColor(cachedRenderers[j], color);
			}
		}

		public override void SetPickEnabled(bool bEnable)
		{
			base.SetPickEnabled(bEnable);
			// The layer follows isPickEnabled as left by base.SetPickEnabled, while the collider
			// follows bEnable directly.
			if (isPickEnabled == true)
			{
                ObjectUtil.SetLayerRecursively(gameObject, Layer);
            }
			else
			{
                ObjectUtil.SetLayerRecursively(gameObject, "Ignore Raycast");
            }

			iconCollider.enabled = bEnable;
			
		}
		private void ShowIcon(bool flag)
		{
			// Only the first cached renderer is toggled, and nothing happens before Build creates
			// the marker.
			if (mPrefab != null)
			{
				MatChanger.SetEnable(cachedRenderers[0],flag);
			}
		}
		public override void Show(bool bShow)
		{
			//场景中点击的关联物体被此次屏蔽
			if (EnableReferenceMode)
			{
				// In reference mode the call is ignored, so the corner keeps its current
				// visibility.
				return;
			}
			
			base.Show(bShow);

			// AlwaysHide overrides bShow after base.Show has run. The icon shows only under an
			// orthographic camera.
			if (AlwaysHide)
			{
				bShow = false;
			}
			
			if (Global.mainCamera.orthographic)
			{
				ShowIcon(bShow);
			}
			else
			{
				ShowIcon(false);
			}

			// Switch3D reads isShown, so it must hold the final value.
			isShown = bShow;
		}

		public override void Switch3D (bool flag)
		{
			//如果物体没显示，就没有必要作3D2D的变化了
			if (!isShown)
			{
				return ;
			}
			
			if (EnableReferenceMode)
			{
				Show(false);
			}
			else if (flag)
			{
				if (isShown)
				{
					mPrefab.SetActive(false);
					ShowIcon(false);
				}
			}
			else
			{
				if (isShown)
				{
					mPrefab.SetActive(true);
					ShowIcon(true);
				}
				else
				{
					ShowIcon(false);
				}
			}
		}
		
		protected override void NotifyParentChanged()
		{
			// parentObject must be a FloorPlan. Reading Position and writing it back snaps y to
			// the new parent and recomputes LocalPosition against it.
			FloorPlan plan = parentObject as FloorPlan;
			transform.parent = plan.cornerRoot;
			plan.cornerList.Add(this);
			
			Vector3 pos = Position;
			Position = pos;
			Util.KeepLocalYAxisIsZero(gameObject);
			if (mPrefab)
			{
				Util.KeepLocalYAxisIsZero(mPrefab);
			}
			RefreshPrefabInfo();
		}
		
		protected void RefreshPrefabInfo()
		{
			if (mPrefab != null)
			{
				Vector3 scale = mPrefab.transform.localScale;
				// The marker's y scale is the tallest counted wall height plus 1: walls of 2.8 and
				// 3.0 give 4.0, and no counted walls give 1.
				scale.y = GetMaxHeightOfWalls() + 1;
				mPrefab.transform.localScale = scale;
				
				CapsuleCollider cc = mPrefab.transform.GetChild(0).GetComponent<CapsuleCollider>();
				cc.height = Height;
			}
		}
        public override IMemento CreateMemento()
		{
			WallCornerMemento mem = new WallCornerMemento(this);
			return mem;
		}
		
		public override void RestoreMemento(IMemento mem)
		{
			WallCornerMemento wallCornerMemento = mem as WallCornerMemento;
			wallCornerMemento.Restore(this);
		}
		
		/// <summary>
		/// Captures the position, parent id and id for JSON and later restore. Restore puts the
		/// position into the core data and re-parents the corner, leaving Build to move the
		/// transform.
		/// </summary>
		public class WallCornerMemento : IMemento
		{
			protected Vector3 position;
			protected string mFloorID;
			protected string mID;
			
			public WallCornerMemento()
			{
			}
			
			public WallCornerMemento(WallCorner m)
			{
				position = m.Position;
				mFloorID = m.ParentObject.ID;
				mID = m.ID;
			}
			
            public string GetID()
            {
                return mID;
            }

            public string GetParentID()
            {
                return mFloorID;
            }

			public string MementoType() { return typeof(WallCorner).Name; }
			
			public void SerializeToJson(JsonWriter jsonWriter)
			{
				// DeseriallizeFromJson reads pos, pID and id back but does not read type.
				jsonWriter.WritePropertyName("type");	
				jsonWriter.Write(ObjectFactory.CLSID_WALLCORNER);

				jsonWriter.WritePropertyName("pos");
				jsonWriter.Write(StringConverter.ToString(position));
				
				jsonWriter.WritePropertyName("pID");	
				jsonWriter.Write(mFloorID);

				jsonWriter.WritePropertyName("id");	
				jsonWriter.Write(mID);
			}
			
			public void DeseriallizeFromJson(JsonData jsonData)
			{
				position = StringConverter.ParseVector3(jsonData["pos"].ToString());
				
				mFloorID = jsonData["pID"].ToString();

				mID = jsonData["id"].ToString();
			}

			public virtual void Restore(WallCorner m)
			{
				BaseObject floorplan = ObjectManager.Instance.FindObject<BaseObject>(mFloorID);
                // mIsLoaded is cleared before ParentObject is set. If reparenting runs
                // NotifyParentChanged, its read and write of Position moves the transform to the
                // restored position.
                m.coreWallCorner.Position = position;
				m.mIsLoaded = false;
				m.ParentObject = floorplan;
			}
		}
		
		public override void ReBuildAllWalls()
		{
			Build();
			// Rebuilds every wall in mWalls, sub walls included, and refreshes door or window info
			// only for walls that have openings.
			for (int i = 0; i < mWalls.Count; i++)
			{
				Wall wall = mWalls[i];
				wall.Build();
				if (wall.doorOrWinList.Count != 0)
				{
					wall.BuildAboutDoorOrWinsInfo();
				}
			}
		}
		
		public override void AddWall(Wall wall)
		{
			if (mWalls == null)
			{
				mWalls = new List<Wall>();
			}
			// Duplicates are ignored, so a wall is listed once however often it is added.
			if (!mWalls.Contains(wall))
			{
				mWalls.Add(wall);
			}
		}
		
		public override void RemoveWall(Wall wall)
		{
			if (mWalls == null)
			{
				mWalls = new List<Wall>();
			}
			// A wall that is not in the list is ignored, and the core corner is updated only when
			// a wall was actually removed.
			if (mWalls.Contains(wall))
			{
				mWalls.Remove(wall);
                coreWallCorner.RemoveWall(wall.CoreWall);
			}
		}

		protected override float GetMaxHeightOfWalls()
		{
			float maxHeight = 0;

			for (int i = 0 ; i < mWalls.Count; i++)
			{
				Wall wall = mWalls[i];
				// Sub walls are skipped by their Cls name; with no counted walls the result stays
				// 0.
				if (wall.Cls.CompareTo("SubStraightManualWall") == 0 || wall.Cls.CompareTo("SubPrefabWall") == 0)
				{
					continue;
				}

				float height = mWalls[i].Height;
				if (height > maxHeight)
				{
					maxHeight = height;
				}
			}

			return maxHeight;
		}


		public override void Build()
		{
			if (mWalls == null)
			{
				mWalls = new List<Wall>();
			}
			
			// A pending loaded position is applied once. mIsLoaded is set first, so later Position
			// reads come from the transform.
			if (!mIsLoaded)
			{
                mIsLoaded = true;
                Position = CoreWallCorner.Position;
			}

			//创建WallCorner资源
			if (mPrefab == null)
			{
				// The marker is created only once. Its first child carries the CapsuleCollider,
				// and its renderers are wrapped, inactive ones included.
				mPrefab = GameObject.Instantiate(DefaultResources.WallCornerPrefab) as GameObject;
				mPrefab.transform.parent = transform;
				mRealPrefab = mPrefab.transform.GetChild(0).gameObject;
				iconCollider = mRealPrefab.GetComponent<CapsuleCollider>();
				
				Renderer[] cachedRenderer = mRealPrefab.GetComponentsInChildren<Renderer>(true);
				
				cachedRenderers = new RendererWrapper[cachedRenderer.Length];

				for (int i = 0; i < cachedRenderers.Length; i++)
				{
					cachedRenderers[i] = new RendererWrapper();
					cachedRenderers[i].Init(cachedRenderer[i]);
				}
				
				Util.KeepLocalYAxisIsZero(mPrefab);
				
				// The initial icon visibility matches Show: visible only when the corner is shown
				// under an orthographic camera.
				if (Global.mainCamera.orthographic)
				{
					if (isShown)
					{
						ShowIcon(true);
					}
					else
					{
						ShowIcon(false);
					}
				}
				else
				{
					ShowIcon(false);
				}
			}
			
			CoreWallCorner.Build();
			RefreshPrefabInfo();
			// The marker is recentred on the corner on every build.
			mPrefab.transform.localPosition = Vector3.zero;
			Util.KeepLocalYAxisIsZero(mPrefab);
            Mesh mesh = mPrefab.transform.GetChild(0).GetComponent<MeshFilter>().mesh;
			if(mesh != null)
			{
				mesh.RecalculateBounds();
			}
            // With AlwaysHide set, every build ends with the corner hidden.
            if (AlwaysHide)
            {
                Show(false);
            }
			BuildAfterCallback();
        }

        public override BaseObject Clone(string cloneId, BaseObject parentObj)
        {
			// The clone takes the source's world position through the core data with mIsLoaded
			// cleared, so its Build places it there with y snapped to the new parent.
			WallCorner wallCorner = ObjectManager.Instance.CreateObject<WallCorner>(cloneId, parentObj);
			wallCorner.transform.localPosition = transform.localPosition;
			wallCorner.CoreWallCorner.Position = transform.position;
			wallCorner.mIsLoaded = false;
			return wallCorner;
        }

		public override BaseObject Clone(string cloneId)
		{
			return Clone(cloneId, ParentObject);
		}

		public override void OnSelect()
		{
			// Selecting and deselecting only recolour the marker renderers and set the selected
			// flag.
			SetColor(Wall.OnSelectedColor);
			selected = true;
		}
		
		public override void OnDeselect()
		{
			SetColor(DefaultColor);
			selected = false;
		}
		
		public override void Clear()
		{
			base.Clear();
            
            // rm walls
            for (int i = 0; i < Walls.Count; i++)
            {
                ObjectManager.Instance.DestroyObject(Walls[i]);
            }

			GameObject.Destroy(mPrefab);

            // rm wall corner data
            CoreWallCorner.Clear();

            // detatch from floor
			FloorPlan plan = parentObject as FloorPlan;
			plan.cornerList.Remove(this);
			transform.parent = null;
		}
		
		public override void SaveJson(JsonWriter jsonWriter)
		{
			// Only the live position is saved; the parent and id are not written here.
			jsonWriter.WritePropertyName("pos");	
			jsonWriter.Write(StringConverter.ToString(Position));
		}
		
		public override void LoadJson(JsonData jsonData)
		{
			// The position waits in the core data until Build moves the transform there.
			mIsLoaded = false;
            CoreWallCorner.Position = StringConverter.ParseVector3(jsonData["pos"].ToString());
			GameObjectUtil.SetLayerRecursively(gameObject, Layer);
		}
	}
}
