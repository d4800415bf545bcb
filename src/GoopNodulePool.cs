/*
 * Pools goop nodules and, on Start, spawns and initializes one at SpawnPoint.
 */
using UnityEngine;

public class GoopNodulePool : ObjectPool<GoopNodule>
{
    public Transform SpawnPoint;

    void Start()
    {
        var goopNodule = Spawn(SpawnPoint.position, Quaternion.identity);
        goopNodule.Initialize();
    }
}
