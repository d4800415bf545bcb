/*
 * Maps shop level types to sprites and picks tier borders. It also holds the sprites for the
 * bleed, chilled and doomed status effects.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class ShopLevelTypeSprite
{
	public ShopLevelType Type;
	public Sprite Icon;
}

public class IconManager : Singleton<IconManager>
{
	[Header("Spell Mods")]
	public List<ShopLevelTypeSprite> ShopLevelTypes = new List<ShopLevelTypeSprite>();

	public Sprite[] UpgradeTierBorders;

	[Header("Status Effects")]
	public Sprite BleedStatusEffect;
	public Sprite ChilledStatusEffect;
	public Sprite DoomedStatusEffect;

	public Sprite GetIcon(ShopLevelType type)
	{
		// Returns null when no entry matches the type.
		return this.ShopLevelTypes.Find((ShopLevelTypeSprite sm) => sm.Type == type)?.Icon;
	}

	public Sprite GetTierBorder(int index)
	{
		// Indexes past the end reuse the last border. With 3 borders, index 5 gives border 2.
		return this.UpgradeTierBorders[Mathf.Min(index, this.UpgradeTierBorders.Length - 1)];
	}
}
