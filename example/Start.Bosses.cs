// The bosses and the survival arena from the start. A run walks to the first section's boss level
// (through shops where offered, clearing encounters otherwise) and fights Boss 2 through its two shades,
// takes a boss reward, descends, walks to Boss 3 and fights it through its health-gated moves to its
// death and the success screen. Then the title's Survival button starts the arena: a starting spell is
// picked, the countdown runs, kills level the player up with three offers, the phases spawn their
// waves, and the run ends with the achievement and the results when the time runs out.
// Animation events come from clips that are not here: the host calls those methods as the engine
// would (the shade's BeginMelee/EndMelee around its "Melee" clip, the outro's AnimEnd).
using System.Linq;
using Steamworks;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static class BossesStart
{
    /// <summary>Deals damage as the player's first spell would.</summary>
    public static void Hit(Player player, HitBox hitBox, float damage) =>
        hitBox.DoDamage(new DamageInfo { Delta = -damage, Source = player.Spells.Spells.First(s => s != null), HitBox = hitBox });

    public static void Interact(Player player, Interactible target)
    {
        player.transform.position = target.transform.position + Vector3.back;
        Host.Run(0.2f);
        MenusStart.Press(UnityEngine.InputSystem.Key.E);
        Host.Run(0.5f);
    }

    /// <summary>Walks from the current level to the section's boss level: into shops where offered, clearing encounters otherwise.</summary>
    public static Boss1Level ToBoss(GameScene scene)
    {
        RunManager run = scene.RunManager;
        while (run.CurrentLevel is not Boss1Level)
        {
            Level level = run.CurrentLevel;
            if (level is EncounterLevel encounter)
            {
                RunStart.Clear(scene, encounter);
                Host.RunUntil(() => scene.LevelGenerator.GetComponentsInChildren<ExitInteractible>().Any(e => e.Option != null), 10f);
            }
            ExitInteractible[] exits = scene.LevelGenerator.GetComponentsInChildren<ExitInteractible>().Where(e => e.Option != null).ToArray();
            RunStart.WalkInto(scene.Player, exits.FirstOrDefault(e => e.Option.Level is ShopLevel) ?? exits[0]);
            Host.RunUntil(() => run.CurrentLevel != level && scene.Player.CanAct, 30f);
        }
        return (Boss1Level)run.CurrentLevel;
    }

    /// <summary>Runs the frames, raising the melee shade's animation events: BeginMelee when its "Melee" clip starts, EndMelee 0.6 s later, back to idle.</summary>
    public static int RunShade(Boss2Shade melee, float seconds)
    {
        Animator animator = melee.GetComponent<Animator>();
        float began = -1f;
        int swings = 0;
        for (float t = 0; t < seconds && melee != null; t += 1f / 60f)
        {
            if (began < 0 && animator.CurrentState == "Melee")
            {
                melee.BeginMelee();
                began = Time.time;
                swings++;
            }
            else if (began >= 0 && Time.time - began > 0.6f)
            {
                melee.EndMelee();
                animator.Play("Idle");
                began = -1f;
            }
            Host.Frame();
        }
        return swings;
    }

    /// <summary>When a spell upgrade asks which of the spell's upgrades to take, clicks the first and gives its name.</summary>
    public static string ChooseUpgrade(GameScene scene)
    {
        SpellUpgradeSelectorButtonUI[] upgrades = scene.SpellUpgradeSelector.ButtonRoot.GetComponentsInChildren<SpellUpgradeSelectorButtonUI>();
        if (!scene.SpellUpgradeSelector.GetComponent<CanvasGroup>().interactable || upgrades.Length == 0) return null;
        HostUI.Click(upgrades[0].gameObject);
        return upgrades[0].NameText.text;
    }

    public static string ItemName(GameScene scene, Sprite icon) => scene.ShopItemManager.Items.FirstOrDefault(i => i.Icon == icon)?.name ?? "an upgrade";

    static bool Achieved(string id) => SteamUserStats.GetAchievement(id, out bool achieved) && achieved;

    static string Offers(ArenaMode arena, GameScene scene) =>
        string.Join(", ", arena.Buttons.Select(b => b.gameObject.activeSelf ? scene.ShopItemManager.Items.First(i => i.Icon == b.GetComponentsInChildren<Image>()[0].sprite).name : "-"));

    public static void Run(GameScene scene, int seed)
    {
        scene = RunStart.Begin(seed);
        Player player = scene.Player;
        Boss1Level level = ToBoss(scene);
        Boss2 boss2 = Object.FindObjectOfType<Boss2>();
        Boss2Shade[] shades = boss2.GetComponentsInChildren<Boss2Shade>();
        Debug.Log($"[bosses] {level.Name}: {boss2.name} at the level's centre {boss2.transform.position}, shades {string.Join(", ", shades.Select(s => s.Mode))}, bar \"{scene.BossHealth.NameText.text}\"");
        Boss2Shade melee = shades.First(s => s.Mode == Boss2ShadeMode.Melee);
        player.transform.position = melee.transform.position + Vector3.back * 6f;
        int swings = RunShade(melee, 8f);
        Debug.Log($"[bosses] the melee shade swung {swings} times (weapon on and off by the host's animation events, damage now {melee.MeleeDamage.DoDamage}); player health {player.Health.Amount}/{player.Health.Max}");
        // The host keeps the player standing through the rest of the fight, whatever the run's seed left it with.
        player.Health.AddInvulnerableToken(scene.RunManager);
        foreach (Boss2Shade shade in shades)
        {
            Hit(player, shade.GetComponent<HitBox>(), 200f);
            Host.Run(1f);
            Debug.Log($"[bosses] hit the {shade.Mode} shade for 200: shared health {boss2.Health.Amount}/{boss2.Health.Max}, bar {scene.BossHealth.GetComponent<Slider>().value:0.00}");
        }
        Hit(player, melee.GetComponent<HitBox>(), 200f);
        Host.RunUntil(() => Object.FindObjectsOfType<RewardInteractible>().Length == 3, 20f);
        RewardInteractible[] rewards = Object.FindObjectsOfType<RewardInteractible>();
        Debug.Log($"[bosses] Boss 2 down: shades left {boss2.GetComponentsInChildren<Boss2Shade>().Length}; announced \"{scene.Announce.AboveTitle.text}\" / \"{scene.Announce.MainTitle.text}\"; rewards {string.Join(", ", rewards.Select(r => ItemName(scene, r.Icon.sprite)))}");
        int blessings = player.Blessings.Count;
        string taken = ItemName(scene, rewards.Last().Icon.sprite);
        Interact(player, rewards.Last());
        string upgrade = ChooseUpgrade(scene);
        Debug.Log($"[bosses] took {taken}{(upgrade != null ? ", the upgrade " + upgrade : "")}: blessings {blessings} -> {player.Blessings.Count}, spells {string.Join(", ", player.Spells.Spells.Where(s => s != null).Select(s => s.name))}");
        Host.RunUntil(() => scene.LevelGenerator.GetComponentsInChildren<ExitInteractible>().Any(e => e.Option != null), 10f);
        RunStart.WalkInto(player, RunStart.Exit(scene, o => o.Descend));
        Host.RunUntil(() => level.Section != scene.RunManager.CurrentLevel.Section && player.CanAct, 30f);
        Debug.Log($"[bosses] descended to {scene.RunManager.CurrentLevel.Name}");

        level = ToBoss(scene);
        Boss3 boss3 = Object.FindObjectOfType<Boss3>();
        Animator animator = boss3.GetComponent<Animator>();
        string[] moves = { "Shoot", "SpawnEnemies", "Melee", "Meteors", "Suck" };
        string Used() => string.Join(", ", moves.Where(animator.GetBool));
        string Called() => string.Join(", ", scene.EnemyManager.Enemies.Select(e => e.GetType().Name).Distinct().DefaultIfEmpty("nothing"));
        // The host keeps the player standing through the whole fight.
        player.Health.AddInvulnerableToken(scene.RunManager);
        Blessing blessing = scene.BlessingPrefab<MaxHPBlessing>();
        player.StartCoroutine(blessing.GetComponent<ShopItem>().OnPurchase(player.Interact));
        player.transform.position = boss3.transform.position + Vector3.back * 12f;
        string before = scene.BossHealth.NameText.text;
        Host.RunUntil(() => scene.BossHealth.NameText.text != before, 15f);
        Debug.Log($"[bosses] {level.Name}: the player walks within 15 m of {boss3.name}: roar, bar \"{scene.BossHealth.NameText.text}\"");
        Host.Run(15f);
        Debug.Log($"[bosses] at full health it used {Used()}; called in {Called()}");
        Hit(player, boss3.GetComponent<HitBox>(), 800f);
        Host.RunUntil(() => animator.GetBool("Meteors") && scene.EnemyManager.Enemies.Any(e => e is not ShooterEnemy), 30f);
        Debug.Log($"[bosses] at {boss3.Health.Amount}/{boss3.Health.Max} (bar {scene.BossHealth.GetComponent<Slider>().value:0.00}) it used {Used()}; called in {Called()}");
        Hit(player, boss3.GetComponent<HitBox>(), boss3.Health.Amount - 300f);
        blessings = player.Blessings.Count;
        Host.RunUntil(() => player.Blessings.Count < blessings, 40f);
        Debug.Log($"[bosses] below a quarter it stole the player's blessing: blessings {blessings} -> {player.Blessings.Count}, boss health 300 -> {boss3.Health.Amount}");
        Hit(player, boss3.GetComponent<HitBox>(), boss3.Health.Amount);
        Host.RunUntil(() => scene.Outro.GetComponent<Animator>().GetBool("Show"), 30f);
        Debug.Log($"[bosses] Boss 3 down: other enemies left {scene.EnemyManager.Enemies.Count(e => e != null && e.gameObject.activeInHierarchy)}, achievement killed_boss_3_{scene.RunManager.Difficulty.name.ToLower()} {Achieved("killed_boss_3_" + scene.RunManager.Difficulty.name.ToLower())}; the outro plays");
        Host.Run(2f);
        // The outro clip's last event.
        scene.Outro.AnimEnd();
        Host.RunUntil(() => scene.ResultsPanel.LeaderboardsPanelUI.LeaderboardId == "normal_normal" && scene.ResultsPanel.BackButton.interactable, 30f);
        Debug.Log($"[bosses] results: {MenusStart.Label(scene.ResultsPanel.ResultText)}, score {scene.ResultsPanel.ScoreText.text}");

        Survival();
    }

    /// <summary>
    /// Plays the arena as a player would until done: every half second the player steps up to the nearest
    /// enemy and kills it, staying for its coins (the experience); a level-up's offer is clicked. Returns
    /// what happened, a line per level-up and per newly seen enemy type.
    /// </summary>
    public static System.Collections.Generic.List<string> Survive(GameScene scene, System.Func<bool> done, float maxSeconds, int pick = 0)
    {
        ArenaMode arena = scene.Arena;
        Player player = scene.Player;
        var events = new System.Collections.Generic.List<string>();
        var seen = new System.Collections.Generic.HashSet<string>();
        float next = 0f;
        bool clicked = false, chose = false;
        CanvasGroup selector = scene.SpellUpgradeSelector.GetComponent<CanvasGroup>();
        Host.RunUntil(() =>
        {
            clicked &= arena.LevelUpCanvasGroupFader.Visible;
            if (!clicked && arena.LevelUpCanvasGroupFader.Visible && arena.LevelUpCanvasGroupFader.GetComponent<CanvasGroup>().interactable)
            {
                events.Add($"level up at {arena.TimeLeftText.text}: offers {Offers(arena, scene)}, takes {Offers(arena, scene).Split(", ")[pick]}");
                clicked = HostUI.Click(arena.Buttons[pick].gameObject);
            }
            chose &= selector.interactable;
            string upgrade = chose ? null : ChooseUpgrade(scene);
            if (upgrade != null)
            {
                chose = true;
                events.Add($"  the upgrade {upgrade}");
            }
            foreach (Entity enemy in scene.EnemyManager.Enemies.Where(e => e.gameObject.activeInHierarchy))
                if (seen.Add(enemy.GetType().Name)) events.Add($"{enemy.GetType().Name} at {arena.TimeLeftText.text}");
            if (Time.unscaledTime >= next && player.Health.IsAlive)
            {
                next = Time.unscaledTime + 0.5f;
                Entity target = scene.EnemyManager.Enemies.Where(e => e.gameObject.activeInHierarchy && e.Health.IsAlive).OrderBy(e => Vector3.Distance(e.transform.position, player.transform.position)).FirstOrDefault();
                if (target != null)
                {
                    player.transform.position = target.transform.position + Vector3.back;
                    Hit(player, target.GetComponent<HitBox>(), target.Health.Max);
                }
            }
            return done();
        }, maxSeconds);
        return events;
    }

    /// <summary>Opens the title, clicks a difficulty and Survival, and runs up to the starting spell's pick.</summary>
    public static void StartSurvival(GameScene scene, int difficulty)
    {
        TitleScreenUI title = scene.Title;
        scene.OpenTitle();
        Host.Frame();
        Host.RunUntil(() => title.CanvasGroup.alpha >= 1f && !scene.CameraFade.IsFading, 10f);
        HostUI.Click(title.DifficultyRoot.GetComponentsInChildren<Button>()[difficulty].gameObject);
        HostUI.Click(title.SurvivalButton.gameObject);
        Host.RunUntil(() => Object.FindObjectsOfType<RewardInteractible>().Length == scene.Arena.StartingSpellChoices && scene.Player.CanAct, 20f);
    }

    static void Survival()
    {
        // The game scene loads afresh with its title open, as after returning to the title.
        UnityEngine.SceneManagement.SceneManager.LoadScene("Game");
        Host.Frame();
        GameScene scene = GameScene.Current;
        StartSurvival(scene, 1);
        ArenaMode arena = scene.Arena;
        Player player = scene.Player;
        RewardInteractible[] choices = Object.FindObjectsOfType<RewardInteractible>();
        Debug.Log($"[bosses] Survival ({scene.RunManager.Difficulty.name}): the run plays {scene.RunManager.CurrentLevel.Name}, spells sold down to {string.Join(", ", player.Spells.Spells.Where(s => s != null).Select(s => s.name))}; starting spells offered {string.Join(", ", choices.Select(r => ItemName(scene, r.Icon.sprite)))}; time {arena.TimeLeftText.text}, experience {arena.LevelProgressText.text}");
        string chosen = ItemName(scene, choices[0].Icon.sprite);
        Interact(player, choices[0]);
        float start = Time.time;
        Host.Run(1f);
        Debug.Log($"[bosses] picked {chosen}: spells {string.Join(", ", player.Spells.Spells.Where(s => s != null).Select(s => s.name))}, experience {arena.LevelProgressText.text}; announced \"{scene.Announce.AboveTitle.text}\" {scene.Announce.MainTitle.text}");
        // The host keeps the player standing so that the time runs out.
        player.Health.AddInvulnerableToken(scene.RunManager);
        foreach (string line in Survive(scene, () => scene.ResultsPanel.LeaderboardsPanelUI.LeaderboardId == "survival_normal" && scene.ResultsPanel.BackButton.interactable, 90f))
            Debug.Log("[bosses] " + line);
        Debug.Log($"[bosses] the time ran out after {Time.time - start:0} s: achievement won_survival_normal {Achieved("won_survival_normal")}, enemies left {scene.EnemyManager.Enemies.Count(e => e != null && e.gameObject.activeInHierarchy)}, time scale {scene.GameManager.TimeScale.Value}; results {MenusStart.Label(scene.ResultsPanel.ResultText)} on board {scene.ResultsPanel.LeaderboardsPanelUI.LeaderboardId}, blessings {player.Blessings.Count}, health {player.Health.Amount}/{player.Health.Max}");
    }
}
