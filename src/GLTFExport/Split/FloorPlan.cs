/*
 * Converts one scene floor plan into export objects and writes them as JSON. Parse walks the
 * source floor plan's collections in a fixed order. For each item it asks the ObjectManager
 * singleton to create and register a wrapper, lets most wrappers parse themselves, and sorts them
 * into per-kind lists. Combined walls, floors, roofs, ceilings and combined placements become
 * plain BaseObject entries keyed by their transform instance ID. SaveJson later reads those lists,
 * so Parse must run first for anything beyond the base fields and position to be written.
 */
using Dranonor;
using LitJson;
using System.Collections.Generic;
using UnityEngine;
using QuameLor;

namespace GLTFExport.Split
{
    using GLTFExport.All;
    public class FloorPlan : BaseObject
    {
        public int level = -100;
        /// <summary>
        /// These four combine lists are filled by Parse and written by SaveStructure under
        /// "structure". Each entry is a plain BaseObject created from a transform instance ID, not
        /// a typed wrapper, and Parse is never called on it.
        /// </summary>
        List<BaseObject> combineFloors = new List<BaseObject>();
        List<BaseObject> combineCeilings = new List<BaseObject>();
        List<BaseObject> combineRoofs = new List<BaseObject>();
        List<BaseObject> combineWalls = new List<BaseObject>();
        /// <summary>
        /// Holds placements from both the preview-combine data and the scene's placement list, in
        /// that order. Video probes found in the scene list go to videoProbes instead.
        /// </summary>
        List<Placement> placements = new List<Placement>();

        /// <summary>
        /// Holds groups from the preview-combine data first, then from the scene's group list.
        /// </summary>
        List<PlacementGroup> groups = new List<PlacementGroup>();
        /// <summary>
        /// Holds combined placement meshes. They are written as "placements" inside "structure",
        /// apart from the top-level "placements" array.
        /// </summary>
        List<BaseObject> combinePlacements = new List<BaseObject>();
        List<VideoProbe> videoProbes = new List<VideoProbe>();
        List<DoorOrWindow> doorOrWins = new List<DoorOrWindow>();
        List<Room> rooms = new List<Room>();
        List<PipeLine> pipeLines = new List<PipeLine>();
        List<CurveLine> curveLines = new List<CurveLine>();
        List<Route> routes = new List<Route>();
        List<ArrowLine> arrowLines = new List<ArrowLine>();
        List<ArrowDataLine> arrowDataLines = new List<ArrowDataLine>();
        List<LeakWaterLine> leakWaterLines = new List<LeakWaterLine>();

        public FloorPlan()
        {

        }

        /// <summary>
        /// Returns the live list, not a copy, so callers that add or remove entries change what
        /// SaveJson writes.
        /// </summary>
        public List<Placement> Placements
        {
            get
            {
                return placements;
            }
        }

        /// <summary>
        /// SaveStructure reads walls, floors, roofs and ceilings through these properties, so they
        /// must keep returning the same lists Parse fills.
        /// </summary>
        public List<BaseObject> CombineWalls
        {
            get
            {
                return combineWalls;
            }
        }

        public List<BaseObject> CombineFloors
        {
            get
            {
                return combineFloors;
            }
        }

        public List<BaseObject> CombineRoofs
        {
            get
            {
                return combineRoofs;
            }
        }

        public List<BaseObject> CombineCeilings
        {
            get
            {
                return combineCeilings;
            }
        }

        /// <summary>
        /// Runs base.Parse first, then fills the lists in this order: preview-combine placements
        /// and groups, scene placements, scene groups, rooms, the four combined structure kinds,
        /// combined placements, doors or windows, and the line kinds. Every created object is
        /// registered in ObjectManager. Calling Parse twice without ClearAllObjects therefore
        /// repeats IDs, and the registry's dictionary throws.
        /// </summary>
        public override void Parse(Dranonor.BaseObject uBaseObj)
        {
            base.Parse(uBaseObj);
            Dranonor.FloorPlan floorPlan = uBaseObj as Dranonor.FloorPlan;

            // uBaseObj must be a QuameLor.FloorPlan. Otherwise the as cast gives null and this
            // member access throws.
            for (int i = 0; i < (floorPlan as QuameLor.FloorPlan).delegateForPreviewCombine.Core_Placements.Count; i++)
            {
                // Core placements from the preview-combine delegate are created with
                // CLSID_PLACEMENT, so each becomes a plain Placement and lands in placements,
                // never in videoProbes. Only CorePlacement is set on them; Parse is not called.
                TorveLin.Core_Placement corePlacement = (floorPlan as QuameLor.FloorPlan).delegateForPreviewCombine.Core_Placements[i];
                Placement cPlacement = ObjectManager.Instance.CreateObject(corePlacement.ID, Dranonor.ObjectFactory.CLSID_PLACEMENT) as Placement;
                cPlacement.CorePlacement = corePlacement;
                placements.Add(cPlacement);
            }

            for (int i = 0; i < (floorPlan as QuameLor.FloorPlan).delegateForPreviewCombine.Core_Groups.Count; i++)
            {
                TorveLin.Core_PlacementGroup coreGroup = (floorPlan as QuameLor.FloorPlan).delegateForPreviewCombine.Core_Groups[i];
                PlacementGroup cGroup = ObjectManager.Instance.CreateObject(coreGroup.ID, Dranonor.ObjectFactory.CLSID_PLACEMENTGROUP) as PlacementGroup;
                // CoreGroup must be set before ParseCoreGroup, which reads it to build nested
                // placements and groups. ParentPosition stays zero here, so nested offsets start
                // from this group's own LocalPosition.
                cGroup.CoreGroup = coreGroup;
                cGroup.ParseCoreGroup();
                groups.Add(cGroup);
            }
            //placements
            for (int i = 0; i < floorPlan.placementList.Count; i++)
            {
                Dranonor.Placement placement = floorPlan.placementList[i];
                // Placements without cached renderers are skipped entirely and never registered in
                // ObjectManager.
                if (placement.cachedRenderers == null) continue;

                TorveLin.Core_Placement corePlacement = QuameLor.CombineManager.Instance.InitCorePlacement(placement);
                // A null core also skips the placement. This check runs before CreateObject, so a
                // skipped item leaves no entry in the registry.
                if (corePlacement == null) continue;
                // The factory picks the type from the placement's ClsID, so a video probe comes
                // back as VideoProbe. CorePlacement is assigned before Parse runs.
                Placement cPlacement = ObjectManager.Instance.CreateObject(placement) as Placement;
                cPlacement.CorePlacement = corePlacement;
                cPlacement.Parse(placement);
                // VideoProbe derives from Placement, and this test sorts probes out. For example,
                // with three source placements, one without renderers and one probe, placements
                // gains one entry and videoProbes gains one.
                if (cPlacement is VideoProbe)
                {
                    videoProbes.Add(cPlacement as VideoProbe);
                }
                else
                {
                    placements.Add(cPlacement);
                }
            }

            //PlacementGroup
            for (int i = 0; i < floorPlan.groupList.Count; i++)
            {
                // groupCore.ID keys the registry entry, so InitCorePlacementGroup has to return a
                // core for every group in the list.
                TorveLin.Core_PlacementGroup groupCore = QuameLor.CombineManager.Instance.InitCorePlacementGroup(floorPlan.groupList[i]);
                PlacementGroup groupPlacement = ObjectManager.Instance.CreateObject(groupCore.ID, Dranonor.ObjectFactory.CLSID_PLACEMENTGROUP) as PlacementGroup;
                groupPlacement.CoreGroup = groupCore;
                // Parse copies ID, properties and children from the source group. The CoreGroup
                // set just above supplies the transform that the group's SaveJson writes.
                groupPlacement.Parse(floorPlan.groupList[i]);
                groups.Add(groupPlacement);
            }

            //room
            for (int i = 0; i < floorPlan.roomList.Count; i++)
            {
                // Rooms have no renderer filter: every room in the list is created, parsed and
                // kept.
                Room room = ObjectManager.Instance.CreateObject(floorPlan.roomList[i]) as Room;
                room.Parse(floorPlan.roomList[i]);
                rooms.Add(room);
            }

            //walls
            for (int i = 0; i < floorPlan.combineWallList.Count; i++)
            {
                // A combined wall is registered under its transform instance ID as a string. Each
                // transform must be distinct across all combine lists, or the registry throws on
                // the repeated key.
                BaseObject baseObj = ObjectManager.Instance.CreateObject(floorPlan.combineWallList[i].transform.GetInstanceID().ToString());
                combineWalls.Add(baseObj);
            }

            //roofs
            for (int i = 0; i < floorPlan.combineRoofList.Count; i++)
            {
                // Roofs, floors, ceilings and combined placements below follow the same pattern as
                // walls: one plain registry entry per transform instance ID.
                combineRoofs.Add(ObjectManager.Instance.CreateObject(floorPlan.combineRoofList[i].transform.GetInstanceID().ToString()));
            }

            //floors
            for (int i = 0; i < floorPlan.combineFloorList.Count; i++)
            {
                combineFloors.Add(ObjectManager.Instance.CreateObject(floorPlan.combineFloorList[i].transform.GetInstanceID().ToString()));
            }

            //ceilings
            for (int i = 0; i < floorPlan.combineCeilingList.Count; i++)
            {
                combineCeilings.Add(ObjectManager.Instance.CreateObject(floorPlan.combineCeilingList[i].transform.GetInstanceID().ToString()));
            }

            //combinePlacements
            for (int i = 0; i < floorPlan.combinePlacementList.Count; i++)
            {
                combinePlacements.Add(ObjectManager.Instance.CreateObject(floorPlan.combinePlacementList[i].transform.GetInstanceID().ToString()));
            }

            //DoorOrWindow
            for (int i = 0; i < floorPlan.doorOrWindowList.Count; i++)
            {
                Dranonor.DoorOrWindow doorOrWin = floorPlan.doorOrWindowList[i];
                // Doors or windows without cached renderers are skipped and not registered,
                // matching the placement filter.
                if (doorOrWin.cachedRenderers == null) continue;
                DoorOrWindow doorOrWindow = ObjectManager.Instance.CreateObject(doorOrWin) as DoorOrWindow;
                doorOrWindow.Parse(floorPlan.doorOrWindowList[i]);
                doorOrWins.Add(doorOrWindow);
            }

            //pipeLines
            for (int i = 0; i < floorPlan.pipeLineList.Count; i++)
            {
                Dranonor.PipeLine pl = floorPlan.pipeLineList[i];
                // The line kinds below all follow one pattern: create from the source by ClsID,
                // parse, then add. No item is filtered out.
                PipeLine pipeLine = ObjectManager.Instance.CreateObject(pl) as PipeLine;
                pipeLine.Parse(pl);
                pipeLines.Add(pipeLine);
            }

            //curveLines
            for (int i = 0; i < floorPlan.curveLineList.Count; i++)
            {
                Dranonor.CurveLine cl = floorPlan.curveLineList[i];
                CurveLine curveLine = ObjectManager.Instance.CreateObject(cl) as CurveLine;
                curveLine.Parse(cl);
                curveLines.Add(curveLine);
            }

            //arrowDataLines
            for (int i = 0; i < floorPlan.arrowDataLineList.Count; i++)
            {
                Dranonor.ArrowDataLine or = floorPlan.arrowDataLineList[i];
                ArrowDataLine arrowDataLine = ObjectManager.Instance.CreateObject(or) as ArrowDataLine;
                arrowDataLine.Parse(or);
                arrowDataLines.Add(arrowDataLine);
            }

            //arrowLines
            for (int i = 0; i < floorPlan.arrowLineList.Count; i++)
            {
                Dranonor.ArrowLine dr = floorPlan.arrowLineList[i];
                ArrowLine arrowLine = ObjectManager.Instance.CreateObject(dr) as ArrowLine;
                arrowLine.Parse(dr);
                arrowLines.Add(arrowLine);
            }

            //routes
            for (int i = 0; i < floorPlan.routeList.Count; i++)
            {
                Dranonor.Route rrouteList = floorPlan.routeList[i];
                Route arrowLine = ObjectManager.Instance.CreateObject(rrouteList) as Route;
                arrowLine.Parse(rrouteList);
                routes.Add(arrowLine);
            }

            //LeakWaterLine
            for (int i = 0; i < floorPlan.leakWaterLineList.Count; i++)
            {
                Dranonor.LeakWaterLine leak = floorPlan.leakWaterLineList[i];
                // The as cast yields null if the source ClsID maps to a different wrapper type,
                // and the Parse call on the next line then throws.
                LeakWaterLine leakWater = ObjectManager.Instance.CreateObject(leak) as LeakWaterLine;
                leakWater.Parse(leak);
                leakWaterLines.Add(leakWater);
            }
        }

        /// <summary>
        /// Searches depth-first and returns true as soon as this transform or any descendant,
        /// checked in child index order, has a SkinnedMeshRenderer. Returns false only when none
        /// has one.
        /// </summary>
        private bool HasSkinMesh(Transform trans)
        {
            var skin = trans.GetComponent<SkinnedMeshRenderer>();
            if (skin != null)
            {
                return true;
            }
            if (trans.childCount > 0)
            {
                for (int i = 0; i < trans.childCount; i++)
                {
                    if (HasSkinMesh(trans.GetChild(i)))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Writes base fields, then "position" from the wrapped transform's localPosition. Then
        /// each non-empty list is written as an array of objects in a fixed order: placements,
        /// doororwindows, videoprobes, routes, pipelines, curvelines, arrowlines, arrowdatalines,
        /// leakwaterlines, groups, rooms, and finally the "structure" object. An empty list writes
        /// no key, so readers must treat a missing key as an empty list. The caller must already
        /// have opened a JSON object, because only properties are written here.
        /// </summary>
        public override void SaveJson(JsonWriter jsonWriter)
        {
            base.SaveJson(jsonWriter);
            //write position
            jsonWriter.WritePropertyName("position");
            StringConverter.ToJsonArray(jsonWriter, baseObject.transform.localPosition);

            // Each Placement writes its own position, rotation, scale and model index from its
            // core data.
            if (placements.Count > 0)
            {
                jsonWriter.WritePropertyName("placements");
                jsonWriter.WriteArrayStart();
                for (int i = 0; i < placements.Count; i++)
                {
                    Placement placement = placements[i];
                    // Each element is wrapped in its own object, because the child's SaveJson
                    // writes only properties.
                    jsonWriter.WriteObjectStart();
                    placement.SaveJson(jsonWriter);
                    jsonWriter.WriteObjectEnd();
                }
                jsonWriter.WriteArrayEnd();
            }

            if (doorOrWins.Count > 0)
            {
                jsonWriter.WritePropertyName("doororwindows");
                jsonWriter.WriteArrayStart();
                for (int i = 0; i < doorOrWins.Count; i++)
                {
                    DoorOrWindow doorOrWin = doorOrWins[i];
                    jsonWriter.WriteObjectStart();
                    doorOrWin.SaveJson(jsonWriter);
                    jsonWriter.WriteObjectEnd();
                }
                jsonWriter.WriteArrayEnd();
            }

            // Video probes are kept apart from placements and are written under their own key.
            if (videoProbes.Count > 0)
            {
                jsonWriter.WritePropertyName("videoprobes");
                jsonWriter.WriteArrayStart();
                for (int i = 0; i < videoProbes.Count; i++)
                {
                    Placement videoProbe = videoProbes[i];
                    jsonWriter.WriteObjectStart();
                    videoProbe.SaveJson(jsonWriter);
                    jsonWriter.WriteObjectEnd();
                }
                jsonWriter.WriteArrayEnd();
            }

            if (routes.Count > 0)
            {
                jsonWriter.WritePropertyName("routes");
                jsonWriter.WriteArrayStart();
                for (int i = 0; i < routes.Count; i++)
                {
                    var route = routes[i];
                    jsonWriter.WriteObjectStart();
                    route.SaveJson(jsonWriter);
                    jsonWriter.WriteObjectEnd();
                }
                jsonWriter.WriteArrayEnd();
            }

            if (pipeLines.Count > 0)
            {
                jsonWriter.WritePropertyName("pipelines");
                jsonWriter.WriteArrayStart();
                for (int i = 0; i < pipeLines.Count; i++)
                {
                    var pipe = pipeLines[i];
                    jsonWriter.WriteObjectStart();
                    pipe.SaveJson(jsonWriter);
                    jsonWriter.WriteObjectEnd();
                }
                jsonWriter.WriteArrayEnd();
            }

            if (curveLines.Count > 0)
            {
                jsonWriter.WritePropertyName("curvelines");
                jsonWriter.WriteArrayStart();
                for (int i = 0; i < curveLines.Count; i++)
                {
                    var line = curveLines[i];
                    jsonWriter.WriteObjectStart();
                    line.SaveJson(jsonWriter);
                    jsonWriter.WriteObjectEnd();
                }
                jsonWriter.WriteArrayEnd();
            }

            if (arrowLines.Count > 0)
            {
                jsonWriter.WritePropertyName("arrowlines");
                jsonWriter.WriteArrayStart();
                for (int i = 0; i < arrowLines.Count; i++)
                {
                    var line = arrowLines[i];
                    jsonWriter.WriteObjectStart();
                    line.SaveJson(jsonWriter);
                    jsonWriter.WriteObjectEnd();
                }
                jsonWriter.WriteArrayEnd();
            }

            if (arrowDataLines.Count > 0)
            {
                jsonWriter.WritePropertyName("arrowdatalines");
                jsonWriter.WriteArrayStart();
                for (int i = 0; i < arrowDataLines.Count; i++)
                {
                    var line = arrowDataLines[i];
                    jsonWriter.WriteObjectStart();
                    line.SaveJson(jsonWriter);
                    jsonWriter.WriteObjectEnd();
                }
                jsonWriter.WriteArrayEnd();
            }

            if (leakWaterLines.Count > 0)
            {
                jsonWriter.WritePropertyName("leakwaterlines");
                jsonWriter.WriteArrayStart();
                for (int i = 0; i < leakWaterLines.Count; i++)
                {
                    var line = leakWaterLines[i];
                    jsonWriter.WriteObjectStart();
                    line.SaveJson(jsonWriter);
                    jsonWriter.WriteObjectEnd();
                }
                jsonWriter.WriteArrayEnd();
            }

            // Groups write their children recursively as nested objects keyed by ID. A group's
            // placements therefore never appear in the top-level placements array.
            if (groups.Count > 0)
            {
                jsonWriter.WritePropertyName("groups");
                jsonWriter.WriteArrayStart();
                for (int i = 0; i < groups.Count; i++)
                {
                    jsonWriter.WriteObjectStart();
                    var group = groups[i];
                    group.SaveJson(jsonWriter);
                    jsonWriter.WriteObjectEnd();
                }
                jsonWriter.WriteArrayEnd();
            }

            if (rooms.Count > 0)
            {
                jsonWriter.WritePropertyName("rooms");
                jsonWriter.WriteArrayStart();
                for (int i = 0; i < rooms.Count; i++)
                {
                    Room room = rooms[i];
                    jsonWriter.WriteObjectStart();
                    room.SaveJson(jsonWriter);
                    jsonWriter.WriteObjectEnd();
                }
                jsonWriter.WriteArrayEnd();
            }

            // Written last, so "structure" follows every list in the output.
            SaveStructure(jsonWriter);
        }

        /// <summary>
        /// Always writes a "structure" object, which is {} when all five lists are empty. Inside
        /// it, walls, floors, roofs, ceilings and placements appear only when non-empty.
        /// </summary>
        private void SaveStructure(JsonWriter jsonWriter)
        {
            jsonWriter.WritePropertyName("structure");
            jsonWriter.WriteObjectStart();

            if (CombineWalls.Count > 0)
            {
                jsonWriter.WritePropertyName("walls");
                jsonWriter.WriteArrayStart();
                for (int i = 0; i < CombineWalls.Count; i++)
                {
                    BaseObject placement = CombineWalls[i];
                    jsonWriter.WriteObjectStart();
                    placement.SaveJson(jsonWriter);
                    jsonWriter.WriteObjectEnd();
                }
                jsonWriter.WriteArrayEnd();
            }

            if (CombineFloors.Count > 0)
            {
                jsonWriter.WritePropertyName("floors");
                jsonWriter.WriteArrayStart();
                for (int i = 0; i < CombineFloors.Count; i++)
                {
                    BaseObject floor = CombineFloors[i];
                    jsonWriter.WriteObjectStart();
                    floor.SaveJson(jsonWriter);
                    jsonWriter.WriteObjectEnd();
                }
                jsonWriter.WriteArrayEnd();
            }

            if (CombineRoofs.Count > 0)
            {
                jsonWriter.WritePropertyName("roofs");
                jsonWriter.WriteArrayStart();
                for (int i = 0; i < CombineRoofs.Count; i++)
                {
                    BaseObject roof = CombineRoofs[i];
                    jsonWriter.WriteObjectStart();
                    roof.SaveJson(jsonWriter);
                    jsonWriter.WriteObjectEnd();
                }
                jsonWriter.WriteArrayEnd();
            }

            if (CombineCeilings.Count > 0)
            {
                jsonWriter.WritePropertyName("ceilings");
                jsonWriter.WriteArrayStart();
                for (int i = 0; i < CombineCeilings.Count; i++)
                {
                    BaseObject ceiling = CombineCeilings[i];
                    jsonWriter.WriteObjectStart();
                    ceiling.SaveJson(jsonWriter);
                    jsonWriter.WriteObjectEnd();
                }
                jsonWriter.WriteArrayEnd();
            }

            if (combinePlacements.Count > 0)
            {
                // This "placements" key sits inside "structure" and holds the combined meshes, so
                // it does not clash with the top-level placements array.
                jsonWriter.WritePropertyName("placements");
                jsonWriter.WriteArrayStart();
                for (int i = 0; i < combinePlacements.Count; i++)
                {
                    BaseObject placement = combinePlacements[i];
                    jsonWriter.WriteObjectStart();
                    placement.SaveJson(jsonWriter);
                    jsonWriter.WriteObjectEnd();
                }
                jsonWriter.WriteArrayEnd();
            }
            // Closes the structure object. Every branch above must leave the writer back at object
            // level for this to pair with the start.
            jsonWriter.WriteObjectEnd();
        }
    }
}
