// Stand-in for Unity's Random: a seedable generator with Unity's ranges (float max inclusive, int max exclusive).
using System;

namespace UnityEngine
{
    public static partial class Random
    {
        private static int s_Seed = Environment.TickCount;
        private static System.Random s_Rng = new System.Random(s_Seed);

        public static float value => (float)(s_Rng.Next(0, 16777217) / 16777216.0);

        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (maxInclusive - minInclusive) * value;

        public static int Range(int minInclusive, int maxExclusive)
        {
            if (minInclusive == maxExclusive)
            {
                return minInclusive;
            }
            if (maxExclusive < minInclusive)
            {
                return maxExclusive + 1 + s_Rng.Next(minInclusive - maxExclusive);
            }
            return s_Rng.Next(minInclusive, maxExclusive);
        }

        public static Vector3 onUnitSphere
        {
            get
            {
                float z = Range(-1f, 1f);
                float a = Range(0f, Mathf.PI * 2f);
                float r = (float)Math.Sqrt(Math.Max(0f, 1f - z * z));
                return new Vector3(r * (float)Math.Cos(a), r * (float)Math.Sin(a), z);
            }
        }

        public static Vector3 insideUnitSphere => onUnitSphere * (float)Math.Pow(value, 1.0 / 3.0);

        public static Quaternion rotation => rotationUniform;

        public static Quaternion rotationUniform
        {
            get
            {
                float u1 = value, u2 = value * Mathf.PI * 2f, u3 = value * Mathf.PI * 2f;
                float s1 = (float)Math.Sqrt(1f - u1), s2 = (float)Math.Sqrt(u1);
                return new Quaternion(s1 * (float)Math.Sin(u2), s1 * (float)Math.Cos(u2), s2 * (float)Math.Sin(u3), s2 * (float)Math.Cos(u3));
            }
        }
    }
}
