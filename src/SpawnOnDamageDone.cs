/*
 * Watches another DamageSource and instantiates Prefab at this object's position. It spawns when
 * that source deals damage, when it despawns, and, if enabled, when this object enters a trigger.
 * The new source gets the watched source's DamageParent, this component's Damage and a scaled
 * size, then is initialized. With DespawnOnTrigger, each hit or trigger also despawns the watched
 * source.
 */
using UnityEngine;

public class SpawnOnDamageDone : DamageSource
{
    public DamageSource Prefab;
    public DamageSource DamageSource;
    public bool DespawnOnTrigger = true;
    public bool SpawnOnDespawn = true;
    public bool SpawnOnTriggerEnter = false;

    public float Scale = 1.0f;
    
    public float Damage;

    public override void SetDamage(float amount)
    {
        Damage = amount;
    }

    void Start()
    {
        // DamageSource must be assigned by Start, where both events are subscribed.
        DamageSource.DidDamage += OnDidDamageSpawn;
        DamageSource.DamageSourceDespawn += OnDamageSourceDespawn;
    }

    private void OnDamageSourceDespawn(DamageSource damageSource)
    {
        if (SpawnOnDespawn)
        {
            SpawnPrefab();
        }
    }

    private void OnDidDamageSpawn(DamageInfo damageInfo)
    {
        // Despawning fires the despawn event, which spawns the prefab when SpawnOnDespawn is set.
        if (!DespawnOnTrigger || !SpawnOnDespawn)
        {
            SpawnPrefab();
        }
        if (DespawnOnTrigger)
        {
            DamageSource.DoDespawn();
        }
    }

    void SpawnPrefab()
    {
        // Spawns with identity rotation, and Scale multiplies the prefab's own scale.
        DamageSource damageSource = Instantiate(Prefab, transform.position, Quaternion.identity);
        damageSource.transform.localScale *= Scale;
        damageSource.DamageParent = DamageSource.DamageParent;
        damageSource.SetDamage(Damage);
        damageSource.Initialize();
    }

    /// <summary>
    /// Despawning this component itself also spawns when SpawnOnDespawn is set. This is separate
    /// from the watched source's despawn event.
    /// </summary>
    public override void Despawn()
    {
        if (SpawnOnDespawn)
        {
            SpawnPrefab();
        }
        base.Despawn();
    }

    void OnTriggerEnter(Collider other)
    {
        if (!SpawnOnTriggerEnter)
        {
            return;
        }
        
        SpawnPrefab();
        if (DespawnOnTrigger)
        {
            DamageSource.DoDespawn();
        }
    }
}
