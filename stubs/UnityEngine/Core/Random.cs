// Stand-in for the Unity engine: Random (a seeded generator; Range's int form excludes max, the float form includes it).
using System;

namespace UnityEngine
{
    /// <summary>
    /// Imitates Unity's Random with a System.Random seeded 12345 at start. It restores a state by
    /// reseeding from the state's seed and replaying its count of draws, whereas Unity's state
    /// holds the generator's own internal values.
    /// </summary>
    public static class Random
    {
        static System.Random s_Rng = new System.Random(12345);

        [Serializable]
        public struct State
        {
            internal int m_Seed;
            internal int m_Draws;
        }

        static int s_Seed = 12345;
        static int s_Draws;

        public static void InitState(int seed)
        {
            s_Seed = seed;
            s_Draws = 0;
            s_Rng = new System.Random(seed);
        }

        [Obsolete("Deprecated. Use InitState() function or Random.state property instead.")]
        public static int seed
        {
            get { return s_Seed; }
            set { InitState(value); }
        }

        public static State state
        {
            get { return new State { m_Seed = s_Seed, m_Draws = s_Draws }; }
            set
            {
                InitState(value.m_Seed);
                for (int i = 0; i < value.m_Draws; i++) Next();
            }
        }

        static double Next()
        {
            s_Draws++;
            return s_Rng.NextDouble();
        }

        public static float value { get { return (float)Next(); } }

        public static float Range(float minInclusive, float maxInclusive)
        {
            return minInclusive + (float)Next() * (maxInclusive - minInclusive);
        }

        public static int Range(int minInclusive, int maxExclusive)
        {
            if (maxExclusive <= minInclusive) return minInclusive;
            return minInclusive + (int)Math.Floor(Next() * (maxExclusive - minInclusive));
        }

        public static Quaternion rotation
        {
            get { return Quaternion.Euler(Range(0f, 360f), Range(0f, 360f), Range(0f, 360f)); }
        }

        public static Color ColorHSV() { return ColorHSV(0f, 1f, 0f, 1f, 0f, 1f, 1f, 1f); }

        public static Color ColorHSV(float hueMin, float hueMax, float saturationMin, float saturationMax, float valueMin, float valueMax, float alphaMin, float alphaMax)
        {
            Color c = Color.HSVToRGB(Mathf.Lerp(hueMin, hueMax, value), Mathf.Lerp(saturationMin, saturationMax, value), Mathf.Lerp(valueMin, valueMax, value), true);
            c.a = Mathf.Lerp(alphaMin, alphaMax, value);
            return c;
        }
    }
}
