/*
 * Loads a saved scene into the viewer, builds it in stages, and writes the viewer's current
 * objects back into the loaded scene JSON. DelayLoadJson parses the JSON (optionally fetching a
 * baked render bundle first), creates the world, buildings and floors, and loads every floor's
 * data. DelayBuild then builds those objects and their preview combiners, and runs the world mesh
 * combine. Buildings whose facades are deferred are loaded or built later by LoadAndBuildPlan or
 * BuildBuildingChildren; the last of these to finish destroys the shared SceneBundleObj. All
 * coroutines share CombineManager's processor list and SceneLoader's static progress values, so
 * two of them running at once would clear and refill the same list.
 */
using Jurassic;
using Dranonor;
using UnityEngine;
using SkyBoxManager = GallaTo.SkyBoxManager;
using LitJson;
using UnityEngine.Events;
using System.Collections;
using System.Collections.Generic;


namespace QuameLor
{
    /// <summary>
    /// Viewer-side scene loader. It registers itself as the SceneLoader singleton and drives
    /// loading, building and saving through coroutines and the shared managers.
    /// </summary>
    public class ViewSceneLoader : SceneLoader
    {
        /// <summary>
        /// Sets the singleton before anything else can reach the loader through
        /// SceneLoader.Instance, then creates the display setting.
        /// </summary>
        private void Awake()
        {
            SceneLoader.Instance = this;
            displaySetting = CreateDisplaySetting(); // 语句的顺序 底层最好先初始化 不然可能出现问题
        }

        /// <summary>
        /// Returns the existing setting when there is one, so repeated calls keep a single
        /// ViewDisplaySetting instead of replacing it.
        /// </summary>
        protected override DisplaySetting CreateDisplaySetting()
        {
            if (displaySetting == null)
            {
                return new ViewDisplaySetting();
            }
            else
            {
                return displaySetting;
            }
        }


        /// <summary>
        /// Starts the coroutine and returns at once; the building's floors are finished on later
        /// frames.
        /// </summary>
        public void DelayBuildBuilding(Building bd)
        {
            StartCoroutine(BuildBuildingChildren(bd));
        }

        /// <summary>
        /// Starts the coroutine and returns immediately; the caller must watch
        /// plan.IsBuildedChildren to know when the floor is done.
        /// </summary>
        public void DelayBuildFloorPlan(FloorPlan plan)
        {
            StartCoroutine(BuildFloorPlanChildren(plan));
        }

        /// <summary>
        /// Builds one floor and its combine processors while a progress bar is shown, then marks
        /// the floor as built.
        /// </summary>
        public IEnumerator BuildFloorPlanChildren(FloorPlan plan)
        {

            float elapseTime = 0;

            ProgressBar.Instance.gameObject.SetActive(true);
            ProgressBar.Instance.Progress.value = 0;

            // Clears the shared list first, so only the processors that CombineFloorPlan adds for
            // this floor are built below.
            CombineManager.Instance.CombineProcessorList.Clear();

            int index = 0;
            // Progress uses a fixed budget of five steps for the single floor, so LoadProg moves
            // in fifths.
            int count = 5;

            plan.Build();
            CombineManager.Instance.CombineFloorPlan(plan);

            // elapseTime advances by one fixed step per unit of work, not by real time, so it
            // counts work items. With a 0.02 s step, one item gives exactly 0.02, which is not
            // above 0.02, so no pause happens yet.
            elapseTime += Time.fixedDeltaTime;
            SceneLoader.LoadProg = (float)index / (float)count;
            index++;

            if (elapseTime > 0.02f)
            {
                elapseTime = 0;
                float percent = SceneLoader.LoadProg;
                ProgressBar.Instance.SetProgressBar(percent * 100, Language.get("载入中"));
                yield return new WaitForSeconds(0.1f);
            }

            // Processor i reports (i + 1) / 5 progress, since index is 1 after the floor step; for
            // example, i = 2 gives 0.6. With a 0.02 s step, the check passes before every second
            // processor: i = 1, 3, 5 and so on. Each pass updates the bar and waits 0.1 s.
            for (int i = 0; i < CombineManager.Instance.CombineProcessorList.Count; i++)
            {
                SceneLoader.LoadProg = (float)(i + index) / (float)count;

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

            // Shows 100% and holds the bar for half a second before hiding it. The floor is
            // flagged only after this, so a caller polling the flag sees it after the bar closes.
            ProgressBar.Instance.SetProgressBar(100, Language.get("载入完成"));
            yield return new WaitForSeconds(0.5f);


            ProgressBar.Instance.Hide();
            plan.IsBuildedChildren = true;

            yield return new WaitForFixedUpdate();

        }

        /// <summary>
        /// Builds every floor of a building, then all their combine processors together. It marks
        /// the building built, notifies LevelManager, and drops the scene bundle once every
        /// building in the world is built.
        /// </summary>
        public IEnumerator BuildBuildingChildren(Building bd)
        {

            float elapseTime = 0;

            ProgressBar.Instance.gameObject.SetActive(true);
            ProgressBar.Instance.Progress.value = 0;

            // Cleared once for the whole building, so the processors of all its floors accumulate
            // and are built in the second loop.
            CombineManager.Instance.CombineProcessorList.Clear();

            int index = 0;
            // Five progress units per floor. For example, 3 floors give count = 15; after the
            // floor loop index is 3, so processor i reports (i + 3) / 15.
            int count = bd.planList.Count * 5;

            for (int i = 0; i < bd.planList.Count; i++)
            {
                FloorPlan plan = bd.planList[i] as FloorPlan;
                plan.Build();
                // The floor's combined-placement root is switched on if it is inactive, so the
                // combine below works on a visible hierarchy.
                if (!plan.combinePlacmentRoot.gameObject.activeSelf)
                {
                    plan.combinePlacmentRoot.gameObject.SetActive(true);
                }

                CombineManager.Instance.CombineFloorPlan(plan);

                elapseTime += Time.fixedDeltaTime;
                SceneLoader.LoadProg = (float)index / (float)count;
                index++;

                if (elapseTime > 0.02f)
                {
                    elapseTime = 0;
                    float percent = SceneLoader.LoadProg;
                    ProgressBar.Instance.SetProgressBar(percent * 100, Language.get("载入中"));
                    yield return new WaitForSeconds(0.1f);
                }
            }

            // Runs over the processors collected from every floor, and pauses on the same
            // fixed-step counter as the floor loop.
            for (int i = 0; i < CombineManager.Instance.CombineProcessorList.Count; i++)
            {
                SceneLoader.LoadProg = (float)(i + index) / (float)count;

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

            ProgressBar.Instance.SetProgressBar(100, Language.get("载入完成"));
            yield return new WaitForSeconds(0.5f);


            ProgressBar.Instance.Hide();
            bd.IsBuildedChildren = true;

            // LevelManager is told only after the bar is hidden and the flag is set.
            LevelManager.Instance.CompleteDelayLoadLevel(bd);

            // Any building whose IsBuildedChildren is still false keeps SceneBundleObj alive.
            // DelayBuild sets that flag for every building it builds fully.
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
                // SceneBundleObj is the instance of the baked bundle that DelayLoadJson creates.
                // DelayBuild kept it (hidden) while deferred buildings remained.
                Destroy(SceneBundleObj);
            }

            yield return new WaitForFixedUpdate();
        }

        /// <summary>
        /// Starts the coroutine and returns; the deferred floors exist and are built only once it
        /// finishes.
        /// </summary>
        public void DelayLoadAndBuildObject(Building bd)
        {
            StartCoroutine(LoadAndBuildPlan(bd));
        }

        // 倾斜楼栋单击进入层之后延时加载楼层数据并且建造
        public IEnumerator LoadAndBuildPlan(Building bd)
        {

            // Uses the same fixed-step counter as the other coroutines: each floor adds one fixed
            // step, and a pause happens once the total passes 0.02.
            float elapseTime = 0;

            // Only buildings whose JSON was set aside by DelayLoadJson are loaded here. For any
            // other building this block is skipped, and only the world-wide check below runs.
            if (delayLoadBuildingJsonDic.ContainsKey(bd.ID))
            {
                ProgressBar.Instance.gameObject.SetActive(true);
                ProgressBar.Instance.Progress.value = 0;
                CombineManager.Instance.CombineProcessorList.Clear();

                JsonData data = delayLoadBuildingJsonDic[bd.ID];

                int index = 0;
                // Five progress units per floor record. For example, 4 floors give 20; the
                // creation loop reports 0/20 to 3/20, and the build loop starts at 4/20.
                int count = data["plans"].Inst_Object.Count * 5;

                List<BaseObject> objs = new List<BaseObject>();
                List<List<CombineBaseProcessor>> plansProcessor = new List<List<CombineBaseProcessor>>();

                // Creates each floor under the building and loads its JSON immediately. This
                // differs from DelayLoadJson, which creates all floors first and loads them in a
                // second pass.
                foreach (KeyValuePair<string, JsonData> planData in data["plans"].Inst_Object)
                {
                    string floorId = planData.Key.ToString();
                    JsonData floorValue = planData.Value;

                    FloorPlan plan = ObjectManager.Instance.CreateObject<FloorPlan>(floorId, bd);
                    plan.LoadJson(floorValue);
                    objs.Add(plan);

                    elapseTime += Time.fixedDeltaTime;
                    SceneLoader.LoadProg = (float)index / (float)count;
                    index++;

                    if (elapseTime > 0.02f)
                    {
                        elapseTime = 0;
                        float percent = SceneLoader.LoadProg;
                        ProgressBar.Instance.SetProgressBar(percent * 100, Language.get("载入中"));
                        yield return new WaitForSeconds(0.1f);
                    }
                }

                // Walks bd.planList rather than the records just read, so it builds the floors the
                // building holds after creation.
                for (int i = 0; i < bd.planList.Count; i++)
                {
                    SceneLoader.LoadProg = (float)(i + index) / (float)count;

                    if (elapseTime > 0.02f)
                    {
                        elapseTime = 0;
                        float percent = SceneLoader.LoadProg;
                        ProgressBar.Instance.SetProgressBar(percent * 100, Language.get("载入中"));
                        yield return new WaitForSeconds(0.1f);
                    }

                    elapseTime += Time.fixedDeltaTime;

                    FloorPlan plan = bd.planList[i] as FloorPlan;

                    plan.Build();
                    CombineManager.Instance.CombineFloorPlan(plan);
                    // Unlike BuildBuildingChildren, each floor's processors are built right after
                    // its combine. The list is then cleared, so the next floor starts with an
                    // empty list.
                    CombineManager.Instance.BuildProcessors();

                    CombineManager.Instance.CombineProcessorList.Clear();
                }

                ProgressBar.Instance.SetProgressBar(100, Language.get("载入完成"));
                yield return new WaitForSeconds(0.5f);


                ProgressBar.Instance.Hide();
                // Both flags are set together here, because this path loads and builds in one go.
                bd.IsLoadedChildren = true;
                bd.IsBuildedChildren = true;

                LevelManager.Instance.CompleteDelayLoadLevel(bd);
            }

            // Runs whether or not the building was deferred, so calling this for an already-loaded
            // building can still release the bundle once all buildings are built.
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
                Destroy(SceneBundleObj);
            }

            yield return new WaitForFixedUpdate();
        }


        /// <summary>
        /// Takes every asset in the downloaded bundle and keeps the last GameObject found, or null
        /// when there is none.
        /// </summary>
        GameObject InitBundle(WWW www)
        {
            GameObject fatherGO = null;
            foreach (Object obj in www.assetBundle.LoadAllAssets())
            {
                // Exact type comparison, so only assets whose runtime type is GameObject itself
                // are considered.
                if (obj.GetType() == typeof(GameObject))
                {
                    GameObject go = obj as GameObject;
                    fatherGO = go;
                    // Every GameObject asset is turned 180 degrees about the up axis before it is
                    // returned. The instance made from it later inherits that rotation.
                    fatherGO.transform.Rotate(Vector3.up, 180);
                }
            }

            // Unload(false) frees the bundle while keeping the assets already loaded from it. The
            // GameObject returned below therefore stays usable, and it is instantiated only after
            // this method returns.
            www.assetBundle.Unload(false);
            Resources.UnloadUnusedAssets();
            www.Dispose();

            return fatherGO;
        }

        /// <summary>
        /// The viewer holds the walls, corners and rooms, and the placements and groups it merged,
        /// only as combined meshes, so it writes the scene it loaded ("simplify" format) with what
        /// its objects hold now: in each loaded floor, the placements, groups, routes, texts, way
        /// points and lines that are objects are written from their current state (a destroyed one
        /// is left out, a new one added), and the merged ones keep their loaded records. Their
        /// bundle and material indices go on from the loaded tables, which new entries extend.
        /// </summary>
        public override string SaveJson()
        {
            // Only a scene that was loaded in the "simplify" format can be written back. Anything
            // else yields null.
            if (SceneData.jsonData == null || !SceneData.jsonData.ContainsKey("simplify"))
            {
                return null;
            }
            // A round trip through text gives an independent copy. Edits below leave
            // SceneData.jsonData as it was loaded, so a second save starts from the loaded records
            // again.
            JsonData scene = JsonMapper.ToObject(SceneData.jsonData.ToJson());
            scene["baseObjIdx"] = ObjectManager.Instance.BaseIdx;
            // Loaded materials are queued first, so their indices in the saved matList match the
            // indices the loaded records use. New materials follow them.
            MatManager.Instance.SaveClear();
            MatManager.Instance.willSaveMats.AddRange(MatManager.Instance.loadMats);
            // Collects each world's own "plan" section and every building's "plans" section. The
            // same floor handling then applies to outdoor and building floors alike.
            foreach (JsonData world in scene["objects"].Inst_Object.Values)
            {
                List<JsonData> plans = new List<JsonData>();
                if (world.ContainsKey("plan"))
                {
                    plans.Add(world["plan"]);
                }
                if (world.ContainsKey("bds"))
                {
                    foreach (JsonData bd in world["bds"].Inst_Object.Values)
                    {
                        if (bd.ContainsKey("plans"))
                        {
                            plans.Add(bd["plans"]);
                        }
                    }
                }
                foreach (JsonData plansData in plans)
                {
                    foreach (KeyValuePair<string, JsonData> planData in plansData.Inst_Object)
                    {
                        SavePlanObjects(planData.Key, planData.Value);
                    }
                }
            }

            JsonWriter writer = new JsonWriter();
            writer.WriteObjectStart();
            writer.WritePropertyName("bIdList");
            writer.WriteArrayStart();
            // Only bundle ids past the length of the loaded table are written. For example, with
            // 12 loaded and 15 used, entries 12 to 14 are appended, and existing indices stay
            // valid.
            for (int i = scene["bIdList"].Count; i < bundleIdUsedList.Count; i++)
            {
                SaveBundleEntry(writer, bundleIdUsedList[i]);
            }
            writer.WriteArrayEnd();
            // MatManager writes its material table into the same object, next to the new bundle
            // entries.
            MatManager.Instance.Save(writer);
            writer.WriteObjectEnd();
            // The written tables are parsed back, and their entries are merged into the copied
            // scene. bIdList is extended, and matList is replaced when one was written.
            JsonData tables = JsonMapper.ToObject(writer.ToString());
            for (int i = 0; i < tables["bIdList"].Count; i++)
            {
                scene["bIdList"].Add(tables["bIdList"][i]);
            }
            if (tables.ContainsKey("matList"))
            {
                scene["matList"] = tables["matList"];
            }
            return scene.ToJson();
        }

        /// <summary>
        /// Brings one loaded floor's records of the viewer's objects up to date. A floor that is
        /// not an object (a building whose floors wait to be loaded) keeps its records.
        /// </summary>
        private void SavePlanObjects(string planId, JsonData planData)
        {
            FloorPlan plan = ObjectManager.Instance.FindObject<FloorPlan>(planId);
            // A missing floor object means the floor was never created, for example a deferred
            // facade building. Its loaded sections are returned untouched.
            if (plan == null)
            {
                return;
            }
            // The new "plcs" section is built from scratch. It starts with the loaded records that
            // IsMerged keeps, then live placements and groups overwrite or add entries by ID.
            JsonData plcs = new JsonData();
            plcs.SetJsonType(JsonType.Object);
            if (planData.ContainsKey("plcs"))
            {
                foreach (KeyValuePair<string, JsonData> pair in planData["plcs"].Inst_Object)
                {
                    if (IsMerged(plan.delegateForPreviewCombine, pair.Key, pair.Value))
                    {
                        plcs[pair.Key] = pair.Value;
                    }
                }
            }
            foreach (Placement plc in plan.placementList)
            {
                // Only placements that want saving and have a bundle object are written. Any other
                // placement is saved only if its loaded record was kept above.
                if (plc.ShouldSaveJson && plc.GetBundleObj() != null)
                {
                    plcs[plc.ID] = SaveObject(plc);
                }
            }
            // Groups are written into the same "plcs" object as placements, so a group's ID
            // replaces any kept record with that ID.
            SaveObjects(plan.groupList, plcs);
            SetSection(planData, "plcs", plcs);
            // These sections hold only the floor's live objects. A loaded record whose object no
            // longer exists is dropped, and an emptied section is removed by SetSection.
            SetSection(planData, "routes", SaveObjects(plan.routeList, null));
            SetSection(planData, "text3Ds", SaveObjects(plan.text3DList, null));
            SetSection(planData, "wayPoints", SaveObjects(plan.wayPointList, null));
            SetSection(planData, "pipeLines", SaveObjects(plan.pipeLineList, null));
            SetSection(planData, "leakWaterLines", SaveObjects(plan.leakWaterLineList, null));
            SetSection(planData, "curveLines", SaveObjects(plan.curveLineList, null));
            SetSection(planData, "arrowLines", SaveObjects(plan.arrowLineList, null));
            SetSection(planData, "arrowDataLines", SaveObjects(plan.arrowDataLineList, null));
        }

        /// <summary>
        /// A "plcs" record the loader merged into the floor's meshes, or one of a class it skips.
        /// </summary>
        private static bool IsMerged(DelegateForPreviewCombine combined, string id, JsonData record)
        {
            // clsId "3" records are kept only if the floor's preview combiner lists that
            // placement, and "4" only if it lists that group. A null combiner keeps neither. For
            // example, a "3" record missing from Core_Placements is dropped, and a live placement
            // with the same ID may replace it.
            string clsId = record["clsId"].ToString();
            if (clsId == "3")
            {
                return combined != null && combined.Core_Placements.Exists(p => p.ID == id);
            }
            if (clsId == "4")
            {
                return combined != null && combined.Core_Groups.Exists(g => g.ID == id);
            }
            // Records of class "25" are always dropped. Every other class is kept exactly as
            // loaded.
            return clsId != "25";
        }

        private static JsonData SaveObject(BaseObject obj)
        {
            // Each object writes its own properties between one object start and end, and the text
            // is parsed back into a JsonData record.
            JsonWriter writer = new JsonWriter();
            writer.WriteObjectStart();
            obj.SaveJson(writer);
            writer.WriteObjectEnd();
            return JsonMapper.ToObject(writer.ToString());
        }

        private static JsonData SaveObjects<T>(List<T> objs, JsonData records) where T : BaseObject
        {
            // Marked as an object, so Count and keyed assignment work even when no object is
            // added, and it serialises as an object.
            if (records == null)
            {
                records = new JsonData();
                records.SetJsonType(JsonType.Object);
            }
            foreach (T obj in objs)
            {
                // Records are keyed by object ID. A later object with the same ID replaces an
                // earlier record in the same section.
                records[obj.ID] = SaveObject(obj);
            }
            return records;
        }

        /// <summary>
        /// An empty section is left out, as the editor leaves it out.
        /// </summary>
        private static void SetSection(JsonData planData, string key, JsonData records)
        {
            // A section with no records is removed rather than written as empty. A key that was
            // absent stays absent.
            if (records.Count > 0)
            {
                planData[key] = records;
            }
            else if (planData.ContainsKey(key))
            {
                ((System.Collections.IDictionary)planData).Remove(key);
            }
        }

        /// <summary>
        /// Parses the scene JSON and creates the world, buildings and floors, loading every floor's
        /// data. Buildings with deferred facades are held back for LoadAndBuildPlan.
        /// </summary>
        public override IEnumerator DelayLoadJson()
        {
            // An empty string only costs one fixed-update wait; loading continues afterwards.
            if (string.IsNullOrEmpty(SceneData.jsonString))
            {
                yield return new WaitForFixedUpdate();
            }

            LoadProg = 0.0f;
            BaseApp.StepInfo stepInfo = BaseApp.Instance.GetStepInfo(BaseApp.StepInfo.LOAD_SCENE);

            JsonData jsonData;
            // A cached parse is reused. Otherwise the string is parsed once and cached, so
            // SaveJson later reads the same tree.
            if (SceneData.jsonData != null)
            {
                jsonData = SceneData.jsonData;
            }
            else
            {
                jsonData = JsonMapper.ToObject(SceneData.jsonString);
                SceneData.jsonData = jsonData;
            }

            // The baked bundle path runs only when the bake loader is enabled and a replacer
            // exists. Failure to get a prefab leaves IsReplaceWorldByRenderedBundle unset, and the
            // scene builds normally.
            if (UserInfo.bakeSceneLoader && ReplaceWorldByRenderBundle.Instance != null)
            {
                // 烘焙加载器 加载包 替换模型层
                System.Random ran = new System.Random();
                string url = null;

                GameObject prefabObj = null;

                // Offline mode reads from the bundle library folder, preferring the scene ID over
                // the bundle ID. With neither, url stays null and only a warning is logged.
                if (UserInfo.downloadBakedSceneOffline)
                {
                    if (!string.IsNullOrEmpty(UserInfo.sceneID))
                    {
                        // 从bundle库中加载嵌入的烘焙场景的包
                        url = BundleLibrary.Instance.BundleUrl + "bakedScene\\" + UserInfo.sceneID + ".bundle";
                    }
                    else if (!string.IsNullOrEmpty(UserInfo.downloadBakedSceneBundleId))
                    {
                        // 从bundle库中加载嵌入的烘焙场景的包
                        url = BundleLibrary.Instance.BundleUrl + "bakedScene\\" + UserInfo.downloadBakedSceneBundleId + ".bundle";
                    }
                    else
                    {
                        Debug.LogWarning("Can not find bakedScene bundle!");
                    }
                }
                else
                {
                    // The query value is a random integer from 1 to 99, so repeated loads of the
                    // same scene use differing URLs.
                    url = "http://bundles.example/bundle/" + UserInfo.sceneID + ".bundle?i=" + ran.Next(1, 100);
                }

                WWW www = new WWW(url);
                // Polls once per fixed update until the download finishes, which keeps the frame
                // loop running.
                while (!www.isDone)
                {
                    yield return new WaitForFixedUpdate();
                }

                if (www.isDone && www.error == null)
                {
                    prefabObj = InitBundle(www);
                }

                // The bundle is instantiated once. Its JSON rooms and rendered hierarchy are
                // indexed for DelayBuild to swap in rendered rooms.
                if (prefabObj != null)
                {
                    SceneBundleObj = GameObject.Instantiate(prefabObj) as GameObject;
                    ReplaceWorldByRenderBundle.Instance.ParseSceneJson(jsonData); // 解析json数据出room bd 层的信息已备使用
                    ReplaceWorldByRenderBundle.Instance.ParseRenderedBundle(SceneBundleObj.transform);
                    IsReplaceWorldByRenderedBundle = true;
                }
            }

            FileVersion = jsonData.Inst_Object["version"].ToString();

            if (SkyBoxManager.Instance && jsonData.Inst_Object.ContainsKey("skybox"))
            {
                SkyBoxManager.Instance.LoadJson(jsonData.Inst_Object["skybox"]);
            }

            string baseObjIdxString = jsonData.Inst_Object["baseObjIdx"].ToString();
            // int.Parse requires baseObjIdx to be a plain integer; ObjectManager then continues
            // numbering new objects from it.
            ObjectManager.Instance.BaseIdx = int.Parse(baseObjIdxString.ToString());

            LoadMaterials(jsonData);
            LoadCameraFromJson(jsonData);

            // camInfo[0] is the camera position and camInfo[1] the orbit target the camera is
            // turned toward.
            if (camInfo != null)
            {
                OrbitCamera.Instance.gameObject.transform.position = camInfo[0];
                OrbitCamera.Instance.target.gameObject.transform.position = camInfo[1];
                OrbitCamera.Instance.lookAt(camInfo[1]);
            }

            LoadDisplaySetting(jsonData);

            if (jsonData.Inst_Object.ContainsKey("fileSource"))
            {
                string fileSource = jsonData["fileSource"].ToString();
                // Only the exact, case-sensitive value "oblaren" sets LoadFromOBLAREN.
                if (fileSource.Equals("oblaren"))
                {
                    LoadFromOBLAREN = true;
                }
            }

            if (jsonData.Inst_Object.ContainsKey("enterBuilding"))
            {
                string jsonVal = jsonData["enterBuilding"].ToString();
                // bool.Parse accepts "true" or "false" in any letter case and throws on anything
                // else.
                EnterBuilding = (bool.Parse(jsonVal));
            }

            if (jsonData.Inst_Object.ContainsKey("userSaveString"))
            {
                UserSaveString = jsonData["userSaveString"].ToString();
            }

            // Cleared so a building deferred by a previous scene cannot be loaded into this one.
            delayLoadBuildingJsonDic.Clear();
            // Parallel lists: plans[i] is loaded from jDatas[i]. Every floor is created first, so
            // the second pass knows the total count for progress.
            List<FloorPlan> plans = new List<FloorPlan>();
            List<JsonData> jDatas = new List<JsonData>();
            JsonData worldObjectData = jsonData.Inst_Object["objects"];

            // The "simplify" format uses "bds", "plans" and "plan" keys and carries a bundle
            // table. The other branch reads "buildings", "floorPlans" and "floorPlan".
            if (jsonData.ContainsKey("simplify"))
            {
                JsonData bIdListJData = jsonData.Inst_Object["bIdList"];
                InitSceneBundleInfo(bIdListJData);

                foreach (KeyValuePair<string, JsonData> worldJsonData in worldObjectData.Inst_Object)
                {
                    string worldId = worldJsonData.Key;
                    JsonData worldValue = worldJsonData.Value;

                    // Worlds in this format are always created as World. The other format creates
                    // each world from its "cls" value.
                    BaseObject bo = ObjectManager.Instance.CreateObject<World>(worldId, null);
                    World world = bo as World;
                    world.LoadSelfJson(worldValue);

                    if (worldValue.Inst_Object.ContainsKey("bds"))
                    {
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

                            // A building is deferred only if facade deferral is on, its structure
                            // is hidden, and it has at least one facade record. Its whole JSON is
                            // stored by ID, and no floors are created for it.
                            if (IsDelayLoadFacadeBuilding && !bd.StructShow && facadesData != null && facadesData.Count != 0)
                            {
                                delayLoadBuildingJsonDic.Add(bdId, bdValue);
                            }
                            else
                            {
                                foreach (KeyValuePair<string, JsonData> planData in bdValue["plans"].Inst_Object)
                                {
                                    // planlist 和 planListGround
                                    // 后续加载不好获取总数
                                    string floorId = planData.Key.ToString();
                                    JsonData floorValue = planData.Value;

                                    FloorPlan plan = ObjectManager.Instance.CreateObject<FloorPlan>(floorId, bd);
                                    plans.Add(plan);
                                    jDatas.Add(floorValue);

                                }
                                // Only buildings whose floors were created here are marked loaded.
                                // Deferred ones get the flag in LoadAndBuildPlan.
                                bd.IsLoadedChildren = true;
                            }
                        }
                    }

                    // 添加地下室 如果全部加载不影响效率的话 这里就会有很多地下室的加载详见Dranonor的SceneLoader
                    // 实测不影响效率

                    if (worldValue.Inst_Object.ContainsKey("plan"))
                    {
                        // Only the first entry of the world's "plan" section is used; any further
                        // entries are ignored. It becomes the world's outer floor with zero
                        // offset.
                        foreach (KeyValuePair<string, JsonData> data in worldValue["plan"].Inst_Object)
                        {
                            string floorId = data.Key.ToString();
                            JsonData floorData = data.Value;
                            FloorPlan pl = ObjectManager.Instance.CreateObject<FloorPlan>(floorId, bo);
                            pl.IsInner = false;
                            pl.Offset = 0;
                            plans.Add(pl);
                            jDatas.Add(floorData);
                            world.plan = pl;
                            break;
                        }
                    }

                }

                float elapseTime = 0;
                // LoadProg runs from 0 to (n-1)/n and is set to 1 after the loop. With a 0.02 s
                // fixed step, progress is shown and a pause taken after roughly five or six
                // floors.
                for (int i = 0; i < plans.Count; i++)
                {
                    plans[i].LoadJson(jDatas[i]);

                    elapseTime += Time.fixedDeltaTime;
                    SceneLoader.LoadProg = (float)i / (float)plans.Count;
                    if (elapseTime > 0.1f)
                    {
                        elapseTime = 0;
                        // The step's share of the overall bar is base + progress × spacing. For
                        // example, a base of 20, a spacing of 30 and LoadProg 0.5 show 35.
                        float percent = stepInfo.basePercent + SceneLoader.LoadProg * stepInfo.spacingPercent;
                        BaseApp.Instance.ShowProgress(stepInfo.descript, percent);
                        yield return new WaitForSeconds(0.1f);
                    }
                }
                SceneLoader.LoadProg = 1.0f;

                yield return new WaitForFixedUpdate();
            }
            else
            {
                // The older format has no bundle table and no facade deferral. Every building's
                // floors are created and loaded here.
                foreach (KeyValuePair<string, JsonData> worldJsonData in worldObjectData.Inst_Object)
                {
                    string worldId = worldJsonData.Key;
                    JsonData worldValue = worldJsonData.Value;
                    string cls = worldValue["cls"].ToString();
                    BaseObject bo = ObjectManager.Instance.CreateObject(worldId, null, cls);
                    World world = bo as World;
                    world.LoadSelfJson(worldValue);

                    if (worldValue.Inst_Object.ContainsKey("buildings"))
                    {
                        foreach (KeyValuePair<string, JsonData> bdJsonData in worldValue["buildings"].Inst_Object)
                        {

                            string bdId = bdJsonData.Key.ToString();
                            JsonData bdValue = bdJsonData.Value;

                            Building bd = ObjectManager.Instance.CreateObject<Building>(bdId, bo);
                            bd.LoadSelfJson(bdValue);

                            foreach (KeyValuePair<string, JsonData> planData in bdValue["floorPlans"].Inst_Object)
                            {
                                string floorId = planData.Key.ToString();
                                JsonData floorValue = planData.Value;

                                FloorPlan plan = ObjectManager.Instance.CreateObject<FloorPlan>(floorId, bd);
                                plans.Add(plan);
                                jDatas.Add(floorValue);

                            }
                        }
                    }

                    // 添加地下室 如果全部加载不影响效率的话 这里就会有很多地下室的加载详见Dranonor的SceneLoader

                    if (worldValue.Inst_Object.ContainsKey("floorPlan"))
                    {
                        foreach (KeyValuePair<string, JsonData> data in worldValue["floorPlan"].Inst_Object)
                        {
                            string floorId = data.Key.ToString();
                            JsonData floorData = data.Value;
                            FloorPlan pl = ObjectManager.Instance.CreateObject<FloorPlan>(floorId, bo);
                            pl.IsInner = false;
                            pl.Offset = 0;
                            plans.Add(pl);
                            jDatas.Add(floorData);
                            world.plan = pl;
                            break;
                        }
                    }

                }

                float elapseTime = 0;
                for (int i = 0; i < plans.Count; i++)
                {
                    plans[i].LoadJson(jDatas[i]);

                    elapseTime += Time.fixedDeltaTime;
                    SceneLoader.LoadProg = (float)i / (float)plans.Count;
                    if (elapseTime > 0.1f)
                    {
                        elapseTime = 0;
                        float percent = stepInfo.basePercent + SceneLoader.LoadProg * stepInfo.spacingPercent;
                        BaseApp.Instance.ShowProgress(stepInfo.descript, percent);
                        yield return new WaitForSeconds(0.1f);
                    }
                }
                SceneLoader.LoadProg = 1.0f;

                yield return new WaitForFixedUpdate();
            }

            // The first building becomes current when the world has one, and its first floor when it
            // has floors.
            if ((LoadFromOBLAREN || EnterBuilding) && World.current.buildingList.Count > 0)
            {
                Building.current = World.current.buildingList[0];
                if (Building.current.planList.Count > 0)
                    FloorPlan.current = Building.current.planList[0];
            }

        }

        /// <summary>
        /// Builds every created object, then the floors' preview combiners, then combines the
        /// world's meshes. Buildings with deferred facades keep only their own shell.
        /// </summary>
        public override IEnumerator DelayBuild()
        {
            // Room Rebuild
            if (LoadFromOBLAREN && World.current.buildingList.Count > 0)
            {
                // In OBLAREN mode, rooms are regenerated only for the first building.
                Building building = World.current.buildingList[0] as Building;
                int childCount = building.planList.Count;
                for (int i = 0; i < childCount; i++)
                {
                    FloorPlan floorPlan = building.planList[i] as FloorPlan;
                    ReGenerateAllRooms.GenerateAllRooms(floorPlan);
                }
            }

            BaseApp.StepInfo stepInfo = BaseApp.Instance.GetStepInfo(BaseApp.StepInfo.BUILD_SCENE);
            SceneLoader.BuildProg = 0;

            List<BaseObject> objs = new List<BaseObject>();
            // The world and its outer floor come first, then each building followed by its floors
            // and their children. The list order is the build order below.
            objs.Add(World.current);
            objs.Add(World.current.plan);

            List<DelegateForPreviewCombine> delegateCombinesObj = new List<DelegateForPreviewCombine>();
            for (int i = 0; i < World.current.buildingList.Count; i++)
            {
                Building building = World.current.buildingList[i] as Building;
                objs.Add(building);

                // A deferred facade building is built without its floors and keeps
                // IsBuildedChildren false, which leaves the bundle alive for
                // BuildBuildingChildren. A building deferred at load has no floors in planList, so
                // it adds nothing here either.
                if (IsDelayBuildFacadeBuilding && !building.StructShow && building.facadeList.Count != 0)
                {
                    continue;
                }

                for (int j = 0; j < building.planList.Count; j++)
                {
                    FloorPlan plan = building.planList[j] as FloorPlan;
                    objs.Add(plan);

                    objs.AddRange(GetFloorPlanChildren(plan));
                    delegateCombinesObj.Add(plan.delegateForPreviewCombine);

                    // The flags are set while the list is collected, before any of these objects
                    // is actually built.
                    building.IsBuildedChildren = true;
                    plan.IsBuildedChildren = true;
                }
            }

            float allElapseTime = 0;
            float elapseTime = 0;
            // Progress covers objects and combiners together. For example, 200 objects and 10
            // combiners give 210 steps, and the first combiner reports 200/210.
            int totalCount = objs.Count + delegateCombinesObj.Count;
            for (int i = 0; i < objs.Count; i++)
            {
                SceneLoader.BuildProg = (float)i / (float)totalCount;
                BaseObject obj = objs[i];
                // World, building and floor use BuildSelf, since their children are separate
                // entries in the list. Walls are built and then given their door and window data.
                if (obj.ClsID == ObjectFactory.CLSID_BUILDING)
                {
                    Building building = obj as Building;
                    building.BuildSelf();
                }
                else if (obj.ClsID == ObjectFactory.CLSID_WORLD)
                {
                    World world = obj as World;
                    world.BuildSelf();
                }
                else if (obj.ClsID == ObjectFactory.CLSID_FLOORPLAN)
                {
                    FloorPlan plan = obj as FloorPlan;
                    plan.BuildSelf();
                }
                else if (obj.CompareTag("Wall"))
                {
                    obj.Build();
                    Wall wall = obj as Wall;
                    wall.BuildAboutDoorOrWinsInfo();
                }
                else if (obj.ClsID == ObjectFactory.CLSID_ROOM)
                {
                    if (!IsReplaceWorldByRenderedBundle)
                    {
                        obj.Build();
                    }
                    else
                    {
                        // When the rendered bundle replaced the world, a room found in it takes
                        // its data from the rendered transform. A room not found there is built,
                        // and its roof and ceilings are hidden.
                        Dictionary<string, Transform> roomsDic = ReplaceWorldByRenderBundle.Instance.PlanRoomsDic;
                        Room room = obj as Dranonor.Room;
                        if (roomsDic.ContainsKey(room.ID))
                        {
                            ReplaceWorldByRenderBundle.Instance.ReplaceRoomInfo(room, roomsDic[room.ID]);
                        }
                        else
                        {
                            room.Build();
                            if (Dranonor.SceneLoader.Instance.IsReplaceWorldByRenderedBundle)
                            {
                                room.GetRoof().StateShow = false;
                                room.GetCeiling().StateShow = false;
                                room.GetHungCeiling().StateShow = false;
                            }
                        }
                    }
                }
                else
                {
                    obj.Build();
                }

                allElapseTime += Time.fixedDeltaTime;
                elapseTime += Time.fixedDeltaTime;
                // With a 0.02 s step, a progress update and a one-frame yield come after about 26
                // items.
                if (elapseTime > 0.5f)
                {
                    elapseTime = 0;

                    float percent = stepInfo.basePercent + SceneLoader.BuildProg * stepInfo.spacingPercent;
                    BaseApp.Instance.ShowProgress(stepInfo.descript, percent);
                    yield return new WaitForFixedUpdate();
                }


            }

            // Combiners are built only after every object of every floor exists.
            for (int i = 0; i < delegateCombinesObj.Count; i++)
            {
                SceneLoader.BuildProg = (float)(i + objs.Count) / (float)totalCount;
                delegateCombinesObj[i].Build();

                allElapseTime += Time.fixedDeltaTime;
                elapseTime += Time.fixedDeltaTime;
                if (elapseTime > 0.5f)
                {
                    elapseTime = 0;

                    float percent = stepInfo.basePercent + SceneLoader.BuildProg * stepInfo.spacingPercent;
                    BaseApp.Instance.ShowProgress(stepInfo.descript, percent);
                    yield return new WaitForFixedUpdate();
                }
            }

            // BuildProg is set to 1 before the world combine, so the combine time is not reflected
            // in this step's progress.
            SceneLoader.BuildProg = 1.0f;
            // Combining mesh 
            yield return StartCoroutine(CombineManager.Instance.DelayCombineWorld());

            //当烘焙场景 同时需要延时加载立面立面楼栋不指向SceneBundleObj 不销毁
            if (SceneBundleObj != null)
            {
                // With no deferral the bundle is no longer needed and is destroyed. With either
                // deferral it is hidden and kept for the later coroutines, which destroy it once
                // every building is built.
                if (!IsDelayLoadFacadeBuilding && !IsDelayBuildFacadeBuilding)
                {
                    Destroy(SceneBundleObj);
                }
                else
                {
                    SceneBundleObj.gameObject.SetActive(false);
                }
            }

            yield return new WaitForFixedUpdate();
        }
    }
}
