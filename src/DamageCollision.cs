/*
 * On collision, deals a fixed Amount to the HitBox on the collider hit, unless Enabled is off.
 */
using UnityEngine;

public class DamageCollision : DamageSource
{
    public float Amount = 10f;
    public bool Enabled = true;
    public DamageType DamageType;

    private void OnCollisionEnter(Collision collision) {
        if (!Enabled) return;

        HitBox hitBox = collision.collider.GetComponent<HitBox>();

        if (hitBox == null) {
            return;
        }

        // Delta is negative for damage; Position is the hit box's position, not the contact point.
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
