/*
 * Deals Amount once to each HitBox collider that enters its trigger; a box staying inside is not
 * hit again.
 */
using UnityEngine;

public class DamageTrigger : DamageSource
{
    public float Amount = 10f;
    public DamageType DamageType;

    private void OnTriggerEnter(Collider collider) {

        HitBox hitBox = collider.GetComponent<HitBox>();

        if (hitBox == null) {
            return;
        }

        DamageInfo damageInfo = new DamageInfo {
            Type = DamageType,
            Source = this,
            Delta = -Amount,
            HitBox = hitBox,
            Position = hitBox.transform.position
        };

        hitBox.DoDamage(damageInfo);
    }
}
