// Stand-in helper for the engine's navigation (no Unity counterpart): the world-space triangles facing up or down within
// 45 degrees that a navmesh bake collects. Also the small vector helpers the physics stand-in shares.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    internal class TriangleSet
    {
        internal readonly List<Vector3> v = new List<Vector3>();

        internal void Add(Vector3 a, Vector3 b, Vector3 c, bool walkableOnly) {
            var n = PhysicsMath.Cross(b - a, c - a);
            float len = n.magnitude;
            if (len < 1e-12f || walkableOnly && MathF.Abs(n.y) < 0.7f * len) return;
            v.Add(a);
            v.Add(b);
            v.Add(c);
        }
    }

    internal static class PhysicsMath
    {
        internal static float C(Vector3 v, int i) => i == 0 ? v.x : i == 1 ? v.y : v.z;
        internal static float Sq(Vector3 v) => Vector3.Dot(v, v);
        internal static Vector3 Cross(Vector3 a, Vector3 b) => new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
        internal static Vector3 Abs(Vector3 v) => new Vector3(MathF.Abs(v.x), MathF.Abs(v.y), MathF.Abs(v.z));
        internal static Vector3 Min(Vector3 a, Vector3 b) => new Vector3(MathF.Min(a.x, b.x), MathF.Min(a.y, b.y), MathF.Min(a.z, b.z));
        internal static Vector3 Max(Vector3 a, Vector3 b) => new Vector3(MathF.Max(a.x, b.x), MathF.Max(a.y, b.y), MathF.Max(a.z, b.z));
        internal static Vector3 Dir(Vector3 v, Vector3 fallback) { float m = v.magnitude; return m > 1e-6f ? v / m : fallback; }

        internal static bool Overlap(Vector3 lo, Vector3 hi, Vector3 lo2, Vector3 hi2, float pad) =>
            lo.x <= hi2.x + pad && lo2.x <= hi.x + pad && lo.y <= hi2.y + pad && lo2.y <= hi.y + pad && lo.z <= hi2.z + pad && lo2.z <= hi.z + pad;

        internal static Vector3 OnSegment(Vector3 p, Vector3 a, Vector3 b) {
            var ab = b - a;
            float len = Sq(ab);
            return len < 1e-12f ? a : a + ab * Math.Clamp(Vector3.Dot(p - a, ab) / len, 0, 1);
        }

        // Slab test of the ray o + d t, 0 <= t <= maxT, against an axis-aligned box.
        internal static bool RayBox(Vector3 o, Vector3 d, Vector3 lo, Vector3 hi, float maxT, out float t0, out float t1) {
            t0 = 0;
            t1 = maxT;
            for (int i = 0; i < 3; i++) {
                float oi = C(o, i), di = C(d, i), l = C(lo, i), h = C(hi, i);
                if (MathF.Abs(di) < 1e-9f) {
                    if (oi < l || oi > h) return false;
                    continue;
                }
                float ta = (l - oi) / di, tb = (h - oi) / di;
                t0 = MathF.Max(t0, MathF.Min(ta, tb));
                t1 = MathF.Min(t1, MathF.Max(ta, tb));
                if (t0 > t1) return false;
            }
            return true;
        }
    }
}
