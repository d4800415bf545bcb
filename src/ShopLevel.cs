/*
 * Runs a shop level as a coroutine. It generates the layout from the level seed and spawns the
 * items chosen by GetRandomItems, plus a sacrifice and a reroll interactible, at spawn points near
 * the player. It then waits for the player to pick the next level. The kind of item offered
 * follows the option's ShopLevelType, and a heal replaces the first item when the player is hurt
 * enough. The reroll interactible calls DoReroll, which redraws items into the already spawned
 * item interactibles. On exit it removes the low-pass, unspawns the player, fades out and destroys
 * everything it spawned.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using static ShopItem;

public class ShopLevel : Level
{
	[Header("Music")]
	public AudioClip Music;

	[Header("Prefabs")]
	public ShopItemInteractible ShopItemInteractiblePrefab;
	public SacrificeInteractible SacrificeInteractiblePrefab;
	public RerollInteractible RerollInteractiblePrefab;

	[Header("Tuning")]
	public float PriceMultiplier = 1f;

	private XRandom random;
	/// <summary>
	/// Holds only the item interactibles, so DoReroll can reinitialize them in place; cleared at
	/// the start of each Play.
	/// </summary>
	private List<ShopItemInteractible> shopItemInteractibles = new List<ShopItemInteractible>();
	/// <summary>
	/// Set from the chosen option in Play and read again by every reroll.
	/// </summary>
	private ShopLevelType type = ShopLevelType.Everything;
	
	public override IEnumerator Play(LevelOption option, LevelOption[] nextLevelOptions, Action<LevelOption> selectOption)
	{
		type = option.ShopLevelType;

		// Seeded from the level seed, so the first heal pick is reproducible; rerolls continue the
		// same sequence.
		random = new XRandom(Seed);
		Player player = RunManager.Instance.Player;
		Section.LevelGenerator.Size = LevelSize;
		Section.LevelGenerator.Generate(Seed, null);

		shopItemInteractibles.Clear();

		List<Vector3> spawnPositions = GetSpawnPointsByDistance(player.transform.position, 8f);
		List<Interactible> interactibles = new List<Interactible>();
		List<ShopItem> items = GetRandomItems();
		
		foreach (ShopItem randomItem in items)
		{
			ShopItemInteractible shopInteractible = Instantiate(ShopItemInteractiblePrefab, spawnPositions.PutFirstLast(), ShopItemInteractiblePrefab.transform.rotation);
			shopInteractible.Initialize(randomItem);
			// Each spawned item takes this shop's PriceMultiplier.
			shopInteractible.PriceMultiplier = PriceMultiplier;
			
			interactibles.Add(shopInteractible);
			shopItemInteractibles.Add(shopInteractible);
		}
		// Sacrifice and reroll go only into interactibles, so rerolls never touch them, but they
		// are still destroyed on exit.
		interactibles.Add(Instantiate(SacrificeInteractiblePrefab, spawnPositions.PutFirstLast(), SacrificeInteractiblePrefab.transform.rotation));
		RerollInteractible reroll = Instantiate(RerollInteractiblePrefab, spawnPositions.PutFirstLast(), RerollInteractiblePrefab.transform.rotation);
		reroll.Shop = this;
		interactibles.Add(reroll);

		CameraFollow.Instance.DesiredCameraAngle = 35f;
		EffectsManager.Instance.SetRuneColor(ColorUtils.Cyan);
		// The low-pass is keyed on this shop and removed with the same key once a next level is
		// chosen.
		AudioMixerManager.Instance.EnableLowPass(this);
		// Started as its own coroutine so the fade runs while the player respawns.
		StartCoroutine(CameraFade.Instance.FadeIn(0.75f));

		yield return player.Respawn(player.transform.position);
		// Blocks until the player picks an option, which selectOption hands back to the caller.
		yield return SelectNextLevel(nextLevelOptions, selectOption);
		
		AudioMixerManager.Instance.DisableLowPass(this);

		yield return player.Unspawn();
		
		yield return CameraFade.Instance.FadeOut(0.75f);
		
		foreach (Interactible interactible in interactibles)
		{
			Destroy(interactible.gameObject);
		}
	}

	private List<ShopItem> GetRandomItems()
	{
		List<ShopItem> items = new List<ShopItem>();
		// Read from player state, so blessing slots offer either a new blessing or an upgrade.
		RandomRewardType blessingOrUpgrade = RunManager.Instance.Player.Blessings.BlessingOrBlessingUpgrade;

		// Each matching branch replaces the list; a type matched by none, such as Nothing, leaves
		// it empty.
		if (type == ShopLevelType.Everything)
		{
			items = ShopItemManager.Instance.GetRandomRewards(3, new ()
			{
				{ blessingOrUpgrade, 100f },
				{ RandomRewardType.SpellUpgrade, 100f }
			}, null, true);
		}
		
		if (type == ShopLevelType.Blessing)
		{
			items = ShopItemManager.Instance.GetRandomRewards(3, new()
			{
				{ blessingOrUpgrade, 100f }
			}, null, true);
		}

		if (type == ShopLevelType.Spell)
		{
			items = ShopItemManager.Instance.GetRandomRewards(3, new ()
			{
				{ RandomRewardType.PrimarySpell, 100f },
				{ RandomRewardType.SecondarySpell, 100f },
				{ RandomRewardType.UtilitySpell, 100f },
			}, null, true);
		}

		if (type == ShopLevelType.SpellUpgrade)
		{
			items = ShopItemManager.Instance.GetRandomRewards(3, new ()
			{
				{ RandomRewardType.SpellUpgrade, 100f },
				{ RandomRewardType.BlessingUpgrade, 100f },
			}, null, true);
		}

		// With Max 100, any Amount of 60 or less swaps the first item for a random Heal item,
		// keeping the item count the same.
		if (RunManager.Instance.Player.Health.Amount <= RunManager.Instance.Player.Health.Max - 40f)
		{
			ShopItem healItem = random.Item(ShopItemManager.Instance.Items, null, si => si.Type == ShopItemType.Heal);
			items.RemoveAt(0);
			items.Add(healItem);
		}
		
		return items;
	}

	public void DoReroll()
	{
		List<ShopItem> rewards = GetRandomItems();
		// Pairs new items to spawned interactibles by index, relying on the new list being no
		// longer than the spawned one.
		for (int i = 0; i < rewards.Count; i++)
		{
			shopItemInteractibles[i].Initialize(rewards[i]);
		}
	}
}
