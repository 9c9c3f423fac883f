/*
 * Loads an edit scene from the JSON text in SceneData, builds its objects, saves the current world
 * (or one building or placement group) back to JSON, and imports placements from another
 * downloaded scene into a floor. DelayLoadJson creates World, Building and FloorPlan objects in
 * one pass and fills each floor from its JSON in a second, paced pass; DelayBuild then builds
 * everything in parent-before-child order and combines each floor, hiding its walls and room root.
 * Buildings whose JSON DelayLoadJson parks in delayLoadBuildingJsonDic are loaded and built later,
 * one at a time, by LoadAndBuildPlanFromFile. Two JSON layouts are read: with a "simplify" key,
 * worlds hold "bds", "plans" and "plan"; without it, "buildings", "floorPlans", "floorPlan" and a
 * per-world "cls". The methods share LoadProg and BuildProg, bundleIdUsedList and ObjectManager's
 * IDPrefix.
 */
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using Dranonor;
using LitJson;
using UnityEngine;
using Object = UnityEngine.Object;
using UnityEngine.UI;



namespace GallaTo
{
    /// <summary>
    /// Edit-mode scene loader that overrides the SceneLoader load, save and build steps and adds
    /// single-object export and scene-placement import.
    /// </summary>
    public class EditSceneLoader : SceneLoader
    {

        /// <summary>
        /// Registers this component as the shared Instance as soon as Unity wakes it, so later
        /// calls through SceneLoader.Instance, such as the bundle setup awaited in
        /// LoadAndBuildPlanFromFile, reach this object.
        /// </summary>
        private void Awake()
        {
            Instance = this;
        }

        /// <summary>
        /// Coroutine that parses SceneData.jsonString, restores scene-wide settings, creates the
        /// object tree, and only then loads each floor's data. Floors and their JSON go into two
        /// parallel lists, so index i of plans always pairs with index i of jDatas.
        /// </summary>
        public override IEnumerator DelayLoadJson()
        {
            // Waits a single fixed update when the string is empty; it does not loop, so parsing
            // below runs on whatever the string holds after that one wait.
            if (string.IsNullOrEmpty(SceneData.jsonString))
            {
                yield return new WaitForFixedUpdate();
            }
            LoadProg = 0;
            // The step info maps this step's 0..1 LoadProg onto the overall bar through
            // basePercent and spacingPercent.
            var stepInfo = BaseApp.Instance.GetStepInfo(BaseApp.StepInfo.LOAD_SCENE);
            
            LoadProg = 0;
            JsonData json = JsonMapper.ToObject(SceneData.jsonString);

            // "version", "baseObjIdx", "bIdList" and "objects" are read without a ContainsKey
            // check, so the file has to contain them; the other top-level keys are optional.
            FileVersion = json["version"].ToString();
            if (SkyBoxManager.Instance && json.ContainsKey("skybox"))
            {
                SkyBoxManager.Instance.LoadJson(json["skybox"]);
            }
            // load basic data                       
            string baseObjIdxString = json["baseObjIdx"].ToString();
            // int.Parse needs a plain integer string here; the saver writes this value from the
            // same BaseIdx property.
            ObjectManager.Instance.BaseIdx = int.Parse(baseObjIdxString);

            LoadCameraFromJson(json);
            LoadDisplaySetting(json);

            // This method only ever sets LoadFromOBLAREN to true; nothing here clears it when the
            // key is absent or holds another value.
            if (json.ContainsKey("fileSource"))
            {
                string value = json["fileSource"].ToString();
                if (value.Equals("oblaren"))
                {
                    LoadFromOBLAREN = true;
                }
            }
            if (json.ContainsKey("userSaveString"))
            {
                UserSaveString = json["userSaveString"].ToString();

            }
            if (json.ContainsKey("enterBuilding"))
            {
                string value = json["enterBuilding"].ToString();
                // bool.Parse accepts "true" or "True"; SaveJson writes the string "true" for this
                // key, so files saved here parse cleanly.
                EnterBuilding = bool.Parse(value);
            }

            // Emptied before any building is read, so only buildings from this file can be parked
            // for deferred loading.
            delayLoadBuildingJsonDic.Clear();

            List<FloorPlan> plans = new List<FloorPlan>();
            List<JsonData> jDatas = new List<JsonData>();
            JsonData bIdListJData = json["bIdList"];
            // Bundle info and materials from this file are set up before any world, building or
            // floor object is created from it.
            InitSceneBundleInfo(bIdListJData);
            LoadMaterials(json);
            JsonData worldObjectData = json["objects"];
            // Only the presence of "simplify" selects the layout; its value is never read.
            if (json.ContainsKey("simplify")) {
                foreach (KeyValuePair<string, JsonData> worldJsonData in worldObjectData.Inst_Object) {

                    string worldId = worldJsonData.Key;
                    JsonData worldValue = worldJsonData.Value;
                    // Worlds are created with no parent, so each becomes a root of the object
                    // tree.
                    var bo = ObjectManager.Instance.CreateObject<World>(worldId, null);
                    var world = bo as World;
                    world.LoadSelfJson(worldValue);

                    if (worldValue.Inst_Object.ContainsKey("bds")) {
                        foreach (KeyValuePair<string, JsonData> bdJsonData in worldValue["bds"].Inst_Object)
                        {
                            string bdId = bdJsonData.Key.ToString();
                            JsonData bdValue = bdJsonData.Value;

                            Building bd = ObjectManager.Instance.CreateObject<Building>(bdId, bo);
                            bd.LoadSelfJson(bdValue);
                            JsonData facadesData = null;
                            if (bdValue.ContainsKey("facades"))
                            {
                                facadesData = bdValue["facades"];
                            }

                            // A building is deferred only when all three conditions hold: its JSON
                            // is parked under its ID, both child flags stay false, and its floors
                            // are not created, so LoadAndBuildPlanFromFile must create them later.
                            if (UserInfo.enableLoadBuildingFromFileInEdit && SceneLoader.IsDelayLoadFacadeBuilding && bd.IsLoadFromFile)
                            {
                                bd.IsLoadedChildren = false;
                                bd.IsBuildedChildren = false;
                                delayLoadBuildingJsonDic[bd.ID] = bdValue;
                                continue;
                            } 
                            // 批不解析到buildABle时 需要解析到这里
                            foreach (var planData in bdValue["plans"].Inst_Object)
                            {
                                string floorId = planData.Key.ToString();
                                JsonData floorValue = planData.Value as JsonData;

                                // The floor object is created now but filled only in the second
                                // loop below, after every world, building and floor of the file
                                // exists.
                                FloorPlan plan = ObjectManager.Instance.CreateObject<FloorPlan>(floorId, bd);
                                plans.Add(plan);
                                jDatas.Add(floorValue);
                            }
                            bd.IsLoadedChildren = true;
                        }

                    }
                    // Only the first entry of "plan" is used because of the break; it becomes the
                    // world's ground floor with offset 0, is marked not inner, and is stored as
                    // world.plan.
                    if (worldValue.Inst_Object.ContainsKey("plan"))
                    {
                        foreach (var data in worldValue["plan"].Inst_Object)
                        {
                            string floorId = data.Key.ToString();
                            JsonData floorData = data.Value;
                            FloorPlan pl = ObjectManager.Instance.CreateObject<FloorPlan>(floorId, bo);
                            pl.IsInner = false;
                            pl.Offset = 0;// 设置为地面 
                            plans.Add(pl);
                            jDatas.Add(floorData);
                            world.plan = pl;
                            break;
                        }

                    }
                }

                // Pacing counts fixedDeltaTime per floor, not real time. With fixedDeltaTime 0.03
                // the counter first passes 0.1 after the fourth floor, so the coroutine pauses 0.1
                // s after every fourth floor.
                float elapseTime = 0f;
                for (int i = 0; i < plans.Count; i++)
                {
                    plans[i].LoadJson(jDatas[i]);
                    elapseTime += Time.fixedDeltaTime;
                    // Progress is set after loading floor i, so it lags one floor; with 10 floors
                    // the last value in the loop is 0.9, and the line after the loop sets 1.
                    LoadProg = (float)i / plans.Count;
                    if (elapseTime > 0.1f)
                    {
                        elapseTime = 0;
                        // Example: basePercent 0.2, spacingPercent 0.3 and LoadProg 0.5 give 0.2 +
                        // 0.5 × 0.3 = 0.35.
                        float percent = stepInfo.basePercent + LoadProg * stepInfo.spacingPercent;
                        BaseApp.Instance.ShowProgress(stepInfo.descript, percent);
                        yield return new WaitForSeconds(0.1f);
                    }
                }
                LoadProg = 1;
                yield return new WaitForFixedUpdate();
                
            }
            else
            {
                // Layout without "simplify": each world's class comes from its "cls" string, and
                // no building is deferred.
                foreach (KeyValuePair<string, JsonData> worldJsonData in worldObjectData.Inst_Object)
                {

                    string worldId = worldJsonData.Key;
                    JsonData worldValue = worldJsonData.Value;
                    // "cls" is required in this layout; the object factory receives the string and
                    // the result is used as a World.
                    string cls = worldValue["cls"].ToString();
                    var bo = ObjectManager.Instance.CreateObject(worldId, null, cls);
                    var world = bo as World;
                    world.LoadSelfJson(worldValue);

                    if (worldValue.Inst_Object.ContainsKey("buildings")) {
                        foreach (KeyValuePair<string, JsonData> bdJsonData in worldValue["buildings"].Inst_Object)
                        {
                            string bdId = bdJsonData.Key.ToString();
                            JsonData bdValue = bdJsonData.Value;

                            Building bd = ObjectManager.Instance.CreateObject<Building>(bdId, bo);
                            bd.LoadSelfJson(bdValue);
                            // 批不解析到buildABle时 需要解析到这里
                            foreach (var planData in bdValue["floorPlans"].Inst_Object)
                            {
                                // load plans

                                string floorId = planData.Key.ToString();
                                JsonData floorValue = planData.Value;


                                
                                FloorPlan plan = ObjectManager.Instance.CreateObject<FloorPlan>(floorId, bd);
                                plans.Add(plan);
                                jDatas.Add(floorValue);
                            }

                        }

                    }
                    // As in the other layout, only the first ground-floor entry is used and
                    // becomes world.plan.
                    if (worldValue.Inst_Object.ContainsKey("floorPlan"))
                    {
                        foreach (var data in worldValue["floorPlan"].Inst_Object)
                        {
                            string floorId = data.Key.ToString();
                            JsonData floorData = data.Value;
                            FloorPlan pl = ObjectManager.Instance.CreateObject<FloorPlan>(floorId, bo);
                            pl.IsInner = false;
                            pl.Offset = 0;// 设置为地面 
                            plans.Add(pl);
                            jDatas.Add(floorData);
                            world.plan = pl;
                            break;
                        }

                    }
                }

                // Same fixed-step pacing and lagging progress as the loop in the other branch.
                float elapseTime = 0f;
                for (int i = 0; i < plans.Count; i++)
                {
                    plans[i].LoadJson(jDatas[i]);
                    elapseTime += Time.fixedDeltaTime;
                    LoadProg = (float)i / plans.Count;
                    if (elapseTime > 0.1f)
                    {
                        elapseTime = 0;
                        float percent = stepInfo.basePercent + LoadProg * stepInfo.spacingPercent;
                        BaseApp.Instance.ShowProgress(stepInfo.descript, percent);
                        yield return new WaitForSeconds(0.1f);
                    }
                }
                LoadProg = 1;
                yield return new WaitForFixedUpdate();
            }
            // With "oblaren" source or "enterBuilding", the first building and its first floor become
            // current. The building is set when the world has one, and the floor when it has floors.
            if (LoadFromOBLAREN || EnterBuilding)
            {
                
                    // Nothing is selected when the current world has no buildings; a building with
                    // no floors becomes current, but FloorPlan.current is left as it was.
                    if (World.current.buildingList.Count > 0)
                    {
                        Building.current = World.current.buildingList[0] as Building;
                       
                        if (Building.current.planList.Count > 0)
                            FloorPlan.current = Building.current.planList[0] as FloorPlan;
                    }
                
            }
        }

        /// <summary>
        /// Writes the scene in compact form. bundleIdUsedList is cleared first and written as
        /// "bIdList" only after the world and materials are saved, so the array holds what those
        /// saves add to the list.
        /// </summary>
        public override string SaveJson()
        {

            bundleIdUsedList.Clear();

            JsonWriter writer = new JsonWriter();
            writer.PrettyPrint = false;
            // SaveClear runs before any object is saved, and Save runs after the world, so the
            // material section reflects what the world save used.
            MatManager.Instance.SaveClear();
            writer.WriteObjectStart();
            writer.WritePropertyName("version");
            writer.Write(CurVersion);
            writer.WritePropertyName("baseObjIdx");
            writer.Write(ObjectManager.Instance.BaseIdx);
            writer.WritePropertyName("bLib");
            writer.Write(UserInfo.stype);
            // Written only when non-empty; DelayLoadJson reads it only when the key is present, so
            // an empty value stays unset after a reload.
            if (!string.IsNullOrEmpty(this.UserSaveString))
            {
                writer.WritePropertyName("userSaveString");
                writer.Write(this.UserSaveString);
            }
            SaveStatsInfo(writer);
            SaveCameraToJson(writer);
            SaveDisplaySetting(writer);

            SaveCensusInfo(writer);
            // Only World.current is saved under "objects", keyed by its ID, even though the loader
            // accepts several worlds.
            BaseObject CurWorld = World.current;
            writer.WritePropertyName("objects");
            writer.WriteObjectStart();
            writer.WritePropertyName(CurWorld.ID);
            writer.WriteObjectStart();

            CurWorld.SaveJson(writer);
            writer.WriteObjectEnd();
            writer.WriteObjectEnd();
            MatManager.Instance.Save(writer);
            writer.WritePropertyName("bIdList");
            writer.WriteArrayStart();
            for (int i = 0; i < bundleIdUsedList.Count; i++)
            {
                SaveBundleEntry(writer, bundleIdUsedList[i]);
            }
            writer.WriteArrayEnd();
            // Cleared after writing as well, so the list holds nothing after a save.
            bundleIdUsedList.Clear();
            if (SkyBoxManager.Instance)
            {
                writer.WritePropertyName("skybox");
                writer.WriteObjectStart();
                SkyBoxManager.Instance.SaveJson(writer);
                writer.WriteObjectEnd();
            }
            // Written as the string "true"; the loader only tests for the key, so saved files
            // always take the "simplify" branch when loaded.
            writer.WritePropertyName("simplify");
            writer.Write("true");
            // Saving a scene that was loaded from "oblaren" adds "enterBuilding", so reloading it
            // again selects the first building and floor.
            if (SceneLoader.LoadFromOBLAREN)
            {
                writer.WritePropertyName("enterBuilding");
                // The string "true" is what bool.Parse reads back into EnterBuilding on load.
                writer.Write("true");
            }

            writer.WriteObjectEnd();
            string s = writer.ToString();
            return s;
        }

        /// <summary>
        /// Exports one building or placement group as standalone JSON with owner and model details.
        /// Any other class ID returns null, and nothing is returned for that call. Camera, display,
        /// materials and skybox are not written.
        /// </summary>
        public string SaveSingleObjJson(BaseObject obj, string modelName, string modelDes)
        {
            bundleIdUsedList.Clear();

            JsonWriter writer = new JsonWriter();
            writer.PrettyPrint = false;
            writer.WriteObjectStart();
            writer.WritePropertyName("version");
            writer.Write(CurVersion);
            writer.WritePropertyName("bLib");
            writer.Write(UserInfo.stype);
            writer.WritePropertyName("userId");
            writer.Write(UserInfo.userID);
            writer.WritePropertyName("modelName");
            writer.Write(modelName);
            writer.WritePropertyName("modelDes");
            writer.Write(modelDes);
            writer.WritePropertyName("dObjName");
            // The object's own ID is the fallback when UserID is null or empty.
            if (string.IsNullOrEmpty(obj.UserID))
            {
                writer.Write(obj.ID);
            }
            else
            {
                writer.Write(obj.UserID);
            }
            string clsStr = null;
            // The category key nests the object as objects → "bds" or "plcs" → object ID → data,
            // which differs from a full scene's objects → world ID → "bds" nesting.
            if (obj.ClsID == ObjectFactory.CLSID_PLACEMENTGROUP) {
                clsStr = "plcs";
            } else if (obj.ClsID == ObjectFactory.CLSID_BUILDING) {
                clsStr = "bds";
            } else {
                return null;
            }
            writer.WritePropertyName("objects");
            writer.WriteObjectStart();
            writer.WritePropertyName(clsStr);
            writer.WriteObjectStart();
            writer.WritePropertyName(obj.ID);
            writer.WriteObjectStart();
            obj.SaveJson(writer);
            writer.WriteObjectEnd();
            writer.WriteObjectEnd();
            writer.WriteObjectEnd();

            // Filled by obj.SaveJson above, because the list was cleared at the start of this
            // method.
            writer.WritePropertyName("bIdList");
            writer.WriteArrayStart();
            for (int i = 0; i < bundleIdUsedList.Count; i++)
            {
                SaveBundleEntry(writer, bundleIdUsedList[i]);
            }
            writer.WriteArrayEnd();
        
            bundleIdUsedList.Clear();
            // Marks the export with the same "simplify" key as full scene saves.
            writer.WritePropertyName("simplify");
            writer.Write("true");

            writer.WriteObjectEnd();

            string s = writer.ToString();

            return s;

        }

        /// <summary>
        /// For "oblaren" scenes, rooms are regenerated on every floor of the first building before
        /// anything is built.
        /// </summary>
        public override IEnumerator DelayBuild()
        {
            // Room regeneration for the first building happens before the build list is gathered
            // below, and it runs only while LoadFromOBLAREN is set.
            if (LoadFromOBLAREN && World.current.buildingList.Count > 0)
            {
                Building building = World.current.buildingList[0] as Building;
                int childCount = building.planList.Count;
                for (int m = 0; m < childCount; m++)
                {
                    FloorPlan floorPlan = building.planList[m] as FloorPlan;
                    ReGenerateAllRooms.GenerateAllRooms(floorPlan);
                }
                
            }     
            // The build step has its own basePercent and spacingPercent, separate from the load
            // step.
            var stepInfo = BaseApp.Instance.GetStepInfo(BaseApp.StepInfo.BUILD_SCENE);
            SceneLoader.BuildProg = 0;
            // Build order puts parents first: world, the world's ground floor, then each building
            // followed by each of its floors and that floor's children. Example: one building with
            // two floors gives world, ground floor, building, floor 1, floor 1 children, floor 2,
            // floor 2 children. GetFloorPlanChildren is not called for the ground floor.
            List<BaseObject> objs = new List<BaseObject>();
            objs.Add(World.current);
            objs.Add(World.current.plan);
            for (int i = 0; i < World.current.buildingList.Count; i++)
            {
                Building building = World.current.buildingList[i] as Building;
                objs.Add(building);
                for (int j = 0; j < building.planList.Count; j++)
                {
                    var plan = building.planList[j] as FloorPlan;
                    objs.Add(plan);
                    objs.AddRange(GetFloorPlanChildren(plan));
                }
                // The building is marked as built while the list is gathered, before any of its
                // objects is actually built below.
                building.IsBuildedChildren = true;

            }

            float allElapseTime = 0;
            float elapseTime = 0;
            int totalCount = objs.Count;
            // World, building and floor objects use BuildSelf; objects tagged "Wall" call Build
            // and then build their door and window data; every other object, rooms included, calls
            // Build.
            for (int i = 0; i < objs.Count; i++)
            {
                SceneLoader.BuildProg = (float)i / totalCount;
                BaseObject obj = objs[i];
                if (obj.ClsID == ObjectFactory.CLSID_BUILDING) // building
                {
                    Building building = obj as Building;
                    building.BuildSelf();

                } else if (obj.ClsID == ObjectFactory.CLSID_WORLD) // world
                {
                    World world = obj as World;
                    world.BuildSelf();
                } else if (obj.ClsID == ObjectFactory.CLSID_FLOORPLAN) // floorPlan
                {

                    FloorPlan plan = obj as FloorPlan;
                   
                    plan.BuildSelf();
                } else if (obj.CompareTag("Wall")) {
                    obj.Build();
                    Wall wall = obj as Wall;
                    wall.BuildAboutDoorOrWinsInfo();
                }
                else if (obj.ClsID == ObjectFactory.CLSID_ROOM) {
                    obj.Build();
                
                }
                else
                {
                    obj.Build();
                }

                // Pacing counts fixedDeltaTime per object: with 0.03 the 0.5 threshold is first
                // passed after the seventeenth object, then the coroutine yields one fixed update
                // and restarts the count.
                allElapseTime += Time.fixedDeltaTime;
                elapseTime += Time.fixedDeltaTime;
                if (elapseTime > 0.5)
                {
                    elapseTime = 0;
                    float percent = stepInfo.basePercent + SceneLoader.BuildProg * stepInfo.spacingPercent;
                    BaseApp.Instance.ShowProgress(stepInfo.descript, percent);
                    yield return new WaitForFixedUpdate();
                }
                
            }
            SceneLoader.BuildProg = 1;

            // After every object is built, each building and then each of its floors computes
            // bounds, and each floor is combined and has its walls and room root hidden.
            List<Dranonor.Building> bdList = World.current.buildingList;
            // The static combine flag is set before any floor is combined in this pass.
            Dranonor.CombineManager.IsCombineFloor = true;
            for (int i = 0; i < bdList.Count; i++)
            {
                Building bd = bdList[i] as Building;

                bd.CalBounds();
                List<Dranonor.FloorPlan> planList = bd.planList;
                for (int j = 0; j < planList.Count; j++)
                {
                    FloorPlan plan = planList[j] as FloorPlan;
                    plan.CalBounds();
                    // Clearing the processor list before each floor means BuildProcessors handles
                    // only that floor's processors.
                    CombineManager.Instance.CombineProcessorList.Clear();
                    CombineManager.Instance.CombineFloorPlan(plan);
                    CombineManager.Instance.BuildProcessors();
                    List<Wall> wList = plan.wallList;
                    for (int k = 0; k < wList.Count; k++)
                    {
                        // Every wall of the floor is hidden and made inactive after combining; the
                        // loop has no exception for any wall.
                        wList[k].Show(false);
                        wList[k].EnableActive = false;
                    }
                    plan.roomRoot.gameObject.SetActive(false);
                }
            }
            yield return new WaitForFixedUpdate();
        }

        /// <summary>
        /// Starts the combine coroutine by floor ID instead of holding the object, so the coroutine
        /// can look the floor up again after its one-frame wait.
        /// </summary>
        public void CombineFloorPlanAndDisableWallRoot(FloorPlan plan)
        {
            StartCoroutine(_CombineFloorPlanAndDisableWallRoot(plan.ID));
        }
        private IEnumerator _CombineFloorPlanAndDisableWallRoot(string planId)
        {
            // Waits one frame; if no floor with that ID is found afterward, the coroutine ends
            // without doing anything.
            yield return null;
            FloorPlan plan = ObjectManager.Instance.FindObject<FloorPlan>(planId);
            if (plan != null)
            {
                float elapseTime = 0f;
                float loadProg = 0f;
                Dranonor.CombineManager.IsCombineFloor = true;
                ProgressBar.Instance.gameObject.SetActive(true);
                ProgressBar.Instance.Progress.value = 0;
                int count = plan.wallList.Count + plan.placementList.Count + plan.roomList.Count + 4;
                CombineManager.Instance.CombineProcessorList.Clear();
                // The processor list is cleared and then filled for this single floor before the
                // loop builds each processor.
                CombineManager.Instance.CombineFloorPlan(plan);

                var processorList = CombineManager.Instance.CombineProcessorList;
                for (int i = 0; i < processorList.Count; i++)
                {
                    processorList[i].Build();
                    // The check runs before elapseTime grows. With fixedDeltaTime 0.02 the first
                    // pause comes at processor 2, and after each reset the next pause comes two
                    // processors later, each lasting 0.05 s.
                    if (elapseTime > 0.02f)
                    {
                        elapseTime = 0;
                        float percent = loadProg;
                        ProgressBar.Instance.SetProgressBar(percent * 100, Language.get("载入中"));
                        yield return new WaitForSeconds(0.05f);
                    }
                    elapseTime += Time.fixedDeltaTime;
                    loadProg = (float)i / processorList.Count;
                }

                ProgressBar.Instance.SetProgressBar(100, Language.get("载入完成"));
                ProgressBar.Instance.Hide();
                var wallList = plan.wallList;
                for (int i = 0; i < wallList.Count; i++)
                {
                    Wall wall = wallList[i];
                    // Walls flagged IsBundleDataException stay visible and active; all other walls
                    // are hidden.
                    if (!wall.IsBundleDataException)
                    {
                        wallList[i].Show(false);
                        wallList[i].EnableActive = false;
                    }
                }
                // Doors and windows are shown and set to the current 3D toggle only when the
                // current level object is not a floor plan.
                if (LevelManager.Instance.CurBaseObj.ClsID != ObjectFactory.CLSID_FLOORPLAN)
                {

                    for (int i = 0; i < plan.doorOrWindowList.Count; i++)
                    {
                        plan.doorOrWindowList[i].Show(true);
                        plan.doorOrWindowList[i].Switch3D(Switch3DPanel.Instance.Toggle3D);
                    }

                }
                plan.roomRoot.gameObject.SetActive(false);

            }
        }

        /// <summary>
        /// Loads and builds the floors of a building parked by DelayLoadJson, combining all of them
        /// into one processor list. The tail runs for any building: it destroys the scene bundle
        /// object once every building reports built children, clears IDPrefix and drops the
        /// building's parked JSON.
        /// </summary>
        public override IEnumerator LoadAndBuildPlanFromFile(Dranonor.Building bd)
        {
            float elapseTime = 0;
            if (delayLoadBuildingJsonDic.ContainsKey(bd.ID))
            {
                // Bundle preparation for combining has to finish before any floor of the building
                // is created.
                yield return StartCoroutine(SceneLoader.Instance.InitSceneBundleForCombine());


                ProgressBar.Instance.gameObject.SetActive(true);
                ProgressBar.Instance.Progress.value = 0;
                // Cleared once per building, so processors from every floor accumulate and are
                // built together in the second loop.
                CombineManager.Instance.CombineProcessorList.Clear();
                JsonData data = delayLoadBuildingJsonDic[bd.ID];
                int index = 0;
                // 一个5个循环 
                int count = data["plans"].Inst_Object.Count * 5;
                foreach (var planData in data["plans"].Inst_Object)
                {
                    string floorId = planData.Key.ToString();
                    JsonData floorValue = planData.Value as JsonData;


                    FloorPlan plan = ObjectManager.Instance.CreateObject<FloorPlan>(floorId, bd);
                    // Unlike DelayLoadJson, each floor is filled, built and combined immediately
                    // after it is created.
                    plan.LoadJson(floorValue);
                    plan.Build();

                    CombineManager.Instance.CombineFloorPlan(plan);
                    elapseTime += Time.fixedDeltaTime;
                    SceneLoader.LoadProg = (float)index / count;
                    index++;
                    if (elapseTime > 0.02f)
                    {
                        elapseTime = 0;
                        float percent = SceneLoader.LoadProg;
                        ProgressBar.Instance.SetProgressBar(percent * 100, Language.get("载入中"));
                        yield return new WaitForSeconds(0.1f);
                    }

                }


                for (int i = 0; i < CombineManager.Instance.CombineProcessorList.Count; i++)
                {
                    SceneLoader.LoadProg = (float)(i + index) / count;
                    // elapseTime grows by two fixed steps per processor, one before and one after
                    // the pause check, so with 0.02 a pause of 0.1 s comes about every second
                    // processor.
                    elapseTime += Time.fixedDeltaTime;
                    index++;
                    if (elapseTime > 0.02f)
                    {
                        elapseTime = 0;
                        float percent = SceneLoader.LoadProg;
                        ProgressBar.Instance.SetProgressBar(percent * 100, Language.get("载入中"));
                        yield return new WaitForSeconds(0.1f);
                    }
                    elapseTime += Time.fixedDeltaTime;

                    CombineManager.Instance.CombineProcessorList[i].Build();
                   
                }

                yield return new WaitForSeconds(0.1f);
                ProgressBar.Instance.SetProgressBar(100, Language.get("载入完成"));
                ProgressBar.Instance.Progress.value = 100;
                ProgressBar.Instance.Hide();
                ProgressBar.Instance.gameObject.SetActive(false);

                // Both flags are set only when parked data existed; the scan below decides whether
                // the shared bundle object can go.
                bd.IsLoadedChildren = true;
                bd.IsBuildedChildren = true;
                yield return 0;
            }
           
          
            // If any building in the world still has unbuilt children, the scene bundle object is
            // kept for its later call.
            bool isAllBuildingBuilded = true;
            for (int i = 0; i < World.current.buildingList.Count; i++)
            {
                Dranonor.Building building = World.current.buildingList[i];
                if (!building.IsBuildedChildren)
                {
                    isAllBuildingBuilded = false;
                }
            }
            if (isAllBuildingBuilded)
            {
                Object.Destroy(SceneBundleObj);
            }
            ObjectManager.Instance.IDPrefix = null;
            // Removing an ID that was never parked does nothing, so calling this for a
            // non-deferred building only runs the scan and resets.
            delayLoadBuildingJsonDic.Remove(bd.ID);
            yield return new WaitForFixedUpdate();
        }

        /// <summary>
        /// Closes the prompt panel, shows the localized message with a 5 as ShowInfo's second
        /// argument, and hides and deactivates the progress bar; every early stop of the scene
        /// import uses it.
        /// </summary>
        void ShowCombineCloseInfo(string closeInfo)
        {
            PromptPanel.Instance.HidePanel();
            PromptPanel.Instance.ShowInfo(Language.get(closeInfo), 5);
            ProgressBar.Instance.Hide();
            ProgressBar.Instance.gameObject.SetActive(false);
        }
        /// <summary>
        /// Imports the placements of another scene into a floor: an ownership check request, then a
        /// download request, then creation of each floor's placements under parent with rewritten
        /// positions, a paced build, and grouping. Nothing is created unless both requests succeed
        /// and return content.
        /// </summary>
        public IEnumerator LoadAndBuildScenePlacements(string sceneId, FloorPlan parent)
        {

         
            string jsonString = string.Empty;

            string urlPrefix = "https://www.scenes.example/scene/downjson?sceneid=";
            string checkPrefix = "https://www.scenes.example/scene/checkAuth?sceneid=";
            // The scene ID is percent-escaped for the query string, e.g. "a b" becomes "a%20b"; a
            // null ID is sent as an empty value.
            string encodedSceneId = System.Uri.EscapeDataString(sceneId ?? string.Empty);


            ProgressBar.Instance.gameObject.SetActive(true);
            ProgressBar.Instance.Progress.value = 0;


            bool checkAuth = false;

            // The request is polled once per fixed update until done, so the isDone test after the
            // loop always passes.
            WWW www = new WWW(checkPrefix + encodedSceneId);
            ProgressBar.Instance.SetProgressBar(10, Language.get("检查场景"));
            while (!www.isDone)
            {
                yield return new WaitForFixedUpdate();
            }
            if (www.isDone)
            {
                if (www.error == null)
                {
                    JsonData jd = null;
                    bool logIn = false;
                    // A response body that is not valid JSON is treated as the user not being
                    // logged in.
                    try
                    {
                        
                        jd = JsonMapper.ToObject(www.text);
                        logIn = true;
                    }
                    catch
                    {
                        logIn = false;
                    }


                    if (logIn)
                    {
                        // The check response has to carry a "state" of "true" or "false"; only
                        // "true" lets the download start.
                        checkAuth = bool.Parse(jd["state"].ToString());
                        if (!checkAuth)
                        {
                            ShowCombineCloseInfo("该场景不属于您，请合并属于自己的场景");
                        }
                    }
                    else
                    {
                        ShowCombineCloseInfo("请先登录");
                    }
                }
                else
                {
                    ShowCombineCloseInfo("无法访问网站");
                    Debug.LogError(www.error);
                }
            }
            if (checkAuth)
            {

                ProgressBar.Instance.SetProgressBar(20, Language.get("下载场景文件"));
                www = new WWW(urlPrefix + encodedSceneId);
                while (!www.isDone)
                {
                    yield return new WaitForFixedUpdate();
                }
                if (www.isDone)
                {
                    if (www.error == null)
                    {
                        
                        // The download response wraps the scene: "state" reports success and
                        // "content" holds the scene JSON as a string, parsed again below.
                        JsonData jd = JsonMapper.ToObject(www.text);
                        if (!bool.Parse(jd["state"].ToString()))
                        {
                            ShowCombineCloseInfo("下载场景失败,请检查场景ID是否正确");
                          
                        }
                        jsonString = jd["content"].ToString();
                    }
                    else
                    {
                        ShowCombineCloseInfo("下载场景失败,请检查场景ID是否正确");
                        Debug.LogError(www.error);
                    }
                }
            }

            // Nothing is imported when no content was received, including when the check failed.
            if (!string.IsNullOrEmpty(jsonString))
            {
                // IDPrefix is set to the source scene ID while objects from that scene are
                // created, and set back to empty at the end of the import.
                ObjectManager.Instance.IDPrefix = sceneId;
                JsonData jsonData = JsonMapper.ToObject(jsonString);
                
                JsonData bIdListJData = jsonData.Inst_Object["bIdList"];
                InitSceneBundleInfo(bIdListJData);
                LoadMaterials(jsonData);
                JsonData worldObjectData = jsonData.Inst_Object["objects"];
                // Only files in the "simplify" layout are imported; the other layout is not read
                // here.
                if (jsonData.ContainsKey("simplify"))
                {
                    List<BaseObject> buildObjects = new List<BaseObject>();
                    foreach (KeyValuePair<string, JsonData> worldJsonData in worldObjectData.Inst_Object)
                    {

                        string worldId = worldJsonData.Key;
                        JsonData worldValue = worldJsonData.Value;
                        if (worldValue.Inst_Object.ContainsKey("bds"))
                        {
                            foreach (KeyValuePair<string, JsonData> bdJsonData in worldValue["bds"].Inst_Object)
                            {
                                string bdId = bdJsonData.Key.ToString();
                                JsonData bdValue = bdJsonData.Value;
                                // The building's saved position is passed down so its floors'
                                // placements keep their world positions when moved under the new
                                // parent.
                                Vector3 bdPos = StringConverter.ParseVector3(bdValue["pos"].ToString());
                                foreach (var planData in bdValue["plans"].Inst_Object)
                                {
                                    
                                    string floorId = planData.Key.ToString();
                                    JsonData floorValue = planData.Value as JsonData;
                                    buildObjects.AddRange(LoadFloorPlanPlacements(floorValue, parent, bdPos));
                                
                                    }

                            }

                        }
                        if (worldValue.Inst_Object.ContainsKey("plan"))
                        {
                            foreach (var data in worldValue["plan"].Inst_Object)
                            {
                    
                                string floorId = data.Key.ToString();
                                JsonData floorData = data.Value;
                    
                                // Ground-floor placements use a zero origin, and only the first
                                // "plan" entry is read.
                                buildObjects.AddRange(LoadFloorPlanPlacements(floorData, parent, Vector3.zero));
                    
                                break;
                            }
                
                        }
                    }
                    float elapseTime = 0f;

                    for (int i = 0; i < buildObjects.Count; i++)
                    {
                        buildObjects[i].Build();
                        elapseTime += Time.fixedDeltaTime;
                        SceneLoader.LoadProg = (float)i / buildObjects.Count;
                        if (elapseTime > 0.1f)
                        {
                            elapseTime = 0;
                            // The bar starts at 20 percent after the download; e.g. LoadProg 0.5
                            // shows 70.
                            float percent = SceneLoader.LoadProg + 0.2f;
                            ProgressBar.Instance.SetProgressBar(percent * 100, Language.get("载入中"));
                            yield return new WaitForFixedUpdate();
                        }
                    }
                    // Grouping runs only after every imported placement has been built.
                    GroupScenePlacements(buildObjects, parent);
                    SceneLoader.LoadProg = 1;
                    ProgressBar.Instance.SetProgressBar(100, Language.get("载入完成"));
                    ProgressBar.Instance.Progress.value = 100;
                    ShowCombineCloseInfo("导入完成");
                    ObjectManager.Instance.IDPrefix = string.Empty;
                    yield return new WaitForFixedUpdate();
                }
            }
        }

        /// <summary>
        /// Wraps the imported placements in one new group under parent, centred on them, then
        /// selects the group and removes each member from the selection candidates so only the
        /// group is picked.
        /// </summary>
        void GroupScenePlacements(List<BaseObject> placements, BaseObject parent)
        {
            
            Selector.Instance.ClearSelection();
            List<string> ids = new List<string>();
            ids.Clear();
            for (int i = 0; i < placements.Count; i++)
            {
                BaseObject placement = placements[i];
                ids.Add(placement.ID);
            }
            // The centre is in world space and is converted to the parent's local space for the
            // group. Example: an unrotated, unscaled parent at (10,0,0) and a centre at (12,0,3)
            // give (2,0,3).
            Vector3 spcenter = ObjectUtil.CalculateObjectsCenter(placements);
            Vector3 relativeSpCenter = parent.transform.InverseTransformPoint(spcenter);


            // The group gets a freshly generated ID, and BuildParam receives identity rotation and
            // unit scale.
            PlacementGroup group = ObjectManager.Instance.CreateObject<PlacementGroup>(ObjectManager.Instance.GenObjectID(), parent);

            group.BuildParam(ids, relativeSpCenter, Quaternion.identity, Vector3.one);


            group.name = Language.get("组");
            Selector.Instance.Reselect(group);
            Selector.Instance.AddCandidate(group);
            for (int i = 0; i < ids.Count; i++)
            {
                // Members are found again by ID before being removed from the candidates.
                BaseObject po = ObjectManager.Instance.FindObject<BaseObject>(ids[i]);
                Selector.Instance.RemoveCandidate(po);
            }
        }

        #region 批加载植物
        /// <summary>
        /// Creates the placements stored under a floor's "plcs" as children of curParent, rewriting
        /// each saved position into the new parent's frame before loading it. Only placements,
        /// placement groups and video probes are created and returned; other class IDs are skipped.
        /// </summary>
        private List<BaseObject> LoadFloorPlanPlacements(JsonData jsonData, BaseObject curParent, Vector3 oldParentPosition)
        {
            List<BaseObject> plcList = new List<BaseObject>();
            float offset = 0;
            if (jsonData.Inst_Object.ContainsKey("offset"))
            {
                // A missing "offset" counts as 0; InvariantCulture makes "3.5" parse the same
                // under any locale.
                offset = float.Parse(jsonData["offset"].ToString(), CultureInfo.InvariantCulture);
            }
            if (jsonData.Inst_Object.ContainsKey("plcs"))
            {
                foreach (var placementData in jsonData["plcs"].Inst_Object)
                {
                    string placementId = placementData.Key.ToString();
                    JsonData placementValue = placementData.Value as JsonData;
                    int clsId = int.Parse(placementValue["clsId"].ToString());
                    Vector3 oldPostion = StringConverter.ParseVector3(placementValue["pos"].ToString());

                    // Example: building at (5,0,0), floor offset 3, saved position (1,0,2), parent
                    // at (2,0,0) give 5+1-2, 0+3, 2, that is (4,3,2). Only the parent's position
                    // is subtracted, not its rotation or scale.
                    Vector3 newPosition = oldParentPosition + new Vector3(0, offset, 0) + oldPostion - curParent.transform.position;
                    // The rewritten position is stored back into the downloaded JSON, so LoadJson
                    // below reads the new value.
                    placementValue["pos"] = StringConverter.ToString(newPosition);

                    if (clsId == ObjectFactory.CLSID_PLACEMENT)
                    {
                        var placement = ObjectManager.Instance.CreateObject<Placement>(placementId, curParent);
                        placement.LoadJson(placementValue);
                        plcList.Add(placement);
                    }
                    else if (clsId == ObjectFactory.CLSID_PLACEMENTGROUP)
                    {
                        var plcGroup = ObjectManager.Instance.CreateObject<PlacementGroup>(placementId, curParent);
                        plcGroup.LoadJson(placementValue);
                        plcList.Add(plcGroup);
                    }
                    // 增加摄像头
                    else if (clsId == ObjectFactory.CLSID_VIDEOPROBE)
                    {
                        var videoProbe = ObjectManager.Instance.CreateObject<VideoProbe>(placementId, curParent);
                        videoProbe.LoadJson(placementValue);
                        plcList.Add(videoProbe);
                        // Each imported video probe adds one to the license counter when a
                        // LicenseManager instance exists.
                        if (LicenseManager.Instance)
                        {
                            LicenseManager.Instance.VideoProbeCount++;
                        }
                    }
                }
            }
            return plcList;
        }
        #endregion
    }
}
