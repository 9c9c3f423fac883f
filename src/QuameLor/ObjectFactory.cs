/*
 * Maps a class name or a numeric class ID to a BaseObject component type and adds that component
 * to a given GameObject. Both AddComponent overrides use the same switch pattern. Each returns the
 * added component, or logs an error and returns null when the key is unknown. The constructor
 * stores each new factory in the shared Instance, so the factory constructed most recently is the
 * one Instance returns.
 */
using UnityEngine;
using Dranonor;


namespace QuameLor
{
    //根据模型的类型，生成对应类的对象
    public class ObjectFactory : Dranonor.ObjectFactory
    {

        public ObjectFactory()
            : base()
        {
            // This runs after the base constructor, so any value the base stored in Instance is
            // replaced by this object.
            Instance = this;
        }

        /// <summary>
        /// cls must match a case exactly, because string switch labels are compared
        /// case-sensitively; a null cls falls through to default.
        /// </summary>
        public override Dranonor.BaseObject AddComponent(GameObject obj, string cls)
        {
            // Stays null for names with no case, and callers receive that null.
            Dranonor.BaseObject bObj = null;
   
            // Unqualified World, Building and FloorPlan bind to QuameLor types of those names when
            // they exist, ahead of the Dranonor import; the other cases name Dranonor explicitly.
            // The CLS_ labels are constants from the base class.
            switch (cls)
            {
                case "World":
                    bObj = obj.AddComponent<World>();
                    break;
                case "Building":
                    bObj = obj.AddComponent<Building>();
                    break;
                case "FloorPlan":
                    bObj = obj.AddComponent<FloorPlan>();
                    break;
                case "Placement":
                    bObj = obj.AddComponent<Dranonor.Placement>();
                    break;
                case "PlacementGroup":
                    bObj = obj.AddComponent<Dranonor.PlacementGroup>();
                    break;
                case "WallCorner":
                    bObj = obj.AddComponent<Dranonor.WallCorner>();
                    break;
                // The CLS_ constants must differ from each other and from the literal labels,
                // because duplicate case labels would not compile.
                case CLS_STRAIGHTMANUALWALL:
                    bObj = obj.AddComponent<Dranonor.StraightManualWall>();
                    break;
                case CLS_PREFABWALL:
                    bObj = obj.AddComponent<Dranonor.PrefabWall>();
                    break;
                case "DoorOrWindow":
                    bObj = obj.AddComponent<Dranonor.DoorOrWindow>();
                    break;
                case "Room":
                    bObj = obj.AddComponent<Dranonor.Room>();
                    break;
                case "Floor":
                    bObj = obj.AddComponent<Dranonor.Floor>();
                    break;
                case "Ceiling":
                    bObj = obj.AddComponent<Dranonor.Ceiling>();
                    break;
                case "HungCeiling":
                    bObj = obj.AddComponent<Dranonor.HungCeiling>();
                    break;
                case "Roof":
                    bObj = obj.AddComponent<Dranonor.Roof>();
                    break;
                // Route, LeakWaterLine and VideoProbe are matched through base constants rather
                // than literals; the component added is the same either way.
                case CLS_ROUTE:
                    bObj = obj.AddComponent<Dranonor.Route>();
                    break;
                case "Text3D":
                    bObj = obj.AddComponent<Dranonor.Text3D>();
                    break;
                case "WayPoint":
                    bObj = obj.AddComponent<Dranonor.WayPoint>();
                    break;
                // The two tables differ: PosPoint exists only by name, while ArrowLine,
                // ArrowDataLine, ArrowDataLinePoint, PipeLine, CubePolygon and LongLine exist only
                // by ID.
                case "PosPoint":
                    bObj = obj.AddComponent<Dranonor.PosPoint>();
                    break;
                case "HeatmapObj":
                    bObj = obj.AddComponent<Dranonor.HeatmapObj>();
                    break;
                case "Loft":
                    bObj = obj.AddComponent<Dranonor.Loft>();
                    break;
                case "LoftPoint":
                    bObj = obj.AddComponent<Dranonor.LoftPoint>();
                    break;
                case CLS_LEAKWATERLINE:
                    bObj = obj.AddComponent<Dranonor.LeakWaterLine>();
                    break;
                case "Line":
                    bObj = obj.AddComponent<Dranonor.Line>();
                    break;
                case CLS_VIDEOPROBE:
                    bObj = obj.AddComponent<Dranonor.VideoProbe>();
                    break;
                case "Facade":
                    bObj = obj.AddComponent<Dranonor.Facade>();
                    break;
                case "CurveLine":
                    bObj = obj.AddComponent<Dranonor.CurveLine>();
                    break;
                case "CurveLinePoint":
                    bObj = obj.AddComponent<Dranonor.CurveLinePoint>();
                    break;
                case "Polygon":
                    bObj = obj.AddComponent<Dranonor.Polygon>();
                    break;
                    case "CircularArea":
                    bObj = obj.AddComponent<Dranonor.CircularArea>();
                    break;
                    case "LongCurveLine":
                    bObj = obj.AddComponent<Dranonor.LongCurveLine>();
                    break;
                default:
                    // An unknown name is logged and null is returned, so the GameObject is left
                    // without a BaseObject.
                    Debug.LogError("ObjectFactory class Not found: " + cls);
                    break;
            }

            return bObj;
        }

        //没有Script脚本,根据ClsID添加脚本
        public override Dranonor.BaseObject AddComponent(GameObject obj, int clsId)
        {
            // Same contract as the name overload: the added component, or null for an ID with no
            // case.
            Dranonor.BaseObject bObj = null;

            // The CLSID_ values are constants from the base class. Duplicate labels would not
            // compile, so each ID selects exactly one type.
            switch (clsId)
            {
                case CLSID_WORLD:
                    // World, Building and FloorPlan resolve as in the name overload, so the name
                    // path and the ID path add the same component type.
                    bObj = obj.AddComponent<World>();
                    break;
                case CLSID_BUILDING:
                    bObj = obj.AddComponent<Building>();
                    break;
                case CLSID_FLOORPLAN:
                    bObj = obj.AddComponent<FloorPlan>();
                    break;
                case CLSID_PLACEMENT:
                    bObj = obj.AddComponent<Dranonor.Placement>();
                    break;
                // VideoProbe sits out of order here; the order of constant cases does not change
                // which one matches.
                case CLSID_VIDEOPROBE:
                    bObj = obj.AddComponent<Dranonor.VideoProbe>();
                    break;
                case CLSID_PLACEMENTGROUP:
                    bObj = obj.AddComponent<Dranonor.PlacementGroup>();
                    break;
                case CLSID_WALLCORNER:
                    bObj = obj.AddComponent<Dranonor.WallCorner>();
                    break;
                case CLSID_STRAIGHTMANUALWALL:
                    bObj = obj.AddComponent<Dranonor.StraightManualWall>();
                    break;
                case CLSID_PREFABWALL:
                    bObj = obj.AddComponent<Dranonor.PrefabWall>();
                    break;
                case CLSID_DOORORWINDOW:
                    bObj = obj.AddComponent<Dranonor.DoorOrWindow>();
                    break;
                case CLSID_ROOM:
                    bObj = obj.AddComponent<Dranonor.Room>();
                    break;
                case CLSID_FLOOR:
                    bObj = obj.AddComponent<Dranonor.Floor>();
                    break;
                case CLSID_CEILING:
                    bObj = obj.AddComponent<Dranonor.Ceiling>();
                    break;
                case CLSID_HUNGCEILING:
                    bObj = obj.AddComponent<Dranonor.HungCeiling>();
                    break;
                case CLSID_ROOF:
                    bObj = obj.AddComponent<Dranonor.Roof>();
                    break;
                case CLSID_ROUTE:
                    bObj = obj.AddComponent<Dranonor.Route>();
                    break;
                case CLSID_TEXT3D:
                    bObj = obj.AddComponent<Dranonor.Text3D>();
                    break;
                case CLSID_WAYPOINT:
                    bObj = obj.AddComponent<Dranonor.WayPoint>();
                    break;
                case CLSID_HEATMAPOBJ:
                    bObj = obj.AddComponent<Dranonor.HeatmapObj>();
                    break;
                case CLSID_LOFT:
                    bObj = obj.AddComponent<Dranonor.Loft>();
                    break;
                case CLSID_LOFTPOINT:
                    bObj = obj.AddComponent<Dranonor.LoftPoint>();
                    break;
                case CLSID_LEAKWATERLINE:
                    bObj = obj.AddComponent<Dranonor.LeakWaterLine>();
                    break;
                //Line
                case CLSID_LINE:
                    bObj = obj.AddComponent<Dranonor.Line>();
                    break;

                //Facade
                case CLSID_FACADE:
                    bObj = obj.AddComponent<Dranonor.Facade>();
                    break;

                case CLSID_CURVELINE:
                    bObj = obj.AddComponent<Dranonor.CurveLine>();
                    break;

                //CurveLinePoint
                case CLSID_CURVELINEPOINT:
                    bObj = obj.AddComponent<Dranonor.CurveLinePoint>();
                    break;
                case CLSID_ARROWLINE:
                    bObj = obj.AddComponent<Dranonor.ArrowLine>();
                    break;
                case CLSID_ARROWDATALINE:
                    // ArrowDataLine and ArrowDataLinePoint are unqualified. They resolve to a
                    // QuameLor type of that name if one exists, and otherwise through the using
                    // directives.
                    bObj = obj.AddComponent< ArrowDataLine >();
                    break;
                case CLSID_ARROWDATALINEPOINT:
                    bObj = obj.AddComponent<ArrowDataLinePoint>();
                    break;
                case CLSID_POLYGON:
                    bObj = obj.AddComponent<Dranonor.Polygon>();
                    break;
                case CLSID_PIPELINE:
                    bObj = obj.AddComponent<Dranonor.PipeLine>();
                    break;
                case CLSID_CIRCULARAREA:
                    bObj = obj.AddComponent<Dranonor.CircularArea>();
                    break;
                case CLSID_CUBEPOLYGON:
                    bObj = obj.AddComponent<Dranonor.CubePolygon>();
                    break;
                case CLSID_LONGCURVELINE:
                    bObj = obj.AddComponent<Dranonor.LongCurveLine>();
                    break;
                case CLSID_LONGLINE:
                    bObj = obj.AddComponent<Dranonor.LongLine>();
                    break;
                default:
                    // The log shows the raw numeric ID that had no case.
                    Debug.LogError("ObjectFactory class Not found: " + clsId);
                    break;
            }

            return bObj;
        }
    }
}
