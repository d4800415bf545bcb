/*
 * Adds a per-orbital amount to the player's damage reduction stat and recomputes it whenever the
 * orbital set changes; Apply registers the blessing as a modifier once, and later applies only
 * refresh the stat.
 */
using System.Collections.Generic;
using UnityEngine;

public class OrbitalDefenseBlessing : Blessing, IStatModifier<float>
{
	public PercentStat DamageReductionPerOrbital;

	public override int Level
	{
		get
		{
			return DamageReductionPerOrbital.Level;
		}
		protected set
		{
			DamageReductionPerOrbital.Level = value;
		}
	}

	public override int MaxLevel => DamageReductionPerOrbital.MaxLevel;

	public override void Apply(Player player, bool first)
	{
		base.Apply(player, first);
		// Membership in the modifier list decides, not the first flag; unsubscribing before
		// subscribing keeps exactly one OnOrbitalsChanged handler.
		if (!player.Stats.DamageReductionStat.Modifiers.Contains(this))
		{
			player.Stats.DamageReductionStat.AddModifier(this);
			player.Orbitals.Changed -= OnOrbitalsChanged;
			player.Orbitals.Changed += OnOrbitalsChanged;
		}
		else
		{
			// Already registered, so a level-up only recomputes the stat with the new per-orbital
			// value.
			player.Stats.DamageReductionStat.UpdateValue();
		}
	}

	public override void Remove(Player player)
	{
		base.Remove(player);
		player.Stats.DamageReductionStat.RemoveModifier(this);
		player.Orbitals.Changed -= OnOrbitalsChanged;
	}

	private void OnOrbitalsChanged(Orbitals orbitals)
	{
		// The orbital count feeds ModifyStat, so every change needs a recompute.
		Player.Stats.DamageReductionStat.UpdateValue();
	}

	private void OnBeforePlayerHealthModified(Health health, DamageInfo damageInfo)
	{
		if (!(damageInfo.Delta > 0f) && !(damageInfo.Source is BloodSacrificeSpell))
		{
			float damageFactor = 1f - Mathf.Clamp01(Player.Orbitals.AllOrbitals.Count * DamageReductionPerOrbital.Value);
			damageInfo.Delta *= damageFactor;
			Orbital[] orbitals = Player.Orbitals.AllOrbitals.ToArray();
			foreach (Orbital orbital in orbitals)
			{
				Player.Orbitals.Remove(orbital);
				Object.Destroy(orbital.gameObject);
			}
		}
	}

	public float ModifyStat(float stat)
	{
		// With 3 orbitals at 0.1 each this adds 0.3; 12 orbitals would give 1.2, which is clamped
		// to 1.
		float reduction = Mathf.Clamp01(Player.Orbitals.AllOrbitals.Count * DamageReductionPerOrbital.Value);
		return stat + reduction;
	}

	public override List<StatInfo> GetSpellStatInfos()
	{
		List<StatInfo> list = new List<StatInfo>();
		list.Add(SpellStats.GetStatInfo<float>("statinfo_blessing_orbital_defense_reduction_per_orbital", DamageReductionPerOrbital));
		return list;
	}
}
