/*
 * Runs whole boss and survival runs through a built game scene and checks what the player sees at
 * each stage: boss placement, shared health, rewards, phase unlocks, blessing theft, survival
 * level-ups and the results screen. Each test builds its own GameScene and stores it in the scene
 * field, which the player property and Text read, so Build must run before either is used. ToBoss
 * starts a seeded run and walks to the first boss. TakeBlessing grants a blessing through the shop
 * purchase path. Time moves only through Host calls, so each assertion follows a RunUntil, Run or
 * Frame that lets coroutines advance.
 */
using System.Linq;
using Steamworks;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

public class BossesTests : WorldTest
{
    /// <summary>
    /// Set by each test before anything else. Until then it is null, and reading player or Text
    /// throws.
    /// </summary>
    GameScene scene;
    Player player => scene.Player;

    /// <summary>
    /// Compares against the localized string for a key, so the assertions hold whatever text the
    /// current language gives.
    /// </summary>
    string Text(string key) => scene.LocalizationManager.Get(key);

    // The fights' draws repeat from a set state.
    public BossesTests() => Random.InitState(0);

    /// <summary>
    /// True only when the Steam query succeeds and also reports the achievement as unlocked. A
    /// failed query counts as not achieved.
    /// </summary>
    static bool Achieved(string id) => SteamUserStats.GetAchievement(id, out bool achieved) && achieved;

    /// <summary>
    /// Turns the intro off, starts a run with the given seed on the second difficulty entry, waits
    /// up to 15 seconds for the player to act, and then lets Play.ToBoss walk the route to the
    /// boss.
    /// </summary>
    void ToBoss(int seed)
    {
        scene.Settings.ShowIntro.Value = false;
        // StartRun is a coroutine, so it is hosted on the game manager and advanced by the
        // RunUntil that follows rather than run to completion here.
        scene.GameManager.StartCoroutine(scene.RunManager.StartRun(seed, scene.Difficulties[1]));
        Host.RunUntil(() => player.CanAct, 15f);
        Play.ToBoss(scene);
    }

    /// <summary>
    /// Buys a max-HP blessing through its shop item's purchase coroutine, hosted on the player,
    /// then advances one frame so the coroutine can run before the caller goes on.
    /// </summary>
    void TakeBlessing()
    {
        player.StartCoroutine(scene.BlessingPrefab<MaxHPBlessing>().GetComponent<ShopItem>().OnPurchase(player.Interact));
        Host.Frame();
    }

    [Fact]
    public void ABossLevelSpawnsItsBossWhoseShadesShareItsHealthAndLeavesThreeRewards()
    {
        scene = GameScene.Build();
        int shops = 0;
        // Counts every ShopLevel entered while ToBoss walks the route on seed 3.
        GlobalEvents.Instance.LevelEntered += l => shops += l is ShopLevel ? 1 : 0;
        ToBoss(3);
        // The section's default length offers a shop at the first route choice and again three levels on.
        Assert.Equal(2, shops);
        Boss2 boss = Object.FindObjectOfType<Boss2>();
        // The boss sits at the camera bounds' centre with Y flattened, so those bounds describe
        // the arena.
        Assert.Equal(scene.CameraFollow.Bounds.transform.position.FlatY(), boss.transform.position);
        Boss2Shade[] shades = boss.GetComponentsInChildren<Boss2Shade>();
        Boss2Shade melee = shades.Single(s => s.Mode == Boss2ShadeMode.Melee);
        // Places the player six units behind the melee shade; RunShade is then expected to return
        // a positive value within seven seconds.
        player.transform.position = melee.transform.position + Vector3.back * 6f;
        Assert.True(Play.RunShade(melee, 7f) > 0);
        // The shades keep to the arena while they chase, lunge and dodge.
        float farthest = 0f;
        // Invulnerability keeps the player alive through the ten-second watch. The token is keyed
        // to the run manager and removed with the same key afterwards.
        player.Health.AddInvulnerableToken(scene.RunManager);
        // A distance is never negative, so the condition never holds: this runs the full ten
        // seconds while keeping the largest shade-to-boss distance seen at each step.
        Host.RunUntil(() => (farthest = Mathf.Max(farthest, shades.Max(s => Vector3.Distance(s.transform.position, boss.transform.position)))) < 0f, 10f);
        // The upper limit is half the length of the bounds' scale vector. The lower limit of 1
        // shows that some shade moved away from the centre.
        Assert.InRange(farthest, 1f, scene.CameraFollow.Bounds.transform.localScale.magnitude / 2f);
        player.Health.RemoveInvulnerableToken(scene.RunManager);
        Assert.Equal(Text("boss_2_name"), scene.BossHealth.NameText.text);

        // Every shade takes 200. Finding 200 left and the bar near a third means all hits drew
        // from one health pool with a maximum of about 600, e.g. three shades: 600 − 3×200 would
        // be 0, so the pool and bar show the shades share it.
        foreach (Boss2Shade shade in shades) Play.Hit(player, shade.GetComponent<HitBox>(), 200f);
        Host.Run(1f);
        Assert.Equal(200f, boss.Health.Amount);
        Assert.Equal(1f / 3f, scene.BossHealth.GetComponent<Slider>().value, 1);
        // The melee shade takes the last 200, which empties the shared pool and kills the boss.
        Play.Hit(player, melee.GetComponent<HitBox>(), 200f);
        // Death must leave three rewards within 20 seconds, each with an icon sprite set.
        Host.RunUntil(() => Object.FindObjectsOfType<RewardInteractible>().Length == 3, 20f);
        Assert.Empty(boss.GetComponentsInChildren<Boss2Shade>());
        // Compared as tuples: the announce's upper line reads the vanquished text, and its main
        // title repeats the boss name still shown on the health bar.
        Assert.Equal((Text("boss_vanquished"), scene.BossHealth.NameText.text), (scene.Announce.AboveTitle.text, scene.Announce.MainTitle.text));
        Assert.Equal(3, Object.FindObjectsOfType<RewardInteractible>().Count(r => r.Icon.sprite != null));
        // An alpha below 0.1 means the boss health bar has faded out.
        Assert.True(scene.BossHealth.GetComponent<CanvasGroup>().alpha < 0.1f);

        // An exit counts only once an option is assigned to it; the descending one is then walked
        // into.
        Host.RunUntil(() => scene.LevelGenerator.GetComponentsInChildren<ExitInteractible>().Any(e => e.Option != null), 10f);
        Play.WalkInto(player, Play.Exit(scene, o => o.Descend));
        // The next section opens on an EntranceLevel whose depth equals the first section's
        // length, so depth keeps counting across sections: a first section of length 8 puts this
        // entrance at depth 8.
        Host.RunUntil(() => scene.RunManager.CurrentLevel.Section == scene.RunSections[1] && player.CanAct, 30f);
        Assert.IsType<EntranceLevel>(scene.RunManager.CurrentLevel);
        Assert.Equal(scene.RunSections[0].Length, scene.RunManager.CurrentLevel.Depth);
    }

    /// <summary>
    /// Swaps the first boss level's prefab for Boss3 and checks its phases as the test pulls its
    /// health down by hand.
    /// </summary>
    [Fact]
    public void Boss3UnlocksMovesByHealthStealsABlessingBelowAQuarterAndItsDeathUnlocksTheAchievement()
    {
        scene = GameScene.Build();
        scene.BossLevels[0].BossPrefab = scene.Boss3Prefab;
        ToBoss(1);
        Boss3 boss = Object.FindObjectOfType<Boss3>();
        Animator animator = boss.GetComponent<Animator>();
        HitBox hitBox = boss.GetComponent<HitBox>();
        // Returns the distinct type names of the enemies active right now. It is read again at
        // each call, so it reflects the latest summons.
        string[] Called() => scene.EnemyManager.Enemies.Where(e => e.gameObject.activeInHierarchy).Select(e => e.GetType().Name).Distinct().ToArray();
        // The player stays invulnerable for the whole fight, so only the boss's health moves the
        // phases.
        player.Health.AddInvulnerableToken(scene.RunManager);
        TakeBlessing();
        player.transform.position = boss.transform.position + Vector3.back * 12f;
        // The boss name on the health bar marks the fight as started.
        Host.RunUntil(() => scene.BossHealth.NameText.text == Text("boss_3_name"), 15f);

        // After 15 seconds at full health, only shoot, melee or summon moves are in use, and the
        // only summons are shooters.
        Host.Run(15f);
        Assert.True(animator.GetBool("Shoot") || animator.GetBool("Melee") || animator.GetBool("SpawnEnemies"));
        Assert.False(animator.GetBool("Meteors") || animator.GetBool("Suck"));
        Assert.All(Called(), n => Assert.Equal("ShooterEnemy", n));

        // 800 damage unlocks meteors and sniper or nova summons, but not the steal.
        Play.Hit(player, hitBox, 800f);
        Host.RunUntil(() => animator.GetBool("Meteors") && Called().Any(n => n != "ShooterEnemy"), 30f);
        Assert.True(animator.GetBool("Meteors"));
        Assert.Contains(Called(), n => n is "SniperEnemy" or "NovaEnemy");
        Assert.False(animator.GetBool("Suck"));

        // Below a quarter: the steal takes the blessing and heals the boss by 1000.
        Play.Hit(player, hitBox, boss.Health.Amount - 300f);
        Host.RunUntil(() => player.Blessings.Count == 0, 30f);
        Assert.Equal((0, 1300f), (player.Blessings.Count, boss.Health.Amount));

        // A boss that dies while charging the next steal takes nothing and stays dead.
        TakeBlessing();
        // Drops the boss to 300 again, then waits for the suck particles to start emitting, which
        // marks the steal charging.
        Play.Hit(player, hitBox, boss.Health.Amount - 300f);
        Host.RunUntil(() => boss.SuckParticles.emission.rateOverTime.constant > 0f, 40f);
        // The last 300 kills it mid-charge. One blessing and 0 health afterwards show the steal
        // never landed and no heal followed.
        Play.Hit(player, hitBox, 300f);
        Host.RunUntil(() => scene.Outro.GetComponent<Animator>().GetBool("Show"), 30f);
        Assert.Equal((1, 0f), (player.Blessings.Count, boss.Health.Amount));
        Assert.True(Achieved("killed_boss_3_normal"));
        // The null check skips entries whose objects are gone. Every remaining enemy must be
        // inactive.
        Assert.DoesNotContain(scene.EnemyManager.Enemies, e => e != null && e.gameObject.activeInHierarchy);
        // AnimEnd ends the outro by hand. The leaderboard id then joins mode and difficulty, here
        // normal_normal.
        scene.Outro.AnimEnd();
        Host.RunUntil(() => scene.ResultsPanel.LeaderboardsPanelUI.LeaderboardId == "normal_normal" && scene.ResultsPanel.BackButton.interactable, 30f);
        Assert.Equal("run_results_success", scene.ResultsPanel.ResultText.Key);
    }

    /// <summary>
    /// Starts survival on difficulty 1 from the title and plays it with the player invulnerable,
    /// keeping the event log for checks afterwards.
    /// </summary>
    [Fact]
    public void ASurvivalRunFromTheTitleLevelsUpSpawnsItsPhasesAndEndsWithTheAchievement()
    {
        scene = GameScene.Build();
        Play.StartSurvival(scene, 1);
        ArenaMode arena = scene.Arena;
        Assert.Same(arena, scene.RunManager.CurrentLevel);
        // The arena opens with 45 seconds on the clock and a first threshold of 100.
        Assert.Equal(("00:45", "0/100"), (arena.TimeLeftText.text, arena.LevelProgressText.text));
        float start = Time.time;
        Play.Interact(player, Object.FindObjectsOfType<RewardInteractible>()[0]);
        player.Health.AddInvulnerableToken(scene.RunManager);
        // Survive returns event strings and runs until the arena canvas has faded out, allowing up
        // to 60 seconds.
        var events = Play.Survive(scene, () => arena.CanvasGroup.alpha == 0f, 60f);
        // The arena clock counts the waves' staggered spawns too, so the run ends on Duration.
        Assert.InRange(Time.time - start, 45f, 46f);

        // Level-up lines read as "level up…: offers A, B, takes …". The offered names are cut out,
        // and none may be the string "-". At least two level-ups are expected.
        var levelUps = events.Where(e => e.StartsWith("level up")).ToArray();
        Assert.True(levelUps.Length >= 2);
        Assert.All(levelUps, l => Assert.DoesNotContain("-", l.Split(": offers ")[1].Split(", takes")[0].Split(", ")));
        // Each phase's first enemies, with the time left when they appeared.
        var seen = events.Where(e => e.Contains("Enemy at ")).Select(e => (type: e.Split(' ')[0], left: int.Parse(e[^5..^3]) * 60 + int.Parse(e[^2..]))).ToArray();
        // The spawn lines end in mm:ss of time left, parsed into seconds: a line ending 00:27
        // gives 0×60 + 27 = 27. The first spawn is a chaser.
        Assert.Equal("ChaserEnemy", seen[0].type);
        // Jumpers first appear with 25 to 30 seconds left, shooters or exploders with 10 to 15,
        // and striders at some point.
        Assert.InRange(seen.First(e => e.type == "JumperEnemy").left, 25, 30);
        Assert.InRange(seen.First(e => e.type is "ShooterEnemy" or "ExploderEnemy").left, 10, 15);
        Assert.Contains(seen, e => e.type == "StriderEnemy");
        Host.RunUntil(() => scene.ResultsPanel.LeaderboardsPanelUI.LeaderboardId == "survival_normal" && scene.ResultsPanel.BackButton.interactable, 30f);
        Assert.True(Achieved("won_survival_normal"));
        // A won run shows the success key and leaves the time scale at 0.25.
        Assert.Equal(("run_results_success", 0.25f), (scene.ResultsPanel.ResultText.Key, scene.GameManager.TimeScale.Value));
    }

    // L5, R5
    [Fact]
    public void OnHardTheThresholdIsScaledFewerOffersHideTheirButtonsDeathEndsOnTheResultsWithoutTheAchievementAndBackReturnsToTheTitle()
    {
        // On difficulty 2 the first threshold is 150, and the next is 225: 150 × 1.5, the same
        // ratio as 150 to normal's 100.
        scene = GameScene.Build();
        Play.StartSurvival(scene, 2);
        ArenaMode arena = scene.Arena;
        Assert.Equal("0/150", arena.LevelProgressText.text);
        Play.Interact(player, Object.FindObjectsOfType<RewardInteractible>()[0]);
        player.Health.AddInvulnerableToken(scene.RunManager);
        Play.Survive(scene, () => arena.LevelText.text == "1", 40f);
        Assert.EndsWith("/225", arena.LevelProgressText.text);
        Assert.True(arena.Buttons.All(b => b.gameObject.activeSelf));

        // Only one item is left for the next level-up: the other two buttons hide.
        foreach (ShopItem item in scene.ShopItemManager.Items) item.AvailableInSurvival = false;
        // With only the gold magnet available, the next level-up offers a single item, so only the
        // first of the three buttons stays active.
        scene.BlessingPrefab<GoldMagnetBlessing>().GetComponent<ShopItem>().AvailableInSurvival = true;
        Play.Survive(scene, () => arena.LevelUpCanvasGroupFader.Visible, 40f);
        Assert.Equal(new[] { true, false, false }, arena.Buttons.Select(b => b.gameObject.activeSelf));
        // A player who waits is shown the only offer.
        Host.Run(1f);
        Assert.Equal(scene.BlessingPrefab<GoldMagnetBlessing>().GetComponent<ShopItem>().Name, arena.NameText.text);
        // Waits for the game to unpause before the death.
        Play.Survive(scene, () => !scene.GameManager.Paused, 5f);

        player.Health.RemoveInvulnerableToken(scene.RunManager);
        // Invulnerability is removed before Kill. Death ends on the results with the fail key, on
        // the hard leaderboard, and the hard achievement stays locked.
        player.Kill();
        Host.RunUntil(() => scene.ResultsPanel.LeaderboardsPanelUI.LeaderboardId == "survival_hard" && scene.ResultsPanel.BackButton.interactable, 20f);
        Assert.Equal("run_results_fail", scene.ResultsPanel.ResultText.Key);
        Assert.False(Achieved("won_survival_hard"));
        Assert.Equal(0.25f, scene.GameManager.TimeScale.Value);

        // The run stays on the results: no normal run follows the arena.
        Host.Run(10f);
        Assert.False(scene.Intro.gameObject.activeSelf);
        Assert.Same(arena, scene.RunManager.CurrentLevel);
        // Back replaces the scene. The old reference detects when GameScene.Current changes, then
        // a frame and a second let the title become the current UI context.
        GameScene old = scene;
        HostUI.Click(scene.ResultsPanel.BackButton.gameObject);
        Host.RunUntil(() => GameScene.Current != old, 5f);
        Host.Frame();
        Host.Run(1f);
        Assert.Equal(GameScene.Current.Title, GameScene.Current.UIManager.CurrentContext);
    }
}
