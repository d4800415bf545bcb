/*
 * A status effect that hurts its entity through the entity's HitBox every Interval seconds with a
 * non-stunning Bleed hit of Damage, and keeps each live instance in a shared static list until it
 * is removed.
 */
using System.Collections.Generic;
using UnityEngine;
public class BleedStatusEffect : StatusEffect
{
    public float Interval = 0.5f;
    public float Damage = 1f;

    private HitBox hitBox;
    private float lastDamage;
    public override Sprite Icon => Singleton<IconManager>.Instance.BleedStatusEffect;

    public static List<BleedStatusEffect> AllBleedStatusEffects = new List<BleedStatusEffect>();
    public override void Apply(Entity entity)
    {
        AllBleedStatusEffects.Add(this);
        // Set before base.Apply, which registers this overlay modifier on the entity's
        // FlashSprite.
        overlayColorModifier.Color = ColorUtils.Alpha(Color.red, 0.5f);
        hitBox = entity.GetComponentInChildren<HitBox>();
        base.Apply(entity);
    }

    public override void Remove()
    {
        AllBleedStatusEffects.Remove(this);
        base.Remove();
    }

    public override void Update()
    {
        if(TimeUtils.Since(lastDamage) > Interval)
        {
            var damageInfo = new DamageInfo()
            {
                Type = DamageType.Bleed,
                Source = this,
                HitBox = hitBox,
                Delta = -Damage,
                ShouldStun = false,
                Position = entity.transform.position
            };
            Singleton<EffectsManager>.Instance.BleedTick(damageInfo);
            // Each tick reports the hit to EffectsManager first and then applies it; with the
            // defaults of 1 damage every 0.5 s, a 5 s effect deals about 10.
            hitBox.DoDamage(damageInfo);
            lastDamage = Time.time;
        }
        base.Update();
    }
}
