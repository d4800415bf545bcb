/*
 * Runs one section of a run as a coroutine. It swaps in the section's render materials and
 * environment, shuffles a reward pool with a seeded random, then plays Length levels in turn. Each
 * level is handed the options for the level after it, and the option the player picks becomes the
 * next level to play. The second-to-last step offers the boss level when one is set. The last step
 * offers only a descend option. Between levels the loop despawns level objects, clears effects and
 * pools, and raises the exit event.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using static ShopItem;

public class Section : MonoBehaviour
{
	/// <summary>
	/// Passed to the progress UI, and a value of 0 enables the special two-spell choice in
	/// GetNextLevelOptions.
	/// </summary>
	public int Index;
	public int Seed;
	/// <summary>
	/// Added to the loop depth, so levels carry an absolute depth across sections.
	/// </summary>
	public int StartDepth;
	
	public int IslandCount;

	public Transform Environment;
	public Level BossLevel;

	[Header("Visuals")]
	public Blit BlitSRF;
	public Blit ColorGradeSRF;
	public Material BlitMaterial;
	public Material ColorGradeMaterial;

	[Header("References")]
	public PathLevelGenerator LevelGenerator;
	public EncounterLevel EncounterLevel;
	public ShopLevel ShopLevel;
	public Level EntranceLevel;
	public Sprite NextSectionIcon;
	public PathLevelMatcherLibrary MatcherLibrary;
	
	/// <summary>
	/// Number of levels played by Play. With 8 and a boss, the boss is offered at step 6 and played
	/// at step 7, which then offers descend.
	/// </summary>
	public int Length = 8;
	public List<ShopLevelType> ShopLevelTypePriority = new List<ShopLevelType>();

	/// <summary>
	/// Localization key built from the GameObject name with spaces turned into underscores, so
	/// "Second Area" looks up "section_Second_Area".
	/// </summary>
	public string Name => Singleton<LocalizationManager>.Instance.Get("section_" + gameObject.name.Replace(' ', '_'), false);

	/// <summary>
	/// Seeded in Play; the shuffle, level seeds, exit flips, difficulty rolls and shop types all
	/// draw from it in order, so reordering those calls changes what a given seed produces.
	/// </summary>
	private XRandom random;
	private bool goToNext;
	/// <summary>
	/// Shuffled pool of primary spells and blessings, rebuilt on each Play.
	/// </summary>
	private List<ShopItem> rewards;

	public void GoToNextSection()
	{
		goToNext = true;
	}

	/// <summary>
	/// Returns the first pooled item of the given type that the player can purchase, then moves it
	/// to the end of the pool so later calls reach other items first; logs an error and returns
	/// null if none qualifies.
	/// </summary>
	private ShopItem RandomReward(ShopItemType shopItemType)
	{
		// The pool is edited while it is searched, so the search walks a copy.
		ShopItem[] snapshot = rewards.ToArray();
		for (int i = 0; i < snapshot.Length; i++)
		{
			ShopItem addablePlayerItem = snapshot[i];
			if (addablePlayerItem.Type == shopItemType && addablePlayerItem.CanPurchase(RunManager.Instance.Player.Interact, true).IsYes())
			{
				rewards.Remove(addablePlayerItem);
				rewards.Add(addablePlayerItem);
				return addablePlayerItem;
			}
		}

		Debug.LogError($"Couldn't find reward of type: {shopItemType}");
		return null;
	}
	
	private ShopItem RandomReward()
	{
		ShopItem[] snapshot = rewards.ToArray();
		for (int i = 0; i < snapshot.Length; i++)
		{
			ShopItem addablePlayerItem = snapshot[i];
			if ((addablePlayerItem.Type == ShopItemType.Spell && addablePlayerItem.GetComponent<Spell>().Type == SpellType.Primary) || addablePlayerItem.Type == ShopItemType.Blessing)
			{
				if (addablePlayerItem.CanPurchase(RunManager.Instance.Player.Interact, true).IsYes())
				{
					rewards.Remove(addablePlayerItem);
					rewards.Add(addablePlayerItem);
					return addablePlayerItem;
				}
			}
		}

		Debug.LogError($"Couldn't find reward of any type");
		return null;
	}
	
	public void Deactivate()
	{
		if (Environment != null)
		{
			Environment.gameObject.SetActive(false);
		}
	}

	public void Activate()
	{
		// Each pass's settings are read, given the section's material, assigned back, then Create
		// is called so the pass picks up the change.
		Blit.BlitSettings settings = BlitSRF.settings;
		settings.blitMaterial = BlitMaterial;
		BlitSRF.settings = settings;
		BlitSRF.Create();
		
		settings = ColorGradeSRF.settings;
		settings.blitMaterial = ColorGradeMaterial;
		ColorGradeSRF.settings = settings;
		ColorGradeSRF.Create();
		
		LevelGenerator.MatcherLibrary = MatcherLibrary;
		LevelGenerator.IslandCount = IslandCount;

		// Hides the environment of every other Section under the same parent, so only this one
		// stays visible.
		foreach (Section section in transform.parent.GetComponentsInChildren<Section>().Where(s => s != this))
		{
			section.Deactivate();
		}
		
		Environment.gameObject.SetActive(true);
	}

	public virtual IEnumerator Play(int seed)
	{
		Activate();
		random = new XRandom(seed);
		// Ordering by a seeded random float per item shuffles the pool reproducibly for a given
		// seed.
		rewards = ShopItemManager.Instance.Items.Where(si => (si.Type == ShopItemType.Spell && si.GetComponent<Spell>().Type == SpellType.Primary) || si.Type == ShopItemType.Blessing).OrderBy(si => random.Float()).ToList();

		// The first level played is always the entrance, with the Everything shop type.
		LevelOption nextLevel = new LevelOption
		{
			Level = EntranceLevel,
			ShopLevelType = ShopLevelType.Everything
		};

		int depth = 0;
		
		for (int i = 0; i < Length; i++)
		{
			nextLevel.Level.Seed = random.Int();
			// With Length 8, the level at depth 2 is named "<Name> - 2/8".
			nextLevel.Level.Name = $"{Name} - {depth}/{Length}";
			nextLevel.Level.Depth = depth + StartDepth;
			RunManager.Instance.CurrentLevel = nextLevel.Level;

			// Placeholder; every branch below replaces it.
			List<LevelOption> nextLevelOptions = new List<LevelOption> { new () { Level = new Level(), Rewards = null } };

			if (i == Length - 2 && BossLevel != null)
			{
				nextLevelOptions = new List<LevelOption> { new () { Level = BossLevel, Rewards = new () } };
			}
			else if (i == Length - 1)
			{
				nextLevelOptions = new List<LevelOption> { new () { Descend = true } };
			}
			else
			{
				// Passes the absolute depth of the level that follows this one.
				nextLevelOptions = GetNextLevelOptions(i + 1 + StartDepth);
			}
			
			// A single option gets one exit, north or east by a coin flip; several options open
			// both exits.
			if (nextLevelOptions.Count == 1)
			{
				LevelGenerator.NorthExit = random.Float() < 0.5f;
				LevelGenerator.EastExit = !LevelGenerator.NorthExit;
			}
			else
			{
				LevelGenerator.NorthExit = true;
				LevelGenerator.EastExit = true;
			}

			// The progress screen is skipped before the first level of the section.
			if (i > 0)
			{
				yield return FindObjectOfType<LevelProgressUI>().Show(Index, i);
			}

			GlobalEvents.Instance.OnLevelEntered(nextLevel.Level);
			// The callback swaps nextLevel for the option the player chose, so the next iteration
			// plays that level.
			yield return nextLevel.Level.Play(nextLevel, nextLevelOptions.ToArray(), levelOption => nextLevel = levelOption);

			foreach (DespawnOnExitLevel despawn in FindObjectsOfType<DespawnOnExitLevel>())
			{
				despawn.Despawn();
			}

			depth++;
			
			EffectsManager.Instance.Clear();
			ObjectPoolManager.Instance.DespawnAll();
			GameManager.Instance.CleanUp();
			// CurrentLevel still holds the level just played, because it is only reassigned at the
			// top of the next iteration.
			GlobalEvents.Instance.OnLevelExited(RunManager.Instance.CurrentLevel);
		}
	}

	private Dictionary<RandomRewardType, float> GetRandomRewardWeights()
	{
		Dictionary<RandomRewardType, float> rewardWeights = new Dictionary<RandomRewardType, float>();
		// The blessing entry's type comes from player state, so it is either a new blessing or an
		// upgrade.
		rewardWeights.Add(RunManager.Instance.Player.Blessings.BlessingOrBlessingUpgrade, 100f);
		rewardWeights.Add(RandomRewardType.SpellUpgrade, 100f);
		rewardWeights.Add(RandomRewardType.Heal, 50f);
		rewardWeights.Add(RandomRewardType.Treasure, 50f);
		rewardWeights.Add(RandomRewardType.AddBlessingSlots, 10f);
		return rewardWeights;
	}

	private List<LevelOption> GetNextLevelOptions(int depth)
	{
		List<LevelOption> options = new List<LevelOption>();
		Dictionary<RandomRewardType, float> rewardWeights = GetRandomRewardWeights();
		// Six rewards are drawn, but at most four are handed out: one for the first option and up
		// to three for a difficult second one.
		List<ShopItem> randomRewards = ShopItemManager.Instance.GetRandomRewards(6, rewardWeights, null, false);
		
		// True when building options during the second level of the first section; both choices
		// are then encounters with one spell reward each.
		if (depth - 1 - StartDepth == 1 && Index == 0)
		{
			randomRewards = ShopItemManager.Instance.GetRandomRewards(2,
				new ()
				{
					{ RandomRewardType.PrimarySpell, 100f },
					{ RandomRewardType.SecondarySpell, 150f },
					{ RandomRewardType.UtilitySpell, 90f }
				}, null, false);

			options.Add(new LevelOption
			{
				Level = EncounterLevel,
				Rewards = randomRewards.Take(1).ToList()
			});
			
			options.Add(new LevelOption
			{
				Level = EncounterLevel,
				Rewards = randomRewards.Skip(1).Take(1).ToList()
			});
			
			return options;
		}

		options.Add(new LevelOption
		{
			Level = EncounterLevel,
			Rewards = randomRewards.Take(1).ToList()
		});

		// With StartDepth 0, depths 1, 4 and 7 offer a shop as the second choice.
		if (depth > 0 && depth % 3 == 1)
		{
			options.Add(new LevelOption
			{
				Level = ShopLevel,
				ShopLevelType = random.Item(ShopLevelTypePriority, ShopLevelType.Nothing)
			});
		}
		else
		{
			// One in five second encounters is difficult and pays three rewards, items two to four
			// of the draw, instead of one.
			bool difficult = random.Float() < 0.2f;
			LevelOption levelOption = new LevelOption
			{
				Level = EncounterLevel, 
				Difficult = difficult,
				Rewards = randomRewards.Skip(1).Take(difficult ? 3 : 1).ToList()
			};
			options.Add(levelOption);
		}
		
		return options;
	}
}
