/*
 * Listens for hits from the damage source on the same GameObject and starts a bleed on a living
 * entity that is not bleeding yet. Repeated hits never stack a second bleed, and a bleed's own
 * ticks never start another.
 */
using UnityEngine;

public class ApplyBleedOnDamage : MonoBehaviour
{
    public float Damage = 10f;
    public float Duration = 5f;
    public float Interval = 1f / 4f;

    private IDamageSource damageSource;

    private void OnEnable() {
        // An IDamageSource must be on the same GameObject. Each enable subscribes again, and
        // OnDisable removes the handler, so it is never attached twice.
        damageSource = GetComponent<IDamageSource>();
        damageSource.DidDamage += OnDidDamage;
    }

    private void OnDisable() {
        damageSource.DidDamage -= OnDidDamage;
    }

    public void OnDidDamage(DamageInfo damageInfo) {
        // Skips dead targets, targets that are no Entity and damage that comes from a bleed itself,
        // so bleed ticks do not reapply bleed.
        if (!damageInfo.HitBox.Health.IsAlive || damageInfo.Source is BleedStatusEffect || damageInfo.HitBox.Health.Entity == null) {
            return;
        }

        Entity entity = damageInfo.HitBox.Health.Entity;

        // One bleed per entity: an existing bleed is left as it is, and its duration is not
        // refreshed.
        BleedStatusEffect bleed = entity.StatusEffects.Find(se => se is BleedStatusEffect) as BleedStatusEffect;
        if (bleed != null) {
            return;
        }

        // DamageParent ties the new bleed back to this component's damage source.
        BleedStatusEffect bleeding = new BleedStatusEffect {
            DamageParent = damageSource,
            Damage = Damage,
            Duration = Duration,
            Interval = Interval
        };
        bleeding.Apply(entity);
    }
}
