/*
 * Chills a living entity hit by the damage source on the same GameObject, unless that entity
 * already carries a chill; it subscribes to the source when enabled.
 */
using UnityEngine;

public class ApplyColdOnDamage : MonoBehaviour
{
    private IDamageSource damageSource;

    private void OnEnable() {
        damageSource = GetComponent<IDamageSource>();
        damageSource.DidDamage += OnDidDamage;
    }

    public void OnDidDamage(DamageInfo damageInfo) {
        // Same guard as the bleed component: dead targets, hits on non-entities and hits whose
        // source is a bleed are skipped.
        if (!damageInfo.HitBox.Health.IsAlive || damageInfo.Source is BleedStatusEffect || damageInfo.HitBox.Health.Entity == null) {
            return;
        }

        Entity entity = damageInfo.HitBox.Health.Entity;

        // An entity that already has a chill is left unchanged, so chills do not stack.
        ChilledStatusEffect chill = entity.StatusEffects.Find(se => se is ChilledStatusEffect) as ChilledStatusEffect;
        if (chill != null) {
            return;
        }

        ChilledStatusEffect chilled = new ChilledStatusEffect {
            DamageParent = damageSource
        };
        chilled.Apply(entity);
    }
}
