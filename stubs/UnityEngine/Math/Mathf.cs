// Stand-in for UnityEngine.Mathf (engine static helpers): float math with Unity's semantics
// (Lerp clamps t, Round rounds half to even, Sign(0) is 1). PerlinNoise is a plain gradient noise in 0..1,
// not Unity's exact values. Only the members the game and the other stand-ins use.
using System;

namespace UnityEngine
{
    public static class Mathf
    {
        public const float PI = (float)Math.PI;
        public const float Deg2Rad = PI / 180f;
        public const float Rad2Deg = 180f / PI;

        public static float Abs(float f) => Math.Abs(f);
        public static int Abs(int value) => Math.Abs(value);
        public static float Sin(float f) => (float)Math.Sin(f);
        public static float Cos(float f) => (float)Math.Cos(f);
        public static float Atan2(float y, float x) => (float)Math.Atan2(y, x);
        public static float Sqrt(float f) => (float)Math.Sqrt(f);
        public static float Pow(float f, float p) => (float)Math.Pow(f, p);
        public static float Exp(float power) => (float)Math.Exp(power);
        public static float Log10(float f) => (float)Math.Log10(f);
        public static float Sign(float f) => f >= 0f ? 1f : -1f;

        public static float Floor(float f) => (float)Math.Floor(f);
        public static float Ceil(float f) => (float)Math.Ceiling(f);
        public static float Round(float f) => (float)Math.Round(f);
        public static int FloorToInt(float f) => (int)Math.Floor(f);
        public static int CeilToInt(float f) => (int)Math.Ceiling(f);
        public static int RoundToInt(float f) => (int)Math.Round(f);

        public static float Min(float a, float b) => a < b ? a : b;
        public static int Min(int a, int b) => a < b ? a : b;
        public static float Max(float a, float b) => a > b ? a : b;
        public static int Max(int a, int b) => a > b ? a : b;

        public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
        public static int Clamp(int value, int min, int max) => value < min ? min : value > max ? max : value;
        public static float Clamp01(float value) => value < 0f ? 0f : value > 1f ? 1f : value;

        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);

        public static float MoveTowards(float current, float target, float maxDelta) =>
            Math.Abs(target - current) <= maxDelta ? target : current + Sign(target - current) * maxDelta;

        public static float SmoothStep(float from, float to, float t) {
            t = Clamp01(t);
            t = -2f * t * t * t + 3f * t * t;
            return to * t + from * (1f - t);
        }

        static readonly int[] perm = MakePermutation();

        static int[] MakePermutation() {
            var p = new int[512];
            for (int i = 0; i < 256; i++) p[i] = i;
            uint s = 0x9E3779B9u;
            for (int i = 255; i > 0; i--) {
                s = s * 1664525u + 1013904223u;
                int j = (int)((s >> 8) % (uint)(i + 1));
                (p[i], p[j]) = (p[j], p[i]);
            }
            for (int i = 0; i < 256; i++) p[256 + i] = p[i];
            return p;
        }

        static float Fade(float t) => t * t * t * (t * (t * 6f - 15f) + 10f);

        static float Grad(int hash, float x, float y) {
            switch (hash & 7) {
                case 0: return x + y;
                case 1: return -x + y;
                case 2: return x - y;
                case 3: return -x - y;
                case 4: return x;
                case 5: return -x;
                case 6: return y;
                default: return -y;
            }
        }

        // 2D gradient noise, 0.5 at whole coordinates, roughly within 0..1.
        public static float PerlinNoise(float x, float y) {
            float fx = (float)Math.Floor(x), fy = (float)Math.Floor(y);
            int xi = (int)((long)fx & 255), yi = (int)((long)fy & 255);
            x -= fx;
            y -= fy;
            float u = Fade(x), v = Fade(y);
            int aa = perm[perm[xi] + yi], ab = perm[perm[xi] + yi + 1];
            int ba = perm[perm[xi + 1] + yi], bb = perm[perm[xi + 1] + yi + 1];
            float x1 = Grad(aa, x, y) + (Grad(ba, x - 1f, y) - Grad(aa, x, y)) * u;
            float x2 = Grad(ab, x, y - 1f) + (Grad(bb, x - 1f, y - 1f) - Grad(ab, x, y - 1f)) * u;
            float n = x1 + (x2 - x1) * v;
            // Clamped to 0..1 in this stub, unlike Unity, whose noise can land slightly below 0 or
            // above 1.
            return Clamp01(0.5f + 0.5f * n);
        }
    }
}
