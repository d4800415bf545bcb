/*
 * Describes one next-level choice: the level, flags, shop kind and rewards.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class LevelOption
{
	public Level Level;
	public bool Difficult;
	public bool Descend;
	public ShopLevelType ShopLevelType;
	public List<ShopItem> Rewards;
}
