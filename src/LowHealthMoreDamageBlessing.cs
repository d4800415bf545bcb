/*
 * Raises spell damage as the player's health falls. The blessing is itself the damage modifier.
 * ModifyStat scales by a factor that runs from 1 at full health to Multiplier at zero health. A
 * health Modified handler attaches the blessing to each spell's Damage stat or recomputes that
 * stat, so the factor follows current health. Apply calls the handler once directly so the bonus
 * matches health at once, and Remove detaches it from every spell.
 */
using System.Collections.Generic;
using Extensions;
using UnityEngine;

public class LowHealthMoreDamageBlessing : Blessing, IStatModifier<float>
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
        // Null damage info is fine here because the handler never reads it.
        OnPlayerHealthModified(player.Health, null);
    }

    private void OnPlayerHealthModified(Health health, DamageInfo damageInfo)
    {
        foreach(var spell in Player.Spells.Spells)
        {
            if (spell == null)
                continue;

            var stats = spell.GetComponent<SpellStats>();
            // Checking membership keeps the modifier from stacking twice and also covers spells
            // gained since the last call.
            if(!stats.Damage.Modifiers.Contains(this))
            {
                stats.Damage.AddModifier(this);
            }
            else
            {
                stats.Damage.UpdateValue();
            }
        }
    }

    public override void Remove(Player player)
    {
        player.Health.Modified -= OnPlayerHealthModified;
        foreach (var spell in Player.Spells.Spells)
        {
            if (spell == null)
                continue;

            var stats = spell.GetComponent<SpellStats>();
            stats.Damage.RemoveModifier(this);
        }
        base.Remove(player);
    }

    public float ModifyStat(float stat)
    {
        // Fraction of health missing; e.g. 25 of 100 health gives 0.75, and with Multiplier 2 the
        // factor is Lerp(1, 2, 0.75) = 1.75.
        float t = 1f - (this.Player.Health.Amount / this.Player.Health.Max);
        return stat * Mathf.Lerp(1f, Multiplier.Value, Mathf.Clamp01(t));
    }
    public override List<StatInfo> GetSpellStatInfos()
    {
        List<StatInfo> list = new List<StatInfo>();
        list.Add(SpellStats.GetStatInfo("statinfo_blessing_lhmd_damage", Multiplier));
        return list;
    }
}
