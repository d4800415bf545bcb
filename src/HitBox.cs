/*
 * Gate between incoming hits and a Health. It drops damage when disabled, unlinked, already dead,
 * or inside the post-hit invulnerability window, though healing a dead Health passes. Otherwise it
 * lets the source adjust the hit before Health.Modify and be notified after.
 */
using UnityEngine;
using UnityEngine.Serialization;

public class HitBox : MonoBehaviour
{
    /// <summary>
    /// float.MinValue keeps the first hit outside any invulnerability window.
    /// </summary>
    private float lastDamage = float.MinValue;

    public Health Health;

    public float InvulnerabilityDurationOnHit;
    
    public void DoDamage(DamageInfo damageInfo)
    {
        if (!enabled || Health == null ||
            (!Health.IsAlive && damageInfo.Delta < 0) ||
            (damageInfo.Delta < 0 && InvulnerabilityDurationOnHit > 0 && Time.time - lastDamage < InvulnerabilityDurationOnHit))
        {
            return;
        }

        if (damageInfo.Source != null)
        {
            damageInfo.Source.OnBeforeDamage(ref damageInfo);
        }

        Health.Modify(damageInfo);

        if (damageInfo.Source != null)
        {
            damageInfo.Source.OnDidDamage(damageInfo);
        }

        if (damageInfo.Delta < 0)
        {
            lastDamage = Time.time;
        }
    }
}
