/*
 * Raises the player's currency cap with one additive integer modifier on MaxCurrencyStat. Apply
 * copies the level-scaled AddLimit into the modifier each time. It adds the modifier on the first
 * apply and otherwise only recomputes the stat. Remove detaches the same instance.
 */
using System.Collections.Generic;
using Extensions;
using UnityEngine;

public class MoneyBagsBlessing : Blessing
{
    /// <summary>
    /// Held for the blessing's lifetime, so a level-up changes its value in place instead of adding
    /// a new modifier.
    /// </summary>
    private AddIntModifier addLimitModifier = new AddIntModifier();

    public LevelStat<int> AddLimit;

    public override int Level
    {
        get
        {
            return AddLimit.Level;
        }
        protected set
        {
            AddLimit.Level = value;
        }
    }

    public override int MaxLevel => AddLimit.MaxLevel;

    public override void Apply(Player player, bool first)
    {
        base.Apply(player, first);
        addLimitModifier.Value = AddLimit.Value;
        if (first)
        {
            player.Stats.MaxCurrencyStat.AddModifier(addLimitModifier);
        }
        else
        {
            player.Stats.MaxCurrencyStat.UpdateValue();
        }
    }

    public override void Remove(Player player)
    {
        base.Remove(player);
        player.Stats.MaxCurrencyStat.RemoveModifier(addLimitModifier);
    }

    public override List<StatInfo> GetSpellStatInfos()
    {
        List<StatInfo> list = new List<StatInfo>();
        list.Add(SpellStats.GetStatInfo("statinfo_blessing_money_bags_add_limit", AddLimit));
        return list;
    }
}
