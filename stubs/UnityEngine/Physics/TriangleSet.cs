// Stand-in helper for the engine's navigation (no Unity counterpart): world-space triangles in a uniform XZ grid, the
// walkable ground of the navigation stand-in, with their closest points. Also the small vector helpers the physics
// stand-in shares.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    internal class TriangleSet
    {
        readonly List<Vector3> v = new List<Vector3>();
        readonly List<Vector3> normals = new List<Vector3>();
        internal Vector3 min, max;
        float cell = 1;
        int nx = 1, nz = 1, stampId;
        List<int>[] grid = new List<int>[1];
        int[] stamp = new int[0];

        internal int Count => normals.Count;

        internal void Add(Vector3 a, Vector3 b, Vector3 c, bool walkableOnly) {
            var n = PhysicsMath.Cross(b - a, c - a);
            float len = n.magnitude;
            if (len < 1e-12f || walkableOnly && MathF.Abs(n.y) < 0.7f * len) return;
            v.Add(a);
            v.Add(b);
            v.Add(c);
            normals.Add(n / len);
        }

        internal void AddMesh(Mesh mesh, Transform t, bool walkableOnly) {
            if (mesh == null || mesh.Vertices == null || mesh.Triangles == null) return;
            Vector3 pos = t.position, scale = t.lossyScale;
            var rot = t.rotation;
            var w = mesh.Vertices.ConvertAll(p => pos + rot * Vector3.Scale(p, scale));
            var tri = mesh.Triangles;
            for (int i = 0; i + 2 < tri.Count; i += 3) Add(w[tri[i]], w[tri[i + 1]], w[tri[i + 2]], walkableOnly);
        }

        internal void Build() {
            min = max = Count > 0 ? v[0] : Vector3.zero;
            foreach (var p in v) {
                min = PhysicsMath.Min(min, p);
                max = PhysicsMath.Max(max, p);
            }
            float sx = max.x - min.x, sz = max.z - min.z;
            cell = MathF.Max(MathF.Max(0.25f, 2 * MathF.Sqrt(sx * sz / MathF.Max(1, Count))), MathF.Max(sx, sz) / 512);
            nx = (int)(sx / cell) + 1;
            nz = (int)(sz / cell) + 1;
            grid = new List<int>[nx * nz];
            stamp = new int[Count];
            for (int i = 0; i < Count; i++) {
                Vector3 a = v[3 * i], b = v[3 * i + 1], c = v[3 * i + 2];
                int x1 = Cx(MathF.Max(a.x, MathF.Max(b.x, c.x))), z1 = Cz(MathF.Max(a.z, MathF.Max(b.z, c.z)));
                for (int x = Cx(MathF.Min(a.x, MathF.Min(b.x, c.x))); x <= x1; x++)
                    for (int z = Cz(MathF.Min(a.z, MathF.Min(b.z, c.z))); z <= z1; z++)
                        (grid[x + z * nx] ??= new List<int>()).Add(i);
            }
        }

        int Cx(float x) => Math.Clamp((int)MathF.Floor((x - min.x) / cell), 0, nx - 1);
        int Cz(float z) => Math.Clamp((int)MathF.Floor((z - min.z) / cell), 0, nz - 1);

        // Nearest point on the triangles within maxDist, searching a growing square of cells around p.
        internal bool Closest(Vector3 p, float maxDist, out Vector3 q, out Vector3 n) {
            q = n = Vector3.zero;
            if (Count == 0) return false;
            float best = float.PositiveInfinity;
            for (float rad = MathF.Min(cell, maxDist); ; rad = MathF.Min(rad * 2, maxDist)) {
                int x1 = Cx(p.x + rad), z1 = Cz(p.z + rad);
                stampId++;
                for (int x = Cx(p.x - rad); x <= x1; x++)
                    for (int z = Cz(p.z - rad); z <= z1; z++) {
                        var list = grid[x + z * nx];
                        if (list != null) foreach (int i in list) {
                            if (stamp[i] == stampId) continue;
                            stamp[i] = stampId;
                            var c = PhysicsMath.OnTriangle(p, v[3 * i], v[3 * i + 1], v[3 * i + 2]);
                            float dd = PhysicsMath.Sq(p - c);
                            if (dd < best) { best = dd; q = c; n = normals[i]; }
                        }
                    }
                bool all = p.x - rad <= min.x && p.x + rad >= max.x && p.z - rad <= min.z && p.z + rad >= max.z;
                if (best <= rad * rad || rad >= maxDist || all || rad > 1e9f) return best <= maxDist * maxDist;
            }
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

        // Closest point on triangle abc to p, found from the Voronoi region of p.
        internal static Vector3 OnTriangle(Vector3 p, Vector3 a, Vector3 b, Vector3 c) {
            Vector3 ab = b - a, ac = c - a, ap = p - a;
            float d1 = Vector3.Dot(ab, ap), d2 = Vector3.Dot(ac, ap);
            if (d1 <= 0 && d2 <= 0) return a;
            var bp = p - b;
            float d3 = Vector3.Dot(ab, bp), d4 = Vector3.Dot(ac, bp);
            if (d3 >= 0 && d4 <= d3) return b;
            float vc = d1 * d4 - d3 * d2;
            if (vc <= 0 && d1 >= 0 && d3 <= 0) return a + ab * (d1 / (d1 - d3));
            var cp = p - c;
            float d5 = Vector3.Dot(ab, cp), d6 = Vector3.Dot(ac, cp);
            if (d6 >= 0 && d5 <= d6) return c;
            float vb = d5 * d2 - d1 * d6;
            if (vb <= 0 && d2 >= 0 && d6 <= 0) return a + ac * (d2 / (d2 - d6));
            float va = d3 * d6 - d5 * d4;
            if (va <= 0 && d4 - d3 >= 0 && d5 - d6 >= 0) return b + (c - b) * ((d4 - d3) / (d4 - d3 + d5 - d6));
            float den = 1 / (va + vb + vc);
            return a + ab * (vb * den) + ac * (vc * den);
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
