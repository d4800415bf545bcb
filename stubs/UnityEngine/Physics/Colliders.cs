// Stand-in for the engine's colliders (UnityEngine.Collider, BoxCollider, SphereCollider, CapsuleCollider).
// Each gives its world-space shape from its transform (position, rotation, lossyScale, no skew) and its own center/size/
// radius/height/direction: closest point, signed distance, bounds and ray/sphere casts. A shape is a core (point, segment
// or box) inflated by a radius. Mesh colliders and physic materials are not modelled.
using System;

namespace UnityEngine
{
    public abstract class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;

        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();

        /// <summary>
        /// Bounds here always come from the shape, even for a disabled collider or an inactive
        /// object, whereas Unity returns empty bounds in those cases.
        /// </summary>
        public Bounds bounds {
            get {
                Physics.Query++;
                Aabb(out var lo, out var hi);
                return new Bounds((lo + hi) / 2, hi - lo);
            }
        }

        public Vector3 ClosestPoint(Vector3 position) {
            Physics.Query++;
            return Distance(position, out var q, out _) <= 0 ? position : q;
        }

        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) {
            Physics.Query++;
            return Cast(ray.origin, ray.direction.normalized, 0, maxDistance, out hitInfo);
        }

        internal virtual float Radius => 0;
        // Closest point of the solid core.
        internal abstract Vector3 Project(Vector3 p);
        // Closest point on the core's surface, with the outward normal there (p - q points along n unless p is inside).
        internal virtual Vector3 Surface(Vector3 p, out Vector3 n) {
            var q = Project(p);
            n = PhysicsMath.Dir(p - q, Vector3.up);
            return q;
        }
        internal abstract void Aabb(out Vector3 lo, out Vector3 hi);
        internal virtual void AddWalkable(TriangleSet set) { }

        // Signed distance from p to the shape (negative inside); point is the nearest surface point.
        internal float Distance(Vector3 p, out Vector3 point, out Vector3 n) {
            var q = Surface(p, out n);
            float r = Radius;
            point = q + n * r;
            return Vector3.Dot(p - q, n) - r;
        }

        internal virtual bool Within(Vector3 p, float r) => Distance(p, out _, out _) <= r;

        // First t where a sphere of radius r moving along d touches the shape (sphere tracing).
        internal virtual bool Trace(Vector3 o, Vector3 d, float r, float max, out float t, out Vector3 n) {
            t = 0;
            n = Vector3.zero;
            for (int i = 0; i < 100 && t <= max; i++) {
                float s = Distance(o + d * t, out _, out n) - r;
                if (s < 1e-4f) return true;
                t += s;
            }
            return false;
        }

        internal bool Cast(Vector3 o, Vector3 d, float r, float max, out RaycastHit hit) {
            hit = default;
            Aabb(out var lo, out var hi);
            var e = new Vector3(r, r, r);
            if (!PhysicsMath.RayBox(o, d, lo - e, hi + e, max, out _, out _)) return false;
            if (Within(o, r)) {
                // A ray starting inside misses; a sphere cast reports shapes it starts in at distance 0.
                if (r <= 0) return false;
                Distance(o, out var start, out _);
                // A sphere cast that starts inside a shape gets that shape's nearest surface point
                // as its hit point here, whereas Unity's SphereCastAll sets the point of such
                // starting overlaps to the zero vector.
                hit = new RaycastHit(this, start, -d, 0);
                return true;
            }
            if (!Trace(o, d, r, max, out float t, out var n) || t > max) return false;
            hit = new RaycastHit(this, o + d * t - n * r, n, t);
            return true;
        }

        internal float ScaleMax() {
            var s = transform.lossyScale;
            return MathF.Max(MathF.Abs(s.x), MathF.Max(MathF.Abs(s.y), MathF.Abs(s.z)));
        }

        internal Vector3 WorldCenter(Vector3 center) => transform.position + transform.rotation * Vector3.Scale(center, transform.lossyScale);
    }

    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;

        internal override float Radius => radius * ScaleMax();
        internal override Vector3 Project(Vector3 p) => WorldCenter(center);
        internal override void Aabb(out Vector3 lo, out Vector3 hi) {
            var c = WorldCenter(center);
            float r = Radius;
            var e = new Vector3(r, r, r);
            lo = c - e;
            hi = c + e;
        }
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        public float height = 2;
        public int direction = 1;

        internal override float Radius {
            get {
                var s = transform.lossyScale;
                float a = MathF.Abs(direction == 0 ? s.y : s.x), b = MathF.Abs(direction == 2 ? s.y : s.z);
                return radius * MathF.Max(a, b);
            }
        }

        void Segment(out Vector3 a, out Vector3 b) {
            var axis = direction == 0 ? Vector3.right : direction == 2 ? Vector3.forward : Vector3.up;
            float half = MathF.Max(0, height * MathF.Abs(PhysicsMath.C(transform.lossyScale, direction)) / 2 - Radius);
            var c = WorldCenter(center);
            axis = transform.rotation * axis * half;
            a = c - axis;
            b = c + axis;
        }

        internal override Vector3 Project(Vector3 p) {
            Segment(out var a, out var b);
            return PhysicsMath.OnSegment(p, a, b);
        }

        internal override void Aabb(out Vector3 lo, out Vector3 hi) {
            Segment(out var a, out var b);
            float r = Radius;
            var e = new Vector3(r, r, r);
            lo = PhysicsMath.Min(a, b) - e;
            hi = PhysicsMath.Max(a, b) + e;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        (Vector3 c, Vector3[] a, float[] h) Frame() {
            var rot = transform.rotation;
            var s = Vector3.Scale(size, transform.lossyScale);
            return (WorldCenter(center), new[] { rot * Vector3.right, rot * Vector3.up, rot * Vector3.forward },
                new[] { MathF.Abs(s.x) / 2, MathF.Abs(s.y) / 2, MathF.Abs(s.z) / 2 });
        }

        internal override Vector3 Project(Vector3 p) {
            var (c, a, h) = Frame();
            var q = c;
            for (int i = 0; i < 3; i++) q += a[i] * Math.Clamp(Vector3.Dot(p - c, a[i]), -h[i], h[i]);
            return q;
        }

        internal override Vector3 Surface(Vector3 p, out Vector3 n) {
            var (c, a, h) = Frame();
            var q = c;
            var l = new float[3];
            bool inside = true;
            int face = 0;
            for (int i = 0; i < 3; i++) {
                l[i] = Vector3.Dot(p - c, a[i]);
                if (MathF.Abs(l[i]) > h[i]) inside = false;
                q += a[i] * Math.Clamp(l[i], -h[i], h[i]);
                if (h[i] - MathF.Abs(l[i]) < h[face] - MathF.Abs(l[face])) face = i;
            }
            if (!inside) {
                n = PhysicsMath.Dir(p - q, Vector3.up);
                return q;
            }
            float sign = l[face] >= 0 ? 1 : -1;
            n = a[face] * sign;
            return q + a[face] * (sign * h[face] - l[face]);
        }

        internal override void Aabb(out Vector3 lo, out Vector3 hi) {
            var (c, a, h) = Frame();
            var e = Vector3.zero;
            for (int i = 0; i < 3; i++) e += PhysicsMath.Abs(a[i]) * h[i];
            lo = c - e;
            hi = c + e;
        }

        internal override bool Trace(Vector3 o, Vector3 d, float r, float max, out float t, out Vector3 n) {
            var (c, a, h) = Frame();
            float t1 = max;
            t = float.NegativeInfinity;
            n = Vector3.zero;
            for (int i = 0; i < 3; i++) {
                float oi = Vector3.Dot(o - c, a[i]), di = Vector3.Dot(d, a[i]), e = h[i] + r;
                if (MathF.Abs(di) < 1e-9f) {
                    if (MathF.Abs(oi) > e) return false;
                    continue;
                }
                float ta = (-e - oi) / di, tb = (e - oi) / di;
                if (MathF.Min(ta, tb) > t) {
                    t = MathF.Min(ta, tb);
                    n = a[i] * (di > 0 ? -1 : 1);
                }
                t1 = MathF.Min(t1, MathF.Max(ta, tb));
                if (t > t1) return false;
            }
            return t >= 0;
        }

        internal override void AddWalkable(TriangleSet set) {
            var (c, a, h) = Frame();
            int up = 0;
            for (int i = 1; i < 3; i++) if (MathF.Abs(a[i].y) > MathF.Abs(a[up].y)) up = i;
            var top = c + a[up] * (h[up] * MathF.Sign(a[up].y));
            var u = a[(up + 1) % 3] * h[(up + 1) % 3];
            var v = a[(up + 2) % 3] * h[(up + 2) % 3];
            set.Add(top - u - v, top + u - v, top + u + v, true);
            set.Add(top - u - v, top + u + v, top - u + v, true);
        }
    }
}
