/*
 * Adds a flat amount to the orbit radius through a single AddFloatModifier owned by the blessing.
 */
using System.Collections.Generic;
using UnityEngine;

public class OrbitalRadiusBlessing : Blessing
{
	public RangeStat AddRadius;

	private AddFloatModifier addRadiusModifier = new AddFloatModifier();

	public override int Level
	{
		get
		{
			return AddRadius.Level;
		}
		protected set
		{
			AddRadius.Level = value;
		}
	}

	public override int MaxLevel => AddRadius.MaxLevel;

	public override void Apply(Player player, bool first)
	{
		base.Apply(player, first);
		// Refreshed on every apply so a level-up carries the new value; later applies only
		// recompute Radius instead of adding the same modifier again.
		addRadiusModifier.Value = AddRadius.Value;
		if (first)
		{
			player.Orbitals.Radius.AddModifier(addRadiusModifier);
		}
		else
		{
			player.Orbitals.Radius.UpdateValue();
		}
	}

	public override void Remove(Player player)
	{
		base.Remove(player);
		player.Orbitals.Radius.RemoveModifier(addRadiusModifier);
	}

	public override List<StatInfo> GetSpellStatInfos()
	{
		List<StatInfo> list = new List<StatInfo>();
		list.Add(SpellStats.GetStatInfo<float>("statinfo_blessing_orbital_radius_add", AddRadius));
		return list;
	}
}
