/*
 * Extends StackStatBlessing by naming the player's MaxHealthStat as its target and adding the
 * level-scaled Amount in ModifyStat.
 */
using System.Collections.Generic;
using Extensions;
using UnityEngine;

public class MaxHPBlessing : StackStatBlessing<float>
{
    public LevelStat<float> Amount;

    public override int Level
    {
        get
        {
            return Amount.Level;
        }
        protected set
        {
            Amount.Level = value;
        }
    }

    public override int MaxLevel => Amount.MaxLevel;

    protected override StackStat<float> GetStackStat(Player player)
    {
        return player.Stats.MaxHealthStat;
    }

    public override float ModifyStat(float stat)
    {
        // Additive: e.g. a stat of 100 with Amount 20 becomes 120.
        return stat + Amount.Value;
    }
    public override List<StatInfo> GetSpellStatInfos()
    {
        List<StatInfo> list = new List<StatInfo>();
        list.Add(SpellStats.GetStatInfo("statinfo_blessing_maxhp_add", Amount));
        return list;
    }
}
