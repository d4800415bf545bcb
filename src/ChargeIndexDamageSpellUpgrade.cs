/*
 * Scales the damage of a spell's first and last charge by two separate multipliers, through a
 * handler added to the spell's BeforeDamage event when the upgrade is applied. Both multiplier
 * stats share one level: the Level setter writes it to both, and the getter and MaxLevel read only
 * the first.
 */
using UnityEngine;
public class ChargeIndexDamageSpellUpgrade : SpellUpgrade
{
    public MultiplierStat FirstDamageMultiplier;
    public MultiplierStat LastDamageMultiplier;

    public override int Level
    {
        get => FirstDamageMultiplier.Level;
        set
        {
            FirstDamageMultiplier.Level = value;
            LastDamageMultiplier.Level = value;
        }
    }

    public override int MaxLevel => FirstDamageMultiplier.MaxLevel;

    public override void Apply()
    {
        base.Apply();
        Spell.BeforeDamage += OnBeforeSpellDamage;
    }

    public override string GetLevelUpDescription()
    {
        var stat = FirstDamageMultiplier.Visible ? FirstDamageMultiplier : LastDamageMultiplier;
        return stat.FormatLevelValue(stat.Level) + " -> " + stat.FormatLevelValue(stat.Level + 1);
    }

    private void OnBeforeSpellDamage(DamageInfo damageInfo)
    {
        if (Stats.Charges.Value == 0)
        {
            return;
        }
        var firstCharge = damageInfo.ChargeIndex == 0;
        var lastCharge = (damageInfo.ChargeIndex == Stats.Charges.Value - 1);
        // With zero charges no index can match, so the handler returns early. With one charge,
        // index 0 is both first and last, so both multipliers apply: 1.5 and 2 give 3 times the
        // damage.
        if (firstCharge)
        {
            damageInfo.Delta *= FirstDamageMultiplier.Value;
        }
        if (lastCharge)
        {
            damageInfo.Delta *= LastDamageMultiplier.Value;
        }
    }
}
