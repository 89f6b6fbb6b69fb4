// Stand-in for Unity's Mathf: float maths helpers with Unity's semantics.
using System;

namespace UnityEngine
{
    public static partial class Mathf
    {
        public const float PI = 3.14159274f;
        public const float Infinity = float.PositiveInfinity;
        public const float Deg2Rad = PI * 2f / 360f;
        public const float Rad2Deg = 1f / Deg2Rad;
        public static readonly float Epsilon = float.Epsilon;

        public static float Sin(float f) => (float)Math.Sin(f);
        public static float Cos(float f) => (float)Math.Cos(f);
        public static float Tan(float f) => (float)Math.Tan(f);
        public static float Abs(float f) => Math.Abs(f);
        public static int Abs(int value) => Math.Abs(value);
        public static float Min(float a, float b) => a < b ? a : b;
        public static int Min(int a, int b) => a < b ? a : b;
        public static float Max(float a, float b) => a > b ? a : b;
        public static int Max(int a, int b) => a > b ? a : b;

        public static float Min(params float[] values)
        {
            if (values.Length == 0)
            {
                return 0f;
            }
            float m = values[0];
            for (int i = 1; i < values.Length; i++)
            {
                if (values[i] < m)
                {
                    m = values[i];
                }
            }
            return m;
        }

        public static int Min(params int[] values)
        {
            if (values.Length == 0)
            {
                return 0;
            }
            int m = values[0];
            for (int i = 1; i < values.Length; i++)
            {
                if (values[i] < m)
                {
                    m = values[i];
                }
            }
            return m;
        }

        public static float Max(params float[] values)
        {
            if (values.Length == 0)
            {
                return 0f;
            }
            float m = values[0];
            for (int i = 1; i < values.Length; i++)
            {
                if (values[i] > m)
                {
                    m = values[i];
                }
            }
            return m;
        }

        public static int Max(params int[] values)
        {
            if (values.Length == 0)
            {
                return 0;
            }
            int m = values[0];
            for (int i = 1; i < values.Length; i++)
            {
                if (values[i] > m)
                {
                    m = values[i];
                }
            }
            return m;
        }

        public static float Pow(float f, float p) => (float)Math.Pow(f, p);
        public static float Ceil(float f) => (float)Math.Ceiling(f);
        public static float Floor(float f) => (float)Math.Floor(f);
        public static float Round(float f) => (float)Math.Round(f);
        public static int FloorToInt(float f) => (int)Math.Floor(f);
        public static int RoundToInt(float f) => (int)Math.Round(f);
        public static float Sign(float f) => f >= 0f ? 1f : -1f;

        public static float Clamp(float value, float min, float max)
        {
            if (value < min)
            {
                return min;
            }
            return value > max ? max : value;
        }

        public static int Clamp(int value, int min, int max)
        {
            if (value < min)
            {
                return min;
            }
            return value > max ? max : value;
        }

        public static float Clamp01(float value)
        {
            if (value < 0f)
            {
                return 0f;
            }
            return value > 1f ? 1f : value;
        }

        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);

        public static float MoveTowards(float current, float target, float maxDelta)
        {
            if (Math.Abs(target - current) <= maxDelta)
            {
                return target;
            }
            return current + Sign(target - current) * maxDelta;
        }

        public static float Gamma(float value, float absmax, float gamma)
        {
            bool negative = value < 0f;
            float absval = Math.Abs(value);
            if (absval > absmax)
            {
                return negative ? -absval : absval;
            }
            float result = Pow(absval / absmax, gamma) * absmax;
            return negative ? -result : result;
        }

        public static float Repeat(float t, float length) => Clamp(t - Floor(t / length) * length, 0f, length);
    }
}
