// Stand-in for the Unity engine (UnityEngine): Random, one shared deterministic generator (xorshift128).
namespace UnityEngine
{
    public static class Random
    {
        const int StartSeed = 0;
        static int m_seed;
        static uint s0, s1, s2, s3;

        static Random() { Reset(); }
        internal static void Reset() { seed = StartSeed; }

        /// <summary>Setting it restarts the sequence.</summary>
        public static int seed
        {
            get { return m_seed; }
            set
            {
                m_seed = value;
                s0 = (uint)value;
                s1 = s0 * 1812433253u + 1;
                s2 = s1 * 1812433253u + 1;
                s3 = s2 * 1812433253u + 1;
            }
        }

        static uint Next()
        {
            uint t = s0 ^ (s0 << 11);
            s0 = s1; s1 = s2; s2 = s3;
            s3 = s3 ^ (s3 >> 19) ^ t ^ (t >> 8);
            return s3;
        }

        /// <summary>In [0, 1], both ends included.</summary>
        public static float value { get { return (Next() & 0x7FFFFF) / (float)0x7FFFFF; } }

        /// <summary>Between min and max, both included (either order).</summary>
        public static float Range(float min, float max)
        {
            float r = min + (max - min) * value;
            return min < max ? Mathf.Clamp(r, min, max) : Mathf.Clamp(r, max, min);
        }

        /// <summary>From min up to max excluded; min when they are equal.</summary>
        public static int Range(int min, int max)
        {
            if (min == max) return min;
            if (max > min) return min + (int)(Next() % (uint)(max - min));
            return min - (int)(Next() % (uint)(min - max));
        }
    }
}
