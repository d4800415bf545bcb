/*
 * Scales damage up with the distance from the player to the hit point, reaching the full
 * Multiplier at DistanceMax and beyond.
 */
using UnityEngine;
public class DamageDistanceSpellUpgrade : StatLevelSpellUpgrade<float>
{
    public float DistanceMin = 5;
    public float DistanceMax = 15;
    public MultiplierStat Multiplier;

    public override void Apply()
    {
        base.Apply();
        Spell.BeforeDamage += OnSpellBeforeDamage;
    }

    public override LevelStat<float> GetStat()
    {
        return Multiplier;
    }

    public override void LevelUp()
    {
        base.LevelUp();
        Multiplier.Level = this.Level;
    }

    private void OnSpellBeforeDamage(DamageInfo damageInfo)
    {
        var distance = Vector3.Distance(Spell.Player.transform.position, damageInfo.Position);
        // Only negative deltas (damage) at DistanceMin or farther are scaled. With the defaults 5
        // and 15 and a Multiplier of 2, a hit 10 away is halfway, so Lerp gives 1.5.
        if (damageInfo.Delta > 0 || distance < DistanceMin)
        {
            return;
        }
        damageInfo.Delta *= Mathf.Lerp(1, Multiplier.Value, Mathf.Clamp01((distance - DistanceMin) / (DistanceMax - DistanceMin)));
    }
}
