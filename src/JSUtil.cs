/*
 * Static helpers that scripts reach as __JSUtil__ to work with Unity: type checks, resource
 * loading, IMGUI selection grids, wiring UI events to script functions, component lookup by type
 * name, and conversion of Unity arrays into script arrays. Each helper here that runs script code
 * catches JavaScriptException and passes a formatted message to JSManager.CatchError. Engine
 * access goes through JSManager.Instance, which must already be set.
 */
using Beebyte.Obfuscator;
using Jurassic;
using Jurassic.Library;
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Dranonor;

[Skip]
public class JSUtil {

    public static ObjectInstance jsUtilObject = null;

    /// <summary>
    /// t is compared by its ToString, so either a Type or a full type name string works.
    /// A name that matches no type in the loaded assemblies gives false.
    /// </summary>
    public static Boolean CheckType(object o, object t)
    {
        // The exact match comes first because IsSubclassOf gives false for equal types, so a
        // Building checked against Dranonor.Building would otherwise fail. A null o or t throws.
        if (o.GetType().ToString() == t.ToString())
        {
            return true;
        }

        Type sourceType = o.GetType();
        // A Type argument is used directly, while a name resolves only when it includes its
        // namespace. Interfaces never match, since IsSubclassOf follows base classes only.
        Type destType = t as Type ?? FindLoadedType(t.ToString());
        if (destType != null && sourceType.IsSubclassOf(destType))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Returns the first match in the order the assemblies are enumerated, or null.
    /// </summary>
    private static Type FindLoadedType(string name)
    {
        foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
        {
            Type found = a.GetType(name);
            if (found != null)
                return found;
        }
        return null;
    }

    public static Texture2D LoadResourceTexture2D(String path)
    {
        return Resources.Load(path, typeof(Texture2D)) as Texture2D;
    }

    public static GUISkin LoadResourceSkin(String path)
    {
        return Resources.Load(path, typeof(GUISkin)) as GUISkin;
    }

    /// <summary>
    /// Array elements that are not strings, such as a number 5, become null captions. Returns the
    /// index the user picks, or selected when nothing is clicked.
    /// </summary>
    public static int GUISelectionGrid(Rect rect, int selected, ArrayInstance texts, int xCount, GUIStyle style)
    {
        List<string> list = new List<string>();
        var enumerator = texts.ElementValues.GetEnumerator();
        while (enumerator.MoveNext())
        {
            list.Add(enumerator.Current as string);
        }

        return GUI.SelectionGrid(rect, selected, list.ToArray(), xCount, style);
    }

    public static int GUISelectionGrid(Rect rect, int selected, ArrayInstance texts, int xCount)
    {
        List<string> list = new List<string>();
        var enumerator = texts.ElementValues.GetEnumerator();
        while (enumerator.MoveNext())
        {
            list.Add(enumerator.Current as string);
        }
        return GUI.SelectionGrid(rect, selected, list.ToArray(), xCount);
    }


    /// <summary>
    /// Type.GetType with no assembly part in the name searches only the calling assembly and
    /// mscorlib. A name it cannot resolve is published as null.
    /// </summary>
    public static void ImportType(string name, string type)
    {
        Type t = System.Type.GetType(type);
        JSManager.Instance.engine.SetGlobalValue(name, t);
    }

    public static void CallFunction(FunctionInstance func)
    {
        // Forwards to the params overload with a null argument array.
        CallFunction(func, null);
    }

    /// <summary>
    /// Runs func with undefined as this. Only a JavaScriptException is caught and reported, and
    /// other exceptions reach the caller.
    /// </summary>
    public static void CallFunction(FunctionInstance func, params object[] param)
    {
        try
        {
            func.Call(Undefined.Value, param);
        }
        catch (JavaScriptException e)
        {
            LogError(e);
        }
    }

    public static void CallMemberFunction(ObjectInstance obj, string funcName)
    {
        CallMemberFunction(obj, funcName, null);
    }

    public static void CallMemberFunction(ObjectInstance obj, string funcName, params object[] param)
    {
        try
        {
            obj.CallMemberFunction(funcName, param);
        }
        catch (JavaScriptException e)
        {
            LogError(e);
        }
    }

    public static void ExecuteScriptFile(string jsFile)
    {
        try
        {
            JSManager.Instance.engine.ExecuteFile(jsFile);
        }
        catch (JavaScriptException e)
        {
            LogError(e);
        }

    }

    public static void ExecuteScriptString(string scriptString)
    {
        try
        {
            JSManager.Instance.engine.Execute(scriptString);
        }
        catch (JavaScriptException e)
        {
            LogError(e);
        }
    }

    /// <summary>
    /// Builds "stack message line function ", with a space after each part, and routes it through
    /// CatchError so it is logged and raised on CatchInfoEvent.
    /// </summary>
    static void LogError(JavaScriptException e)
    {
		string errMessage = e.JavaScriptStackTrace + " ";
		errMessage += e.Message + " ";
		errMessage += e.LineNumber + " ";
		errMessage += e.FunctionName + " ";

		JSManager.Instance.CatchError(errMessage);
    }

    static public void RegButtonClick(Button btn, FunctionInstance func)
    {
        // Each call adds one more listener and none is removed here, so registering twice runs
        // func twice per click.
        btn.onClick.AddListener(
            delegate ()
            {
                JSUtil.CallFunction(func);
            });
    }

    static public void RegToggleClick(Toggle tg, FunctionInstance func)
    {
        // The new toggle value is discarded, so func is not given it.
        tg.onValueChanged.AddListener(
            delegate (bool a)
            {
                JSUtil.CallFunction(func);
            });
    }

    static public Text GetTextComponent(Transform tr)
    {
        return tr.GetComponent<Text>();
    }

    static public Image GetImageComponent(Transform tr)
    {
        return tr.GetComponent<Image>();
    }

    static public Button GetButtonComponent(Transform tr)
    {
        return tr.GetComponent<Button>();
    }

    static public UITrackObject AddUITrackObject(GameObject go)
    {
        return go.AddComponent<UITrackObject>();
    }

    static public UITrackPos AddUITrackPos(GameObject go)
    {
        return go.AddComponent<UITrackPos>();
    }

    static public Sprite CreateSprite(Texture2D tex, Rect rect, Vector2 pos)
    {
        return Sprite.Create(tex, rect, pos);
    }

    static public void ExternalCall(string funcName, string jsonString)
    {
        Application.ExternalCall(funcName, jsonString);
    }

    static public ArrayInstance GetMeshVertices(Mesh mesh)
    {
        // Mesh.vertices returns a copy, so the result shows the mesh only as it is at this call.
        Vector3[] vertives = mesh.vertices;
        ArrayInstance instance = JSManager.Instance.engine.Array.Construct();
        for (uint i = 0; i < vertives.Length; ++i)
        {
            // Each Vector3 is wrapped and stored under index i. The false argument means a failed
            // set does not throw.
            instance.SetPropertyValue(i, new ClrInstanceWrapper(JSManager.Instance.engine, vertives[i]), false);
        }
        return instance;
    }

    static public Component GetComponent(string type, Transform trans)
    {
        // The assembly name is everything before the last dot, so UnityEngine.AudioSource loads
        // the assembly UnityEngine. A name without a dot makes Remove(-1) throw.
        int _index = type.LastIndexOf(".");
        string str = type.Remove(_index);
        Assembly assembly_t = Assembly.Load(str);
        Type t = assembly_t.GetType(type);
        var c = trans.GetComponent(t);
        if (c == null)
            return null;
        return c;
    }

    static public Component AddComponent(string type, Transform trans)
    {
        // Only types inside the UnityEngine assembly resolve here.
        Assembly assembly_unity = Assembly.Load("UnityEngine");
        Type t = assembly_unity.GetType(type);
        return trans.gameObject.AddComponent(t);
    }


    // type like "UnityEngine.AudioSource"
    static public ArrayInstance GetComponentsInChildren(string type, Transform trans)
    {
        Assembly assembly_unity = Assembly.Load("UnityEngine");
        Type t = assembly_unity.GetType(type);
        // Searches trans's own object and its active children, and this overload skips inactive
        // ones.
        var comps = trans.gameObject.GetComponentsInChildren(t);
        ArrayInstance instance = JSManager.Instance.engine.Array.Construct();
        for (uint i = 0; i < comps.Length; ++i)
        {
            instance.SetPropertyValue(i, new ClrInstanceWrapper(JSManager.Instance.engine, comps[i]), false);
        }
        return instance;
    }
}
