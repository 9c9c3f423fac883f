namespace Dranonor
{
    // The class id of a scene object (BaseObject.ClsID) is read under several names across the
    // code. Each name below holds the ObjectFactory.CLSID_* constant of the class it names. A
    // member naming a kind of object that no class of the program has gets a negative value,
    // which no ClsID returns, so a test for it is simply false.

    /// <summary>
    /// Class ids and the PosPoint event code that UIHandle tests.
    /// </summary>
    public static class Define
    {
        public const int CLS_POSTPOINT = ObjectFactory.CLSID_POSPOINT;
        public const int CLS_VIDEOPROBE = ObjectFactory.CLSID_VIDEOPROBE;
        public const int CLS_TEXT3D = ObjectFactory.CLSID_TEXT3D;
        public const int CLS_LOFT_POINT = ObjectFactory.CLSID_LOFTPOINT;
        public const int CLS_CURVE_LINE = ObjectFactory.CLSID_CURVELINE;
        public const int CLS_CURVE_LINE_POINT = ObjectFactory.CLSID_CURVELINEPOINT;
        public const int CLS_CLOSED_CURVE_LINE = -1; // no object of the program has that class
        public const int CLS_CLOSED_CURVE_LINE_POINT = -2; // no object of the program has that class
        public const int CLS_PIPE_LINE = ObjectFactory.CLSID_PIPELINE;
        public const int CLS_POLYGON = ObjectFactory.CLSID_POLYGON;
        public const int CLS_POLYGON_POINT = ObjectFactory.CLSID_POLYGONEDITPOINT;

        /// <summary>
        /// PosPoint.updateFunc code for a moved point (0 added, 1 removed, 2 moved, 3 renamed, as
        /// PosPointCommand passes them).
        /// </summary>
        public const int EVENT_POSTPOINT = 2;
    }

    public static class ObjectClassID
    {
        public const int VIDEOPROBE = ObjectFactory.CLSID_VIDEOPROBE;
    }

    public static class ClassIDType
    {
        public const int VideoProbe = ObjectFactory.CLSID_VIDEOPROBE;
    }

    public static class BaseObjID
    {
        public const int World = ObjectFactory.CLSID_WORLD;
        public const int FloorPlan = ObjectFactory.CLSID_FLOORPLAN;
    }

    public static class ClassID
    {
        public const int FLOOR = ObjectFactory.CLSID_FLOOR;
        public const int CEILING = ObjectFactory.CLSID_CEILING;
        public const int HUNGCEILING = ObjectFactory.CLSID_HUNGCEILING;
        public const int ROOF = ObjectFactory.CLSID_ROOF;
        public const int PLACEMENT = ObjectFactory.CLSID_PLACEMENT;
        public const int VIDEOPROBE = ObjectFactory.CLSID_VIDEOPROBE;
        public const int STRAIGHT_WALL = ObjectFactory.CLSID_STRAIGHTMANUALWALL;
        // The fill state treats a picked CURVED_WALL as a CurveLine and a FREE_WALL as a PipeLine.
        public const int CURVED_WALL = ObjectFactory.CLSID_CURVELINE;
        public const int FREE_WALL = ObjectFactory.CLSID_PIPELINE;
        // Both are handled as an ArrowLine: the arrow line and its data-line subclass.
        public const int ARROWLINE = ObjectFactory.CLSID_ARROWLINE;
        public const int ARROW = ObjectFactory.CLSID_ARROWDATALINE;
        // Parts of a wall that stand for their parent wall: the sub-walls.
        public const int TAG_NODE = ObjectFactory.CLSID_SUBPREFABWALL;
        public const int TAG_ELEMENT = ObjectFactory.CLSID_SUBSTRAIGHTMANUALWALL;
        public const int AOI = -1; // no object of the program has that class
        public const int SMARTTAG = -2; // no object of the program has that class
        public const int Placement = ObjectFactory.CLSID_PLACEMENT;
        public const int PlacementGroup = ObjectFactory.CLSID_PLACEMENTGROUP;
        public const int Room = ObjectFactory.CLSID_ROOM;
    }

    public static class ObjClsID
    {
        public const int kWorld = ObjectFactory.CLSID_WORLD;
        public const int kBuilding = ObjectFactory.CLSID_BUILDING;
        public const int kPlan = ObjectFactory.CLSID_FLOORPLAN;
        public const int kPlacement = ObjectFactory.CLSID_PLACEMENT;
        public const int kWall = ObjectFactory.CLSID_STRAIGHTMANUALWALL;
        // Doors and windows are both DoorOrWindow objects.
        public const int kDoor = ObjectFactory.CLSID_DOORORWINDOW;
        public const int kWindow = ObjectFactory.CLSID_DOORORWINDOW;
        public const int kPipeLine = ObjectFactory.CLSID_PIPELINE;
        public const int kScreen = -1; // no object of the program has that class
        public const int kFunctionalArea = -2; // no object of the program has that class
        public const int kStretch = -3; // no object of the program has that class
        public const int kSprinkler = -4; // no object of the program has that class
    }

    public abstract partial class BaseObject
    {
        public static class ClassID
        {
            public const int Building = ObjectFactory.CLSID_BUILDING;
            public const int Placement = ObjectFactory.CLSID_PLACEMENT;
            public const int PlacementGroup = ObjectFactory.CLSID_PLACEMENTGROUP;
            public const int Marker = -1; // no object of the program has that class
            public const int FixedObject = -2; // no object of the program has that class
        }

        public static class CLSID
        {
            public const int PREFABWALL = ObjectFactory.CLSID_PREFABWALL;
        }

        public static class CLASS_ID
        {
            public const int FLOOR_PLAN = ObjectFactory.CLSID_FLOORPLAN;
        }

        public static class BaseLyaerCode
        {
            public static class LayerMask
            {
                // The engine's built-in Ignore Raycast layer.
                public const int IGNORERAYCAST = 2;
            }
        }
    }
}
