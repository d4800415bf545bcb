/*
 * Spends currency to soften incoming damage. A BeforeModified handler on the player's health
 * shrinks each negative change by the DamageReduction fraction and charges CurrencyCost. When the
 * player can't pay, the hit goes through unchanged. Apply subscribes only on the first apply, and
 * Remove unsubscribes.
 */
using System.Collections.Generic;
using Extensions;
using UnityEngine;

public class GoldenShieldBlessing : Blessing
{
    public PercentStat DamageReduction;

    public int CurrencyCost;

    public override int Level
    {
        get
        {
            return DamageReduction.Level;
        }
        protected set
        {
            DamageReduction.Level = value;
        }
    }

    public override int MaxLevel => DamageReduction.MaxLevel;

    public override List<StatInfo> GetSpellStatInfos()
    {
        List<StatInfo> list = new List<StatInfo>();
        list.Add(SpellStats.GetStatInfo("statinfo_blessing_golden_shield_damage_reduction", DamageReduction));
        return list;
    }

    public override void Apply(Player player, bool first)
    {
        base.Apply(player, first);
        if (first)
        {
            player.Health.BeforeModified += OnBeforePlayerHealthModified;
        }
    }

    private void OnBeforePlayerHealthModified(Health health, DamageInfo damageInfo)
    {
        // A negative delta is damage; heals and zero changes pass through for free.
        if (!(damageInfo.Delta >= 0f))
        {
            if (this.Player.Currency.Amount < CurrencyCost)
            {
                return;
            }
            // Scales the damage by one minus the reduction; e.g. delta -20 with reduction 0.25
            // becomes -15.
            damageInfo.Delta -= DamageReduction.Value * damageInfo.Delta;
            // Charged only when a reduction was actually applied.
            this.Player.Currency.Modify(-CurrencyCost);
        }
    }

    public override void Remove(Player player)
    {
        base.Remove(player);
        player.Health.BeforeModified -= OnBeforePlayerHealthModified;
    }
}
