/*
 * Models one room as a closed outline held in room_algorithm_data, in coordinates local to the
 * room's transform, plus four child surfaces (floor, ceiling, hung ceiling, roof) created through
 * ObjectManager in Awake. Geometry queries such as containment and the world outline add
 * transform.position and drop height, while Bound and the saved points stay local. Loading marks
 * the room so the next Build does three things in order: it rebuilds the outline from wall corners
 * when any were read, recomputes the corner data from the parent FloorPlan, and, when building is
 * enabled, applies any pending building rotation, makes the room mesh and builds each child.
 * SaveJson and LoadJson share one key set, and the private LoadJsonBy readers accept other key
 * layouts. RoomMemento snapshots IDs, child mementos and a cloned data object so they can be
 * restored later.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

namespace Dranonor
{
    public class Room : BaseObject
    {
        /// <summary>
        /// Outline points in room-local coordinates, the build flag and the polygon index lists.
        /// BuildParam and RoomMemento.Restore replace the whole object, so a reference taken
        /// earlier stops tracking the room.
        /// </summary>
        public RoomAlgoritmData room_algorithm_data = new RoomAlgoritmData();
        /// <summary>
        /// Set to the parent FloorPlan by NotifyParentChanged.
        /// </summary>
        protected BaseObject mRoom;

        /// <summary>
        /// The four child surfaces. Awake creates them all, and Build, BuildParam, CreateMesh,
        /// Clone and SaveJson call them without null checks, so those methods need SetupChildren to
        /// have run. ClearChildren destroys them and sets them to null.
        /// </summary>
        private Floor floor;
        private Ceiling ceiling;
        private HungCeiling hungCeiling;
        private Roof roof;

        private List<DVector3> surroundPoints = new List<DVector3>();

        /// <summary>
        /// Rotation angle of the owning building, captured by Build when no delta was pending;
        /// ApplyRotY measures new angles against it. Also loadable from the "bRotY" key.
        /// </summary>
        private float curBuildedBuildingRotY;
        /// <summary>
        /// Pending rotation in degrees about the up axis. When it is nonzero, the next Build
        /// rotates the outline data by it and then sets it back to 0. Loadable from "dRotY".
        /// </summary>
        private float deltaRotY;

        /// <summary>
        /// Camera data. SaveJson writes entries 0 and 1, so when set it needs at least two
        /// elements. Clone and RoomMemento assign this array itself, so the copies share it.
        /// </summary>
        protected Vector3[] camInfo;
        /// <summary>
        /// Set by every loader. The next Build consumes it once to derive outline and corner data,
        /// then clears it.
        /// </summary>
        private bool mLoadInitPos;
        /// <summary>
        /// Wall corners read from a "corners" key by LoadJsonBy02 and LoadJsonBy03. When the list
        /// is non-empty at the next Build, they replace the outline points; LoadJson and
        /// LoadJsonBy032 leave the list as it is.
        /// </summary>
        private List<WallCorner> loadWallCorners = new List<WallCorner>();

        public static Room current = null;

        #region 属性
        public override string Cls
        {
            get { return "Room"; }
        }
        public override int ClsID
        {
            get { return ObjectFactory.CLSID_ROOM; }
        }

        public override string TagString
        {
            get
            {
                return "Room";
            }
        }

        /// <summary>
        /// Outline in room-local coordinates with height kept, cast to float into a new list on
        /// every read. SaveJson writes these values, so saved points do not include the room
        /// position.
        /// </summary>
        public List<Vector3> SurroundPointsV3
        {
            get
            {
                List<Vector3> surroundPointsV3 = new List<Vector3>();

                for (int i = 0; i < room_algorithm_data.mSurroundPoints.Count; i++)
                {
                    DVector3 dv3 = room_algorithm_data.mSurroundPoints[i];
                    surroundPointsV3.Add(new Vector3((float)dv3.x,(float)dv3.y,(float)dv3.z));
                }

                return surroundPointsV3;
            }
        }

        /// <summary>
        /// World-space outline flattened to y = 0. For example, local point (1, 5, 2) in a room at
        /// (10, 3, -4) becomes (11, 0, -2). One list is returned by reference and refilled on
        /// each read.
        /// </summary>
        public List<DVector3> SurroundPoints
        {
            get
            {
                // The list is refilled on every read, so a changed outline or a moved room is
                // picked up.
                surroundPoints.Clear();
                Vector3 curPos = transform.position;
                for (int i = 0; i < room_algorithm_data.mSurroundPoints.Count; i++)
                {
                    DVector3 dv3 = room_algorithm_data.mSurroundPoints[i];
                    surroundPoints.Add(new DVector3(dv3.x + curPos.x, 0, dv3.z + curPos.z));
                }
                return surroundPoints;
            }
        }

        public bool ShouldBuild
        {
            get
            {
                return room_algorithm_data.mShouldBuild;
            }
            set
            {
                room_algorithm_data.mShouldBuild = value;
            }
        }

        /// <summary>
        /// Stored value only; nothing in this class computes or updates it.
        /// </summary>
        public double Area
        {
            get;
            set;
        }

        /// <summary>
        /// Mean of the local outline points, shifted by the room position, height included.
        /// Example: points (0,0,0), (4,0,0), (4,0,2), (0,0,2) average to (2,0,1); with the room at
        /// (10,3,0) the result is (12,3,1). For uneven polygons the mean of the vertices differs
        /// from the area centroid.
        /// </summary>
        public Vector3 Center
        {
            get
            {
                DVector3 center = DVector3.zero;
                for (int i = 0; i < room_algorithm_data.mSurroundPoints.Count; i++)
                {
                    center += room_algorithm_data.mSurroundPoints[i];
                }

                center /= (double)room_algorithm_data.mSurroundPoints.Count;
                center += transform.position;
                return center.ToVector3();
            }
        }

        /// <summary>
        /// Axis-aligned box of the outline in room-local x and z, with Rect.y holding the smallest
        /// z; see CalBound.
        /// </summary>
        public Rect Bound
        {
            get
            {
                return CalBound();
            }
        }

        public Floor GetFloor()
        {
            return floor;
        }

        /// <summary>
        /// Tile settings of the room, as its floor holds them: the size of one texture repeat and
        /// the texture bundle.
        /// </summary>
        public float mBlockWidth { get { return floor.BlockSize.x; } }
        public float mBlockHeight { get { return floor.BlockSize.y; } }
        public string mTexBundleID { get { return floor.TextureBundleID; } }
        public Ceiling GetCeiling()
        {
            return ceiling;
        }
        public HungCeiling GetHungCeiling()
        {
            return hungCeiling;
        }
        public Roof GetRoof()
        {
            return roof;
        }

        public void SetFloor(Floor value)
        {
            floor = value;
        }
        public void SetCeiling(Ceiling value)
        {
            ceiling = value;
        }
        public void SetHungCeiling(HungCeiling value)
        {
            hungCeiling = value;
        }
        public void SetRoof(Roof value)
        {
            roof = value;
        }

        public Vector3[] CamInfo
        {
            get
            {
                return camInfo;
            }
            set
            {
                camInfo = value;
            }
        }
        #endregion

        /// <summary>
        /// Captures the room and its four children; see RoomMemento.
        /// </summary>
        public override IMemento CreateMemento()
        {
            RoomMemento memento = new RoomMemento(this) as RoomMemento;
            return memento;
        }

        public override void RestoreMemento(IMemento mem)
        {
            RoomMemento memento = mem as RoomMemento;
            memento.Restore(this);
        }

        /// <summary>
        /// The same four arrays are handed to every child in a fixed order: floor, ceiling, hung
        /// ceiling, roof.
        /// </summary>
        public virtual void CreateMesh(Vector3[] vertices, Vector3[] normals, Vector2[] uv, int[] tri)
        {
            floor.CreateMesh(vertices, normals, uv, tri);
            ceiling.CreateMesh(vertices, normals, uv, tri);
            hungCeiling.CreateMesh(vertices, normals, uv, tri);
            roof.CreateMesh(vertices, normals, uv, tri);
        }

        /// <summary>
        /// Drops height and tests the x and z components.
        /// </summary>
        public bool ContainPoint(Vector3 v3)
        {
            return ContainPoint(new Vector2(v3.x, v3.z));
        }

        /// <summary>
        /// The Vector2's y is taken as world z. Each outline point is shifted by the room position
        /// and flattened before the polygon test. Example: a local square from (0,0,0) to (4,0,4)
        /// in a room at (10,0,0) covers x 10..14; the point (12, 1) is tested as (12,0,1) and falls
        /// inside.
        /// </summary>
        public bool ContainPoint(Vector2 v2)
        {
            List<DVector3> sp = room_algorithm_data.mSurroundPoints;
            DVector3[] pol = new DVector3[sp.Count];

            for (int i = 0; i < sp.Count; i++)
            {
                DVector3 dv3 = sp[i] + transform.position;
                dv3.y = 0;
                pol[i] = dv3;
            }

            return GraphicAlgorithm.PtInPolygon(new DVector3(v2.x, 0, v2.y), pol);
        }

        /// <summary>
        /// True when every vertex of the other room, and the midpoint of each of its edges, lies
        /// inside this room's world outline. The edges include the closing edge from the last point
        /// back to the first. Example: for points A, B, C the midpoints tested are (A+B)/2, (B+C)/2
        /// and (C+A)/2. Midpoints can catch an edge that leaves a concave outline between two
        /// inside vertices. A room with no points yields true; null yields false.
        /// </summary>
        public bool IsContainRoom(Room room)
        {
            if (room == null)
            {
                return false;
            }

            List<DVector3> points = room.SurroundPoints;

            for (int i = 0; i < points.Count; i++)
            {
                DVector3 src = points[i];
                DVector3 dataMid;

                if (i != points.Count - 1)
                {
                    dataMid = (src + points[i + 1]) / 2;
                }
                else
                {
                    dataMid = (src + points[0]) / 2;
                }

                // This room's SurroundPoints is rebuilt on each of these reads, while points stays
                // the other room's buffer.
                if (!GraphicAlgorithm.PtInPolygon(src, SurroundPoints) || !GraphicAlgorithm.PtInPolygon(dataMid, SurroundPoints))
                {
                    return false;
                }
            }

            return true;

        }

        /// <summary>
        /// Compares against the world outline with height set to 0 on both sides; a point within
        /// 0.01 units of any vertex counts as a match.
        /// </summary>
        public bool IsSurroundPoint(Vector3 pos)
        {
            List<DVector3> points = SurroundPoints;
            pos.y = 0;

            for (int i = 0; i < points.Count; i++)
            {
                Vector3 v3 = points[i].ToVector3();
                if (Vector3.Distance(v3, pos) < 0.01f)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Unity calls this when the component is created, so every Room starts with four children
        /// carrying freshly generated IDs.
        /// </summary>
        private void Awake()
        {
            name = Language.get("房间");

            SetupChildren(null, null, null, null);
        }

        /// <summary>
        /// Destroys any existing children first, so it can be called again. Each null or empty ID
        /// is replaced with a generated one. Restore passes saved IDs so that objects looked up by
        /// those IDs find the new children.
        /// </summary>
        private void SetupChildren(string floorID, string ceilingID, string hungCeilingID, string roofID)
        {
            ClearChildren();

            if (string.IsNullOrEmpty(floorID))
            {
                floorID = ObjectManager.Instance.GenObjectID();
            }

            floor = ObjectManager.Instance.CreateObject<Floor>(floorID, this);
            floor.name = "floor";

            if (string.IsNullOrEmpty(ceilingID))
            {
                ceilingID = ObjectManager.Instance.GenObjectID();
            }

            ceiling = ObjectManager.Instance.CreateObject<Ceiling>(ceilingID, this);
            ceiling.name = "ceiling";

            if (string.IsNullOrEmpty(hungCeilingID))
            {
                hungCeilingID = ObjectManager.Instance.GenObjectID();
            }

            hungCeiling = ObjectManager.Instance.CreateObject<HungCeiling>(hungCeilingID, this);
            hungCeiling.name = "hungCeiling";

            if (string.IsNullOrEmpty(roofID))
            {
                roofID = ObjectManager.Instance.GenObjectID();
            }
            roof = ObjectManager.Instance.CreateObject<Roof>(roofID, this);
            roof.name = "roof";
        }

        /// <summary>
        /// Fields are set to null after destruction, so the show and pick methods skip the children
        /// and a later SetupChildren starts clean.
        /// </summary>
        private void ClearChildren()
        {
            if (floor != null)
            {
                ObjectManager.Instance.DestroyObject(floor);
                floor = null;
            }

            if (ceiling != null)
            {
                ObjectManager.Instance.DestroyObject(ceiling);
                ceiling = null;
            }

            if (hungCeiling != null)
            {
                ObjectManager.Instance.DestroyObject(hungCeiling);
                hungCeiling = null;
            }

            if (roof != null)
            {
                ObjectManager.Instance.DestroyObject(roof);
                roof = null;
            }
        }

        /// <summary>
        /// The data object is stored as given, not copied. Children get BuildParam only when the
        /// data's build flag is set; Build is always called and checks the flag again.
        /// </summary>
        public virtual void BuildParam(RoomAlgoritmData roomData)
        {
            room_algorithm_data = roomData;

            if (room_algorithm_data.mShouldBuild)
            {
                floor.BuildParam();
                ceiling.BuildParam();
                hungCeiling.BuildParam();
                roof.BuildParam();
            }

            Build();
        }

        /// <summary>
        /// Runs the same steps as the single-argument overload.
        /// </summary>
        public virtual void BuildParam(RoomAlgoritmData roomData, float paramBlockWidth, float paramBlockHeight, string paramTexBundleID)
        {
            room_algorithm_data = roomData;

            if (room_algorithm_data.mShouldBuild)
            {
                floor.BuildParam();
                ceiling.BuildParam();
                hungCeiling.BuildParam();
                roof.BuildParam();
            }

            Build();
        }


        /// <summary>
        /// Walks up the parent chain to the nearest building and returns the angle in degrees that
        /// ToAngleAxis gives for its local rotation; the axis output is discarded. With no building
        /// ancestor the result is 0.
        /// </summary>
        private float GetBuildingRotY()
        {
            BaseObject tmpRoom = ParentObject;

            while (tmpRoom != null)
            {
                if (tmpRoom.ClsID == ObjectFactory.CLSID_BUILDING)
                {
                    Vector3 axis = Vector3.up;
                    float value;
                    tmpRoom.transform.localRotation.ToAngleAxis(out value, out axis);
                    return value;
                }

                tmpRoom = tmpRoom.ParentObject;
            }

            return 0;
        }

        /// <summary>
        /// Only records the difference from the angle seen at the last build; the next Build
        /// applies it. Example: built at 30 degrees, ApplyRotY(75) stores 45, and Build rotates the
        /// outline data by 45 degrees about up. A second call before Build overwrites the first.
        /// </summary>
        public void ApplyRotY(float rotAngle)
        {
            deltaRotY = rotAngle - curBuildedBuildingRotY;
        }

        /// <summary>
        /// The load step runs first, so the outline exists before the mesh is made. Then, if
        /// building is enabled, come rotation handling, the room mesh, simplified polygon data and
        /// the four child builds, in that order. BuildAfterCallback runs whether or not anything
        /// was built.
        /// </summary>
        public override void Build()
        {
            if (mLoadInitPos)
            {
                if (loadWallCorners.Count > 0)//从json里面读取
                {
                    // Points read from a "points" key are overwritten here.
                    room_algorithm_data.mSurroundPoints =  RoomAlgorithm.WallCorners2DVector3List(loadWallCorners);
                }

                // Corner data is computed against the parent cast to FloorPlan, after the outline
                // is final.
                room_algorithm_data.mSurroundCorners = room_algorithm_data.GetRoomCorners(ParentObject as FloorPlan);
                mLoadInitPos = false;
            }

            if (room_algorithm_data.mShouldBuild)
            {
                #region 建筑旋转角度处理
                if (deltaRotY == 0)//当建筑角度被编辑后,更改了建筑的旋转角度需要被考量
                {
                    // The current building angle becomes the new baseline for ApplyRotY.
                    curBuildedBuildingRotY = GetBuildingRotY();
                }
                else
                {
                    // The rotation is applied to the data, not to the transform, and deltaRotY is
                    // cleared so it runs once. curBuildedBuildingRotY keeps its old value until a
                    // Build with no pending delta.
                    Quaternion deltaRot = Quaternion.AngleAxis(deltaRotY, Vector3.up);
                    room_algorithm_data.ApplyRot(deltaRot);
                    deltaRotY = 0;
                }
                #endregion

                RoomAlgorithm.CreateRoomMesh(this, room_algorithm_data.mSurroundPoints);
                // Runs after the room mesh is made from the same outline.
                room_algorithm_data.BuildSimplyPolyData();

                floor.Build();
                ceiling.Build();
                hungCeiling.Build();
                roof.Build();
            }

            BuildAfterCallback();

        }

        /// <summary>
        /// Requires the parent to be a FloorPlan. The room is removed from its roomList, undoing
        /// NotifyParentChanged, then detached, and its children are destroyed.
        /// </summary>
        public override void Clear()
        {
            base.Clear();
            FloorPlan floorPlan = parentObject as FloorPlan;
            floorPlan.roomList.Remove(this);
            transform.parent = null;

            ClearChildren();
        }

        public override void Show(bool bShow)
        {
            ShowRoomItems();
        }

        /// <summary>
        /// The implicit bool of a Unity object is false for null and for destroyed objects, so
        /// missing children are skipped. The floor also shows its bottom side.
        /// </summary>
        public void ShowRoomItems()
        {
            if (floor)
            {
                floor.ShowBody();
                floor.ShowButtom();
            }

            if (ceiling)
            {
                ceiling.ShowBody();
            }

            if (hungCeiling)
            {
                hungCeiling.ShowBody();
            }

            if (roof)
            {
                roof.ShowBody();
            }
        }

        /// <summary>
        /// Passes the flag to each existing child.
        /// </summary>
        public void SimpleShow(bool show)
        {
            if (floor)
            {
                floor.SimpleShow(show);
            }

            if (ceiling)
            {
                ceiling.SimpleShow(show);
            }
            if (hungCeiling)
            {
                hungCeiling.SimpleShow(show);
            }
            if (roof)
            {
                roof.SimpleShow(show);
            }

        }

        /// <summary>
        /// Sets picking on each child that exists.
        /// </summary>
        public override void SetPickEnabled (bool bEnable)
		{
			if(floor)
			{
				GetFloor().PickEnabled = bEnable;
			}
			if(roof)
			{
				GetRoof().PickEnabled = bEnable;
			}
			if(ceiling)
			{
				GetCeiling().PickEnabled = bEnable;
			}
            if (hungCeiling)
            {
                GetHungCeiling().PickEnabled = bEnable;
            }
        }

		/// <summary>
		/// Scans the local outline for the min and max of x and z; an empty outline throws at
		/// pc[0]. Both extremes start at the first point, so the else-if never misses a value.
		/// Example: points (1,0,2), (5,0,-1), (3,0,4) give min (1,-1) and max (5,4), so the result
		/// is Rect(1,-1,4,5).
		/// </summary>
		private Rect CalBound()
		{
            List<DVector3> pc = room_algorithm_data.mSurroundPoints;
            DVector3 minMap = pc[0];
			DVector3 maxMap = pc[0];
			
			for( int i = 0 ; i < pc.Count ; i++ )
			{
				if( pc[i].x < minMap.x )
					minMap.x = pc[i].x;
				else if( pc[i].x > maxMap.x )
					maxMap.x = pc[i].x;
				
				if( pc[i].z < minMap.z )
					minMap.z = pc[i].z;
				else if( pc[i].z > maxMap.z )
					maxMap.z = pc[i].z;
			}

			float width = (float)(maxMap.x - minMap.x);
			float height = (float)(maxMap.z - minMap.z);

            Rect rect = new Rect((float)minMap.x, (float)minMap.z, width, height);
            return rect;
        }

        /// <summary>
        /// Requires the new parent to be a FloorPlan. The transform is moved under its roomRoot and
        /// the room is added to its roomList, which Clear later removes it from.
        /// </summary>
        protected override void NotifyParentChanged()
        {
            FloorPlan floorPlan = parentObject as FloorPlan;
            transform.parent = floorPlan.roomRoot;
            mRoom = floorPlan;
            floorPlan.roomList.Add(this);
        }

        /// <summary>
        /// The new room already has its own children from creation, and each source child is cloned
        /// into the ID of the matching new child. Outline data goes through Clone, while camInfo is
        /// shared. The local transform is copied last, after the new room is parented.
        /// </summary>
        public override BaseObject Clone(String cloneId, BaseObject parentObj)
        {
            Room room = ObjectManager.Instance.CreateObject<Room>(cloneId, parentObj);
            room.name = name;
            room.room_algorithm_data = room_algorithm_data.Clone();
            room.camInfo = camInfo;

            floor.Clone(room.GetFloor().ID, room);
            ceiling.Clone(room.GetCeiling().ID, room);
            hungCeiling.Clone(room.GetHungCeiling().ID, room);
            roof.Clone(room.GetRoof().ID, room);

            room.transform.localPosition = transform.localPosition;
            room.transform.localRotation = transform.localRotation;

            return room;
        }

        /// <summary>
        /// Reads a layout in which the outline comes from wall corner IDs and the surface settings
        /// are flat keys. Building and the corner step are armed before any key is read.
        /// </summary>
        private void LoadJsonBy02(LitJson.JsonData jsonData)
        {
            ShouldBuild = true;
            mLoadInitPos = true;

            // Cleared so corners from an earlier load do not carry into this one.
            loadWallCorners.Clear();

            string floorMapId = string.Empty;
            string ceilingBottomMapId = string.Empty;
            string cellingMapId = string.Empty;


            bool isShow = true;

            bool isShowFloor = true;
            bool isShowCeilingTop = true;

            Vector2 offSet = Vector2.zero;
            float angle = 0;

            // Starts from the floor's default block size; blockWidth and blockHeight each replace
            // one axis.
            Vector2 mFloorBlockSize = Floor.DefaultBlockSize;

            base.LoadJson(jsonData);
            foreach (KeyValuePair<string, LitJson.JsonData> json in jsonData.Inst_Object)
            {
                string name = json.Key.ToString();

                if (name.Equals("corners"))
                {
                    if (!json.Value.IsArray)
                    {
                        continue;
                    }
                    List<WallCorner> wallCorners = new List<WallCorner>();
                    LitJson.JsonData cornerArray = json.Value;
                    for (int i = 0; i < cornerArray.Count; i++)
                    {
                        string cornerId = cornerArray[i].ToString();
                        WallCorner wallCorner = ObjectManager.Instance.FindObject<WallCorner>(cornerId);
                        if (wallCorner != null)
                        {
                            wallCorners.Add(wallCorner);
                        }
                        else
                        {
                            // An unknown corner ID aborts the whole load with an exception. Keys
                            // processed earlier stay applied, and the children are not updated.
                            throw new Exception("not find corner " + cornerId);
                        }
                    }

                    this.loadWallCorners = wallCorners;                    
                }
                else if (name.Equals("walls"))
                {
                    List<Wall> walls = new List<Wall>();
                    LitJson.JsonData wallArray = json.Value;
                    for (int i = 0; i < wallArray.Count; i++)
                    {
                        string wallId = wallArray[i].ToString();
                        Wall wall = ObjectManager.Instance.FindObject<Wall>(wallId);
                        if (wall != null)
                        {
                            walls.Add(wall);
                        }
                        else
                        {
                            Debug.Log("not find wall " + wallId);
                        }
                    }
                }
                else if (name.Equals("shouldBuild"))
                {
                    ShouldBuild = bool.Parse(json.Value.ToString());
                }
                else if (name.Equals("outside_poly_index"))
				{
					room_algorithm_data.outside_poly_index = new List<int>();
					LitJson.JsonData jsonDataO = json.Value;
					for (int i = 0; i < jsonDataO.Count; i++)
					{
						int n = int.Parse(jsonDataO[i].ToString());
						room_algorithm_data.outside_poly_index.Add(n);
					}
				}
				else if (name.Equals("inside_poly_list_index"))
				{
					room_algorithm_data.inside_poly_list_index = new List<List<int>>();
					LitJson.JsonData jsonDataO0 = json.Value;
					// Here each inner index list is a property value of a JSON object, taken in
					// enumeration order. The other three readers read an array of arrays instead.
					foreach (KeyValuePair<string, LitJson.JsonData> json0 in jsonDataO0.Inst_Object)
					{
						LitJson.JsonData json1 = json0.Value;
						List<int> oneRoomIndex = new List<int>();
						for (int i = 0; i < json1.Count; i++)
						{
							oneRoomIndex.Add(int.Parse(json1[i].ToString()));
						}
						room_algorithm_data.inside_poly_list_index.Add(oneRoomIndex);
					}
				}
                else if (name.Equals("texBundleID"))
                {
                    floorMapId = json.Value.ToString();
                }
                else if (name.Equals("isShow"))
                {
                    isShow = bool.Parse(jsonData["isShow"].ToString());
                }
                else if (name.Equals("uvOffSet"))
                {
                    offSet = StringConverter.ParseVector2(jsonData["uvOffSet"].ToString());
                }

                else if (name.Equals("uvAngle"))
                {
                    angle = float.Parse(jsonData["uvAngle"].ToString());
                }
				else if (name.Equals("blockHeight"))
				{
					mFloorBlockSize.y = float.Parse(json.Value.ToString());
				}
				else if(name.Equals("blockWidth"))
				{
					mFloorBlockSize.x = float.Parse(json.Value.ToString());
				}
                else if (name.Equals("ceiling"))
                {
                    // The nested ceiling object feeds two children: its bottom texture goes to the
                    // ceiling and its top texture to the roof.
                    LitJson.JsonData ceilingJson = json.Value;

                    if (ceilingJson.Inst_Object.ContainsKey("topTexBundleID"))
                    {
                        cellingMapId = ceilingJson["topTexBundleID"].ToString();
                    }
                    if (ceilingJson.Inst_Object.ContainsKey("bottomTexBundleID"))
                    {
                        ceilingBottomMapId = ceilingJson["bottomTexBundleID"].ToString();
                    }
                    if (ceilingJson.Inst_Object.ContainsKey("isShow"))
                    {
                        // This holds the ceiling object's own isShow flag, not a floor setting.
                        isShowFloor = bool.Parse(ceilingJson["isShow"].ToString());
                    }
                    if (ceilingJson.Inst_Object.ContainsKey("isShowTop"))
                    {
                        isShowCeilingTop = bool.Parse(ceilingJson["isShowTop"].ToString());
                    }
                }

            }

            // Floor settings are applied after the loop, so key order in the JSON does not matter;
            // missing keys leave the defaults set above.
            floor.TextureBundleID = floorMapId;
			floor.BlockSize = mFloorBlockSize;
            floor.BlockOffset = offSet;
            floor.BlockAngle = angle;
            floor.StateShow = isShow;

            // Ceiling and roof share one visibility, and both flags must be true. Example: isShow
            // true with isShowTop false hides both.
            bool isShowCeiling = isShowFloor && isShowCeilingTop;

            ceiling.TextureBundleID = ceilingBottomMapId;
            // Both heights are set to Floor.DefaultHeight; this layout carries no height.
            ceiling.Height = Floor.DefaultHeight;
            ceiling.StateShow = isShowCeiling;

            roof.TextureBundleID = cellingMapId;
            roof.Height = Floor.DefaultHeight;
            roof.StateShow = isShowCeiling;
        }

        /// <summary>
        /// Like LoadJsonBy02 for outline corners and index lists, but floor, ceiling and roof each
        /// read their own nested object. This layout has no hung ceiling key.
        /// </summary>
        private void LoadJsonBy03(LitJson.JsonData jsonData)
        {
            ShouldBuild = true;
            mLoadInitPos = true;

            loadWallCorners.Clear();

            base.LoadJson(jsonData);
            foreach (KeyValuePair<string, LitJson.JsonData> json in jsonData.Inst_Object)
            {
                string name = json.Key.ToString();

                if (name.Equals("corners"))
                {
                    if (!json.Value.IsArray)
                    {
                        continue;
                    }
                    List<WallCorner> wallCorners = new List<WallCorner>();
                    LitJson.JsonData cornerArray = json.Value;
                    for (int i = 0; i < cornerArray.Count; i++)
                    {
                        string cornerId = cornerArray[i].ToString();
                        WallCorner wallCorner = ObjectManager.Instance.FindObject<WallCorner>(cornerId);
                        if (wallCorner != null)
                        {
                            wallCorners.Add(wallCorner);
                        }
                        else
                        {
                            throw new Exception("not find corner " + cornerId);
                        }
                    }

                    this.loadWallCorners = wallCorners;
                }
                else if (name.Equals("walls"))
                {
                    List<Wall> walls = new List<Wall>();
                    LitJson.JsonData wallArray = json.Value;
                    for (int i = 0; i < wallArray.Count; i++)
                    {
                        string wallId = wallArray[i].ToString();
                        Wall wall = ObjectManager.Instance.FindObject<Wall>(wallId);
                        if (wall != null)
                        {
                            walls.Add(wall);
                        }
                        else
                        {
                            Debug.Log("not find wall " + wallId);
                        }
                    }				
                }
                else if (name.Equals("shouldBuild"))
                {
                    ShouldBuild = bool.Parse(json.Value.ToString());
                }
                else if (name.Equals("outside_poly_index"))
				{
					room_algorithm_data.outside_poly_index = new List<int>();
					LitJson.JsonData jsonDataO = json.Value;
					for (int i = 0; i < jsonDataO.Count; i++)
					{
						int n = int.Parse(jsonDataO[i].ToString());
						room_algorithm_data.outside_poly_index.Add(n);
					}
				}
				else if (name.Equals("inside_poly_list_index"))
				{
					room_algorithm_data.inside_poly_list_index = new List<List<int>>();
					LitJson.JsonData jsonDataO0 = json.Value;
					for (int i = 0; i < jsonDataO0.Count; i++)
					{
						LitJson.JsonData json1 = jsonDataO0[i];
						List<int> oneRoomIndex = new List<int>();
						for (int j = 0; j < json1.Count; j++)
						{
							oneRoomIndex.Add(int.Parse(json1[j].ToString()));
						}
						room_algorithm_data.inside_poly_list_index.Add(oneRoomIndex);
					}
				}
				else if(name.Equals("floor"))
				{
					floor.LoadJson(json.Value);
				}
				else if(name.Equals("ceiling"))
				{
					ceiling.LoadJson(json.Value);
				}
				else if(name.Equals("roof"))
				{
					roof.LoadJson(json.Value);
				}
            }
        }

        /// <summary>
        /// Outline points are read directly as local coordinates together with "pos". No corners
        /// are read, and loadWallCorners is not cleared.
        /// </summary>
        private void LoadJsonBy032(LitJson.JsonData jsonData)
        {
            ShouldBuild = true;
            mLoadInitPos = true;

            base.LoadJson(jsonData);
            foreach (KeyValuePair<string, LitJson.JsonData> json in jsonData.Inst_Object)
            {
                string name = json.Key.ToString();
                if (name.Equals("pos"))
                {
                    transform.localPosition = StringConverter.ParseVector3(json.Value.ToString());
                }
                if (name.Equals("points"))
                {
                    if (!json.Value.IsArray)
                    {
                        continue;
                    }
                    List<DVector3> points = new List<DVector3>();
                    LitJson.JsonData pointsArray = json.Value;

                    for (int i = 0; i < pointsArray.Count; i++)
                    {
                        Vector3 p = StringConverter.ParseVector3(pointsArray[i].ToString());
                        points.Add(new DVector3(p));
                    }

                    room_algorithm_data.mSurroundPoints = points;
                }
                else if (name.Equals("shouldBuild"))
                {
                    ShouldBuild = bool.Parse(json.Value.ToString());
                }
                else if (name.Equals("outside_poly_index"))
				{
					room_algorithm_data.outside_poly_index = new List<int>();
					LitJson.JsonData jsonDataO = json.Value;
					for (int i = 0; i < jsonDataO.Count; i++)
					{
						int n = int.Parse(jsonDataO[i].ToString());
						room_algorithm_data.outside_poly_index.Add(n);
					}
				}
				else if (name.Equals("inside_poly_list_index"))
				{
					room_algorithm_data.inside_poly_list_index = new List<List<int>>();
					LitJson.JsonData jsonDataO0 = json.Value;
					for (int i = 0; i < jsonDataO0.Count; i++)
					{
						LitJson.JsonData json1 = jsonDataO0[i];
						List<int> oneRoomIndex = new List<int>();
						for (int j = 0; j < json1.Count; j++)
						{
							oneRoomIndex.Add(int.Parse(json1[j].ToString()));
						}
						room_algorithm_data.inside_poly_list_index.Add(oneRoomIndex);
					}
				}
				else if(name.Equals("floor"))
				{
					floor.LoadJson(json.Value);
				}
				else if(name.Equals("ceiling"))
				{
					ceiling.LoadJson(json.Value);
				}
				else if(name.Equals("roof"))
				{
					roof.LoadJson(json.Value);
				}
            }
        }

        /// <summary>
        /// Written keys are the ones LoadJson reads: pos, rot, points, build, outIdx, inIdx, floor,
        /// ceiling, hceiling, roof and camInfo. "build" is written only when false, since loading
        /// starts from true.
        /// </summary>
        public override void SaveJson(LitJson.JsonWriter jsonWriter)
        {
            // Base data first, then the room's local position and rotation.
            base.SaveJson(jsonWriter);
            jsonWriter.WritePropertyName("pos");
            jsonWriter.Write(StringConverter.ToString(transform.localPosition));

			jsonWriter.WritePropertyName("rot");
			jsonWriter.Write(StringConverter.ToString(transform.localRotation));

            jsonWriter.WritePropertyName("points");
            jsonWriter.WriteArrayStart();
            
            Quaternion rot = Quaternion.Euler(0, 180, 0);
            // These are local points, so reloading with the saved "pos" puts the outline back in
            // place.
            List<Vector3> v3Points = SurroundPointsV3;
            for (int i = 0; i < v3Points.Count; i++)
            {
                Vector3 p = v3Points[i];
                jsonWriter.Write(StringConverter.ToString(p));
            }

            jsonWriter.WriteArrayEnd();
            
            if (!ShouldBuild)
            {
                jsonWriter.WritePropertyName("build");
                // Writes "False", which bool.Parse in LoadJson accepts because it ignores case.
                jsonWriter.Write(ShouldBuild.ToString());
            }

            // Index lists are written only when present; LoadJson leaves the existing lists when a
            // key is absent.
            if (room_algorithm_data.outside_poly_index != null)
            {
                jsonWriter.WritePropertyName("outIdx");
                jsonWriter.WriteArrayStart();
                for (int i = 0; i < room_algorithm_data.outside_poly_index.Count; i++)
                {
                    jsonWriter.Write(room_algorithm_data.outside_poly_index[i]);
                }
                jsonWriter.WriteArrayEnd();
            }

            if (room_algorithm_data.inside_poly_list_index != null)
            {
                jsonWriter.WritePropertyName("inIdx");
                jsonWriter.WriteArrayStart();
                for (int i = 0; i < room_algorithm_data.inside_poly_list_index.Count; i++)
                {
                    List<int> oneRoomIndex = room_algorithm_data.inside_poly_list_index[i];
                    jsonWriter.WriteArrayStart();
                    for (int j = 0; j < oneRoomIndex.Count; j++)
                    {
                        jsonWriter.Write(oneRoomIndex[j]);
                    }
                    jsonWriter.WriteArrayEnd();
                }
                jsonWriter.WriteArrayEnd();
            }

            // Children tagged "Finish" are left out; on load, such a child keeps the state it was
            // created with.
            if (!floor.CompareTag("Finish"))
            {
                jsonWriter.WritePropertyName("floor");
                jsonWriter.WriteObjectStart();

                floor.SaveJson(jsonWriter);

                jsonWriter.WriteObjectEnd();
            }

            if (!ceiling.CompareTag("Finish"))
            {
                jsonWriter.WritePropertyName("ceiling");
                jsonWriter.WriteObjectStart();

                ceiling.SaveJson(jsonWriter);

                jsonWriter.WriteObjectEnd();
            }

            if (!hungCeiling.CompareTag("Finish"))
            {
                jsonWriter.WritePropertyName("hceiling");
                jsonWriter.WriteObjectStart();

                hungCeiling.SaveJson(jsonWriter);

                jsonWriter.WriteObjectEnd();
            }
            if (!roof.CompareTag("Finish"))
            {
                jsonWriter.WritePropertyName("roof");
                jsonWriter.WriteObjectStart();

                roof.SaveJson(jsonWriter);

                jsonWriter.WriteObjectEnd();
            }

            // Exactly two entries are written, so the array must hold at least two.
            if (camInfo != null)
            {
                jsonWriter.WritePropertyName("camInfo");
                jsonWriter.WriteArrayStart();
                    jsonWriter.Write(StringConverter.ToString(camInfo[0]));
                    jsonWriter.Write(StringConverter.ToString(camInfo[1]));
                jsonWriter.WriteArrayEnd();
            }

        }

        /// <summary>
        /// Reads the same key set as SaveJson, plus dRotY and bRotY. ShouldBuild is reset to true
        /// first because SaveJson writes "build" only when it is false. mLoadInitPos arms the
        /// corner step of the next Build.
        /// </summary>
        public override void LoadJson(LitJson.JsonData jsonData)
        {
            ShouldBuild = true;
            mLoadInitPos = true;

            base.LoadJson(jsonData);
            foreach (KeyValuePair<string, LitJson.JsonData> json in jsonData.Inst_Object)
            {
                string name = json.Key.ToString();
                if (name.Equals("pos"))
                {
                    transform.localPosition = StringConverter.ParseVector3(json.Value.ToString());
                }
                // Points replace the outline as given. If loadWallCorners still holds corners from
                // an earlier load, the next Build replaces these points with them.
                if (name.Equals("points"))
                {
                    if (!json.Value.IsArray)
                    {
                        continue;
                    }
                    List<DVector3> points = new List<DVector3>();
                    LitJson.JsonData pointsArray = json.Value;

                    for (int i = 0; i < pointsArray.Count; i++)
                    {
                        Vector3 p = StringConverter.ParseVector3(pointsArray[i].ToString());
                        points.Add(new DVector3(p));
                    }

                    room_algorithm_data.mSurroundPoints = points;
                }
                else if (name.Equals("build"))
                {
                    ShouldBuild = bool.Parse(json.Value.ToString());
                }
                else if (name.Equals("outIdx"))
				{
					room_algorithm_data.outside_poly_index = new List<int>();
					LitJson.JsonData jsonDataO = json.Value;
					for (int i = 0; i < jsonDataO.Count; i++)
					{
						int n = int.Parse(jsonDataO[i].ToString());
						room_algorithm_data.outside_poly_index.Add(n);
					}
				}
				else if (name.Equals("inIdx"))
				{
					room_algorithm_data.inside_poly_list_index = new List<List<int>>();
					LitJson.JsonData jsonDataO0 = json.Value;
					for (int i = 0; i < jsonDataO0.Count; i++)
					{
						LitJson.JsonData json1 = jsonDataO0[i];
						List<int> oneRoomIndex = new List<int>();
						for (int j = 0; j < json1.Count; j++)
						{
							oneRoomIndex.Add(int.Parse(json1[j].ToString()));
						}
						room_algorithm_data.inside_poly_list_index.Add(oneRoomIndex);
					}
				}
				else if (name.Equals("floor"))
				{
					LitJson.JsonData floorJson = json.Value;

					// With an "id", the current floor is destroyed and a new one is created under
					// that ID at the same world position, so references by saved ID resolve; the
					// child then reads the rest of the object. Without an "id", the existing floor
					// loads the data in place. The ceiling, hung ceiling and roof branches below
					// follow the same steps.
					if (floorJson.ContainsKey("id"))
					{
						string id = floorJson["id"].ToString();
						Vector3 pos = floor.transform.position;
						ObjectManager.Instance.DestroyObject(floor);

						floor = ObjectManager.Instance.CreateObject<Floor>(id, this);
						floor.name = "floor";
						floor.transform.position = pos;
					}

					floor.LoadJson(json.Value);

				}
				else if (name.Equals("ceiling"))
				{
					LitJson.JsonData ceilingJson = json.Value;

					if (ceilingJson.ContainsKey("id"))
					{
						string id = ceilingJson["id"].ToString();
						Vector3 pos = ceiling.transform.position;
						ObjectManager.Instance.DestroyObject(ceiling);

						ceiling = ObjectManager.Instance.CreateObject<Ceiling>(id, this);
						ceiling.name = "ceiling";
						ceiling.transform.position = pos;
					}

					ceiling.LoadJson(json.Value);
				}
                else if (name.Equals("hceiling"))
                {
                    LitJson.JsonData hungCeilingJson = json.Value;

                    if (hungCeilingJson.ContainsKey("id"))
                    {
                        string id = hungCeilingJson["id"].ToString();
                        Vector3 pos = hungCeiling.transform.position;
                        ObjectManager.Instance.DestroyObject(hungCeiling);

                        hungCeiling = ObjectManager.Instance.CreateObject<HungCeiling>(id, this);
                        hungCeiling.name = "hungCeiling";
                        hungCeiling.transform.position = pos;
                    }

                    hungCeiling.LoadJson(json.Value);
                }
				else if (name.Equals("roof"))
				{
					LitJson.JsonData roofJson = json.Value;

					if (roofJson.ContainsKey("id"))
					{
						string id = roofJson["id"].ToString();
						Vector3 pos = roof.transform.position;
						ObjectManager.Instance.DestroyObject(roof);

						roof = ObjectManager.Instance.CreateObject<Roof>(id, this);
                        roof.name = "roof";
						roof.transform.position = pos;
					}

					roof.LoadJson(json.Value);
				}
                else if (name.Equals("dRotY"))
                {
                    // Restores a pending rotation so the next Build applies it.
                    deltaRotY = float.Parse(json.Value.ToString());
                }
                else if (name.Equals("bRotY"))
                {
                    curBuildedBuildingRotY = float.Parse(json.Value.ToString());
                }
				else if (name.Equals("rot"))
				{
					transform.localRotation = StringConverter.ParseQuaternion(json.Value.ToString());
				}

                // This check reads from the whole object, not the current key, and sits inside the
                // loop, so it runs once per key with the same outcome. The array has room for two
                // entries; a longer list would index past it.
                if (jsonData.Inst_Object.ContainsKey("camInfo") && jsonData.Inst_Object["camInfo"].IsArray)
                {
                    camInfo = new Vector3[2];

                    LitJson.JsonData json1 = jsonData["camInfo"];
                    for (int i = 0; i < json1.Count; i++)
                    {
                        camInfo[i] = StringConverter.ParseVector3(json1[i].ToString());
                    }
                }
            }
        }

        /// <summary>
        /// Snapshot of a room for later restore: parent and child IDs, local transform, each
        /// child's memento, a cloned data object and the camInfo reference.
        /// </summary>
        public class RoomMemento : IMemento
        {
            protected string mID;
            private string mParentID;
            private string floorID;
            private string ceilingID;
            private string hceilingID;
            private string roofID;

            private Vector3 localPos = Vector3.zero;
            private Quaternion localRot = Quaternion.identity;

            private IMemento ceilingMemo;
            private IMemento hceilingMemo;
            private IMemento floorMemo;
            private IMemento roofMemo;

            private RoomAlgoritmData roomData;

            protected Vector3[] _camInfo;

            /// <summary>
            /// Empty memento for DeseriallizeFromJson to fill.
            /// </summary>
            public RoomMemento() { }

            /// <summary>
            /// Needs a parent and all four children. Child state is captured through their own
            /// mementos. The data object is cloned, while camInfo keeps the room's array.
            /// </summary>
            public RoomMemento(Room m)
            {
                mParentID = m.parentObject.ID;
                mID = m.ID;

                localPos = m.transform.localPosition;
                localRot = m.transform.localRotation;

                floorID = m.GetFloor().ID;
                ceilingID = m.GetCeiling().ID;
                hceilingID = m.GetHungCeiling().ID;
                roofID = m.GetRoof().ID;

                floorMemo = m.GetFloor().CreateMemento();
                ceilingMemo = m.GetCeiling().CreateMemento();
                hceilingMemo = m.GetHungCeiling().CreateMemento();
                roofMemo = m.GetRoof().CreateMemento();

                roomData = m.room_algorithm_data.Clone();

                _camInfo = m.CamInfo;
            }

            public string GetID()
            {
                return mID;
            }

            public string GetParentID()
            {
                return mParentID;
            }

            public string MementoType()
            {
                return typeof(Room).Name;
            }

            /// <summary>
            /// Writes the type and IDs, the local transform, the data via roomData.WriteJson, then
            /// each child as an object holding its ID under "id" and its memento under "mem".
            /// camInfo is not written, so a memento read back from JSON restores camInfo as null.
            /// </summary>
            public void SerializeToJson(LitJson.JsonWriter jsonWriter)
            {
                jsonWriter.WritePropertyName("type");
                jsonWriter.Write(ObjectFactory.CLSID_ROOM);

                jsonWriter.WritePropertyName("id");
                jsonWriter.Write(mID);

                jsonWriter.WritePropertyName("pID");
                jsonWriter.Write(mParentID);

                jsonWriter.WritePropertyName("pos");
                jsonWriter.Write(StringConverter.ToString(localPos));

                jsonWriter.WritePropertyName("rot");
                jsonWriter.Write(StringConverter.ToString(localRot));

                roomData.WriteJson(jsonWriter);

                jsonWriter.WritePropertyName("floor");
                jsonWriter.WriteObjectStart();
                jsonWriter.WritePropertyName("id");
                jsonWriter.Write(floorID);
                jsonWriter.WritePropertyName("mem");
                jsonWriter.WriteObjectStart();
                floorMemo.SerializeToJson(jsonWriter);
                jsonWriter.WriteObjectEnd();
                jsonWriter.WriteObjectEnd();

                jsonWriter.WritePropertyName("ceil");
                jsonWriter.WriteObjectStart();
                jsonWriter.WritePropertyName("id");
                jsonWriter.Write(ceilingID);
                jsonWriter.WritePropertyName("mem");
                jsonWriter.WriteObjectStart();
                ceilingMemo.SerializeToJson(jsonWriter);
                jsonWriter.WriteObjectEnd();
                jsonWriter.WriteObjectEnd();

                jsonWriter.WritePropertyName("hceil");
                jsonWriter.WriteObjectStart();
                jsonWriter.WritePropertyName("id");
                jsonWriter.Write(hceilingID);
                jsonWriter.WritePropertyName("mem");
                jsonWriter.WriteObjectStart();
                hceilingMemo.SerializeToJson(jsonWriter);
                jsonWriter.WriteObjectEnd();
                jsonWriter.WriteObjectEnd();

                jsonWriter.WritePropertyName("roof");
                jsonWriter.WriteObjectStart();
                jsonWriter.WritePropertyName("id");
                jsonWriter.Write(roofID);
                jsonWriter.WritePropertyName("mem");
                jsonWriter.WriteObjectStart();
                roofMemo.SerializeToJson(jsonWriter);
                jsonWriter.WriteObjectEnd();
                jsonWriter.WriteObjectEnd();
            }

            /// <summary>
            /// Reads the keys SerializeToJson writes and hands the "data" value to
            /// roomData.ReadJson. Each child memento is read into a Floor.FloorMemento, whichever
            /// surface it belongs to.
            /// </summary>
            public void DeseriallizeFromJson(LitJson.JsonData jsonData)
            {
                mID = jsonData["id"].ToString();
                mParentID = jsonData["pID"].ToString();
                localPos = StringConverter.ParseVector3(jsonData["pos"].ToString());
                localRot = StringConverter.ParseQuaternion(jsonData["rot"].ToString());

                roomData = new RoomAlgoritmData();
                roomData.ReadJson(jsonData["data"]);

                LitJson.JsonData floorJson = jsonData["floor"];
                floorID = floorJson["id"].ToString();
                floorMemo = new Floor.FloorMemento();
                floorMemo.DeseriallizeFromJson(floorJson["mem"]);

                LitJson.JsonData ceilJson = jsonData["ceil"];
                ceilingID = ceilJson["id"].ToString();
                ceilingMemo = new Floor.FloorMemento();
                ceilingMemo.DeseriallizeFromJson(ceilJson["mem"]);

                LitJson.JsonData hceilJson = jsonData["hceil"];
                hceilingID = hceilJson["id"].ToString();
                hceilingMemo = new Floor.FloorMemento();
                hceilingMemo.DeseriallizeFromJson(hceilJson["mem"]);

                LitJson.JsonData roofJson = jsonData["roof"];
                roofID = roofJson["id"].ToString();
                roofMemo = new Floor.FloorMemento();
                roofMemo.DeseriallizeFromJson(roofJson["mem"]);
            }

            /// <summary>
            /// The parent is set first, then the memento's data object itself is assigned, so the
            /// room and the memento share it afterwards. Children are rebuilt with the saved IDs
            /// and restored only when the data's build flag is set; otherwise the current children
            /// stay. The local transform is applied after the parent is set.
            /// </summary>
            public void Restore(Room m)
            {
                m.ParentObject = ObjectManager.Instance.FindObject<BaseObject>(mParentID);

                m.room_algorithm_data = roomData;

                if (m.room_algorithm_data.mShouldBuild)
                {
                    // New children must exist before their mementos are applied, and reusing the
                    // saved IDs lets other saved state find them by ID.
                    m.SetupChildren(floorID, ceilingID, hceilingID, roofID);
                    m.GetFloor().RestoreMemento(floorMemo);
                    m.GetCeiling().RestoreMemento(ceilingMemo);
                    m.GetHungCeiling().RestoreMemento(hceilingMemo);
                    m.GetRoof().RestoreMemento(roofMemo);
                }

                m.transform.localPosition = localPos;
                m.transform.localRotation = localRot;

                m.camInfo = _camInfo;
            }
        }
    }
}
