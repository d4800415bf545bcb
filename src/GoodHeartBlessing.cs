/*
 * Amplifies healing by multiplying each positive health change by the level-scaled Multiplier
 * before it is applied. The handler is attached to health's BeforeModified on the first apply only
 * and detached in Remove.
 */
using System.Collections.Generic;
using Extensions;
using UnityEngine;

public class GoodHeartBlessing : Blessing
{
    public MultiplierStat Multiplier;

    public override int Level
    {
        get
        {
            return Multiplier.Level;
        }
        protected set
        {
            Multiplier.Level = value;
        }
    }

    public override int MaxLevel => Multiplier.MaxLevel;

    public override void Apply(Player player, bool first)
    {
        base.Apply(player, first);
        if (first)
        {
            player.Health.BeforeModified += OnPlayerHealthBeforeModified;
        }
    }

    private void OnPlayerHealthBeforeModified(Health health, DamageInfo damageInfo)
    {
        // Only strictly positive deltas are scaled; e.g. a heal of 10 with multiplier 1.5 becomes
        // 15, while damage and zero changes are left alone.
        if (!(damageInfo.Delta <= 0f))
        {
            damageInfo.Delta *= Multiplier.Value;
        }
    }

    public override void Remove(Player player)
    {
        base.Remove(player);
        player.Health.BeforeModified -= OnPlayerHealthBeforeModified;
    }

    public override List<StatInfo> GetSpellStatInfos()
    {
        List<StatInfo> list = new List<StatInfo>();
        list.Add(SpellStats.GetStatInfo("statinfo_blessing_good_heart_multiplier", Multiplier));
        return list;
    }
}
