/*
 * Heals the player by a share of the damage each hit deals. Damage arrives as a negative delta, so
 * a delta of -7 with a HealPerDamage value of 0.25 heals the ceiling of 1.75, which is 2.
 */
using UnityEngine;
public class LifestealSpellUpgrade : StatLevelSpellUpgrade<float>
{
    public PercentStat HealPerDamage;
    public override void Apply()
    {
        base.Apply();
        Spell.DidDamage += OnSpellDidDamage;
    }

    public override LevelStat<float> GetStat()
    {
        return HealPerDamage;
    }

    public override void LevelUp()
    {
        base.LevelUp();
        HealPerDamage.Level = this.Level;
    }

    private void OnSpellDidDamage(DamageInfo damageInfo)
    {
        if (damageInfo.Delta > 0)
        {
            return;
        }

        int heal = Mathf.CeilToInt(-damageInfo.Delta * HealPerDamage.Value);
        Spell.Player.Heal(heal, this);
    }
}
