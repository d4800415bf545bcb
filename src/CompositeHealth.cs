/*
 * A Health built from child Health parts. Its Amount and Max are sums over the children, and it
 * re-raises each child's before-modified and modified events as its own. Initialize must be given
 * the children before use; it totals them once and subscribes to each.
 */
using System.Collections.Generic;
using UnityEngine;

public class CompositeHealth : Health {
    public List<Health> Children;

    public void Initialize(List<Health> children) {
        Children = children;
        UpdateHealth();
        foreach (var child in Children) {
            child.BeforeModified += OnChildBeforeModified;
            child.Modified += OnChildModified;
        }
    }

    private void OnChildBeforeModified(Health child, DamageInfo damageInfo) {

        OnBeforeModified(this, damageInfo);
    }

    /// <summary>
    /// Liveness is read before anything changes. OnModified fires before the totals are recomputed,
    /// so its listeners see the old totals. Death is raised only on the change from alive to dead,
    /// and it names the child that caused it.
    /// </summary>
    private void OnChildModified(Health child, DamageInfo damageInfo) {
        var alive = IsAlive;
        OnModified(this, damageInfo);

        UpdateHealth();

        if (!IsAlive && alive) {
            OnDied(child, damageInfo);
        }
    }

    private void UpdateHealth() {
        float health = 0f;
        float max = 0f;

        foreach (var child in Children) {
            // Negative child amounts count as zero, so an overkilled part does not pull down the
            // total of the others.
            health += Mathf.Max(0, child.Amount);
            max += child.Max;
        }

        Amount = Mathf.Clamp(health, 0f, max);
        Max = max;
    }
}
