/*
 * Enlarges the slash with charge index 1 by scaling its transform by RangeMultiplier, through a
 * handler added to the slash spell's Slashed event when applied. The upgrade's level is the
 * multiplier's level. At level one or above, the stat panel lists the multiplier under the
 * upgrade's localization key.
 */
using System.Collections.Generic;
using UnityEngine;
public class LastSlashSpellUpgrade : SpellUpgrade
{
    public RangeStat RangeMultiplier;

    public override int Level { get => RangeMultiplier.Level; set => RangeMultiplier.Level = value; }
    public override int MaxLevel => RangeMultiplier.MaxLevel;

    public override void Apply()
    {
        base.Apply();
        var slashSpell = (SlashSpell)Spell;
        slashSpell.Slashed += OnSlashed;
    }

    private void OnSlashed(DamageSource slash)
    {
        if (slash.ChargeIndex != 1)
        {
            return;
        }
        slash.transform.localScale *= RangeMultiplier.Value;
    }

    public override string GetLevelUpDescription()
    {
        return "";
    }

    public override List<StatInfo> GetSpellStatInfos()
    {
        if (Level == 0)
        {
            return new List<StatInfo>();
        }
        return new()
        {
            SpellStats.GetStatInfo<float>(LocalizationKey, RangeMultiplier),
        };
    }
}
