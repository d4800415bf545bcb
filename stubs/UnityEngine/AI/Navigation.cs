// Stand-in for the engine's navigation (UnityEngine.AI NavMesh, NavMeshAgent, NavMeshHit, NavMeshPath and
// Unity.AI.Navigation NavMeshSurface). A surface's BuildNavMesh bakes its physics colliders, as a surface set to collect
// them does: the non-trigger colliders under its object, or every static non-trigger collider when there are none. The
// bake is a grid of points 0.5 m apart, each standing on the highest walkable top there (box tops within 45 degrees of
// level) with 2 m free above it; a point is kept when its eight neighbours stand too, at most a step (0.75 m) away, so the
// navmesh keeps the default agent's radius (0.5 m) inside the ground's edges and away from what stands on it.
// SamplePosition finds the nearest kept point or the ground between neighbouring ones; CalculatePath searches the
// shortest way over the kept points (A*) and drops the corners that a straight walk can skip; no path when the two ends
// aren't connected. A surface's data is removed when it is disabled or destroyed and added back when it is enabled again.
// No areas, other agent sizes, obstacles, links or partial paths.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

namespace UnityEngine.AI
{
    public struct NavMeshHit
    {
        public Vector3 position { get; internal set; }
    }

    public class NavMeshPath
    {
        public Vector3[] corners { get; internal set; } = new Vector3[0];
    }

    public static class NavMesh
    {
        public const int AllAreas = -1;

        internal static readonly Dictionary<Unity.AI.Navigation.NavMeshSurface, NavGrid> Surfaces = new Dictionary<Unity.AI.Navigation.NavMeshSurface, NavGrid>();

        static NavMesh() => Host.Resetting += Surfaces.Clear;

        static NavGrid Sample(Vector3 p, float maxDistance, out Vector3 q) {
            NavGrid found = null;
            q = p;
            foreach (var grid in Surfaces.Values) {
                if (!grid.Closest(p, maxDistance, out var c)) continue;
                maxDistance = (c - p).magnitude;
                q = c;
                found = grid;
            }
            return found;
        }

        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask) {
            var grid = Sample(sourcePosition, maxDistance, out var q);
            hit = new NavMeshHit { position = q };
            return grid != null;
        }

        public static bool CalculatePath(Vector3 sourcePosition, Vector3 targetPosition, int areaMask, NavMeshPath path) {
            var grid = Sample(sourcePosition, 2, out var from);
            var corners = grid != null && Sample(targetPosition, 2, out var to) == grid ? grid.Path(from, to) : null;
            path.corners = corners ?? new Vector3[0];
            return corners != null;
        }
    }

    public class NavMeshAgent : Behaviour
    {
    }

    internal class NavGrid
    {
        const float Cell = 0.5f, Half = Cell / 2 - 0.001f, Step = 0.75f, Height = 2f;
        static readonly int[] dx = { 1, -1, 0, 0, 1, 1, -1, -1 }, dz = { 0, 0, 1, -1, 1, -1, 1, -1 };

        readonly float x0, z0;
        readonly int nx, nz;
        readonly float[] y;
        readonly bool[] kept;
        readonly float[] cost;
        readonly int[] from, seen;
        int search;

        internal NavGrid(TriangleSet set, List<Collider> solids) {
            var v = set.v;
            Vector3 lo = v.Count > 0 ? v[0] : Vector3.zero, hi = lo;
            foreach (var p in v) {
                lo = PhysicsMath.Min(lo, p);
                hi = PhysicsMath.Max(hi, p);
            }
            x0 = lo.x - Cell;
            z0 = lo.z - Cell;
            nx = (int)((hi.x - lo.x) / Cell) + 3;
            nz = (int)((hi.z - lo.z) / Cell) + 3;
            y = new float[nx * nz];
            Array.Fill(y, float.NegativeInfinity);
            for (int t = 0; t + 2 < v.Count; t += 3) Rasterize(v[t], v[t + 1], v[t + 2]);
            foreach (var c in solids) {
                c.Aabb(out var clo, out var chi);
                for (int ix = Math.Max(0, X(clo.x)); ix <= Math.Min(nx - 1, X(chi.x)); ix++)
                    for (int iz = Math.Max(0, Z(clo.z)); iz <= Math.Min(nz - 1, Z(chi.z)); iz++) {
                        int i = ix + iz * nx;
                        if (chi.y <= y[i] + 0.1f || clo.y >= y[i] + Height) continue;
                        var p = Centre(ix, iz);
                        for (float h = 0.1f; h <= Height; h += 0.6f)
                            if (c.Within(p + Vector3.up * h, 0)) { y[i] = float.NegativeInfinity; break; }
                    }
            }
            kept = new bool[nx * nz];
            for (int ix = 1; ix < nx - 1; ix++)
                for (int iz = 1; iz < nz - 1; iz++) {
                    int i = ix + iz * nx;
                    bool keep = !float.IsNegativeInfinity(y[i]);
                    for (int k = 0; k < 8 && keep; k++) keep = MathF.Abs(y[i + dx[k] + dz[k] * nx] - y[i]) <= Step;
                    kept[i] = keep;
                }
            cost = new float[nx * nz];
            from = new int[nx * nz];
            seen = new int[nx * nz];
        }

        int X(float x) => (int)MathF.Floor((x - x0) / Cell);
        int Z(float z) => (int)MathF.Floor((z - z0) / Cell);
        Vector3 Centre(int ix, int iz) => new Vector3(x0 + (ix + 0.5f) * Cell, y[ix + iz * nx], z0 + (iz + 0.5f) * Cell);
        bool Kept(int ix, int iz) => ix >= 0 && iz >= 0 && ix < nx && iz < nz && kept[ix + iz * nx];

        void Rasterize(Vector3 a, Vector3 b, Vector3 c) {
            float area = (b.x - a.x) * (c.z - a.z) - (c.x - a.x) * (b.z - a.z);
            if (MathF.Abs(area) < 1e-9f) return;
            for (int ix = X(MathF.Min(a.x, MathF.Min(b.x, c.x))); ix <= X(MathF.Max(a.x, MathF.Max(b.x, c.x))); ix++)
                for (int iz = Z(MathF.Min(a.z, MathF.Min(b.z, c.z))); iz <= Z(MathF.Max(a.z, MathF.Max(b.z, c.z))); iz++) {
                    float px = x0 + (ix + 0.5f) * Cell, pz = z0 + (iz + 0.5f) * Cell;
                    float u = ((b.x - px) * (c.z - pz) - (c.x - px) * (b.z - pz)) / area;
                    float w = ((c.x - px) * (a.z - pz) - (a.x - px) * (c.z - pz)) / area;
                    if (u < -1e-5f || w < -1e-5f || u + w > 1 + 1e-5f) continue;
                    int i = ix + iz * nx;
                    y[i] = MathF.Max(y[i], u * a.y + w * b.y + (1 - u - w) * c.y);
                }
        }

        // The nearest kept point, or a point on the ground between it and a kept neighbour, within maxDistance of p.
        internal bool Closest(Vector3 p, float maxDistance, out Vector3 q) {
            q = p;
            float best = maxDistance;
            bool found = false;
            int cx = X(p.x), cz = Z(p.z);
            for (int r = 0; r <= (int)(maxDistance / Cell) + 1 && (r - 1) * Cell <= best; r++)
                for (int ix = cx - r; ix <= cx + r; ix++)
                    for (int iz = cz - r; iz <= cz + r; iz += ix == cx - r || ix == cx + r ? 1 : 2 * r) {
                        if (!Kept(ix, iz)) continue;
                        var c = Centre(ix, iz);
                        c.x = Math.Clamp(p.x, c.x - (Kept(ix - 1, iz) ? Half : 0), c.x + (Kept(ix + 1, iz) ? Half : 0));
                        c.z = Math.Clamp(p.z, c.z - (Kept(ix, iz - 1) ? Half : 0), c.z + (Kept(ix, iz + 1) ? Half : 0));
                        float d = (c - p).magnitude;
                        if (d > best) continue;
                        best = d;
                        q = c;
                        found = true;
                    }
            return found;
        }

        // True when a straight walk from a to b stays on kept points, stepping at most a step at a time.
        bool Clear(Vector3 a, Vector3 b) {
            int n = (int)(Vector3.Distance(a, b) / (Cell / 2)) + 1;
            float last = a.y;
            for (int s = 0; s <= n; s++) {
                var p = Vector3.Lerp(a, b, s / (float)n);
                int ix = X(p.x), iz = Z(p.z);
                if (!Kept(ix, iz) || MathF.Abs(y[ix + iz * nx] - last) > Step) return false;
                last = y[ix + iz * nx];
            }
            return true;
        }

        internal Vector3[] Path(Vector3 a, Vector3 b) {
            if (Clear(a, b)) return new[] { a, b };
            int start = X(a.x) + Z(a.z) * nx, goal = X(b.x) + Z(b.z) * nx;
            search++;
            var open = new PriorityQueue<int, float>();
            cost[start] = 0;
            seen[start] = search;
            from[start] = -1;
            open.Enqueue(start, 0);
            while (open.TryDequeue(out int i, out float f)) {
                if (i == goal) break;
                int ix = i % nx, iz = i / nx;
                if (f > cost[i] + Estimate(ix, iz, goal)) continue;
                for (int k = 0; k < 8; k++) {
                    int jx = ix + dx[k], jz = iz + dz[k], j = jx + jz * nx;
                    if (!Kept(jx, jz) || k >= 4 && !(Kept(jx, iz) && Kept(ix, jz)) || MathF.Abs(y[j] - y[i]) > Step) continue;
                    float g = cost[i] + (k < 4 ? 1 : 1.4142135f);
                    if (seen[j] == search && cost[j] <= g) continue;
                    seen[j] = search;
                    cost[j] = g;
                    from[j] = i;
                    open.Enqueue(j, g + Estimate(jx, jz, goal));
                }
            }
            if (seen[goal] != search) return null;
            var cells = new List<Vector3>();
            for (int i = goal; i >= 0; i = from[i]) cells.Add(Centre(i % nx, i / nx));
            cells.Reverse();
            cells[0] = a;
            cells[cells.Count - 1] = b;
            var corners = new List<Vector3> { a };
            for (int i = 0, j = 1; j < cells.Count; j++)
                if (j == cells.Count - 1 || !Clear(cells[i], cells[j + 1])) {
                    corners.Add(cells[j]);
                    i = j;
                }
            return corners.ToArray();
        }

        float Estimate(int ix, int iz, int goal) {
            int ax = Math.Abs(goal % nx - ix), az = Math.Abs(goal / nx - iz);
            return Math.Max(ax, az) + 0.41421356f * Math.Min(ax, az);
        }
    }
}

namespace Unity.AI.Navigation
{
    public class NavMeshSurface : MonoBehaviour
    {
        NavGrid data;

        void OnEnable() {
            if (data != null) NavMesh.Surfaces[this] = data;
        }

        void OnDisable() => RemoveData();

        public void BuildNavMesh() {
            var solids = new List<Collider>();
            foreach (var c in GetComponentsInChildren<Collider>())
                if (!c.isTrigger) solids.Add(c);
            if (solids.Count == 0)
                foreach (var c in Host.AllComponents<Collider>())
                    if (Physics.Live(c) && !c.isTrigger && c.attachedRigidbody == null) solids.Add(c);
            var set = new TriangleSet();
            foreach (var c in solids) c.AddWalkable(set);
            data = new NavGrid(set, solids);
            if (isActiveAndEnabled) NavMesh.Surfaces[this] = data;
        }

        public void RemoveData() => NavMesh.Surfaces.Remove(this);
    }
}
