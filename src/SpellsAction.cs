using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The player's four spell slots; an empty slot holds null.
/// </summary>
public class SpellsAction : PlayerAction
{
	public const int SlotCount = 4;

	public ComposedSpell[] DefaultSpells;

	public List<ComposedSpell> Spells { get; } = new List<ComposedSpell>(new ComposedSpell[SlotCount]);

	public Spell ActiveSpell { get; set; }

	public event Action<SpellsAction, ComposedSpell, int> SpellAdded;
	public event Action<SpellsAction, ComposedSpell, int> SpellRemoved;
	public event Action<SpellsAction, int, int> SpellsSwapped;

	public override void Start()
	{
		base.Start();
		DamageParent = Player;
	}

	/// <summary>
	/// The spell's preferred slot when it is free, else the first free slot, else -1.
	/// </summary>
	public int GetFreeSlot(ComposedSpell spell)
	{
		if (spell.PreferredSlot >= 0 && spell.PreferredSlot < SlotCount && Spells[spell.PreferredSlot] == null)
		{
			return spell.PreferredSlot;
		}
		return Spells.IndexOf(null);
	}

	public void Equip(int slot, ComposedSpell spell)
	{
		Spells[slot] = spell;
		// Listeners of SpellAdded read the spell's owner and slot before ComposedSpell.Equip runs.
		spell.Spells = this;
		spell.CurrentSlot = slot;
		SpellAdded?.Invoke(this, spell, slot);
	}

	public void Unequip(int slot)
	{
		ComposedSpell spell = Spells[slot];
		Spells[slot] = null;
		if (ActiveSpell != null && ActiveSpell.ComposedSpell == spell)
		{
			ActiveSpell = null;
		}
		SpellRemoved?.Invoke(this, spell, slot);
	}

	public void SwapSpells(int a, int b)
	{
		(Spells[a], Spells[b]) = (Spells[b], Spells[a]);
		if (Spells[a] != null) Spells[a].CurrentSlot = a;
		if (Spells[b] != null) Spells[b].CurrentSlot = b;
		SpellsSwapped?.Invoke(this, a, b);
	}

	public void EquipDefault()
	{
		foreach (ComposedSpell spell in DefaultSpells)
		{
			StartCoroutine(spell.OnPurchase(Player.Interact));
		}
	}
}
