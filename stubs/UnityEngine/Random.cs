// Stand-in for UnityEngine.Random: a seedable random source (fixed default seed; InitState reseeds).
using System;

namespace UnityEngine
{
    public static class Random
    {
        const int DefaultSeed = 12345;
        static System.Random s_Rng = new System.Random(DefaultSeed);

        public static void InitState(int seed) { s_Rng = new System.Random(seed); }
        internal static void Reset() { InitState(DefaultSeed); }

        // Uniform in [0, 1], both ends included.
        public static float value => s_Rng.Next(0x1000001) / (float)0x1000000;

        // max excluded; if max < min the result lies in (max, min].
        public static int Range(int min, int max)
        {
            if (min == max) return min;
            return min < max ? s_Rng.Next(min, max) : (int)(max + 1L + (long)(s_Rng.NextDouble() * ((long)min - max)));
        }

        // Both ends included.
        public static float Range(float min, float max) => min + (max - min) * value;

        public static Vector3 onUnitSphere
        {
            get
            {
                float z = 2f * value - 1f, phi = value * 2f * Mathf.PI, r = (float)Math.Sqrt(Math.Max(0f, 1f - z * z));
                return new Vector3(r * (float)Math.Cos(phi), r * (float)Math.Sin(phi), z);
            }
        }

        public static Vector3 insideUnitSphere => onUnitSphere * (float)Math.Cbrt(value);

        public static Vector2 insideUnitCircle
        {
            get
            {
                float r = (float)Math.Sqrt(value), phi = value * 2f * Mathf.PI;
                return new Vector2(r * (float)Math.Cos(phi), r * (float)Math.Sin(phi));
            }
        }
    }
}
