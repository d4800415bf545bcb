/*
 * A delayed-blow status effect: nothing happens while it runs, but when its duration expires it
 * deals one stunning Physical hit of Damage to the entity's HitBox and then removes itself through
 * the base class.
 */
using System.Collections.Generic;
using UnityEngine;
public class DoomedStatusEffect : StatusEffect
{
    public float Damage = 100f;
    public override Sprite Icon => Singleton<IconManager>.Instance.DoomedStatusEffect;

    public static List<DoomedStatusEffect> AllDoomedStatusEffects = new List<DoomedStatusEffect>();
    public override void Apply(Entity entity)
    {
        AllDoomedStatusEffects.Add(this);
        base.Apply(entity);
    }

    public override void OnDurationEnd()
    {
        // The null-conditional covers an effect whose entity is gone; with no entity or no HitBox
        // there is nothing to strike, so no damage is dealt.
        var hitBox = entity?.GetComponentInChildren<HitBox>();
        
        if (entity == null || hitBox == null)
            return;

        var damageInfo = new DamageInfo()
        {
            Type = DamageType.Physical,
            Source = this,
            HitBox = hitBox,
            Delta = -Damage,
            ShouldStun = true,
            Position = entity.transform.position
        };
        Singleton<EffectsManager>.Instance.DoomTrigger(damageInfo);
        hitBox.DoDamage(damageInfo);
        base.OnDurationEnd();
    }

    public override void Remove()
    {
        base.Remove();
        AllDoomedStatusEffects.Remove(this);
    }
}
