/*
 * While the player is at full health, multiplies Radius and AreaRadius of each equipped spell by
 * SwoleMultiplier; any health change below max takes the shared modifier off again.
 */
using System.Collections.Generic;
using UnityEngine;

public class SwoleBlessing : Blessing
{
	public MultiplierStat SwoleMultiplier;

	private MultiplyFloatModifier multiplier = new MultiplyFloatModifier();

	public override int Level
	{
		get
		{
			return SwoleMultiplier.Level;
		}
		protected set
		{
			SwoleMultiplier.Level = value;
		}
	}

	public override int MaxLevel => SwoleMultiplier.MaxLevel;

	public override void Apply(Player player, bool first)
	{
		base.Apply(player, first);
		// Reset to 1, then set to the level's multiplier only if health is full.
		multiplier.Value = 1f;
		if (first)
		{
			player.Health.Modified += OnPlayerHealthModified;
		}
		if (player.Health.Amount >= player.Health.Max)
		{
			EnableMultiplier();
		}
	}

	private void EnableMultiplier()
	{
		multiplier.Value = SwoleMultiplier.Value;
		// Spells equipped later get the modifier only at the next health change or apply.
		foreach (ComposedSpell spell in Player.Spells.Spells)
		{
			if (!(spell == null))
			{
				// Removing before adding keeps repeated calls from stacking the same modifier
				// twice on a stat.
				spell.Spell.Stats.AreaRadius.RemoveModifier(multiplier);
				spell.Spell.Stats.Radius.RemoveModifier(multiplier);
				spell.Spell.Stats.AreaRadius.AddModifier(multiplier);
				spell.Spell.Stats.Radius.AddModifier(multiplier);
			}
		}
	}

	private void DisableMultiplier()
	{
		foreach (ComposedSpell spell in Player.Spells.Spells)
		{
			if (!(spell == null))
			{
				spell.Spell.Stats.AreaRadius.RemoveModifier(multiplier);
				spell.Spell.Stats.Radius.RemoveModifier(multiplier);
			}
		}
	}

	private void OnPlayerHealthModified(Health health, DamageInfo damageInfo)
	{
		// Every health change decides again: Amount 100 of Max 100 enables the multiplier, and 99
		// disables it.
		if (Player.Health.Amount >= Player.Health.Max)
		{
			EnableMultiplier();
		}
		else
		{
			DisableMultiplier();
		}
	}

	public override void Remove(Player player)
	{
		DisableMultiplier();
		base.Remove(player);
		player.Health.Modified -= OnPlayerHealthModified;
	}

	public override List<StatInfo> GetSpellStatInfos()
	{
		List<StatInfo> list = new List<StatInfo>();
		list.Add(SpellStats.GetStatInfo<float>("statinfo_radius", SwoleMultiplier));
		return list;
	}
}
