// Stand-in for the Unity engine: the frame loop. The start program calls EngineLoop.RunFrame() once a frame;
// nothing is drawn.
using System;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class EngineLoop
    {
        static float s_FrameStep = 0.02f;

        // Seconds of the stand-in's clock that pass each frame (unscaled).
        public static float FrameStep
        {
            get { return s_FrameStep; }
            set { s_FrameStep = value > 0f ? value : s_FrameStep; }
        }

        // True while RunFrame is running.
        public static bool InFrame { get; private set; }

        // Set by Application.Quit; the start program ends when it sees it.
        public static bool QuitRequested { get; internal set; }

        // The code given to Application.Quit.
        public static int ExitCode { get; internal set; }

        // Runs one frame: the clock advances, then pending Start, FixedUpdate, Update, coroutines, Invoke,
        // LateUpdate, deferred Destroy (done before the frame is drawn), end-of-frame coroutines and a pending
        // scene load.
        public static void RunFrame()
        {
            if (InFrame) throw new InvalidOperationException("EngineLoop.RunFrame called from inside a frame");
            InFrame = true;
            try
            {
                Time.Advance(s_FrameStep);
                SceneRegistry.RunPendingStarts();
                SceneRegistry.CallOnActive("FixedUpdate");
                CoroutineRunner.Resume(Coroutine.Wait.FixedUpdate);
                SceneRegistry.CallOnActive("Update");
                CoroutineRunner.Resume(Coroutine.Wait.NextFrame);
                InvokeRunner.Run();
                SceneRegistry.CallOnActive("LateUpdate");
                SceneRegistry.ProcessPendingDestroys(Time.time);
                CoroutineRunner.Resume(Coroutine.Wait.EndOfFrame);
            }
            finally
            {
                InFrame = false;
            }
            SceneManager.LoadPendingScene();
        }

        public static void RunFrames(int count)
        {
            for (int i = 0; i < count && !QuitRequested; i++) RunFrame();
        }

        // Runs frames until the condition holds or maxFrames have run; says whether it holds.
        public static bool RunUntil(Func<bool> condition, int maxFrames)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (condition()) return true;
                if (QuitRequested) return false;
                RunFrame();
            }
            return condition();
        }

        // Destroys every object of the scene (not those kept by DontDestroyOnLoad) at once.
        public static void ClearScene()
        {
            SceneRegistry.Clear();
        }

        // Forgets everything: all objects, coroutines, invokes, the clock; for a fresh start.
        public static void Reset()
        {
            SceneRegistry.TearDown(SceneRegistry.RootObjects());
            CoroutineRunner.StopEverything();
            InvokeRunner.CancelEverything();
            Time.ResetClock();
            QuitRequested = false;
        }
    }
}
