// Stand-in for the engine's navigation (UnityEngine.AI NavMesh, NavMeshAgent, NavMeshHit, NavMeshPath and
// Unity.AI.Navigation NavMeshSurface). A surface's BuildNavMesh records the walkable ground as triangles facing up or
// down within 45 degrees: box tops of the non-trigger colliders and triangles of the mesh filters under its object, or
// of every static non-trigger collider when there are none. SamplePosition finds the nearest such point; CalculatePath
// gives the straight path between the two sampled ends. A surface's data is removed when it is disabled or destroyed and
// added back when it is enabled again. No areas, agent sizes, obstacles or links.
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

        internal static readonly Dictionary<Unity.AI.Navigation.NavMeshSurface, TriangleSet> Surfaces = new Dictionary<Unity.AI.Navigation.NavMeshSurface, TriangleSet>();

        static NavMesh() => Host.Resetting += Surfaces.Clear;

        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask) {
            hit = default;
            bool found = false;
            foreach (var set in Surfaces.Values) {
                if (!set.Closest(sourcePosition, maxDistance, out var q, out _)) continue;
                maxDistance = (q - sourcePosition).magnitude;
                hit.position = q;
                found = true;
            }
            return found;
        }

        public static bool CalculatePath(Vector3 sourcePosition, Vector3 targetPosition, int areaMask, NavMeshPath path) {
            bool ok = SamplePosition(sourcePosition, out var from, 2, areaMask) & SamplePosition(targetPosition, out var to, 2, areaMask);
            path.corners = ok ? new[] { from.position, to.position } : new Vector3[0];
            return ok;
        }
    }

    public class NavMeshAgent : Behaviour
    {
    }
}

namespace Unity.AI.Navigation
{
    public class NavMeshSurface : MonoBehaviour
    {
        TriangleSet data;

        void OnEnable() {
            if (data != null) NavMesh.Surfaces[this] = data;
        }

        void OnDisable() => RemoveData();

        public void BuildNavMesh() {
            var set = new TriangleSet();
            foreach (var c in GetComponentsInChildren<Collider>())
                if (!c.isTrigger) c.AddWalkable(set);
            foreach (var f in GetComponentsInChildren<MeshFilter>())
                set.AddMesh(f.sharedMesh, f.transform, true);
            if (set.Count == 0)
                foreach (var c in Host.AllComponents<Collider>())
                    if (Physics.Live(c) && !c.isTrigger && c.attachedRigidbody == null) c.AddWalkable(set);
            set.Build();
            data = set;
            if (isActiveAndEnabled) NavMesh.Surfaces[this] = set;
        }

        public void RemoveData() => NavMesh.Surfaces.Remove(this);
    }
}
