/*
 * Hosts the Jurassic script engine for the scene. It publishes Unity types, program types, manager
 * singletons and two UI roots as script globals, loads the script files that config.js lists, and
 * calls a script render callback every frame. Scripts reach this component through the _jsManager_
 * global to attach named JSComponent scripts to GameObjects, to create or destroy GameObjects, and
 * to report output or errors. Output and errors go to the Unity log and to the PrintInfoEvent and
 * CatchInfoEvent subscribers. Objects that scripts create are tracked by ID, and adding or
 * removing one marks the matching container of the parent FloorPlan as dirty. InitGlobalValue
 * relies on Awake having set Instance, and the engine field must be assigned before either setup
 * method runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Jurassic;
using Jurassic.Library;
using Beebyte.Obfuscator;
using Dranonor;
using QuameLor;
using static Dranonor.LoftSection;
using UnityEngine.Profiling;
using FloorPlan = Dranonor.FloorPlan;
using World = Dranonor.World;
using Building = Dranonor.Building;
using ObjectFactory = Dranonor.ObjectFactory;

public class JSManager : MonoBehaviour
{
    /// <summary>
    /// Not assigned anywhere in this class, yet every setup and execution method here dereferences
    /// it, so it must be set from outside first.
    /// </summary>
    public ScriptEngine engine;

    /// <summary>
    /// Scripts can set this through _jsManager_. While it is non-null, Update calls it once per
    /// frame with undefined as this, and any exception it throws is not caught here.
    /// </summary>
    public FunctionInstance renderCallback;

    public event Action<String> CatchInfoEvent;
    public event Action<String> PrintInfoEvent;
    /// <summary>
    /// Read by InitScriptFilesInWeb right after config.js executes, so by then config.js must leave
    /// it holding the script file names, relative to StreamingAssets/Scripts, in load order.
    /// </summary>
    public ArrayInstance loadScriptArrayInstance;
    /// <summary>
    /// A null value is logged as an empty line. The same text goes to PrintInfoEvent when it has
    /// subscribers.
    /// </summary>
    public void Print(object objInfo)
    {
        string s = string.Empty;
        if (objInfo != null)
        {
            s = objInfo.ToString();
        }
        Debug.Log(s);

        if (PrintInfoEvent != null)
        {
            PrintInfoEvent(s);
        }
    }

    /// <summary>
    /// JSUtil.LogError sends script exceptions here. The message is logged as a Unity error and
    /// raised on CatchInfoEvent unchanged.
    /// </summary>
    public void CatchError(String msg)
    {
        Debug.LogError(msg);

        if (CatchInfoEvent != null)
        {
            CatchInfoEvent(msg);
        }
    }

    private string jsScriptConfigPath;
    /// <summary>
    /// Keyed by BaseObject.ID. An entry is held from AddObjectBornInScript until a Remove or
    /// Destroy method here drops it.
    /// </summary>
    private Dictionary<string, BaseObject> objectsBornInScript = new Dictionary<string, BaseObject>();
    public static JSManager Instance { get; private set; }
    private void Awake()
    {
        // Set on every Awake and never cleared, so JSUtil and later InitGlobalValue calls see the
        // most recently awakened JSManager.
        Instance = this;
        jsScriptConfigPath = Application.streamingAssetsPath + "/Scripts/config.js";
    }

    // Use this for initialization
    private void Start()
    {
	}
	
	// Update is called once per frame
	private void Update()
	{
	    if (renderCallback != null)
	    {
	        renderCallback.Call(Undefined.Value);
	    }
	}

    public void InitGlobalValue()
    {
		MouseEventSender.InitScriptEvent();
		KeyboardEventSender.InitScriptEvent();
            
        // Lets scripts use the Type values registered below as constructors and static members,
        // for example new Vector3(1, 2, 3) or Mathf.Clamp(5, 0, 3), which gives 3.
        engine.EnableExposedClrTypes = true;
        // Singleton instances are captured as they are at this call. A manager whose Instance is
        // still null here is published as null and is not refreshed later.
        engine.SetGlobalValue("_scriptConsole_", ScriptConsole.Instance);
        engine.SetGlobalValue("Debug", typeof(Debug));
        engine.SetGlobalValue("_objectManager_", ObjectManager.Instance);
        engine.SetGlobalValue("_userObjectManager_", UserObjectManager.Instance);
        engine.SetGlobalValue("_pickManager_", PickManager.Instance);
        engine.SetGlobalValue("_levelManager_", LevelManager.Instance);
        engine.SetGlobalValue("_jsManager_", Instance);
        engine.SetGlobalValue("_objectFactory_", ObjectFactory.Instance);
        engine.SetGlobalValue("_webServer_", WebServer.Instance);
        engine.SetGlobalValue("_orbitCamera_", OrbitCamera.Instance);
        engine.SetGlobalValue("_stateManager_", StateManager.Instance);
        engine.SetGlobalValue("_guiManager_", GUIManager.Instance);
        engine.SetGlobalValue("_baseApp_", BaseApp.Instance);
        engine.SetGlobalValue("_commandManager_", CommandManager.Instance);
        engine.SetGlobalValue("_selector_", Selector.Instance);

        // Unity and UI types are published under their own names, so script code can name them as
        // C# does.
        engine.SetGlobalValue("GameObject", typeof(GameObject));
        engine.SetGlobalValue("Transform", typeof(Transform));
        engine.SetGlobalValue("RectTransform", typeof(RectTransform));
        engine.SetGlobalValue("AudioSource", typeof(AudioSource));
        engine.SetGlobalValue("Rigidbody", typeof(Rigidbody));
        engine.SetGlobalValue("Application", typeof(Application));
        engine.SetGlobalValue("SystemInfo", typeof(SystemInfo));
        engine.SetGlobalValue("NetworkReachability", typeof(NetworkReachability));
        engine.SetGlobalValue("RuntimePlatform", typeof(RuntimePlatform));
        engine.SetGlobalValue("Time", typeof(Time));
        engine.SetGlobalValue("SendMessageOptions", typeof(SendMessageOptions));
        engine.SetGlobalValue("Canvas", typeof(Canvas));
        engine.SetGlobalValue("RenderMode", typeof(RenderMode));
        engine.SetGlobalValue("Vector2", typeof(Vector2));
        engine.SetGlobalValue("Vector3", typeof(Vector3));
        engine.SetGlobalValue("Plane", typeof(Plane));
        engine.SetGlobalValue("Color", typeof(Color));
        engine.SetGlobalValue("Color32", typeof(Color32));
        engine.SetGlobalValue("Input", typeof(Input));
        engine.SetGlobalValue("Mathf", typeof(Mathf));
        engine.SetGlobalValue("Quaternion", typeof(Quaternion));
        engine.SetGlobalValue("Random", typeof(UnityEngine.Random));
        engine.SetGlobalValue("GUIText", typeof(GUIText));
        engine.SetGlobalValue("WaitForSeconds", typeof(WaitForSeconds));
        engine.SetGlobalValue("ParticleSystem", typeof(ParticleSystem));
        engine.SetGlobalValue("PrimitiveType", typeof(PrimitiveType));
        engine.SetGlobalValue("Renderer", typeof(Renderer));
        engine.SetGlobalValue("MeshRenderer", typeof(MeshRenderer));
        engine.SetGlobalValue("LineRenderer", typeof(LineRenderer));
        engine.SetGlobalValue("MeshFilter", typeof(MeshFilter));
        engine.SetGlobalValue("Shader", typeof(Shader));
        engine.SetGlobalValue("Material", typeof(Material));
        engine.SetGlobalValue("Texture", typeof(Texture));
        engine.SetGlobalValue("Resources", typeof(Resources));
        engine.SetGlobalValue("GUI", typeof(GUI));
        engine.SetGlobalValue("GUIStyle", typeof(GUIStyle));
        engine.SetGlobalValue("GUISkin", typeof(GUISkin));
        engine.SetGlobalValue("Light", typeof(Light));
        engine.SetGlobalValue("Image", typeof(Image));
        engine.SetGlobalValue("Button", typeof(Button));
        engine.SetGlobalValue("Toggle", typeof(Toggle));
        engine.SetGlobalValue("Text", typeof(Text));
        engine.SetGlobalValue("Font", typeof(Font));
        engine.SetGlobalValue("TextAnchor", typeof(TextAnchor));
        engine.SetGlobalValue("Sprite", typeof(Sprite));
        engine.SetGlobalValue("Rect", typeof(Rect));
        engine.SetGlobalValue("Screen", typeof(Screen));
        engine.SetGlobalValue("WWW", typeof(WWW));
        engine.SetGlobalValue("Texture2D", typeof(Texture2D));
        engine.SetGlobalValue("TextureFormat", typeof(TextureFormat));

        engine.SetGlobalValue("LayerMask", typeof(LayerMask));
        engine.SetGlobalValue("BoxCollider", typeof(BoxCollider));
        engine.SetGlobalValue("MeshCollider", typeof(MeshCollider));
        engine.SetGlobalValue("Collider", typeof(Collider));
        engine.SetGlobalValue("Input", typeof(Input));
        engine.SetGlobalValue("Random", typeof(UnityEngine.Random));
        engine.SetGlobalValue("Ray", typeof(Ray));

		
		
        // Types from this program get double-underscore names, which keeps them apart from the
        // Unity names above.
        engine.SetGlobalValue("__BundleLibrary__", typeof(BundleLibrary));
        engine.SetGlobalValue("__BundleState__", typeof(BundleState));
		engine.SetGlobalValue("__MouseEventSender__", typeof(MouseEventSender));
		engine.SetGlobalValue("__KeyboardEventSender__", typeof(KeyboardEventSender));
        engine.SetGlobalValue("__World__", typeof(World));
        engine.SetGlobalValue("__BaseObject__", typeof(BaseObject));
        engine.SetGlobalValue("__Building__", typeof(Building));
        engine.SetGlobalValue("__FloorPlan__", typeof(FloorPlan));
        engine.SetGlobalValue("__Placement__", typeof(Placement));
        engine.SetGlobalValue("__PlacementGroup__", typeof(PlacementGroup));
        engine.SetGlobalValue("__CurveLine__", typeof(CurveLine));
        engine.SetGlobalValue("__DoorOrWindow__", typeof(DoorOrWindow));
        engine.SetGlobalValue("__Text3D__", typeof(Text3D));
		engine.SetGlobalValue("__CurveLineDecorateParam__", typeof(CurveLineDecorateParam));
        
        // GameObject.Find only finds active objects. A missing PanelRoot leaves this global null,
        // while a missing UIRoot throws when .transform is read.
        engine.SetGlobalValue("_guiRootObj_", GameObject.Find("PanelRoot"));
        engine.SetGlobalValue("_uiRoot_", GameObject.Find("UIRoot").transform);
        
        engine.SetGlobalValue("__JSComponent__", typeof(JSComponent));
        engine.SetGlobalValue("__JSYield__", typeof(JSYield));
        engine.SetGlobalValue("__JSUtil__", typeof(JSUtil));
        engine.SetGlobalValue("__JSDownloader__", typeof(JSDownloader));
        engine.SetGlobalValue("__CmdReloadScene__", typeof(CmdReloadScene));
        engine.SetGlobalValue("__VectorLine__", typeof(VectorLineScript));
        engine.SetGlobalValue("__ArrowLineDecorateParam__", typeof(ArrowLineDecorateParam));
        // Only the SectionType enum reached through LoftSection is published, under the name
        // __LoftSection__.
        engine.SetGlobalValue("__LoftSection__", typeof(SectionType));
    }

    /// <summary>
    /// Coroutine. Fetches config.js with WWW and executes it, then fetches and executes each listed
    /// file, each download waiting for the previous file to finish. A JavaScript error in config.js
    /// is only logged, but an error in a listed file stops all later files from loading.
    /// </summary>
    public IEnumerator InitScriptFilesInWeb()
    {
        string jsScriptConfigPath = Application.streamingAssetsPath + "/Scripts/config.js";
        if (jsScriptConfigPath.IndexOf("http") == -1)
            jsScriptConfigPath = "file:///" + jsScriptConfigPath;
        WWW www = new WWW(jsScriptConfigPath);
        yield return www;
        string scriptStr = www.text;
        // Empty text skips both the config execution and every listed file.
        if (!string.IsNullOrEmpty(scriptStr))
        {
            try
            {
                engine.Execute(scriptStr);
            }
            catch (JavaScriptException e)
            {
                Debug.LogError(e.JavaScriptStackTrace);
            }
            List<string> scripts = new List<string>();
            // Reads values through Properties and stops once Length of them have been taken. For a
            // three-name array the loop ends after the third value, so properties enumerated after
            // the elements are not taken as file names.
            var ait = loadScriptArrayInstance.Properties.GetEnumerator();
            int xx = 0;
            while (ait.MoveNext())
            {
                var vs = ait.Current.Value.ToString();
                scripts.Add(vs);
                xx++;
                if (xx >= (int)loadScriptArrayInstance.Length)
                    break;
            }
            for (int i = 0; i < scripts.Count; i++)
            {
                // Each name is resolved against StreamingAssets/Scripts, so an entry like
                // ui/menu.js loads Scripts/ui/menu.js.
                string jsFile = Application.streamingAssetsPath + "/Scripts/" + scripts[i];
                if (jsFile.IndexOf("http") == -1)
                    jsFile = "file:///" + jsFile;
                www = new WWW(jsFile);
                yield return www;
                scriptStr = www.text;
                try
                {
                    // Every file runs in the same engine, so globals defined by earlier files are
                    // visible to later ones.
                    engine.Execute(scriptStr);
                }
                catch (JavaScriptException e)
                {
                    Debug.LogError(e.JavaScriptStackTrace);
                    break;
                }
            }
        }
    }

    public void InitScripts(string scriptString)
    {
    }

    /// <summary>
    /// A JavaScriptException is logged by its stack trace only and not passed to CatchError, so
    /// CatchInfoEvent is not raised. Other exception types reach the caller.
    /// </summary>
    public void ExecuteScriptString(string scriptStr)
    {
        try
        {
            engine.Execute(scriptStr);
        }
        catch (JavaScriptException e)
        {
            Debug.LogError(e.JavaScriptStackTrace);
        }
    }
    /// <summary>
    /// Adds a new JSComponent on each call, so one GameObject can carry several scripts told apart
    /// by nm. The script object passed in is returned as it is.
    /// </summary>
    public ObjectInstance AddScript(GameObject go, ObjectInstance script, string nm)
    {
        JSComponent c = go.AddComponent<JSComponent>();
        c.Initialize(script);
        c.Name = nm;
        return script;
    }

    /// <summary>
    /// Removes whichever JSComponent GetComponent returns, regardless of name. Unity's Destroy
    /// takes effect at the end of the frame, so the component can still be found until then.
    /// </summary>
    public void RemoveScript(GameObject go)
    {
        JSComponent c = go.GetComponent<JSComponent>();
        Destroy(c);
    }
    /// <summary>
    /// Destroys only the first component whose Name equals nm. Other components with the same name
    /// stay.
    /// </summary>
    public void RemoveScript(GameObject go, string nm)
    {
        JSComponent[] cs = go.GetComponents<JSComponent>();
        foreach (JSComponent c in cs)
        {
            if (c.Name == nm)
            {
                Destroy(c);
                break;
            }
        }
    }
    /// <summary>
    /// Gives the objInst of the first component named nm, or null when no component matches.
    /// </summary>
    public ObjectInstance GetScript(GameObject go, string nm)
    {
        JSComponent[] cs = go.GetComponents<JSComponent>();
        foreach (JSComponent c in cs)
        {
            if (c.Name == nm)
            {
                return c.objInst;
            }
        }
        return null;

    }
    /// <summary>
    /// A null GameObject is ignored. Otherwise every JSComponent on the object itself is destroyed,
    /// but none on its children.
    /// </summary>
    public void RemoveAllScripts(GameObject gameObject)
    {
        if (gameObject == null)
            return;
        JSComponent[] cs = gameObject.GetComponents<JSComponent>();
        foreach (JSComponent c in cs)
        {
            Destroy(c);
        }
    }

    /// <summary>
    /// Unity's Destroy is deferred, so the object disappears at the end of the current frame.
    /// </summary>
    public void DestroyGameObject(GameObject obj)
    {
        GameObject.Destroy(obj);
    }
    /// <summary>
    /// The new object starts with only a Transform.
    /// </summary>
    public GameObject CreateGameObject(string nm)
    {
        GameObject obj = new GameObject();
        obj.name = nm;
        return obj;
    }
    /// <summary>
    /// Clones obj with its components and children, and Unity adds a (Clone) suffix to the copy's
    /// name.
    /// </summary>
    public GameObject InstantGameObj(GameObject obj)
    {
        return Instantiate(obj);
    }


    /// <summary>
    /// A repeated ID keeps the first object registered under it. Dirty flags are set only when the
    /// parent is a FloorPlan, so an object under any other parent is tracked but nothing is marked
    /// dirty.
    /// </summary>
    public void AddObjectBornInScript(BaseObject bo)
    {
        if (!objectsBornInScript.ContainsKey(bo.ID))
            objectsBornInScript[bo.ID] = bo;

        FloorPlan fp = bo.ParentObject as FloorPlan;
        if (fp == null)
            return;

        ObjectManager.Instance.IsObjectDataDirty = true;
        SetContainerDirty(fp, bo.ClsID);
    }

    /// <summary>
    /// Unlike the add path, object data is marked dirty whatever the parent is, while the container
    /// flag still needs a FloorPlan parent.
    /// </summary>
    public void RemoveObjectBornInScript(BaseObject bo)
    {
        if (objectsBornInScript.ContainsKey(bo.ID))
            objectsBornInScript.Remove(bo.ID);

        FloorPlan fp = bo.ParentObject as FloorPlan;
        ObjectManager.Instance.IsObjectDataDirty = true;
        if (fp == null)
            return;
        SetContainerDirty(fp, bo.ClsID);
    }

    /// <summary>
    /// Also used by ScriptManager for the objects its scripts create or remove.
    /// </summary>
    public static void SetContainerDirty(FloorPlan fp, int clsID)
    {
        // Maps ClsID to the FloorPlan container to rebuild; for example, 3 marks placements and 17
        // marks 3D texts. Other IDs set no container flag.
        switch (clsID)
        {
            // Only the flag for the matching container is set, and no flag is ever cleared here.
            case ObjectFactory.CLSID_ARROWDATALINE:
                fp.ArrowDataLinesContainerDirty = true;
                break;
            case ObjectFactory.CLSID_ARROWLINE:
                fp.ArrowLinesContainerDirty = true;
                break;
            case ObjectFactory.CLSID_CURVELINE:
                fp.CurveLinesContainerDirty = true;
                break;
            case ObjectFactory.CLSID_LEAKWATERLINE:
                fp.LeakWaterLinesContainerDirty = true;
                break;
            case ObjectFactory.CLSID_PLACEMENT:
                fp.PlacementsContainerDirty = true;
                break;
            case ObjectFactory.CLSID_PLACEMENTGROUP:
                fp.GroupsContainerDirty = true;
                break;
            case ObjectFactory.CLSID_POLYGON:
                fp.PolygonsContainerDirty = true;
                break;
            case ObjectFactory.CLSID_ROUTE:
                fp.RoutesContainerDirty = true;
                break;
            case ObjectFactory.CLSID_TEXT3D:
                fp.Text3DsContainerDirty = true;
                break;
            case ObjectFactory.CLSID_PIPELINE:
                fp.PipeLinesContainerDirty = true;
                break;
            default: break;
        }
    }

    /// <summary>
    /// Forgets the tracked objects without destroying them, so DestroyAllObjectsBornInScript can no
    /// longer reach them.
    /// </summary>
    public void RemoveAllObjectsBornInScript()
    {
        objectsBornInScript.Clear();
    }

    /// <summary>
    /// Destroys each tracked object through ObjectManager, then empties the dictionary.
    /// </summary>
    public void DestroyAllObjectsBornInScript()
    {
        foreach (var bo in objectsBornInScript)
        {
            ObjectManager.Instance.DestroyObject(bo.Value);
        }
        objectsBornInScript.Clear();
    }
}
