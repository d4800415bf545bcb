using UnityEngine;
using UnityEngine.AI;

public static class EnemyUtils
{
    /// <summary>
    /// A navmesh point near a random spot at radius around center; center itself when no navmesh
    /// is within 10 units of that spot.
    /// </summary>
    public static Vector3 GetNavMeshDonutPosition(Vector3 center, float radius)
    {
        Quaternion rotation = Quaternion.Euler(0f, Random.Range(0f, 360f), 0f);
        if (NavMesh.SamplePosition(center + rotation * Vector3.forward * radius, out NavMeshHit hit, 10f, NavMesh.AllAreas))
        {
            return hit.position;
        }
        return center;
    }
}
