// Stand-in for the Unity engine: Time, on the stand-in's clock that advances a fixed step a frame.
namespace UnityEngine
{
    public class Time
    {
        static float s_Time;
        static float s_UnscaledTime;
        static float s_DeltaTime;
        static float s_UnscaledDeltaTime;
        static float s_FixedTime;
        static float s_LevelLoadTime;
        static int s_FrameCount;
        static float s_TimeScale = 1f;
        static float s_FixedDeltaTime = 0.02f;

        public static float time { get { return s_Time; } }
        public static float timeSinceLevelLoad { get { return s_Time - s_LevelLoadTime; } }
        public static float deltaTime { get { return s_DeltaTime; } }
        public static float fixedTime { get { return s_FixedTime; } }
        public static float unscaledTime { get { return s_UnscaledTime; } }
        public static float unscaledDeltaTime { get { return s_UnscaledDeltaTime; } }
        public static float fixedUnscaledTime { get { return s_UnscaledTime; } }
        public static float fixedUnscaledDeltaTime { get { return s_FixedDeltaTime; } }
        public static float smoothDeltaTime { get { return s_DeltaTime; } }
        public static float fixedDeltaTime { get { return s_FixedDeltaTime; } set { s_FixedDeltaTime = value; } }
        public static float maximumDeltaTime { get; set; } = 0.3333333f;
        public static float maximumParticleDeltaTime { get; set; } = 0.03f;
        public static float timeScale { get { return s_TimeScale; } set { s_TimeScale = value < 0f ? 0f : value; } }
        public static int frameCount { get { return s_FrameCount; } }
        public static int renderedFrameCount { get { return s_FrameCount; } }
        public static int captureFramerate { get; set; }
        public static bool inFixedTimeStep { get { return false; } }

        // Real time is the stand-in's unscaled clock, so runs are repeatable.
        public static float realtimeSinceStartup { get { return s_UnscaledTime; } }
        public static double realtimeSinceStartupAsDouble { get { return s_UnscaledTime; } }
        public static double timeAsDouble { get { return s_Time; } }

        internal static void Advance(float step)
        {
            s_FrameCount++;
            s_UnscaledDeltaTime = step;
            s_UnscaledTime += step;
            s_DeltaTime = step * s_TimeScale;
            s_Time += s_DeltaTime;
            s_FixedTime = s_Time;
        }

        internal static void LevelLoaded() { s_LevelLoadTime = s_Time; }

        internal static void ResetClock()
        {
            s_Time = s_UnscaledTime = s_DeltaTime = s_UnscaledDeltaTime = s_FixedTime = s_LevelLoadTime = 0f;
            s_FrameCount = 0;
            s_TimeScale = 1f;
        }
    }
}
