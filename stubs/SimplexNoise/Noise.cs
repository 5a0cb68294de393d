// Stand-in for the SimplexNoise library: SimplexNoise.Noise.Generate, a deterministic 2-D simplex noise in [-1, 1].
using System;

namespace SimplexNoise
{
    public static class Noise
    {
        static readonly byte[] perm = new byte[512];
        static readonly float[] gradX = { 1, -1, 1, -1, 1, -1, 0, 0 };
        static readonly float[] gradY = { 1, 1, -1, -1, 0, 0, 1, -1 };
        static readonly float F2 = (float)(0.5 * (Math.Sqrt(3) - 1));
        static readonly float G2 = (float)((3 - Math.Sqrt(3)) / 6);

        /// <summary>A fixed shuffle of 0..255 (a linear congruential generator drives a Fisher-Yates shuffle).</summary>
        static Noise()
        {
            var p = new byte[256];
            for (int i = 0; i < 256; i++) p[i] = (byte)i;
            uint state = 12345;
            for (int i = 255; i > 0; i--)
            {
                state = state * 1664525u + 1013904223u;
                int j = (int)((state >> 8) % (uint)(i + 1));
                byte t = p[i]; p[i] = p[j]; p[j] = t;
            }
            for (int i = 0; i < 512; i++) perm[i] = p[i & 255];
        }

        /// <summary>Noise at (x, y): smooth, in [-1, 1], the same for the same arguments.</summary>
        public static float Generate(float x, float y)
        {
            // skew to find the simplex cell, then unskew to the cell origin
            float s = (x + y) * F2;
            int i = (int)Math.Floor(x + s), j = (int)Math.Floor(y + s);
            float t = (i + j) * G2;
            float x0 = x - (i - t), y0 = y - (j - t);
            int i1 = x0 > y0 ? 1 : 0, j1 = 1 - i1;
            float x1 = x0 - i1 + G2, y1 = y0 - j1 + G2;
            float x2 = x0 - 1 + 2 * G2, y2 = y0 - 1 + 2 * G2;
            int ii = i & 255, jj = j & 255;
            float n = Corner(perm[ii + perm[jj]], x0, y0)
                    + Corner(perm[ii + i1 + perm[jj + j1]], x1, y1)
                    + Corner(perm[ii + 1 + perm[jj + 1]], x2, y2);
            return Math.Max(-1f, Math.Min(1f, 70f * n));
        }

        static float Corner(int hash, float x, float y)
        {
            float t = 0.5f - x * x - y * y;
            if (t < 0) return 0;
            t *= t;
            return t * t * (gradX[hash & 7] * x + gradY[hash & 7] * y);
        }
    }
}
