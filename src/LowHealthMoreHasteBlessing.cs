/*
 * Scales spell cooldown, fire rate and recharge time by a factor that moves toward Multiplier as
 * the player's health nears zero. The blessing is the modifier itself. A health Modified handler
 * attaches it to the three stats of each spell or recomputes them, so the factor follows current
 * health. Apply also calls that handler once with null damage info. Remove detaches the blessing
 * from all three stats of every spell before the base removal.
 */
using System.Collections.Generic;
using Extensions;
using UnityEngine;

public class LowHealthMoreHasteBlessing : Blessing, IStatModifier<float>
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
            player.Health.Modified += OnPlayerHealthModified;
        }
        // Runs the handler at once so the stats match current health without waiting for a health
        // change; the damage info is unused.
        OnPlayerHealthModified(player.Health, null);
    }

    private void OnPlayerHealthModified(Health health, DamageInfo damageInfo)
    {
        foreach(var spell in Player.Spells.Spells)
        {
            if (spell == null)
                continue;

            var stats = spell.GetComponent<SpellStats>();
            // Each of the three stats is checked on its own, so a stat without the modifier gets
            // it even when the others already have it.
            if(!stats.Cooldown.Modifiers.Contains(this))
            {
                stats.Cooldown.AddModifier(this);
            }
            else
            {
                stats.Cooldown.UpdateValue();
            }
            if(!stats.FireRate.Modifiers.Contains(this))
            {
                stats.FireRate.AddModifier(this);
            }
            else
            {
                stats.FireRate.UpdateValue();
            }
            if(!stats.RechargeTime.Modifiers.Contains(this))
            {
                stats.RechargeTime.AddModifier(this);
            }
            else
            {
                stats.RechargeTime.UpdateValue();
            }
        }
    }

    public override void Remove(Player player)
    {
        player.Health.Modified -= OnPlayerHealthModified;
        foreach (var spell in player.Spells.Spells)
        {
            if (spell == null)
                continue;

            var stats = spell.GetComponent<SpellStats>();
            stats.Cooldown.RemoveModifier(this);
            stats.FireRate.RemoveModifier(this);
            stats.RechargeTime.RemoveModifier(this);
        }
        base.Remove(player);
    }

    public float ModifyStat(float stat)
    {
        // Uses absolute health, not a fraction of max: at 60 or more the factor is 1, and below
        // that it moves linearly to Multiplier; e.g. 30 health with Multiplier 0.5 gives Lerp(0.5,
        // 1, 0.5) = 0.75.
        float t = Mathf.Clamp01(this.Player.Health.Amount / 60f);
        return stat * Mathf.Lerp(Multiplier.Value, 1f, Mathf.Clamp01(t));
    }

    public override List<StatInfo> GetSpellStatInfos()
    {
        List<StatInfo> list = new List<StatInfo>();
        list.Add(SpellStats.GetStatInfo("statinfo_blessing_lhmh_haste", Multiplier));
        return list;
    }
}
