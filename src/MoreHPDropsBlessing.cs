/*
 * Makes health pickups more frequent through two additive modifiers on the pickup manager. One
 * raises HealthChance by the level-scaled AddChance, and the other adds AddCooldown to
 * HeartCooldown. Apply refreshes both values, registers them on the first apply only and otherwise
 * recomputes the stats. Remove detaches them.
 */
using System.Collections.Generic;
using Extensions;
using UnityEngine;

public class MoreHPDropsBlessing : Blessing
{
    private AddFloatModifier addChanceModifier = new AddFloatModifier();

    private AddFloatModifier addCooldownModifier = new AddFloatModifier();

    public PercentStat AddChance;

    /// <summary>
    /// Negative, so it shortens the heart cooldown; the default takes 5 off.
    /// </summary>
    public float AddCooldown = -5f;

    public override int Level
    {
        get
        {
            return AddChance.Level;
        }
        protected set
        {
            AddChance.Level = value;
        }
    }

    public override int MaxLevel => AddChance.MaxLevel;

    public override void Apply(Player player, bool first)
    {
        base.Apply(player, first);
        // Values are refreshed on every apply, so a level-up changes the existing modifiers rather
        // than adding more.
        addChanceModifier.Value = AddChance.Value;
        addCooldownModifier.Value = AddCooldown;
        if (first)
        {
            Singleton<PickupManager>.Instance.HealthChance.AddModifier(addChanceModifier);
            Singleton<PickupManager>.Instance.HeartCooldown.AddModifier(addCooldownModifier);
        }
        else
        {
            Singleton<PickupManager>.Instance.HealthChance.UpdateValue();
            Singleton<PickupManager>.Instance.HeartCooldown.UpdateValue();
        }
    }

    public override void Remove(Player player)
    {
        base.Remove(player);
        Singleton<PickupManager>.Instance.HealthChance.RemoveModifier(addChanceModifier);
        Singleton<PickupManager>.Instance.HeartCooldown.RemoveModifier(addCooldownModifier);
    }

    public override List<StatInfo> GetSpellStatInfos()
    {
        List<StatInfo> list = new List<StatInfo>();
        list.Add(SpellStats.GetStatInfo("statinfo_blessing_hp_drops_chance", AddChance));
        return list;
    }
}
