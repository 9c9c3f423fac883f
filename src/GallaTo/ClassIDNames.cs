namespace GallaTo
{
    // The class id of a scene object (BaseObject.ClsID) under the names this namespace reads.
    // Each member holds the ObjectFactory.CLSID_* constant of the class it names. A member naming
    // a kind of object that no class of the program has gets a negative value, which no ClsID
    // returns, so a test for it is simply false.

    public static class TYPE_DEF
    {
        public const int POS_POINT = Dranonor.ObjectFactory.CLSID_POSPOINT;
        public const int VIDEOPROBE = Dranonor.ObjectFactory.CLSID_VIDEOPROBE;
        public const int TEXT_3D = Dranonor.ObjectFactory.CLSID_TEXT3D;
        public const int LOFT_POINT = Dranonor.ObjectFactory.CLSID_LOFTPOINT;
        public const int CURVE_LINE = Dranonor.ObjectFactory.CLSID_CURVELINE;
        public const int CURVELINE_POINT = Dranonor.ObjectFactory.CLSID_CURVELINEPOINT;
        public const int CURVELINECONTROL_POINT = -1; // no object of the program has that class
        public const int CURVE_LINE_TEST = -2; // no object of the program has that class
        public const int CURVE_LINE_LAMP = -3; // no object of the program has that class
    }

    public static class GetClassID
    {
        public const int World = Dranonor.ObjectFactory.CLSID_WORLD;
        public const int FloorPlan = Dranonor.ObjectFactory.CLSID_FLOORPLAN;
        public const int Placement = Dranonor.ObjectFactory.CLSID_PLACEMENT;
        public const int Placement_Group = Dranonor.ObjectFactory.CLSID_PLACEMENTGROUP;
        public const int VideoProbe = Dranonor.ObjectFactory.CLSID_VIDEOPROBE;
    }

    public static class ObjClassID
    {
        public const int eDoorOrWin = Dranonor.ObjectFactory.CLSID_DOORORWINDOW;
        public const int ePipeLine = Dranonor.ObjectFactory.CLSID_PIPELINE;
        public const int ePipeLine_Leak = Dranonor.ObjectFactory.CLSID_LEAKWATERLINE;
        public const int eRoute = Dranonor.ObjectFactory.CLSID_ROUTE;
        public const int eCurveLine = Dranonor.ObjectFactory.CLSID_CURVELINE;
        public const int eCurveLinePoint = Dranonor.ObjectFactory.CLSID_CURVELINEPOINT;
        public const int eLoftPoint = Dranonor.ObjectFactory.CLSID_LOFTPOINT;
        public const int eEffectText = Dranonor.ObjectFactory.CLSID_TEXT3D;
        public const int eTextInstance3D = -1; // no object of the program has that class
    }

    public static class ClsID
    {
        // A wall whose parent is a wall (a sub-wall) stands for that parent.
        public const int WALL_SELECTCUBE_LEFT = Dranonor.ObjectFactory.CLSID_SUBPREFABWALL;
        public const int WALL_SELECTCUBE_RIGHT = Dranonor.ObjectFactory.CLSID_SUBSTRAIGHTMANUALWALL;
    }

    public static class ModelID
    {
        // Unit walls take the mode of their parent wall: the sub-walls.
        public const int wall_unitPerpendicular = Dranonor.ObjectFactory.CLSID_SUBPREFABWALL;
        public const int wall_unitSeamless = Dranonor.ObjectFactory.CLSID_SUBSTRAIGHTMANUALWALL;
        public const int lofting_pipe = Dranonor.ObjectFactory.CLSID_PIPELINE;
    }

    public static class AssemblyType
    {
        public const int StraightManualWall = Dranonor.ObjectFactory.CLSID_STRAIGHTMANUALWALL;
    }

    public static class CLASS_TYPE
    {
        public const int BIAODAI = -1; // no object of the program has that class
    }

    public static class eCLS
    {
        public const int IDC_ROUTE_POINT = Dranonor.ObjectFactory.CLSID_ROUTEPOINT;
    }
}
