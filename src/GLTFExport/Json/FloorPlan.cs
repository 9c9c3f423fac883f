/*
 * Holds one floor of a building scene: it loads the floor and its children from JSON, builds their
 * positions, and writes them back out through a LitJson writer. LoadJson creates each child
 * through ObjectManager with this floor as parent, and that call runs AddChild, which sorts the
 * child into a typed list by its class id. Build and SaveJson then walk those typed lists. The
 * "Combine" lists are never filled here; callers reach them through the public properties, and
 * SaveStructure writes whatever they hold. Build needs a parent object, because the floor's world
 * position is taken from it.
 */
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using Dranonor;
using LitJson;
using TorveLin;

namespace GLTFExport.Json
{
    public class FloorPlan : BaseObject
    {
        /// <summary>
        /// Vertical offset read from the "offset" key; LoadJson copies it into Position.y, so a
        /// floor at offset 3 sits 3 units above its parent.
        /// </summary>
        private float offset;
        public int level = -100;

        /// <summary>
        /// Filled only from outside through the CombineWalls, CombineFloors, CombineRoofs and
        /// CombineCeilings properties; SaveStructure writes each of them under the "structure"
        /// object.
        /// </summary>
        List<BaseObject> combineFloors = new List<BaseObject>();
        List<BaseObject> combineCeilings = new List<BaseObject>();
        List<BaseObject> combineRoofs = new List<BaseObject>();
        List<BaseObject> combineWalls = new List<BaseObject>();
        /// <summary>
        /// The typed lists from here on are filled by AddChild, in the order children are created,
        /// which during loading is the order of keys in each JSON section.
        /// </summary>
        List<Placement> placements = new List<Placement>();
        List<PlacementGroup> groups = new List<PlacementGroup>();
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

        /// <summary>
        /// Corners and walls are kept apart so that Build can finish every corner before any wall
        /// starts.
        /// </summary>
        List<WallCorner> corners = new List<WallCorner>();
        List<Wall> walls = new List<Wall>();
        /// <summary>
        /// Stays -1 when the JSON has no "ht" key.
        /// </summary>
        private float height = -1;

        public FloorPlan() : base()
        {
        }

        /// <summary>
        /// Returns the live list rather than a copy, so a caller that changes it changes what
        /// SaveJson writes.
        /// </summary>
        public List<Placement> Placements
        {
            get { return placements; }
        }

        /// <summary>
        /// Also the live list: items a caller adds here are written by SaveStructure under
        /// "structure"/"walls".
        /// </summary>
        public List<BaseObject> CombineWalls
        {
            get { return combineWalls; }
        }

        public List<BaseObject> CombineFloors
        {
            get { return combineFloors; }
        }

        public List<BaseObject> CombineRoofs
        {
            get { return combineRoofs; }
        }

        public List<BaseObject> CombineCeilings
        {
            get { return combineCeilings; }
        }

        public List<WallCorner> WallCorners
        {
            get { return corners; }
        }

        /// <summary>
        /// base.AddChild runs for every child first. Corners, the two wall kinds, rooms, placements,
        /// groups, video probes, routes and the line kinds are also kept in typed lists here. Both wall kinds share one list,
        /// so SaveJson writes them together in arrival order.
        /// </summary>
        public override void AddChild(BaseObject child)
        {
            // The base class records the child first, and only then is it sorted into a typed
            // list, so every child is known to the base class even when no branch below matches.
            base.AddChild(child);

            // The branches test the CLS_ID that ObjectManager set, not the runtime type. A child
            // whose id matches no branch here, such as a floor, roof or ceiling, is kept only by
            // base.AddChild and is never built or saved by this class.
            if (child.CLS_ID == CLSID.CORNER)
            {
                corners.Add(child as WallCorner);
            }
            else if (child.CLS_ID == CLSID.STRAIGHT_MANUAL_WALL)
            {
                walls.Add(child as StraightManualWall);
            }
            else if (child.CLS_ID == CLSID.ROOM)
            {
                rooms.Add(child as Room);
            }
            else if (child.CLS_ID == CLSID.PREFAB_WALL)
            {
                walls.Add(child as PrefabWall);
            }
            else if (child.CLS_ID == CLSID.PLACEMENT)
            {
                placements.Add(child as Placement);
            }
            else if (child.CLS_ID == CLSID.PLACE_GROUP)
            {
                groups.Add(child as PlacementGroup);
            }
            else if (child.CLS_ID == CLSID.VIDEO_PROBE)
            {
                videoProbes.Add(child as VideoProbe);
            }
            else if (child.CLS_ID == CLSID.ROUTE)
            {
                routes.Add(child as Route);
            }
            else if (child.CLS_ID == CLSID.PIPE_LINE)
            {
                pipeLines.Add(child as PipeLine);
            }
            else if (child.CLS_ID == CLSID.CURVE_LINE)
            {
                curveLines.Add(child as CurveLine);
            }
            else if (child.CLS_ID == CLSID.ARROW_LINE)
            {
                arrowLines.Add(child as ArrowLine);
            }
            else if (child.CLS_ID == CLSID.ARROW_DATA_LINE)
            {
                arrowDataLines.Add(child as ArrowDataLine);
            }
            else if (child.CLS_ID == CLSID.LEAK_WATER_LINE)
            {
                leakWaterLines.Add(child as LeakWaterLine);
            }
        }

        public override void Build()
        {
            base.Build();

            // Requires ParentObject to be set; the floor's world position is its parent's world
            // position plus its local Position, whose y is the loaded offset.
            WorldPosition = ParentObject.WorldPosition + Position;

            // All corners are built before the first wall, so the corners already have their
            // positions when the walls are built.
            for (int i = 0; i < corners.Count; i++)
            {
                corners[i].Build();
            }

            for (int i = 0; i < walls.Count; i++)
            {
                Wall wall = walls[i];
                wall.Build();

                // Each wall's doors and windows are built right after their own wall, so a wall is
                // always built before anything it holds.
                if (wall.DoorOrWins.Count > 0)
                {

                    for (int j = 0; j < wall.DoorOrWins.Count; j++)
                    {
                        wall.DoorOrWins[j].Build();
                    }
                }
            }
        }

        /// <summary>
        /// Linear scan in arrival order that returns the first corner whose WorldPosition is
        /// approximately equal to pos, or null when none matches or the list is empty. It compares
        /// world positions, not local ones.
        /// </summary>
        public WallCorner FindCornerByWorldPostion(Vector3 pos)
        {
            for (int i = 0; i < WallCorners.Count; i++)
            {
                WallCorner corner = WallCorners[i];
                // The tolerance is whatever Dranonor.Util applies; two corners closer together
                // than that make the earlier one always win.
                if (Dranonor.Util.IsVector3ApproximatelyEqual(pos, corner.WorldPosition))
                {
                    return corner;
                }
            }
            return null;
        }

        /// <summary>
        /// Reads a floor object, then creates its children section by section. Each CreateObject
        /// call attaches the child here through AddChild before the child's own LoadJson runs. A
        /// child ID that already exists makes CreateObject throw, which stops the load part way
        /// through.
        /// </summary>
        public override void LoadJson(JsonData jsonData)
        {
            base.LoadJson(jsonData);
            // Any position the base class may have read is discarded; the floor's only placement
            // is the vertical offset applied below.
            Position = Vector3.zero;

            ObjectManager objectMgr = ObjectManager.Instance;

            // A missing name, or the literal name "FloorPlan", is replaced with the localized
            // default floor name from Language.get.
            if (jsonData.Inst_Object.ContainsKey("name"))
            {
                Name = jsonData["name"].ToString();
                if (Name.Equals("FloorPlan"))
                {
                    Name = Language.get("新楼层");
                }
            }
            else
            {
                Name = Language.get("新楼层");
            }


            if (jsonData.Inst_Object.ContainsKey("offset"))
            {
                // The scene writes numbers in the invariant culture, so they are read in it too.
                // Non-numeric text throws FormatException.
                offset = float.Parse(jsonData["offset"].ToString(), CultureInfo.InvariantCulture);
                // Only the y component is set, so the floor keeps x and z at zero from the reset
                // above.
                Position.y = offset;
            }

            if (jsonData.Inst_Object.ContainsKey("ht"))
            {
                // Parsed with the invariant culture as well, and it throws the same way on
                // non-numeric text.
                height = float.Parse(jsonData["ht"].ToString(), CultureInfo.InvariantCulture);
            }

            // "plcs" is an object keyed by child ID. Only placements, placement groups and video
            // probes are created from it, and an entry with any other clsId is skipped without a
            // warning.
            if (jsonData.Inst_Object.ContainsKey("plcs"))
            {
                foreach (KeyValuePair<string, JsonData> kv in jsonData["plcs"].Inst_Object)
                {
                    string id = kv.Key.ToString();
                    JsonData data = kv.Value;
                    // Parsed without a culture argument; a missing "clsId" or non-integer text
                    // throws and ends the whole load.
                    int clsId = int.Parse(data["clsId"].ToString());

                    if (clsId == CLSID.PLACEMENT)
                    {
                        BaseObject childObj = objectMgr.CreateObject(id, this, clsId);

                        childObj.LoadJson(data);
                    }
                    else if (clsId == CLSID.PLACE_GROUP)
                    {
                        BaseObject childObj = objectMgr.CreateObject(id, this, clsId);
                        childObj.LoadJson(data);
                    }
                    else if (clsId == CLSID.VIDEO_PROBE)
                    {
                        BaseObject childObj = objectMgr.CreateObject(id, this, clsId);
                        childObj.LoadJson(data);
                    }
                }
            }

            // Corners load before walls, so every corner already exists and is attached by the
            // time any wall's LoadJson runs.
            if (jsonData.Inst_Object.ContainsKey("corners"))
            {
                foreach (KeyValuePair<string, JsonData> kv in jsonData["corners"].Inst_Object)
                {
                    string id = kv.Key.ToString();
                    JsonData data = kv.Value;
                    BaseObject cornerObj = objectMgr.CreateObject(id, this, CLSID.CORNER);
                    cornerObj.LoadJson(data);
                }
            }

            // Wall
            if (jsonData.Inst_Object.ContainsKey("walls"))
            {
                foreach (KeyValuePair<string, JsonData> kv in jsonData["walls"].Inst_Object)
                {
                    string id = kv.Key.ToString();
                    JsonData data = kv.Value;
                    // An entry that fails Wall.IsDataValid is logged and skipped along with its
                    // nested "dws", so its doors and windows are never created.
                    if (!Wall.IsDataValid(data))
                    {
                        Debug.LogWarning("wall " + id + " data error,can not load");
                        continue;
                    }

                    // The class id comes from the wall's own data, so one section can hold both
                    // straight manual walls and prefab walls; AddChild puts both kinds into the
                    // same walls list.
                    BaseObject wallObj = objectMgr.CreateObject(id, this, int.Parse(data["clsId"].ToString()));
                    wallObj.LoadJson(data);

                    // load door/window
                    if (data.Inst_Object.ContainsKey("dws"))
                    {
                        // Doors and windows are parented to the wall, not the floor, so they go
                        // through the wall's AddChild and are reached later through
                        // wall.DoorOrWins rather than this floor's lists.
                        foreach (KeyValuePair<string, JsonData> kvDoor in data["dws"].Inst_Object)
                        {
                            string doorId = kvDoor.Key.ToString();
                            JsonData data2 = kvDoor.Value;
                            DoorOrWindow doorOrWindow = ObjectManager.Instance.CreateObject(doorId, wallObj, CLSID.DOOR_OR_WINDOW) as DoorOrWindow;
                            // AttachWall is assigned before the door's LoadJson runs, so the door
                            // already has its wall while it reads its own data.
                            doorOrWindow.AttachWall = wallObj as Wall;
                            doorOrWindow.LoadJson(data2);
                        }
                    }
                }
            }

            // Routes and the four line sections that follow all use a fixed class id per section,
            // so each entry's own "clsId" is not read for them.
            if (jsonData.Inst_Object.ContainsKey("routes"))
            {
                foreach (KeyValuePair<string, JsonData> kv in jsonData["routes"].Inst_Object)
                {
                    string id = kv.Key.ToString();
                    JsonData data = kv.Value;
                    BaseObject routeObj = objectMgr.CreateObject(id, this, CLSID.ROUTE);
                    routeObj.LoadJson(data);
                }
            }

            if (jsonData.Inst_Object.ContainsKey("text3Ds"))
            {
            }

            if (jsonData.Inst_Object.ContainsKey("wayPoints"))
            {
            }

            // Curve, arrow, arrow-data, pipe and leak-water lines are created the same way, with
            // ObjectManager.NewLine picking the concrete type from the class id passed here.
            if (jsonData.Inst_Object.ContainsKey("curveLines"))
            {
                foreach (KeyValuePair<string, JsonData> kv in jsonData["curveLines"].Inst_Object)
                {
                    string id = kv.Key.ToString();
                    JsonData data = kv.Value;

                    BaseObject curveLineObj = objectMgr.CreateObject(id, this, CLSID.CURVE_LINE);
                    curveLineObj.LoadJson(data);
                }
            }
            if (jsonData.Inst_Object.ContainsKey("arrowLines"))
            {
                foreach (KeyValuePair<string, JsonData> kv in jsonData["arrowLines"].Inst_Object)
                {
                    string id = kv.Key.ToString();
                    JsonData data = kv.Value;
                    BaseObject arrowLine = objectMgr.CreateObject(id, this, CLSID.ARROW_LINE);
                    arrowLine.LoadJson(data);
                }
            }
            if (jsonData.Inst_Object.ContainsKey("arrowDataLines"))
            {
                foreach (KeyValuePair<string, JsonData> kv in jsonData["arrowDataLines"].Inst_Object)
                {
                    string id = kv.Key.ToString();
                    JsonData data = kv.Value;

                    BaseObject arrowDataLine = objectMgr.CreateObject(id, this, CLSID.ARROW_DATA_LINE);
                    arrowDataLine.LoadJson(data);
                }
            }

            if (jsonData.Inst_Object.ContainsKey("pipeLines"))
            {
                foreach (KeyValuePair<string, JsonData> kv in jsonData["pipeLines"].Inst_Object)
                {
                    string id = kv.Key.ToString();
                    JsonData data = kv.Value;

                    BaseObject pipeLine = objectMgr.CreateObject(id, this, CLSID.PIPE_LINE);
                    pipeLine.LoadJson(data);
                }
            }

            if (jsonData.Inst_Object.ContainsKey("leakWaterLines"))
            {
                foreach (KeyValuePair<string, JsonData> kv in jsonData["leakWaterLines"].Inst_Object)
                {
                    string id = kv.Key.ToString();
                    JsonData data = kv.Value;

                    BaseObject leakLine = objectMgr.CreateObject(id, this, CLSID.LEAK_WATER_LINE);
                    leakLine.LoadJson(data);
                }
            }

            // Rooms are loaded last, after every wall, corner and placement on the floor already
            // exists.
            if (jsonData.Inst_Object.ContainsKey("rooms"))
            {
                foreach (KeyValuePair<string, JsonData> kv in jsonData["rooms"].Inst_Object)
                {
                    string id = kv.Key.ToString();
                    JsonData data = kv.Value;
                    BaseObject roomObj = objectMgr.CreateObject(id, this, CLSID.ROOM);
                    roomObj.LoadJson(data);
                }
            }
        }

        /// <summary>
        /// Depth-first search: returns true as soon as this transform or any descendant at any
        /// depth has a SkinnedMeshRenderer, and false for a hierarchy with none.
        /// </summary>
        private bool HasSkinMesh(Transform trans)
        {
            SkinnedMeshRenderer smr = trans.GetComponent<SkinnedMeshRenderer>();
            if (smr != null)
                return true;

            // Recurses once for each child, so the cost grows with the number of transforms under
            // the root.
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
        /// Writes the floor's properties into an object the caller has already opened; the caller
        /// also closes it. Each array is written only when its list is not empty, so a missing key
        /// means an empty list. The keys written here differ from the keys LoadJson reads (for
        /// example "placements" instead of "plcs"), so this output is not in the loader's format.
        /// </summary>
        public override void SaveJson(JsonWriter jsonWriter)
        {
            // The base properties come first, then "position", which carries the loaded offset in
            // its y component.
            base.SaveJson(jsonWriter);

            jsonWriter.WritePropertyName("position");
            StringConverter.ToJsonArray(jsonWriter, Position);

            // 布局设备 場所配置
            if (placements.Count > 0)
            {
                jsonWriter.WritePropertyName("placements");
                jsonWriter.WriteArrayStart();
                for (int i = 0; i < placements.Count; i++)
                {
                    Placement placement = placements[i];
                    jsonWriter.WriteObjectStart();
                    placement.SaveJson(jsonWriter);
                    jsonWriter.WriteObjectEnd();
                }
                jsonWriter.WriteArrayEnd();
            }

            // 门窗 窓・戸
            if (doorOrWins.Count > 0)
            {
                // This writes only the floor's own doorOrWins list. Doors and windows loaded from
                // JSON hang under their walls and are written inside each wall's object below.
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

            // 墙 壁
            if (walls.Count > 0)
            {
                // Both wall kinds come out in one array, in the order they were added.
                jsonWriter.WritePropertyName("walls");
                jsonWriter.WriteArrayStart();
                for (int i = 0; i < walls.Count; i++)
                {
                    Wall wall = walls[i];
                    jsonWriter.WriteObjectStart();
                    wall.SaveJson(jsonWriter);

                    // Nested inside the wall's own object, after the wall's properties and before
                    // the object is closed, so each door or window stays grouped with the wall
                    // that holds it.
                    if (wall.DoorOrWins.Count > 0)
                    {
                        jsonWriter.WritePropertyName("doororwindows");
                        jsonWriter.WriteArrayStart();
                        for (int j = 0; j < wall.DoorOrWins.Count; j++)
                        {
                            DoorOrWindow doorOrWin = wall.DoorOrWins[j];
                            jsonWriter.WriteObjectStart();
                            doorOrWin.SaveJson(jsonWriter);
                            jsonWriter.WriteObjectEnd();
                        }
                        jsonWriter.WriteArrayEnd();
                    }

                    jsonWriter.WriteObjectEnd();
                }
                jsonWriter.WriteArrayEnd();
            }

            // 墙角 壁角
            if (corners.Count > 0)
            {
                // Unlike the other arrays, no object start or end is written around each corner
                // here, so each corner's SaveJson must write a whole array element on its own.
                jsonWriter.WritePropertyName("corners");
                jsonWriter.WriteArrayStart();
                for (int i = 0; i < corners.Count; i++)
                {
                    WallCorner corner = corners[i];
                    corner.SaveJson(jsonWriter);
                }
                jsonWriter.WriteArrayEnd();
            }
            

            if (videoProbes.Count > 0)
            {
                jsonWriter.WritePropertyName("videoprobes");
                jsonWriter.WriteArrayStart();
                for (int i = 0; i < videoProbes.Count; i++)
                {
                    // Video probes are written through the Placement type they derive from, so
                    // they get the same model, position, rotation and scale handling as
                    // placements.
                    Placement vp = videoProbes[i];
                    jsonWriter.WriteObjectStart();
                    vp.SaveJson(jsonWriter);
                    jsonWriter.WriteObjectEnd();
                }
                jsonWriter.WriteArrayEnd();
            }

            // 路线
            if (routes.Count > 0)
            {
                jsonWriter.WritePropertyName("routes");
                jsonWriter.WriteArrayStart();
                for (int i = 0; i < routes.Count; i++)
                {
                    Route route = routes[i];
                    jsonWriter.WriteObjectStart();
                    route.SaveJson(jsonWriter);
                    jsonWriter.WriteObjectEnd();
                }
                jsonWriter.WriteArrayEnd();
            }

            // 管线 管類
            if (pipeLines.Count > 0)
            {
                jsonWriter.WritePropertyName("pipelines");
                jsonWriter.WriteArrayStart();
                for (int i = 0; i < pipeLines.Count; i++)
                {
                    PipeLine pipeline = pipeLines[i];
                    jsonWriter.WriteObjectStart();
                    pipeline.SaveJson(jsonWriter);
                    jsonWriter.WriteObjectEnd();
                }
                jsonWriter.WriteArrayEnd();
            }

            // 曲线 曲線
            if (curveLines.Count > 0)
            {
                jsonWriter.WritePropertyName("curvelines");
                jsonWriter.WriteArrayStart();
                for (int i = 0; i < curveLines.Count; i++)
                {
                    CurveLine curveline = curveLines[i];
                    jsonWriter.WriteObjectStart();
                    curveline.SaveJson(jsonWriter);
                    jsonWriter.WriteObjectEnd();
                }
                jsonWriter.WriteArrayEnd();
            }

            // Arrow lines and arrow-data lines go to separate keys even though the loop variables
            // share the name curveline.
            if (arrowLines.Count > 0)
            {
                jsonWriter.WritePropertyName("arrowlines");
                jsonWriter.WriteArrayStart();
                for (int i = 0; i < arrowLines.Count; i++)
                {
                    ArrowLine curveline = arrowLines[i];
                    jsonWriter.WriteObjectStart();
                    curveline.SaveJson(jsonWriter);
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
                    ArrowDataLine curveline = arrowDataLines[i];
                    jsonWriter.WriteObjectStart();
                    curveline.SaveJson(jsonWriter);
                    jsonWriter.WriteObjectEnd();
                }
                jsonWriter.WriteArrayEnd();
            }

            // 漏水线
            if (leakWaterLines.Count > 0)
            {
                jsonWriter.WritePropertyName("leakwaterlines");
                jsonWriter.WriteArrayStart();
                for (int i = 0; i < leakWaterLines.Count; i++)
                {
                    LeakWaterLine leakLine = leakWaterLines[i];
                    jsonWriter.WriteObjectStart();
                    leakLine.SaveJson(jsonWriter);
                    jsonWriter.WriteObjectEnd();
                }
                jsonWriter.WriteArrayEnd();
            }

            // 组 組
            if (groups.Count > 0)
            {
                // Placement groups are written after every line kind, although they were loaded
                // together with placements.
                jsonWriter.WritePropertyName("groups");
                jsonWriter.WriteArrayStart();
                for (int i = 0; i < groups.Count; i++)
                {
                    jsonWriter.WriteObjectStart();
                    groups[i].SaveJson(jsonWriter);
                    jsonWriter.WriteObjectEnd();
                }
                jsonWriter.WriteArrayEnd();
            }

            // 房 部屋
            if (rooms.Count > 0)
            {
                // Rooms are written last among the typed lists, matching the order in which
                // LoadJson creates them.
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

            // Must come last: it adds the "structure" property to the same open object that the
            // caller closes.
            SaveStructure(jsonWriter);
        }

        private void SaveStructure(JsonWriter jsonWriter)
        {
            // The "structure" object is always written, even when all five lists are empty, giving
            // "structure": {}.
            jsonWriter.WritePropertyName("structure");
            jsonWriter.WriteObjectStart();
            if (CombineWalls.Count > 0)
            {
                // Each combined item is wrapped in its own object and written through the base
                // SaveJson dispatch, whatever its concrete type.
                jsonWriter.WritePropertyName("walls");
                jsonWriter.WriteArrayStart();
                for (int i = 0; i < CombineWalls.Count; i++)
                {
                    BaseObject baseObj = CombineWalls[i];
                    jsonWriter.WriteObjectStart();
                    baseObj.SaveJson(jsonWriter);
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
                    BaseObject baseObj = CombineFloors[i];
                    jsonWriter.WriteObjectStart();
                    baseObj.SaveJson(jsonWriter);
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
                    BaseObject baseObj = CombineRoofs[i];
                    jsonWriter.WriteObjectStart();
                    baseObj.SaveJson(jsonWriter);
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
                    BaseObject baseObj = CombineCeilings[i];
                    jsonWriter.WriteObjectStart();
                    baseObj.SaveJson(jsonWriter);
                    jsonWriter.WriteObjectEnd();
                }
                jsonWriter.WriteArrayEnd();
            }

            if (combinePlacements.Count > 0)
            {
                // combinePlacements has no public accessor and nothing here adds to it, so this
                // branch writes only what the list already holds.
                jsonWriter.WritePropertyName("placements");
                jsonWriter.WriteArrayStart();
                for (int i = 0; i < combinePlacements.Count; i++)
                {
                    BaseObject baseObj = combinePlacements[i];
                    jsonWriter.WriteObjectStart();
                    baseObj.SaveJson(jsonWriter);
                    jsonWriter.WriteObjectEnd();
                }
                jsonWriter.WriteArrayEnd();
            }
            // Closes only "structure"; the floor's own object is closed by the caller of SaveJson.
            jsonWriter.WriteObjectEnd();
        }
    }
}
