// Stand-in for the Unity engine: Time, on the stand-in's clock that advances a fixed step a frame.
namespace UnityEngine
{
    public class Time
    {
        static float s_Time;
        static float s_DeltaTime;
        static float s_LevelLoadTime;
        static int s_FrameCount;
        static float s_TimeScale = 1f;
        static float s_FixedDeltaTime = 0.02f;

        public static float time { get { return s_Time; } }
        public static float timeSinceLevelLoad { get { return s_Time - s_LevelLoadTime; } }
        public static float deltaTime { get { return s_DeltaTime; } }
        public static float fixedDeltaTime { get { return s_FixedDeltaTime; } set { s_FixedDeltaTime = value; } }
        public static float timeScale { get { return s_TimeScale; } set { s_TimeScale = value < 0f ? 0f : value; } }
        public static int frameCount { get { return s_FrameCount; } }

        /// <summary>
        /// Each frame the clock moves by the given step, scaled by timeScale, not by real elapsed
        /// time as in Unity.
        /// </summary>
        internal static void Advance(float step)
        {
            s_FrameCount++;
            s_DeltaTime = step * s_TimeScale;
            s_Time += s_DeltaTime;
        }

        internal static void LevelLoaded() { s_LevelLoadTime = s_Time; }

        internal static void ResetClock()
        {
            s_Time = s_DeltaTime = s_LevelLoadTime = 0f;
            s_FrameCount = 0;
            s_TimeScale = 1f;
        }
    }
}
