/*
 * Boots the Unity scene through a fixed chain of coroutine stages and offers overridable hooks for
 * subclasses. Start runs Setup, which creates the GUI manager and progress bar. Setup then waits
 * on each stage in turn: global setup (singleton managers, settings, URLs), the bundle library
 * download and parse, the scene, pending bundle downloads, the GUI, and completion. Progress is
 * reported through a table of StepInfo records that are looked up by their localized text. Below
 * 75% the bar shows a slowly rising simulated value driven from Update, and real step values take
 * over from 75%. ChangeSceneJson reruns only the scene stages, while Clear and ChangeToWelcome
 * tear the managers down.
 */
using UnityEngine;
using System.Collections;
using TorveLin;
using System.Diagnostics;
using System.Collections.Generic;


using TorveLin.Passive;
using LitJson;
using System;

namespace Dranonor{
/// <summary>
/// Scene-level bootstrapper reached through a static Instance. Most hooks are virtual with empty or
/// neutral bodies, so a subclass decides what each stage really does.
/// </summary>
public class BaseApp : MonoBehaviour {

    public static string TOTALTIME_KEY="6a15-e86k-04ji-6ik3-cl9e-gc9g-ugy4-zb58-o0je-c92f";

    /// <summary>
    /// Assigned in Awake, so other components can reach the app before its Start has run; the last
    /// instance to wake wins.
    /// </summary>
    public static BaseApp Instance { get; private set; }
    public bool ApplicationFocus=true;

    /// <summary>
    /// Filled by SetupUrl, either from UserInfo.hostUrl or derived from the page address.
    /// </summary>
    [HideInInspector]
    public string hostUrl = string.Empty;
    /// <summary>
    /// Built by SetupUrl from UserInfo.bundleUrl and read by SetupBundleLibrary as the catalogue
    /// request address.
    /// </summary>
    public string bundleLibUrl = string.Empty;
    public string scriptString = string.Empty;

    /// <summary>
    /// Gates UpdateFrame in Update; Clear and ChangeSceneJson set it back to false.
    /// </summary>
    protected bool inited;
    protected bool isEditing;

    // for gui text
    string progressText=string.Empty;

    /// <summary>
    /// Parsed catalogue response kept after SetupBundleLibrary; its "data" member supplies the base
    /// URLs and the catalogue tree.
    /// </summary>
    public JsonData bundleLibJsonData;
    /// <summary>
    /// While false, Update skips both the simulated progress and UpdateFrame; the confirm button in
    /// ShowLicenseGUI is what assigns it.
    /// </summary>
    bool validLicenseKey=true;

    protected bool canExit;
    /// <summary>
    /// requestCode is displayed in the license form, but the TextField result is not stored back,
    /// so typed edits do not stick; activeCode keeps what the user types.
    /// </summary>
    string requestCode=string.Empty;
    string activeCode=string.Empty;

    /// <summary>
    /// dumpProgressPercent is the simulated fraction grown by UpdateSimProgress. progressPercent is
    /// the last fraction shown or recorded, whether simulated or passed to ShowProgress, and once
    /// it reaches 0.75 the simulation stops.
    /// </summary>
    float dumpProgressPercent;
    float progressPercent;
    /// <summary>
    /// Started in Start and stopped in SetupComplete, so the logged time spans the whole first
    /// setup.
    /// </summary>
    protected Stopwatch stopWatch = new Stopwatch();

    public bool IsInited
    {
        get { return inited; }
    }
    public bool IsEditing
    {
        get { return isEditing; }
    }
#region StepInfo
    /// <summary>
    /// One progress stage. descript is both the label and the key GetStepInfo matches on,
    /// basePercent is the fraction where the stage begins, and spacingPercent is the width up to
    /// the next stage's base.
    /// </summary>
    public class StepInfo
    {
        public string descript;
        public float basePercent;
        public float spacingPercent;

        /// <summary>
        /// Localized stage names assigned by InitStepInfos. Callers pass these same strings to
        /// GetStepInfo, which compares them with descript.
        /// </summary>
        public static string RECEIVE_BUNDLELIB;
        public static string PARSE_BUNDLELIB;
        public static string WAIT_SCENEBUNDLES_DOWNLOAD;
        public static string INIT_GLOBAL;
        public static string INIT_GUI;
        public static string LOAD_SCENE;
        public static string BUILD_SCENE;
        public static string WAIT_RESOURCE_DOWNLOAD;
        public static string COMPELETE;

        public StepInfo(string d, float b)
        {
            descript = d;
            basePercent = b;
        }
    }
    /// <summary>
    /// Ordered stages with base fractions rising from 0 to 1, rebuilt whenever InitStepInfos runs.
    /// </summary>
    public StepInfo[] initSteps;
#endregion

#region Event
    public delegate void CallbackDelegate();
    /// <summary>
    /// Raised by SetupGUI with no arguments; OnCompelete is raised by SetupComplete one frame end
    /// after the final progress step.
    /// </summary>
    public event CallbackDelegate OnSetupGUI;
    public event CallbackDelegate OnCompelete;
    bool enableLicense=false;
    
    /// <summary>
    /// Shown in parentheses after the title of the license form.
    /// </summary>
    float totalTime=0.0f;

    /// <summary>
    /// Selects the view ShowLicenseGUI draws: false for the activation form, true for the error
    /// box, whose button sets it back to false.
    /// </summary>
    bool activeError=false;
#endregion

    string licenseFile;

    /// <summary>
    /// Fixes the singleton and the step table before any Start runs, so other components' Start
    /// methods can already call GetStepInfo or ShowProgress.
    /// </summary>
    void Awake()
    {
        Instance = this;

        InitStepInfos();
        inited = false;
        // Editing mode is decided once, from the scene active at Awake.
        isEditing = UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "EditScene";
    }

    void Start()
    {
        stopWatch.Reset();
        stopWatch.Start();

        // A coroutine runs synchronously up to its first yield, so Setup creates the GUI manager
        // and progress bar here, before the first Update calls UpdateSimProgress.
        StartCoroutine(Setup());
    }
    void CheckLicense()
    {

    }

    /// <summary>
    /// Immediate-mode license dialog. The form is a column 400 pixels wide (twice width) centred
    /// horizontally, and y advances for each control in turn: a title 32 above centre, the request
    /// code label and field, the activation label and editable field, then confirm. Confirm
    /// replaces validLicenseKey with the result of LicenseKey.CheckActivationCode on the typed
    /// code.
    /// </summary>
    void ShowLicenseGUI()
    {
        if (!activeError)
        {
            float width = 200;
            float height = 100;

            float x = Screen.width * 0.5f - width;
            float y = Screen.height * 0.5f - height * 0.5f;

            GUI.Label(new Rect(x, y - 32, width * 2, 32),Language.get("单机版")+"(" + totalTime.ToString() + ")");
            GUI.Label(new Rect(x, y, width * 2, height), Language.get("机器码"));
            x = Screen.width * 0.5f - width;
            y += 30;
            GUI.TextField(new Rect(x, y, width * 2, 32), requestCode);
            x = Screen.width * 0.5f - width;
            y += height * 0.5f;
            GUI.Label(new Rect(x, y, width * 2, height),Language.get("激活码"));
            x = Screen.width * 0.5f - width;
            y += 30;
            activeCode = GUI.TextField(new Rect(x, y, width * 2, 32), activeCode);
            x = Screen.width * 0.5f - width;
            y += 35;
            if (GUI.Button(new Rect(x, y, width * 2, height * 0.5f),Language.get("确认")))
            {
                validLicenseKey = LicenseKey.CheckActivationCode(activeCode);
            }
            x = Screen.width * 0.5f - width;
            y += height * 0.5f;
        }
        else
        {
            // Error view: a 120x100 box centred with integer maths, for example 1920x1080 gives x
            // 900, y 490. Children are placed in group coordinates.
            int width = 120;
            int height = 100;

            int screenWidth = Screen.width;
            int screenHeight = Screen.height;

            int x = (screenWidth - width) / 2;
            int y = (screenHeight - height) / 2;

            GUI.BeginGroup(new Rect(x, y, width, height));
            GUI.Box(new Rect(0, 0, width, height), string.Empty);
            GUI.Label(new Rect(10, 10, 100, 30),Language.get("激活码")+Language.get("错误")+"!");
            if (GUI.Button(new Rect(10, 60, 100, 30),Language.get("确认")))
            {
                activeError = false;
            }
            GUI.EndGroup();
        }
    }

    /// <summary>
    /// Localizes the stage names, then builds the table and derives each spacing from the next
    /// base. For example, PARSE_BUNDLELIB 0.1 to WAIT_SCENEBUNDLES_DOWNLOAD 0.2 gives 0.1, and
    /// LOAD_SCENE 0.7 to BUILD_SCENE 0.75 gives 0.05.
    /// </summary>
    void InitStepInfos()
    {
        StepInfo.INIT_GLOBAL = Language.get("初始化全局资源");
        StepInfo.RECEIVE_BUNDLELIB = Language.get("获取模型库");
        StepInfo.PARSE_BUNDLELIB = Language.get("解析模型库");

        StepInfo.WAIT_SCENEBUNDLES_DOWNLOAD = Language.get("等待场景资源下载");
        StepInfo.LOAD_SCENE = Language.get("加载场景");
        StepInfo.BUILD_SCENE = Language.get("初始化场景");
        StepInfo.WAIT_RESOURCE_DOWNLOAD = Language.get("等待资源下载");
        StepInfo.INIT_GUI = Language.get("初始化界面");
        StepInfo.COMPELETE = Language.get("完成");

        // init steps
        initSteps = new StepInfo[]{
        new StepInfo(StepInfo.INIT_GLOBAL, 0.0f),
        new StepInfo(StepInfo.RECEIVE_BUNDLELIB, 0.05f),
        new StepInfo(StepInfo.PARSE_BUNDLELIB, 0.1f),
        new StepInfo(StepInfo.WAIT_SCENEBUNDLES_DOWNLOAD,0.2f),
        new StepInfo(StepInfo.LOAD_SCENE, 0.7f),
        new StepInfo(StepInfo.BUILD_SCENE, 0.75f),
        new StepInfo(StepInfo.WAIT_RESOURCE_DOWNLOAD, 0.8f),
        new StepInfo(StepInfo.INIT_GUI, 0.9f),
        new StepInfo(StepInfo.COMPELETE, 1.0f)};
        // Calculate each percent...
        for (int i = 0; i < initSteps.Length; i++)
        {
            // The final COMPELETE entry has no successor, so its spacing stays 0.
            if (i != initSteps.Length - 1)
            {
                initSteps[i].spacingPercent = initSteps[i + 1].basePercent - initSteps[i].basePercent;
            }
        }// end for
    }

    /// <summary>
    /// Linear search returning the first entry whose descript equals the argument. Because names
    /// come from Language.get, callers pass the StepInfo static strings rather than literals.
    /// </summary>
    public StepInfo GetStepInfo(string infoName)
    {
        int i = 0;
        for (; i < initSteps.Length; i++)
        {
            if (infoName == initSteps[i].descript)
            {
                break;
            }
        }
        return initSteps[i];
    }


    /// <summary>
    /// Each yield return StartCoroutine waits for the nested stage to finish, so later stages see
    /// what earlier ones built. A stage that ends early with yield break, such as a failed
    /// catalogue request, still lets the next stage start.
    /// </summary>
    IEnumerator Setup()
    {
        GameObject guiManagerObj = GameObject.Find("GUIManager");
        if (guiManagerObj == null)
            guiManagerObj = new GameObject("GUIManager");
        // The component is added even when an existing object was found, so GUIManager.Instance is
        // set for the next line.
        guiManagerObj.AddComponent<GUIManager>();

        // This prefab instance is the bar that ShowProgress and UpdateSimProgress drive through
        // ProgressBar.Instance.
        GameObject progObj=GUIManager.Instance.AddUI("uGUI/Prefabs/ProgressBar");
        progObj.AddComponent<Dranonor.ProgressBar>();

        yield return StartCoroutine(SetupGlobal());
        yield return StartCoroutine(SetupBundleLibrary());
        yield return StartCoroutine(SetupScene());
        yield return StartCoroutine(WaitingBundleDownload());
        yield return StartCoroutine(SetupGUI());
        yield return StartCoroutine(SetupComplete());
    }

    /// <summary>
    /// Shows the first step, waits 0.3 s, then initializes synchronously. SetupSingleton comes
    /// before the calls that use BundleLibrary and the other managers, and SetupUrl comes last
    /// because SetupBundleLibrary consumes its result.
    /// </summary>
    IEnumerator SetupGlobal()
    {
        ShowProgress(GetStepInfo(StepInfo.INIT_GLOBAL));
        yield return new WaitForSeconds(0.3f);
        Global.init();
        SetupSingleton();
        LoadGlobalSetting();
        RegisterStates();
        GenerateRoomManager.Instance.Init();
        DefaultResources.initialiseResources();
        DefaultResources.AddDefaultResourceToBundleLibrary();
        SetupUrl();
    }

    void LoadGlobalSetting()
    {
        // A missing key reads as 0, so shadows stay off unless a non-zero value was saved;
        // non-zero gives hard shadows. The light comes from an object named "Directional light".
        int enableShadow = PlayerPrefs.GetInt("Setting.EnableShadow", 0);
        
        GameObject mainLightObj = GameObject.Find("Directional light");
        Light light = mainLightObj.GetComponent<Light>();
        if (enableShadow != 0)
            light.shadows = LightShadows.Hard;
        else
            light.shadows = LightShadows.None;
    }

    protected virtual void SetupUrl()
    {
        if (UserInfo.hostUrl != string.Empty)
            hostUrl = UserInfo.hostUrl;
        else if(Application.absoluteURL!=string.Empty)
        {
            int n = Application.absoluteURL.LastIndexOf("/");
            hostUrl = Application.absoluteURL.Remove(n);
            hostUrl = hostUrl.Remove(hostUrl.LastIndexOf("/"));
            UserInfo.hostUrl = hostUrl;
        }
        
        UnityEngine.Debug.Log("Host Url is: " + hostUrl);
        bundleLibUrl = UserInfo.bundleUrl;
        if (bundleLibUrl.StartsWith("http"))
        {
            if(!string.IsNullOrEmpty(UserInfo.stype))
                bundleLibUrl += "/" + UserInfo.stype;
            if(!string.IsNullOrEmpty(UserInfo.userID))
                bundleLibUrl += "-" + UserInfo.userID;
        }
    }
    
    /// <summary>
    /// Downloads the JSON catalogue, checks its success flag, sets the base URLs and registers
    /// every entry in BundleLibrary. It yields after each genus so a large catalogue is spread over
    /// fixed-update frames. An empty response shows a message at 0 and ends; a missing or false
    /// success flag is logged and ends.
    /// </summary>
    IEnumerator SetupBundleLibrary()
    {
        ShowProgress(GetStepInfo(StepInfo.RECEIVE_BUNDLELIB));
        UnityEngine.Debug.Log("Receiving Bundle Lib from: " + bundleLibUrl);
        WWW www = new WWW(bundleLibUrl);
        yield return www;

        string bundleLibString = www.text;
        if (string.IsNullOrEmpty(bundleLibString))
        {
            UnityEngine.Debug.Log("bundleLibString is null!");
            ShowProgress(Language.get("没有找到模型库"),0.0f);
            yield break;
        }
        bundleLibJsonData = JsonMapper.ToObject(bundleLibString);
        // "success" must exist and its text must parse with bool.Parse as true.
        if (!bundleLibJsonData.Inst_Object.ContainsKey("success")||!bool.Parse(bundleLibJsonData["success"].ToString()))
        {
            UnityEngine.Debug.Log("json didnt success: " + bundleLibString);
            yield break;
        }

        StepInfo info = GetStepInfo(StepInfo.PARSE_BUNDLELIB);
        BundleLibrary bundleLib = BundleLibrary.Instance;
        var jsonContentData = bundleLibJsonData["data"];
        // For a local file catalogue, the base is the path before the last backslash, or before
        // the last slash when no backslash is found past index 0, with texture/ and model/
        // subfolders. A remote catalogue takes both URLs from the data.
        if (bundleLibUrl.StartsWith("file:///"))
        {
            int n=bundleLibUrl.LastIndexOf("\\");
            if (n <= 0)
                n = bundleLibUrl.LastIndexOf("/");
            string localUrl = bundleLibUrl.Remove(n);
            bundleLib.TextureUrl = localUrl+"/texture/";
            bundleLib.BundleUrl = localUrl + "/model/";
        }
        else
        {
            bundleLib.TextureUrl = jsonContentData["texture_url"].ToString();
            bundleLib.BundleUrl = jsonContentData["model_url"].ToString();
        }
        // Empty when no scene package is set; otherwise it points at that package's CustomTexture
        // folder.
        bundleLib.BackupTexUrl=string.IsNullOrEmpty(UserInfo.scenePackage)?
            string.Empty:UserInfo.scenePackage + "/CustomTexture/";
        #region Calculate progress
        // contentNum counts the top-level roots of both sections; each root is one unit of
        // progress below.
        int contentNum = 0;

        JsonData jsonIndustry=null;
        if(jsonContentData.ContainsKey("industry"))
        {
            jsonIndustry = jsonContentData["industry"];
            contentNum+=jsonIndustry.Count;
        }

        JsonData jsonCustom=null;
        if(jsonContentData.ContainsKey("custom"))
        {
            jsonCustom = jsonContentData["custom"];
            contentNum+=jsonCustom.Count;
        }
        
        #endregion        
        #region Get all mode, mat, tex info
        int addedNum = 0;

        // Pass 0 walks industry and pass 1 walks custom; an absent section is skipped.
        for(int p=0;p<2;p++)
        {
            var jsonContent = p==0? jsonIndustry: jsonCustom;
            if(jsonContent==null)
                continue;

            for (int i=0;i< jsonContent.Count;i++)
            {
                var rootData = jsonContent[i];
                // The catalogue nests root, genus and species, each level under "children".
                JsonData genusArray = rootData["children"];

                for (int j=0;j< genusArray.Count;j++)
                {
                    var genusData = genusArray[j];
                    var speciesArray = genusData["children"];
                    for (int k =0;k< speciesArray.Count;k++)
                    {
                        var speciesData = speciesArray[k];

                        string id = speciesData["id"].ToString();
                        //type may be: 'MaterialBundle' 'TextureBundle' 'Bundle' 'Floder'
                        string type = speciesData["type"].ToString();
                        // For a folder, its children are registered under their own ids and the
                        // folder node itself is not; an empty folder adds nothing.
                        if (type == "Floder")
                        {
                            var floderArray = speciesData["children"];
                            if (floderArray.Count == 0)
                                continue;
                            for (int l = 0; l < floderArray.Count; l++)
                            {
                                var floderData = floderArray[l];
                                string childID = floderData["id"].ToString();
                                BundleLibrary.Instance.AddJsonData(childID, floderData);
                            }
                        }
                        else
                        {
                            // Two specific ids get their type or title rewritten in the JSON node
                            // before registration, so BundleLibrary stores the edited node.
                            if(id=="52E0CD26147F4C4A83060CA2A1AE9DB5")
                                speciesData["type"]="Building";
                            else if(id=="81FDB96B43D441C5B3C650BFA2B76CD4")
                                speciesData["title"]="默认白墙";

                            bundleLib.AddJsonData(id, speciesData);
                        }
                    }

                    yield return new WaitForFixedUpdate();
                }
                
                // Reported once per root, using the count before incrementing. With 4 roots,
                // PARSE_BUNDLELIB (base 0.1, spacing 0.1) reports 0.1, 0.125, 0.15 and 0.175;
                // these are below 0.75, so ShowProgress only records the text.
                float per = (float)(addedNum++) / (float)contentNum;
                float percent = info.basePercent + per * info.spacingPercent;
                ShowProgress(info.descript, percent);
            }
        }
        #endregion

        // Runs only after every catalogue entry has been registered.
        OblarenLegacy.SetupCustomBundle();

        yield return new WaitForFixedUpdate();
    }

    /// <summary>
    /// Creates the managers as children of an existing object named "Singleton", except
    /// StateManager, which is found or created at the root. Order matters where a line uses a
    /// manager made just before it: the destroy event wiring, MatManager's shader dictionary, the
    /// Selector setting and the BundleLibrary delegates.
    /// </summary>
    protected virtual void SetupSingleton()
    {
        GameObject singletonObj = GameObject.Find("Singleton");
        GameObject tmpObj = null;

        GameObject stateObj=GameObject.Find("StateManager");
        if(stateObj==null)
            stateObj=new GameObject("StateManager");
        stateObj.AddComponent<StateManager>();

        tmpObj = new GameObject("ObjectManager");
        tmpObj.transform.parent = singletonObj.transform;
        tmpObj.AddComponent<ObjectManager>();

        tmpObj = new GameObject("UserObjectManager");
        tmpObj.transform.parent = singletonObj.transform;
        tmpObj.AddComponent<UserObjectManager>();

        // Both Instances must already exist; after this, each object destroyed through
        // ObjectManager is forwarded to UserObjectManager.
        ObjectManager.Instance.OnDestroyObject += new ObjectManager.DestroyObjectDelegate(UserObjectManager.Instance.OnDestroyObject);
        

        tmpObj = new GameObject("TextureManager");
        tmpObj.transform.parent = singletonObj.transform;
        tmpObj.AddComponent<TextureManager>();

        tmpObj = new GameObject("MaterialManager");
        tmpObj.transform.parent = singletonObj.transform;
        tmpObj.AddComponent<MaterialManager>();

        tmpObj = new GameObject("BundleLibrary");
        tmpObj.transform.parent = singletonObj.transform;
        tmpObj.AddComponent<BundleLibrary>();

        tmpObj = new GameObject("MatManager");
        tmpObj.transform.parent = singletonObj.transform;
        tmpObj.AddComponent<MatManager>();
        MatManager.Instance.InitShaderDict();

        tmpObj = new GameObject("MatChanger");
        tmpObj.transform.parent = singletonObj.transform;
        tmpObj.AddComponent<MatChanger>();
        // CensusManager lives on the same object as MatChanger.
        CensusManager mager=tmpObj.AddComponent<CensusManager>();

        tmpObj = new GameObject("SnapshotManager");
        tmpObj.transform.parent = singletonObj.transform;
        tmpObj.AddComponent<SnapshotManager>();
        tmpObj = new GameObject("SnapshotAnimTools");
        tmpObj.transform.parent = singletonObj.transform;
        tmpObj.AddComponent<SnapshotAnimTools>();

        // OrbitCamera.Instance must already exist; its snapshot, recover and readiness methods are
        // registered under "OrbitCamera" with the value 70, and the last two slots are left null.
        SnapshotDelegateInput cameraModule = new SnapshotDelegateInput(
            OrbitCamera.Instance.Snapshot,
            OrbitCamera.Instance.Recover,
            OrbitCamera.Instance.IsRecoverOk,
            null, null
        );
        SnapshotManager.Instance.RegSnapshotModule("OrbitCamera", cameraModule, 70);

        tmpObj = new GameObject("PickManager");
        tmpObj.transform.parent = singletonObj.transform;
        tmpObj.AddComponent<PickManager>();

        tmpObj = new GameObject("MouseEventSender");
        tmpObj.transform.parent = singletonObj.transform;
        // Three senders on one object, with buttonId 0, 1 and 2.
        for (int i = 0; i < 3; i++)
        {
            MouseEventSender mouseEventSender = tmpObj.AddComponent<MouseEventSender>();
            mouseEventSender.buttonId = i;
        }

        tmpObj = new GameObject("KeyboardEventSender");
        tmpObj.transform.parent = singletonObj.transform;
        tmpObj.AddComponent<KeyboardEventSender>();

        tmpObj = new GameObject("Selector");
        tmpObj.transform.parent = singletonObj.transform;
        tmpObj.AddComponent<Selector>();
        Selector.Instance.EnableMultiSelectCorner=UserInfo.enableMultiSelectCorner;

        tmpObj = new GameObject("CommandManager");
        tmpObj.transform.parent = singletonObj.transform;
        tmpObj.AddComponent<CommandManager>();

        tmpObj = new GameObject("MonitorManager");
        tmpObj.transform.parent = singletonObj.transform;
        tmpObj.AddComponent<MonitorManager>();

        tmpObj = new GameObject("SceneLoader");
        tmpObj.transform.parent = singletonObj.transform;
        tmpObj.AddComponent<SceneLoader>();

        tmpObj = new GameObject("PlacemarkManager");
        tmpObj.transform.parent = singletonObj.transform;
        tmpObj.AddComponent<PlacemarkManager>();

        tmpObj = new GameObject("WidgetManager");
        tmpObj.transform.parent = singletonObj.transform;
        tmpObj.AddComponent<WidgetManager>();

        tmpObj = new GameObject("LevelManager");
        tmpObj.transform.parent = singletonObj.transform;
        tmpObj.AddComponent<LevelManager>();

        tmpObj = new GameObject("FlowAnimManager");
        tmpObj.transform.parent = singletonObj.transform;
        tmpObj.AddComponent<FlowAnimManager>();

        tmpObj = new GameObject("Modifiers");
        tmpObj.transform.parent = singletonObj.transform;
        tmpObj.AddComponent<ModifierManager>();
        DefaultModifier.InitModifiers();

        tmpObj = new GameObject("PuttingCursor");
        tmpObj.transform.parent = singletonObj.transform;
        tmpObj.AddComponent<PuttingCursor>();

        tmpObj = new GameObject("BillboardConfiger");
        tmpObj.transform.parent = singletonObj.transform;
        tmpObj.AddComponent<BillboardConfiger>();

        tmpObj = new GameObject("FloorPlanTipManager");
        tmpObj.transform.parent = singletonObj.transform;
        tmpObj.AddComponent<FloorPlanTipManager>();

        tmpObj = new GameObject("ColliderHelper");
        tmpObj.transform.parent = singletonObj.transform;
        tmpObj.AddComponent<ColliderHelper>();

        //To Bind Monobehaviour function, form Console
        TorveLin.BundleLibrary.Instance.GetBundleMat = BaseApp_GetBundleMat;
        TorveLin.BundleLibrary.Instance.GetBundleWallMat = BaseApp_GetBundleWallMat;
        TorveLin.BundleLibrary.Instance.GetBundlePrefab = BaseApp_GetBundlePrefab;
        TorveLin.BundleLibrary.Instance.GetBundleSize = BaseApp_GetBundleSize;
    }

    /// <summary>
    /// Each lookup calls FindBundleObj and returns a field of the result, or null (Vector3.zero for
    /// size) for an unknown id.
    /// </summary>
    Material BaseApp_GetBundleMat(string bundleID)
    {
        BundleObj bundleObj = BundleLibrary.Instance.FindBundleObj(bundleID);
        if (bundleObj != null)
            return bundleObj.material;
        return null;
    }

    Material BaseApp_GetBundleWallMat(string bundleID)
    {
        BundleObj bundleObj = BundleLibrary.Instance.FindBundleObj(bundleID);
        if (bundleObj != null)
        {
            // A material bundle serves its main material as the wall material; other bundles
            // return their separate wallMaterial.
            if (bundleObj.IsMaterialBundle)
                return bundleObj.material;
            return bundleObj.wallMaterial;
        }
        return null;
    }

    GameObject BaseApp_GetBundlePrefab(string bundleID)
    {
        BundleObj bundleObj = BundleLibrary.Instance.FindBundleObj(bundleID);
        if (bundleObj != null)
            return bundleObj.prefab;
        return null;
    }

    Vector3 BaseApp_GetBundleSize(string bundleID)
    {
        BundleObj bundleObj = BundleLibrary.Instance.FindBundleObj(bundleID);
        if (bundleObj != null)
            return bundleObj.size;
        return Vector3.zero;
    }

    protected virtual void RegisterStates()
    {

    }

    /// <summary>
    /// Default raises OnSetupGUI when anyone has subscribed, then waits one fixed update.
    /// </summary>
    protected virtual IEnumerator SetupGUI()
    {
        if (OnSetupGUI != null)
            OnSetupGUI();

        yield return new WaitForFixedUpdate();
    }

    /// <summary>
    /// Helper for subclasses that builds the shared panels and overlays through GUIManager and
    /// raises the tooltip panel to the top depth.
    /// </summary>
    protected void InitBaseGUI()
    {
        GUIManager manager=GUIManager.Instance;
        manager.AddPanel<Switch3DPanel>();
        manager.AddPanel<PromptPanel>();
        manager.AddPanel<TooltipPanel>();
        TooltipPanel.Instance.Depth=GUIPanel.TopDepth;
        manager.AddPanel<UploadPanel>();

        manager.AddUI("uGUI/MiniMenu/Prefabs/TooltipsCanvas");
        manager.AddUI("uGUI/Prefabs/CmdConsolePanel");
        manager.AddUI("uGUI/Prefabs/SearchPanel");
        GameObject infoPushPanel=manager.AddUI("uGUI/Prefabs/InfoPushPanel");
        infoPushPanel.AddComponent<InfoPushPanel>().gameObject.SetActive(false);
        GameObject alertObj=manager.AddUI("uGUI/Prefabs/AlertPanel");
        alertObj.AddComponent<AlertPanel>();

        // When the bar fades out, a mouse prompt is shown with the argument 10, but only if a
        // PromptPanel exists.
        Dranonor.ProgressBar.Instance.FadeOutCallback=delegate(){
            if(PromptPanel.Instance)
                PromptPanel.Instance.ShowImage(PromptImageType.Mouse,10);
        };
    }

    /// <summary>
    /// Runs every frame from the start, not only after setup, so the simulated bar moves during
    /// loading.
    /// </summary>
    void Update()
    {
        if (validLicenseKey)
        {
            UpdateSimProgress();
            if (inited)
                UpdateFrame();
        }
    }

    protected virtual void UpdateFrame()
    {
        
    }

    /// <summary>
    /// Default waits one fixed update; a subclass builds the scene here, and ReSetup reruns it.
    /// </summary>
    protected virtual IEnumerator SetupScene()
    {
        yield return new WaitForFixedUpdate();
    }

    /// <summary>
    /// Starts InitBuildingFromFile without waiting on it; the base version only waits one fixed
    /// update.
    /// </summary>
    public void DelayInitBuildingFromFile(string buildingName, Building building)
    {
        StartCoroutine(InitBuildingFromFile(buildingName, building));
    }

    public virtual IEnumerator InitBuildingFromFile(string buildingName, Building bd)
    {
        yield return new WaitForFixedUpdate();
    }

    /// <summary>
    /// Polls BundleLibrary's pending count every fixed update and maps 1 - now/begin into
    /// WAIT_RESOURCE_DOWNLOAD (base 0.8, spacing 0.1); begin 10 and now 4 give 0.6, shown as 0.86.
    /// It ends when nothing is pending, and ends at once, with no division, when nothing was
    /// pending at the start.
    /// </summary>
    protected IEnumerator WaitingBundleDownload()
    {
        int countAtBegin = BundleLibrary.Instance.CurrentRequestAndWaitListCount();
        StepInfo info = GetStepInfo(StepInfo.WAIT_RESOURCE_DOWNLOAD);
        bool bComplete = false;
        while (true)
        {
            int countAtNow = BundleLibrary.Instance.CurrentRequestAndWaitListCount();
            if (countAtNow > 0)
            {
                float per = 1.0f - (float)countAtNow / (float)countAtBegin;
                float percent = info.basePercent + per * info.spacingPercent;
                ShowProgress(info.descript, percent);
            }
            else
            {
                bComplete = true;
            }

            if (bComplete)
                break;
            yield return new WaitForFixedUpdate();
        }//end while
    }

    /// <summary>
    /// COMPELETE carries 1.0, so ShowProgress hides the bar; handlers run only after the end of the
    /// frame.
    /// </summary>
    protected virtual IEnumerator SetupComplete()
    {
        ShowProgress(GetStepInfo(StepInfo.COMPELETE));
        yield return new WaitForEndOfFrame();
        if (OnCompelete != null)
            OnCompelete();

        stopWatch.Stop();
        UnityEngine.Debug.Log("Time elapsed: " + stopWatch.ElapsedMilliseconds);
    }

    #region Progress UI for Preview Scene

    /// <summary>
    /// Simulated bar advancing 0.02 per second, so it takes about 37.5 s to go from 0 to 0.75. It
    /// stops once a real step records 0.75 or more, or once the simulated value passes 0.75, and
    /// while running it overwrites progressPercent each frame.
    /// </summary>
    void UpdateSimProgress()
    {
        if (progressPercent < 0.75f && dumpProgressPercent <= 0.75f)
        {
            dumpProgressPercent += Time.deltaTime * 0.02f;
            progressPercent = dumpProgressPercent;
            Dranonor.ProgressBar.Instance.SetProgressBar(dumpProgressPercent * 100, progressText);
        }
    }

    #endregion

    protected virtual IEnumerator InitScript()
    {
        yield return 0;
    }    

    //change scene to a new scene by json data
    public void ChangeSceneJson(string jsonDataStr)
    {
        //destroy old total scene, start a new one.
        ObjectManager.Instance.DestroyObject(World.current);

        // The old world is destroyed even for an empty string; only a non-empty string reloads.
        // ReSetup skips the global, catalogue and GUI stages, so the existing managers and
        // catalogue stay in use.
        if (!string.IsNullOrEmpty(jsonDataStr))
        {
            SceneData.jsonString = jsonDataStr;
            SceneData.jsonData = JsonMapper.ToObject(SceneData.jsonString);
            inited = false;
            InitStepInfos();
            StartCoroutine(ReSetup());
        }
    }


    /// <summary>
    /// Reactivates the bar, zeroes its value and progressPercent, then reruns the scene, download
    /// wait and completion stages in order.
    /// </summary>
    IEnumerator ReSetup()
    {
        LevelManager.Instance.Reset();

        Dranonor.ProgressBar.Instance.gameObject.SetActive(true);
        Dranonor.ProgressBar.Instance.Progress.value = 0.0f;
        progressPercent = 0.0f;
        yield return StartCoroutine(SetupScene());
        yield return StartCoroutine(WaitingBundleDownload());
        yield return StartCoroutine(SetupComplete());
    }

    /// <summary>
    /// A null step shows "???" at 0.
    /// </summary>
    public virtual void ShowProgress(StepInfo info)
    {
        if (info == null)
        {
            ShowProgress("???", 0.0f);
            return;
        }

        ShowProgress(info.descript, info.basePercent);
    }

    /// <summary>
    /// Always records the text and fraction, but only touches the bar from 0.75 up. For example,
    /// 0.8 sets it to 80, and 1.0 sets 100 and hides it.
    /// </summary>
    public virtual void ShowProgress(string stepName, float percent)
    {
        progressPercent = percent;
        progressText = stepName;
        if (progressPercent < 0.75f)
            return;
        Dranonor.ProgressBar.Instance.SetProgressBar(percent * 100, stepName);
        if (percent * 100 >= 100)
            Dranonor.ProgressBar.Instance.Hide();
    }

    /// <summary>
    /// Empties each manager's contents (objects, textures, materials, bundles, commands) before
    /// destroying its component, then resets inited so Update stops calling UpdateFrame.
    /// </summary>
    public virtual void Clear()
    {
        GameObject singletonObj = GameObject.Find("Singleton");

        ObjectManager.Instance.DestroyAllObjects();
        Destroy(ObjectManager.Instance);
        Destroy(UserObjectManager.Instance);

        TextureManager.Instance.DestroyAllTextures();
        Destroy(TextureManager.Instance);

        MaterialManager.Instance.DestroyAllMaterials();
        Destroy(MaterialManager.Instance);

        BundleLibrary.Instance.Clear();
        Destroy(BundleLibrary.Instance);

        Destroy(SnapshotManager.Instance);
        Destroy(SnapshotAnimTools.Instance);

        Destroy(PickManager.Instance);
        Destroy(Selector.Instance);

        CommandManager.Instance.Clear();
        Destroy(CommandManager.Instance);

        Destroy(MonitorManager.Instance);
        Destroy(SceneLoader.Instance);
        Destroy(PlacemarkManager.Instance);

        Destroy(WidgetManager.Instance);        
        Destroy(LevelManager.Instance);
        Destroy(FlowAnimManager.Instance);
        Destroy(WebWork.Instance);
        inited = false;
    }

    /// <summary>
    /// Destroy takes effect later in the frame, so the scene at build index 0 is loaded only after
    /// the end of the frame that follows Clear.
    /// </summary>
    public void ChangeToWelcome()
    {
        Clear();
        StartCoroutine(DelayChangeToWelcome());
    }

    IEnumerator DelayChangeToWelcome()
    {
        yield return new WaitForEndOfFrame();
        UnityEngine.SceneManagement.SceneManager.LoadScene(0);
    }

    /// <summary>
    /// Hook called from OnApplicationQuit; the base does nothing.
    /// </summary>
    protected virtual void ExitApp()
    {
        
    }

    void OnApplicationQuit()
    {
        ExitApp();
    }
    #region Virtual Method
    /// <summary>
    /// Base defaults return neutral values (0, false, null or true), so a caller on a plain BaseApp
    /// gets a no-op.
    /// </summary>
    public virtual int GetMainPanelHeight()
    {
        return 0;
    }

    public virtual int GetCatalogPanelWidth()
    {
        return 0;
    }

    public virtual void ExportToMaxData(string fileName)
    { }
    #region MaxData
    public virtual void GetCustomServer()
    { }
    public virtual void SetMainPanelEnable(bool b)
    {}
    public virtual void SetCatalogPanelEnable(bool b)
    {}
    public virtual void SetUndoPanelEnable(bool b)
    {}
    public virtual void SetSimpleHandleEnable(bool b)
    {}
    public virtual void SetSavePanelEnable(bool b)
    {}
    public virtual void SetLevelPanelEnable(bool b)
    { }
    /// <summary>
    /// Unlike the other panel getters, this default reports true.
    /// </summary>
    public virtual bool GetLevelPanelEnable()
    {
        return true;
    }
    public virtual int GetSavePanelHeight() { return 0; }
    public virtual bool GetCatalogPanelEnable()
    {
        return false;
    }
    public virtual bool GetSavePanelEnable()
    {
        return false;
    }
    public virtual void SetFuncTabPanelEnable(bool b)
    { }
    public virtual void SetPrintScreenPanelEnable(bool b)
    { }
    public virtual bool GetPrintScreenPanelEnable()
    {
        return false;
    }
    public virtual bool GetColorPanelEnable()
    {
        return false;
    }
    public virtual void SetColorPanelEnable(bool b)
    { }
    public virtual void SetSearchPageEnable(bool b)
    { }
    public virtual void CloseExportDcvPanel()
    { }
    public virtual void ResetColorByPlacement(Placement plc)
    { }
    public virtual GUIPanel GetUndoePanel()
    {
        return null;
    }
    
    public virtual void UpdateMiniMenuWorldPos()
    { }
    public virtual void ShowMiniMenu(bool b)
    { }
    /// <summary>
    /// The command-driven floor plan and selection hooks return null or do nothing until a subclass
    /// overrides them.
    /// </summary>
    public virtual FloorPlan CloneFloorPlanByCmd(Building building, float offset, FloorPlan sourcePlan)
    {
        return null;
    }
    public virtual FloorPlan CreateFloorPlanByCmd(string flName, float ht, Building building)
    {
        return null;
    }
    public virtual void ClearFloorPlanByCmd(FloorPlan plan)
    { }
    public virtual void DestroySelectionByCmd()
    { }
    public virtual void MergeFloorPlanByCmd(FloorPlan srcPlan, FloorPlan destPlan)
    { }
    public virtual List<BaseObject> CloneSelectionByCmd()
    {
        return null;
    }
    public virtual void SocketClientSend(string jsonStr)
    { }
    public virtual string ExportToMax()
    {
        return null;
    }
    #endregion
    public virtual void SettingPanelEffects()
    { }
    /// <summary>
    /// Defaults to reporting that the settings panel is shown.
    /// </summary>
    public virtual bool SettingPanelGetShowState()
    {
        return true;
    }
    public virtual void SettingPanelShow(bool show)
    { }
    public virtual void SettingPanelGetButtonsState()
    { }
    public virtual void SetColorCorrectionCurves(bool b)
    { }
    public virtual void ShowPropPanel(bool b)
    { }
    public virtual bool OnMeasureUI()
    {
        return false;
    }
    public virtual void uSkyShow(bool b)
    { }

    public virtual void SetCtrlHandleTargets(List<BaseObject> targets)
    { }
    /// <summary>
    /// Defaults to true when no control handle logic is overridden.
    /// </summary>
    public virtual bool CtrlHandleUpdateProcess()
    {
        return true;
    }
    #endregion

    /// <summary>
    /// Empty by default; a subclass decides what an auto-save is and how to remove it.
    /// </summary>
    public virtual void DeleteAutoSave()
    {
        
    }

    #region BaseMap Module Methods
    /// <summary>
    /// Base map loading and visibility hooks, all empty in the base class.
    /// </summary>
    public virtual void LoadBaseMap(string url)
    {
    }
    public virtual void BaseMapHide()
    {
    }
    public virtual void BaseMapShow()
    {
    }
    #endregion

    #region ExportPanel
    /// <summary>
    /// Export panel hooks; the meaning of the type value is left to the overriding class.
    /// </summary>
    public virtual void ExportPanelType(int type) { }
    public virtual void ExportPanelExport() { }
    public virtual void ExportPanelShow(bool bl) { }
    #endregion
    void OnGUI()
    {
        
    }
}
}
