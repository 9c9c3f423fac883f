/*
 * Turns a class name or a numeric class id into a new component on a given GameObject, and turns a
 * numeric id held as a string into an empty memento for that class. Both AddComponent overrides
 * and CreateMemento are plain switches over much the same set of kinds, so adding a new kind means
 * adding a case to each of the three switches that should know about it. Unknown input is logged
 * with Debug.LogError and produces null rather than an exception, except that CreateMemento's
 * number parsing can throw. The constructor publishes the new factory through Instance.
 */
using Dranonor;
using UnityEngine;
using System.Collections.Generic;

namespace GallaTo
{
    /// <summary>
    /// The base class is written as Dranonor.ObjectFactory because an unqualified ObjectFactory
    /// here would name this class itself and make it its own base. Unqualified types such as World
    /// or WallCorner are looked up in GallaTo before the Dranonor namespace brought in by the using
    /// directive, while the Dranonor-qualified ones always come from Dranonor.
    /// </summary>
    public class ObjectFactory : Dranonor.ObjectFactory
    {
        static Dictionary<string, int> lt;
        /// <summary>
        /// Assigns Instance on construction, so whichever factory was constructed last is the one
        /// reachable through Instance; a second construction replaces the first.
        /// </summary>
        public ObjectFactory()
        {
            Instance = this;
        }

        /// <summary>
        /// Maps a class name to a component type, attaches a fresh component of that type to obj
        /// and returns it as BaseObject. Matching is exact and case-sensitive, so "room" does not
        /// match "Room". An unmatched name logs an error and returns null, so callers must check
        /// the result before using it.
        /// </summary>
        public override BaseObject AddComponent(GameObject obj, string cls)
        {
            // Starts as null so that the default branch, which assigns nothing, hands null back to
            // the caller.
            BaseObject newObj = null;
            // Literal labels and the CLS_ constants share one switch; C# requires the constants to
            // be compile-time strings and every label to be distinct, so a constant whose value
            // equals one of these literals stops the file from compiling.
            switch (cls)
            {
                case "World":
                    newObj = obj.AddComponent<World>();
                    break;
                case "Building":
                    newObj = obj.AddComponent<Building>();
                    break;
                case "FloorPlan":
                    newObj = obj.AddComponent<FloorPlan>();
                    break;
                case "Placement":
                    newObj = obj.AddComponent<Dranonor.Placement>();
                    break;
                case "PlacementGroup":
                    newObj = obj.AddComponent<Dranonor.PlacementGroup>();
                    break;
                case "WallCorner":
                    newObj = obj.AddComponent<WallCorner>();
                    break;
                case CLS_STRAIGHTMANUALWALL:
                    newObj = obj.AddComponent<StraightManualWall>();
                    break;
                case CLS_PREFABWALL:
                    newObj = obj.AddComponent<PrefabWall>();
                    break;
                case CLS_SUBSTRAIGHTMANUALWALL:
                    newObj = obj.AddComponent<SubStraightManualWall>();
                    break;
                case CLS_SUBPREFABWALL:
                    newObj = obj.AddComponent<SubPrefabWall>();
                    break;
                case "DoorOrWindow":
                    newObj = obj.AddComponent<Dranonor.DoorOrWindow>();
                    break;
                case "Room":
                    newObj = obj.AddComponent<Dranonor.Room>();
                    break;
                case "Floor":
                    newObj = obj.AddComponent<Dranonor.Floor>();
                    break;
                case "Ceiling":
                    newObj = obj.AddComponent<Dranonor.Ceiling>();
                    break;
                case "HungCeiling":
                    newObj = obj.AddComponent<Dranonor.HungCeiling>();
                    break;
                case "Roof":
                    newObj = obj.AddComponent<Dranonor.Roof>();
                    break;
                case CLS_ROUTE:
                    newObj = obj.AddComponent<Dranonor.Route>();
                    break;
                case "Text3D":
                    newObj = obj.AddComponent<Dranonor.Text3D>();
                    break;
                case "WayPoint":
                    newObj = obj.AddComponent<Dranonor.WayPoint>();
                    break;
                // PosPoint can be created only by name; the id overload below has no case for it,
                // so a PosPoint requested by id gets null.
                case "PosPoint":
                    newObj = obj.AddComponent<Dranonor.PosPoint>();
                    break;
                case "HeatmapObj":
                    newObj = obj.AddComponent<Dranonor.HeatmapObj>();
                    break;
                case "Loft":
                    newObj = obj.AddComponent<Dranonor.Loft>();
                    break;
                case "LoftPoint":
                    newObj = obj.AddComponent<Dranonor.LoftPoint>();
                    break;
                case CLS_LEAKWATERLINE:
                    newObj = obj.AddComponent<Dranonor.LeakWaterLine>();
                    break;
                case "Line":
                    newObj = obj.AddComponent<Dranonor.Line>();
                    break;
                case CLS_VIDEOPROBE:
                    newObj = obj.AddComponent<Dranonor.VideoProbe>();
                    break;
                case "Facade":
                    newObj = obj.AddComponent<Dranonor.Facade>();
                    break;
                case "CurveLine":
                    newObj = obj.AddComponent<Dranonor.CurveLine>();
                    break;
                case "CurveLinePoint":
                    newObj = obj.AddComponent<Dranonor.CurveLinePoint>();
                    break;
                case "ArrowLine":
                    newObj = obj.AddComponent<Dranonor.ArrowLine>();
                    break;
                case "ArrowDataLine":
                    newObj = obj.AddComponent<Dranonor.ArrowDataLine>();
                    break;
                case "CircularArea":
                    newObj = obj.AddComponent<Dranonor.CircularArea>();
                    break;
                default:
                    Debug.LogError("ObjectFactory class Not found: " + cls);
                    break;
            }
            return newObj;
        }


        /// <summary>
        /// Same mapping, keyed by numeric class id. Its set of kinds differs from the name
        /// overload: it can create ArrowDataLinePoint, which the name overload cannot, and it
        /// cannot create PosPoint. An unmatched id logs the number and returns null.
        /// </summary>
        public override BaseObject AddComponent(GameObject obj, int clsId)
        {
            BaseObject newObj = null;
            switch (clsId)
            {
                // The CLSID_ constants are inherited, not declared here; each must be a distinct
                // compile-time int or this switch will not compile.
                case CLSID_WORLD:
                    newObj = obj.AddComponent<World>();
                    break;
                case CLSID_BUILDING:
                    newObj = obj.AddComponent<Building>();
                    break;
                case CLSID_FLOORPLAN:
                    newObj = obj.AddComponent<FloorPlan>();
                    break;
                case CLSID_PLACEMENT:
                    newObj = obj.AddComponent<Dranonor.Placement>();
                    break;
                case CLSID_VIDEOPROBE:
                    newObj = obj.AddComponent<Dranonor.VideoProbe>();
                    break;
                case CLSID_PLACEMENTGROUP:
                    newObj = obj.AddComponent<Dranonor.PlacementGroup>();
                    break;
                case CLSID_WALLCORNER:
                    newObj = obj.AddComponent<WallCorner>();
                    break;
                case CLSID_STRAIGHTMANUALWALL:
                    newObj = obj.AddComponent<StraightManualWall>();
                    break;
                case CLSID_PREFABWALL:
                    newObj = obj.AddComponent<PrefabWall>();
                    break;
                case CLSID_SUBSTRAIGHTMANUALWALL:
                    newObj = obj.AddComponent<SubStraightManualWall>();
                    break;
                case CLSID_SUBPREFABWALL:
                    newObj = obj.AddComponent<SubPrefabWall>();
                    break;
                case CLSID_DOORORWINDOW:
                    newObj = obj.AddComponent<Dranonor.DoorOrWindow>();
                    break;
                case CLSID_ROOM:
                    newObj = obj.AddComponent<Dranonor.Room>();
                    break;
                case CLSID_FLOOR:
                    newObj = obj.AddComponent<Dranonor.Floor>();
                    break;
                case CLSID_CEILING:
                    newObj = obj.AddComponent<Dranonor.Ceiling>();
                    break;
                case CLSID_HUNGCEILING:
                    newObj = obj.AddComponent<Dranonor.HungCeiling>();
                    break;
                case CLSID_ROOF:
                    newObj = obj.AddComponent<Dranonor.Roof>();
                    break;
                case CLSID_ROUTE:
                    newObj = obj.AddComponent<Dranonor.Route>();
                    break;
                case CLSID_TEXT3D:
                    newObj = obj.AddComponent<Dranonor.Text3D>();
                    break;
                case CLSID_WAYPOINT:
                    newObj = obj.AddComponent<Dranonor.WayPoint>();
                    break;
                case CLSID_HEATMAPOBJ:
                    newObj = obj.AddComponent<Dranonor.HeatmapObj>();
                    break;
                case CLSID_LOFT:
                    newObj = obj.AddComponent<Dranonor.Loft>();
                    break;
                case CLSID_LOFTPOINT:
                    newObj = obj.AddComponent<Dranonor.LoftPoint>();
                    break;
                case CLSID_LEAKWATERLINE:
                    newObj = obj.AddComponent<Dranonor.LeakWaterLine>();
                    break;
                case CLSID_LINE:
                    newObj = obj.AddComponent<Dranonor.Line>();
                    break;
                case CLSID_FACADE:
                    newObj = obj.AddComponent<Dranonor.Facade>();
                    break;
                case CLSID_CURVELINE:
                    newObj = obj.AddComponent<Dranonor.CurveLine>();
                    break;
                case CLSID_CURVELINEPOINT:
                    newObj = obj.AddComponent<Dranonor.CurveLinePoint>();
                    break;
                case CLSID_ARROWLINE:
                    newObj = obj.AddComponent<Dranonor.ArrowLine>();
                    break;
                case CLSID_ARROWDATALINE:
                    newObj = obj.AddComponent<Dranonor.ArrowDataLine>();
                    break;
                case CLSID_ARROWDATALINEPOINT:
                    newObj = obj.AddComponent<Dranonor.ArrowDataLinePoint>();
                    break;
                case CLSID_CIRCULARAREA:
                    newObj = obj.AddComponent<Dranonor.CircularArea>();
                    break;
                default:
                    Debug.LogError("ObjectFactory class Not found: " + clsId);
                    break;
            }
            return newObj;
        }

        /// <summary>
        /// Builds an empty memento for a class id given as decimal text, for example the string
        /// form of CLSID_ROOM producing a RoomMemento. int.Parse throws on null, on non-numeric
        /// text and on values outside the int range, and nothing here catches that, so the
        /// exception reaches the caller; only a well-formed but unmatched id takes the logged,
        /// null-returning default.
        /// </summary>
        public static IMemento CreateMemento(string memType)
        {
            IMemento iMemento = null;
            // The text is converted once and then compared against the same CLSID_ constants used
            // by the id-keyed AddComponent, so the memento type must be the numeric id; a class
            // name such as "Room" throws instead of matching.
            int memCls = int.Parse(memType);
            switch (memCls)
            {
                case CLSID_WORLD:
                    // Memento types are nested inside their component classes, as in
                    // World.WorldMemento, so each case names the component and its nested memento.
                    iMemento = new World.WorldMemento();
                    break;
                case CLSID_BUILDING:
                    iMemento = new Building.BuildingMemento();
                    break;
                case CLSID_FLOORPLAN:
                    iMemento = new FloorPlan.FloorPlanMemento();
                    break;
                case CLSID_PLACEMENT:
                    iMemento = new Dranonor.Placement.PlacementMemento();
                    break;
                case CLSID_VIDEOPROBE:
                    iMemento = new Dranonor.VideoProbe.VideoProbeMemento();
                    break;
                case CLSID_PLACEMENTGROUP:
                    iMemento = new Dranonor.PlacementGroup.PlacementGroupMemento();
                    break;
                case CLSID_WALLCORNER:
                    iMemento = new WallCorner.WallCornerMemento();
                    break;
                case CLSID_STRAIGHTMANUALWALL:
                    iMemento = new StraightManualWall.StraightWallMemento();
                    break;
                case CLSID_PREFABWALL:
                    iMemento = new PrefabWall.PrefabWallMemento();
                    break;
                case CLSID_DOORORWINDOW:
                    iMemento = new Dranonor.DoorOrWindow.DoorOrWindowMemento();
                    break;
                case CLSID_ROOM:
                    iMemento = new Dranonor.Room.RoomMemento();
                    break;
                case CLSID_FLOOR:
                    iMemento = new Dranonor.Floor.FloorMemento();
                    break;
                // Ceiling, HungCeiling and Roof all receive a FloorMemento rather than a type of
                // their own, so their saved state has the shape FloorMemento defines.
                case CLSID_CEILING:
                    iMemento = new Dranonor.Floor.FloorMemento();
                    break;
                case CLSID_HUNGCEILING:
                    iMemento = new Dranonor.Floor.FloorMemento();
                    break;
                case CLSID_ROOF:
                    iMemento = new Dranonor.Floor.FloorMemento();
                    break;
                case CLSID_ROUTE:
                    iMemento = new Dranonor.Route.RouteMemento();
                    break;
                case CLSID_TEXT3D:
                    iMemento = new Dranonor.Text3D.Text3DMemento();
                    break;
                case CLSID_WAYPOINT:
                    iMemento = new Dranonor.WayPoint.WayPointMemento();
                    break;
                case CLSID_LOFT:
                    iMemento = new Dranonor.Loft.LoftMemento();
                    break;
                case CLSID_LOFTPOINT:
                    iMemento = new Dranonor.LoftPoint.LoftPointMemento();
                    break;
                // LeakWaterLine gets a LoftPointMemento, Facade below gets a PlacementMemento and
                // ArrowDataLine an ArrowLineMemento; each of these kinds shares a memento class
                // with another kind.
                case CLSID_LEAKWATERLINE:
                    iMemento = new Dranonor.LoftPoint.LoftPointMemento();
                    break;
                case CLSID_FACADE:
                    iMemento = new Dranonor.Placement.PlacementMemento();
                    break;
                case CLSID_CURVELINE:
                    iMemento = new Dranonor.CurveLine.CurveLineMemento();
                    break;
                case CLSID_ARROWDATALINE:
                    iMemento = new Dranonor.ArrowLine.ArrowLineMemento();
                    break;
                case CLSID_ARROWLINE:
                    iMemento = new Dranonor.ArrowLine.ArrowLineMemento();
                    break;
                // Ids that the id-keyed AddComponent accepts but this switch lacks, namely the two
                // sub-wall kinds, HeatmapObj, Line, CurveLinePoint, ArrowDataLinePoint and
                // CircularArea, end here and yield null after the log.
                default:
                    Debug.LogError("MementoType Not found: " + memType);
                    break;
            }
            return iMemento;
        }
    }
}
