/*
 * Base for pooled damage dealers linked in a chain through DamageParent. Before and after each
 * hit, a source raises its own event and then forwards the call to its parent, so sources higher
 * up see every hit from their children; status-effect notices reach the parent first. Spawn and
 * Initialize fall back to InitialDamageSource when no parent is set. InitializeSourceSpell makes a
 * spell the parent and pushes the spell's damage and charge index into this source and every child
 * DamageSource.
 */
using System;
using UnityEngine;

public class DamageSource : MonoBehaviour, IDamageSource, IPoolObject<DamageSource>, ISetDamage
{
    public DamageSource InitialDamageSource;
    public DamageSourceStat SourceStat;

    [NonSerialized]
    private ObjectPool<DamageSource> pool;

    public IDamageSource DamageParent {
        get;
        set;
    }

    public event Action<DamageInfo> BeforeDamage;
    public event Action<DamageInfo> DidDamage;
    public event Action<Entity, StatusEffect> StatusEffectApplied;

    /// <summary>
    /// Local handlers run before the parent's, and all of them get the same DamageInfo object, so a
    /// change to Delta made here is seen further up.
    /// </summary>
    public void OnBeforeDamage(ref DamageInfo damageInfo) {
        BeforeDamage?.Invoke(damageInfo);

        if (DamageParent != null) {
            DamageParent.OnBeforeDamage(ref damageInfo);
        }
    }

    public void OnDidDamage(DamageInfo damageInfo) {
        DidDamage?.Invoke(damageInfo);

        if (DamageParent != null) {
            DamageParent.OnDidDamage(damageInfo);
        }
    }

    /// <summary>
    /// Follows DamageParent links upward and returns the topmost source, or this one when it has no
    /// parent.
    /// </summary>
    public IDamageSource GetRootParent() {
        if (DamageParent == null) {
            return this;
        }
        return DamageParent.GetRootParent();
    }
    public ObjectPool<DamageSource> Pool {
        get => pool;
        set => pool = value;
    }

    public int ChargeIndex {
        get;
        set;
    }

    public event Action<DamageSource> DamageSourceDespawn;

    public virtual void Spawn() {
        if (DamageParent == null) {
            DamageParent = InitialDamageSource;
        }
    }

    public virtual void Despawn() {
        DamageSourceDespawn?.Invoke(this);
    }

    public virtual void Initialize() {
        if (DamageParent == null) {
            DamageParent = InitialDamageSource;
        }
    }

    /// <summary>
    /// Unity calls this when a particle system on this object stops with its stop action set to
    /// Callback; the source then returns to its pool.
    /// </summary>
    public void OnParticleSystemStopped() {
        if (Pool != null) {
            Pool.Despawn(this);
        }
    }

    public virtual void DoDespawn() {
        if (Pool != null) {
            Pool.Despawn(this);
        }
        else {
            // A source with no pool is destroyed instead.
            Destroy(gameObject);
        }
    }

    public void OnStatusEffectApplied(Entity entity, StatusEffect statusEffect) {
        if (DamageParent != null) {
            DamageParent.OnStatusEffectApplied(entity, statusEffect);
        }

        StatusEffectApplied?.Invoke(entity, statusEffect);
    }

    public virtual void SetDamage(float amount) {
    }

    public void InitializeSourceSpell(Spell spell, float multiplier = 1f) {
        DamageParent = spell;
        Initialize();

        // GetComponentsInChildren includes this component as well, so it also gets SetDamage.
        DamageSource[] allDamageSources = GetComponentsInChildren<DamageSource>();
        foreach (var source in allDamageSources) {

            float damageAmount = spell.Stats.Damage.Value;
            // Area sources take AreaDamage. AreaOverTime spheres take AreaDamage times Frequency,
            // so 40 area damage with a 0.25 s frequency gives 10 per tick, which is still 40 per
            // second.
            if (source.SourceStat == DamageSourceStat.Area) {
                damageAmount = spell.Stats.AreaDamage.Value;
            }
            else if (source.SourceStat == DamageSourceStat.AreaOverTime) {
                DamageSphere damageSphere = source as DamageSphere;
                if (damageSphere != null) {
                    damageAmount = spell.Stats.AreaDamage.Value * damageSphere.Frequency;
                }
                else {
                    damageAmount = spell.Stats.AreaDamage.Value;
                }
            }

            source.SetDamage(damageAmount * multiplier);
            source.ChargeIndex = spell.ChargeIndex;
        }

    }


    /// <summary>
    /// These explicit members let callers of IDamageSource reach Unity's component access.
    /// </summary>
    T IDamageSource.GetComponent<T>() {
        return base.GetComponent<T>();
    }

    GameObject IDamageSource.gameObject => gameObject;

    Transform IDamageSource.transform => transform;
}
