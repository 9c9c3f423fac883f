/*
 * Boots a scene viewer on top of BaseApp. SetupSingleton creates manager objects under the
 * "Singleton" GameObject and registers command names and water script bundles. RegisterStates adds
 * the interaction states, SetupGUI builds the panels, and SetupScene downloads bundles, loads the
 * scene JSON and builds it. SetupComplete reads World.current to choose the starting level, runs
 * the selected script engine and the paged per-scene config files, switches to PreviewState,
 * notifies the host page, then fetches license data and opens the message socket before setting
 * inited. Each frame, UpdateFrame adds debug shortcuts and ticks the timer and idle function
 * managers.
 */
using UnityEngine;
using SkyBoxManager = GallaTo.SkyBoxManager;
using System.Collections;
using System.Collections.Generic;
using System;
using Dranonor;
using QuameLor;
using Beebyte.Obfuscator;

namespace QuameLor
{
    /// <summary>
    /// Viewer application whose overrides fill in BaseApp's setup steps and forward panel and tool
    /// queries to their singleton instances, usually guarding against a missing instance.
    /// </summary>
    public class ViewApp : BaseApp
    {
        /// <summary>
        /// Creates the JSManager object and its Jurassic engine, then loads scripts by
        /// UserInfo.usedScriptLanguageName: "Scropio" goes through ScriptManager, and "Jurassic"
        /// goes through JSManager. For an empty or any other name, no scripts load, but JSManager
        /// and its engine still exist. SetupComplete awaits this before it loads the config pages.
        /// </summary>
        protected override IEnumerator InitScript()
        {
            GameObject singletonForJSManager = new GameObject("JSManager");
            // Requires a GameObject named "Singleton" to exist; SetupSingleton parents its
            // managers to the same object.
            singletonForJSManager.transform.parent = GameObject.Find("Singleton").transform;
            singletonForJSManager.AddComponent<JSManager>();

            var jsEngine = new Jurassic.ScriptEngine();
            // The engine is assigned before branching, so JSManager's script loader and
            // InitScriptFilesInWeb can read JSManager.Instance.engine.
            JSManager.Instance.engine = jsEngine;

            string str = UserInfo.usedScriptLanguageName;
            if (!string.IsNullOrEmpty(str))
            {
                if (str.Equals("Scropio"))
                {
                    // The assemblies are pushed before any file loads, so scripts can reach types
                    // from this assembly and from the Vectrosity assembly.
                    ScriptManager.GetInstance().GetScript().PushAssembly(typeof(BaseApp).Assembly);
                    ScriptManager.GetInstance().GetScript().PushAssembly(typeof(Vectrosity.VectorLine).Assembly);
                    /// 预定义宏。脚本中默认已实例化的对象
                    ScriptManager.GetInstance().LoadDefaultFile();
                    /// 加载特定场景或调试脚本, 如view-*.js
                    ScriptManager.GetInstance().LoadFile("Core/viewdebug");
                   // Awaited, so all web config scripts have run before InitScript finishes and
                   // before SetupComplete moves on to the config pages.
                   yield return StartCoroutine(ScriptManager.GetInstance().LoadConfigScriptFilesInWeb());
                }
                else if (str.Equals("Jurassic"))
                {
                    // Handlers are attached before InitGlobalValue and the script load, so output
                    // and errors from the first scripts reach ScriptConsole.
                    // ScriptConsole.Instance comes from the object added in SetupGUI.
                    JSManager.Instance.CatchInfoEvent += ScriptConsole.Instance.CatchInfoToConsole;
                    JSManager.Instance.PrintInfoEvent += ScriptConsole.Instance.PrintInfoToConsole;
                    JSManager.Instance.InitGlobalValue();
                    yield return StartCoroutine(JSManager.Instance.InitScriptFilesInWeb());
                
                }
            }

            yield return new WaitForEndOfFrame();
        }

        /// <summary>
        /// Shows the GUI progress step, waits one fixed update, then creates the panels. Several
        /// panels start disabled and are turned on later through the overrides below. It also adds
        /// the helper objects and uGUI prefabs, then waits for the opening slide animation to
        /// finish.
        /// </summary>
        protected override IEnumerator SetupGUI()
        {
            ShowProgress(GetStepInfo(StepInfo.INIT_GUI));

            yield return new WaitForFixedUpdate();

            InitBaseGUI();

            GUIManager guiManager = GUIManager.Instance;
            GUIStyle printScreenBtnStyle = new GUIStyle();
            printScreenBtnStyle.normal.background = Resources.Load<Texture2D>("GUI/PrintScreen/CameraLogo");
            printScreenBtnStyle.hover.background = Resources.Load<Texture2D>("GUI/PrintScreen/CameraLogo_Down");
            LevelPanel levelPanel = guiManager.AddPanel<LevelPanel>();
            PlanPanel planPanel = guiManager.AddPanel<PlanPanel>();
            // PlanPanel, SettingPanel and PrintScreenPanel are created disabled; SettingPanelShow
            // and similar calls enable them on demand.
            PlanPanel.Instance.enabled = false;
            SettingPanel setpanel = guiManager.AddPanel<SettingPanel>();
            SettingPanel.Instance.enabled = false;
            PrintScreenPanel capturePanel = guiManager.AddPanel<PrintScreenPanel>();
            capturePanel.enabled = false;
            PopMenu pencilPanel = guiManager.AddPanel<PopMenu>();
            UIHandle uiHandle = guiManager.AddPanel<UIHandle>();
            // WebWork sits under GUIManager; HelpSaveSceneToLog uses WebWork.Instance to show and
            // hide the web UI.
            GameObject webGO = new GameObject("WebWork");
            webGO.transform.parent = guiManager.transform;
            webGO.AddComponent<WebWork>();

            var searchPage = guiManager.AddPanel<SearchPage>();
            // One below TopDepth, so the search page sits just under the topmost panel layer; it
            // starts hidden.
            searchPage.Depth = GUIPanel.TopDepth - 1;
            SearchPage.Instance.Show(false);

            // Runs after every AddPanel call, so the layout accounts for all the panels created
            // above.
            guiManager.RecalculateRect();

            GameObject consoleGo = new GameObject("ScriptConsole");
            consoleGo.transform.parent = GUIManager.Instance.transform;
            consoleGo.AddComponent<ScriptConsole>();

            GameObject propListObj = guiManager.AddUI("uGUI/Prefabs/PropListPanel");
            guiManager.AddUI("uGUI/Prefabs/KeyValuePanel");
            // The view-point canvas is skipped when stype is "udcb_en". Otherwise,
            // Language.language "cn" picks ViewPointCanvas and any other value picks
            // ViewPointCanvas_en.
            if (UserInfo.stype != "udcb_en")
            {
                string resName = Language.language == "cn" ? "uGUI/ViewPoint/ViewPointCanvas" : "uGUI/ViewPoint/ViewPointCanvas_en";
                guiManager.AddUI(resName);
            }
        
            // Both panels slide with a 0 delay over 1.0 s. delayTimeFull therefore becomes 1.0,
            // and the final wait of 1 s lasts until both slides have ended.
            float durationTime = 1.0f;
            float delayTime = 0.0f;
            float delayTimeFull = 0.0f;
            LevelPanel.Instance.SlideIn(GUIPanel.SlideDir.LeftRight, 0.0f, durationTime, delayTime);
            Switch3DPanel.Instance.SlideIn(GUIPanel.SlideDir.RightLeft, 0.0f, durationTime, delayTime);

            delayTime += durationTime;
            delayTimeFull += durationTime;
            yield return new WaitForSeconds(delayTimeFull);
        }

        /// <summary>
        /// Attaches OrbitCamera to "Main Camera" and targets "Main Camera Target", creating that
        /// target if it is absent. It then runs the base setup and creates each manager as a child
        /// of "Singleton". Finally it registers command types and script bundles.
        /// </summary>
        protected override void SetupSingleton()
        {
            var orbitCamera = GameObject.Find("Main Camera");
            if (orbitCamera == null)
            {
                Debug.Log("Main Camera Not found");
            }
            var c = orbitCamera.AddComponent<OrbitCamera>();
            var ct = GameObject.Find("Main Camera Target");
            if (ct == null)
            {
                ct = new GameObject("Main Camera Target"); ;
            }
            c.target = ct.transform;
            base.SetupSingleton();
            GameObject singleton = GameObject.Find("Singleton");
            GameObject singletonForScene = null;

            // Plain object singletons are assigned directly, not added as components; selection
            // uses the highlight effect manager by default.
            SelectEffectManager.Instance = new SelectEffectManager();
            SelectEffectManager._setting.SetDefualtEffectManager(new HighlightSelectEffectManager());

            GameObject singletonForSkyBoxManager = new GameObject("SkyBoxManager");
            singletonForSkyBoxManager.transform.parent = singleton.transform;
            singletonForSkyBoxManager.AddComponent<SkyBoxManager>();

            GameObject singletonForGifMaker = new GameObject("GifMaker");
            singletonForGifMaker.transform.parent = singleton.transform;
            singletonForGifMaker.AddComponent<GifMaker>();

            GameObject singletonForGIFManager = new GameObject("GIFManager");
            singletonForGIFManager.transform.parent = singleton.transform;
            singletonForGIFManager.AddComponent<GIFManager>();

            GameObject billboardManager = new GameObject("BillboardManager");
            billboardManager.transform.parent = singleton.transform;
            billboardManager.AddComponent<BillboardManager>();
            
            GameObject singletonForReplaceWorldByRenderBundle = new GameObject("ReplaceWorldByRenderBundle");
            singletonForReplaceWorldByRenderBundle.transform.parent = singleton.transform;
            singletonForReplaceWorldByRenderBundle.AddComponent<ReplaceWorldByRenderBundle>();

            // WebServer is later configured and connected by InitSocket and destroyed by Clear.
            GameObject singletonForWebSocket = new GameObject("WebServer");
            singletonForWebSocket.transform.parent = singleton.transform;
            singletonForWebSocket.AddComponent<WebServer>();

            GameObject singletonForMeasureTool = new GameObject("MeasureTool");
            singletonForMeasureTool.transform.parent = singleton.transform;
            singletonForMeasureTool.AddComponent<MeasureTool>();

            GameObject singletonForDeploy = new GameObject("DeployManager");
            singletonForDeploy.transform.parent = singleton.transform;
            singletonForDeploy.AddComponent<DeployManager>();

            GameObject singletonForLicense = new GameObject("LicenseManager");
            singletonForLicense.transform.parent = singleton.transform;
            singletonForLicense.AddComponent<LicenseManager>();
            // Kept disabled until InitLicense has fetched the license data and enables it.
            LicenseManager.Instance.enabled = false;

            GameObject singletonForSceneLoader = new GameObject("ViewSceneLoader");
            singletonForSceneLoader.transform.parent = singleton.transform;
            singletonForSceneLoader.AddComponent<ViewSceneLoader>();


            ObjectFactory.Instance = new ObjectFactory();

            GameObject singletonForExplandSnapshot = new GameObject("BuildingExplandSnapshot");
            singletonForExplandSnapshot.transform.parent = singleton.transform;
            singletonForExplandSnapshot.AddComponent<BuildingExplandSnapshot>();

            // Each call maps a command name string to its command class. Callers must use these
            // strings exactly as written, including their spelling.
            CommandManager.Instance.RegisterCommandType("CreateCurveLine", typeof(CmdCreateCurveLine));
            CommandManager.Instance.RegisterCommandType("ShowCurveLine", typeof(CmdShowCurveLine));
            CommandManager.Instance.RegisterCommandType("DestoryCurveLine", typeof(CmdDestoryCurveLine));
            CommandManager.Instance.RegisterCommandType("CreateCurveLineForBuilding", typeof(CmdCreateCurveLineForBuilding));
            CommandManager.Instance.RegisterCommandType("ShowCurveLineForBuilding", typeof(CmdShowCurveLineForBuilding));
            CommandManager.Instance.RegisterCommandType("DestoryCurveLineForBuilding", typeof(CmdDestoryCurveLineForBuilding));
            CommandManager.Instance.RegisterCommandType("SetBuildingTransparent", typeof(CmdSetBuildingTransparent));
            CommandManager.Instance.RegisterCommandType("ResetBuildingTransparent", typeof(CmdResetBuildingTransparent));
            CommandManager.Instance.RegisterCommandType("FloorExpandPlans", typeof(CmdFloorExpandPlans));
            CommandManager.Instance.RegisterCommandType("ShowPanelICO", typeof(CmdShowPanelICO));
            CommandManager.Instance.RegisterCommandType("RecoverViewPoint", typeof(CmdRecoverViewPoint));
            CommandManager.Instance.RegisterCommandType("ShowPanel", typeof(CmdShowPanel));
            CommandManager.Instance.RegisterCommandType("SetWallsInBuildingTransparent", typeof(CmdSetWallsInBuildingTransparent));
            CommandManager.Instance.RegisterCommandType("ResetWallsinBuildingTransparent", typeof(CmdResetWallsinBuildingTransparent));
            CommandManager.Instance.RegisterCommandType("SetAllWallHeightInBuilding", typeof(CmdSetAllWallHeightInBuilding));

            CommandManager.Instance.RegisterCommandType("SetCursor", typeof(CmdSetCursor));
            CommandManager.Instance.RegisterCommandType("CreatePlacemark", typeof(CmdCreatePlacemark));
            CommandManager.Instance.RegisterCommandType("DestroyPlacemark", typeof(CmdDestroyPlacemark));
            CommandManager.Instance.RegisterCommandType("CreatePlacemarkTemplate", typeof(CmdCreatePlacemarkTemplate));
            CommandManager.Instance.RegisterCommandType("CopyPlacemarkTemplate", typeof(CmdCopyPlacemarkTemplate));
            CommandManager.Instance.RegisterCommandType("DestroyPlacemarkTemplate", typeof(CmdDestroyPlacemarkTemplate));
            CommandManager.Instance.RegisterCommandType("SetPlacemarkTemplateConfig", typeof(CmdSetPlacemarkTemplateConfig));
            CommandManager.Instance.RegisterCommandType("SetPlacemarkProperty", typeof(CmdSetPlacemarkProperty));
            CommandManager.Instance.RegisterCommandType("CreateTimerObject", typeof(CmdCreateTimerObject));
            CommandManager.Instance.RegisterCommandType("CreateLayerPanel", typeof(CmdCreateLayerPanel));
            CommandManager.Instance.RegisterCommandType("DestroyLayerPanel", typeof(CmdDestroyLayerPanel));
            CommandManager.Instance.RegisterCommandType("ChangeLayerPanelItems", typeof(CmdChangeLayerPanelItems));
            CommandManager.Instance.RegisterCommandType("ShowHideLayerPanel", typeof(CmdShowHideLayerPanel));
            CommandManager.Instance.RegisterCommandType("ExecuteHtmlInterface", typeof(CmdExecuteHtmlInterface));
            CommandManager.Instance.RegisterCommandType("ExeCheckBoolean", typeof(CmdExeCheckBoolean));
            CommandManager.Instance.RegisterCommandType("CheckBoolean", typeof(CmdCheckBoolean));
            CommandManager.Instance.RegisterCommandType("Tail", typeof(CmdTail));
            CommandManager.Instance.RegisterCommandType("DestroyTail", typeof(CmdDestroyTail));
            CommandManager.Instance.RegisterCommandType("ScreenshotToBuffer", typeof(CmdScreenshotToBuffer));
            CommandManager.Instance.RegisterCommandType("HideLevelPanel", typeof(CmdHideLevelPanel));
            CommandManager.Instance.RegisterCommandType("EnableRectangleSelect", typeof(CmdEnableRectangleSelect));
            CommandManager.Instance.RegisterCommandType("EnalbeCheckRectangleUpdate", typeof(CmdEnalbeCheckRectangleUpdate));
            CommandManager.Instance.RegisterCommandType("RemoveFromCandidate", typeof(CmdRemoveFromCandidate));
            CommandManager.Instance.RegisterCommandType("CreatePlacement", typeof(CmdCreatePlacement));
            CommandManager.Instance.RegisterCommandType("GetSelection", typeof(CmdGetSelection));
            CommandManager.Instance.RegisterCommandType("ChangeObjectLevel", typeof(CmdChangeObjectLevel));
            CommandManager.Instance.RegisterCommandType("CameraFlyToBest", typeof(CmdCameraFlyToBest));
            // Maps water type names to script bundles. Dictionary.Add throws on a duplicate key,
            // so every name here must be unique. The two ocean names get separate instances of the
            // same bundle type.
            Dictionary<string, ScriptBundle> scriptbundles = new Dictionary<string, ScriptBundle>();
            scriptbundles.Add("StandardWaterAdvance", new WaterAdvanceScriptBundle());
            scriptbundles.Add("StandardWaterBase", new WaterBaseScriptBundle());
            scriptbundles.Add("DCG Ocean1", new OceanScriptBundle());
            scriptbundles.Add("DCG Ocean2", new OceanScriptBundle());
            scriptbundles.Add("River", new RiverScriptBundle());
            ScriptBunldeLib.Init(scriptbundles);
        }

        /// <summary>
        /// After the base cleanup, destroys the WebServer, DeployManager and LicenseManager
        /// components. Object.Destroy removes them at the end of the frame and leaves their
        /// GameObjects in place.
        /// </summary>
        public override void Clear()
        {
            base.Clear();
            UnityEngine.Object.Destroy(WebServer.Instance);
            UnityEngine.Object.Destroy(DeployManager.Instance);
            UnityEngine.Object.Destroy(LicenseManager.Instance);
        }

        /// <summary>
        /// Registers the viewer's states. SetupComplete later switches to PreviewState by name.
        /// </summary>
        protected override void RegisterStates()
        {
            StateManager.Instance.RegisterState<PreviewState>();
            StateManager.Instance.RegisterState<PrintScreenState>();
            FPSPutState fpsPutState = StateManager.Instance.RegisterState<FPSPutState>() as FPSPutState;
            // The two first-person states need Init called right after registration, through the
            // instance RegisterState returns.
            fpsPutState.Init();
            FPSCtrlState fpsCtrlState = StateManager.Instance.RegisterState<FPSCtrlState>() as FPSCtrlState;
            fpsCtrlState.Init();
            StateManager.Instance.RegisterState<MeasureState>();
            StateManager.Instance.RegisterState<MeasureModifyState>();
        }

        [Skip]
        public void LoadPlayerManager(GameObject root)
        {
        }

        /// <summary>
        /// Loads and builds the scene without the bundle download or the display-setting steps that
        /// SetupScene performs.
        /// </summary>
        public void LoadDebugScene()
        {
            StartCoroutine(SetupDebugScene());
        }

        private IEnumerator SetupDebugScene()
        {
            yield return StartCoroutine(SceneLoader.Instance.DelayLoadJson());
            yield return StartCoroutine(SceneLoader.Instance.DelayBuild());
        }



        /// <summary>
        /// Initialises material resources, turns off pipeline editing, then downloads scene bundles
        /// and loads the scene JSON. Default display settings and their hidden and pickable flags
        /// are applied after the JSON load and before DelayBuild, with a progress step shown before
        /// each stage.
        /// </summary>
        protected override IEnumerator SetupScene()
        {
            MatManager.Instance.InitResource();

            PipeLine.ShouldEdit = false;

            ShowProgress(GetStepInfo(StepInfo.WAIT_SCENEBUNDLES_DOWNLOAD));

            yield return StartCoroutine(SceneLoader.Instance.InitSceneBundleForCombine());

            ShowProgress(GetStepInfo(StepInfo.LOAD_SCENE));

            yield return StartCoroutine(SceneLoader.Instance.DelayLoadJson());

            SceneLoader.Instance.SetDefaultDisplaySetting();
            SceneLoader.Instance.GetDisplaySetting().ApplyHidden();
            SceneLoader.Instance.GetDisplaySetting().ApplyPickable();
            ShowProgress(GetStepInfo(StepInfo.BUILD_SCENE));
            yield return StartCoroutine(SceneLoader.Instance.DelayBuild());
        }

        public override void SetLevelPanelEnable(bool b)
        {
            LevelPanel.Instance.enabled = b;
        }

        public override bool GetLevelPanelEnable()
        {
            return LevelPanel.Instance.enabled;
        }

        /// <summary>
        /// Index of the next paged config file for InitNextConfig. It is not reset anywhere here,
        /// so a later call continues from where the last one stopped.
        /// </summary>
        int nextConfigCount = 0;

        /// <summary>
        /// Runs the base frame work, then the keyboard shortcuts, then the timer functions and the
        /// idle functions, in that order, every frame.
        /// </summary>
        protected override void UpdateFrame()
        {
            base.UpdateFrame();

            HelpSaveSceneToLog();

            TimerFuncManager.Instance.UpdateTimerFunc();
            IdleFuncManager.Instance.UpdateIdleFunc();
        }

        /// <summary>
        /// Handles three shortcuts, each Left Shift plus U held together with a third key.
        /// GetKeyDown fires once per press of that third key while the other two are held.
        /// </summary>
        private void HelpSaveSceneToLog()
        {
            // shift + u + i  toggles the web UI
            if (Input.GetKey(KeyCode.LeftShift) &&
                Input.GetKey(KeyCode.U) &&
                Input.GetKeyDown(KeyCode.I))
            {
                // An enabled Switch3DPanel is taken to mean the web UI is showing, so it is
                // hidden; if the panel is missing or disabled, the UI is shown.
                if (Switch3DPanel.Instance && Switch3DPanel.Instance.enabled)
                {
                    WebWork.Instance.HideUI();
                }
                else
                {
                    WebWork.Instance.ShowUI();
                }
            }

            // shift + u + y  toggles orthographic projection
            if (Input.GetKey(KeyCode.LeftShift) &&
                Input.GetKey(KeyCode.U) &&
                Input.GetKeyDown(KeyCode.Y))
            {
                Camera.main.orthographic = !Camera.main.orthographic;

            }

            // shift + u + j  toggles camera move input
            if (Input.GetKey(KeyCode.LeftShift) &&
                Input.GetKey(KeyCode.U) &&
                Input.GetKeyDown(KeyCode.J))
            {
                // Toggles camera move input; SetupComplete sets it to true at the start.
                OrbitCamera.Instance.enableMoveInput = !OrbitCamera.Instance.enableMoveInput;
            }

        }
    
        /// <summary>
        /// Fetches the single per-scene config file. A body that begins with "[" after leading
        /// whitespace is run as JSON commands through CommandManager.RunJson. Any other non-empty
        /// body is kept in scriptString and loaded as a script. An empty body does nothing, and a
        /// request error is only logged.
        /// </summary>
        private IEnumerator InitUserConfig()
        {
            string userConfigUrl = string.Empty;
            // The "yyyyMMddHHmmss" query gives a 14-digit timestamp, so the URL changes each
            // second and a cached copy is not reused.
            userConfigUrl = this.hostUrl + "/models/" + UserInfo.sceneID + ".config?" + DateTime.Now.ToString("yyyyMMddHHmmss");

            Debug.Log("userConfigUrl = " + userConfigUrl);
            
            WWW wwwConfig = new WWW(userConfigUrl);
            yield return wwwConfig;
            if (string.IsNullOrEmpty(wwwConfig.error))
            {
                if (!string.IsNullOrEmpty(wwwConfig.text))
                {
                    Debug.Log("ParseUserConfig_____");
                    string userConfigString = wwwConfig.text;
                    if (userConfigString.TrimStart().StartsWith("["))
                    {
                        CommandManager.Instance.RunJson(userConfigString);
                    }
                    else
                    {
                        scriptString = userConfigString;
                        ScriptManager.GetInstance().LoadString(scriptString);
                    }
                    Debug.Log("User Command Loaded: " + userConfigUrl);
                }
            }
            else
            {
                Debug.Log("ParseUserConfig__ERROR____:" + wwwConfig.error);
            }

        }

        /// <summary>
        /// Fetches paged configs sceneID_0.config, sceneID_1.config and so on, recursing until a
        /// request returns an error. For example, if pages _0 and _1 exist and _2 fails, two pages
        /// load, nextConfigCount ends at 2, and there is no fallback. Only a failure on page _0
        /// falls back to InitUserConfig.
        /// </summary>
        private IEnumerator InitNextConfig()
        {
            string userConfigUrl = string.Empty;
            userConfigUrl = this.hostUrl + "/models/" + UserInfo.sceneID + "_" + nextConfigCount + ".config?" + DateTime.Now.ToString("yyyyMMddHHmmss");

            Debug.Log("userConfigPage [" + nextConfigCount + "]");
            WWW wwwConfig = new WWW(userConfigUrl);
            yield return wwwConfig;
            if (string.IsNullOrEmpty(wwwConfig.error))
            {
                if (!string.IsNullOrEmpty(wwwConfig.text))
                {
                    ScriptManager.GetInstance().LoadString(wwwConfig.text);
                    Debug.Log("userConfigPage load [" + nextConfigCount + "] complete!");
                }
                // The index advances on every successful request, including one with an empty
                // body, so an empty page does not stop the paging.
                nextConfigCount++;
                yield return StartCoroutine(InitNextConfig());
            }else if(nextConfigCount==0){
                yield return StartCoroutine(InitUserConfig());
            }
        }

        /// <summary>
        /// When hostUrl contains the listed host or IsEditing is set, only waits one fixed update.
        /// Otherwise it requests license data with a one-time key, enables LicenseManager and
        /// passes it the response. The scene is checked only when a world has been loaded.
        /// </summary>
        private IEnumerator InitLicense()
        {
            if (hostUrl.IndexOf("viewer-host.example") != -1 || IsEditing)
            {
                yield return new WaitForFixedUpdate();
            }
            else
            {
                string licenseBaseUrl = this.hostUrl + "/jsonp/getAllows";
                // A GUID string has 36 characters; removing its four hyphens leaves the 32 hex
                // digits, which are upper-cased to form the dynamic key.
                string guidString = System.Guid.NewGuid().ToString();
                string licenseDynamicKey = guidString.Replace("-", string.Empty);
                licenseDynamicKey = licenseDynamicKey.ToUpper();
                string licenseEncKey = LicenseManager.Instance.SimpleEncString(licenseDynamicKey).ToLower();
                string licenseUrl = licenseBaseUrl + "?key=" + licenseEncKey + "&id=" + UserInfo.sceneID;
                WWW www = new WWW(licenseUrl);
                yield return www;
                string licenseString = www.text;
                LicenseManager.Instance.enabled = true;
                // The plain dynamic key is passed along with the response, while the request
                // carried only its lower-cased SimpleEncString form.
                LicenseManager.Instance.FromJson(licenseString, licenseDynamicKey);
                if (World.current != null)
                {
                    LicenseManager.Instance.CheckScene();
                }
                yield return new WaitForFixedUpdate();
            }
        }


        /// <summary>
        /// Connects WebServer only when messaging is enabled and UserInfo.mqtt is not the empty
        /// string, subscribing to a single topic equal to the scene ID. Otherwise it logs and
        /// skips. Either way it waits one fixed update.
        /// </summary>
        private IEnumerator InitSocket()
        {
            if (UserInfo.mqEnable && UserInfo.mqtt != string.Empty)
            {
                WebServer webServer = WebServer.Instance;

                webServer.Host = UserInfo.mqtt;
                webServer.Port = UserInfo.mqPort;
                webServer.Topics = new string[] { UserInfo.sceneID };
                webServer.Connect();
            }
            else
            {
                Debug.Log("Socket Connection Disable...");
            }
            yield return new WaitForFixedUpdate();
        }

        /// <summary>
        /// Loads config.js from StreamingAssets/Scripts into the shared engine, then fetches and
        /// runs each script listed in JSManager.Instance.loadScriptArrayInstance, in list order. A
        /// config.js error is logged and the array is still read.
        /// </summary>
        public IEnumerator InitScriptFilesInWeb()
        {
           Jurassic.Library.ArrayInstance loadScriptArrayInstance = null;
           var  engine=JSManager.Instance.engine;
           string jsScriptConfigPath = Application.streamingAssetsPath + "/Scripts/config.js";
           if (jsScriptConfigPath.IndexOf("http") == -1)
               jsScriptConfigPath = "file:///" + jsScriptConfigPath;
            WWW www = new WWW(jsScriptConfigPath);
            yield return www;
            string scriptStr = www.text;
            try
            {
                engine.Execute(scriptStr);
            }
            catch (Jurassic.JavaScriptException e)
            {
                
                Debug.LogError(e.JavaScriptStackTrace);
            }
            // config.js lists the scripts in _jsManager_.loadScriptArrayInstance.
            loadScriptArrayInstance = JSManager.Instance.loadScriptArrayInstance;

            List<string> scripts = new List<string>();
            // The counter xx stops the enumeration after Length values, so at most Length script
            // names are collected.
            var ait = loadScriptArrayInstance.Properties.GetEnumerator();
            int xx = 0;
            while (ait.MoveNext())
            {
                string vs = ait.Current.Value.ToString();
                scripts.Add(vs);
                xx++;
                if (xx >= loadScriptArrayInstance.Length)
                    break;
            }
            // Each file is awaited before it runs, so execution follows the config order. The
            // first JavaScriptException stops the loop, and the later files never run.
            for (int i = 0; i < scripts.Count; i++)
            {
                string jsFile = Application.streamingAssetsPath + "/Scripts/" + scripts[i];
                print(jsFile);
                if (jsFile.IndexOf("http") == -1)
                    jsFile = "file:///" + jsFile;
                 www = new WWW(jsFile);
                yield return www;
                scriptStr = www.text;
                try
                {
                    engine.Execute(scriptStr);
                }
                catch (Jurassic.JavaScriptException e)
                {

                    Debug.LogError(e.JavaScriptStackTrace);
                    break;
                }
            } 
            print(123);
        }

        /// <summary>
        /// Makes the loaded scene interactive and picks the starting level. It then runs the
        /// scripts and the paged configs, enters PreviewState and notifies the page. License data
        /// and the socket follow, and inited is set last.
        /// </summary>
        protected override IEnumerator SetupComplete()
        {
            if (BillboardConfiger.Instance)
            {
                BillboardConfiger.Instance.ShowBillboardLayer();
            }

            // Viewer mode hides wall corners and wall length labels.
            WallCorner.AlwaysHide = true;
            Wall.EnableAllLengthText = false;

            Selector.Instance.enabled = true;
            OrbitCamera.Instance.enabled = true;
            OrbitCamera.Instance.enableMoveInput = true;
            ObjectManager.Instance.enableFireEvent = true;

            // Starting inside a building is turned on by either SceneLoader flag or by
            // UserInfo.enableDefaultEnterBuilding. Nothing here turns it off.
            if (SceneLoader.EnterBuilding || SceneLoader.LoadFromOBLAREN)
            {
                SceneLoader.FirstInside = true;
            }

            if (UserInfo.enableDefaultEnterBuilding == true)
                SceneLoader.FirstInside = true;

            // Replaces the level map with four level kinds keyed by the integers shown.
            LevelManager.Instance.LevelDic = new Dictionary<int, ObjLevel>{
            { 0, new WorldLevel()},
            { 1, new BuildingLevel()},
            { 2, new FloorPlanLevel()},
            { 14, new RoomLevel()},
        };

            // FloorPlan.current is set before the scripts run so they can read it. Inside mode
            // uses the first building's first plan; otherwise the world's plan is used. With
            // FirstInside set and no buildings, FloorPlan.current is left unchanged.
            if (SceneLoader.FirstInside)
            {
                if (World.current.buildingList.Count != 0)
                {
                    FloorPlan.current = World.current.buildingList[0].planList[0];
                }
            }
            else
            {
                FloorPlan.current = World.current.plan;
            }
            // Scripts and the paged configs run after FloorPlan.current is chosen and before the
            // level change below.
            yield return StartCoroutine(InitScript());
            yield return StartCoroutine(InitNextConfig());
            // Makes the same choice as above. With FirstInside set and no buildings, no level
            // change happens.
            if (SceneLoader.FirstInside)
            {
                if (World.current.buildingList.Count != 0)
                {
                    LevelManager.Instance.ChangeObjLevel(World.current.buildingList[0].planList[0]);
                }
            }
            else
            {
                LevelManager.Instance.ChangeObjLevel(World.current);
            }
            StateManager.Instance.ChangeState("PreviewState");

            yield return new WaitForEndOfFrame();
            ShowProgress(GetStepInfo(StepInfo.COMPELETE));

            // Application.ExternalCall invokes the named JavaScript function on the hosting web
            // page, passing "EVENT" and "LoadComplete".
            Application.ExternalCall("uModel.externalInterface", "EVENT", "LoadComplete");

            yield return new WaitForEndOfFrame();

            // License and socket setup run after the page is told loading is complete. inited
            // becomes true only after both finish.
            yield return StartCoroutine(InitLicense());
            yield return StartCoroutine(InitSocket());

            inited = true;

        }

        /// <summary>
        /// Requires the main camera to carry a ColorCorrectionCurves component; GetComponent
        /// returns null when it is absent.
        /// </summary>
        public override void SetColorCorrectionCurves(bool b)
        {
            var comp = Camera.main.GetComponent<UnityStandardAssets.ImageEffects.ColorCorrectionCurves>();
            comp.enabled = b;

        }

        /// <summary>
        /// Acts only when the panel exists and is already enabled, so this call can hide the panel
        /// but never shows a disabled one.
        /// </summary>
        public override void ShowPropPanel(bool b)
        {
            if (PropPanel.Instance && PropPanel.Instance.enabled)
            {
                PropPanel.Instance.enabled = b;
            }
        }

        public override bool SettingPanelGetShowState()
        {
            return SettingPanel.Instance.enabled;
        }

        public override void SettingPanelShow(bool show)
        {
            SettingPanel.Instance.enabled = show;
        }

        public override void SettingPanelEffects()
        {
            SettingPanel.Instance.Effects();
        }

        /// <summary>
        /// For each SettingPanel button flagged open (index 0 shadow, 1 SSAO, 2 sun), calls that
        /// effect with false; returns nothing.
        /// </summary>
        public override void SettingPanelGetButtonsState()
        {
            if (SettingPanel.Instance.buttonOpened[0])
            {
                SettingPanel.Instance.EffectShadow(false);
            }
            if (SettingPanel.Instance.buttonOpened[1])
            {
                SettingPanel.Instance.EffectSSAO(false);
            }
            if (SettingPanel.Instance.buttonOpened[2])
            {
                SettingPanel.Instance.EffectSun(false);
            }
        }

        /// <summary>
        /// A non-zero value here overrides the width reported by GetCatalogPanelWidth.
        /// </summary>
        public int catalogPanelWidth = 0;
        /// <summary>
        /// Returns catalogPanelWidth when it is non-zero. Otherwise it returns the search page
        /// width while that page exists and is active and enabled, and 0 in every other case.
        /// </summary>
        public override int GetCatalogPanelWidth()
        {
            if (catalogPanelWidth != 0)
            {
                return catalogPanelWidth;
            }
            else
                if (SearchPage.Instance != null && SearchPage.Instance.isActiveAndEnabled)
                {
                    return SearchPage.Instance.PanelWidth;
                }
            return 0;
        }


        public override void SetSearchPageEnable(bool b)
        {
            if (SearchPage.Instance)
            {
                SearchPage.Instance.enabled = b;
            }
        }

        /// <summary>
        /// Does nothing when no CtrlHandle instance exists.
        /// </summary>
        public override void SetCtrlHandleTargets(List<BaseObject> targets)
        {
            if (CtrlHandle.Instance != null)
            {
                CtrlHandle.Instance.SetTargets(targets);
            }
        }

        /// <summary>
        /// Reports true when no CtrlHandle exists; otherwise returns its UpdateProcess result.
        /// </summary>
        public override bool CtrlHandleUpdateProcess()
        {
            return CtrlHandle.Instance == null ? true : CtrlHandle.Instance.UpdateProcess();
        }

        /// <summary>
        /// Reports false when no MeasureTool exists; otherwise returns MeasureTool.OnUI.
        /// </summary>
        public override bool OnMeasureUI()
        {
            return MeasureTool.Instance == null ? false : MeasureTool.Instance.OnUI();
        }

    }
}
