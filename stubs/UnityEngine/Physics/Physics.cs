// Stand-in for the engine's physics queries and step (UnityEngine.Physics, LayerMask, RaycastHit, Collision, ContactPoint,
// QueryTriggerInteraction, SpherecastCommand). Queries test every enabled collider on an active object, honouring layer
// masks and triggers (UseGlobal hits triggers). A sphere cast tests the ray against shapes inflated by its radius and
// reports shapes it starts in at distance 0. Each fixed step integrates the rigidbodies, pushes them out of static
// colliders, and sends OnTriggerEnter/Stay/Exit and OnCollisionEnter/Stay for overlapping pairs, skipping layer pairs the
// host set apart with IgnoreLayerCollision (the layer collision matrix). There is no rigidbody-rigidbody response, no
// OnCollisionExit.
using System;
using System.Collections.Generic;
using Unity.Collections;
using Unity.Jobs;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public struct LayerMask
    {
        /// <summary>
        /// Layer names come from this fixed table, so NameToLayer and GetMask know only these
        /// names; Unity reads layer names from the project's tag and layer settings.
        /// </summary>
        static readonly string[] names = {
            "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "Ground", "Walls",
            "Player", "PlayerDash", "Enemies", "Projectiles", "Pickups", "Corpses", "", "",
            "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "" };

        int mask;

        public static implicit operator int(LayerMask m) => m.mask;
        public static implicit operator LayerMask(int v) => new LayerMask { mask = v };

        public static int NameToLayer(string layerName) => string.IsNullOrEmpty(layerName) ? -1 : Array.IndexOf(names, layerName);

        public static int GetMask(params string[] layerNames) {
            int m = 0;
            foreach (var n in layerNames) {
                int l = NameToLayer(n);
                if (l >= 0) m |= 1 << l;
            }
            return m;
        }
    }

    public struct RaycastHit
    {
        internal RaycastHit(Collider c, Vector3 p, Vector3 n, float d) {
            collider = c;
            point = p;
            normal = n;
            distance = d;
        }

        public Collider collider { get; }
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; }
        public Rigidbody rigidbody => collider != null ? collider.attachedRigidbody : null;
    }

    public struct ContactPoint
    {
        internal ContactPoint(Vector3 n) => normal = n;
        public Vector3 normal { get; }
    }

    public class Collision
    {
        // normal points from the other collider toward the receiver.
        internal Collision(Collider other, Vector3 normal) {
            collider = other;
            // A collision carries a single contact that holds only a normal, whereas Unity's
            // Collision reports each contact point with its position and separation, along with
            // relative velocity and impulse.
            contacts = new[] { new ContactPoint(normal) };
        }

        public Collider collider { get; }
        public ContactPoint[] contacts { get; }
        public GameObject gameObject => collider.gameObject;
    }

    public struct SpherecastCommand
    {
        public Vector3 origin, direction;
        public float radius, distance;
        public int layerMask;

        public SpherecastCommand(Vector3 origin, float radius, Vector3 direction, float distance = float.MaxValue, int layerMask = Physics.DefaultRaycastLayers) {
            this.origin = origin;
            this.radius = radius;
            this.direction = direction;
            this.distance = distance;
            this.layerMask = layerMask;
        }

        // Runs every cast at once; a result with a null collider means no hit.
        public static JobHandle ScheduleBatch(NativeArray<SpherecastCommand> commands, NativeArray<RaycastHit> results, int minCommandsPerJob, JobHandle dependsOn = default) {
            // Every cast runs right here, before the handle is returned, and minCommandsPerJob and
            // dependsOn are ignored; in Unity the batch runs as a job, and the results are ready
            // only after Complete is called on the returned handle.
            for (int i = 0; i < commands.Length; i++) {
                var c = commands[i];
                results[i] = Physics.Nearest(Physics.CastAll(c.origin, c.direction, c.radius, c.distance, c.layerMask, QueryTriggerInteraction.UseGlobal));
            }
            return default;
        }
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2);
        public const int AllLayers = -1;

        static readonly Vector3 defaultGravity = new Vector3(0, -9.81f, 0);
        public static Vector3 gravity { get; set; } = defaultGravity;

        internal static int Query;
        static Dictionary<(Collider, Collider), bool> contacts = new Dictionary<(Collider, Collider), bool>();
        // The layer collision matrix of the project's physics settings: pairs of layers that never touch.
        static readonly HashSet<(int, int)> ignoredLayers = new HashSet<(int, int)>();

        static Physics() {
            Host.FixedStepDone += Step;
            Host.Resetting += () => {
                contacts.Clear();
                ignoredLayers.Clear();
                gravity = defaultGravity;
            };
        }

        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true) {
            var key = (Math.Min(layer1, layer2), Math.Max(layer1, layer2));
            if (ignore) ignoredLayers.Add(key);
            else ignoredLayers.Remove(key);
        }

        public static bool GetIgnoreLayerCollision(int layer1, int layer2) =>
            ignoredLayers.Contains((Math.Min(layer1, layer2), Math.Max(layer1, layer2)));

        static bool Ignored(Collider a, Collider b) => ignoredLayers.Count > 0 && GetIgnoreLayerCollision(a.gameObject.layer, b.gameObject.layer);

        internal static void Touch() { }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Overlap(position, radius, layerMask, queryTriggerInteraction).ToArray();

        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) {
            var found = Overlap(position, radius, layerMask, queryTriggerInteraction);
            int n = Math.Min(found.Count, results.Length);
            found.CopyTo(0, results, 0, n);
            return n;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Raycast(origin, direction, out _, maxDistance, layerMask, queryTriggerInteraction);

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) {
            hitInfo = Nearest(CastAll(origin, direction, 0, maxDistance, layerMask, queryTriggerInteraction));
            return hitInfo.collider != null;
        }

        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            CastAll(origin, direction, 0, maxDistance, layerMask, queryTriggerInteraction).ToArray();

        public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            CastAll(origin, direction, radius, maxDistance, layerMask, queryTriggerInteraction).ToArray();

        internal static bool Live(Collider c) => c != null && c.enabled && c.gameObject.activeInHierarchy;

        /// <summary>
        /// UseGlobal always counts triggers in this stub, whereas Unity follows
        /// Physics.queriesHitTriggers, which is true by default.
        /// </summary>
        static bool Pass(Collider c, int mask, QueryTriggerInteraction q) =>
            (mask & (1 << c.gameObject.layer)) != 0 && !(c.isTrigger && q == QueryTriggerInteraction.Ignore) && Live(c);

        static List<Collider> Overlap(Vector3 p, float r, int mask, QueryTriggerInteraction q) {
            var found = new List<Collider>();
            Query++;
            foreach (var c in Host.AllComponents<Collider>()) {
                if (!Pass(c, mask, q)) continue;
                c.Aabb(out var lo, out var hi);
                if (PhysicsMath.Overlap(p, p, lo, hi, r) && c.Within(p, r)) found.Add(c);
            }
            return found;
        }

        internal static List<RaycastHit> CastAll(Vector3 o, Vector3 d, float r, float max, int mask, QueryTriggerInteraction q) {
            var hits = new List<RaycastHit>();
            Query++;
            d = d.normalized;
            if (d.magnitude < 0.5f) return hits;
            foreach (var c in Host.AllComponents<Collider>())
                if (Pass(c, mask, q) && c.Cast(o, d, r, max, out var hit)) hits.Add(hit);
            return hits;
        }

        internal static RaycastHit Nearest(List<RaycastHit> hits) {
            var best = default(RaycastHit);
            foreach (var h in hits) if (best.collider == null || h.distance < best.distance) best = h;
            return best;
        }

        // Separation of a from b (negative when they overlap) and the normal pointing from b toward a, found by
        // alternating closest points between the two cores.
        static float Contact(Collider a, Collider b, out Vector3 n) {
            if (a is BoxCollider) {
                float s = Separation(b, a, out n);
                n = -n;
                return s;
            }
            return Separation(a, b, out n);
        }

        static float Separation(Collider a, Collider b, out Vector3 n) {
            a.Aabb(out var lo, out var hi);
            var p = a.Project((lo + hi) / 2);
            if (!(a is SphereCollider))
                for (int k = 0; k < 4; k++) p = a.Project(b.Project(p));
            return b.Distance(p, out _, out n) - a.Radius;
        }

        static void Step() {
            float dt = Time.fixedDeltaTime;
            Query++;
            var cols = new List<Collider>();
            var bodies = new List<Rigidbody>();
            foreach (var c in Host.AllComponents<Collider>()) {
                if (!Live(c)) continue;
                cols.Add(c);
                bodies.Add(c.attachedRigidbody);
            }
            int count = cols.Count;
            var lo = new Vector3[count];
            var hi = new Vector3[count];
            for (int i = 0; i < count; i++) cols[i].Aabb(out lo[i], out hi[i]);

            foreach (var rb in Host.AllComponents<Rigidbody>()) {
                if (rb.isKinematic || !rb.gameObject.activeInHierarchy) continue;
                rb.Integrate(dt);
                Query++;
                for (int i = 0; i < count; i++) {
                    if (!ReferenceEquals(bodies[i], rb) || cols[i].isTrigger) continue;
                    cols[i].Aabb(out lo[i], out hi[i]);
                    for (int s = 0; s < count; s++) {
                        if (bodies[s] != null || cols[s].isTrigger || Ignored(cols[i], cols[s]) || !PhysicsMath.Overlap(lo[i], hi[i], lo[s], hi[s], 0)) continue;
                        float depth = -Contact(cols[i], cols[s], out var n);
                        if (depth <= 0) continue;
                        rb.transform.position += n * depth;
                        float vn = Vector3.Dot(rb.velocity, n);
                        if (vn < 0) rb.velocity -= n * vn;
                        cols[i].Aabb(out lo[i], out hi[i]);
                    }
                }
            }

            Query++;
            for (int i = 0; i < count; i++) cols[i].Aabb(out lo[i], out hi[i]);
            var now = new Dictionary<(Collider, Collider), bool>();
            var sends = new List<(Collider to, Collider other, string message, object arg)>();
            for (int i = 0; i < count; i++) {
                for (int j = i + 1; j < count; j++) {
                    Collider a = cols[i], b = cols[j];
                    Rigidbody ra = bodies[i], rb = bodies[j];
                    if (ReferenceEquals(ra, rb) || Ignored(a, b)) continue;
                    bool trigger = a.isTrigger || b.isTrigger;
                    if (!trigger && !(ra != null && !ra.isKinematic || rb != null && !rb.isKinematic)) continue;
                    float pad = trigger ? 0 : 0.01f;
                    if (!PhysicsMath.Overlap(lo[i], hi[i], lo[j], hi[j], pad) || Contact(a, b, out var n) > pad) continue;
                    var key = a.GetInstanceID() < b.GetInstanceID() ? (a, b) : (b, a);
                    now[key] = trigger;
                    string stage = contacts.ContainsKey(key) ? "Stay" : "Enter";
                    if (trigger) {
                        sends.Add((a, b, "OnTrigger" + stage, b));
                        sends.Add((b, a, "OnTrigger" + stage, a));
                    } else {
                        sends.Add((a, b, "OnCollision" + stage, new Collision(b, n)));
                        sends.Add((b, a, "OnCollision" + stage, new Collision(a, -n)));
                    }
                }
            }
            foreach (var pair in contacts) {
                var (a, b) = pair.Key;
                if (pair.Value && !now.ContainsKey(pair.Key) && Live(a) && Live(b)) {
                    sends.Add((a, b, "OnTriggerExit", b));
                    sends.Add((b, a, "OnTriggerExit", a));
                }
            }
            contacts = now;

            foreach (var (to, other, message, arg) in sends) {
                if (to == null || other == null || !to.gameObject.activeInHierarchy) continue;
                Host.SendMessage(to.gameObject, message, arg);
                var body = to.attachedRigidbody;
                if (body != null && body.gameObject != to.gameObject) Host.SendMessage(body.gameObject, message, arg);
            }
        }
    }
}
