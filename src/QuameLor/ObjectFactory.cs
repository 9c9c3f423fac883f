using UnityEngine;
using Dranonor;


namespace QuameLor
{
    //根据模型的类型，生成对应类的对象
    public class ObjectFactory : Dranonor.ObjectFactory
    {

        /// <summary>
        /// Each construction replaces the shared Instance, so the last ObjectFactory created is the
        /// one used.
        /// </summary>
        public ObjectFactory()
            : base()
        {
            Instance = this;
        }

        /// <summary>
        /// Maps a class name to its component. Names must match exactly, case included. Unknown
        /// names log an error and return null, so callers must handle null. Each call adds a new
        /// component even if the object already has one of that type, unless the type forbids
        /// duplicates.
        /// </summary>
        public override Dranonor.BaseObject AddComponent(GameObject obj, string cls)
        {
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
                case CLS_ROUTE:
                    bObj = obj.AddComponent<Dranonor.Route>();
                    break;
                case "Text3D":
                    bObj = obj.AddComponent<Dranonor.Text3D>();
                    break;
                case "WayPoint":
                    bObj = obj.AddComponent<Dranonor.WayPoint>();
                    break;
                // PosPoint can be created only by name; the id table has no entry for it.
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
                    Debug.LogError("ObjectFactory class Not found: " + cls);
                    break;
            }

            return bObj;
        }

        //没有Script脚本,根据ClsID添加脚本
        public override Dranonor.BaseObject AddComponent(GameObject obj, int clsId)
        {
            // Maps a ClsID to its component. CombineManager treats ClsID 0 as the World, matching
            // the first case.
            Dranonor.BaseObject bObj = null;

            // Ids are not contiguous: 8, 9, 16, 19, 30, 35 and anything above 40 have no case and
            // fall to the error with a null result. Case order has no effect, so 25 and 21 sitting
            // apart from their neighbours changes nothing.
            switch (clsId)
            {
                case 0:
                    bObj = obj.AddComponent<World>();
                    break;
                case 1:
                    bObj = obj.AddComponent<Building>();
                    break;
                case 2:
                    bObj = obj.AddComponent<FloorPlan>();
                    break;
                case 3:
                    bObj = obj.AddComponent<Dranonor.Placement>();
                    break;
                case 25:
                    bObj = obj.AddComponent<Dranonor.VideoProbe>();
                    break;
                case 4:
                    bObj = obj.AddComponent<Dranonor.PlacementGroup>();
                    break;
                case 5:
                    bObj = obj.AddComponent<Dranonor.WallCorner>();
                    break;
                case 6:
                    bObj = obj.AddComponent<Dranonor.StraightManualWall>();
                    break;
                case 7:
                    bObj = obj.AddComponent<Dranonor.PrefabWall>();
                    break;
                case 10:
                    bObj = obj.AddComponent<Dranonor.DoorOrWindow>();
                    break;
                case 14:
                    bObj = obj.AddComponent<Dranonor.Room>();
                    break;
                case 11:
                    bObj = obj.AddComponent<Dranonor.Floor>();
                    break;
                case 13:
                    bObj = obj.AddComponent<Dranonor.Ceiling>();
                    break;
                case 40:
                    bObj = obj.AddComponent<Dranonor.HungCeiling>();
                    break;
                case 12:
                    bObj = obj.AddComponent<Dranonor.Roof>();
                    break;
                case 15:
                    bObj = obj.AddComponent<Dranonor.Route>();
                    break;
                case 17:
                    bObj = obj.AddComponent<Dranonor.Text3D>();
                    break;
                case 18:
                    bObj = obj.AddComponent<Dranonor.WayPoint>();
                    break;
                case 20:
                    bObj = obj.AddComponent<Dranonor.HeatmapObj>();
                    break;
                case 22:
                    bObj = obj.AddComponent<Dranonor.Loft>();
                    break;
                case 23:
                    bObj = obj.AddComponent<Dranonor.LoftPoint>();
                    break;
                case 24:
                    bObj = obj.AddComponent<Dranonor.LeakWaterLine>();
                    break;
                //Line
                case 26:
                    bObj = obj.AddComponent<Dranonor.Line>();
                    break;

                //Facade
                case 27:
                    bObj = obj.AddComponent<Dranonor.Facade>();
                    break;

                case 28:
                    bObj = obj.AddComponent<Dranonor.CurveLine>();
                    break;

                //CurveLinePoint
                case 29:
                    bObj = obj.AddComponent<Dranonor.CurveLinePoint>();
                    break;
                // ArrowLine, ArrowDataLine, ArrowDataLinePoint, PipeLine, CubePolygon and LongLine
                // exist only in this id table, so they cannot be created by class name.
                // ArrowDataLine and ArrowDataLinePoint are unqualified and resolve like World
                // above.
                case 31:
                    bObj = obj.AddComponent<Dranonor.ArrowLine>();
                    break;
                case 32:
                    bObj = obj.AddComponent< ArrowDataLine >();
                    break;
                case 33:
                    bObj = obj.AddComponent<ArrowDataLinePoint>();
                    break;
                case 34:
                    bObj = obj.AddComponent<Dranonor.Polygon>();
                    break;
                case 21:
                    bObj = obj.AddComponent<Dranonor.PipeLine>();
                    break;
                case 36:
                    bObj = obj.AddComponent<Dranonor.CircularArea>();
                    break;
                case 37:
                    bObj = obj.AddComponent<Dranonor.CubePolygon>();
                    break;
                case 38:
                    bObj = obj.AddComponent<Dranonor.LongCurveLine>();
                    break;
                case 39:
                    bObj = obj.AddComponent<Dranonor.LongLine>();
                    break;
                default:
                    Debug.LogError("ObjectFactory class Not found: " + clsId);
                    break;
            }

            return bObj;
        }
    }
}
