// The start: does the engine's part (builds each scene's objects, runs the frames) and the web page's part
// (sends the settings and the scene, then passes each input line "Method argument" to WebCall by SendMessage).
// Debug output goes to standard error, the page calls (Application.ExternalCall) to standard output.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using Dranonor;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

public static class Program
{
    const string FirstScene = "StartScene";
    const string AppObject = "App";
    // Frames run after a line before the next one is passed, so queued commands have run.
    const int FramesPerLine = 25;
    // Frames to wait for the app to finish starting before lines are passed anyway.
    const int StartFrames = 6000;

    static string dataDir;

    static int Main(string[] args)
    {
        string mode = args.Length > 0 ? args[0] : string.Empty;
        if (mode != "edit" && mode != "view")
        {
            Console.Error.WriteLine("usage: player edit|view [scene.json]");
            return 2;
        }
        Boot(mode, args.Length > 1 ? args[1] : null);

        BlockingCollection<string> lines = new BlockingCollection<string>();
        Thread reader = new Thread(() =>
        {
            string line;
            while ((line = Console.In.ReadLine()) != null) lines.Add(line);
            lines.CompleteAdding();
        });
        reader.IsBackground = true;
        reader.Start();

        int gap = 0, waited = 0;
        while (!EngineLoop.QuitRequested)
        {
            bool ready = BaseApp.Instance == null || BaseApp.Instance.IsInited || waited > StartFrames;
            if (!ready && ++waited == StartFrames) Console.Error.WriteLine("player: the app has not finished starting");
            string next;
            if (ready && gap <= 0 && lines.TryTake(out next))
            {
                if (next.Trim().Length > 0) Send(next);
                gap = FramesPerLine;
                waited = 0;
            }
            else if (gap <= 0 && ready && lines.IsCompleted) break;
            EngineLoop.RunFrame();
            gap--;
            if (lines.Count == 0 && !lines.IsCompleted) Thread.Sleep(5);
        }
        return EngineLoop.ExitCode;
    }

    // Builds the first scene, then does what the page does once the player is up: sends the settings,
    // then opens the editor or the viewer with a scene (a file; the viewer's default is the shipped one).
    public static void Boot(string mode, string sceneFile)
    {
        dataDir = Path.Combine(AppContext.BaseDirectory, "data");
        Application.dataPath = dataDir;
        Resources.Folder = Path.Combine(dataDir, "Resources");
        SceneManager.BuildScenes.Clear();
        SceneManager.BuildScenes.AddRange(new string[] { FirstScene, "EditScene", "ViewScene" });
        SceneManager.SceneBuilder = BuildScene;
        SceneManager.LoadScene(FirstScene);

        Send("SetSceneParam @settings.json");
        string scene = sceneFile != null ? "@" + sceneFile : (mode == "view" ? "@scene.json" : string.Empty);
        Send((mode == "edit" ? "EditScene " : "PreviewScene ") + scene);
    }

    // The page's SendMessage: "Method argument"; an argument "@file" is that file's text (the page
    // fetching it), the file taken from the current folder or the data folder.
    public static void Send(string line)
    {
        line = line.Trim();
        int space = line.IndexOf(' ');
        string method = space < 0 ? line : line.Substring(0, space);
        string arg = space < 0 ? string.Empty : line.Substring(space + 1).Trim();
        if (arg.StartsWith("@"))
        {
            string file = arg.Substring(1);
            if (!File.Exists(file)) file = Path.Combine(dataDir, file);
            if (!File.Exists(file))
            {
                Console.Error.WriteLine("player: no file " + arg.Substring(1));
                return;
            }
            arg = File.ReadAllText(file);
        }
        GameObject app = GameObject.Find(AppObject);
        if (app == null)
        {
            Console.Error.WriteLine("player: no " + AppObject + " object in the scene");
            return;
        }
        app.SendMessage(method, arg);
    }

    // The objects each scene held: the app object (WebCall, and EditApp or ViewApp), the main camera,
    // the light, the event system, the managers' parent, the sky, the line tool, and the viewpoint and
    // way-point managers and panels.
    static void BuildScene(string name)
    {
        SceneManager.SetActiveSceneName(name);

        GameObject cam = new GameObject("Main Camera");
        cam.tag = "MainCamera";
        cam.AddComponent<Camera>();

        new GameObject("Directional light").AddComponent<Light>().type = LightType.Directional;

        new GameObject("EventSystem").AddComponent<EventSystem>();

        GameObject app = new GameObject(AppObject);
        if (name == "EditScene" || name == "ViewScene")
        {
            new GameObject("Singleton");
            new GameObject("uSkyManager_Fog").AddComponent<uSkyManager>();
            cam.AddComponent<UnityStandardAssets.ImageEffects.ColorCorrectionCurves>();
            // The line tool and its delete prompt (a panel with a title and a text), which the page's
            // line commands use.
            new GameObject("LineTool").AddComponent<LineTool>();
            DelectRequestPanel deletePrompt = new GameObject("DelectRequestPanel").AddComponent<DelectRequestPanel>();
            deletePrompt.panel = new GameObject("Panel");
            deletePrompt.panel.transform.SetParent(deletePrompt.transform, false);
            deletePrompt.title = new GameObject("Title").AddComponent<UnityEngine.UI.Text>();
            deletePrompt.title.transform.SetParent(deletePrompt.panel.transform, false);
            deletePrompt.content = new GameObject("Content").AddComponent<UnityEngine.UI.Text>();
            deletePrompt.content.transform.SetParent(deletePrompt.panel.transform, false);
            // The viewpoint and way-point managers, the viewpoint web service, and the viewpoint panels'
            // switch with its panels and the animation's play bar (a shipped prefab). The viewer's animation
            // manager comes with its viewpoint canvas (ViewApp.SetupGUI), once the app knows the host address
            // that its Start loads the animation list from.
            new GameObject("ViewPointWebServer").AddComponent<ViewPointWebServer>();
            new GameObject("ViewPointManager").AddComponent<ViewPointManager>();
            if (name == "EditScene") new GameObject("ViewPointAnimManager").AddComponent<ViewPointAnimManager>();
            new GameObject("WayPointManager").AddComponent<WayPointManager>();
            GameObject.Instantiate(Resources.Load<GameObject>("uGUI/ViewPoint/ViewPointUI")).name = "ViewPointUI";
            if (name == "EditScene") app.AddComponent<GallaTo.EditApp>();
            else app.AddComponent<QuameLor.ViewApp>();
        }
        app.AddComponent<WebCall>();
    }
}
