/*
 * Sorts a floor plan's JSON into parts that are merged for combined rendering and parts that are
 * created as standalone scene objects, then builds the merged parts. LoadJson walks the "plcs",
 * "rooms", "corners" and "walls" sections in that order. For each entry, the IsXShouldCombine
 * predicates and the CombineManager flags decide one of two outcomes: the entry goes to
 * ObjectManager as its own object, or it becomes a Core_ record kept in this class's lists.
 * Corners have to be loaded before walls, because walls resolve their end corners through
 * CornersMap. Build then uses those lists to build corners, then walls with their doors and
 * windows, then groups and placements. Finally it either reparents prebuilt render-bundle objects
 * under the plan's combine roots or builds the collected rooms.
 */
using System.Collections.Generic;
using UnityEngine;
using TorveLin;

namespace QuameLor
{
    /// <summary>
    /// Holds the target plan and the Core_ collections that Build uses. The instance keeps state,
    /// so each LoadJson call appends to the same lists and to CornersMap.
    /// </summary>
    public class DelegateForPreviewCombine
    {

        /// <summary>
        /// Owning plan. Its transform position is the origin that corners, doors, windows and rooms
        /// are made relative to, and its Height sizes ceilings and roofs. Its combine roots and
        /// lists receive reparented objects in Build. It has to be set before LoadJson or Build
        /// runs.
        /// </summary>
        public FloorPlan Plan;
        /// <summary>
        /// Top-level groups only. Nested groups and their placements live inside each group's own
        /// lists, which LoadPlacementGroup fills.
        /// </summary>
        public List<Core_PlacementGroup> Core_Groups = new List<Core_PlacementGroup>();
        /// <summary>
        /// Top-level placements that passed IsPlacementShouldCombine. Placements loaded as children
        /// of a group are not added here.
        /// </summary>
        public List<Core_Placement> Core_Placements = new List<Core_Placement>();
        /// <summary>
        /// Straight and prefab walls, appended by LoadStraightWall and LoadPrefabWall. Walls
        /// rejected by IsWallDataValid never reach this list.
        /// </summary>
        public List<Core_Wall> Walls = new List<Core_Wall>();
        public List<Core_WallCorner> Corners = new List<Core_WallCorner>();
        /// <summary>
        /// Only rooms whose ShouldBuild is true when LoadRoom finishes. Build builds them only in
        /// the floor-combining path.
        /// </summary>
        public List<Core_Room> Core_Rooms = new List<Core_Room>();
        /// <summary>
        /// Maps a corner ID to its corner. IsWallDataValid and LoadBaseWall both read it, which is
        /// why corners must be loaded before walls. For a repeated ID it keeps the first corner.
        /// </summary>
        public Dictionary<string, Core_WallCorner> CornersMap = new Dictionary<string, Core_WallCorner>();
        /// <summary>
        /// Every door or window made by LoadDoorOrWin. Each is also attached to its wall, and Build
        /// reaches them through the wall's DoorOrWinList.
        /// </summary>
        public List<Core_DoorOrWindow> DoorOrWins = new List<Core_DoorOrWindow>();
        /// <summary>
        /// Builds the collected records in dependency order: corners first, then walls that use
        /// those corners, then placement groups and placements, and finally the plan-level combined
        /// objects or rooms.
        /// </summary>
        public void Build()
        {
            // Recomputes LocalPosition against the plan position at build time rather than load
            // time. For example, a corner at (5,0,3) with the plan at (1,0,1) gives (4,0,2).
            for (int i = 0; i < Corners.Count; i++)
            {
                Corners[i].LocalPosition = Corners[i].Position - Plan.transform.position;
                Corners[i].Build();
            }
            for (int i = 0; i < Walls.Count; i++)
            {
                Core_Wall wall = Walls[i];
                // Every door or window on the wall, whether it is a combined record or the core of
                // a standalone DoorOrWindow, gets the plan position before the wall's Build and
                // BuildAboutDoorOrWinsInfo run.
                for (int j = 0; j < wall.DoorOrWinList.Count; j++)
                {
                    Core_DoorOrWindow door = wall.DoorOrWinList[j];
                    door.ParentPosition = Plan.transform.position;
                }
                // Wall geometry is built first, then the wall's door and window information.
                Walls[i].Build();
                Walls[i].BuildAboutDoorOrWinsInfo();
            }
            for (int i = 0; i < Core_Groups.Count; i++)
            {
                Core_Groups[i].Build();
            }

            for (int i = 0; i < Core_Placements.Count; i++)
            {
                Core_Placements[i].Build();
            }
            // Two exclusive paths. In render-bundle replacement mode, the prebuilt walls, ceilings
            // and roofs stored for this plan are adopted. Otherwise, if floor combining is on, the
            // collected rooms are built. When neither applies, nothing further is built here.
            if (Dranonor.SceneLoader.Instance.IsReplaceWorldByRenderedBundle)
            {
                // Plan.ID keys each per-plan list. A plan with no entry in a category simply skips
                // that category.
                if (ReplaceWorldByRenderBundle.Instance.PlanWallsDic.ContainsKey(Plan.ID))
                {
                    Dictionary<string, List<Transform>> planWallsDic = ReplaceWorldByRenderBundle.Instance.PlanWallsDic;
                    List<Transform> objInPlanList = planWallsDic[Plan.ID];
                    for (int j = 0; j < objInPlanList.Count; j++)
                    {
                        Transform planObj = objInPlanList[j];
                        // Moves each prebuilt wall under the plan's wall root and records it in
                        // the plan's combined wall list.
                        planObj.parent = Plan.combineWallRoot;
                        Plan.combineWallList.Add(planObj.gameObject);
                    }
                }
                // Same adoption step for ceilings, using the ceiling root and list.
                if (ReplaceWorldByRenderBundle.Instance.PlanCeilingsDic.ContainsKey(Plan.ID))
                {
                    Dictionary<string, List<Transform>> planWallsDic = ReplaceWorldByRenderBundle.Instance.PlanCeilingsDic;
                    List<Transform> objInPlanList = planWallsDic[Plan.ID];
                    for (int j = 0; j < objInPlanList.Count; j++)
                    {
                        Transform planObj = objInPlanList[j];
                        planObj.parent = Plan.combineCeilingRoot;
                        Plan.combineCeilingList.Add(planObj.gameObject);
                    }
                }
                // Same adoption step for roofs, using the roof root and list.
                if (ReplaceWorldByRenderBundle.Instance.PlanRoofsDic.ContainsKey(Plan.ID))
                {
                    Dictionary<string, List<Transform>> planWallsDic = ReplaceWorldByRenderBundle.Instance.PlanRoofsDic;
                    List<Transform> objInPlanList = planWallsDic[Plan.ID];
                    for (int j = 0; j < objInPlanList.Count; j++)
                    {
                        Transform planObj = objInPlanList[j];
                        planObj.parent = Plan.combineRoofRoot;
                        Plan.combineRoofList.Add(planObj.gameObject);
                    }
                }
            }
            else if (Dranonor.CombineManager.IsCombineFloor)
            {
                // Each room receives the plan position before its Build runs.
                for (int i = 0; i < Core_Rooms.Count; i++)
                {
                    Core_Rooms[i].ParentPos = Plan.transform.position;
                    Core_Rooms[i].Build();
                }
            }

        }
        /// <summary>
        /// Returns true only when the wall's "sId" and "eId" both name corners already in
        /// CornersMap. LoadJson skips walls that fail, so LoadBaseWall's dictionary lookups can
        /// assume both keys exist.
        /// </summary>
        public bool IsWallDataValid(LitJson.JsonData jsonData)
        {
            string startCornerID = jsonData["sId"].ToString();
            string endCornerID = jsonData["eId"].ToString();
            if (!CornersMap.ContainsKey(startCornerID) || !CornersMap.ContainsKey(endCornerID))
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// A group combines only if it passes the shared object checks, is neither hidden nor
        /// pickable, and placement combining is enabled. Every child must also qualify recursively:
        /// placements through IsGroupPlacementShouldCombine, nested groups through this method. One
        /// failing descendant keeps the whole group standalone. Children with other class IDs are
        /// not examined.
        /// </summary>
        private bool IsGroupShouldCombine(string id, LitJson.JsonData jsonData)
        {
            if (!IsObjectShouldCombine(jsonData))
            {
                return false;
            }
            if (jsonData.ContainsKey("uid") || jsonData.ContainsKey("AnimInfo"))
            {
                return false;
            }
            if (Dranonor.SceneLoader.Instance.GetDisplaySetting().GetHidden(id) || Dranonor.SceneLoader.Instance.GetDisplaySetting().GetPickable(id) || !Dranonor.CombineManager.IsCombinePlacement)
            {
                return false;
            }
            // An empty children object means the group qualifies on its own checks alone.
            LitJson.JsonData childJsonDic = jsonData["clds"];
            foreach (System.Collections.Generic.KeyValuePair<string, LitJson.JsonData> pair in childJsonDic.Inst_Object)
            {
                string childID = pair.Key.ToString();
                LitJson.JsonData childJson = pair.Value;
                if ((int)childJson["clsId"] == ObjectFactory.CLSID_PLACEMENT)
                {
                    if (!IsGroupPlacementShouldCombine(childID, childJson))
                    {
                        return false;
                    }
                }
                else if ((int)childJson["clsId"] == ObjectFactory.CLSID_PLACEMENTGROUP)
                {
                    if (!IsGroupShouldCombine(childID, childJson))
                    {
                        return false;
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// 专门判断组和插件的
        /// </summary>
        private bool IsGroupPlacementShouldCombine(string id, LitJson.JsonData jsonData)
        {
            // Group children skip IsObjectShouldCombine and the "uid" check that top-level
            // placements get. Only display settings, mesh info, scale sign, animation and
            // particles decide.
            if (Dranonor.SceneLoader.Instance.GetDisplaySetting().GetHidden(id) || Dranonor.SceneLoader.Instance.GetDisplaySetting().GetPickable(id) || !Dranonor.CombineManager.IsCombinePlacement)
            {
                return false;
            }
            // The bundle is resolved from "bIdx" through the scene's used-bundle index. Without
            // child mesh info for that bundle, the child is rejected.
            string bundleID = Dranonor.SceneLoader.Instance.GetBundleIdByUsedIndex(int.Parse(jsonData["bIdx"].ToString()));
            if (Dranonor.BundleMeshInfoManager.Instance.GetChildMeshInfos(bundleID) == null)
            {
                return false;
            }
            if (jsonData.Inst_Object.ContainsKey("scl"))
            {
                LitJson.JsonData scaleTemp = jsonData["scl"];
                Vector3 scale = Dranonor.StringConverter.ParseVector3(jsonData["scl"].ToString());
                // Any negative scale component rejects combining. For example, (1,-1,1) fails and
                // (1,1,1) passes.
                if (scale.x < 0 || scale.y < 0 || scale.z < 0)
                {
                    return false;
                }
            }
            if (jsonData.ContainsKey("AnimInfo"))
            {
                return false;
            }
            string bundleId = Dranonor.SceneLoader.Instance.GetBundleIdByUsedIndex(int.Parse(jsonData["bIdx"].ToString()));
            Dranonor.BundleObj bundleObj = Dranonor.BundleLibrary.Instance.FindBundleObj(bundleId);
            // If the library has no entry for the bundle, the prefab checks are skipped and the
            // child is accepted. A known bundle whose prefab is null is rejected.
            if (bundleObj != null)
            {
                if (bundleObj.prefab == null)
                {
                    return false;
                }
                // Any ParticleSystem, or legacy ParticleRenderer, anywhere in the prefab's
                // hierarchy rejects combining.
                ParticleSystem[] particleSystems = bundleObj.prefab.GetComponentsInChildren<ParticleSystem>();
                if (particleSystems.Length > 0)
                {
                    return false;
                }
                ParticleRenderer[] particleRenderers = bundleObj.prefab.GetComponentsInChildren<ParticleRenderer>();
                if (particleRenderers.Length > 0)
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Top-level placement test. It runs IsObjectShouldCombine first, then the same display,
        /// mesh-info, negative-scale, animation and particle checks as group children, and also
        /// rejects any "uid" key.
        /// </summary>
        private bool IsPlacementShouldCombine(string id, LitJson.JsonData jsonData)
        {
            if (!IsObjectShouldCombine(jsonData))
            {
                return false;
            }
            if (Dranonor.SceneLoader.Instance.GetDisplaySetting().GetHidden(id) || Dranonor.SceneLoader.Instance.GetDisplaySetting().GetPickable(id) || !Dranonor.CombineManager.IsCombinePlacement)
            {
                return false;
            }
            string bundleId = Dranonor.SceneLoader.Instance.GetBundleIdByUsedIndex(int.Parse(jsonData["bIdx"].ToString()));
            if (Dranonor.BundleMeshInfoManager.Instance.GetChildMeshInfos(bundleId) == null)
            {
                return false;
            }
            if (jsonData.Inst_Object.ContainsKey("scl"))
            {
                LitJson.JsonData scaleTemp = jsonData["scl"];
                Vector3 scale = Dranonor.StringConverter.ParseVector3(jsonData["scl"].ToString());
                if (scale.x < 0 || scale.y < 0 || scale.z < 0)
                {
                    return false;
                }
            }
            if (jsonData.ContainsKey("uid") || jsonData.ContainsKey("AnimInfo"))
            {
                return false;
            }
            string bundleID = Dranonor.SceneLoader.Instance.GetBundleIdByUsedIndex(int.Parse(jsonData["bIdx"].ToString()));
            Dranonor.BundleObj bundleObj = Dranonor.BundleLibrary.Instance.FindBundleObj(bundleID);
            // As for group children, an unknown bundle passes, while a known bundle with a missing
            // prefab, or with particles, fails.
            if (bundleObj != null)
            {
                if (bundleObj.prefab == null)
                {
                    return false;
                }
                ParticleSystem[] particleSystems = bundleObj.prefab.GetComponentsInChildren<ParticleSystem>();
                if (particleSystems.Length > 0)
                {
                    return false;
                }
                ParticleRenderer[] particleRenderers = bundleObj.prefab.GetComponentsInChildren<ParticleRenderer>();
                if (particleRenderers.Length > 0)
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Rooms check pickability but not hidden state. The nested "floor" object is handed to
        /// isFloorShouldCombine; a room without "floor" passes on the object checks alone.
        /// </summary>
        private bool IsRoomShouldCombine(string roomID, LitJson.JsonData jsonData)
        {
            if (!IsObjectShouldCombine(jsonData))
            {
                return false;
            }
            if (Dranonor.SceneLoader.Instance.GetDisplaySetting().GetPickable(roomID))
            {
                return false;
            }
            if (!IsObjectShouldCombine(jsonData))
            {
                return false;
            }
            if (jsonData.ContainsKey("floor"))
            {
                LitJson.JsonData floorJson = jsonData["floor"];
                if (!isFloorShouldCombine(floorJson))
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Rejects a floor that carries object-level flags, is pickable by its "id", uses a bundle
        /// whose extension is exactly "bundle", or has "s" false. A missing key counts as passing
        /// that check.
        /// </summary>
        private bool isFloorShouldCombine(LitJson.JsonData jsonData)
        {
            if (!IsObjectShouldCombine(jsonData))
            {
                return false;
            }
            if (jsonData.ContainsKey("id"))
            {
                if (Dranonor.SceneLoader.Instance.GetDisplaySetting().GetPickable(jsonData["id"].ToString()))
                {
                    return false;
                }
            }
            if (jsonData.ContainsKey("bIdx"))
            {
                int bundleIndex = int.Parse(jsonData["bIdx"].ToString());
                string bundleId = Dranonor.SceneLoader.Instance.GetBundleIdByUsedIndex(bundleIndex);
                string version = Dranonor.SceneLoader.Instance.GetBundleVersionByUsedIndex(bundleIndex);
                string ext = Dranonor.SceneLoader.Instance.GetBundleExtByUsedIndex(bundleIndex);
                // This is an exact, case-sensitive comparison, so an extension such as "jpg"
                // passes and only "bundle" rejects.
                if (ext.Equals("bundle"))
                {
                    return false;
                }
            }
            if (jsonData.ContainsKey("s"))
            {
                // "s" must parse as a boolean string. A false value rules out combining.
                bool isShow = bool.Parse(jsonData["s"].ToString());
                if (!isShow)
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Common gate used by placements, groups, rooms and floors. A non-empty "prop", a
        /// "receiveData" that parses to true, or any "uid" or "AnimInfo" key makes the object
        /// standalone. An empty "prop" still passes.
        /// </summary>
        private bool IsObjectShouldCombine(LitJson.JsonData jsonData)
        {
            if (jsonData.Inst_Object.ContainsKey("prop"))
            {
                LitJson.JsonData receiveObjs = jsonData["prop"];
                if (receiveObjs.Count > 0)
                {
                    return false;
                }
            }
            if (jsonData.Inst_Object.ContainsKey("receiveData"))
            {
                LitJson.JsonData isCombineTemp = jsonData["receiveData"];
                // bool.Parse accepts only "true" or "false" text, case-insensitively. Any other
                // text throws rather than returning false.
                if (bool.Parse(isCombineTemp.ToString()))
                {
                    return false;
                }
            }

            if (jsonData.ContainsKey("uid") || jsonData.ContainsKey("AnimInfo"))
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Reads the sections in the fixed order placements, rooms, corners, walls. Doors and
        /// windows are read while their owning wall is loaded. Each absent section is skipped.
        /// </summary>
        public void LoadJson(LitJson.JsonData jsonData)
        {
            if (jsonData.Inst_Object.ContainsKey("plcs"))
            {
                LitJson.JsonData plaDic = jsonData["plcs"];
                //下面的plc可能是placement也可能是group
                foreach (System.Collections.Generic.KeyValuePair<string, LitJson.JsonData> pair in plaDic.Inst_Object)
                {
                    string id = pair.Key.ToString();
                    LitJson.JsonData placementJson = pair.Value;
                    // The class ID selects the branch. Entries with any other class ID are skipped
                    // without a message.
                    int clsID = int.Parse(placementJson["clsId"].ToString());
                    if (clsID == ObjectFactory.CLSID_PLACEMENT)
                    {
                        // A rejected placement becomes a standalone Placement under the plan and
                        // loads itself. An accepted one becomes a Core_Placement that Build builds
                        // later.
                        if (!IsPlacementShouldCombine(id, placementJson))
                        {
                            Dranonor.Placement newPlacement = Dranonor.ObjectManager.Instance.CreateObject<Dranonor.Placement>(id, Plan);
                            newPlacement.LoadJson(placementJson);
                        }
                        else
                        {
                            Core_Placement newPlacement = LoadPlacement(id, placementJson);
                            Core_Placements.Add(newPlacement);
                        }
                    }
                    else if (clsID == ObjectFactory.CLSID_PLACEMENTGROUP)
                    {
                        // Groups follow the same split. Because the test is recursive, one
                        // non-combinable descendant sends the whole group down the standalone
                        // path.
                        if (!IsGroupShouldCombine(id, placementJson))
                        {
                            Dranonor.PlacementGroup newGroup = Dranonor.ObjectManager.Instance.CreateObject<Dranonor.PlacementGroup>(id, Plan);
                            newGroup.LoadJson(placementJson);
                        }
                        else
                        {
                            Core_PlacementGroup newGroup = LoadPlacementGroup(id, placementJson);
                            Core_Groups.Add(newGroup);
                        }
                    }
                    else if (clsID == ObjectFactory.CLSID_VIDEOPROBE)
                    {
                        // Video probes never combine. Each one increments the license manager's
                        // VideoProbeCount when a manager instance exists.
                        Dranonor.VideoProbe newItem = Dranonor.ObjectManager.Instance.CreateObject<Dranonor.VideoProbe>(pair.Key.ToString(), Plan);
                        newItem.LoadJson(pair.Value);
                        if (Dranonor.LicenseManager.Instance)
                        {
                            Dranonor.LicenseManager.Instance.VideoProbeCount++;
                        }
                    }
                }
            }
            if (jsonData.Inst_Object.ContainsKey("rooms"))
            {
                string version = Dranonor.SceneLoader.Instance.FileVersion;
                if (jsonData.Inst_Object.ContainsKey("rooms"))
                {
                    System.Collections.Generic.Dictionary<string, LitJson.JsonData> roomObjects = jsonData["rooms"].Inst_Object;
                    foreach (System.Collections.Generic.KeyValuePair<string, LitJson.JsonData> pair in roomObjects)
                    {
                        string roomID = pair.Key.ToString();
                        LitJson.JsonData roomJson = pair.Value;
                        // A room combines only when render-bundle replacement is off, floor
                        // combining is on and IsRoomShouldCombine passes. Because of short-circuit
                        // evaluation, the predicate runs only when both flags allow it.
                        if (!Dranonor.SceneLoader.Instance.IsReplaceWorldByRenderedBundle && Dranonor.CombineManager.IsCombineFloor && IsRoomShouldCombine(roomID, roomJson))
                        {
                            LoadRoom(roomID, roomJson);
                        }
                        else
                        {
                            // Otherwise a standalone Room is created. With replacement off it
                            // loads fully. With replacement on it loads fully only if PlanRoomsDic
                            // has no entry for its ID; otherwise only "pos" is applied, to its
                            // local position.
                            Dranonor.Room newRoom = Dranonor.ObjectManager.Instance.CreateObject<Dranonor.Room>(roomID, Plan);
                            Dictionary<string, Transform> planRoomsDic = ReplaceWorldByRenderBundle.Instance.PlanRoomsDic;
                            if (!Dranonor.SceneLoader.Instance.IsReplaceWorldByRenderedBundle)
                            {
                                newRoom.LoadJson(roomJson);
                            }
                            else if (!planRoomsDic.ContainsKey(newRoom.ID))
                            {
                                newRoom.LoadJson(roomJson);
                            }
                            else
                            {
                                if (roomJson.Inst_Object.ContainsKey("pos"))
                                {
                                    newRoom.transform.localPosition = Dranonor.StringConverter.ParseVector3(roomJson["pos"].ToString());
                                }
                            }
                        }
                    }
                }
            }
            // Corners are registered here, before the walls section reads them through CornersMap.
            if (jsonData.Inst_Object.ContainsKey("corners"))
            {
                System.Collections.Generic.Dictionary<string, LitJson.JsonData> cornerDic = jsonData["corners"].Inst_Object;
                foreach (System.Collections.Generic.KeyValuePair<string, LitJson.JsonData> pair in cornerDic)
                {
                    string id = pair.Key.ToString();
                    LitJson.JsonData cornerJson = pair.Value;
                    LoadWallCorner(id, cornerJson);
                }
            }
            if (jsonData.Inst_Object.ContainsKey("walls"))
            {
                System.Collections.Generic.Dictionary<string, LitJson.JsonData> wallDic = jsonData["walls"].Inst_Object;
                foreach (System.Collections.Generic.KeyValuePair<string, LitJson.JsonData> pair in wallDic)
                {
                    string id = pair.Key.ToString();
                    LitJson.JsonData wallJson = pair.Value;
                    // A wall with unknown corners is logged and skipped, so the remaining walls
                    // still load.
                    if (!IsWallDataValid(wallJson))
                    {
                        Debug.LogWarning("wall " + id + " data error,can not load");
                        continue;
                    }
                    int clsID = int.Parse(wallJson["clsId"].ToString());
                    Core_Wall wall;
                    // Only straight manual walls go through LoadStraightWall's texture and UV
                    // fields. Every other class ID is loaded as a prefab wall.
                    if (clsID == ObjectFactory.CLSID_STRAIGHTMANUALWALL)
                    {
                        wall = LoadStraightWall(id, wallJson);
                    }
                    else
                    {
                        wall = LoadPrefabWall(id, wallJson);
                    }
                    // Doors and windows load only for walls whose IsShowStatus is true. On a
                    // hidden wall the "dws" entries are not read at all.
                    if (wall.IsShowStatus && wallJson.Inst_Object.ContainsKey("dws"))
                    {
                        foreach (System.Collections.Generic.KeyValuePair<string, LitJson.JsonData> doorOrWinPair in wallJson["dws"].Inst_Object)
                        {
                            string doorOrWinID = doorOrWinPair.Key.ToString();
                            LitJson.JsonData doorOrWinJson = doorOrWinPair.Value;
                            // With door and window combining on, LoadDoorOrWin creates the record
                            // and attaches it to the wall itself. Otherwise a standalone
                            // DoorOrWindow is created and its core object is linked to the wall in
                            // both directions.
                            if (Dranonor.CombineManager.IsCombineDoorOrWin)
                            {
                                Core_DoorOrWindow doorOrWin = LoadDoorOrWin(doorOrWinID, doorOrWinJson, wall);
                            }
                            else
                            {
                                Dranonor.DoorOrWindow doorOrWindow = Dranonor.ObjectManager.Instance.CreateObject<Dranonor.DoorOrWindow>(doorOrWinID, Plan);
                                doorOrWindow.LoadJson(doorOrWinJson);
                                doorOrWindow.CoreDoorOrWin.AttachWall = wall;
                                wall.AddDoorOrWin(doorOrWindow.CoreDoorOrWin);
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Builds a group record from "pos", the optional "rot" and "scl", and the "clds" children,
        /// recursing for nested groups. Children go into the group's own PlacementList and
        /// GroupList, not into the top-level lists of this class.
        /// </summary>
        public Core_PlacementGroup LoadPlacementGroup(string id, LitJson.JsonData jsonData)
        {
            Core_PlacementGroup placementGroup = new Core_PlacementGroup();
            placementGroup.ID = id;
            placementGroup.LocalPosition = Dranonor.StringConverter.ParseVector3(jsonData["pos"].ToString());
            if (jsonData.Inst_Object.ContainsKey("rot"))
            {
                placementGroup.LocalRotation = Dranonor.StringConverter.ParseQuaternion(jsonData["rot"].ToString());
            }
            if (jsonData.Inst_Object.ContainsKey("scl"))
            {
                placementGroup.LocalScale = Dranonor.StringConverter.ParseVector3(jsonData["scl"].ToString());
            }
            LitJson.JsonData childJsonDic = jsonData["clds"];
            foreach (System.Collections.Generic.KeyValuePair<string, LitJson.JsonData> pair in childJsonDic.Inst_Object)
            {
                string childID = pair.Key.ToString();
                LitJson.JsonData childJson = pair.Value;
                // The (int) cast relies on JsonData's explicit integer conversion, whereas
                // LoadJson parses the class ID from text.
                if ((int)childJson["clsId"] == ObjectFactory.CLSID_PLACEMENT)
                {
                    placementGroup.PlacementList.Add(LoadPlacement(childID, childJson));
                }
                else if ((int)childJson["clsId"] == ObjectFactory.CLSID_PLACEMENTGROUP)
                {
                    placementGroup.GroupList.Add(LoadPlacementGroup(childID, childJson));
                }
            }
            return placementGroup;
        }
        /// <summary>
        /// Reads the transform and the bundle ID, then material data in one of two formats chosen
        /// by the scene file version.
        /// </summary>
        public Core_Placement LoadPlacement(string id, LitJson.JsonData jsonData)
        {
            Core_Placement placement = new Core_Placement();
            placement.ID = id;
            placement.LocalPosition = Dranonor.StringConverter.ParseVector3(jsonData["pos"].ToString());
            if (jsonData.Inst_Object.ContainsKey("rot"))
            {
                placement.LocalRotation = Dranonor.StringConverter.ParseQuaternion(jsonData["rot"].ToString());
            }
            if (jsonData.Inst_Object.ContainsKey("scl"))
            {
                placement.LocalScale = Dranonor.StringConverter.ParseVector3(jsonData["scl"].ToString());
            }
            placement.BundleId = Dranonor.SceneLoader.Instance.GetBundleIdByUsedIndex(int.Parse(jsonData["bIdx"].ToString()));
            // For file version "0.3.6", "mats" maps a material ID to a [name, param] array, and
            // pass index and option are fixed at 0. Non-array entries are skipped. For example,
            // "m1": ["wood", 2] gives LoadMatConfig("wood", 0, 0, 2).
            if (Dranonor.SceneLoader.Instance.FileVersion == "0.3.6")
            {
                if (jsonData.ContainsKey("mats"))
                {
                    LitJson.JsonData matDic = jsonData["mats"];
                    foreach (System.Collections.Generic.KeyValuePair<string, LitJson.JsonData> pair in matDic.Inst_Object)
                    {
                        string matID = pair.Key.ToString();
                        LitJson.JsonData matJson = pair.Value;
                        if (matJson.IsArray)
                        {
                            string matName = matJson[0].ToString();
                            int matPassIndex = 0;
                            int matOption = 0;
                            int matParam = int.Parse(matJson[1].ToString());
                            placement.MatLoadInfo.Add(matID, new Core_Placement.LoadMatConfig(matName, matPassIndex, matOption, matParam));
                        }
                    }
                }
            }
            else
            {
                // Other versions use a single "matSet" object. Each of its fields is optional and
                // keeps MatSetting's default when absent.
                if (jsonData.ContainsKey("matSet"))
                {
                    LitJson.JsonData matSetJson = jsonData["matSet"];
                    Dranonor.MatManager.MatSetting matSet = new Dranonor.MatManager.MatSetting();
                    if (matSetJson.ContainsKey("name"))
                    {
                        matSet.name = matSetJson["name"].ToString();
                    }
                    if (matSetJson.ContainsKey("clr"))
                    {
                        matSet.color = Dranonor.StringConverter.ParseColor(matSetJson["clr"].ToString());
                    }
                    if (matSetJson.ContainsKey("offset"))
                    {
                        matSet.offset = Dranonor.StringConverter.ParseVector2(matSetJson["offset"].ToString());
                    }
                    if (matSetJson.ContainsKey("scale"))
                    {
                        matSet.scale = Dranonor.StringConverter.ParseVector2(matSetJson["scale"].ToString());
                    }
                    if (matSetJson.ContainsKey("metal"))
                    {
                        matSet.metal = float.Parse(matSetJson["metal"].ToString());
                    }
                    if (matSetJson.ContainsKey("smooth"))
                    {
                        matSet.smooth = float.Parse(matSetJson["smooth"].ToString());
                    }
                    // "cutoff" is read only when the material name equals the text Language.get
                    // returns for that key. In every other case it is ignored.
                    if (matSet.name == Language.get("镂空") && matSetJson.ContainsKey("cutoff"))
                    {
                        matSet.cutOff = float.Parse(matSetJson["cutoff"].ToString());
                    }
                    string texPath = string.Empty;
                    if (matSetJson.ContainsKey("tex"))
                    {
                        // The "tex" index is resolved through the scene's used-bundle table, and
                        // texID receives that bundle ID.
                        texPath = Dranonor.SceneLoader.Instance.GetBundleIdByUsedIndex(int.Parse(matSetJson["tex"].ToString()));
                        texPath = texPath + "." + Dranonor.SceneLoader.Instance.GetBundleExtByUsedIndex(int.Parse(matSetJson["tex"].ToString()));
                        matSet.texID = Dranonor.SceneLoader.Instance.GetBundleIdByUsedIndex(int.Parse(matSetJson["tex"].ToString()));
                    }
                    placement.MatSetInfo = matSet;
                }
            }
            return placement;
        }
        /// <summary>
        /// Creates a door or window record, makes sure its bundle exists in the library, adds it to
        /// DoorOrWins and attaches it to the wall. OffSet is the straight-line distance from the
        /// wall's start corner; for example, start (0,0,0) and position (3,0,4) give 5.
        /// </summary>
        public Core_DoorOrWindow LoadDoorOrWin(string id, LitJson.JsonData jsonData, Core_Wall wall)
        {
            Core_DoorOrWindow doorOrWin = new Core_DoorOrWindow();
            doorOrWin.ID = id;
            doorOrWin.Position = Dranonor.StringConverter.ParseVector3(jsonData["pos"].ToString());
            doorOrWin.BundleId = Dranonor.SceneLoader.Instance.GetBundleIdByUsedIndex(int.Parse(jsonData["bIdx"].ToString()));
            if (jsonData.Inst_Object.ContainsKey("isWin"))
            {
                doorOrWin.IsWindow = bool.Parse(jsonData["isWin"].ToString());
            }
            if (jsonData.Inst_Object.ContainsKey("scl"))
            {
                doorOrWin.Scale = Dranonor.StringConverter.ParseVector3(jsonData["scl"].ToString());
            }

            int bundleIndex = int.Parse(jsonData["bIdx"].ToString());
            doorOrWin.BundleId = Dranonor.SceneLoader.Instance.GetBundleIdByUsedIndex(bundleIndex);
            string version = Dranonor.SceneLoader.Instance.GetBundleVersionByUsedIndex(bundleIndex);
            // The bundle is found or registered as a placement type using the version recorded for
            // this index. If its size is still zero, it is filled from the size the scene recorded
            // for that index.
            Dranonor.BundleObj bundleObj = Dranonor.BundleLibrary.Instance.FindOrCreateBundleObj(doorOrWin.BundleId, Dranonor.BundleType.Placement, version);
            if (bundleObj.size == Vector3.zero)
            {
                bundleObj.size = Dranonor.SceneLoader.Instance.GetBundleSizeByUsedIndex(bundleIndex);
            }

            if (bundleObj == null)
            {
                Debug.LogWarning("can not find bundle " + doorOrWin.BundleId + ",version " + version);
            }
            // "susPer" is optional. Without it, SuspendPercent keeps its default.
            if (jsonData.Inst_Object.ContainsKey("susPer"))
            {
                doorOrWin.SuspendPercent = float.Parse(jsonData["susPer"].ToString());
            }
            DoorOrWins.Add(doorOrWin);
            Vector3 cornerPos = wall.StartCorner.Position;
            Vector3 doorOrWinPos = doorOrWin.Position;
            // Both positions are taken as read from JSON, before any plan-relative adjustment, so
            // the offset is measured in the same space as the corner's Position.
            doorOrWin.OffSet = (doorOrWinPos - cornerPos).magnitude;
            wall.AddDoorOrWin(doorOrWin);
            return doorOrWin;
        }
        /// <summary>
        /// A repeated ID logs an error, but the new corner is still added to Corners. CornersMap
        /// keeps the first corner, so walls that name that ID resolve to the first one.
        /// </summary>
        public void LoadWallCorner(string id, LitJson.JsonData jsonData)
        {
            Core_WallCorner corner = Core_WallCorner.Create(id);
            if (!CornersMap.ContainsKey(id))
            {
                CornersMap.Add(id, corner);
            }
            else
            {
                Debug.LogError("repeat id in creating corner " + id);
            }
            corner.Position = Dranonor.StringConverter.ParseVector3(jsonData["pos"].ToString());
            // This LocalPosition uses the plan position at load time; Build recomputes it before
            // building.
            corner.LocalPosition = corner.Position - Plan.transform.position;
            Corners.Add(corner);
        }
        /// <summary>
        /// Fills the fields shared by straight and prefab walls. "tk", "ht" and "show" are
        /// optional. The corner lookups assume IsWallDataValid has already passed for this JSON.
        /// </summary>
        public void LoadBaseWall(Core_Wall wall, LitJson.JsonData jsonData)
        {
            if (jsonData.Inst_Object.ContainsKey("tk"))
            {
                wall.Thick = float.Parse(jsonData["tk"].ToString());
            }
            if (jsonData.Inst_Object.ContainsKey("ht"))
            {
                wall.Height = float.Parse(jsonData["ht"].ToString());
            }

            if (jsonData.Inst_Object.ContainsKey("show"))
            {
                wall.IsShowStatus = bool.Parse(jsonData["show"].ToString());
            }
            string startCornerID = jsonData["sId"].ToString();
            string endCornerID = jsonData["eId"].ToString();
            wall.StartCorner = CornersMap[startCornerID];
            wall.EndCorner = CornersMap[endCornerID];
        }
        /// <summary>
        /// Adds the left and right texture bundle IDs, UV multipliers, light UVs and top offset,
        /// each optional. "uvMul" writes exactly two entries into the existing UVMultiple array.
        /// </summary>
        public Core_Wall LoadStraightWall(string id, LitJson.JsonData jsonData)
        {
            Core_StraightManualWall wall = new Core_StraightManualWall();
            wall.ID = id;
            LoadBaseWall(wall, jsonData);
            if (jsonData.Inst_Object.ContainsKey("lBIdx"))
            {
                string leftUVBundleID = Dranonor.SceneLoader.Instance.GetBundleIdByUsedIndex(int.Parse(jsonData["lBIdx"].ToString()));
                wall.LeftTextureBundleID = leftUVBundleID;
            }
            if (jsonData.Inst_Object.ContainsKey("rBIdx"))
            {
                string rightUVBundleID = Dranonor.SceneLoader.Instance.GetBundleIdByUsedIndex(int.Parse(jsonData["rBIdx"].ToString()));
                wall.RightTextureBundleID = rightUVBundleID;
            }
            if (jsonData.Inst_Object.ContainsKey("uvMul"))
            {
                LitJson.JsonData uvMulItem = jsonData["uvMul"];
                wall.UVMultiple[0] = float.Parse(uvMulItem[0].ToString());
                wall.UVMultiple[1] = float.Parse(uvMulItem[1].ToString());
            }
            if (jsonData.ContainsKey("lightUV"))
            {
                LitJson.JsonData uvItem = jsonData["lightUV"];
                // LightUV is reallocated to the JSON array's length, so an empty array yields an
                // empty LightUV.
                wall.LightUV = new float[uvItem.Count];
                for (int i = 0; i < wall.LightUV.Length; i++)
                {
                    wall.LightUV[i] = float.Parse(uvItem[i].ToString());
                }
            }
            if (jsonData.ContainsKey("tpOS"))
            {
                wall.TopOffSet = Dranonor.StringConverter.ParseVector3(jsonData["tpOS"].ToString());
            }
            Walls.Add(wall);
            return wall;
        }
        public Core_Wall LoadPrefabWall(string id, LitJson.JsonData jsonData)
        {
            Core_PrefabWall wall = new Core_PrefabWall();
            wall.ID = id;
            // "bIdx" is optional for prefab walls. Without it, BundleID keeps its default. Prefab
            // walls read none of the straight-wall texture fields.
            if (jsonData.ContainsKey("bIdx"))
            {
                wall.BundleID = Dranonor.SceneLoader.Instance.GetBundleIdByUsedIndex(int.Parse(jsonData["bIdx"].ToString()));
            }
            LoadBaseWall(wall, jsonData);
            Walls.Add(wall);
            return wall;
        }
        /// <summary>
        /// Walks every key of the room JSON and dispatches on its name; unknown keys are ignored.
        /// The room is appended to Core_Rooms only if ShouldBuild ends up true, but it is returned
        /// either way.
        /// </summary>
        private Core_Room LoadRoom(string id, LitJson.JsonData jsonData)
        {
            Core_Room room = new Core_Room();
            room.PlanHeight = Plan.Height;
            foreach (System.Collections.Generic.KeyValuePair<string, LitJson.JsonData> pair in jsonData.Inst_Object)
            {
                string key = pair.Key.ToString();
                // "pos" is tested with its own if, outside the else-if chain that handles the
                // remaining keys.
                if (key.Equals("pos"))
                {
                    room.LocalPosition = Dranonor.StringConverter.ParseVector3(pair.Value.ToString());
                }
                if (key.Equals("points"))
                {
                    // A non-array "points" value is skipped, leaving the room's surround points as
                    // they were.
                    if (pair.Value.IsArray == false)
                    {
                        continue;
                    }
                    List<DVector3> points = new List<DVector3>();
                    LitJson.JsonData pointArray = pair.Value;
                    for (int i = 0; i < pointArray.Count; i++)
                    {
                        Vector3 vector = Dranonor.StringConverter.ParseVector3(pointArray[i].ToString());
                        points.Add(new DVector3(vector));
                    }
                    room.Room_algorithm_data.mSurroundPoints = points;
                }
                else if (key.Equals("build"))
                {
                    room.ShouldBuild = bool.Parse(pair.Value.ToString());
                }
                else if (key.Equals("outIdx"))
                {
                    // "outIdx" is a flat index list for the outside polygon.
                    room.Room_algorithm_data.outside_poly_index = new List<int>();
                    LitJson.JsonData indexs = pair.Value;
                    for (int i = 0; i < indexs.Count; i++)
                    {
                        int indexvalue = int.Parse(indexs[i].ToString());
                        room.Room_algorithm_data.outside_poly_index.Add(indexvalue);
                    }
                }
                else if (key.Equals("inIdx"))
                {
                    // "inIdx" holds one index list per inside polygon. For example,
                    // [[0,1,2],[3,4,5]] yields two inner lists.
                    room.Room_algorithm_data.inside_poly_list_index = new List<List<int>>();
                    LitJson.JsonData indexs = pair.Value;
                    for (int i = 0; i < indexs.Count; i++)
                    {
                        LitJson.JsonData subIndexs = indexs[i];
                        List<int> subList = new List<int>();
                        for (int j = 0; j < subIndexs.Count; j++)
                        {
                            subList.Add(int.Parse(subIndexs[j].ToString()));
                        }
                        room.Room_algorithm_data.inside_poly_list_index.Add(subList);
                    }
                }
                else if (key.Equals("floor"))
                {
                    LitJson.JsonData floorJsonData = pair.Value;
                    // The floor object comes from the room and is filled in place by LoadFloor.
                    Core_Floor floor = room.GetFloor();
                    LoadFloor(floor, pair.Value);
                }
                else if (key.Equals("ceiling"))
                {
                    // Ceiling and roof heights are first set to 0.1 below the plan height, and an
                    // "ht" key in their JSON then overrides that value. For example, a plan height
                    // of 3 gives 2.9.
                    room.GetCeiling().Height = Plan.Height - 0.1F;
                    LoadFloor(room.GetCeiling(), pair.Value);
                }
                else if (key.Equals("roof"))
                {
                    room.GetRoof().Height = Plan.Height - 0.1F;
                    LoadFloor(room.GetRoof(), pair.Value);
                }
            }
            if (room.ShouldBuild)
            {
                Core_Rooms.Add(room);
            }
            return room;
        }
        /// <summary>
        /// Fills a floor-like surface in place from its JSON keys and returns the same object.
        /// Rooms use it for floors, ceilings and roofs alike.
        /// </summary>
        private Core_Floor LoadFloor(Core_Floor floor, LitJson.JsonData jsonData)
        {
            foreach (System.Collections.Generic.KeyValuePair<string, LitJson.JsonData> pair in jsonData.Inst_Object)
            {
                string key = pair.Key.ToString();
                // "id" is matched with its own if, outside the else-if chain on the other keys.
                if (key == "id")
                {
                    floor.ID = pair.Value.ToString();
                }
                if (key.Equals("bIdx"))
                {
                    int textureIndex = int.Parse(pair.Value.ToString());
                    string textureBundleID = Dranonor.SceneLoader.Instance.GetBundleIdByUsedIndex(textureIndex);
                    string version = Dranonor.SceneLoader.Instance.GetBundleVersionByUsedIndex(textureIndex);
                    string ext = Dranonor.SceneLoader.Instance.GetBundleExtByUsedIndex(textureIndex);
                    if (string.IsNullOrEmpty(ext)) // 默认扩展名
                    {
                        ext = "jpg";
                    }
                    // Makes sure a texture bundle entry exists in the library. TextureBundleID is
                    // set even when the lookup returns null, after the warning.
                    Dranonor.BundleObj bundle = Dranonor.BundleLibrary.Instance.FindOrCreateBundleObj(textureBundleID, Dranonor.BundleType.Texture, version,ext);
                    if (bundle == null)
                    {
                        Debug.LogWarning("can not find bundle " + textureBundleID + ",version " + version);
                    }
                    floor.TextureBundleID = textureBundleID;
                }
                else if (key.Equals("sz"))
                {
                    // Reads the value through jsonData by key rather than through pair.Value; both
                    // refer to the same entry.
                    floor.BlockSize = Dranonor.StringConverter.ParseVector2(jsonData["sz"].ToString());
                }
                else if (key.Equals("os"))
                {
                    floor.BlockOffset = Dranonor.StringConverter.ParseVector2(jsonData["os"].ToString());
                }
                else if (key.Equals("al"))
                {
                    floor.BlockAngle = float.Parse(jsonData["al"].ToString());
                }
                else if (key.Equals("ht"))
                {
                    floor.Height = float.Parse(jsonData["ht"].ToString());
                }
                else if (key.Equals("s"))
                {
                    // Sets StateShow from "s", the same key isFloorShouldCombine checks when
                    // deciding whether a floor combines.
                    floor.StateShow = bool.Parse(jsonData["s"].ToString());
                }
            }
            return floor;
        }
    }
}
