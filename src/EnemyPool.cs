/*
 * Pools enemies and, after prefab instantiation, caches the prefab's maximum health.
 */
using UnityEngine;

public class EnemyPool : ObjectPool<BaseEnemy>
{
    public float MaxHealth;
    protected override void InstantiatePrefabs()
    {
        base.InstantiatePrefabs();

        MaxHealth = Prefab.GetComponent<Health>().Max;
    }
}
