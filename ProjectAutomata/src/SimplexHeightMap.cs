using System;

namespace ProjectAutomata {
    /// <summary>
    /// Fractal 2D simplex noise for world generation, the counterpart of PerlinHeightMap. Samples
    /// lie in 0..1 and depend only on the arguments, so callers shift x by a seed to draw
    /// different worlds.
    /// </summary>
    [Serializable]
    public class SimplexHeightMap {
        static readonly float F2 = 0.5f * ((float) Math.Sqrt(3.0) - 1f);
        static readonly float G2 = (3f - (float) Math.Sqrt(3.0)) / 6f;

        static readonly int[] gradX = { 1, -1, 1, -1, 1, -1, 0, 0 };
        static readonly int[] gradY = { 1, 1, -1, -1, 0, 0, 1, -1 };

        /// <summary>
        /// A fixed shuffle of 0..255, doubled so lookups need no wrapping.
        /// </summary>
        static readonly int[] perm = CreatePermutation();

        public float Get(int index, float frequency, int octaves, float lacunarity, float persistence) {
            return Get(index % World.Size, index / World.Size, frequency, octaves, lacunarity, persistence);
        }

        /// <summary>
        /// Sum of octaves, each at lacunarity times the previous frequency and persistence times
        /// the previous amplitude, normalised to 0..1.
        /// </summary>
        public float Get(int x, int y, float frequency, int octaves, float lacunarity, float persistence) {
            float sum = 0f, amplitude = 1f, maxSum = 0f;
            for (int i = 0; i < Math.Max(octaves, 1); i++) {
                sum += amplitude * Noise(x * frequency, y * frequency);
                maxSum += amplitude;
                frequency *= lacunarity;
                amplitude *= persistence;
            }

            float value = maxSum > 0f ? (sum / maxSum + 1f) * 0.5f : 0.5f;
            return value < 0f ? 0f : value > 1f ? 1f : value;
        }

        /// <summary>
        /// Single-octave simplex noise in -1..1.
        /// </summary>
        static float Noise(float xin, float yin) {
            float s = (xin + yin) * F2;
            int i = (int) Math.Floor(xin + s);
            int j = (int) Math.Floor(yin + s);
            float t = (i + j) * G2;
            float x0 = xin - (i - t);
            float y0 = yin - (j - t);

            int i1 = x0 > y0 ? 1 : 0;
            int j1 = 1 - i1;

            float x1 = x0 - i1 + G2, y1 = y0 - j1 + G2;
            float x2 = x0 - 1f + 2f * G2, y2 = y0 - 1f + 2f * G2;

            int ii = i & 255, jj = j & 255;
            float n = Corner(perm[ii + perm[jj]], x0, y0)
                      + Corner(perm[ii + i1 + perm[jj + j1]], x1, y1)
                      + Corner(perm[ii + 1 + perm[jj + 1]], x2, y2);
            return 70f * n;
        }

        static float Corner(int hash, float x, float y) {
            float t = 0.5f - x * x - y * y;
            if (t < 0f)
                return 0f;
            int g = hash & 7;
            t *= t;
            return t * t * (gradX[g] * x + gradY[g] * y);
        }

        static int[] CreatePermutation() {
            var p = new int[256];
            for (int i = 0; i < p.Length; i++)
                p[i] = i;
            var random = new Random(0x5EED);
            for (int i = p.Length - 1; i > 0; i--) {
                int k = random.Next(i + 1);
                int tmp = p[i];
                p[i] = p[k];
                p[k] = tmp;
            }

            var doubled = new int[512];
            for (int i = 0; i < doubled.Length; i++)
                doubled[i] = p[i & 255];
            return doubled;
        }
    }
}
