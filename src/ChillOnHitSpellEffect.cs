/*
 * Chills each entity that the ComposedSpell on the same object damages, and subscribes only while
 * enabled. A new chill starts with this Damp, while an existing one keeps the larger of its own
 * Damp and this one. On every hit, the chill's Duration is set to this Duration.
 */
using UnityEngine;

public class ChillOnHitSpellEffect : DamageSource
{
    public float Duration = 1f;
    public float Damp = 5f;

    private void OnEnable()
    {
        GetComponent<ComposedSpell>().DidDamage += OnSpellDidDamage;
    }

    private void OnDisable()
    {
        GetComponent<ComposedSpell>().DidDamage -= OnSpellDidDamage;
    }

    private void OnSpellDidDamage(DamageInfo damageInfo)
    {
        Entity entity = damageInfo.HitBox.Health.GetComponent<Entity>();
        if (entity == null)
        {
            return;
        }

        ChilledStatusEffect chillStatusEffect = entity.StatusEffects.Find(se => se is ChilledStatusEffect) as ChilledStatusEffect;
        if (chillStatusEffect == null)
        {
            chillStatusEffect = new ChilledStatusEffect { Damp = Damp };
            chillStatusEffect.Apply(entity);
        }

        chillStatusEffect.Damp = Mathf.Max(chillStatusEffect.Damp, Damp);
        chillStatusEffect.Duration = Duration;
    }
}
