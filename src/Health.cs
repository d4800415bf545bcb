/*
 * Holds an object's hit points and applies changes through Modify. Modify rounds the delta away
 * from zero, drops damage while any invulnerability token lives, scales self-inflicted damage,
 * then clamps Amount to 0..Max. BeforeModified fires before Amount changes and Modified after.
 * Died fires once, on the change from alive to dead, and may then destroy the GameObject.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
public class Health : MonoBehaviour
{
    public float Amount = 100;
    public float Max = 100;

    public Entity Entity { get; private set; }
    
    void OnEnable()
    {
        Entity = GetComponent<Entity>();
    }

    List<UnityEngine.Object> invulnerableTokens = new List<UnityEngine.Object>();
    
    public bool Invulnerable
    {
        get
        {
            // Tokens are UnityEngine.Object, so destroyed owners compare equal to null and are
            // pruned here. A token whose owner is destroyed stops granting invulnerability without
            // an explicit removal.
            invulnerableTokens.RemoveAll(t => t == null);
            return invulnerableTokens.Count > 0;
        }
    }

    public void AddInvulnerableToken(UnityEngine.Object obj)
    {
        // Duplicates are allowed. An object added twice needs two removals, because Remove drops
        // one match at a time.
        invulnerableTokens.Add(obj);
    }

    public void RemoveInvulnerableToken(UnityEngine.Object obj)
    {
        invulnerableTokens.Remove(obj);
    }

    public float SelfDamageMultiplier = 1.0f;

    public bool IsAlive => Amount > 0;

    public event Action<Health, DamageInfo> BeforeModified;
    public event Action<Health, DamageInfo> Modified;
    public event Action<Health, DamageInfo> Died;

    public void OnBeforeModified(Health health, DamageInfo damageInfo)
    {
        BeforeModified?.Invoke(health, damageInfo);
    }

    public void OnModified(Health health, DamageInfo damageInfo)
    {
        Modified?.Invoke(health, damageInfo);
    }

    public void OnDied(Health health, DamageInfo damageInfo)
    {
        Died?.Invoke(health, damageInfo);
    }

    public bool DestroyOnDeath;

    public virtual void Modify(DamageInfo damageInfo)
    {
        bool wasAlive = IsAlive;

        // Rounding goes away from zero: -2.3 becomes -3 and 2.3 becomes 3.
        if (damageInfo.Delta > 0)
        {
            damageInfo.Delta = Mathf.Ceil(damageInfo.Delta);
        }
        else
        {
            damageInfo.Delta = Mathf.Floor(damageInfo.Delta);
        }

        // Healing still goes through while invulnerable. Damage returns early, so no events fire
        // for it.
        if (Invulnerable && damageInfo.Delta < 0)
        {
            damageInfo.Delta = 0;
            return;
        }

        // Self damage is scaled only when the root source's GameObject is this one. Because this
        // happens after rounding, the result can be fractional: a multiplier of 0.5 turns -15 into
        // -7.5.
        if (SelfDamageMultiplier != 1 && damageInfo.Delta < 0 && damageInfo.Source != null && gameObject != null)
        {
            IDamageSource damageSource = damageInfo.Source.GetRootParent();

            if (!damageSource.Equals(null))
            {
                if (gameObject == (damageSource != null ? damageSource.gameObject : null))
                {
                    damageInfo.Delta *= SelfDamageMultiplier;
                }
            }
        }

        OnBeforeModified(this, damageInfo);

        Amount = Mathf.Clamp(Amount + damageInfo.Delta, 0.0f, Max);

        OnModified(this, damageInfo);

        // wasAlive was read before the change. Died therefore fires only on the call that takes
        // Amount from above zero to zero, and not on later hits at zero.
        if (wasAlive && !IsAlive)
        {
            OnDied(this, damageInfo);
            if (DestroyOnDeath)
            {
                Destroy(gameObject);
            }
        }
    }
}
