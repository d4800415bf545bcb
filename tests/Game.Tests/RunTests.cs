/*
 * Tests for whole runs started with RunManager.StartRun from a seed and a difficulty. They cover
 * same-seed repeatability, the spawn on the entrance tile, the shop with its sacrifice and reroll,
 * encounter budgets and rewards, price rules, the run shortcuts, and shop-item localization. Each
 * test builds its scene itself, and some build it twice around Host.Reset. Enter walks into a
 * matching exit and waits for the new level. Offers and Route turn pedestals and exits into
 * strings so two runs can be compared.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

public class RunTests : WorldTest
{
    /// <summary>
    /// Not readonly, because a test may build a new scene after Host.Reset. The player property
    /// always reads the current scene's player.
    /// </summary>
    GameScene scene;
    Player player => scene.Player;

    /// <summary>
    /// Builds a scene with the intro turned off, starts a run on the second difficulty, and waits
    /// up to 15 s until the player can act.
    /// </summary>
    void StartRun(int seed)
    {
        scene = GameScene.Build();
        scene.Settings.ShowIntro.Value = false;
        scene.GameManager.StartCoroutine(scene.RunManager.StartRun(seed, scene.Difficulties[1]));
        Host.RunUntil(() => player.CanAct, 15f);
    }

    void Enter<T>() where T : Level
    {
        // Walks into the first exit whose option leads to a T level, then waits up to 20 s for
        // that level to be current and the player to act.
        Play.WalkInto(player, Play.Exit(scene, o => o.Level is T));
        Host.RunUntil(() => scene.RunManager.CurrentLevel is T && player.CanAct, 20f);
    }

    /// <summary>
    /// Names each pedestal's item by matching its sprite against the Icon of the manager's items,
    /// so every item needs its own icon.
    /// </summary>
    string Offers() => string.Join(",", Object.FindObjectsOfType<ShopItemInteractible>().Select(p => scene.ShopItemManager.Items.First(i => i.Icon == p.GetComponentInChildren<SpriteRenderer>().sprite).name));

    /// <summary>
    /// Writes each exit as "level:reward+reward". An exit without rewards gives an empty list after
    /// the colon.
    /// </summary>
    string Route() => string.Join(",", scene.LevelGenerator.GetComponentsInChildren<ExitInteractible>().Select(e => e.Option.Level.name + ":" + string.Join("+", e.Option.Rewards?.Select(r => r.name) ?? new string[0])));

    [Fact]
    public void TheSameSeedGivesTheSameLevelsRoutesAndOffers()
    {
        StartRun(7);
        string route = Route();
        Vector3 entrance = scene.LevelStart.position;
        Level first = scene.RunManager.CurrentLevel, exited = null;
        // Leaving the first level must raise LevelExited with that same level.
        Singleton<GlobalEvents>.Instance.LevelExited += l => exited = l;
        Enter<ShopLevel>();
        Assert.Same(first, exited);
        string offers = Offers();
        Host.Reset();
        // A fresh scene and the same seed must rebuild the same exits, entrance position and shop
        // offers.
        StartRun(7);
        Assert.Equal((route, entrance), (Route(), scene.LevelStart.position));
        Enter<ShopLevel>();
        Assert.Equal(offers, Offers());
    }

    [Fact]
    public void AnEnemyBulletHurtsThePlayerStandingOnTheEntranceTile()
    {
        StartRun(7);
        // The run starts with the player within a unit of the entrance blocker.
        Assert.True(Vector3.Distance(player.transform.position, scene.LevelGenerator.GetComponentInChildren<EntranceBlocker>().transform.position) < 1f);
        Vector3 target = player.transform.position + Vector3.up;
        // The bullet starts 6 units away on the level, in the direction of an exit, and flies at
        // 15 units a second toward a point a unit above the player's feet, so it arrives in about
        // 0.4 s. It must cost exactly 9 health.
        Vector3 from = target + (Play.Exit(scene, o => true).transform.position - target).FlatY().normalized * 6f;
        float health = player.Health.Amount;
        FastProjectile bullet = scene.ProjectileManager.Create(from, (target - from).normalized * 15f, 2f, 9f);
        Host.RunUntil(() => !scene.ProjectileManager.Projectiles.Contains(bullet), 2f);
        Assert.Equal(health - 9f, player.Health.Amount);
    }

    [Fact]
    public void TheShopRefusesWithoutGoldSellsAfterASacrificeAndRerolls()
    {
        StartRun(8);
        Assert.IsType<EntranceLevel>(scene.RunManager.CurrentLevel);
        // Either of the music player's two sources may be playing.
        Assert.True(scene.MusicPlayer.CurrentAudioSource.isPlaying || scene.MusicPlayer.NotCurrentAudioSource.isPlaying);
        AudioSource crackle = Object.FindObjectOfType<RandomAudioSource>().GetComponent<AudioSource>();
        Assert.True(crackle.isPlaying);
        Assert.InRange(crackle.pitch, 0.9f, 1.1f);
        Enter<ShopLevel>();
        ShopItemInteractible[] pedestals = Object.FindObjectsOfType<ShopItemInteractible>();
        Assert.Equal(3, pedestals.Length);
        // On arrival the player cannot afford the first pedestal.
        Assert.Equal(OnCanInteractResult.NoNotEnoughCurrency, pedestals[0].CanInteract(player.Interact));
        float max = player.Health.Max;
        Play.Interact(player, Object.FindObjectOfType<SacrificeInteractible>());
        // After the sacrifice, max health is 20 lower and currency is exactly 500.
        Assert.Equal((max - 20, 500), (player.Health.Max, player.Currency.Amount));
        int cost = pedestals[0].CurrentCost;
        Play.Interact(player, pedestals[0]);
        Assert.Equal(500 - cost, player.Currency.Amount);
        // A bought pedestal refuses further interaction until the reroll makes it purchasable
        // again. The reroll costs RerollCost.
        Assert.Equal(OnCanInteractResult.NoAlreadyInteracting, pedestals[0].CanInteract(player.Interact));
        Play.Interact(player, Object.FindObjectOfType<RerollInteractible>());
        Assert.Equal(500 - cost - player.Stats.RerollCost, player.Currency.Amount);
        Assert.Equal(OnCanInteractResult.YesCanInteract, pedestals[0].CanInteract(player.Interact));
    }

    [Fact]
    public void AnEncounterSpendsItsBudgetOnWavesEndsWhenTheyAreDeadAndLeavesItsRewards()
    {
        StartRun(3);
        ExitInteractible exit = Play.Exit(scene, o => o.Level is EncounterLevel);
        // Single fails unless this exit offers exactly one reward, which is later checked to be
        // treasure.
        ShopItem reward = exit.Option.Rewards.Single();
        Play.WalkInto(player, exit);
        Host.RunUntil(() => scene.RunManager.CurrentLevel is EncounterLevel && scene.EnemyManager.Enemies.Count > 0, 20f);
        var encounter = (EncounterLevel)scene.RunManager.CurrentLevel;
        int cheapest = encounter.SelectedEnemies.Min(e => e.Cost);
        // Each wave's total enemy cost lies between the cheapest selected enemy's cost and twice
        // the encounter's maximum budget.
        Assert.All(encounter.Waves, w => Assert.InRange(w.Groups.Sum(g => g.EnemySpawnData.Sum(e => e.Cost)), cheapest, 2 * encounter.MaxBudget));
        int score = scene.RunManager.Score.Amount;
        Play.Clear(scene, encounter);
        Assert.True(scene.RunManager.Score.Amount > score);
        // The reward sound is waited for up to 1 s, and the pedestal after a further 2 s.
        Host.RunUntil(() => Object.FindObjectsOfType<SoundEffectPoolObject>().Any(s => s.AudioSource.clip.name == "Reward Appears"), 1f);
        Assert.Contains(Object.FindObjectsOfType<SoundEffectPoolObject>(), s => s.AudioSource.clip.name == "Reward Appears");
        Host.Run(2f);
        RewardInteractible pedestal = Object.FindObjectOfType<RewardInteractible>();
        int gold = player.Currency.Amount;
        Assert.Equal(OnCanInteractResult.YesCanInteract, pedestal.CanInteract(player.Interact));
        Play.Interact(player, pedestal);
        Assert.Equal(OnCanInteractResult.NoAlreadyInteracting, pedestal.CanInteract(player.Interact));
        Assert.Equal(ShopItemType.Treasure, reward.Type);
        // Taking the reward adds exactly the treasure's amount to currency.
        Assert.Equal(gold + reward.GetComponent<TreasureItem>().Amount, player.Currency.Amount);

        player.Health.Amount = 10;
        Assert.NotEmpty(Object.FindObjectsOfType<DespawnOnExitLevel>());
        Play.WalkInto(player, scene.LevelGenerator.GetComponentsInChildren<ExitInteractible>().First(e => e.Option != null));
        Host.Run(0.2f);
        // Walking into an exit restores HealthBackPerNode right away. Objects marked
        // DespawnOnExitLevel are removed only once the level changes.
        Assert.Equal(10 + player.Stats.HealthBackPerNode, player.Health.Amount);
        Host.RunUntil(() => scene.RunManager.CurrentLevel != encounter, 10f);
        Assert.Empty(Object.FindObjectsOfType<DespawnOnExitLevel>());
    }

    [Fact]
    public void PricesCapResaleIsThreeQuartersAndDependenciesComeBeforeGold()
    {
        StartRun(7);
        ShopItem blessing = scene.BlessingPrefab<SwoleBlessing>().GetComponent<ShopItem>();
        ShopItemInteractible pedestal = Object.Instantiate(scene.ShopPedestalPrefab);
        pedestal.Initialize(blessing);
        pedestal.PriceMultiplier = 1.5f;
        // 225 at ×1.5 means a cost of 150. At ×5 that would be 750, which is capped at 500.
        Assert.Equal(225, pedestal.CurrentCost);
        pedestal.PriceMultiplier = 5f;
        Assert.Equal(500, pedestal.CurrentCost);
        Assert.Equal(Mathf.FloorToInt(blessing.Cost * 0.75f), blessing.SellCost);
        blessing.RequireBurn = true;
        // With a burn dependency required, the answer is the missing dependency, not the lack of
        // currency.
        Assert.Equal(OnCanInteractResult.NoMissingDependency, pedestal.CanInteract(player.Interact));

        ShopItem heal = scene.ShopItemManager.Items.First(i => i.Type == ShopItemType.Heal);
        ShopItem treasure = scene.ShopItemManager.Items.First(i => i.Type == ShopItemType.Treasure);
        Assert.Equal(OnCanInteractResult.NoMaxHP, heal.CanPurchase(player.Interact, false));
        // A heal is refused at full health when bought, but is still allowed to appear in the
        // shop.
        Assert.Equal(OnCanInteractResult.YesCanAppearInShop, heal.CanPurchase(player.Interact, true));
        player.Currency.Modify(player.Currency.MaxValue);
        Assert.Equal(OnCanInteractResult.NoMaxCurrency, treasure.CanPurchase(player.Interact, false));
        int slots = player.Blessings.MaxBlessings;
        player.StartCoroutine(scene.ShopItemManager.Items.First(i => i.Type == ShopItemType.AddBlessingSlots).OnPurchase(player.Interact));
        // The check runs straight after StartCoroutine with no frame in between, so the slot must
        // be added before the coroutine first yields.
        Assert.Equal(slots + 1, player.Blessings.MaxBlessings);
    }

    [Fact]
    public void TheRunShortcutsStopAtTheDifficultyOrOnlyGenerateAndGrantTheItems()
    {
        scene = GameScene.Build();
        RunManager run = scene.RunManager;
        float max = player.Health.Max;
        run.TestMode = true;
        // In test mode, StartRun sets the difficulty before its first yield and leaves max health
        // unchanged.
        run.StartCoroutine(run.StartRun(1, scene.Difficulties[2]));
        Assert.Equal((scene.Difficulties[2], max), (run.Difficulty, player.Health.Max));

        run.TestMode = false;
        // With the manager disabled and ShopItems set, the run grants the given items and only
        // generates the level. Every exit must still get an option.
        run.Enabled = false;
        run.ShopItems = new[] { scene.BlessingPrefab<MaxHPBlessing>().GetComponent<ShopItem>() };
        run.StartCoroutine(run.StartRun(1, scene.Difficulties[1]));
        Host.RunUntil(() => player.CanAct, 10f);
        Assert.True(scene.BlessingPrefab<MaxHPBlessing>().IsEquipped);
        Assert.All(scene.LevelGenerator.GetComponentsInChildren<ExitInteractible>(), e => Assert.NotNull(e.Option));
    }

    [Fact]
    public void EveryShopItemHasANameAndADescriptionInEnglishAndGermanAndTheSpellUpgradeNamesItsSpell()
    {
        scene = GameScene.Build();
        foreach (Language language in new[] { Language.English, Language.German })
        {
            scene.Settings.Language.Value = language;
            // Every item needs both its name key and its "_description" key in each language.
            // Missing keys are listed in the failure message.
            string[] missing = scene.ShopItemManager.Items.SelectMany(i => new[] { i.LocalizationKey, i.LocalizationKey + "_description" })
                .Where(key => scene.LocalizationManager.Get(key, true) == "MISSING!").ToArray();
            Assert.True(missing.Length == 0, language + ": " + string.Join(" ", missing));
            // The spell-upgrade name has to contain the ¤0 placeholder that names the spell.
            Assert.Contains("¤0", scene.LocalizationManager.Get("shop_item_Spell_Upgrade", true));
        }
    }
}
