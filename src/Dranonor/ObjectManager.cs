/*
 * Maps object class names and numeric class IDs to the Unity components that implement them, and
 * keeps the registry of live scene objects. ObjectFactory turns a class name into a class ID and
 * adds the matching BaseObject component to a GameObject. ObjectManager takes objects from
 * ObjectPoolManager, gives each a unique, optionally prefixed ID and registers it in objectDict
 * and objectList. It announces creation and destruction through its own delegates and, when
 * enableFireEvent is set, through EventManager. It also keeps named groups, tracked by each
 * object's GroupCount, and builds Jurassic script arrays over the registry for script callers.
 */
using CSharpVitamins;
using Jurassic;
using Jurassic.Library;
using LitJson;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Dranonor
{
    /// <summary>
    /// Static lookups between class names and class IDs, plus component creation for either key.
    /// The constructor publishes the instance through the static Instance property.
    /// </summary>
    public class ObjectFactory
    {
        public ObjectFactory()
        {
            // Each construction overwrites Instance, so the most recently created factory is the
            // one other code reaches through ObjectFactory.Instance.
            ObjectFactory.Instance = this;
        }
        public static ObjectFactory Instance { get; set; }
        /// <summary>
        /// Class names accepted by GetClsIdByType and AddComponent(GameObject, string). They are
        /// matched exactly and case-sensitively by the switch statements.
        /// </summary>
        public const string CLS_WORLD = "World";
        public const string CLS_BUILDING = "Building";
        public const string CLS_FLOORPLAN = "FloorPlan";
        public const string CLS_PLACEMENT = "Placement";
        public const string CLS_PLACEMENTGROUP = "PlacementGroup";
        public const string CLS_WALLCORNER = "WallCorner";
        public const string CLS_STRAIGHTMANUALWALL = "StraightManualWall";
        public const string CLS_PREFABWALL = "PrefabWall";
        public const string CLS_SUBPREFABWALL = "SubPrefabWall";
        public const string CLS_SUBSTRAIGHTMANUALWALL = "SubStraightManualWall";
        public const string CLS_DOORORWINDOW = "DoorOrWindow";
        public const string CLS_FLOOR = "Floor";
        public const string CLS_ROOF = "Roof";
        public const string CLS_CEILING = "Ceiling";
        public const string CLS_HUNGCEILING = "HungCeiling";
        public const string CLS_ROOM = "Room";
        public const string CLS_ROUTE = "Route";
        public const string CLS_ROUTEPOINT = "RoutePoint";
        public const string CLS_TEXT3D = "Text3D";
        public const string CLS_WAYPOINT = "WayPoint";
        public const string CLS_POSPOINT = "PosPoint";
        public const string CLS_HEATMAPOBJ = "HeatmapObj";
        public const string CLS_PIPELINE = "PipeLine";
        public const string CLS_LOFT = "Loft";
        public const string CLS_LOFTPOINT = "LoftPoint";
        public const string ClS_LINE = "Line";
        public const string CLS_LEAKWATERLINE = "LeakWaterLine";
        public const string CLS_VIDEOPROBE = "VideoProbe";
        public const string CLS_FACADE = "Facade";
        public const string CLS_CURVELINE = "CurveLine";
        public const string CLS_CURVELINEPOINT = "CurveLinePoint";
        public const string CLS_SUBDOORWINPREFABWALL = "SubDoorWinPrefabWall";
        public const string CLS_ARROWLINE = "ArrowLine";
        public const string CLS_ARROWDATALINE = "ArrowDataLine";
        public const string CLS_ARROWDATALINEPOINT = "ArrowDataLinePoint";
        public const string CLS_POLYGON = "Polygon";
        public const string CLS_POLYGONEDITPOINT = "PolygonEditPoint";
        public const string CLS_CIRCULARAREA = "CircularArea";
        public const string CLS_CUBEPOLYGON = "CubePolygon";
        public const string CLS_LONGCURVELINE = "LongCurveLine";
        public const string CLS_LONGLINE = "LongLine";

        /// <summary>
        /// Numeric class IDs. AddComponent(GameObject, int) and ObjectPoolManager.GetObject(int)
        /// dispatch on them, and BaseObject.ClsID is compared against them in the queries below.
        /// Changing a number changes which component an existing ID produces.
        /// </summary>
        public const int CLSID_WORLD = 0;
        public const int CLSID_BUILDING = 1;
        public const int CLSID_FLOORPLAN = 2;
        public const int CLSID_PLACEMENT = 3;
        public const int CLSID_PLACEMENTGROUP = 4;
        public const int CLSID_WALLCORNER = 5;
        public const int CLSID_STRAIGHTMANUALWALL = 6;
        public const int CLSID_PREFABWALL = 7;
        public const int CLSID_SUBPREFABWALL = 8;
        public const int CLSID_SUBSTRAIGHTMANUALWALL = 9;
        public const int CLSID_DOORORWINDOW = 10;
        public const int CLSID_FLOOR = 11;
        public const int CLSID_ROOF = 12;
        public const int CLSID_CEILING = 13;
        public const int CLSID_ROOM = 14;
        public const int CLSID_ROUTE = 15;
        public const int CLSID_ROUTEPOINT = 16;
        public const int CLSID_TEXT3D = 17;
        public const int CLSID_WAYPOINT = 18;
        public const int CLSID_POSPOINT = 19;
        public const int CLSID_HEATMAPOBJ = 20;
        public const int CLSID_PIPELINE = 21;
        public const int CLSID_LOFT = 22;
        public const int CLSID_LOFTPOINT = 23;
        public const int CLSID_LEAKWATERLINE = 24;
        public const int CLSID_VIDEOPROBE = 25;
        public const int CLSID_LINE = 26;
        public const int CLSID_FACADE = 27;
        public const int CLSID_CURVELINE = 28;
        public const int CLSID_CURVELINEPOINT = 29;
        public const int CLSID_SUBDOORWINPREFABWALL = 30;
        public const int CLSID_ARROWLINE = 31;
        public const int CLSID_ARROWDATALINE = 32;
        public const int CLSID_ARROWDATALINEPOINT = 33;
        public const int CLSID_POLYGON = 34;
        public const int CLSID_POLYGONEDITPOINT = 35;
        public const int CLSID_CIRCULARAREA = 36;
        public const int CLSID_CUBEPOLYGON = 37;
        public const int CLSID_LONGCURVELINE = 38;
        public const int CLSID_LONGLINE = 39;
        public const int CLSID_HUNGCEILING = 40;

        public const string TAG_WORLD = "World";
        public const string TAG_BUILDING = "Building";
        public const string TAG_FLOORPLAN = "FloorPlan";
        public const string TAG_PLACEMENT = "Placement";
        public const string TAG_PLACEMENTGROUP = "PlacementGroup";
        public const string TAG_WALLCORNER = "WallCorner";
        public const string TAG_WALL = "Wall";
        public const string TAG_DOORORWINDOW = "DoorOrWindow";
        public const string TAG_FLOOR = "Floor";
        public const string TAG_ROOF = "Roof";
        public const string TAG_CEILING = "Ceiling";
        public const string TAG_HUNGCEILING = "HungCeiling";
        public const string TAG_ROOM = "Room";
        public const string TAG_ROUTEPOINT = "RoutePoint";
        public const string TAG_TEXT3D = "Text3D";
        public const string TAG_WAYPOINT = "WayPoint";
        public const string TAG_POSPOINT = "PosPoint";
        public const string TAG_HEATMAPOBJ = "HeatmapObj";
        public const string TAG_LOFT = "Loft";
        public const string TAG_LOFTPOINT = "LoftPoint";
        public const string TAG_LINE = "Line";
        public const string TAG_FACADE = "Facade";
        public const string TAG_CURVELINE = "CurveLine";
        public const string TAG_CURVELINEPOINT = "CurveLinePoint";
        public const string TAG_ARROWLINE = "ArrowLine";
        public const string TAG_ARROWDATALINE = "ArrowDataLine";
        public const string TAG_POLYGON = "Polygon";
        public const string TAG_POLYGONEDITPOINT = "PolygonEditPoint";
        public const string TAG_CIRCULARAREA = "CircularArea";
        public const string TAG_CUBEPOLYGON = "CubePolygon";
        public const string TAG_LONGCURVELINE = "LongCurveLine";
        public const string TAG_LONGLINE = "LongLine";


        private static Dictionary<string, int> _classMap;
        private static Dictionary<string, int> _clsFuncList;

        /// <summary>
        /// Translates a class name into its CLSID constant through an exact-match switch. A name
        /// with no case logs an error and returns -1. Callers such as FindObjectByProperty treat -1
        /// as "any class". For example, "Room" gives 14 and "room" gives -1.
        /// </summary>
        public static int GetClsIdByType(string typeName)
        {
            int id = -1;
            switch (typeName)
            {
                case ObjectFactory.CLS_WORLD:
                    id = CLSID_WORLD;
                    break;
                case ObjectFactory.CLS_BUILDING:
                    id = CLSID_BUILDING;
                    break;
                case ObjectFactory.CLS_FLOORPLAN:
                    id = CLSID_FLOORPLAN;
                    break;
                case ObjectFactory.CLS_PLACEMENT:
                    id = CLSID_PLACEMENT;
                    break;
                case ObjectFactory.CLS_PLACEMENTGROUP:
                    id = CLSID_PLACEMENTGROUP;
                    break;
                case ObjectFactory.CLS_WALLCORNER:
                    id = CLSID_WALLCORNER;
                    break;
                case ObjectFactory.CLS_STRAIGHTMANUALWALL:
                    id = CLSID_STRAIGHTMANUALWALL;
                    break;
                case ObjectFactory.CLS_PREFABWALL:
                    id = CLSID_PREFABWALL;
                    break;
                case ObjectFactory.CLS_DOORORWINDOW:
                    id = CLSID_DOORORWINDOW;
                    break;
                case ObjectFactory.CLS_ROOM:
                    id = CLSID_ROOM;
                    break;
                case ObjectFactory.CLS_FLOOR:
                    id = CLSID_FLOOR;
                    break;
                case ObjectFactory.CLS_CEILING:
                    id = CLSID_CEILING;
                    break;
                case ObjectFactory.CLS_HUNGCEILING:
                    id = CLSID_HUNGCEILING;
                    break;
                case ObjectFactory.CLS_ROOF:
                    id = CLSID_ROOF;
                    break;
                case ObjectFactory.CLS_ROUTE:
                    id = CLSID_ROUTE;
                    break;
                case ObjectFactory.CLS_PIPELINE:
                    id = CLSID_PIPELINE;
                    break;
                case ObjectFactory.CLS_TEXT3D:
                    id = CLSID_TEXT3D;
                    break;
                case ObjectFactory.CLS_WAYPOINT:
                    id = CLSID_WAYPOINT;
                    break;
                case ObjectFactory.CLS_POSPOINT:
                    id = CLSID_POSPOINT;
                    break;
                case ObjectFactory.CLS_HEATMAPOBJ:
                    id = CLSID_HEATMAPOBJ;
                    break;
                case ObjectFactory.CLS_LOFT:
                    id = CLSID_LOFT;
                    break;
                case ObjectFactory.CLS_LOFTPOINT:
                    id = CLSID_LOFTPOINT;
                    break;
                case ObjectFactory.CLS_LEAKWATERLINE:
                    id = CLSID_LEAKWATERLINE;
                    break;
                case ObjectFactory.ClS_LINE:
                    id = CLSID_LINE;
                    break;
                case ObjectFactory.CLS_VIDEOPROBE:
                    id = CLSID_VIDEOPROBE;
                    break;
                case ObjectFactory.CLS_FACADE:
                    id = CLSID_FACADE;
                    break;
                case ObjectFactory.CLS_CURVELINE:
                    id = CLSID_CURVELINE;
                    break;
                case ObjectFactory.CLS_CURVELINEPOINT:
                    id = CLSID_CURVELINEPOINT;
                    break;
                case ObjectFactory.CLS_ARROWLINE:
                    id = CLSID_ARROWLINE;
                    break;
                case ObjectFactory.CLS_ARROWDATALINE:
                    id = CLSID_ARROWDATALINE;
                    break;
                case ObjectFactory.CLS_ARROWDATALINEPOINT:
                    id = CLSID_ARROWDATALINEPOINT;
                    break;
                case ObjectFactory.CLS_POLYGON:
                    id = CLSID_POLYGON;
                    break;
                case ObjectFactory.CLS_CIRCULARAREA:
                    id = CLSID_CIRCULARAREA;
                    break;
                case ObjectFactory.CLS_LONGCURVELINE:
                    id = CLSID_LONGCURVELINE;
                    break;
                case ObjectFactory.CLS_LONGLINE:
                    id = CLSID_LONGLINE;
                    break;
                default:
                    Debug.LogError("ObjectFactory class Not found: " + typeName);
                    break;
            }
            return id;
        }

        /// <summary>
        /// Adds the component selected by the class name to obj and returns it as a BaseObject. A
        /// name with no case logs an error, adds nothing and returns null, so callers must check
        /// the result. The method is virtual so a subclass can add or override cases.
        /// </summary>
        public virtual BaseObject AddComponent(GameObject obj, string cls)
        {
            BaseObject bo = null;
            switch (cls)
            {
                case ObjectFactory.CLS_WORLD:
                    bo = obj.AddComponent<World>();
                    break;

                case ObjectFactory.CLS_BUILDING:
                    bo = obj.AddComponent<Building>();
                    break;

                case ObjectFactory.CLS_FLOORPLAN:
                    bo = obj.AddComponent<FloorPlan>();
                    break;

                case ObjectFactory.CLS_PLACEMENT:
                    bo = obj.AddComponent<Placement>();
                    break;

                case ObjectFactory.CLS_PLACEMENTGROUP:
                    bo = obj.AddComponent<PlacementGroup>();
                    break;

                case ObjectFactory.CLS_WALLCORNER:
                    bo = obj.AddComponent<WallCorner>();
                    break;

                case ObjectFactory.CLS_STRAIGHTMANUALWALL:
                    bo = obj.AddComponent<StraightManualWall>();
                    break;

                case ObjectFactory.CLS_PREFABWALL:
                    bo = obj.AddComponent<PrefabWall>();
                    break;

                case ObjectFactory.CLS_DOORORWINDOW:
                    bo = obj.AddComponent<DoorOrWindow>();
                    break;

                case ObjectFactory.CLS_ROOM:
                    bo = obj.AddComponent<Room>();
                    break;

                case ObjectFactory.CLS_FLOOR:
                    bo = obj.AddComponent<Floor>();
                    break;

                case ObjectFactory.CLS_CEILING:
                    bo = obj.AddComponent<Ceiling>();
                    break;
                case ObjectFactory.CLS_HUNGCEILING:
                    bo = obj.AddComponent<HungCeiling>();
                    break;

                case ObjectFactory.CLS_ROOF:
                    bo = obj.AddComponent<Roof>();
                    break;

                case ObjectFactory.CLS_ROUTE:
                    bo = obj.AddComponent<Route>();
                    break;

                case ObjectFactory.CLS_TEXT3D:
                    bo = obj.AddComponent<Text3D>();
                    break;

                case ObjectFactory.CLS_WAYPOINT:
                    bo = obj.AddComponent<WayPoint>();
                    break;

                case ObjectFactory.CLS_POSPOINT:
                    bo = obj.AddComponent<PosPoint>();
                    break;
                case ObjectFactory.CLS_HEATMAPOBJ:
                    bo = obj.AddComponent<HeatmapObj>();
                    break;
                case ObjectFactory.CLS_LOFT:
                    bo = obj.AddComponent<Loft>();
                    break;
                case ObjectFactory.CLS_LOFTPOINT:
                    bo = obj.AddComponent<LoftPoint>();
                    break;
                case ObjectFactory.CLS_LEAKWATERLINE:
                    bo = obj.AddComponent<LeakWaterLine>();
                    break;
                case ObjectFactory.ClS_LINE:
                    bo = obj.AddComponent<Line>();
                    break;
                case ObjectFactory.CLS_VIDEOPROBE:
                    bo = obj.AddComponent<VideoProbe>();
                    break;

                case ObjectFactory.CLS_FACADE:
                    bo = obj.AddComponent<Facade>();
                    break;

                case ObjectFactory.CLS_CURVELINE:
                    bo = obj.AddComponent<CurveLine>();
                    break;

                case ObjectFactory.CLS_CURVELINEPOINT:
                    bo = obj.AddComponent<CurveLinePoint>();
                    break;

                case ObjectFactory.CLS_ARROWLINE:
                    bo = obj.AddComponent<ArrowLine>();
                    break;

                case ObjectFactory.CLS_ARROWDATALINE:
                    bo = obj.AddComponent<ArrowDataLine>();
                    break;

                case ObjectFactory.CLS_ARROWDATALINEPOINT:
                    bo = obj.AddComponent<ArrowDataLinePoint>();
                    break;

                case ObjectFactory.CLS_CIRCULARAREA:
                    bo = obj.AddComponent<CircularArea>();
                    break;

                default:
                    Debug.LogError("ObjectFactory class Not found: " + cls);
                    break;
            }
            return bo;
        }

        /// <summary>
        /// Same dispatch as the string overload, keyed by CLSID number. An unmatched number logs
        /// it, adds nothing and returns null. The set of cases is not the same as in the string
        /// overload, so a class reachable by one key may not be reachable by the other.
        /// </summary>
        public virtual BaseObject AddComponent(GameObject obj, int clsId)
        {
            BaseObject bo = null;
            switch (clsId)
            {
                case CLSID_WORLD:
                    bo = obj.AddComponent<World>();
                    break;

                case CLSID_BUILDING:
                    bo = obj.AddComponent<Building>();
                    break;

                case CLSID_FLOORPLAN:
                    bo = obj.AddComponent<FloorPlan>();
                    break;

                case CLSID_PLACEMENT:
                    bo = obj.AddComponent<Placement>();
                    break;
                case CLSID_VIDEOPROBE:
                    bo = obj.AddComponent<VideoProbe>();
                    break;
                case CLSID_PLACEMENTGROUP:
                    bo = obj.AddComponent<PlacementGroup>();
                    break;

                case CLSID_WALLCORNER:
                    bo = obj.AddComponent<WallCorner>();
                    break;

                case CLSID_STRAIGHTMANUALWALL:
                    bo = obj.AddComponent<StraightManualWall>();
                    break;

                case CLSID_PREFABWALL:
                    bo = obj.AddComponent<PrefabWall>();
                    break;

                case CLSID_DOORORWINDOW:
                    bo = obj.AddComponent<DoorOrWindow>();
                    break;

                case CLSID_ROOM:
                    bo = obj.AddComponent<Room>();
                    break;

                case CLSID_FLOOR:
                    bo = obj.AddComponent<Floor>();
                    break;

                case CLSID_CEILING:
                    bo = obj.AddComponent<Ceiling>();
                    break;
                case CLSID_HUNGCEILING:
                    bo = obj.AddComponent<HungCeiling>();
                    break;

                case CLSID_ROOF:
                    bo = obj.AddComponent<Roof>();
                    break;

                case CLSID_ROUTE:
                    bo = obj.AddComponent<Route>();
                    break;

                case CLSID_TEXT3D:
                    bo = obj.AddComponent<Text3D>();
                    break;

                case CLSID_WAYPOINT:
                    bo = obj.AddComponent<WayPoint>();
                    break;

                case CLSID_HEATMAPOBJ:
                    bo = obj.AddComponent<HeatmapObj>();
                    break;
                case CLSID_LOFT:
                    bo = obj.AddComponent<Loft>();
                    break;
                case CLSID_LOFTPOINT:
                    bo = obj.AddComponent<LoftPoint>();
                    break;
                case CLSID_LEAKWATERLINE:
                    bo = obj.AddComponent<LeakWaterLine>();
                    break;

                case CLSID_LINE:
                    bo = obj.AddComponent<Line>();
                    break;

                case CLSID_FACADE:
                    bo = obj.AddComponent<Facade>();
                    break;

                case CLSID_CURVELINE:
                    bo = obj.AddComponent<CurveLine>();
                    break;
                case CLSID_PIPELINE:
                    bo = obj.AddComponent<PipeLine>();
                    break;

                case CLSID_POLYGON:
                    bo = obj.AddComponent<Polygon>();
                    break;

                case CLSID_CURVELINEPOINT:
                    bo = obj.AddComponent<CurveLinePoint>();
                    break;

                case CLSID_ARROWLINE:
                    bo = obj.AddComponent<ArrowLine>();
                    break;

                case CLSID_ARROWDATALINE:
                    bo = obj.AddComponent<ArrowDataLine>();
                    break;

                case CLSID_ARROWDATALINEPOINT:
                    bo = obj.AddComponent<ArrowDataLinePoint>();
                    break;

                case CLSID_CIRCULARAREA:
                    bo = obj.AddComponent<CircularArea>();
                    break;

                default:
                    Debug.LogError("ObjectFactory class Not found: " + clsId);
                    break;
            }
            return bo;
        }
    }

    /// <summary>
    /// Event payload that carries the newly created object to EventManager listeners. CreateObject
    /// and CreateObjectFrom build it only when enableFireEvent is set.
    /// </summary>
    public class EventParamsCreateObject : EventParams
    {
        private BaseObject obj;

        public EventParamsCreateObject(BaseObject bo)
        {
            this.obj = bo;
        }
    }
    /// <summary>
    /// Event payload that DestroyObject sends with EventType.DestroyObject, built only when
    /// enableFireEvent is set.
    /// </summary>
    public class EventParamsDestroyObject : EventParams
    {
        private BaseObject obj;

        public EventParamsDestroyObject(BaseObject bo)
        {
            this.obj = bo;
        }
    }

    /// <summary>
    /// Scene-wide registry of BaseObjects. Awake publishes the component as ObjectManager.Instance.
    /// objectDict gives lookup by prefixed ID, objectList keeps creation order for scans, and
    /// groupDict holds named groups.
    /// </summary>
    public class ObjectManager : MonoBehaviour
    {
        /// <summary>
        /// Signature of OnCreateObject handlers. They run synchronously inside CreateObject before
        /// the object is activated.
        /// </summary>
        public delegate void CreateObjectDelegate(BaseObject obj);

        /// <summary>
        /// Signature of OnDestroyObject handlers. They run after the object has left objectDict and
        /// objectList but before it leaves its groups and returns to the pool.
        /// </summary>
        public delegate void DestroyObjectDelegate(BaseObject obj);

        /// <summary>
        /// Gates only the EventManager.FireEvent calls on creation and destruction. The
        /// OnCreateObject and OnDestroyObject delegates are invoked whether or not this is set.
        /// </summary>
        public bool enableFireEvent;
        private Dictionary<string, object> runBuffer = new Dictionary<string, object>();

        private Dictionary<string, object> cmdSetBuffer = new Dictionary<string, object>();

        public Dictionary<string, object> RunBuffer
        {
            get
            {
                return this.runBuffer;
            }
        }

        public Dictionary<string, object> CmdSetBuffer
        {
            get
            {
                return this.cmdSetBuffer;
            }
        }
        /// <summary>
        /// Keyed by the prefixed ID. Every create path adds to this dictionary and to objectList
        /// together, and DestroyObject removes from both, so the two hold the same objects.
        /// </summary>
        public Dictionary<string, BaseObject> objectDict = new Dictionary<string, BaseObject>();

        /// <summary>
        /// Creation-ordered list of every registered object. The type, property and script queries
        /// scan it linearly, so their cost grows with the object count.
        /// </summary>
        public List<BaseObject> objectList = new List<BaseObject>();

        /// <summary>
        /// Next number handed out by GenObjectID when genIdFunc is 0. It is post-incremented, so a
        /// value of 5 yields "5" and leaves 6.
        /// </summary>
        private int baseIdx;

        /// <summary>
        /// Prepended with "_" by AddPrefixToID. When null or empty, IDs are used as given.
        /// </summary>
        private string prefix;

        /// <summary>
        /// Selects the ID scheme in GenObjectID: 0 gives a counter, 1 gives a ShortGuid, and any
        /// other value gives a full Guid string.
        /// </summary>
        private int genIdFunc;

        /// <summary>
        /// Must be set by whoever changes the objects or their jsObject values, so that the next
        /// GetAllJsObjects call rebuilds its cached array. GetAllJsObjects resets it on every call.
        /// </summary>
        public bool IsObjectDataDirty;

        public static ObjectManager Instance { get; private set; }

        /// <summary>
        /// Group name mapped to its member list. Lists are created on first add and stay in the
        /// dictionary even after they become empty.
        /// </summary>
        public Dictionary<string, List<BaseObject>> groupDict = new Dictionary<string, List<BaseObject>>();

        public event ObjectManager.CreateObjectDelegate OnCreateObject;

        public event ObjectManager.DestroyObjectDelegate OnDestroyObject;

        public int BaseIdx
        {
            get
            {
                return this.baseIdx;
            }
            set
            {
                this.baseIdx = value;
            }
        }

        public string IDPrefix
        {
            get
            {
                return this.prefix;
            }
            set
            {
                this.prefix = value;
            }
        }

        public int GenIdFunc
        {
            get
            {
                return this.genIdFunc;
            }
            set
            {
                this.genIdFunc = value;
            }
        }

        /// <summary>
        /// Awake runs before other scripts' Start, so lookups of Instance from Start onward see
        /// this component. A second ObjectManager overwrites the reference.
        /// </summary>
        private void Awake()
        {
            ObjectManager.Instance = this;
        }

        /// <summary>
        /// Produces a fresh unprefixed ID in the scheme chosen by genIdFunc. Counter IDs are unique
        /// only while baseIdx is not reset below values already in use. CreateObject prefixes the
        /// result afterwards.
        /// </summary>
        public string GenObjectID()
        {
            string id;
            if (this.genIdFunc == 0)
            {
                id = (baseIdx++).ToString();
                return id;
            }
            if (this.genIdFunc == 1)
            {
                ShortGuid shortGuid = CSharpVitamins.ShortGuid.NewGuid();
                id = shortGuid.ToString();
                return id;
            }
            Guid guid = Guid.NewGuid();
            id = guid.ToString();
            return id;
        }

        public BaseObject FindObject(string id)
        {
            return this.FindObject<BaseObject>(id);
            
        }

        /// <summary>
        /// Applies the same prefixing as the create paths, so callers may pass either the short or
        /// the full ID. Null or empty input logs an error and returns null. A registered object
        /// that is not a T also yields null, because of the "as" cast.
        /// </summary>
        public T FindObject<T>(string id) where T : BaseObject
        {
            id = AddPrefixToID(id);
            if (string.IsNullOrEmpty(id))
            {
                Debug.LogError("FindObject id is null");
                return null;
            }
            if (this.objectDict.ContainsKey(id))
            {
                T result = this.objectDict[id] as T;
                return result;
            }
            return null;
        }

        /// <summary>
        /// Selects by Unity tag equal to the type's simple name. The create paths set tags from
        /// TagString, so this matches only types whose TagString equals their class name. Each
        /// match is cast with "as", so an object whose tag matches but whose type does not is added
        /// as null.
        /// </summary>
        public List<T> FindAllObjectByType<T>() where T : BaseObject
        {
            string strTag = typeof(T).Name;
            List<T> _objs = new List<T>();
            for (int i = 0; i < objectList.Count; i++)
            {
                if (objectList[i].CompareTag(strTag))
                {
                    T o = objectList[i] as T;
                    _objs.Add(o);
                }
            }
            return _objs;
        }

        /// <summary>
        /// Selects by ClsID instead of tag. A type name that GetClsIdByType does not know logs an
        /// error and is compared as -1.
        /// </summary>
        public List<T> FindAllObjectByType_Ex<T>() where T : BaseObject
        {
            string strTag = typeof(T).Name;
            List<T> _objs = new List<T>();
            int clsId = ObjectFactory.GetClsIdByType(typeof(T).Name);
            for (int i = 0; i < objectList.Count; i++)
            {
                if (objectList[i].ClsID == clsId)
                {
                    T o = objectList[i] as T;
                    _objs.Add(o);
                }
            }
            return _objs;
        }

        /// <summary>
        /// Filters objectList in order by three tests. clsId -1 means any class; otherwise ClsID
        /// must equal it. propKey must exist in PropertyDict. A null or empty propValue accepts any
        /// value; otherwise the stored value must equal it. For example, ("floor", null, -1)
        /// returns every object that has a "floor" property.
        /// </summary>
        public List<BaseObject> FindObjectByProperty(string propKey, string propValue, int clsId)
        {
            bool isProValNotEmpty = !string.IsNullOrEmpty(propValue);
            bool isClsIdNotEmpty = !(clsId == -1);
            List<BaseObject> objs = new List<BaseObject>();

            int objectListCount = objectList.Count;
            for (int i = 0; i < objectListCount; i++)
            {
                BaseObject bo = objectList[i];
                if (isClsIdNotEmpty && bo.ClsID != clsId)
                {
                    continue;
                }
                if (!bo.PropertyDict.ContainsKey(propKey))
                {
                    continue;
                }
                if (isProValNotEmpty && bo.PropertyDict[propKey] != propValue)
                {
                    continue;
                }

                objs.Add(bo);
            }
            return objs;
        }

        /// <summary>
        /// Uses the same prefixing as FindObject. Null or empty input logs an error and returns
        /// false.
        /// </summary>
        public bool ContainObject(string id)
        {
            id = AddPrefixToID(id);
            if (string.IsNullOrEmpty(id))
            {
                Debug.LogError("FindObject id is null");
                return false;
            }
            if (this.objectDict.ContainsKey(id))
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Counts placements per BundleId into a JSON object, for example three placements with
        /// bundles A, A and B give {"A":2,"B":1}. Objects of other classes are ignored. With no
        /// placements the result is an empty JsonData.
        /// </summary>
        public JsonData CoutObjectByBundle()
        {
            JsonData numJo = new JsonData();
            for (int i = 0; i< objectList.Count;i++)
            {
                BaseObject bo = objectList[i];
                if (bo.ClsID == ObjectFactory.CLSID_PLACEMENT)
                {
                    Placement pl =bo as Placement;
                    if (numJo.ContainsKey(pl.BundleId)) {
                        // JsonData holds the stored count as a JSON value, so it is read back
                        // through ToString and int.Parse before being incremented.
                        int count = int.Parse(numJo[pl.BundleId].ToString());
                        numJo[pl.BundleId] = ++count;
                    }
                    else
                    {
                        numJo[pl.BundleId] = 1;
                    }
                }
            }
            return numJo;
        }
        /// <summary>
        /// The requested ID is prefixed first. If that ID is already registered, a fresh one from
        /// GenObjectID replaces it, and that generated ID is prefixed the same way. The pool call
        /// takes the class ID from GetClsIdByType, so an unknown class name requests -1 from the
        /// pool.
        /// </summary>
        public BaseObject CreateObject(string id, BaseObject parentObj, string cls)
        {
            id = AddPrefixToID(id);
            if (this.ContainObject(id))
            {
                id = AddPrefixToID(this.GenObjectID());
            }
           
            // The class ID comes from GetClsIdByType, so an unknown name reaches the pool as -1. A
            // null result from the pool returns null before anything is registered.
            BaseObject bo = ObjectPoolManager.Instance.GetObject(ObjectFactory.GetClsIdByType(cls));
            if (bo == null)
            {
                return null;
            }
            GameObject go =bo.gameObject;
            bo.ID = id;
            bo.manager = this;
            bo.ParentObject = parentObj;
            // Both the name and the tag come from TagString. FindAllObjectByType later relies on
            // this tag.
            go.name = go.tag = bo.TagString;
            this.objectDict.Add(id, bo);
            this.objectList.Add(bo);
            // OnCreateObject runs before the EventManager event, and both run while the object is
            // still in whatever active state the pool returned.
            if (this.OnCreateObject != null)
            {
                this.OnCreateObject(bo);
            }
            if (enableFireEvent)
            {
                EventManager.Instance.FireEvent(bo, EventType.CreateObject, new EventParamsCreateObject(bo));
            }
            // Activation comes last, so that if the pooled object arrives inactive, Unity enable
            // callbacks see the ID, manager and parent already set.
            go.SetActive(true);
            return bo;
        }

        /// <summary>
        /// Prepends prefix plus "_" unless the ID is null or empty, already contains "_", or prefix
        /// is empty. For example, with prefix "B1", "42" becomes "B1_42" and "B1_42" stays as it
        /// is, which makes the call harmless to repeat. An ID that contains "_" for another reason
        /// is never prefixed.
        /// </summary>
        private string AddPrefixToID(string id)
        {
            if (string.IsNullOrEmpty(id))
            {
                return id;
            }
            int updateIndex = id.IndexOf("_");
            if (updateIndex != -1)
            {
                return id;
            }
            if (!string.IsNullOrEmpty(prefix))
            {
                id = prefix + "_" + id;
            }
            return id;
            
        }

        /// <summary>
        /// Same registration sequence as the class-name overload, but the numeric class ID goes
        /// straight to the pool without passing through GetClsIdByType.
        /// </summary>
        public BaseObject CreateObject(string id, BaseObject parentObj, int clsId)
        {
            id = AddPrefixToID(id);
            // A taken ID is replaced by a generated, prefixed one. The caller should read bo.ID
            // rather than assume the requested ID was used.
            if (this.ContainObject(id))
            {
                id = AddPrefixToID(this.GenObjectID());
            }
            BaseObject bo = ObjectPoolManager.Instance.GetObject(clsId);
            if (bo == null)
            {
                return null;
            }
            GameObject go = bo.gameObject;
            bo.ID = id;
            bo.manager = this;
            bo.ParentObject = parentObj;
            go.name = go.tag = bo.TagString;
            this.objectDict.Add(id, bo);
            this.objectList.Add(bo);
            if (this.OnCreateObject != null)
            {
                this.OnCreateObject(bo);
            }
            if (enableFireEvent)
            {
                EventManager.Instance.FireEvent(bo, EventType.CreateObject, new EventParamsCreateObject(bo));
            }
            go.SetActive(true);
            return bo;
        }

        /// <summary>
        /// Generic variant that asks the pool for a T directly, so no class name or class ID lookup
        /// is involved. It registers, notifies and activates in the same order as the other create
        /// paths.
        /// </summary>
        public T CreateObject<T>(string id, BaseObject parentObj) where T : BaseObject
        {
            id = AddPrefixToID(id);
            if (ContainObject(id))
            {
                id = AddPrefixToID(GenObjectID());
            }
            T bo = ObjectPoolManager.Instance.GetObject<T>();
            if (bo == null)
            {
                return null;
            }
            GameObject go = bo.gameObject;
            bo.ID = id;
            bo.manager = this;
            bo.ParentObject = parentObj;
            go.name = go.tag = bo.TagString;
            objectDict.Add(id, bo);
            objectList.Add(bo);
            if (OnCreateObject != null)
            {
                OnCreateObject(bo);
            }
            if (enableFireEvent)
            {
                EventManager.Instance.FireEvent(bo, EventType.CreateObject, new EventParamsCreateObject(bo));
            }
            go.SetActive(true);
            return bo;
        }

        /// <summary>
        /// Wraps an existing GameObject instead of taking one from the pool. The object is
        /// deactivated first, so the new component's enable callbacks wait until ID, manager and
        /// parent are set. It is reactivated only at the end.
        /// </summary>
        public T CreateObjectFrom<T>(string id, BaseObject parentObj, GameObject givenObj) where T : BaseObject
        {
            id = AddPrefixToID(id);
            if (this.ContainObject(id))
            {
                id = AddPrefixToID(this.GenObjectID());
            }
            givenObj.SetActive(false);
            T tBo = givenObj.AddComponent<T>();
            // When this check returns null, givenObj is left inactive.
            if (tBo == null)
            {
                return null;
            }
            tBo.ID = id;
            tBo.manager = this;
            tBo.ParentObject = parentObj;
            // Renames and retags the caller's GameObject, replacing whatever name and tag it had.
            givenObj.name = givenObj.tag = tBo.TagString;
            this.objectDict.Add(id, tBo);
            this.objectList.Add(tBo);
            if (this.OnCreateObject != null)
            {
                this.OnCreateObject(tBo);
            }
            if (enableFireEvent)
            {
                EventManager.Instance.FireEvent(tBo, EventType.CreateObject, new EventParamsCreateObject(tBo));
            }
            givenObj.SetActive(true);
            return tBo;
        }

        /// <summary>
        /// Tears an object down in a fixed order. First Clear and detaching from the parent
        /// transform. Then it is removed from objectDict and objectList, OnDestroyObject runs, its
        /// group memberships are removed, and the optional event fires. The tag is changed last and
        /// the object goes back to the pool. A null argument returns immediately.
        /// </summary>
        public void DestroyObject(BaseObject baseObj)
        {
            if (baseObj == null)
            {
                return;
            }
            baseObj.Clear();
            baseObj.transform.parent = null;
            this.objectDict.Remove(baseObj.ID);
            this.objectList.Remove(baseObj);
            if (this.OnDestroyObject != null)
            {
                // Handlers run before RemoveFromAllGroup, so they can still find the object in its
                // groups. They can no longer find it by ID.
                this.OnDestroyObject(baseObj);
            }
            this.RemoveFromAllGroup(baseObj);
            if (enableFireEvent)
            {
                EventManager.Instance.FireEvent(baseObj, EventType.DestroyObject, new EventParamsDestroyObject(baseObj));
            }
            // The retag happens after all notifications, so handlers still see the original tag.
            baseObj.tag = "Finish";
            ObjectPoolManager.Instance.DestoryObject(baseObj);
        }

        /// <summary>
        /// The ID is prefixed through FindObject. An unknown ID only logs a warning.
        /// </summary>
        public void DestroyObject(string id)
        {
            BaseObject bo = this.FindObject<BaseObject>(id);
            if (bo == null)
            {
                Debug.LogWarning("Can't destroy: " + id + " not found");
                return;
            }
            this.DestroyObject(bo);
        }

        /// <summary>
        /// Passes only World.current to DestroyObject. If it is null, nothing happens.
        /// </summary>
        public void DestroyAllObjects()
        {
            BaseObject world = World.current;
            this.DestroyObject(world);
        }

        /// <summary>
        /// The object name is resolved through FindObject, including prefixing. An unknown or empty
        /// name is ignored without adding anything.
        /// </summary>
        public void AddObjetctToGroup(string groupName, string objName)
        {
            BaseObject bo = this.FindObject(objName);
            if (bo != null)
            {
                this.AddObjetctToGroup(groupName, bo);
            }
        }

        /// <summary>
        /// Creates the group on first use. GroupCount goes up only when the object was not already
        /// a member, so adding the same object twice leaves the count at one for that group.
        /// </summary>
        public void AddObjetctToGroup(string groupName, BaseObject bo)
        {
            if (bo == null)
            {
                return;
            }
            List<BaseObject> list = null;
            if (this.groupDict.ContainsKey(groupName))
            {
                list = this.groupDict[groupName];
            }
            else
            {
                list = new List<BaseObject>();
                groupDict.Add(groupName, list);
            }
            if (!list.Contains(bo))
            {
                list.Add(bo);
                bo.GroupCount++;
            }
        }

        /// <summary>
        /// A GroupCount of 0 skips the scan over every group. Otherwise the object is removed from
        /// each list that holds it, and the count is reset to 0. Lists left empty remain in
        /// groupDict.
        /// </summary>
        public void RemoveFromAllGroup(BaseObject bo)
        {
            if (bo.GroupCount != 0)
            {
                foreach (KeyValuePair<string, List<BaseObject>> entry in this.groupDict)
                {
                    List<BaseObject> list = entry.Value;
                    if (!list.Contains(bo))
                    {
                        continue;
                    }
                    list.Remove(bo);
                }
                bo.GroupCount = 0;
            }
        }

        /// <summary>
        /// Only acts when the object reports membership and the named group exists and contains it.
        /// GroupCount is decremented only after an actual removal, which keeps it equal to the
        /// number of groups holding the object.
        /// </summary>
        public void RemoveFromGroup(string groupName, BaseObject bo)
        {
            if (bo.GroupCount != 0)
            {
                if (!this.groupDict.ContainsKey(groupName))
                {
                    return;
                }
                List<BaseObject> list = this.groupDict[groupName];
                if (!list.Contains(bo))
                {
                    return;
                }
                list.Remove(bo);
                bo.GroupCount--;
            }
        }

        /// <summary>
        /// Returns the live member list, not a copy, so changes to it alter the group without
        /// updating GroupCount. An unknown group returns null.
        /// </summary>
        public List<BaseObject> FindGroup(string groupName)
        {
            if (!this.groupDict.ContainsKey(groupName))
            {
                return null;
            }
            return this.groupDict[groupName];
        }

        /// <summary>
        /// Looks the ID up exactly as given, without AddPrefixToID, so script callers must pass the
        /// full registered key.
        /// </summary>
        public BaseObject FindObjectByScript(string id)
        {
            if (objectDict.ContainsKey(id))
            {
                return objectDict[id];
            }
            return null;
        }

        /// <summary>
        /// Shorthand for "any value, any class". Only key presence is tested.
        /// </summary>
        public ArrayInstance FindObjectByPropertyByScript(string propKey)
        {
            return FindObjectByPropertyByScript(propKey, null, -1);
        }

        /// <summary>
        /// Shorthand for any class. A null or empty propValue again accepts any value.
        /// </summary>
        public ArrayInstance FindObjectByPropertyByScript(string propKey, string propValue)
        {
            return FindObjectByPropertyByScript(propKey, propValue, -1);
        }

        /// <summary>
        /// Script-side counterpart of FindObjectByProperty. It reads the "properties" member of
        /// each object's jsObject instead of PropertyDict, and it returns the jsObjects in a new
        /// Jurassic array. Objects without a jsObject are skipped.
        /// </summary>
        public ArrayInstance FindObjectByPropertyByScript(string propKey, string propValue, int clsId)
        {
            ScriptEngine _engine = JSManager.Instance.engine;
            ArrayInstance arr = _engine.Array.Construct();

            bool isProValNotEmpty = !string.IsNullOrEmpty(propValue);
            bool isClsIdNotEmpty = !(clsId == -1);
            int index = 0;
            int count = objectList.Count;
            for (int i = 0; i < count; i++)
            {
                BaseObject bo = objectList[i];
                if (isClsIdNotEmpty && bo.ClsID != clsId)
                {
                    continue;
                }

                if (bo.jsObject != null)
                {
                    var props = bo.jsObject["properties"] as ObjectInstance;
                    if (!props.HasProperty(propKey))
                    {
                        continue;
                    }
                    // Script property values are compared by their string form, so a numeric
                    // property 3 matches propValue "3".
                    if (isProValNotEmpty && props[propKey].ToString() != propValue)
                    {
                        continue;
                    }
                    // index advances only on a match, separately from i, so the array stays dense,
                    // without holes where objects were filtered out.
                    arr.SetPropertyValue((uint)index++, bo.jsObject, false);
                }

            }
            return arr;
        }

        /// <summary>
        /// Builds a new script array on each call, with every registered object wrapped as a
        /// ClrInstanceWrapper so scripts can reach the C# members directly. The order follows
        /// objectList.
        /// </summary>
        public ArrayInstance GetAllOrgObjects()
        {
            ScriptEngine _engine = JSManager.Instance.engine;
            ArrayInstance arr = _engine.Array.Construct();

            int count = objectList.Count;
            int index = 0;
            for (int i = 0; i < count; i++)
            {
                BaseObject bo = objectList[i];
                arr.SetPropertyValue((uint)index++, new ClrInstanceWrapper(_engine, objectList[i]), false);
            }
            return arr;
        }

        /// <summary>
        /// Cached result of GetAllJsObjects. It is reused until IsObjectDataDirty is set.
        /// </summary>
        private ArrayInstance objectsArrayInstance;
        /// <summary>
        /// Returns the cached array of jsObjects unless none exists yet or IsObjectDataDirty is
        /// set, in which case it rebuilds the array from objectList in order. Objects without a
        /// jsObject are skipped. The same instance is handed out between rebuilds, so script code
        /// that changes it changes the cache.
        /// </summary>
        public ArrayInstance GetAllJsObjects()
        {
            if (objectsArrayInstance == null || IsObjectDataDirty)
            {
                ScriptEngine _engine = JSManager.Instance.engine;
                ArrayInstance arr = _engine.Array.Construct();

                int count = objectList.Count;
                int index = 0;
                int i = 0;
                for (i = 0; i < count; i++)
                {
                    BaseObject bo = objectList[i];

                   
                    if (bo.jsObject != null)
                        arr.SetPropertyValue((uint)index++, objectList[i].jsObject, false);
                }

                objectsArrayInstance = arr;
            }
            // The flag is cleared even when the cache was simply reused. A rebuild therefore
            // happens only on the first call after the flag is set.
            IsObjectDataDirty = false;
            return objectsArrayInstance;
        }
    }
}
