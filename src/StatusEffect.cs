/*
 * Base for timed effects on an Entity: Apply registers the effect in the entity's StatusEffects
 * and adds an overlay tint to its FlashSprite, the entity's Update ticks its age, and once age
 * exceeds Duration OnDurationEnd runs, which by default calls Remove to undo both. It also acts as
 * a damage source whose damage and applied-effect notifications are raised locally and passed up
 * the DamageParent chain.
 */
using UnityEngine;
using System;
using TELDAVIK.Data;

[Serializable]
public class StatusEffect : IDamageSource
{
    public event Action<DamageInfo> BeforeDamage;
    public event Action<DamageInfo> DidDamage;
    public event Action<Entity, StatusEffect> StatusEffectApplied;

    public int ChargeIndex { get; set; }

    public float Duration = 5f;

    protected Entity entity;

    public virtual Sprite Icon { get; }
    public IDamageSource DamageParent { get; set; }

    public Entity Entity => entity;

    protected AddColorModifier overlayColorModifier = new AddColorModifier();

    private float age;
    private FlashSprite flashSprite;
    /// <summary>
    /// Duration 5 with age 3.2 leaves 1.8 seconds; the value is already negative in the step where
    /// the effect expires.
    /// </summary>
    public float TimeLeft => Duration - age;
    public float Age => age;

    public virtual void Update()
    {
        age += Time.deltaTime;
        if (age > Duration)
        {
            OnDurationEnd();
        }
    }

    public virtual void OnDurationEnd()
    {
        Remove();
    }

    public virtual void FixedUpdate() { }

    public virtual void Apply(Entity entity)
    {
        this.entity = entity;
        entity.StatusEffects.Add(this);
        flashSprite = entity.GetComponent<FlashSprite>();

        if (flashSprite != null)
        {
            // Alpha is forced to half for every subtype, after any subclass has set the color
            // before calling this.
            overlayColorModifier.Color.a = 0.5f;
            flashSprite.OverlayColor.AddModifier(overlayColorModifier);
        }

        OnStatusEffectApplied(entity, this);
    }

    public virtual void Remove()
    {
        // Needs Apply to have run first, since entity is only assigned there.
        entity.StatusEffects.Remove(this);
        if (flashSprite != null)
            flashSprite.OverlayColor.RemoveModifier(overlayColorModifier);
    }

    public void OnBeforeDamage(ref DamageInfo damageInfo)
    {
        BeforeDamage?.Invoke(damageInfo);
        DamageParent?.OnBeforeDamage(ref damageInfo);
    }

    public void OnDidDamage(DamageInfo damageInfo)
    {
        DidDamage?.Invoke(damageInfo);
        DamageParent?.OnDidDamage(damageInfo);
    }

    public IDamageSource GetRootParent()
    {
        // Follows DamageParent links recursively and returns the topmost source, or this effect
        // when it has no parent.
        return DamageParent == null ? this : DamageParent.GetRootParent();
    }

    public T GetComponent<T>()
    {
        return entity.GetComponent<T>();
    }

    public void OnStatusEffectApplied(Entity entity, StatusEffect statusEffect)
    {
        DamageParent?.OnStatusEffectApplied(entity, statusEffect);
        StatusEffectApplied?.Invoke(entity, statusEffect);
    }

    public GameObject gameObject => null;

    public Transform transform => null;
}
