using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Dranonor;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

// The engine's state is global: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts the editor or the viewer as the start program does (player's Boot), runs frames until the
/// app has finished starting, and passes page lines to WebCall.
/// </summary>
static class Harness
{
    public const int FramesPerLine = 25;

    /// <summary>settings, when given, goes to SetSceneParam right after the start's own settings, before any frame.</summary>
    public static void Start(string mode, string sceneFile = null, string settings = null)
    {
        EngineLoop.Reset();
        CombineManagerReset.Reset();
        LineEditMode.Expect();
        Program.Boot(mode, sceneFile);
        if (settings != null) Program.Send("SetSceneParam " + settings);
        bool started = EngineLoop.RunUntil(() => BaseApp.Instance != null && BaseApp.Instance.IsInited, 6000);
        Assert.True(started, "the app did not finish starting");
    }

    /// <summary>A page line, "Method argument", then the frames that let queued commands run.</summary>
    public static void Send(string line)
    {
        Program.Send(line);
        EngineLoop.RunFrames(FramesPerLine);
    }

    /// <summary>What the page receives (Application.ExternalCall lines) while the line runs.</summary>
    public static string SendAndCapture(string line)
    {
        TextWriter old = Application.ExternalOutput;
        StringWriter captured = new StringWriter();
        Application.ExternalOutput = captured;
        try
        {
            Send(line);
        }
        finally
        {
            Application.ExternalOutput = old;
        }
        return captured.ToString();
    }

    /// <summary>The page's selection of these objects, by their ids, in place of none.</summary>
    public static void Select(params string[] ids)
    {
        Send("SetCommand {\"cmd\":\"SelectList\",\"oldObjList\":[],\"newObjList\":[\"" + string.Join("\",\"", ids) + "\"]}");
    }

    /// <summary>The user's click on a control (a Button, a Toggle), as the event system sends it, then frames.</summary>
    public static void Click(GameObject control)
    {
        Assert.True(control.activeInHierarchy, control.name + " is not shown");
        ExecuteEvents.Execute<IPointerClickHandler>(control, new PointerEventData(EventSystem.current), (h, d) => h.OnPointerClick((PointerEventData)d));
        EngineLoop.RunFrames(FramesPerLine);
    }

    /// <summary>The user's typing in a field: a click into it, the text, a click away (which ends the edit).</summary>
    public static void Type(UnityEngine.UI.InputField field, string text)
    {
        Assert.True(field.gameObject.activeInHierarchy, field.name + " is not shown");
        EventSystem.current.SetSelectedGameObject(field.gameObject);
        field.text = text;
        EventSystem.current.SetSelectedGameObject(null);
        EngineLoop.RunFrames(FramesPerLine);
    }

    /// <summary>Runs the job and asserts that it logs no error or exception (the stand-in logs those of Start,
    /// Update, SendMessage, coroutines and event handlers).</summary>
    public static void NoErrorsWhile(Action job)
    {
        System.Collections.Generic.List<string> errors = new System.Collections.Generic.List<string>();
        Application.LogCallback onLog = (message, stack, type) =>
        {
            if (type == LogType.Exception || type == LogType.Error || type == LogType.Assert) errors.Add(type + ": " + message + "\n" + stack);
        };
        Application.logMessageReceived += onLog;
        try
        {
            job();
        }
        finally
        {
            Application.logMessageReceived -= onLog;
        }
        Assert.True(errors.Count == 0, errors.Count + " error(s) logged:\n" + string.Join("\n", errors));
    }
}

/// <summary>
/// The editor's and the viewer's combine managers share one static, made when a scene with buildings
/// loads: one process runs one mode, the tests run both, so each start begins without it.
/// </summary>
class CombineManagerReset : CombineManager
{
    public static void Reset() { instance = null; }
}

/// <summary>
/// The line classes read the app's editing state once, when the class is first used: one process runs
/// one mode, the tests run both, so the first app that each start makes sets it again, as a new process would.
/// </summary>
static class LineEditMode
{
    static bool pending;

    static LineEditMode()
    {
        UnityEngine.SceneManagement.SceneManager.sceneLoaded += (scene, loadMode) =>
        {
            if (!pending || (scene.name != "EditScene" && scene.name != "ViewScene")) return;
            pending = false;
            CurveLine.IsEditMode = LongCurveLine.IsEditMode = BaseApp.Instance.IsEditing;
        };
    }

    public static void Expect() { pending = true; }
}

/// <summary>
/// A server on this machine (127.0.0.1) on a free port, for the tests whose job talks to one: each
/// request is answered by the given handler on a background thread until the server is closed.
/// </summary>
static class LocalServer
{
    public static HttpListener Start(Action<HttpListenerContext> answer, out string host)
    {
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();

        HttpListener server = new HttpListener();
        host = "http://127.0.0.1:" + port;
        server.Prefixes.Add(host + "/");
        server.Start();
        Thread thread = new Thread(() =>
        {
            while (server.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = server.GetContext(); }
                catch (Exception) { return; }
                // A request still open when the test closes the server fails here; it must not end the test run.
                try
                {
                    answer(ctx);
                    ctx.Response.Close();
                }
                catch (Exception) { }
            }
        });
        thread.IsBackground = true;
        thread.Start();
        return server;
    }
}
