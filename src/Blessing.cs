using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A passive effect the player owns. The shop item's own object is what gets equipped, so buying an
/// owned blessing again levels it up.
/// </summary>
public abstract class Blessing : DamageSource, ISpellInfoStat, IPurchasable, ISellable
{
	public Player Player { get; private set; }

	public bool IsEquipped => Player != null && Player.Blessings.Contains(this);

	public virtual int Level { get; protected set; }

	public virtual int MaxLevel => 0;

	/// <summary>
	/// Called with first set when the blessing is new; later calls level it up by one.
	/// </summary>
	public virtual void Apply(Player player, bool first)
	{
		Player = player;
		DamageParent = player;
		if (!first)
		{
			Level = Mathf.Min(Level + 1, MaxLevel);
		}
	}

	public virtual void Remove(Player player)
	{
		Player = null;
		Level = 0;
	}

	public virtual List<StatInfo> GetSpellStatInfos()
	{
		return new List<StatInfo>();
	}

	public OnCanInteractResult CanPurchase(InteractAction interact, bool appearInShop)
	{
		if (IsEquipped)
		{
			return Level < MaxLevel ? (appearInShop ? OnCanInteractResult.YesCanAppearInShop : OnCanInteractResult.YesCanInteract) : OnCanInteractResult.NoAlreadyOwned;
		}
		if (interact.Player.Blessings.Count >= interact.Player.Blessings.MaxBlessings)
		{
			return OnCanInteractResult.NoNotEnoughBlessingSlots;
		}
		return appearInShop ? OnCanInteractResult.YesCanAppearInShop : OnCanInteractResult.YesCanInteract;
	}

	public IEnumerator OnPurchase(InteractAction interact)
	{
		interact.Player.Blessings.Add(this);
		yield break;
	}

	public void Sell()
	{
		Player.Blessings.Remove(this);
	}
}
