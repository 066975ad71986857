// Stands in for Unity's UnityEngine.Mathf.
using System;

namespace UnityEngine
{
    public static class Mathf
    {
        public const float PI = (float) Math.PI;
        public const float Deg2Rad = PI * 2f / 360f;
        public const float Rad2Deg = 1f / Deg2Rad;

        public static float Sin(float f) { return (float) Math.Sin(f); }
        public static float Cos(float f) { return (float) Math.Cos(f); }
        public static float Atan2(float y, float x) { return (float) Math.Atan2(y, x); }
        public static float Exp(float power) { return (float) Math.Exp(power); }
        public static float Abs(float f) { return Math.Abs(f); }
        public static int Abs(int value) { return Math.Abs(value); }
        public static float Min(float a, float b) { return a < b ? a : b; }
        public static int Min(int a, int b) { return a < b ? a : b; }
        public static float Max(float a, float b) { return a > b ? a : b; }
        public static int Max(int a, int b) { return a > b ? a : b; }

        // Unity rounds halves to the even neighbour.
        public static float Round(float f) { return (float) Math.Round(f); }
        public static int RoundToInt(float f) { return (int) Math.Round(f); }
        public static int CeilToInt(float f) { return (int) Math.Ceiling(f); }

        public static float Clamp(float value, float min, float max) { return value < min ? min : value > max ? max : value; }
        public static int Clamp(int value, int min, int max) { return value < min ? min : value > max ? max : value; }
        public static float Clamp01(float value) { return value < 0f ? 0f : value > 1f ? 1f : value; }

        public static float Lerp(float a, float b, float t) { return a + (b - a) * Clamp01(t); }
        public static float LerpAngle(float a, float b, float t)
        {
            float delta = Repeat(b - a, 360f);
            if (delta > 180f) delta -= 360f;
            return a + delta * Clamp01(t);
        }
        public static float Repeat(float t, float length) { return Clamp(t - (float) Math.Floor(t / length) * length, 0f, length); }
        public static float SmoothStep(float from, float to, float t)
        {
            t = Clamp01(t);
            t = -2f * t * t * t + 3f * t * t;
            return to * t + from * (1f - t);
        }
    }
}
