/*
 * Builds and runs the scene editor on top of Dranonor.BaseApp through its override hooks.
 * SetupSingleton attaches the orbit camera, creates helper managers under the "Singleton" object,
 * and registers command types and script bundles by name. RegisterStates registers the editing
 * states. SetupGUI adds the panels, fills the catalog from bundleLibJsonData, animates the panels
 * in and then shrinks the camera viewport. SetupScene either creates an empty world or loads the
 * JSON scene through SceneLoader, and SetupComplete picks the first level and turns on events,
 * autosave and scripts. The remaining overrides mostly forward BaseApp requests to panel
 * singletons, and some of them guard against a missing instance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DragIcon = QuameLor.DragIcon;
using Dranonor;
using LitJson;
using GallaTo;

namespace GallaTo
{

    /// <summary>
    /// Editor application. Catalog clicks are turned into StateManager state changes by bundle
    /// type, and the camera viewport is kept to the screen area left of the catalog and below the
    /// main panel. Per-frame work runs in UpdateFrame: keyboard shortcuts and camera offset
    /// movement.
    /// </summary>
    public class EditApp : Dranonor.BaseApp
    {
        Vector3 movSpeed = new Vector3(2f, 2f, 2f);
        /// <summary>
        /// Reused vector holding this frame's camera move offset. HelpSaveSceneToLog resets it
        /// every frame, and only a non-zero value reaches UpdateMove.
        /// </summary>
        Vector3 moveOffset = new Vector3(1f, 1f, 1f);
        /// <summary>
        /// Set only by BaseMapHide when it closes a base-map panel that was enabled. BaseMapShow
        /// reopens the panel only while this is true and then clears it, so a panel that was
        /// already closed before hiding stays closed.
        /// </summary>
        bool baseMapSaveInitIsShown = false;

        /// <summary>
        /// Coroutine that builds the whole GUI. It also wires catalog events, fills the catalog,
        /// plays the slide and fade timeline, and only after that starts driving the camera
        /// viewport.
        /// </summary>
        override protected IEnumerator SetupGUI()
        {
            ShowProgress(GetStepInfo(StepInfo.INIT_GUI));

            // Lets a fixed update pass after the progress text is set and before the heavy GUI
            // creation starts.
            yield return new WaitForFixedUpdate();

            InitBaseGUI();

            Dranonor.GUIManager guiManager = Dranonor.GUIManager.Instance;

            // AddUI loads prefabs by resource path. The language-suffixed prefabs are added
            // further down, once the suffix is known.
            guiManager.AddUI("uGUI/MiniMenu/Prefabs/PopupMenuPanel");
            guiManager.AddUI("uGUI/import/ImportPanel_cn");

            // Depths are relative to TopDepth. The main and save panels sit at TopDepth, most side
            // panels one below it, and SimpleHandle one above.
            guiManager.AddPanel<MainPanel>().Depth = Dranonor.GUIPanel.TopDepth;
            guiManager.AddPanel<FuncTabPanel>().Depth = Dranonor.GUIPanel.TopDepth - 1;

            guiManager.AddPanel<CatalogPanel>().Depth = Dranonor.GUIPanel.TopDepth - 1;

            // Handlers are attached before the catalog is filled. A click dispatches to an editing
            // state, a family change hides the drag icon, and a delete only logs.
            CatalogPanel.Instance.ClickSpecies += new CatalogPanel.SpeciesEevntHandler(CatalogClickCallback);
            CatalogPanel.Instance.SelectFamily += new CatalogPanel.SelectFamilyEevntHandler(CatalgoFimalyChange);
            CatalogPanel.Instance.DeleteSpecies += new CatalogPanel.SpeciesEevntHandler(CatalogDeleteCallback);
            // CatalgoFimalyChange later reaches this component through DragIcon.Instance.
            CatalogPanel.Instance.gameObject.AddComponent<DragIcon>();
            // Relies on the CatalogPanel instance created just above and on bundleLibJsonData
            // already being loaded by the base class.
            SetupCatalogPanelFromJson();

            guiManager.AddPanel<SettingPanel>();
            // The settings panel exists but starts disabled. SettingPanelShow and
            // SettingPanelGetShowState toggle and read this enabled flag.
            SettingPanel.Instance.enabled = false;

            guiManager.AddPanel<LevelPanel>();

            guiManager.AddPanel<PlanPanel>();
            PlanPanel.Instance.enabled = false;

            guiManager.AddPanel<UndoPanel>();

            guiManager.AddPanel<SimpleHandle>().Depth = Dranonor.GUIPanel.TopDepth + 1;

            guiManager.AddPanel<Dranonor.ToolBoxPanel>();

            // Starts disabled. CalculateWorkViewport switches to a full-screen viewport while this
            // panel is enabled.
            guiManager.AddPanel<Dranonor.PrintScreenPanel>().enabled = false;

            // Only one of the two save panel types is added. That is why SetSavePanelEnable,
            // GetSavePanelEnable and GetSavePanelHeight check both instances.
            if (true == UserInfo.enablePrivateSave)
                guiManager.AddPanel<SavePanelUdcb>().Depth = Dranonor.GUIPanel.TopDepth;
            else
                guiManager.AddPanel<SavePanel>().Depth = Dranonor.GUIPanel.TopDepth;

            guiManager.AddPanel<Dranonor.AlignPanel>();
            guiManager.AddPanel<MaterialPanel>().Depth = Dranonor.GUIPanel.TopDepth - 1;
            guiManager.AddPanel<PropPanel>().Depth = Dranonor.GUIPanel.TopDepth - 1;
            guiManager.AddPanel<ExportPanel>().enabled = false;

            //ExportPanel
            ExportPanel.Instance.Depth = Dranonor.GUIPanel.TopDepth - 1;

            //FacadesToggle
            GameObject objFacadesToggle = new GameObject("FacadesToggle");
            // The facade toggle is parented under the panel root and starts disabled.
            objFacadesToggle.transform.parent = guiManager.PanelRoot.transform;
            Dranonor.FacadesToggle ftActive = objFacadesToggle.AddComponent<Dranonor.FacadesToggle>();
            ftActive.enabled = false;

            guiManager.AddPanel<Dranonor.SearchPage>().Depth = Dranonor.GUIPanel.TopDepth - 1;
            // The search page is created hidden. RecalculateRect runs once after the last
            // AddPanel, so the layout includes every panel above.
            Dranonor.SearchPage.Instance.Show(false);
            guiManager.RecalculateRect();

            // The script console hangs off the GUIManager object rather than the panel root.
            GameObject objScriptCon = new GameObject("ScriptConsole");
            objScriptCon.transform.parent = Dranonor.GUIManager.Instance.transform;
            objScriptCon.AddComponent<Dranonor.ScriptConsole>();

            // Only English gets a suffix. For example, with language "en" the path becomes
            // "uGUI/Prefabs/BaseMapPanel_en", and any other language loads the unsuffixed prefab.
            string lang = Language.language.Equals("en") ? "_en" : string.Empty;

            guiManager.AddUI("uGUI/Prefabs/PlanSettingPanel" + lang);

            guiManager.AddUI("uGUI/Prefabs/BaseMapPanel" + lang);
            // Loaded inactive. LoadBaseMap, BaseMapShow and BaseMapHide work with this instance
            // later.
            BaseMapPanel.Instance.gameObject.SetActive(false);

            guiManager.AddUI("uGUI/Prefabs/ExportDcvPanel" + lang);
            // Also starts inactive. ExportPanelShow and ExportPanelType open and configure it on
            // request.
            ExportDcvPanel.Instance.gameObject.SetActive(false);

            guiManager.AddUI("uGUI/Prefabs/AutoSavePanel" + lang);

            guiManager.AddUI("uGUI/MiniMenu/Prefabs/BillboardCanvas1" + lang);

            // TransformObject may not exist in this scene, so Setup runs only when an instance is
            // present.
            if (Dranonor.TransformObject.Instance != null)
            {
                Dranonor.TransformObject.Instance.Setup();
            }

            // Animation timeline. delayTime is when the next group starts and delayTimeFull is
            // when everything has finished.
            float durationTime = 1.0f;
            float delayTime = 0f;
            float delayTimeFull = 0f;
            MainPanel.Instance.SlideIn(Dranonor.GUIPanel.SlideDir.TopBottom, 0f, durationTime, delayTime);
            // The second group starts halfway through the main panel's 1 s slide. After this,
            // delayTime is 0.5 and delayTimeFull is 1.0.
            delayTime += durationTime * 0.5f;
            delayTimeFull += durationTime;


            // Level, catalog and toolbox slide in from t = 0.5 s for 1 s each, so they finish at
            // 1.5 s.
            LevelPanel.Instance.SlideIn(Dranonor.GUIPanel.SlideDir.LeftRight, 0f, durationTime, delayTime);
            CatalogPanel.Instance.SlideIn(Dranonor.GUIPanel.SlideDir.RightLeft, 0f, durationTime, delayTime);
            Dranonor.ToolBoxPanel.Instance.SlideIn(Dranonor.GUIPanel.SlideDir.LeftRight, 0f, durationTime, delayTime);

            durationTime = 0.5f;
            // The fades start at 0.5 + 0.5 = 1.0 s and last 0.5 s, so they also end at 1.5 s.
            delayTime += durationTime;

            UndoPanel.Instance.FadeIn(0f, durationTime, delayTime);
            Dranonor.Switch3DPanel.Instance.FadeIn(0f, durationTime, delayTime);

            // delayTimeFull becomes 1.0 + 0.5 = 1.5 s, which matches the latest end time of both
            // groups.
            delayTimeFull += durationTime;

            // Waits for the whole entry animation before the camera viewport starts changing.
            yield return new WaitForSeconds(delayTimeFull);

            // From now on, every screen change snaps the camera to the freshly computed work area,
            // without animation.
            Dranonor.GUIManager.Instance.OnScreenChanged += delegate
            {
                Camera.main.pixelRect = CalculateWorkViewport();
            };

            // Runs once here to animate the first shrink from the current camera rect to the work
            // area.
            StartCoroutine(ScaleEditingViewport());

            yield return new WaitForFixedUpdate();
        }



        /// <summary>
        /// Returns the camera pixel rect for editing: the area left of the catalog and below the
        /// main panel, anchored at the origin. For example, on 1920x1080 with a 300-pixel catalog
        /// and a 60-pixel main panel it gives 1621x1025. Both sizes return 0 when their panel is
        /// missing, and the catalog width is also 0 when that panel is disabled.
        /// </summary>
        Rect CalculateWorkViewport()
        {
            int thatViewportWidth = Screen.width - GetCatalogPanelWidth() + 1;
            int thatViewportHeight = Screen.height - GetMainPanelHeight() + 5;

            Rect thatWorkViewPort = new Rect(0, 0, thatViewportWidth, thatViewportHeight);

            // While a print-screen or save panel is enabled, the camera gets the whole screen
            // instead.
            if ((PrintScreenPanel.Instance && PrintScreenPanel.Instance.enabled == true)
            || (SavePanel.Instance && SavePanel.Instance.enabled == true))
            {
                thatWorkViewPort = new Rect(0, 0, Screen.width, Screen.height);
            }
            return thatWorkViewPort;
        }

        /// <summary>
        /// Interpolates the camera rect size from its current value to the work viewport. The
        /// position stays at (0, 0).
        /// </summary>
        protected IEnumerator ScaleEditingViewport()
        {
            Rect sourceRect = Camera.main.pixelRect;
            Rect workViewport = CalculateWorkViewport();

            // Only width and height are animated. The rect starts at (0, 0) whatever the source
            // position was.
            Rect currentRect = new Rect(0, 0, sourceRect.width, sourceRect.height);

            float t = 0f;
            while (t < 1f)
            {
                currentRect.width = Mathf.Lerp(sourceRect.width, workViewport.width, t);
                currentRect.height = Mathf.Lerp(sourceRect.height, workViewport.height, t);
                Camera.main.pixelRect = currentRect;

                // t grows by 2 per second, so the animation takes about 0.5 s. At 60 fps that is
                // roughly 30 steps of 0.033.
                t += 2f * Time.deltaTime;
                yield return new WaitForEndOfFrame();
            }

            // The loop stops with t just under or over 1, so the final rect is set exactly here.
            // The target was computed once at the start, and a screen change during the animation
            // is handled by the OnScreenChanged handler.
            Camera.main.pixelRect = workViewport;

        }


        /// <summary>
        /// Creates the non-GUI singletons. The camera components come first, then base setup, then
        /// managers parented under the "Singleton" object, command and script registrations, and
        /// the object factory.
        /// </summary>
        override protected void SetupSingleton()
        {
            GameObject mainCameraObj = GameObject.Find("Main Camera");
            if (mainCameraObj == null)
            {
                Debug.Log("Main Camera Not found");
            }
            // OrbitCamera orbits a target transform. An existing "Main Camera Target" object is
            // reused, or a new empty one is created.
            Dranonor.OrbitCamera orbitCamera = mainCameraObj.AddComponent<Dranonor.OrbitCamera>();
            GameObject mainCameraTarget = GameObject.Find("Main Camera Target");
            if (mainCameraTarget == null)
            {
                mainCameraTarget = new GameObject("Main Camera Target");
            }
            orbitCamera.target = mainCameraTarget.transform;

            mainCameraObj.AddComponent<Dranonor.AlignLine>();

            base.SetupSingleton();

            // Every manager object below is parented to this object, which is looked up by name
            // after base.SetupSingleton has run.
            GameObject singleton = GameObject.Find("Singleton");
            GameObject obj = null;

            Dranonor.SelectEffectManager.Instance = new Dranonor.SelectEffectManager();

            // Selection highlighting uses the highlight effect manager as the default.
            Dranonor.SelectEffectManager._setting.SetDefualtEffectManager(new Dranonor.HighlightSelectEffectManager());

           
            //file saving
            if (UserInfo.enableAutoSave)
            {
                // The autosave manager is created disabled. SetupComplete enables it after the
                // scene is built, so no autosave runs while the scene is still loading.
                obj = new GameObject("AutoSaveManager");
                obj.transform.parent = singleton.transform;
                obj.AddComponent<AutoSaveManager>();

                if (AutoSaveManager.Instance)
                {
                    AutoSaveManager.Instance.enabled = false;
                }
            }


            //ClipBoard
            obj = new GameObject("ClipBoard");
            obj.transform.parent = singleton.transform;
            obj.AddComponent<Dranonor.ClipBoard>();

            //Statistics

            obj = new GameObject("Statistics");
            obj.transform.parent = singleton.transform;
            Dranonor.StatisticsManager sm = obj.AddComponent<Dranonor.StatisticsManager>();

            // Statistics stay hidden during loading. SetupComplete finds this object by its name
            // "Statistics" and sets show to true.
            sm.show = false;

            obj = new GameObject("SkyBoxManager");
            obj.transform.parent = singleton.transform;
            obj.AddComponent<SkyBoxManager>();

            obj = new GameObject("Ground");
            obj.transform.parent = singleton.transform;
            Dranonor.Ground ground = obj.AddComponent<Dranonor.Ground>();
            // The ground sits 0.01 units below y = 0. Its material is loaded from Resources with
            // an as-cast, so a missing or non-material asset gives null.
            ground.transform.position = new Vector3(0, -0.01f, 0);
            ground.GetComponent<Renderer>().material = Resources.Load("Materials/Ground1") as Material;

            obj = new GameObject("BillboardManager");
            obj.transform.parent = singleton.transform;
            obj.AddComponent<Dranonor.BillboardManager>();

            obj = new GameObject("ExportToMax");
            obj.transform.parent = singleton.transform;
            obj.AddComponent<ExportToMax>();

            obj = new GameObject("EditSceneLoader");
            obj.transform.parent = singleton.transform;
            obj.AddComponent<EditSceneLoader>();

            // For this user type the editor starts inside. SetupScene then creates a building
            // instead of a person, and SetupComplete may open the first floor plan.
            if (UserInfo.stype == "udcb_en")
            {
                Dranonor.SceneLoader.FirstInside = true;
            }


            obj = new GameObject("Webwork");
            obj.transform.parent = singleton.transform;
            obj.AddComponent<Dranonor.WebWork>();


            obj = new GameObject("ShortcutKeyManager");
            obj.transform.parent = singleton.transform;
            obj.AddComponent<ShortcutKeyManager>();

            obj = new GameObject("HotKey");
            obj.transform.parent = singleton.transform;
            obj.AddComponent<HotKey>();

            obj = new GameObject("BillboardManager");
            obj.transform.parent = singleton.transform;
            obj.AddComponent<Dranonor.BillboardManager>();

            obj = new GameObject("MeasureTool");
            obj.transform.parent = singleton.transform;
            obj.AddComponent<Dranonor.MeasureTool>();

            //Command
            Dranonor.CommandManager.Instance.RegisterCommandType("CreatePlacemark", typeof(Dranonor.CmdCreatePlacemark));
            Dranonor.CommandManager.Instance.RegisterCommandType("DestroyPlacemark", typeof(Dranonor.CmdDestroyPlacemark));
            Dranonor.CommandManager.Instance.RegisterCommandType("CreatePlacemarkTemplate", typeof(Dranonor.CmdCreatePlacemarkTemplate));
            Dranonor.CommandManager.Instance.RegisterCommandType("CopyPlacemarkTemplate", typeof(Dranonor.CmdCopyPlacemarkTemplate));
            Dranonor.CommandManager.Instance.RegisterCommandType("DestroyPlacemarkTemplate", typeof(Dranonor.CmdDestroyPlacemarkTemplate));
            Dranonor.CommandManager.Instance.RegisterCommandType("SetPlacemarkTemplateConfig", typeof(Dranonor.CmdSetPlacemarkTemplateConfig));
            Dranonor.CommandManager.Instance.RegisterCommandType("SetPlacemarkProperty", typeof(Dranonor.CmdSetPlacemarkProperty));
            Dranonor.CommandManager.Instance.RegisterCommandType("CreateTimerObject", typeof(Dranonor.CmdCreateTimerObject));

            Dranonor.CommandManager.Instance.RegisterCommandType("CreateLayerPanel", typeof(Dranonor.CmdCreateLayerPanel));
            Dranonor.CommandManager.Instance.RegisterCommandType("DestroyLayerPanel", typeof(Dranonor.CmdDestroyLayerPanel));
            Dranonor.CommandManager.Instance.RegisterCommandType("ChangeLayerPanelItems", typeof(Dranonor.CmdChangeLayerPanelItems));
            Dranonor.CommandManager.Instance.RegisterCommandType("ShowHideLayerPanel", typeof(Dranonor.CmdShowHideLayerPanel));

            Dranonor.CommandManager.Instance.RegisterCommandType("ExecuteHtmlInterface", typeof(Dranonor.CmdExecuteHtmlInterface));

            Dranonor.CommandManager.Instance.RegisterCommandType("ExeCheckBoolean", typeof(Dranonor.CmdExeCheckBoolean));
            Dranonor.CommandManager.Instance.RegisterCommandType("CheckBoolean", typeof(Dranonor.CmdCheckBoolean));

            Dranonor.CommandManager.Instance.RegisterCommandType("Tail", typeof(Dranonor.CmdTail));

            Dranonor.CommandManager.Instance.RegisterCommandType("DestroyTail", typeof(Dranonor.CmdDestroyTail));

            Dranonor.CommandManager.Instance.RegisterCommandType("ScreenshotToBuffer", typeof(Dranonor.CmdScreenshotToBuffer));

            Dranonor.CommandManager.Instance.RegisterCommandType("HideLevelPanel", typeof(Dranonor.CmdHideLevelPanel));

            Dranonor.CommandManager.Instance.RegisterCommandType("EnableRectangleSelect", typeof(Dranonor.CmdEnableRectangleSelect));
            Dranonor.CommandManager.Instance.RegisterCommandType("EnalbeCheckRectangleUpdate", typeof(Dranonor.CmdEnalbeCheckRectangleUpdate));
            Dranonor.CommandManager.Instance.RegisterCommandType("RemoveFromCandidate", typeof(Dranonor.CmdRemoveFromCandidate));
            Dranonor.CommandManager.Instance.RegisterCommandType("GetSelection", typeof(Dranonor.CmdGetSelection));
            Dranonor.CommandManager.Instance.RegisterCommandType("ChangeObjectLevel", typeof(Dranonor.CmdChangeObjectLevel));

            Dranonor.CommandManager.Instance.RegisterCommandType("CameraFlyToBest", typeof(Dranonor.CmdCameraFlyToBest));

            // The factory used for object creation is replaced with the unqualified ObjectFactory
            // type resolved in this file.
            Dranonor.ObjectFactory.Instance = new ObjectFactory();

            // Script bundles keyed by name. Dictionary.Add would throw on a repeated key, and the
            // five keys here are distinct. The two ocean names get separate instances of the same
            // bundle type.
            Dictionary<string, Dranonor.ScriptBundle> dic = new Dictionary<string, Dranonor.ScriptBundle>();
            dic.Add("StandardWaterAdvance", new Dranonor.WaterAdvanceScriptBundle());
            dic.Add("StandardWaterBase", new Dranonor.WaterBaseScriptBundle());
            dic.Add("DCG Ocean1",new Dranonor.OceanScriptBundle());
            dic.Add("DCG Ocean2", new Dranonor.OceanScriptBundle());
            dic.Add("River", new Dranonor.RiverScriptBundle());
            Dranonor.ScriptBunldeLib.Init(dic);
        }

        /// <summary>
        /// Registers each editing state by type. CatalogClickCallback and the shortcuts switch
        /// between states with StateManager.ChangeState using string names.
        /// </summary>
        override protected void RegisterStates()
        {
            Dranonor.StateManager.Instance.RegisterState<CreateDoorOrWinState>();
            Dranonor.StateManager.Instance.RegisterState<DelWallState>();
            Dranonor.StateManager.Instance.RegisterState<EditDoorOrWinState>();
            Dranonor.StateManager.Instance.RegisterState<InsertCornerState>();
            Dranonor.StateManager.Instance.RegisterState<DrawRectWallState>();
            Dranonor.StateManager.Instance.RegisterState<DrawNormalWallState>();
            Dranonor.StateManager.Instance.RegisterState<MoveRouteState>();
            Dranonor.StateManager.Instance.RegisterState<MoveRoutePointState>();
            Dranonor.StateManager.Instance.RegisterState<DragPlacementState>();
            Dranonor.StateManager.Instance.RegisterState<AbsorbState>();
            Dranonor.StateManager.Instance.RegisterState<Dranonor.MeasureState>();
            Dranonor.StateManager.Instance.RegisterState<Dranonor.MeasureModifyState>();
            Dranonor.StateManager.Instance.RegisterState<FillWallState>();
            Dranonor.StateManager.Instance.RegisterState<FillRouteState>();
            Dranonor.StateManager.Instance.RegisterState<FillPipeLineState>();
            Dranonor.StateManager.Instance.RegisterState<DragTextState>();
            Dranonor.StateManager.Instance.RegisterState<MoveText3DState>();
            Dranonor.StateManager.Instance.RegisterState<DrawRouteState>();
            Dranonor.StateManager.Instance.RegisterState<DrawPipeLineState>();
            Dranonor.StateManager.Instance.RegisterState<DrawLeakWaterLineState>();
            Dranonor.StateManager.Instance.RegisterState<MovePlacementState>();
            Dranonor.StateManager.Instance.RegisterState<BatchObjectState>();
            Dranonor.StateManager.Instance.RegisterState<Dranonor.SelectState>();
            Dranonor.StateManager.Instance.RegisterState<CreateBuildingState>();
            Dranonor.StateManager.Instance.RegisterState<global::PrintScreenState>();
            Dranonor.StateManager.Instance.RegisterState<ChangeTextureState>();
            Dranonor.StateManager.Instance.RegisterState<SetMapInfoState>();
            Dranonor.StateManager.Instance.RegisterState<Dranonor.EditWayPointState>();
            Dranonor.StateManager.Instance.RegisterState<global::SelectFacadeState>();
            Dranonor.StateManager.Instance.RegisterState<Dranonor.EditPointState>();
            Dranonor.StateManager.Instance.RegisterState<FillWallAndFloorState>();
            Dranonor.StateManager.Instance.RegisterState<SelectMoveWallIconState>();
            Dranonor.StateManager.Instance.RegisterState<MoveWallByIconState>();
            Dranonor.StateManager.Instance.RegisterState<NewMoveWallByIconState>();
            Dranonor.StateManager.Instance.RegisterState<MoveCornerByIconState>();
            Dranonor.StateManager.Instance.RegisterState<NewMoveCornerByIconState>();
            Dranonor.StateManager.Instance.RegisterState<SelectMoveCornerIconState>();
            Dranonor.StateManager.Instance.RegisterState<DragFacadeState>();
            Dranonor.StateManager.Instance.RegisterState<DrawCurveLineState>();
            Dranonor.StateManager.Instance.RegisterState<MoveCurveLinePointState>();
            Dranonor.StateManager.Instance.RegisterState<MoveCurveLineState>();
            Dranonor.StateManager.Instance.RegisterState<NewMoveMultiCornerByIconState>();
            Dranonor.StateManager.Instance.RegisterState<SelectMoveMultiCornerIconState>();
            Dranonor.StateManager.Instance.RegisterState<DrawArrowLineState>();
            Dranonor.StateManager.Instance.RegisterState<DrawArrowDataLineState>();
            Dranonor.StateManager.Instance.RegisterState<MultiSelectWallState>();
            Dranonor.StateManager.Instance.RegisterState<Dranonor.ScreenshotMapState>();
        }

        /// <summary>
        /// Builds the initial scene. An empty SceneData.jsonString gives a fresh world, and
        /// anything else is loaded in three awaited stages.
        /// </summary>
        override protected IEnumerator SetupScene()
        {
            // Materials are initialised before either path, because both the new-world objects and
            // loaded scenes are built after this.
            Dranonor.MatManager.Instance.InitResource();


            if (String.IsNullOrEmpty(SceneData.jsonString))
            {
                CreateEmptyWorld();
                // A person is placed only when the editor does not start inside and auto-creation
                // is enabled. In every other case, including FirstInside being true, a default
                // building is created.
                if (false == SceneLoader.FirstInside && UserInfo.enableAutoCreatePeople)
                {
                    CreatePeople();
                }
                else
                {
                    CreateBuilding();
                }
            }
            else
            {
                // Each stage is awaited in turn. Bundles are downloaded, then the JSON is parsed,
                // then the scene is built, and each stage updates the progress text first.
                ShowProgress(GetStepInfo(Dranonor.BaseApp.StepInfo.WAIT_SCENEBUNDLES_DOWNLOAD));
                yield return StartCoroutine(Dranonor.SceneLoader.Instance.InitSceneBundleForCombine());

                ShowProgress(GetStepInfo(Dranonor.BaseApp.StepInfo.LOAD_SCENE));
                yield return StartCoroutine(Dranonor.SceneLoader.Instance.DelayLoadJson());

                ShowProgress(GetStepInfo(Dranonor.BaseApp.StepInfo.BUILD_SCENE));
                yield return StartCoroutine(Dranonor.SceneLoader.Instance.DelayBuild());
            }
        }

        /// <summary>
        /// Runs the base clear, then destroys the autosave panel and clipboard components. Destroy
        /// given a component removes that component, not its GameObject.
        /// </summary>
        override public void Clear()
        {
            base.Clear();
            GameObject.Destroy(AutoSavePanel.Instance);
            GameObject.Destroy(Dranonor.ClipBoard.Instance);
        }

        /// <summary>
        /// Creates the World object with no parent and builds it. It then publishes it through
        /// World.current and its plan through FloorPlan.current, which CreatePeople and
        /// CreateBuilding read.
        /// </summary>
        public void CreateEmptyWorld()
        {

            string worldId = Dranonor.ObjectManager.Instance.GenObjectID();
            World world = Dranonor.ObjectManager.Instance.CreateObject<World>(worldId, null);
            world.Build();

            Dranonor.World.current = world;
            Dranonor.FloorPlan.current = world.plan;
        }

        public void CreatePeople()
        {
            // Looks up the person bundle by a fixed id. If the library lacks it, a log is written
            // and nothing is created.
            Dranonor.BundleObj bundleObj = Dranonor.BundleLibrary.Instance.FindBundleObj("59C64077035C4DDAA7E4544E4B9E50DD");
            if (bundleObj == null)
            {
                Debug.Log("Can't found People bundle to create center People");
                return;
            }

            string placeId = Dranonor.ObjectManager.Instance.GenObjectID();
            // The placement is created under FloorPlan.current and reparented to
            // World.current.plan. Right after CreateEmptyWorld, these are the same plan.
            Dranonor.Placement placement = Dranonor.ObjectManager.Instance.CreateObject<Dranonor.Placement>(placeId, Dranonor.FloorPlan.current);
            placement.ParentObject = Dranonor.World.current.plan;
            placement.UserID = "object01";

            Vector3 posLocation = Vector3.zero;
            // Placed at the world origin, turned 180 degrees about the vertical axis, with user id
            // "object01".
            Quaternion rotate = Quaternion.AngleAxis(180f, Vector3.up);
            placement.BuildParam("People", bundleObj.id, posLocation, rotate);
        }

        /// <summary>
        /// Creates a default 64 x 20 x 40 building under the current world and makes it
        /// Building.current. It then adds one floor plan at height 0, and both names come from
        /// Language.get.
        /// </summary>
        void CreateBuilding()
        {
            Vector3 bs = new Vector3(64f, 20f, 40f);
            string bId = Dranonor.ObjectManager.Instance.GenObjectID();
            Building bObj = Dranonor.ObjectManager.Instance.CreateObject<Building>(bId, Dranonor.World.current);
            bObj.BuildParam(Language.get("主建筑"), bs);
            Dranonor.Building.current = bObj;

            string fId = Dranonor.ObjectManager.Instance.GenObjectID();
            FloorPlan fl = Dranonor.ObjectManager.Instance.CreateObject<FloorPlan>(fId, bObj);
            fl.BuildParam(Language.get("一层"), 0f);
            
        }

        /// <summary>
        /// Finishes start-up. It turns on object events and autosave, picks the first level, clears
        /// the dirty flag, notifies the host page, shows statistics, optionally connects the socket
        /// client and loads scripts.
        /// </summary>
        override protected IEnumerator SetupComplete()
        {
            ShowProgress(GetStepInfo(Dranonor.BaseApp.StepInfo.COMPELETE));

            Dranonor.ObjectManager.Instance.enableFireEvent = true;

            // Camera move input starts off. The Shift+U+J shortcut in HelpSaveSceneToLog toggles
            // it.
            Dranonor.OrbitCamera.Instance.enableMoveInput = false;

            if (AutoSaveManager.Instance)
            {
                AutoSaveManager.Instance.enabled = true;
            }

            // Entering a building or loading from OBLAREN always starts inside. This also covers
            // scenes loaded from JSON.
            if (SceneLoader.EnterBuilding || SceneLoader.LoadFromOBLAREN)
            {
                SceneLoader.FirstInside = true;
            }

            // Starts at world level. It goes straight to the first floor plan only when starting
            // inside and the world has exactly one building with at least one plan, so two
            // buildings, or one with no plans, stay at world level.
            Dranonor.BaseObject firstObj = Dranonor.World.current;
            if (SceneLoader.FirstInside && World.current.buildingList.Count == 1)
            {
                Dranonor.Building building = World.current.buildingList[0];
                if (building.planList.Count != 0)
                {
                    firstObj = building.planList[0];
                }
            }

            Dranonor.LevelManager lMgr = Dranonor.LevelManager.Instance;
            // Level indices map to level handlers: 0 world, 1 building, 2 floor plan, 14 room. The
            // table is set before ChangeObjLevel so the first level change can use it.
            Dictionary<int, Dranonor.ObjLevel> dic = new Dictionary<int, Dranonor.ObjLevel>();
            dic.Add(0, new WorldLevel());
            dic.Add(1, new BuildingLevel());
            dic.Add(2, new FloorPlanLevel());
            dic.Add(14, new RoomLevel());
            lMgr.LevelDic = dic;
            Dranonor.LevelManager.Instance.ChangeObjLevel(firstObj);
            
            // Cleared after all setup work, so the freshly built or loaded scene starts out
            // unmodified.
            Dranonor.CommandManager.Instance.DirtyScene = false;

            inited = true;

            // Calls the page function "uModel.externalInterface" with "EVENT" and "LoadComplete"
            // to tell the hosting page that loading has finished.
            Application.ExternalCall("uModel.externalInterface", "EVENT", "LoadComplete");

            GameObject smObj = GameObject.Find("Statistics");
            Dranonor.StatisticsManager sm = smObj.GetComponent<Dranonor.StatisticsManager>();
            sm.show = true;

            // The socket client exists only for this client mode. SocketClientSend relies on
            // SocketClient.Instance, which is only touched here. Received messages are only
            // logged.
            if (UserInfo.mmdClient)
            {
                SocketClient sc = new SocketClient();
                SocketClient.Instance.Connect();
                SocketClient.Instance.onMessageReceive += OnSocketClientMessageReceive;
            }

            // Assemblies are pushed before any script loads, so scripts can use Dranonor and
            // Vectrosity types.
            ScriptManager.GetInstance().GetScript().PushAssembly(typeof(Dranonor.BaseApp).Assembly);
            ScriptManager.GetInstance().GetScript().PushAssembly(typeof(Vectrosity.VectorLine).Assembly);
            // The default script file loads synchronously. The web config scripts load in a
            // separate coroutine that is not awaited.
            ScriptManager.GetInstance().LoadDefaultFile();
            StartCoroutine(ScriptManager.GetInstance().LoadConfigScriptFilesInWeb());
            yield return new WaitForEndOfFrame();

            // stopWatch is stopped after the end-of-frame wait, and the elapsed milliseconds are
            // logged as total start-up time.
            stopWatch.Stop();
            Debug.Log("Time elapsed: " + stopWatch.ElapsedMilliseconds);
        }

        void OnSocketClientMessageReceive(JsonData msg)
        {
            Debug.Log("OnSocketClientMessageReceive: " + msg.ToString());
        }

        /// <summary>
        /// Runs the base per-frame work first, then the editor's shortcuts and camera offset
        /// handling.
        /// </summary>
        override protected void UpdateFrame()
        {
            base.UpdateFrame();
            HelpSaveSceneToLog();
        }

        /// <summary>
        /// Every shortcut needs Left Shift and U held. GetKeyDown on the third key is true only in
        /// the frame that key goes down, so holding the combination toggles once.
        /// </summary>
        void HelpSaveSceneToLog()
        {
            //shift + u + I
            if(Input.GetKey(KeyCode.LeftShift)
            && Input.GetKey(KeyCode.U)
            && Input.GetKeyDown(KeyCode.I))
            {
                // Toggles on the level panel's enabled flag. While it is enabled, the web UI and
                // ground are hidden, and otherwise both are shown again.
                if(LevelPanel.Instance && LevelPanel.Instance.enabled)
                {
                    WebWork.Instance.HideUI();
                    Dranonor.Ground.Instance.gameObject.SetActive(false);
                }
                else
                {
                    WebWork.Instance.ShowUI();
                    Dranonor.Ground.Instance.gameObject.SetActive(true);
                }
            }
            
            //shift + u + Y
            if(Input.GetKey(KeyCode.LeftShift)
            && Input.GetKey(KeyCode.U)
            && Input.GetKeyDown(KeyCode.Y))
            {
                // Switches the main camera between orthographic and perspective projection.
                Camera.main.orthographic = !Camera.main.orthographic;
            }
            
            //shift + u + J
            if(Input.GetKey(KeyCode.LeftShift)
            && Input.GetKey(KeyCode.U)
            && Input.GetKeyDown(KeyCode.J))
            {
                Dranonor.OrbitCamera.Instance.enableMoveInput = !Dranonor.OrbitCamera.Instance.enableMoveInput;
            }

            // Frame time is capped at 0.05 s, so a 0.2 s hitch is treated as 0.05 s.
            float elapsedTime = Time.deltaTime;
            if(elapsedTime > 0.05f)
            {
                elapsedTime = 0.05f;
            }

            moveOffset.Set(0, 0, 0);
            if (moveOffset != Vector3.zero)
            {
                UpdateMove(moveOffset.x, moveOffset.y, moveOffset.z, elapsedTime);
            }
        }

        /// <summary>
        /// Rotates the offset by the camera's rotation, so x, y and z move along the camera's own
        /// right, up and forward axes, then adds it to the camera position.
        /// </summary>
        void UpdateMove(float x, float y, float z, float frameTime)
        {
            Vector3 delta = new Vector3(x,y,z);
            Vector3 offset = Camera.main.transform.rotation * delta;
            Camera.main.transform.position += offset;
        }

        /// <summary>
        /// Fills the catalog from bundleLibJsonData and then adds built-in function entries. The
        /// JSON must contain "success" parsed as true. Otherwise the method returns before either
        /// part, leaving the catalog without these entries.
        /// </summary>
        void SetupCatalogPanelFromJson()
        {
            if(!bundleLibJsonData.Inst_Object.ContainsKey("success"))
            {
                UnityEngine.Debug.Log("json didnt contain success");
                return;
            }

            // bool.Parse accepts "True" and "false" in any case, and throws FormatException on any
            // other text.
            bool success = bool.Parse(bundleLibJsonData["success"].ToString());
            if (success == false)
            {
                Debug.Log("json don't ok");
                return;
            }

            JsonData data = bundleLibJsonData["data"];
            CatalogPanel.Instance.ModelUrl = Dranonor.BundleLibrary.Instance.BundleUrl;
            CatalogPanel.Instance.JpgUrl = Dranonor.BundleLibrary.Instance.TextureUrl;
            // Pass 0 reads data["industry"] and pass 1 reads data["custom"]. If there is no
            // "custom" key, the loop stops after the industry pass.
            for (int IsIndustryOrCustom = 0; IsIndustryOrCustom < 2; IsIndustryOrCustom++)
            {
                if (IsIndustryOrCustom == 1 && !data.ContainsKey("custom"))
                {
                    break;
                }

                JsonData dataArr = IsIndustryOrCustom == 0 ? data["industry"] : data["custom"];
                if (IsIndustryOrCustom == 1)
                {
                    // For this user type the custom pass is skipped entirely. For other types, a
                    // "custom" header entry is added first with a language-specific icon file
                    // name.
                    if (Dranonor.UserInfo.stype == "udcb_en")
                        continue;
                    string lang = Language.language == "cn" ? "ClsIcon_Custom.png" : "ClsIcon_Custom_en.png";
                    CatalogPanel.Instance.AddObject("custom", null, null, null, true, lang);
                }
                for (int i = 0; i < dataArr.Count; i++)
                {
                    JsonData indst = dataArr[i];
                    // Industry class names get a fixed suffix appended, while custom class names
                    // are used as given. The icon is optional and falls back to an empty string.
                    string clsName = indst["title"].ToString() + (IsIndustryOrCustom == 0 ? "行业" : string.Empty);
                    string iconPath = indst.ContainsKey("icon") ? indst["icon"].ToString() : string.Empty;
                    JsonData family = indst["children"];

                    bool isClass = false;
                    // A class with no children is still listed, with no family, item or id.
                    if (family.Count == 0)
                    {
                        CatalogPanel.Instance.AddObject(clsName, null, null, null, isClass, iconPath);
                        isClass = false;
                        continue;
                    }

                    for (int j = 0; j < family.Count; j++)
                    {
                        JsonData fam = family[j];
                        string famName = fam["title"].ToString();
                        // In English, one specific family title is shown as "Default Folder". All
                        // other titles are kept as they are.
                        if (Language.language == "en")
                        {
                            if (famName == "原贴图目录")
                            {
                                famName = "Default Folder";
                            }
                        }

                        JsonData spec = fam["children"];
                        // A family with no items is still listed as an empty family under its
                        // class.
                        if (spec.Count == 0)
                        {
                            CatalogPanel.Instance.AddObject(clsName, famName, null, null, isClass, iconPath);
                            isClass = false;
                            continue;
                        }
                        for (int k = 0; k < spec.Count; k++)
                        {
                            JsonData spe = spec[k];
                            string speName = spe["title"].ToString();
                            string speId = spe["id"].ToString();
                            string speType = spe["type"].ToString();
                            // Items of type "Floder" are subfolders. They are listed themselves,
                            // and then their own children are added as entries that carry both the
                            // subfolder's title and id and the child's id and title.
                            if (speType == "Floder")
                            {
                                string strShow = "show";
                                // A missing "show" key means visible. Only an explicit false hides
                                // the folder and all of its children.
                                if( spe.ContainsKey(strShow) && !bool.Parse(spe[strShow].ToString()))
                                {
                                    continue;
                                }
                                ClassInfo subFolder = new ClassInfo(clsName, famName, speName, speId, speName, speName, true);
                                CatalogPanel.Instance.AddObject(subFolder, isClass, iconPath);

                                JsonData subClassFamily = spe["children"];
                                if (subClassFamily.Count == 0)
                                {
                                    continue;
                                }

                                for (int subI = 0; subI < subClassFamily.Count; subI++)
                                {
                                    JsonData subClassFamilyItem = subClassFamily[subI];
                                    string _speId = subClassFamilyItem["id"].ToString();
                                    string _speName = subClassFamilyItem["title"].ToString();
                                    string _speType = subClassFamilyItem["type"].ToString();

                                    // "pay" is optional and defaults to false. Like "show", it is
                                    // parsed with bool.Parse.
                                    bool _pay = false;
                                    if (subClassFamilyItem.ContainsKey("pay"))
                                    {
                                        _pay = bool.Parse(subClassFamilyItem["pay"].ToString());
                                    }
                                    string strShow2 = "show";
                                    if( subClassFamilyItem.ContainsKey(strShow2) && !bool.Parse(subClassFamilyItem[strShow2].ToString()))
                                    {
                                        continue;
                                    }
                                    // Maps the catalog's type string to a BundleType. Any unlisted
                                    // string keeps the default Placement.
                                    Dranonor.BundleType _bundleType = Dranonor.BundleType.Placement;
                                    switch (_speType)
                                    {
                                        case "Placement":
                                            _bundleType = Dranonor.BundleType.Placement;
                                            break;
                                        case "Door":
                                            _bundleType = Dranonor.BundleType.Door;
                                            break;
                                        case "Window":
                                            _bundleType = Dranonor.BundleType.Window;
                                            break;
                                        case "WallPrefab":
                                            _bundleType = Dranonor.BundleType.WallPrefab;
                                            break;
                                        case "Texture":
                                            _bundleType = Dranonor.BundleType.Texture;
                                            break;
                                        case "VideoProbe":
                                            _bundleType = Dranonor.BundleType.VideoProbe;
                                            break;
                                        case "Building" :
                                            _bundleType = Dranonor.BundleType.Building;
                                            break;
                                        case "Custom" :
                                            _bundleType = Dranonor.BundleType.Custom;
                                            break;
                                    }
                                    Dranonor.BundleObj bundleObj = Dranonor.BundleLibrary.Instance.FindBundleObj(_speId);
                                    ClassInfo ci = new ClassInfo(clsName, famName, speName, _speId, speId, _speName, false);
                                    // The entry is flagged not ok when the bundle library's type
                                    // for this id differs from the type the catalog declares. For
                                    // example, a catalog "Door" whose library bundle is a Window.
                                    if (bundleObj.type != _bundleType)
                                    {
                                        ci.ok = false;
                                    }
                                    if (_pay == true)
                                    {
                                        ci.pay = true;
                                    }
                                    CatalogPanel.Instance.AddObject(ci, false, iconPath);
                                }
                                isClass = false;
                            }
                            else
                            {
                                // Ordinary item entries follow the same rules as subfolder
                                // children: optional pay, optional show, and a type check against
                                // the bundle library.
                                bool pay = false;
                                if (spe.ContainsKey("pay"))
                                {
                                    pay = bool.Parse(spe["pay"].ToString());
                                }
                                string strShow3 = "show";
                                if( spe.ContainsKey(strShow3) && !bool.Parse(spe[strShow3].ToString()))
                                {
                                    continue;
                                }
                                Dranonor.BundleType bundleType = Dranonor.BundleType.Placement;
                                switch (speType)
                                {
                                    case "Placement":
                                        bundleType = Dranonor.BundleType.Placement;
                                        break;
                                    case "Door":
                                        bundleType = Dranonor.BundleType.Door;
                                        break;
                                    case "Window":
                                        bundleType = Dranonor.BundleType.Window;
                                        break;
                                    case "WallPrefab":
                                        bundleType = Dranonor.BundleType.WallPrefab;
                                        break;
                                    case "Texture":
                                        bundleType = Dranonor.BundleType.Texture;
                                        break;
                                    case "VideoProbe":
                                        bundleType = Dranonor.BundleType.VideoProbe;
                                        break;
                                    case "Building" :
                                        bundleType = Dranonor.BundleType.Building;
                                        break;
                                    case "Custom" :
                                        bundleType = Dranonor.BundleType.Custom;
                                        break;
                                }

                                Dranonor.BundleObj bundleObj = Dranonor.BundleLibrary.Instance.FindBundleObj(speId);
                                ClassInfo ci = new ClassInfo(clsName, famName, speName, speId);
                                if (bundleObj.type != bundleType)
                                {
                                    ci.ok = false;
                                }
                                if (pay == true)
                                {
                                    ci.pay = true;
                                }
                                CatalogPanel.Instance.AddObject(ci, isClass, iconPath);
                                isClass = false;
                            }
                        }
                    }
                }
            }

            // English with user type "udcb" gets no built-in function entries.
            if (Language.language == "en" && "udcb" == Dranonor.UserInfo.stype)
            {
                return;
            }

            // The route entries are built in code with icons from Resources at
            // "GUI/CatalogCustom/<id>". Each appears in the catalog only when AddBundleObj returns
            // true.
            string[] routeIds = { "RedRoute", "BlueRoute", "GreenRoute" };
            string[] routeTitles = { Language.get("红色线路"), Language.get("蓝色线路"), Language.get("绿色线路") };

            for (int i = 0; i < routeIds.Length; i++)
            {
                Dranonor.BundleObj route = new Dranonor.BundleObj();
                route.id = routeIds[i];
                route.title = routeTitles[i];
                route.type = Dranonor.BundleType.Route;
                route.icon = Resources.Load<Texture2D>("GUI/CatalogCustom/" + route.id);
                if (Dranonor.BundleLibrary.Instance.AddBundleObj(route))
                {
                    CatalogPanel.Instance.AddObject(Language.get("Function"), Language.get("线路"), route.title, route.id, false, null);
                }
            }

            // Pipeline shapes follow the same pattern under their own family in the "Function"
            // class.
            string[] pipeLineIds = { "CirclePipeLine", "TrianglePipeLine", "SquarePipeLine" };
            string[] pipeLineTitles = { Language.get("圆形"), Language.get("三角形"), Language.get("正方形") };
            for (int i = 0; i < pipeLineIds.Length; i++)
            {
                Dranonor.BundleObj pipeLineBundle = new Dranonor.BundleObj();
                pipeLineBundle.id = pipeLineIds[i];
                pipeLineBundle.title = pipeLineTitles[i];
                pipeLineBundle.type = Dranonor.BundleType.PipeLine;
                pipeLineBundle.icon = Resources.Load<Texture2D>("GUI/CatalogCustom/" + pipeLineBundle.id);

                if (Dranonor.BundleLibrary.Instance.AddBundleObj(pipeLineBundle))
                {
                    CatalogPanel.Instance.AddObject(Language.get("Function"), Language.get("管线"), pipeLineBundle.title, pipeLineBundle.id, false, null);
                }
            }
            {
                // The single leak-water-line entry uses the same localized title for its family
                // and its item.
                Dranonor.BundleObj leakLineBundle = new Dranonor.BundleObj();
                leakLineBundle.id = "LeakWaterLine";
                leakLineBundle.title = Language.get("漏水线");
                leakLineBundle.type = Dranonor.BundleType.LeakWaterLine;
                leakLineBundle.icon = Resources.Load<Texture2D>("GUI/CatalogCustom/LeakWaterLine");
                if (Dranonor.BundleLibrary.Instance.AddBundleObj(leakLineBundle))
                {
                    CatalogPanel.Instance.AddObject(Language.get("Function"), Language.get("漏水线"), leakLineBundle.title, leakLineBundle.id, false, null);
                }
            }

            {
                // The 3D text entry uses BundleType.Test3D, which CatalogClickCallback sends to
                // DragTextState.
                Dranonor.BundleObj textBundle = new Dranonor.BundleObj();
                textBundle.id = "Text3D";
                textBundle.title = Language.get("文字");
                textBundle.type = Dranonor.BundleType.Test3D;
                textBundle.icon = Resources.Load<Texture2D>("GUI/CatalogCustom/" + textBundle.id);
                if (Dranonor.BundleLibrary.Instance.AddBundleObj(textBundle))
                {
                    CatalogPanel.Instance.AddObject(Language.get("Function"), Language.get("虚拟物体"), textBundle.title, textBundle.id, false, null);
                }
            }

            {
                Dranonor.BundleObj curveLineBundle = new Dranonor.BundleObj();
                curveLineBundle.id = "CurveLine";
                curveLineBundle.title = Language.get("曲线");
                curveLineBundle.type = Dranonor.BundleType.CurveLine;
                curveLineBundle.icon = Resources.Load<Texture2D>("GUI/CatalogCustom/CurveLine");
                if (Dranonor.BundleLibrary.Instance.AddBundleObj(curveLineBundle))
                {
                    CatalogPanel.Instance.AddObject(Language.get("Function"), Language.get("曲线"), curveLineBundle.title, curveLineBundle.id, false, null);
                }

                Dranonor.BundleObj arrowLineBundle = new Dranonor.BundleObj();
                arrowLineBundle.id = "ArrowLine";
                arrowLineBundle.title = Language.get("带有箭头的线");
                arrowLineBundle.type = Dranonor.BundleType.ArrowLine;
                arrowLineBundle.icon = Resources.Load<Texture2D>("GUI/CatalogCustom/ArrowLine");
                if (Dranonor.BundleLibrary.Instance.AddBundleObj(arrowLineBundle))
                {
                    CatalogPanel.Instance.AddObject(Language.get("Function"), Language.get("曲线"), arrowLineBundle.title, arrowLineBundle.id, false, null);
                }

                // The data arrow line reuses the arrow line's icon and title but has its own type
                // and id, and it sits in a separate family.
                Dranonor.BundleObj arrowDataLineBundle = new Dranonor.BundleObj();
                arrowDataLineBundle.id = "ArrowDataLine";
                arrowDataLineBundle.title = Language.get("带有箭头的线");
                arrowDataLineBundle.type = Dranonor.BundleType.ArrowDataLine;
                arrowDataLineBundle.icon = Resources.Load<Texture2D>("GUI/CatalogCustom/ArrowLine");
                if (Dranonor.BundleLibrary.Instance.AddBundleObj(arrowDataLineBundle))
                {
                    CatalogPanel.Instance.AddObject(Language.get("Function"), Language.get("数据"), arrowDataLineBundle.title, arrowDataLineBundle.id, false, null);
                }
            }
        }

        /// <summary>
        /// Restarts the refresh. String-based StopCoroutine only stops coroutines started by name,
        /// which is why StartCoroutine also uses the name, and at most one refresh runs at a time.
        /// </summary>
        override public void GetCustomServer()
        {
            StopCoroutine("IEReceiveServer");
            StartCoroutine("IEReceiveServer");
        }

        // The page has changed the custom textures on the server: the catalog fetches them again.
        IEnumerator IEReceiveServer()
        {
            // Waits one frame before reloading the custom textures.
            yield return null;
            CatalogPanel.Instance.RefreshCustomTexture();
        }

        /// <summary>
        /// Any family switch in the catalog hides a drag icon that is being shown.
        /// </summary>
        void CatalgoFimalyChange(int familyIdx, string familyName)
        {
            DragIcon.Instance.ShowIcon(false);
        }

        void CatalogDeleteCallback(ClassInfo clsInfo, Dranonor.BundleObj bundleObj)
        {
            Debug.Log("删除贴图....");
        }

        /// <summary>
        /// Turns a catalog click into an editing state chosen by the bundle type. Without a current
        /// floor plan, only Placement bundles are accepted, and only while facades are being
        /// edited. Otherwise a 2-second message is shown, or the click is ignored.
        /// </summary>
        void CatalogClickCallback(ClassInfo clsInfo, Dranonor.BundleObj bundleObj)
        {
            if (Dranonor.FloorPlan.current == null)
            {
                string info = string.Empty;
                if (!LevelPanel.Instance.EditFacade)
                {
                    info = Language.get("请进入楼层后再放置物品！");
                    Dranonor.InfoPushPanel.Instance.ShowInfo(info, 2f);
                    return;
                }
                if (bundleObj.type != Dranonor.BundleType.Placement)
                {
                    return;
                }
            }
            switch (bundleObj.type)
            {
                case Dranonor.BundleType.DataPoint:
                    Dranonor.StateManager.Instance.ChangeState("DragDataPointState", bundleObj);
                    break;
                case Dranonor.BundleType.Placement:
                case Dranonor.BundleType.VideoProbe:
                    // With no floor plan, only the facade path can get here, since VideoProbe has
                    // already returned above, so Placement drags onto facades. Inside a floor
                    // plan, both types use DragPlacementState.
                    if (Dranonor.FloorPlan.current == null && LevelPanel.Instance.EditFacade)
                    {
                        Dranonor.StateManager.Instance.ChangeState("DragFacadeState", bundleObj);
                    }
                    else
                    {
                        Dranonor.StateManager.Instance.ChangeState("DragPlacementState", bundleObj);
                    }
                    break;
                case Dranonor.BundleType.Door:
                    // The state receives the bundle id and a flag as one string: "<id>;false" for
                    // doors and "<id>;true" for windows.
                    Dranonor.StateManager.Instance.ChangeState("CreateDoorOrWinState", bundleObj.id + ";false");
                    break;
                case Dranonor.BundleType.Window:
                    Dranonor.StateManager.Instance.ChangeState("CreateDoorOrWinState", bundleObj.id + ";true");
                    break;
                case Dranonor.BundleType.WallPrefab:

                     //墙
                    Dranonor.Brush.WALL_PREFAB_BUNDLEID = bundleObj.id;
                    Dranonor.Brush.WALL_MAT_BUNDLEID = string.Empty;
                    if (Dranonor.ToolBoxPanel.Instance.CurrentStage > 2)
                        Dranonor.ToolBoxPanel.Instance.CurrentStage = 0;

                    Dranonor.StateManager.Instance.ChangeState("FillWallState");
                    break;
                case Dranonor.BundleType.Texture:

                    // Texture and Shape bundles behave the same: they set the material brush,
                    // clear the prefab brush and enter wall-and-floor filling.
                    Dranonor.Brush.WALL_MAT_BUNDLEID = bundleObj.id;
                    Dranonor.Brush.WALL_PREFAB_BUNDLEID = string.Empty;
                    Dranonor.StateManager.Instance.ChangeState("FillWallAndFloorState");
                    break;
                case Dranonor.BundleType.Shape:

                    Dranonor.Brush.WALL_MAT_BUNDLEID = bundleObj.id;
                    Dranonor.Brush.WALL_PREFAB_BUNDLEID = string.Empty;
                    Dranonor.StateManager.Instance.ChangeState("FillWallAndFloorState");
                    break;
                case Dranonor.BundleType.Route:
                    // Routes pass their id through the route brush rather than as a state
                    // argument.
                    Dranonor.Brush.ROUTE_MAT_BUNDLEID = bundleObj.id;
                    Dranonor.StateManager.Instance.ChangeState("FillRouteState");
                    break;
                case Dranonor.BundleType.PipeLine:
                    Dranonor.StateManager.Instance.ChangeState("FillPipeLineState", bundleObj);
                    break;
                case Dranonor.BundleType.LeakWaterLine:
                    Dranonor.StateManager.Instance.ChangeState("DrawLeakWaterLineState");
                    break;
                case Dranonor.BundleType.Test3D:
                    Dranonor.StateManager.Instance.ChangeState("DragTextState", bundleObj);
                    break;
                case Dranonor.BundleType.CurveLine:
                    Dranonor.StateManager.Instance.ChangeState("DrawCurveLineState");
                    break;
                case Dranonor.BundleType.ArrowLine:
                    Dranonor.StateManager.Instance.ChangeState("DrawArrowLineState");
                    break;
                case Dranonor.BundleType.ArrowDataLine:
                    Dranonor.StateManager.Instance.ChangeState("DrawArrowDataLineState");
                    break;
                case Dranonor.BundleType.Building:
                    // Enters the state only when it is not already current, so repeated clicks do
                    // not restart an ongoing edit.
                    if (!Dranonor.StateManager.Instance.CompareCurState("CreateBuildingState"))
                    {
                        Dranonor.StateManager.Instance.ChangeState("CreateBuildingState");
                    }
                    break;
                case Dranonor.BundleType.WayPoint:
                    if (!Dranonor.StateManager.Instance.CompareCurState("EditWayPointState"))
                    {
                        // Way points and position points enter their edit state with argument 0,
                        // again only when that state is not already current.
                        Dranonor.StateManager.Instance.ChangeState("EditWayPointState", 0);
                    }
                    break;
                
                case Dranonor.BundleType.PosPoint:
                    if (!Dranonor.StateManager.Instance.CompareCurState("EditPosPointState"))
                    {
                        Dranonor.StateManager.Instance.ChangeState("EditPosPointState", 0);
                    }
                    break;
                case Dranonor.BundleType.Custom:
                    // The "CustomAdd" entry starts a login check for texture upload. Any other
                    // custom entry switches to texture changing with that bundle.
                    if (clsInfo.id == "CustomAdd")
                    {
                        Debug.Log("上传贴图....");
                        Dranonor.WebWork.Instance.checkLogin("CustomTexture");
                    }
                    else
                    {
                         Dranonor.StateManager.Instance.ChangeState("ChangeTextureState", bundleObj);
                    }
                 
                    break;
                default:
                    break;
            }
        }

        public override int GetMainPanelHeight()
        {
            // 0 when the main panel does not exist, which makes CalculateWorkViewport use the full
            // height plus its constant.
            return MainPanel.Instance == null ? 0 : MainPanel.Instance.PanelHeight;
        }

        public override int GetCatalogPanelWidth()
        {
            // Width counts only while the panel exists and is enabled. Disabling the catalog makes
            // the next viewport calculation use the full screen width.
            return CatalogPanel.Instance == null ? 0 : CatalogPanel.Instance.enabled ? (CatalogPanel.Instance.PanelWidth) : (0);
        }

        /// <summary>
        /// Writes ExportToMax's text to an Export folder one level above Application.dataPath.
        /// CreateDirectory does nothing if the folder exists, and WriteAllText replaces any
        /// existing file of that name.
        /// </summary>
        override public void ExportToMaxData(string fileName)
        {
            // Written where the DCV exports go (ExportToDCV.ExportToFile).
            string folder = Application.dataPath + "/../Export/";
            System.IO.Directory.CreateDirectory(folder);
            System.IO.File.WriteAllText(folder + fileName, ExportToMax());
        }

        override public bool OnMeasureUI()
        {
            // Without a measure tool, false is returned.
            if (Dranonor.MeasureTool.Instance == null)
            {
                return false;
            }
            return Dranonor.MeasureTool.Instance.OnUI();
        }

        override public void SetMainPanelEnable(bool b)
        {
            if (MainPanel.Instance)
            {
                MainPanel.Instance.enabled = b;
            }
        }
        override public void SetCatalogPanelEnable(bool b)
        {
            if (CatalogPanel.Instance)
            {
                CatalogPanel.Instance.enabled = b;

                // Closed is always kept as the opposite of enabled.
                CatalogPanel.Instance.Closed = !b;
            }
        }

        override public void SetUndoPanelEnable(bool b)
        {
            if (UndoPanel.Instance)
            {
                UndoPanel.Instance.enabled = b;
            }
        }
        override public void SetSimpleHandleEnable(bool b)
        {
            if (SimpleHandle.Instance)
            {
                SimpleHandle.Instance.enabled = b;
            }
        }

        /// <summary>
        /// Applies to whichever save panel type was created in SetupGUI.
        /// </summary>
        override public void SetSavePanelEnable(bool b)
        {
            if (SavePanel.Instance)
            {
                SavePanel.Instance.enabled = b;
            }
            if (SavePanelUdcb.Instance)
            {
                SavePanelUdcb.Instance.enabled = b;
            }
        }

        /// <summary>
        /// No null check, unlike most other setters. The level panel is always added in SetupGUI.
        /// </summary>
        override public void SetLevelPanelEnable(bool b)
        {
            LevelPanel.Instance.enabled = b;
        }

        override public bool GetLevelPanelEnable()
        {
            return LevelPanel.Instance.enabled;
        }

        /// <summary>
        /// SavePanel's height is used when that panel exists, and otherwise the private-save
        /// panel's height.
        /// </summary>
        override public int GetSavePanelHeight()
        {
            if (SavePanel.Instance)
            {
                return SavePanel.Instance.PanelHeight;
            }
            return SavePanelUdcb.Instance.PanelHeight;
        }

        /// <summary>
        /// Returns false when neither panel exists. If both existed, the private-save panel's flag
        /// would be returned.
        /// </summary>
        override public bool GetSavePanelEnable()
        {
            bool isEnabled = false;
            if (SavePanel.Instance)
            {
                isEnabled = SavePanel.Instance.enabled;
            }
            if (SavePanelUdcb.Instance)
            {
                isEnabled = SavePanelUdcb.Instance.enabled;
            }
            return isEnabled;
        }

        override public void SetFuncTabPanelEnable(bool b)
        {
            if (FuncTabPanel.Instance)
            {
                FuncTabPanel.Instance.enabled = b;
            }
        }

        override public void SetPrintScreenPanelEnable(bool b)
        {
            Dranonor.PrintScreenPanel.Instance.enabled = b;
        }

        override public void SetSearchPageEnable(bool b)
        {
            if (Dranonor.SearchPage.Instance)
            {
                Dranonor.SearchPage.Instance.enabled = b;
            }
        }

        override public bool GetPrintScreenPanelEnable()
        {
            return Dranonor.PrintScreenPanel.Instance.enabled;
        }

        override public bool GetColorPanelEnable()
        {
            if (MaterialPanel.Instance)
            {
                return MaterialPanel.Instance.enabled;
            }
            else
                return false;
        }

        override public void SetColorPanelEnable(bool b)
        {
            if (MaterialPanel.Instance)
            {
                MaterialPanel.Instance.enabled = b;
            }
        }

        /// <summary>
        /// Reads the GameObject's active flag, whereas SetCatalogPanelEnable changes the
        /// component's enabled flag.
        /// </summary>
        override public bool GetCatalogPanelEnable()
        {
            if (CatalogPanel.Instance != null)
                return CatalogPanel.Instance.gameObject.activeSelf;
            else
                return false;
        }

        override public void CloseExportDcvPanel()
        {
            ExportDcvPanel.Instance.Close();
        }

        override public Dranonor.GUIPanel GetUndoePanel()
        {
            return UndoPanel.Instance;
        }

        override public void ResetColorByPlacement(Dranonor.Placement plc)
        {
            if (MaterialPanel.Instance != null && MaterialPanel.Instance.enabled)
            {
                
            } 
        }

		/// <summary>
		/// Both mini-menu calls do nothing when no MiniMenu instance exists.
		/// </summary>
		override public void UpdateMiniMenuWorldPos()
		{
			if (MiniMenu.Instance)
			{
				MiniMenu.Instance.UpdateWorldPos();
			}
		}
        override public void ShowMiniMenu(bool b)
        {
            if (MiniMenu.Instance)
            {
                MiniMenu.Instance.Show(b);
            }
        }

        /// <summary>
        /// Runs the command itself and reads the cloned plan before pushing the command onto
        /// CommandManager. The other ...ByCmd methods pass their command to CommandManager.Execute
        /// instead. The as-casts give null when the arguments are not this namespace's Building and
        /// FloorPlan types.
        /// </summary>
        override public Dranonor.FloorPlan CloneFloorPlanByCmd(Dranonor.Building building, float offset, Dranonor.FloorPlan sourcePlan)
        {
            CmdCloneFloorPlan cmd = new CmdCloneFloorPlan(building as Building, offset, sourcePlan as FloorPlan);
            cmd.Execute();
            FloorPlan plan = cmd.GetResult();
            Dranonor.CommandManager.Instance.Push(cmd);
            return plan;
        }

        /// <summary>
        /// Creates the plan through CommandManager.Execute and returns the new plan from the
        /// command's result.
        /// </summary>
        override public Dranonor.FloorPlan CreateFloorPlanByCmd(string flName, float ht, Dranonor.Building building)
        {
            CmdCreateFloorPlan cmd = new CmdCreateFloorPlan(flName, ht, building as Building);
            Dranonor.CommandManager.Instance.Execute(cmd);
            FloorPlan plan = cmd.GetResult();
            return plan;
        }

        override public void ClearFloorPlanByCmd(Dranonor.FloorPlan plan)
        {
            Dranonor.CommandManager.Instance.Execute(new CmdClearFloorPlan(plan as FloorPlan));
        }

        override public void DestroySelectionByCmd()
        {
            Dranonor.CommandManager.Instance.Execute(new CmdDestroySelection());
        }

        override public void MergeFloorPlanByCmd(Dranonor.FloorPlan srcPlan, Dranonor.FloorPlan destPlan)
        {
            CmdMergeFloorPlan cmd = new CmdMergeFloorPlan(srcPlan as FloorPlan, destPlan as FloorPlan);
            Dranonor.CommandManager.Instance.Execute(cmd);
        }

        /// <summary>
        /// The returned list is the command's result after execution, holding the newly created
        /// clones.
        /// </summary>
        override public List<Dranonor.BaseObject> CloneSelectionByCmd()
        {
            CmdCloneSelection cmd = new CmdCloneSelection();
            Dranonor.CommandManager.Instance.Execute(cmd);
            List<Dranonor.BaseObject> newSelections = cmd.GetResultList();
            return newSelections;
        }

        /// <summary>
        /// SocketClient is only created in SetupComplete when UserInfo.mmdClient is set.
        /// </summary>
        override public void SocketClientSend(string jsonStr)
        {
            SocketClient.Instance.Send(jsonStr);
        }

        override public string ExportToMax()
        {
            return GallaTo.ExportToMax.Instance.DoExport();
        }

        override public bool SettingPanelGetShowState()
        {
            return SettingPanel.Instance.enabled;
        }

        override public void SettingPanelShow(bool show)
        {
            SettingPanel.Instance.enabled = show;
        }

        override public void SettingPanelEffects()
        {
            SettingPanel.Instance.Effects();
        }

        /// <summary>
        /// Each of the first three setting buttons that is open has its effect switched off: index
        /// 0 shadow, 1 SSAO, 2 sun.
        /// </summary>
        override public void SettingPanelGetButtonsState()
        {
            if (SettingPanel.Instance.buttonOpened[0])
                SettingPanel.Instance.EffectShadow(false);
            if (SettingPanel.Instance.buttonOpened[1])
                SettingPanel.Instance.EffectSSAO(false);
            if (SettingPanel.Instance.buttonOpened[2])
                SettingPanel.Instance.EffectSun(false);
        }

        override public void SetColorCorrectionCurves(bool b)
        {
            // Only affects the main camera, and does nothing when that camera has no
            // ColorCorrectionCurves component.
            UnityStandardAssets.ImageEffects.ColorCorrectionCurves ccc = Camera.main.GetComponent<UnityStandardAssets.ImageEffects.ColorCorrectionCurves>();
            if (ccc != null)
            {
                ccc.enabled = b;
            }
        }

        override public void uSkyShow(bool b)
        {
            SkyBoxManager.Instance.ShowSky(b);
        }

        override public void ShowPropPanel(bool b)
        {
            if (b)
            {
                if (PropPanel.Instance)
                {
                    PropPanel.Instance.enabled = true;
                }
            }
            else
            {
                // Disables only a panel that exists and is currently enabled.
                if (PropPanel.Instance && PropPanel.Instance.enabled)
                {
                    PropPanel.Instance.enabled = false;
                }
            }
        }

        override public void SetCtrlHandleTargets(List<Dranonor.BaseObject> targets)
        {
            if (Dranonor.CtrlHandle.Instance != null)
            {
                Dranonor.CtrlHandle.Instance.SetTargets(targets);
            }
        }

        /// <summary>
        /// Returns true when there is no control handle to update.
        /// </summary>
        override public bool CtrlHandleUpdateProcess()
        {
            if (Dranonor.CtrlHandle.Instance != null)
            {
                return Dranonor.CtrlHandle.Instance.UpdateProcess();
            }
            return true;
        }

        override public void DeleteAutoSave()
        {
            AutoSaveManager.Instance.DeleteAutoSave();
        }

        override public void LoadBaseMap(string url)
        {
            BaseMapPanel.Instance.LoadBaseMap(url);
        }

        override public void BaseMapHide()
        {
            // Closes the base map only when it is enabled, and records that it did, so BaseMapShow
            // brings back just that case.
            if (BaseMapPanel.Instance != null && BaseMapPanel.Instance.enabled == true)
            {
                BaseMapPanel.Instance.Close();

                baseMapSaveInitIsShown = true;
            }
        }

        override public void BaseMapShow()
        {
            if (BaseMapPanel.Instance != null && baseMapSaveInitIsShown == true)
            {
                BaseMapPanel.Instance.Show();

                baseMapSaveInitIsShown = false;
            }
        }

        /// <summary>
        /// Selects one export toggle: 1 turns on type2, 2 turns on type3, and any other value turns
        /// on type1.
        /// </summary>
        override public void ExportPanelType(int type)
        {
            if (1 == type)
            {
                ExportDcvPanel.Instance.type2.isOn = true;
            }
            else if (2 == type)
            {
                ExportDcvPanel.Instance.type3.isOn = true;
            }
            else
            {
                ExportDcvPanel.Instance.type1.isOn = true;
            }
        }

        override public void ExportPanelExport()
        {
            ExportDcvPanel.Instance.Export();
        }

        override public void ExportPanelShow(bool bl)
        {
            if (bl)
            {
                ExportDcvPanel.Instance.Show();
            }
            else
            {
                ExportDcvPanel.Instance.Close();
            }
        }

    }
}
