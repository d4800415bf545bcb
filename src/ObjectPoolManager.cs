/*
 * Gives central access to a few named pools, finds a projectile pool by its prefab, and despawns
 * everything in every child pool.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ObjectPoolManager : Singleton<ObjectPoolManager>
{
    public ProjectilePool PlayerProjectiles;
    public GoopNodulePool GoopNodules;
    public DamageSourcePool EnemyMelee;
    public SoundEffectPool SoundEffectSource;

    public List<ProjectilePool> ProjectilePools { get; private set; }

    private void OnEnable()
    {
        // Collected once on enable, so projectile pools added later are not found by
        // GetPoolByPrefab.
        ProjectilePools = GetComponentsInChildren<ProjectilePool>().ToList();
    }

    public ProjectilePool GetPoolByPrefab(Projectile projectile)
    {
        foreach (var p in ProjectilePools)
        {
            if (p.Prefab == projectile)
            {
                return p;
            }
        }
        // Null when no pool uses that prefab.
        return null;
    }

    public void DespawnAll()
    {
        foreach (var child in GetComponentsInChildren<ObjectPoolBase>())
        {
            child.DespawnAll();
        }
    }
}
