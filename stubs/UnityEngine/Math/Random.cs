// Stand-in for UnityEngine.Random (engine static RNG): a seeded xorshift128 generator. As the engine's, it
// starts from a different state in each process (and goes back to it when the host resets the world), so
// draws repeat only after InitState. Not Unity's exact number sequence. Only the members
// the game uses, plus InitState for the host and tests.
using System;

namespace UnityEngine
{
    public static class Random
    {
        struct State
        {
            internal uint s0, s1, s2, s3;
        }

        static State s;
        static readonly int processSeed = new System.Random().Next();

        static Random() {
            InitState(processSeed);
            Host.Resetting += () => InitState(processSeed);
        }

        public static void InitState(int seed) {
            s.s0 = (uint)seed;
            s.s1 = s.s0 * 1812433253u + 1u;
            s.s2 = s.s1 * 1812433253u + 1u;
            s.s3 = s.s2 * 1812433253u + 1u;
        }

        static uint Next() {
            uint t = s.s0 ^ (s.s0 << 11);
            s.s0 = s.s1;
            s.s1 = s.s2;
            s.s2 = s.s3;
            s.s3 = s.s3 ^ (s.s3 >> 19) ^ t ^ (t >> 8);
            return s.s3;
        }

        // 0..1, both ends included.
        public static float value => (Next() & 0x7FFFFFu) / 8388607f;

        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (maxInclusive - minInclusive) * value;

        public static int Range(int minInclusive, int maxExclusive) {
            if (minInclusive == maxExclusive) return minInclusive;
            long span = (long)maxExclusive - minInclusive;
            long offset = (long)(Next() % (ulong)Math.Abs(span));
            return span > 0 ? (int)(minInclusive + offset) : (int)(minInclusive - offset);
        }

        public static Vector2 insideUnitCircle {
            get {
                float angle = value * 2f * Mathf.PI, r = (float)Math.Sqrt(value);
                return new Vector2(r * (float)Math.Cos(angle), r * (float)Math.Sin(angle));
            }
        }

        public static Vector3 insideUnitSphere {
            get {
                float z = value * 2f - 1f, angle = value * 2f * Mathf.PI, r = (float)Math.Cbrt(value);
                float ring = (float)Math.Sqrt(1f - z * z);
                return new Vector3(ring * (float)Math.Cos(angle), ring * (float)Math.Sin(angle), z) * r;
            }
        }
    }
}
