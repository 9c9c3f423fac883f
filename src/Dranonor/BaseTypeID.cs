/*
 * Gives the scene object class ids their names by setting each member to the matching
 * ObjectFactory constant, so the numbers live in one place and the enum and the factory cannot
 * drift apart. Because the enum holds no numbers of its own, editing a CLSID_* constant in
 * ObjectFactory also changes what that member, and any stored clsId read through it, means.
 */
namespace Dranonor
{
    /// <summary>
    /// Class ids of the scene objects, as BaseObject.ClsID returns them and the scene files store
    /// them under "clsId". The numbers are those of ObjectFactory.CLSID_*, which builds an object
    /// back from its id, so a number must never change its meaning.
    /// </summary>
    public enum BaseTypeID
    {
        /// <summary>
        /// Enum member values must be compile-time constants, so each CLSID_* used here has to stay
        /// a const rather than a readonly field or a property.
        /// </summary>
        CLASS_WORLD = ObjectFactory.CLSID_WORLD,
        CLASS_BUILDING = ObjectFactory.CLSID_BUILDING,
        CLASS_FLOORPLAN = ObjectFactory.CLSID_FLOORPLAN,
        CLASS_PLACEMENT = ObjectFactory.CLSID_PLACEMENT,
        CLASS_PLACEMENTGROUP = ObjectFactory.CLSID_PLACEMENTGROUP,
        CLASS_WALLCORNER = ObjectFactory.CLSID_WALLCORNER,
        CLASS_STRAIGHTMANUALWALL = ObjectFactory.CLSID_STRAIGHTMANUALWALL,
        CLASS_PREFABWALL = ObjectFactory.CLSID_PREFABWALL,
        CLASS_SUBPREFABWALL = ObjectFactory.CLSID_SUBPREFABWALL,
        CLASS_SUBSTRAIGHTMANUALWALL = ObjectFactory.CLSID_SUBSTRAIGHTMANUALWALL,
        CLASS_DOORORWINDOW = ObjectFactory.CLSID_DOORORWINDOW,
        CLASS_FLOOR = ObjectFactory.CLSID_FLOOR,
        CLASS_ROOF = ObjectFactory.CLSID_ROOF,
        CLASS_CEILING = ObjectFactory.CLSID_CEILING,
        CLASS_ROOM = ObjectFactory.CLSID_ROOM,
        CLASS_ROUTE = ObjectFactory.CLSID_ROUTE,
        CLASS_ROUTEPOINT = ObjectFactory.CLSID_ROUTEPOINT,
        CLASS_TEXT3D = ObjectFactory.CLSID_TEXT3D,
        CLASS_WAYPOINT = ObjectFactory.CLSID_WAYPOINT,
        CLASS_POSPOINT = ObjectFactory.CLSID_POSPOINT,
        CLASS_HEATMAPOBJ = ObjectFactory.CLSID_HEATMAPOBJ,
        CLASS_PIPELINE = ObjectFactory.CLSID_PIPELINE,
        CLASS_LOFT = ObjectFactory.CLSID_LOFT,
        CLASS_LOFTPOINT = ObjectFactory.CLSID_LOFTPOINT,
        CLASS_LEAKWATERLINE = ObjectFactory.CLSID_LEAKWATERLINE,
        CLASS_VIDEOPROBE = ObjectFactory.CLSID_VIDEOPROBE,
        CLASS_LINE = ObjectFactory.CLSID_LINE,
        CLASS_FACADE = ObjectFactory.CLSID_FACADE,
        CLASS_CURVELINE = ObjectFactory.CLSID_CURVELINE,
        CLASS_CURVELINEPOINT = ObjectFactory.CLSID_CURVELINEPOINT,
        CLASS_SUBDOORWINPREFABWALL = ObjectFactory.CLSID_SUBDOORWINPREFABWALL,
        CLASS_ARROWLINE = ObjectFactory.CLSID_ARROWLINE,
        CLASS_ARROWDATALINE = ObjectFactory.CLSID_ARROWDATALINE,
        CLASS_ARROWDATALINEPOINT = ObjectFactory.CLSID_ARROWDATALINEPOINT,
        /// <summary>
        /// Here and on the next line the enum name and the factory constant's name differ, so
        /// searching ObjectFactory for POLYGONROOM finds nothing.
        /// </summary>
        CLASS_POLYGONROOM = ObjectFactory.CLSID_POLYGON,
        CLASS_POLYGONROOM_EDIT_POINT = ObjectFactory.CLSID_POLYGONEDITPOINT,
        CLASS_CIRCULARAREA = ObjectFactory.CLSID_CIRCULARAREA,
        CLASS_CUBEPOLYGON = ObjectFactory.CLSID_CUBEPOLYGON,
        CLASS_LONGCURVELINE = ObjectFactory.CLSID_LONGCURVELINE,
        CLASS_LONGLINE = ObjectFactory.CLSID_LONGLINE,
        /// <summary>
        /// A member added here must point at an existing ObjectFactory constant, or the enum does
        /// not compile.
        /// </summary>
        CLASS_HUNGCEILING = ObjectFactory.CLSID_HUNGCEILING,
    }
}
