namespace QuameLor
{
    // The class id of a scene object (BaseObject.ClsID) under the names this namespace reads.
    // Each member holds the ObjectFactory.CLSID_* constant of the class it names. A member naming
    // a kind of object that no class of the program has gets a negative value, which no ClsID
    // returns, so a test for it is simply false.

    public static class ModelType
    {
        public const int BUILDING = Dranonor.ObjectFactory.CLSID_BUILDING;
        public const int FLOOR_PLAN = Dranonor.ObjectFactory.CLSID_FLOORPLAN;
        public const int MT_PIPE_LINE = Dranonor.ObjectFactory.CLSID_PIPELINE;
    }

    public static class ClsID
    {
        public const int Floor = Dranonor.ObjectFactory.CLSID_FLOOR;
        public const int Ceiling = Dranonor.ObjectFactory.CLSID_CEILING;
        public const int HungCeiling = Dranonor.ObjectFactory.CLSID_HUNGCEILING;
        public const int Roof = Dranonor.ObjectFactory.CLSID_ROOF;
        public const int Wall = Dranonor.ObjectFactory.CLSID_STRAIGHTMANUALWALL;
        public const int Route = Dranonor.ObjectFactory.CLSID_ROUTE;
        public const int Pipe = Dranonor.ObjectFactory.CLSID_PIPELINE;
        public const int CurveLine = Dranonor.ObjectFactory.CLSID_CURVELINE;
        // The fill state handles both frames as an ArrowLine (GallaTo's twin state reads the same
        // two ids as ARROWLINE and ARROW): the arrow line and its data-line subclass.
        public const int RepeatSquareFrame = Dranonor.ObjectFactory.CLSID_ARROWLINE;
        public const int RepeatCircleFrame = Dranonor.ObjectFactory.CLSID_ARROWDATALINE;
    }

    /// <summary>
    /// Class ids of the levels LevelPanel shows; a floor (storey) is a FloorPlan.
    /// </summary>
    public static class CLS
    {
        public const int BUILDING = Dranonor.ObjectFactory.CLSID_BUILDING;
        public const int FLOOR = Dranonor.ObjectFactory.CLSID_FLOORPLAN;
        public const int ROOM = Dranonor.ObjectFactory.CLSID_ROOM;
    }

    public static class E_ClassType
    {
        public const int Placement = Dranonor.ObjectFactory.CLSID_PLACEMENT;
        public const int Video_Probe = Dranonor.ObjectFactory.CLSID_VIDEOPROBE;
        public const int GuideRobot = -1; // no object of the program has that class
    }

    public static class ObjCls
    {
        // A side or section of a wall is a sub-wall, which stands for its parent wall.
        public const int WALLSIDE = Dranonor.ObjectFactory.CLSID_SUBPREFABWALL;
        public const int WALLSECTION = Dranonor.ObjectFactory.CLSID_SUBSTRAIGHTMANUALWALL;
    }

    public static class eCLS
    {
        public const int IDC_ROUTE_POINT = Dranonor.ObjectFactory.CLSID_ROUTEPOINT;
        public const int IDC_VIDEOPROBE = Dranonor.ObjectFactory.CLSID_VIDEOPROBE;
    }
}
