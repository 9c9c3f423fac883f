// Stand-in for the Unity engine: SceneManagement. LoadScene clears the scene's objects and asks the start
// program (SceneManager.SceneBuilder) to build the named scene.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1
    }

    public struct Scene : IEquatable<Scene>
    {
        internal string m_Name;
        internal int m_Handle;

        internal Scene(string name, int handle) { m_Name = name; m_Handle = handle; }

        public string name { get { return m_Name ?? ""; } set { m_Name = value; } }
        public string path { get { return string.IsNullOrEmpty(m_Name) ? "" : "Assets/" + m_Name + ".unity"; } }
        public bool isLoaded { get { return m_Handle != 0; } }
        public int handle { get { return m_Handle; } }

        public GameObject[] GetRootGameObjects()
        {
            // Any scene other than the active one gives an empty array in this stub, while Unity
            // returns the roots of any loaded scene and throws for a scene that is not loaded.
            if (m_Handle == 0 || m_Handle != SceneManager.ActiveHandle) return new GameObject[0];
            return UnityEngine.SceneRegistry.RootObjects().ToArray();
        }

        public void GetRootGameObjects(List<GameObject> rootGameObjects)
        {
            rootGameObjects.Clear();
            rootGameObjects.AddRange(GetRootGameObjects());
        }

        public static bool operator ==(Scene lhs, Scene rhs) { return lhs.m_Handle == rhs.m_Handle; }
        public static bool operator !=(Scene lhs, Scene rhs) { return lhs.m_Handle != rhs.m_Handle; }
        public override bool Equals(object other) { return other is Scene && Equals((Scene)other); }
        public bool Equals(Scene other) { return m_Handle == other.m_Handle; }
        public override int GetHashCode() { return m_Handle; }
    }

    public static class SceneManager
    {
        static int s_NextHandle = 1;
        static Scene s_Active = new Scene("", s_NextHandle++);
        static string s_PendingScene;
        static AsyncOperation s_PendingOp;

        // Builds the named scene's objects; set by the start program.
        public static Action<string> SceneBuilder { get; set; }

        // The scene names in build order (index = build index); the start may set them.
        public static List<string> BuildScenes { get; } = new List<string>();

        internal static int ActiveHandle { get { return s_Active.m_Handle; } }

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene> sceneUnloaded;
        public static event UnityAction<Scene, Scene> activeSceneChanged;

        public static Scene GetActiveScene() { return s_Active; }

        // For the start program: names the scene that is running.
        public static void SetActiveSceneName(string name) { s_Active.m_Name = name; }

        public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }

        /// <summary>
        /// The mode is ignored in this stub: every load replaces the scene as Single does, and
        /// sceneLoaded always reports Single, whereas Unity keeps the open scenes for Additive.
        /// </summary>
        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            s_PendingScene = sceneName ?? "";
            if (!EngineLoop.InFrame) LoadPendingScene();
        }

        public static void LoadScene(int sceneBuildIndex) { LoadScene(NameOf(sceneBuildIndex)); }

        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode) { LoadScene(NameOf(sceneBuildIndex), mode); }

        public static AsyncOperation LoadSceneAsync(string sceneName) { return LoadSceneAsync(sceneName, LoadSceneMode.Single); }

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            AsyncOperation op = new AsyncOperation();
            s_PendingOp = op;
            s_PendingScene = sceneName ?? "";
            if (!EngineLoop.InFrame) LoadPendingScene();
            return op;
        }

        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) { return LoadSceneAsync(NameOf(sceneBuildIndex)); }

        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode) { return LoadSceneAsync(NameOf(sceneBuildIndex), mode); }

        /// <summary>
        /// Nothing is unloaded in this stub and the operation is done at once, whereas Unity
        /// unloads the named scene over later frames.
        /// </summary>
        public static AsyncOperation UnloadSceneAsync(string sceneName)
        {
            AsyncOperation op = new AsyncOperation();
            op.SetDone();
            return op;
        }

        public static AsyncOperation UnloadSceneAsync(Scene scene) { return UnloadSceneAsync(scene.name); }

        static string NameOf(int index)
        {
            return index >= 0 && index < BuildScenes.Count ? BuildScenes[index] : index.ToString();
        }

        // Done at the end of the frame in which LoadScene was called (at once outside a frame).
        internal static void LoadPendingScene()
        {
            if (s_PendingScene == null) return;
            string name = s_PendingScene;
            AsyncOperation op = s_PendingOp;
            s_PendingScene = null;
            s_PendingOp = null;
            Scene old = s_Active;
            EngineLoop.ClearScene();
            if (sceneUnloaded != null) sceneUnloaded(old);
            s_Active = new Scene(name, s_NextHandle++);
            Time.LevelLoaded();
            if (SceneBuilder != null) SceneBuilder(name);
            if (activeSceneChanged != null) activeSceneChanged(old, s_Active);
            if (sceneLoaded != null) sceneLoaded(s_Active, LoadSceneMode.Single);
            if (op != null) op.SetDone();
        }
    }
}
