/*
 * Holds one floor of a scene: it makes one child root transform per kind of content, keeps a list
 * of the floor's objects for each kind, and drives building, showing, selection and teardown of
 * all of them. A plan sits either under a World, where it becomes the world's single plan, or
 * under a Building, where it joins the building's plan list, and several methods branch on which
 * one it is. Awake creates the roots and a hidden collider cube that Build, Show and CalBounds
 * rely on. BuildSelf places the plan at its offset and builds the body for inner plans. CalBounds
 * derives the plan's box from corners, combined walls and placements. Rooms are rebuilt from
 * detected outlines by GenerateRoom, and the lists reach scripts as cached Jurassic arrays guarded
 * by public dirty flags.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Jurassic;
using Jurassic.Library;

namespace Dranonor
{
	public class FloorPlan : BaseObject 
	{
        /// <summary>
        /// Starting value of height for every new plan. Being static and public, changing it
        /// affects only plans created afterwards, because the field initializer reads it once per
        /// instance.
        /// </summary>
        public static float DefaultHeight = 3f;
        public Transform placementRoot;
        public Transform cornerRoot;
        public Transform wallRoot;
        public Transform roomRoot;
        public Transform routeRoot;
        public Transform text3DRoot;
        public Transform wayPointRoot;
        public Transform heatmapObjRoot;
        public Transform posPointRoot;

        public Transform doorOrWindowRoot;
        public Transform polygonRoot;
        public Transform cubePolygonRoot;

        public Transform pipeLineRoot;
        public Transform leakWaterLineRoot;

        public Transform lineRoot;

        public Transform combineWallRoot;
        public Transform combineFloorRoot;
        public Transform combineCeilingRoot;
        public Transform combineRoofRoot;
        public Transform combineWinOrDoorRoot;
        public Transform combinePlacmentRoot;

        //曲线
        public Transform curveLineRoot;

        //箭头轨迹线
        public Transform arrowLineRoot;
        public Transform arrowDataLineRoot;

        //延展线
        public Transform longCurvelineRoot;
        public Transform longlineRoot;

        /// <summary>
        /// Lists of the plan's live objects, one per kind. Clear hands each entry to
        /// manager.DestroyObject and empties the list, and Build, Show and the script arrays below
        /// walk them in list order.
        /// </summary>
        public List<PlacementGroup> groupList = new List<PlacementGroup>();
		public List<Placement> placementList = new List<Placement>();
		public List<WallCorner> cornerList = new List<WallCorner>();
		public List<Wall> wallList = new List<Wall>();
		public List<Room> roomList = new List<Room>();
        public List<Route> routeList = new List<Route>();
        public List<Text3D> text3DList = new List<Text3D>();
        public List<WayPoint> wayPointList = new List<WayPoint>();
        public List<HeatmapObj> heatmapObjList = new List<HeatmapObj>();

        public List<DoorOrWindow> doorOrWindowList = new List<DoorOrWindow>();
        public List<PipeLine> pipeLineList = new List<PipeLine>();
        public List<LeakWaterLine> leakWaterLineList = new List<LeakWaterLine>();

        public List<Line> lineList = new List<Line>();

        public List<CurveLine> curveLineList = new List<CurveLine>();
        public List<ArrowLine> arrowLineList = new List<ArrowLine>();
        public List<ArrowDataLine> arrowDataLineList = new List<ArrowDataLine>();

        private bool isCombined;

        /// <summary>
        /// Merged geometry kept apart from the editable objects. Clear and
        /// DestoryFloorPlanCombineObjects remove these with UnityEngine.Object.Destroy, except
        /// combineDoorOrWinList, whose entries are scene objects that Clear passes to
        /// manager.DestroyObject by ID.
        /// </summary>
        public List<GameObject> combineWallList = new List<GameObject>();
		public List<GameObject> combineCeilingList = new List<GameObject>();
        public List<GameObject> combineRoofList = new List<GameObject>();
        public List<GameObject> combineFloorList = new List<GameObject>();
        public List<DoorOrWindow> combineDoorOrWinList = new List<DoorOrWindow>();
        public List<GameObject> combinePlacementList = new List<GameObject>();

        protected bool alwaysShowInsideObjs;

        public List<Polygon> polygonList = new List<Polygon>();
        public List<CubePolygon> cubePolygonList = new List<CubePolygon>();


		//延展线
		public List<LongCurveLine> longCurvelineList = new List<LongCurveLine>();
		public List<LongLine> longlineList = new List<LongLine>();

        /// <summary>
        /// The same hidden cube that CalColliderCube sizes to ValidBounds. Its renderer starts
        /// disabled and is only turned on while an empty plan is selected.
        /// </summary>
        public GameObject SelectedCube
        {
            get { return colliderCube; }
        }

        public bool AlwaysShowInsideObjs
        {
            get
            {
                return alwaysShowInsideObjs;
            }
            set
            {
                alwaysShowInsideObjs = value;
            }
        }

		//是否显示屋顶
		public bool tempShowRoof = false;

		//是否显示指定吊顶
		public bool tempShowHung = false;

        protected GameObject body;
        public GameObject Body
        {
            get
            {
                return body;
            }
        }
        /// <summary>
        /// Floor pick plane made by SetupDumpBody, but only in editing mode. It starts inactive and
        /// is toggled by Show, so it can be null outside editing.
        /// </summary>
        protected GameObject dumpPlane;
        public GameObject DumpPlane
        {
            get
            {
                return dumpPlane;
            }
            set
            {
                dumpPlane = value;
            }
		}
	
		public string baseMapUrl = string.Empty;
		public string baseMapAlpha = "0";
		public string baseMapScale = "0";
		public string baseMapCenter = "0,0,0";
		/// <summary>
		/// Vertical offset of the plan inside its parent. The Offset setter moves the transform at
		/// once, whereas BuildParam only stores the value and leaves it to BuildSelf to apply.
		/// </summary>
		protected float offset = 0f;
        public float Offset
        {
            get
            {
                return offset;
            }
            set
            {
                SetOffset(value);                
            }
        }

        /// <summary>
        /// Storey height used by CalBounds for the vertical extent of the bounds and by IsInSpace
        /// for the range of y values that count as inside the plan.
        /// </summary>
        protected float height = DefaultHeight;
        public float Height
        {
            get
            {
                return height;
            }
            set
            {
                height = value;
            }
        }


		/// <summary>
		/// True for a plan inside a building. SetupDumpBody builds no body when it is false, and
		/// Clear uses it to decide whether to detach from a Building or from the World.
		/// </summary>
		protected bool isInner = true;
        public bool IsInner
        {
            get
            {
                return isInner;
            }
            set
            {
                isInner = value;
            }
        }
        public static FloorPlan current;

        /// <summary>
        /// Box enclosing the plan's content, in world space, with its height forced to Height.
        /// CalBounds fills it and CalColliderCube copies it onto the collider cube.
        /// </summary>
        private Bounds validBounds;
        public Bounds ValidBounds
        {
            set
            {
                validBounds = value;
            }
            get
            {
                return validBounds;
            }
        }

        private MonitorData monitorData;
        public MonitorData MonitorDatas
        {
            get
            {
                return GetOrCreateMonitorData();
            }
        }

        /// <summary>
        /// Returns the monitor data only if it already exists, so it may be null.
        /// GetOrCreateMonitorData below creates it on first call through MonitorManager using the
        /// plan's ID and sets this plan as its owner; Clear destroys it again.
        /// </summary>
        public MonitorData GetMonitorData()
        {
            return monitorData;
        }
        public MonitorData GetOrCreateMonitorData()
        {
            if (monitorData == null)
            {
                monitorData = MonitorManager.Instance.CreateData(ID);
                monitorData.SetOwner(this);
            }
            return monitorData;
        }

        public Vector3 pos
        {
            get { return transform.position; }
        }

        /// <summary>
        /// Camera data held for other code. Nothing in this class reads it beyond the accessor.
        /// </summary>
        protected Vector3[] camInfo;
        public Vector3[] CamInfo
        {
            set
            {
                camInfo = value;
            }

            get
            {
                return camInfo;
            }
        }

        /// <summary>
        /// One flag per script-facing array. While a flag is true, the matching getter below
        /// rebuilds its Jurassic array from the list and then clears the flag. Code that adds to or
        /// removes from a list must set its flag again, otherwise scripts keep receiving the
        /// previously built array.
        /// </summary>
        public bool PlacementsContainerDirty = true;
        public bool CurveLinesContainerDirty = true;
        public bool ArrowLinesContainerDirty = true;
        public bool GroupsContainerDirty = true;
        public bool RoutesContainerDirty = true;
        public bool Text3DsContainerDirty = true;
        public bool PolygonsContainerDirty = true;
        public bool LeakWaterLinesContainerDirty = true;
        public bool ArrowDataLinesContainerDirty = true;
        public bool PipeLinesContainerDirty = true;

        public bool loadVersion02; //是否为2.0去加载，默认为false

		#region javascript interface

		/// <summary>
		/// Cached script-side arrays, each filled with the jsObject of every entry of the matching
		/// list.
		/// </summary>
		private Jurassic.Library.ArrayInstance placementJurArray;
		private Jurassic.Library.ArrayInstance curveLinesJurArray;
		private Jurassic.Library.ArrayInstance arrowLinesJurArray;
        private Jurassic.Library.ArrayInstance groupsJurArray;
        private Jurassic.Library.ArrayInstance roomsJurArray;
        private Jurassic.Library.ArrayInstance routesJurArray;
        private Jurassic.Library.ArrayInstance text3DsJurArray;
        private Jurassic.Library.ArrayInstance pipeLinesJurArray;
        private Jurassic.Library.ArrayInstance polygonsJurArray;
        private Jurassic.Library.ArrayInstance doorOrWindowsJurArray;
        private Jurassic.Library.ArrayInstance leakWaterLinesJurArray;
        private Jurassic.Library.ArrayInstance arrowDataLinesJurArray;

        public override string Cls
        {
            get { return "FloorPlan"; }
        }
        public override int ClsID
        {
            get
            {
                return BaseObjID.FloorPlan;
            }
        }

        public override string TagString
        {
            get
            {
                return "FloorPlan";
            }
        }
        public bool IsCombined
        {
            get
            {
                return isCombined;
            }

            set
            {
                isCombined = value;
            }
        }

		/// <summary>
		/// Runs when the component is created. It builds the child roots that every other method
		/// expects to exist, so Build, Show, CalBounds and Clear all depend on it having run first.
		/// </summary>
		private void Awake()
        {
			// Each kind of content gets its own empty GameObject, so a whole category can be
			// hidden with one SetActive call and measured with ObjectUtil.CalculateBounds on its
			// root.
			placementRoot = (new GameObject("Placements")).transform;
			wallRoot = (new GameObject("Walls")).transform;
			cornerRoot = new GameObject("Corners").transform;
			roomRoot = new GameObject("Rooms").transform;
            routeRoot = new GameObject("Routes").transform;
            text3DRoot = new GameObject("Text3Ds").transform;
            wayPointRoot = new GameObject("WayPoints").transform;
            heatmapObjRoot = new GameObject("HeatmapObjs").transform;
            posPointRoot = new GameObject("PosPoints").transform;

            pipeLineRoot = new GameObject("PipeLines").transform;


            leakWaterLineRoot = new GameObject("LeakWaterLines").transform;


            lineRoot = new GameObject("lines").transform;

            //曲线
            curveLineRoot = new GameObject("curveLines").transform;

            //箭头轨迹线
            arrowLineRoot = new GameObject("arrowLines").transform;

            // Parenting keeps the plan's transform hierarchy self-contained, so moving the plan
            // through SetOffset carries every root and its children along.
            Transform tran = this.transform;
			placementRoot.parent = tran;
			wallRoot.parent = tran;
			cornerRoot.parent = tran;
			roomRoot.parent = tran;
            routeRoot.parent = tran;
            text3DRoot.parent = tran;
            wayPointRoot.parent = tran;
            heatmapObjRoot.parent = tran;
            posPointRoot.parent = tran;


            pipeLineRoot.parent = tran;


            leakWaterLineRoot.parent = tran;


            lineRoot.parent = tran;
            //曲线
            curveLineRoot.parent = tran;

            //箭头轨迹线
            arrowLineRoot.parent = tran;

            placementRoot.localPosition = Vector3.zero;
            wallRoot.localPosition = Vector3.zero;
            cornerRoot.localPosition = Vector3.zero;
            roomRoot.localPosition = Vector3.zero;
            routeRoot.localPosition = Vector3.zero;
            text3DRoot.localPosition = Vector3.zero;
            wayPointRoot.localPosition = Vector3.zero;
            heatmapObjRoot.localPosition = Vector3.zero;
            
            pipeLineRoot.localPosition = Vector3.zero;


            leakWaterLineRoot.localPosition = Vector3.zero;

            lineRoot.localPosition = Vector3.zero;


            // Keeps walls, corners and doors in step with the orbit camera's 2D/3D mode through
            // Switch3D_CallBack. That callback does nothing while the plan is hidden.
            OrbitCamera.Instance.OnChange3D += Switch3D_CallBack;

            // Roots for merged geometry. Show turns the wall, floor, ceiling, door and placement
            // roots on and off with the plan, and OnSelect highlights the wall, floor and ceiling
            // roots as one.
            combineWallRoot = (new GameObject("CombineWall")).transform;
            combineWallRoot.parent = tran;
            combineFloorRoot = (new GameObject("CombineFloor")).transform;
            combineFloorRoot.parent = tran;
            combineCeilingRoot = (new GameObject("CombineCeiling")).transform;
            combineCeilingRoot.parent = tran;
            combineRoofRoot = (new GameObject("CombineRoof")).transform;
            combineRoofRoot.parent = tran;

            combineWinOrDoorRoot = (new GameObject("CombineDoorOrWin")).transform;
            combineWinOrDoorRoot.parent = tran;
            combineWinOrDoorRoot.localPosition = Vector3.zero;

            combinePlacmentRoot = (new GameObject("CombinePlacement")).transform;
            combinePlacmentRoot.parent = tran;
            combinePlacmentRoot.localPosition = Vector3.zero;

            doorOrWindowRoot = new GameObject("DoorOrWins").transform;
            doorOrWindowRoot.parent = tran;
            doorOrWindowRoot.localPosition = Vector3.zero;

            polygonRoot = new GameObject("Polygon").transform;
            polygonRoot.parent = tran;
            polygonRoot.localPosition = Vector3.zero;

            cubePolygonRoot = new GameObject("CubePolygon").transform;
            cubePolygonRoot.parent = tran;
            cubePolygonRoot.localPosition = Vector3.zero;

            longCurvelineRoot = new GameObject("longCurveline").transform;
            longCurvelineRoot.parent = tran;
            longCurvelineRoot.localPosition = Vector3.zero;

            longlineRoot = new GameObject("longline").transform;
            longlineRoot.parent = tran;
            longlineRoot.localPosition = Vector3.zero;

            // The collider cube gives even an empty plan something to pick and select. Its
            // renderer is disabled and it carries a translucent green material, so it is only seen
            // when OnSelect enables the renderer.
            if (colliderCube == null)
            {
                colliderCube = GameObject.CreatePrimitive(PrimitiveType.Cube);
                colliderCube.name = "ColliderCube";
                colliderCube.transform.parent = this.transform;
                MeshRenderer r = colliderCube.GetComponent<MeshRenderer>();
                r.enabled = false;
                r.material = new Material(Shader.Find("Transparent/Diffuse"));
                r.material.color = new Color(0, 1, 0, 0.3f);
            }
        }

        /// <summary>
        /// Called when the parent is assigned. A World parent takes this plan as its single plan.
        /// Any other parent is cast to Building, so the parent has to be a Building, and the plan
        /// is then added to its planList and placed under planRoot.
        /// </summary>
        protected override void NotifyParentChanged()
        {
            if (parentObject.ClsID == BaseObjID.World)
            {
                this.transform.parent = parentObject.transform;
                World world = parentObject as World;
                world.plan = this;
            }
            else
            {
                Building building = parentObject as Building;
                building.planList.Add(this);
                this.transform.parent = building.planRoot;
            }
        }

        protected GameObject colliderCube;
        /// <summary>
        /// Reads the scale of the body's first child. It needs a body with at least one child, and
        /// outer plans (IsInner false) get no body from SetupDumpBody.
        /// </summary>
        public Vector3 GetSize()
        {
            return body.transform.GetChild(0).localScale;
        }

        /// <summary>
        /// Stores the offset and moves the plan to that height in its parent's space. For example,
        /// an offset of 3 puts the plan at local (0, 3, 0).
        /// </summary>
        private void SetOffset(float poffset)
        {
            offset = poffset;
            transform.localPosition = new Vector3(0, poffset, 0);
        }

        /// <summary>
        /// Only the listed kinds count: a plan holding nothing but doors, text, waypoints, heatmap
        /// objects, plain lines or corners still counts as empty. CalBounds, Show, OnSelect and
        /// OnDeselect use this test to choose the collider-cube path.
        /// </summary>
        public bool IsEmpty()
        {
            bool isEmpty = true;
            if (roomList.Count > 0 || wallList.Count > 0 || groupList.Count > 0 || placementList.Count > 0 || routeList.Count > 0 ||
                pipeLineList.Count > 0 || leakWaterLineList.Count > 0 ||
                combineWallList.Count > 0 || combineFloorList.Count > 0 || combineCeilingList.Count > 0 || combinePlacementList.Count > 0 || combineRoofList.Count > 0 ||
                curveLineList.Count > 0 || arrowDataLineList.Count > 0 || arrowLineList.Count > 0 || polygonList.Count > 0 || cubePolygonList.Count > 0)
            {
                isEmpty = false;
            }

            return isEmpty;
        }

        /// <summary>
        /// True when the plan has no rooms, no walls and no combined walls. Corners and other
        /// content are not looked at.
        /// </summary>
        public bool IsEmptyWalls()
        {
            bool isEmpty = true;
            if (roomList.Count > 0 || wallList.Count > 0 || combineWallList.Count > 0 )
            {
                isEmpty = false;
            }

            return isEmpty;
        }

        /// <summary>
        /// Stores the name and offset and builds. The offset is only applied to the transform by
        /// BuildSelf, which returns early on a plan already built, so on a built plan the new
        /// offset stays in the field until the Offset setter is used.
        /// </summary>
        public void BuildParam(string _name, float _offset)
        {
            name = _name;
            offset = _offset;
            Build();
        }

        /// <summary>
        /// Guarded by inited, so a second call does nothing until Clear resets the flag.
        /// </summary>
        public void BuildSelf()
        {
            if (inited)
            {
                return;
            }
            // The plan's local position is always (0, offset, 0), so horizontal placement comes
            // entirely from the parent.
            transform.localPosition = new Vector3(0f, offset, 0f);
            SetupDumpBody();
            inited = true;

            // Inside a building, merged placements stay hidden unless AlwaysShowInsideObjs is set.
            // Under the World they keep their current active state.
            if (this.ParentObject.ClsID != BaseObjID.World)
            {
                this.combinePlacmentRoot.gameObject.SetActive(alwaysShowInsideObjs);
            }
        }

        /// <summary>
        /// Order matters here: BuildSelf creates the body and sets the position before CalBounds
        /// measures the roots, and only then are the children built. Each child kind is built in
        /// list order.
        /// </summary>
        public override void Build()
        {
            BuildSelf();
            // Bounds are taken from the children's transforms as they are at this point, before
            // the loops below build them.
            CalBounds();

            //集合
            for (int i = 0; i < this.groupList.Count; i++)
            {
                this.groupList[i].Build();
            }

            //放置物
            for (int i = 0; i < this.placementList.Count; i++)
            {
                this.placementList[i].Build();
            }
            

            //路线
            for (int i = 0; i < this.routeList.Count; i++)
            {
                this.routeList[i].Build();
            }
            //文字
            for (int i = 0; i < this.text3DList.Count; i++)
            {
                Text3D text = this.text3DList[i];
                text.Build();
            }

            for (int i = 0; i < this.wayPointList.Count; i++)
            {
                this.wayPointList[i].Build();
            }

            
			for (int i = 0; i < this.heatmapObjList.Count; i++)
			{
				this.heatmapObjList[i].Build();
            }

            //管线
            for (int i = 0; i < this.pipeLineList.Count; i++)
            {
                this.pipeLineList[i].Build();
            }

            for (int i = 0; i < this.leakWaterLineList.Count; i++)
            {
                this.leakWaterLineList[i].Build();
            }

            //线段
            for (int i = 0; i < this.lineList.Count; i++)
            {
                this.lineList[i].Build();
            }

            for (int i = 0; i < this.curveLineList.Count; i++)
            {
                this.curveLineList[i].Build();
            }

            for (int i = 0; i < this.arrowLineList.Count; i++)
            {
                this.arrowLineList[i].Build();
            }

            for (int i = 0; i < this.arrowDataLineList.Count; i++)
            {
                this.arrowDataLineList[i].Build();
            }
        }

		/// <summary>
		/// Replaces the body with a fresh one. The old body is destroyed first, so calling this
		/// again never leaves two bodies under the plan.
		/// </summary>
		public void SetupDumpBody()
		{
			if (body != null)
			{
				UnityEngine.Object.Destroy(body);
				body = null;
			}
			// Outer plans end here with body null. That is why GetSize and other uses of body
			// apply only to inner plans.
			if (!isInner)
            {
                return;
            }

			Vector3 size = new Vector3(10f, 1f, 10f);
			// The parent is taken to be a Building. Its size sets the horizontal scale of the pick
			// plane, and the 10 by 10 value above is replaced right away.
			Building building = parentObject as Building;
			size =  building.GetSize();
		
			body = new GameObject("Body");
			body.transform.parent = transform;
			body.transform.localPosition = Vector3.zero;

			//拾取平面
			if (BaseApp.Instance.IsEditing)
			{
				//使用插件布局中的可进入，可拾取的地板平面
				dumpPlane = ObjectUtil.CreateWirePlane();
				// The collider is 100 by 100 in local space and nearly flat, and the plane's scale
				// multiplies it. With a building size.x of 20, for example, the collider spans
				// 2000 units along x, giving a wide surface at floor level for picking.
				BoxCollider dumpBoxClider = dumpPlane.AddComponent<BoxCollider>();
				dumpBoxClider.size = new Vector3(100f, 0.001f, 100f);

				dumpPlane.transform.parent = body.transform;
				dumpPlane.transform.localPosition = Vector3.zero;
				dumpPlane.transform.localScale = new Vector3(size.x, 1, size.z);
				//地板
				Renderer r = dumpPlane.GetComponent<Renderer>();
				r.material = new Material(Shader.Find("Diffuse"));
				r.material.color = new Color(0, 1, 0, 0.09765625f);
				// Created inactive, and Show turns it on and off with the plan.
				dumpPlane.SetActive(false);
		
			}
		}

        /// <summary>
        /// Tears the plan down and reverses Awake and Build. It does nothing beyond base.Clear on a
        /// plan that was never built, and it sets inited back to false so BuildSelf can run again.
        /// </summary>
        public override void Clear()
        {
            base.Clear();
            if (!inited)
            {
                return;
            }

            // Unsubscribes Switch3D_CallBack from Switch3DPanel's event.
            Switch3DPanel.Instance.OnChanged -= Switch3D_CallBack;
            // Every category is walked from the last index down to zero. The index stays valid
            // even if DestroyObject removes the entry from this list, and each list is emptied
            // afterwards anyway. Detaching the transform first takes the object off the plan's
            // roots at once rather than at end of frame.
            for (int i = groupList.Count - 1; i >= 0; i--)
            {
                PlacementGroup group = this.groupList[i];
                group.transform.parent = null;
                manager.DestroyObject(group.ID);
            }
            groupList.Clear();
            //放置物
            for (int i = placementList.Count - 1; i >= 0 ; i--)
            {
                Placement p = this.placementList[i];
                p.transform.parent = null;                
                manager.DestroyObject(p.ID);
            }
            placementList.Clear();

            //窗户
            for (int i = doorOrWindowList.Count - 1; i >= 0; i--)
            {
                DoorOrWindow doorORWin = this.doorOrWindowList[i];
                doorORWin.transform.parent = null;
                manager.DestroyObject(doorORWin.ID);
            }

            this.doorOrWindowList.Clear();

            //墙体
            for (int i = wallList.Count - 1; i > -1 ; i--)
            {
                Wall w = this.wallList[i];
                w.transform.parent = null;
                manager.DestroyObject(w.ID);
            }
            wallList.Clear();
            //墙阳角
            for (int i = cornerList.Count - 1; i > -1 ; i--)
            {
                WallCorner c = this.cornerList[i];
                c.transform.parent = null;
                manager.DestroyObject(c.ID);
            }
            this.cornerList.Clear();
            //房间
            for (int i = roomList.Count - 1; i > -1; i--)
            {
                Room r = this.roomList[i];
                r.transform.parent = null;
                manager.DestroyObject(r.ID);
            }
            this.roomList.Clear();
            //路线
            for (int i = routeList.Count - 1; i > -1; i--)
            {
                Route r = this.routeList[i];
                r.transform.parent = null;
                manager.DestroyObject(r.ID);
            }
            this.routeList.Clear();

            //管线
            for (int i = pipeLineList.Count - 1; i > -1; i--)
            {
                PipeLine r = this.pipeLineList[i];
                r.transform.parent = null;
                manager.DestroyObject(r.ID);
            }
            this.pipeLineList.Clear();


            for (int i = leakWaterLineList.Count - 1; i > -1; i--)
            {
                LeakWaterLine r = this.leakWaterLineList[i];
                r.transform.parent = null;
                manager.DestroyObject(r.ID);
            }
            this.leakWaterLineList.Clear();


            //文字
            for (int i = text3DList.Count - 1; i > -1; i--)
            {
                Text3D t = this.text3DList[i];
                t.transform.parent = null;
                manager.DestroyObject(t.ID);
            }
            text3DList.Clear();

            //线段
            for (int i = lineList.Count - 1; i > -1; i--)
            {
                Line l = this.lineList[i];
                l.transform.parent = null;
                manager.DestroyObject(l.ID);
            }
            lineList.Clear();


            //曲线
            for (int i = curveLineList.Count - 1; i > -1; i--)
            {
                CurveLine l = this.curveLineList[i];
                l.transform.parent = null;
                manager.DestroyObject(l.ID);
            }
            curveLineList.Clear();


            //箭头轨迹线
            for (int i = arrowLineList.Count - 1; i > -1; i--)
            {
                ArrowLine l = this.arrowLineList[i];
                l.transform.parent = null;
                manager.DestroyObject(l.ID);
            }
            arrowLineList.Clear();

            //箭头数据画线
            for (int i = arrowDataLineList.Count - 1; i > -1; i--)
            {
                ArrowDataLine l = this.arrowDataLineList[i];
                l.transform.parent = null;
                manager.DestroyObject(l.ID);
            }
            arrowDataLineList.Clear();
		
            for (int i = wayPointList.Count - 1; i > -1; i--)
            {
                WayPoint w = this.wayPointList[i];
                w.transform.parent = null;
                manager.DestroyObject(w.ID);
            }
            wayPointList.Clear();


			for (int i = heatmapObjList.Count - 1; i > -1; i--)
			{
				HeatmapObj h = this.heatmapObjList[i];
				h.transform.parent = null;
				manager.DestroyObject(h.ID);
            }
            heatmapObjList.Clear();



			//延展线
			for (int i = longCurvelineList.Count - 1; i > -1; i--)
			{
                LongCurveLine l = this.longCurvelineList[i];
                l.transform.parent = null;
				manager.DestroyObject(l.ID);
            }
            longCurvelineList.Clear();



			//延展线
			for (int i = longlineList.Count - 1; i > -1; i--)
			{
                LongLine l = this.longlineList[i];
                l.transform.parent = null;
				manager.DestroyObject(l.ID);
            }
            longlineList.Clear();

            for (int i = polygonList.Count - 1; i > -1; i--)
            {
                Polygon p = this.polygonList[i];
                p.transform.parent = null;
                manager.DestroyObject(p.ID);
            }
            polygonList.Clear();

            for (int i = cubePolygonList.Count - 1; i > -1; i--)
            {
                CubePolygon p = this.cubePolygonList[i];
                p.transform.parent = null;
                manager.DestroyObject(p.ID);
            }
            cubePolygonList.Clear();

            //风管房间顶
            for (int i = 0; i < combineCeilingList.Count; i++)
            {
                // Merged meshes are plain GameObjects, not scene objects, so they go through
                // UnityEngine.Object.Destroy rather than the manager.
                UnityEngine.Object.Destroy(combineCeilingList[i]);
            }
            combineCeilingList.Clear();
            //平顶
            for (int i = 0; i < combineFloorList.Count; i++)
            {
                UnityEngine.Object.Destroy(combineFloorList[i]);
            }
            combineFloorList.Clear();

            for (int i = 0; i < combineRoofList.Count; i++)
            {
                UnityEngine.Object.Destroy(combineRoofList[i]);
            }
            combineRoofList.Clear();

            // Combined walls are also detached and given the "Finish" tag before the destroy is
            // queued.
            for (int i = 0; i < combineWallList.Count; i++)
            {
                combineWallList[i].transform.parent = null;
                combineWallList[i].tag = "Finish";
                UnityEngine.Object.Destroy(combineWallList[i]);
            }
			combineWallList.Clear();

			// Door and window objects held in the merged list are scene objects and are destroyed
			// through the manager by ID.
			for (int i = 0; i < combineDoorOrWinList.Count; i++)
			{
                manager.DestroyObject(combineDoorOrWinList[i].ID);
			}

            // Undoes NotifyParentChanged. An inner plan leaves its building's planList, and an
            // outer one clears the world's plan slot.
            if (isInner)
            {
                Building building = parentObject as Building;
                building.planList.Remove(this);
            }
            else
            {
                World world = parentObject as World;
                world.plan = null;
            }
            this.transform.parent = null;
            // Monitor data exists only if GetOrCreateMonitorData was called, so it is released
            // only then.
            if (monitorData != null)
            {
                MonitorManager.Instance.DestroyData(monitorData);
                monitorData = null;
            }

			UnityEngine.Object.Destroy(body);
			body = null;

            inited = false;
        }

        /// <summary>
        /// Computes ValidBounds and fits the collider cube to them. Under the World the cube is
        /// scaled to zero and ValidBounds is left unchanged.
        /// </summary>
        public void CalBounds()
        {
            if (ParentObject.ClsID == BaseObjID.World)
            {
                colliderCube.transform.localScale = Vector3.zero;
            }
            else
            {
                // An empty plan borrows the building's horizontal extent and gets one storey of
                // height. For example, with the plan at world y 6 and Height 3, the box is centred
                // at y 7.5 with size y 3, so it spans 6 to 9.
                if (IsEmpty())
                {
                    Building building = parentObject as Building;
                    if (building == null)
                    {
                        return;
                    }
                    // If the parent is not a Building, the method returns before CalColliderCube,
                    // so the cube keeps its previous size.
                    Vector3 center = this.transform.position;
                    center.y += Height / 2f;
                    Bounds b = building.ValidBounds;
                    Vector3 size = b.size;
                    size.y = height;
                    b.size = size;
                    Vector3 bCenter = b.center;
                    bCenter.y = center.y;
                    b.center = bCenter;
                    ValidBounds = b;
                }
                else
                {
                    // Corners give the outline. When there are none, the zero-size result makes it
                    // fall back to the merged walls.
                    validBounds = ObjectUtil.CalculateBounds(cornerRoot);
                    if (validBounds.size == Vector3.zero)
                    {
                        validBounds = ObjectUtil.CalculateBounds(combineWallRoot);
                    }

                    // Placements widen the box only when they actually have extent. Encapsulating
                    // a zero-size box would pull the bounds toward its centre.
                    if(placementRoot.childCount > 0)
                    {
                        Bounds b = ObjectUtil.CalculateBounds(placementRoot);
                        if (b.size != Vector3.zero)
                        {
                            validBounds.Encapsulate(b);
                        }
                    }

                    if (combinePlacmentRoot.childCount > 0)
                    {
                        Bounds b = ObjectUtil.CalculateBounds(combinePlacmentRoot);
                        if (b.size != Vector3.zero)
                        {
                            validBounds.Encapsulate(b);
                        }
                    }

                    //////平面图
                    Vector3 size = validBounds.size;
                    // Whatever the content's real height, the box is forced to one storey starting
                    // at the plan's world y. For example, with y 6 and Height 3, the centre y is
                    // 7.5.
                    Vector3 center = validBounds.center;
                    size.y = Height;
                    center.y = this.transform.position.y + Height / 2f;
                    validBounds.center = center;
                    validBounds.size = size;
                }
                CalColliderCube();
            }
        }

        /// <summary>
        /// Moves the collider cube onto ValidBounds. The size is written as local scale under the
        /// plan, so it equals the world size only while the plan and its ancestors are unscaled.
        /// </summary>
        public void CalColliderCube()
        {
            colliderCube.transform.position = ValidBounds.center;
            colliderCube.transform.localScale = ValidBounds.size;
            colliderCube.transform.localRotation = parentObject.transform.rotation;
        }

        /// <summary>
        /// Returns the live list, not a copy, so changes by the caller change the plan.
        /// </summary>
        public List<DoorOrWindow> GetAllDoorOrWins()
        {
            return doorOrWindowList;
        }

        /// <summary>
        /// 返回指定当前层指定墙线的所有相交墙线
        /// </summary>
        /// <returns></returns>
        public void GetIntersectWalls(Wall wall, out List<Wall> intersectWalls)
        {
            // A new list is made on every call. The wall itself is skipped by Equals, and every
            // other wall whose PathPoints segments GraphicAlgorithm reports as intersecting is
            // added, in wallList order.
            intersectWalls = new List<Wall>();
            for (int i = 0; i < wallList.Count; i++)
            {
                if (wall.Equals(wallList[i]))
                {
                    continue;
                }
                else
                {
                    if (GraphicAlgorithm.IsLineSegmentIntersected(wall.PathPoints, wallList[i].PathPoints))
                    {
                        intersectWalls.Add(wallList[i]);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the first other wall, in wallList order, that WallsAlgorithm reports as
        /// overlapping, or null when there is none.
        /// </summary>
        public Wall GetOverlapWall(Wall wall)
        {
            for (int i = 0; i < wallList.Count; i++)
            {
                if (wallList[i].Equals(wall))
                {
                    continue;
                }
                if (WallsAlgorithm.IsWallOverlap(wallList[i], wall))
                {
                    return wallList[i];
                }
            }
            return null;
        }

		/// <summary>
		/// Collects the rooms with ShouldBuild false. FindSimilarRoom skips exactly these rooms, so
		/// they never take part in room matching.
		/// </summary>
		public List<Room> GetOutsideRooms()
		{
			List<Room> tempList = new List<Room>();
			for(int i = 0; i < roomList.Count; i++)
			{
				Room room = roomList[i];
				if(room.ShouldBuild == false)
				{
					tempList.Add(room);
				}
			}
			return tempList;
		}

        /// <summary>
        /// Highlights the merged wall, ceiling and floor roots as one and recomputes bounds. An
        /// empty plan has no geometry to highlight, so its collider cube is made visible instead.
        /// </summary>
        public override void OnSelect()
        {
            selected = true;
            selEffect.Select(combineWallRoot.gameObject, highColor);
            selEffect.Select(combineCeilingRoot.gameObject, highColor);
            selEffect.Select(combineFloorRoot.gameObject, highColor);
            CalBounds();
            // Only the empty case turns the cube renderer on. OnDeselect turns it off again under
            // the same test.
            if (IsEmpty())
            {
                colliderCube.GetComponent<MeshRenderer>().enabled = true;
            }
        }

        public override void OnDeselect()
        {
            selEffect.Deselect(combineWallRoot.gameObject);
            selEffect.Deselect(combineCeilingRoot.gameObject);
            selEffect.Deselect(combineFloorRoot.gameObject);
            if (IsEmpty())
            {
                colliderCube.GetComponent<MeshRenderer>().enabled = false;
            }
        }

        /// <summary>
        /// Compares the simplified outlines in both directions. The polygons count as the same when
        /// neither InsidePolygon call returns 2.
        /// </summary>
        private bool IsTheSamePoly(RoomAlgoritmData a, RoomAlgoritmData b)
		{
			List<DVector3> aPoly = a.simplyPolyData;
			List<DVector3> bPoly = b.simplyPolyData;
			if (GeometricAlgorithm.InsidePolygon(aPoly, bPoly) != 2 && GeometricAlgorithm.InsidePolygon(bPoly, aPoly) != 2)
			{
				return true;
			}
			return false;
		}

        /// <summary>
        /// Looks for an existing built room that matches the new outline and reports how: -1 when
        /// the new outline's area is zero or less, 1 for the same polygon with identical surround
        /// points, 2 for the same polygon with different points, 3 for a different polygon with
        /// identical surround corners, and 0 when no room matches. The first matching room in
        /// roomList order wins.
        /// </summary>
        public int FindSimilarRoom(RoomAlgoritmData roomData, out Room findRoom)
        {
            findRoom = null;
            // A degenerate outline returns before any room is looked at, so findRoom stays null.
            if (GeometricAlgorithm.area_of_polygon(roomData.mSurroundPoints) <= 0)
            {
                return -1;
            }
            for (int i = 0; i < roomList.Count; i++)
            {
                Room room = roomList[i];
                // Rooms with ShouldBuild false (see GetOutsideRooms) never match.
                if (!room.ShouldBuild)
                {
                    continue;
                }
                // The polygon test comes first, so a room sharing both polygon and corners reports
                // 1 or 2, never 3.
                if (IsTheSamePoly(roomData, room.room_algorithm_data))
                {
                    findRoom = room;
                    if (Util.IsSameList(roomData.mSurroundPoints, room.room_algorithm_data.mSurroundPoints))
                    {
                        return 1;
                    }
                    else
                    {
                        return 2;
                    }
                }
                else if (Util.IsSameList(roomData.mSurroundCorners, room.room_algorithm_data.mSurroundCorners))
                {
                    findRoom = room;
                    return 3;
                }
            }
            // Also reached when roomList is empty.
            return 0;
        }

        /// <summary>
        /// Finds the room outlines of the given walls (RoomAlgorithm.AutoDetectRoomCorners).
        /// </summary>
        public void AutoDetectRoomCorners(List<Wall> walls, List<WallCorner> corners, out List<RoomAlgoritmData> roomDatas)
        {
            RoomAlgorithm.AutoDetectRoomCorners(walls, corners, out roomDatas);
        }

        /// <summary>
        /// Makes this plan's rooms those of roomDatas and returns them, one per entry in the same
        /// order. An old room with the very same outline (FindSimilarRoom gives 1) stays as it is;
        /// any other entry gets a new room, which takes the name and tile settings of a similar old
        /// room when there is one. Old rooms that no entry kept are destroyed afterwards.
        /// </summary>
        public List<Room> GenerateRoom(List<RoomAlgoritmData> roomDatas)
        {
            // A snapshot of the rooms present on entry. Only these are candidates for destruction
            // at the end, even if new rooms created below join roomList.
            List<Room> oldRooms = new List<Room>(roomList);
            // keptRooms ensures an old room is reused by at most one entry. For example, if
            // entries 0 and 1 both match room A with result 1, entry 0 keeps A and entry 1 gets a
            // new room that copies A's name and tiles.
            List<Room> keptRooms = new List<Room>();
            Room[] similarRooms = new Room[roomDatas.Count];
            bool[] keep = new bool[roomDatas.Count];
            // First pass: only decides which old rooms survive, so the creation pass below knows
            // every keep choice before it builds anything.
            for (int i = 0; i < roomDatas.Count; i++)
            {
                Room similar;
                int match = FindSimilarRoom(roomDatas[i], out similar);
                similarRooms[i] = similar;
                // Results 2 and 3 still record the similar room, so the new room can copy its
                // settings, but they do not keep it.
                if (match == 1 && !keptRooms.Contains(similar))
                {
                    keep[i] = true;
                    keptRooms.Add(similar);
                }
            }

            // Second pass: fills the result in the same order as roomDatas.
            List<Room> rooms = new List<Room>();
            for (int i = 0; i < roomDatas.Count; i++)
            {
                if (keep[i])
                {
                    rooms.Add(similarRooms[i]);
                    continue;
                }
                // With no similar room, the new room uses the default block size and no texture
                // bundle.
                Room room = manager.CreateObject<Room>(manager.GenObjectID(), this);
                Room src = similarRooms[i];
                if (src == null)
                {
                    room.BuildParam(roomDatas[i], Floor.DefaultBlockSize.x, Floor.DefaultBlockSize.y, null);
                }
                else
                {
                    room.name = src.name;
                    room.BuildParam(roomDatas[i], src.mBlockWidth, src.mBlockHeight, src.mTexBundleID);
                    // BuildParam resets the floor to its defaults, so the old tiles are put back
                    // and the room built again with them.
                    Floor floor = room.GetFloor();
                    floor.BlockSize = new Vector2(src.mBlockWidth, src.mBlockHeight);
                    floor.TextureBundleID = src.mTexBundleID;
                    room.Build();
                }
                rooms.Add(room);
            }

            // Destruction runs last, after every new room has copied what it needed from similar
            // old rooms that are about to go.
            for (int i = 0; i < oldRooms.Count; i++)
            {
                if (!keptRooms.Contains(oldRooms[i]))
                {
                    manager.DestroyObject(oldRooms[i].ID);
                }
            }
            return rooms;
        }

        /// <summary>
        /// Passes the 2D/3D flag to walls, corners and doors. A hidden plan ignores the switch
        /// entirely, and Show later brings doors back in line from the camera's projection.
        /// </summary>
        public void Switch3D_CallBack(bool flag)
        {
            if  (!IsShown)
            {
                return;
            }
            // 墙体
            int wallNumber = wallList.Count;
            for (int i = 0; i < wallNumber; i++)
            {
                Wall wall = wallList[i];
                wall.Switch3D(flag);
            }
            // 墙阳角
            wallNumber = cornerList.Count;
            for (int i = 0; i < wallNumber; i++)
            {
                WallCorner corner = cornerList[i];
                corner.Switch3D(flag);
            }

			for (int i = 0; i < doorOrWindowList.Count; i++)
			{
				doorOrWindowList[i].Switch3D(flag);
			}
        }

        /// <summary>
        /// Asks each room to refresh its items, in roomList order.
        /// </summary>
        public void ShowAllRoomsItems()
        {
            for (int i = 0; i < roomList.Count; i++)
            {
                Room room = roomList[i];
                room.ShowRoomItems();
            }
        }

        /// <summary>
        /// Shows or hides everything on the plan. An empty plan only recomputes bounds and toggles
        /// the collider cube, then returns. Otherwise each category is toggled, and placements,
        /// groups, walls and corners are skipped while their root GameObject is inactive.
        /// </summary>
        public override void Show(bool bShow)
        {
            base.Show(bShow);

            if (dumpPlane)
            {
                dumpPlane.SetActive(bShow);
            }

            
            // For an empty plan the cube's size follows the current building bounds every time the
            // plan is shown.
            if (IsEmpty())
            {
                CalBounds();
                colliderCube.SetActive(bShow);
                return;
            }

            colliderCube.SetActive(bShow);
            // A placement root switched off elsewhere keeps its placements and groups as they are.
            if (placementRoot.gameObject.activeSelf)
            {
                for (int i = 0; i < this.groupList.Count; i++)
                {
                    PlacementGroup group = this.groupList[i];
                    group.Show(bShow);
                    group.PickEnabled = bShow;
                }

                //放置物
                for (int i = 0; i < this.placementList.Count; i++)
                {
                    Placement p = this.placementList[i];
                    
                    p.Show(bShow);
                    p.PickEnabled = bShow;
                }
            }

            //房间
            int roomNumber = this.roomList.Count;
            // Rooms are switched by SetActive rather than Show, then asked to refresh their items.
            for (int i = 0; i < roomNumber; i++)
            {
                Room r = this.roomList[i];
                r.gameObject.SetActive(bShow);
                r.ShowRoomItems();
            }
            //墙体
            if (wallRoot.gameObject.activeSelf)
            {
                roomNumber = wallList.Count;
                for (int i = 0; i < roomNumber; i++)
                {                        
                    Wall w = this.wallList[i];

                    // Showing or hiding the plan always ends any reference mode on walls, and on
                    // corners below.
                    if(w.EnableReferenceMode)
                    {
                        w.EnableReferenceMode = false;
                    }

                    // A wall whose IsShowStatus is false receives Show(false) even when the plan
                    // is being shown, so hidden walls stay hidden. Picking still follows bShow.
                    if (w.IsShowStatus)
                    {
                        w.Show(bShow);
                    }
                    else
                    {
                        w.Show(w.IsShowStatus);
                    }

                    w.PickEnabled = bShow;
                    // Wall length labels change only in an orthographic (2D) view with
                    // EnableAllLengthText set.
                    if (Global.mainCamera.orthographic && Wall.EnableAllLengthText)
                    {
                        w.ShowWallLengthTxt(bShow);
                    }
                }
            }

            if (cornerRoot.gameObject.activeSelf)
            {
                roomNumber = this.cornerList.Count;
                for (int i = 0; i < roomNumber; i++)
                {
                    WallCorner c = this.cornerList[i];

                    if (c.EnableReferenceMode)
                    {
                        c.EnableReferenceMode = false;
                    }

                    c.Show(bShow);
                    c.PickEnabled = bShow;
                }
            }

            //路线
            roomNumber = this.routeList.Count;
            for (int i = 0; i < roomNumber; i++)
            {
                Route r = this.routeList[i];
                r.Show(bShow);
                r.PickEnabled = bShow;
            }

            //管线
            roomNumber = this.pipeLineList.Count;
            for (int i = 0; i < roomNumber; i++)
            {
                PipeLine r = this.pipeLineList[i];
                r.Show(bShow);
                r.PickEnabled = bShow;
            }

            roomNumber = this.leakWaterLineList.Count;
            for (int i = 0; i < roomNumber; i++)
            {
                LeakWaterLine r = this.leakWaterLineList[i];
                r.Show(bShow);
                r.PickEnabled = bShow;
            }
            //文字
            roomNumber = this.text3DList.Count;
            for (int i = 0; i < roomNumber; i++)
            {
                Text3D t = this.text3DList[i];
                t.Show(bShow);
                t.PickEnabled = bShow;
            }

            //线段
            for (int i = 0; i < this.lineList.Count; i++)
            {
                Line t = this.lineList[i];
                t.Show(bShow);
            }

            for (int i = 0; i < this.wayPointList.Count; i++)
            {
                WayPoint t = this.wayPointList[i];
                t.Show(bShow);
                t.PickEnabled = bShow;
            }


			for (int i = 0; i < this.heatmapObjList.Count; i++)
			{
				HeatmapObj t = this.heatmapObjList[i];
				t.Show(bShow);
				t.PickEnabled = bShow;
			}

            // Outside editing every door or window follows bShow. When shown, each is switched to
            // 3D exactly when the main camera is not orthographic.
            if (!BaseApp.Instance.IsEditing)
            {
                for (int i = 0; i < doorOrWindowList.Count; i++)
                {
                    DoorOrWindow doorOrWin = this.doorOrWindowList[i];
                    doorOrWin.Show(bShow);
                    doorOrWin.PickEnabled = bShow;
					if (bShow)
					{
						doorOrWin.Switch3D(!Global.mainCamera.orthographic);
					}
					
                }
            }
            else
            {
                // In editing, doors and windows change only when their attached wall has
                // IsShowStatus true, so openings in hidden walls are left as they are.
                for (int i = 0; i < doorOrWindowList.Count; i++)
                {
                    DoorOrWindow doorOrWin = this.doorOrWindowList[i];
					if (doorOrWin.AttachWall.IsShowStatus)
					{

						doorOrWin.Show(bShow);
						doorOrWin.PickEnabled = bShow;
						if (bShow)
						{
							doorOrWin.Switch3D(!Global.mainCamera.orthographic);
						}
					}
					
                }
            }
            
            for (int i = 0; i < curveLineList.Count; i++)
            {
                CurveLine curveLine = curveLineList[i];
                curveLine.Show(bShow);
                curveLine.PickEnabled = bShow;
            }

            for (int i = 0; i < arrowLineList.Count; i++)
            {
                ArrowLine curveLine = arrowLineList[i];
                curveLine.Show(bShow);
                curveLine.PickEnabled = bShow;
            }

            for (int i = 0; i < arrowDataLineList.Count; i++)
            {
                ArrowDataLine curveLine = arrowDataLineList[i];
                curveLine.Show(bShow);
                curveLine.PickEnabled = bShow;
            }

            combineWallRoot.gameObject.SetActive(bShow);

            // The merged roof root is deactivated whether the plan is being shown or hidden.
            combineRoofRoot.gameObject.SetActive(false);
            combineFloorRoot.gameObject.SetActive(bShow);
            combineCeilingRoot.gameObject.SetActive(bShow);
            combineWinOrDoorRoot.gameObject.SetActive(bShow);

            this.combinePlacmentRoot.gameObject.SetActive(bShow);

            for (int i = 0; i < polygonList.Count; i++)
            {
                Polygon p = polygonList[i];
                p.Show(bShow);
                p.PickEnabled = bShow;
            }

            for (int i = 0; i < cubePolygonList.Count; i++)
            {
                CubePolygon p = cubePolygonList[i];
                p.Show(bShow);
                p.PickEnabled = bShow;
            }

            for (int i = 0; i < longlineList.Count; i++)
            {
                LongLine l = longlineList[i];
                l.Show(bShow);
                l.PickEnabled = bShow;
            }


            for (int i = 0; i < longCurvelineList.Count; i++)
            {
                LongCurveLine l = longCurvelineList[i];
                l.Show(bShow);
                l.PickEnabled = bShow;
            }
        }

		/// <summary>
		/// True when the point's y lies from the plan's world y up to y plus height, both ends
		/// included. For example, with the plan at y 3 and height 3, points at y 3 and y 6 are both
		/// inside. x and z are not checked.
		/// </summary>
		public bool IsInSpace(Vector3 point)
		{
            Vector3 planPos = this.transform.position;
			float min = planPos.y;
			float max = min + height;
			if (point.y >= min && point.y <= max)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// 楼层面积(m2)
		/// </summary>
		public double GetArea()
		{
			// Adds area_of_polygon over each room's SurroundPoints. Rooms whose result is zero or
			// negative add nothing, so an empty plan returns 0.
			double sum = 0;
			for(int i=0;i<this.roomList.Count;i++)
			{
                double roomArea = GeometricAlgorithm.area_of_polygon(this.roomList[i].SurroundPoints);
                if (roomArea > 0)
                {
                    sum = sum + roomArea;
                }			
			}
			return sum;
		}

		public Vector3 getPosition()
		{
			return this.transform.position;
		}
        
        /// <summary>
        /// Removes the merged meshes and shows the original placements again. Destroy takes effect
        /// at the end of the frame, so children stay in place while the loop walks indices up to
        /// the count read beforehand.
        /// </summary>
        public void DestoryFloorPlanCombineObjects()
        {
            int childCount = 0;
            childCount = combineWallRoot.childCount;
            // The lists are cleared after their roots' children are destroyed. Objects in a list
            // but not under its root are dropped from the list without being destroyed.
            for (int i = 0; i < childCount; i++)
            {
                Transform temp = combineWallRoot.GetChild(i);
                GameObject.Destroy(temp.gameObject);
            }
            combineWallList.Clear();

            childCount = combineFloorRoot.childCount;
            for (int i = 0; i < childCount; i++)
            {
                Transform temp = combineFloorRoot.GetChild(i);
                GameObject.Destroy(temp.gameObject);
            }
            combineFloorList.Clear();

            childCount = combineRoofRoot.childCount;
            for (int i = 0; i < childCount; i++)
            {
                Transform temp = combineRoofRoot.GetChild(i);
                GameObject.Destroy(temp.gameObject);
            }
            combineRoofList.Clear();

            childCount = combineCeilingRoot.childCount;
            for (int i = 0; i < childCount; i++)
            {
                Transform temp = combineCeilingRoot.GetChild(i);
                GameObject.Destroy(temp.gameObject);
            }
            combineCeilingList.Clear();

            childCount = combinePlacmentRoot.childCount;
            for (int i = 0; i < childCount; i++)
            {
                Transform temp = combinePlacmentRoot.GetChild(i);
                GameObject.Destroy(temp.gameObject);
            }
            combinePlacementList.Clear();

            // Placements become active again so they stand in for the destroyed merged placement
            // meshes.
            for (int i = 0; i < placementList.Count; i++)
            {
                placementList[i].gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Script view of the placements. It is rebuilt only while PlacementsContainerDirty is
        /// true, and each slot holds the placement's jsObject at the same index. The loop uses a
        /// uint index because Jurassic array slots take unsigned indices, and casts back to int for
        /// the list.
        /// </summary>
        public Jurassic.Library.ArrayInstance placements
        {
            get
            {
                if (PlacementsContainerDirty)
                {
                    placementJurArray = JSManager.Instance.engine.Array.Construct();
                    for (uint i = 0; i < placementList.Count; i++)
                    {
                        this.placementJurArray.SetPropertyValue(i, placementList[(int)i].jsObject, false);
                    }
                    PlacementsContainerDirty = false;
                }

                return this.placementJurArray;
            }
        }

        public Jurassic.Library.ArrayInstance curvelines
        {
            get
            {
                if (CurveLinesContainerDirty)
                {
                    curveLinesJurArray = JSManager.Instance.engine.Array.Construct();
                    for (uint i = 0; i < curveLineList.Count; i++)
                    {
                        this.curveLinesJurArray.SetPropertyValue(i, curveLineList[(int)i].jsObject, false);
                    }
                    CurveLinesContainerDirty = false;
                }

                return this.curveLinesJurArray;
            }
        }

        public Jurassic.Library.ArrayInstance arrowlines
        {
            get
            {
                if (ArrowLinesContainerDirty)
                {
                    arrowLinesJurArray = JSManager.Instance.engine.Array.Construct();
                    for (uint i = 0; i < arrowLineList.Count; i++)
                    {
                        this.arrowLinesJurArray.SetPropertyValue(i, arrowLineList[(int)i].jsObject, false);
                    }
                    ArrowLinesContainerDirty = false;
                }

                return this.arrowLinesJurArray;
            }
        }

        public Jurassic.Library.ArrayInstance groups
        {
            get
            {
                if (GroupsContainerDirty)
                {
                    groupsJurArray = JSManager.Instance.engine.Array.Construct();
                    for (uint i = 0; i < groupList.Count; i++)
                    {
                        this.groupsJurArray.SetPropertyValue(i, groupList[(int)i].jsObject, false);
                    }
                    GroupsContainerDirty = false;
                }

                return this.groupsJurArray;
            }
        }

        public Jurassic.Library.ArrayInstance rooms
        {
            get
            {
                // The rooms array is built on the first read while the field is null and is
                // governed by no dirty flag, so later reads return that same array.
                if (roomsJurArray == null)
                {
                    roomsJurArray = JSManager.Instance.engine.Array.Construct();
                    for (uint i = 0; i < roomList.Count; i++)
                    {
                        this.roomsJurArray.SetPropertyValue(i, roomList[(int)i].jsObject, false);
                    }
                }
                return this.roomsJurArray;
            }
        }

        public Jurassic.Library.ArrayInstance routes
        {
            get
            {
                if (RoutesContainerDirty)
                {
                    routesJurArray = JSManager.Instance.engine.Array.Construct();
                    for (uint i = 0; i < routeList.Count; i++)
                    {
                        this.routesJurArray.SetPropertyValue(i, routeList[(int)i].jsObject, false);
                    }
                    RoutesContainerDirty = false;
                }

                return this.routesJurArray;
            }
        }

        public Jurassic.Library.ArrayInstance text3Ds
        {
            get
            {
                if (Text3DsContainerDirty)
                {
                    text3DsJurArray = JSManager.Instance.engine.Array.Construct();
                    for (uint i = 0; i < text3DList.Count; i++)
                    {
                        this.text3DsJurArray.SetPropertyValue(i, text3DList[(int)i].jsObject, false);
                    }
                    Text3DsContainerDirty = false;
                }

                return this.text3DsJurArray;
            }
        }

        public Jurassic.Library.ArrayInstance pipelines
        {
            get
            {
                if (PipeLinesContainerDirty)
                {
                    pipeLinesJurArray = JSManager.Instance.engine.Array.Construct();
                    for (uint i = 0; i < pipeLineList.Count; i++)
                    {
                        this.pipeLinesJurArray.SetPropertyValue(i, pipeLineList[(int)i].jsObject, false);
                    }
                    PipeLinesContainerDirty = false;
                }

                return this.pipeLinesJurArray;
            }
        }

        public Jurassic.Library.ArrayInstance polygons
        {
            get
            {
                if (PolygonsContainerDirty)
                {
                    polygonsJurArray = JSManager.Instance.engine.Array.Construct();
                    for (uint i = 0; i < polygonList.Count; i++)
                    {
                        this.polygonsJurArray.SetPropertyValue(i, polygonList[(int)i].jsObject, false);
                    }
                    PolygonsContainerDirty = false;
                }

                return this.polygonsJurArray;
            }
        }



        public Jurassic.Library.ArrayInstance doorOrWindows
        {
            get
            {
                // Like rooms, this array is built only while the field is null and has no dirty
                // flag.
                if (doorOrWindowsJurArray == null)
                {
                    doorOrWindowsJurArray = JSManager.Instance.engine.Array.Construct();
                    for (uint i = 0; i < doorOrWindowList.Count; i++)
                    {
                        this.doorOrWindowsJurArray.SetPropertyValue(i, doorOrWindowList[(int)i].jsObject, false);
                    }
                }
                return this.doorOrWindowsJurArray;
            }
        }

        public Jurassic.Library.ArrayInstance leakwaterlines
        {
            get
            {
                if (LeakWaterLinesContainerDirty)
                {
                    leakWaterLinesJurArray = JSManager.Instance.engine.Array.Construct();
                    for (uint i = 0; i < leakWaterLineList.Count; i++)
                    {
                        this.leakWaterLinesJurArray.SetPropertyValue(i, leakWaterLineList[(int)i].jsObject, false);
                    }
                    LeakWaterLinesContainerDirty = false;
                }

                return this.leakWaterLinesJurArray;
            }
        }

        public Jurassic.Library.ArrayInstance arrowdatalines
        {
            get
            {
                if (ArrowDataLinesContainerDirty)
                {
                    arrowDataLinesJurArray = JSManager.Instance.engine.Array.Construct();
                    for (uint i = 0; i < arrowDataLineList.Count; i++)
                    {
                        this.arrowDataLinesJurArray.SetPropertyValue(i, arrowDataLineList[(int)i].jsObject, false);
                    }
                    ArrowDataLinesContainerDirty = false;
                }

                return this.arrowDataLinesJurArray;
            }
        }
        #endregion

        /// <summary>
        /// Same as the two-argument overload with nothing excluded.
        /// </summary>
        public void setTransparent(float transparency)
        {
            this.setTransparent(transparency, null);
        }

        ///  transparency 透明打开 值：0-1f
        public void setTransparent(float transparency, List<string> ignoreObjList)
        {
            string modifierName = "setPlanTransparent";
            string modifierNameRoom = "roomSetPlanTransparent";
            string combineModifierName = "combineSetTransparent";
            string clsID = this.ID;
            modifierName = modifierName + "_" + clsID;
            modifierNameRoom = modifierNameRoom + "_" + clsID;
            combineModifierName = combineModifierName + "_" + clsID;

            // The modifier names carry the plan's ID, so each plan has its own three modifiers.
            // For example, a plan with ID "f1" uses "setPlanTransparent_f1". Each modifier is
            // found or created, then given the transparency.
            MaterialModifier materialModifier = ModifierManager.Instance.FindModifier<MaterialModifier>(modifierName);
            if (materialModifier == null)
            {
                materialModifier = ModifierManager.Instance.CreateModifier<MaterialModifier>(modifierName);
            }
            materialModifier.SetTransparency(transparency);

            RoomTransparencyModifier roomTransparencyModifier = ModifierManager.Instance.FindModifier<RoomTransparencyModifier>(modifierNameRoom);
            if (roomTransparencyModifier == null)
            {
                roomTransparencyModifier = ModifierManager.Instance.CreateModifier<RoomTransparencyModifier>(modifierNameRoom);
            }
            roomTransparencyModifier.SetTransparency(transparency);

            //合并墙透明设置
            CombineObjModifer combineObjMod = ModifierManager.Instance.FindModifier<CombineObjModifer>(combineModifierName);
            if (combineObjMod == null)
            {
                combineObjMod = ModifierManager.Instance.CreateModifier<CombineObjModifer>(combineModifierName);
            }
            combineObjMod.SetTransparency(transparency);

            BaseObject obj = this;
            if (obj != null)
            {
                FloorPlan curfloor = (FloorPlan)obj;
                List<Placement> placements = curfloor.placementList;
                for (int i = 0; i < placements.Count; i++)
                {
                    Placement placement = placements[i];
                    // Placements and groups whose UserID is in ignoreObjList keep their look.
                    // Doors, windows, rooms and the merged objects are always included.
                    if (ignoreObjList != null && ignoreObjList.Contains(placement.UserID))
                    {
                        continue;
                    }
                    materialModifier.AddObject(placement);
                }

                List<PlacementGroup> groups = curfloor.groupList;
                for (int i = 0; i < groups.Count; i++)
                {
                    PlacementGroup group = groups[i];
                    if (ignoreObjList != null && ignoreObjList.Contains(group.UserID))
                    {
                        continue;
                    }
                    AddGroupToModifier(group, materialModifier);
                }

                // Doors and windows share the material modifier with placements, while rooms get
                // their own room modifier and the merged geometry is handled by passing the whole
                // plan.
                List<DoorOrWindow> wins = curfloor.doorOrWindowList;
                for (int i = 0; i < wins.Count; i++)
                {
                    DoorOrWindow win = wins[i];
                    materialModifier.AddObject(win);
                }

                List<Room> rooms = curfloor.roomList;
                for (int i = 0; i < rooms.Count; i++)
                {
                    Room room = rooms[i];
                    roomTransparencyModifier.AddObject(room);
                }

                combineObjMod.AddObject(curfloor);
                // Only the material modifier is told to update here.
                materialModifier.UpdateModify();
            }
        }

        /// <summary>
        /// Depth first: a group's own placements are added before its nested groups, so every
        /// placement at any depth reaches the modifier.
        /// </summary>
        private void AddGroupToModifier(PlacementGroup group, Modifier modifier)
        {
            List<Placement> placementsInGroup = group.placementList;
            for (int j = 0; j < placementsInGroup.Count; j++)
            {
                Placement placement = placementsInGroup[j];
                modifier.AddObject(placement);
            }

            List<PlacementGroup> innerGroups = group.groupList;
            for(int i = 0; i < innerGroups.Count; i++)
            {
                AddGroupToModifier(innerGroups[i], modifier);
            }
        }

        /// <summary>
        /// Looks up the same three per-plan modifier names as setTransparent and clears those that
        /// exist. It never creates one, so calling it before setTransparent does nothing.
        /// </summary>
        public void resetTransparent()
        {
            string modifierName = "setPlanTransparent";
            string modifierNameRoom = "roomSetPlanTransparent";
            string combineModifierName = "combineSetTransparent";
            string clsID = this.ID;
            modifierName = modifierName + "_" + clsID;
            modifierNameRoom = modifierNameRoom + "_" + clsID;
            combineModifierName = combineModifierName + "_" + clsID;

            MaterialModifier materialModifier = ModifierManager.Instance.FindModifier<MaterialModifier>(modifierName);
            if (materialModifier != null)
            {

                materialModifier.Clear();
            }

            RoomTransparencyModifier roomTransparencyModifier = ModifierManager.Instance.FindModifier<RoomTransparencyModifier>(modifierNameRoom);
            if (roomTransparencyModifier != null)
            {
                roomTransparencyModifier.Clear();
            }

            CombineObjModifer combineObjMod = ModifierManager.Instance.FindModifier<CombineObjModifer>(combineModifierName);
            if (combineObjMod != null)
            {
                combineObjMod.Clear();
            }
        }
    }
}
