/*
 * Checks the debug tools inside a built scene: the debug panel and its hotkeys, cheat grants, the
 * FPS overlay, the benchmark and DPS tester, run shortcuts, the sprite importer, and the
 * performance manager's shader keyword. DebugTests builds a fresh GameScene in its constructor, so
 * each test starts from its own scene. Spawn activates the difficulty and respawns the player at
 * the origin. DebugRuleTests covers the DPS result arithmetic and the turn sprite animator, which
 * its Animator helper assembles by hand from a JSON string. Keys and clicks go through the host
 * keyboard and GUI, and time moves only through Host calls.
 */
using System.Linq;
using DefaultNamespace;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using Xunit;
using static Play;

public class DebugTests : WorldTest
{
    readonly GameScene scene;

    public DebugTests() => scene = GameScene.Build();

    /// <summary>
    /// Activates the run's difficulty before the respawn coroutine, then runs 2.5 seconds so the
    /// respawn can finish before the player is returned.
    /// </summary>
    Player Spawn()
    {
        scene.RunManager.Difficulty.Activate();
        scene.Player.StartCoroutine(scene.Player.Respawn(Vector3.zero));
        Host.Run(2.5f);
        return scene.Player;
    }

    // D1
    [Fact]
    public void DebugModeFromThePanelTurnsOnTheHotkeys()
    {
        // Enters level 3 and turns debug mode on through the panel's toggle.
        Player player = EnterLevel(scene, 3);
        DebugPage(scene, scene.DebugPanel.DebugModeToggle);
        Assert.True(scene.Settings.DebugMode.Value);

        Vector3 aim = player.Aim.TargetDisplay.position;
        // F2 must spawn exactly one test enemy within 5 units, ignoring height, of the spawn point
        // nearest the aim target.
        Vector3 nearest = scene.LevelGenerator.SpawnPoints.Select(sp => sp.transform.position).OrderBy(p => Vector3.Distance(p, aim)).First();
        Tap(Key.F2);
        TestEnemy enemy = Object.FindObjectsOfType<TestEnemy>().Single();
        Assert.InRange(Vector3.Distance(Vector3Utils.FlatY(enemy.transform.position), Vector3Utils.FlatY(nearest)), 0f, 5f);

        // U places a reward on a spawn point, and the last spell upgrade reward under the shop
        // manager has its spell set.
        Tap(Key.U);
        Assert.Contains(scene.LevelGenerator.SpawnPoints, sp => sp.transform.position == Object.FindObjectOfType<RewardInteractible>().transform.position);
        Assert.NotNull(scene.ShopItemManager.GetComponentsInChildren<SpellUpgradeReward>().Last().Spell);

        var sections = new System.Collections.Generic.List<Section>();
        // Records which section's environment is active each time a level is generated.
        scene.LevelGenerator.Generated += (g, s) => sections.Add(scene.RunManager.Sections.First(x => x.Environment.gameObject.activeSelf));
        // F3 is held for one frame. Stopping the debug manager's coroutines three frames later
        // limits what it started, and the first three generations must go second, first, second
        // section.
        Keyboard.current.HostPress(Key.F3);
        Host.Frame();
        Keyboard.current.HostRelease(Key.F3);
        Host.Run(3f / 60f);
        scene.DebugManager.StopAllCoroutines();
        Host.Run(0.5f);
        Assert.Equal(new[] { scene.RunManager.Sections[1], scene.RunManager.Sections[0], scene.RunManager.Sections[1] }, sections.Take(3));

        Canvas canvas = Object.FindObjectOfType<Canvas>();
        // F4 hides the canvas, and F1 replaces the current scene.
        Tap(Key.F4);
        Assert.False(canvas.enabled);
        Tap(Key.F1);
        Assert.NotSame(scene, GameScene.Current);
    }

    // D1 and D4: with debug mode off the hotkeys do nothing, so the crowd stress test has F1 to itself.
    [Fact]
    public void DebugModeOffBlocksTheHotkeysAndTheStressTestUsesThem()
    {
        // With debug mode off, the stress test gives the player the starting spells and ten
        // chasers.
        Player player = scene.Player;
        scene.LevelGenerator.Generate(3);
        scene.PerfTest.gameObject.SetActive(true);
        Host.Run(3f);
        Assert.Equal(new[] { "Magic Missile", "Pulse", "Dash", null }, player.Spells.Spells.Select(s => s?.name));

        Canvas canvas = Object.FindObjectOfType<Canvas>();
        int generated = 0;
        scene.LevelGenerator.Generated += (g, s) => generated++;
        // None of these keys acts with debug mode off: the same scene, no generation, the canvas
        // shown and no reward.
        foreach (Key key in new[] { Key.F1, Key.F3, Key.F4, Key.U })
            Tap(key);
        Assert.Same(scene, GameScene.Current);
        Assert.Equal(0, generated);
        Assert.True(canvas.enabled);
        Assert.Null(Object.FindObjectOfType<RewardInteractible>());
        Assert.Equal(10, Object.FindObjectsOfType<ChaserEnemy>().Length);

        // After 25 physical damage and one frame, the player is back at full health under the
        // stress test.
        player.GetComponent<HitBox>().DoDamage(new DamageInfo { Delta = -25f, Type = DamageType.Physical });
        Host.Frame();
        Assert.Equal(player.Health.Max, player.Health.Amount);

        // The hotkeys share one half-second cooldown: a second key inside it is ignored.
        scene.Settings.DebugMode.Value = true;
        Keyboard.current.HostPress(Key.F4);
        Host.Frame();
        Keyboard.current.HostRelease(Key.F4);
        // The second F4 comes 0.2 s after the first, inside the 0.5 s cooldown, so only the first
        // toggle counts and the canvas stays hidden.
        Host.Run(0.2f);
        Tap(Key.F4);
        Assert.False(canvas.enabled);
    }

    // D2
    [Fact]
    public void CheatGrantsFromTheDebugShopAndTheCharacterScreenMarkTheRunCheated()
    {
        // Buying Pulse from its debug shop button marks the run cheated and grants the spell. The
        // button count equals the shop item count, and the button is picked by Pulse's index in
        // Items.
        Player player = Spawn();
        ShopItem pulse = scene.SpellPrefab<PulseProjectileSpell>().GetComponent<ShopItem>();
        DebugShopButtonUI[] buttons = scene.DebugPanel.ShopRoot.GetComponentsInChildren<DebugShopButtonUI>();
        Assert.Equal(scene.ShopItemManager.Items.Count, buttons.Length);
        OpenDebugPage(scene);
        HostUI.Click(buttons[scene.ShopItemManager.Items.IndexOf(pulse)].Button.gameObject);
        Host.Run(0.2f);
        Assert.True(scene.RunManager.CheatedRun);
        ComposedSpell granted = player.Spells.Spells.Single(s => s?.name == "Pulse");
        scene.Options.Hide();
        Host.Run(0.3f);

        // The flag is cleared so that the character screen grant can be seen setting it again.
        scene.RunManager.CheatedRun = false;
        scene.Settings.DebugMode.Value = true;
        Tap(Key.Tab);
        SpellUpgrade charges = granted.Spell.Upgrades[0];
        // The upgrade's button is labelled with its name and its level in brackets. One click
        // raises Level from 0 to 1.
        GUI.HostClick($"{charges.Name} (0)");
        Host.Frame();
        Assert.Equal(1, charges.Level);
        Assert.True(scene.RunManager.CheatedRun);

        // A language change rewrites the buttons' texts, but no longer those of a destroyed button.
        buttons[0].NameText.text = buttons[1].NameText.text = "old";
        // Destroy takes effect at the end of the frame, so a frame passes before the language
        // changes.
        Object.Destroy(buttons[0].gameObject);
        Host.Frame();
        scene.Settings.Language.Value = Language.German;
        Host.Frame();
        Assert.Equal("old", buttons[0].NameText.text);
        Assert.NotEqual("old", buttons[1].NameText.text);
    }

    // D3
    [Fact]
    public void TheDebugPageTogglesTheOverlayAndRefreshesItsShopWhileOpen()
    {
        // The overlay draws two groups of ms and fps lines, average and maximum. Toggling again
        // removes them.
        Spawn();
        Assert.True(scene.DebugPanel.Hidden);
        DebugPage(scene, scene.DebugPanel.ShowFPSToggle);
        Host.Run(0.5f);
        Assert.True(scene.Settings.ShowFPS.Value);
        Assert.Equal(new[] { "17 ms avg", "60 fps avg", "17 ms max", "20 ms avg", "50 fps avg", "20 ms max" }, GUI.HostDrawn.Where(t => t.Contains(" avg") || t.Contains(" max")));
        DebugPage(scene, scene.DebugPanel.ShowFPSToggle);
        Assert.DoesNotContain(GUI.HostDrawn, t => t.Contains(" avg"));

        OpenDebugPage(scene);
        // The heal button's label tracks the player's state. After 30 damage and a frame it reads
        // YesCanInteract, so the open page refreshes its shop labels.
        DebugShopButtonUI heal = scene.DebugPanel.ShopRoot.GetComponentsInChildren<DebugShopButtonUI>().Single(b => b.NameText.text.StartsWith("HEAL "));
        Assert.Contains("NoMaxHP", heal.NameText.text);
        scene.Player.Health.Modify(new DamageInfo { Delta = -30f, Type = DamageType.Physical });
        Host.Frame();
        Assert.Contains("YesCanInteract", heal.NameText.text);
        Assert.Empty(Host.Exceptions);
    }

    // D4
    [Fact]
    public void TheBenchmarkRunsAndPrintsItsResult()
    {
        // Opening the title with benchmarking active spawns 100 enemies and turns the FPS graphs
        // on. A fixedDeltaTime of 0.1 means fewer physics steps per simulated second.
        scene.Benchmarking.gameObject.SetActive(true);
        scene.OpenTitle();
        Time.fixedDeltaTime = 0.1f;
        Host.Frame();
        Assert.True(scene.Settings.ShowFPSGraphs.Value);
        Assert.Equal(100, scene.EnemyManager.Enemies.Count);
        // Steps in 0.25 s until the benchmark deactivates itself. The log must then hold a line
        // like "Result: 58.20 fps" with two decimals, and the enemies, graphs and title are
        // restored.
        Host.RunUntil(() => !scene.Benchmarking.gameObject.activeSelf, 15f, 0.25f);
        Assert.Matches(@"^Result: \d+\.\d\d fps$", Host.Log.Single(l => l.StartsWith("Result:")));
        Assert.Empty(scene.EnemyManager.Enemies);
        Assert.False(scene.Settings.ShowFPSGraphs.Value);
        Assert.True(scene.Title.isActiveAndEnabled);
        Assert.Empty(Host.Exceptions);
    }

    // D4
    [Fact]
    public void TheDPSTesterCastsEachSpellForItsDurationAndReportsDamagePerSecond()
    {
        // Pulse is dropped from the spells to test, and every player spell is sold. That leaves
        // two spells, each tested for one second and logged once.
        Host.Frame();
        scene.OpenTitle();
        Host.Run(1f);
        Host.RunUntil(() => !scene.CameraFade.IsFading, 5f);
        DPSTester tester = scene.DPSTester;
        tester.SpellsToTest = tester.SpellsToTest.Where(s => s.name != "Pulse").ToArray();
        tester.Duration = 1f;
        foreach (ComposedSpell spell in scene.Player.Spells.Spells.Where(s => s != null).ToArray())
            spell.Sell();
        tester.gameObject.SetActive(true);
        Host.RunUntil(() => Host.Log.Count(l => l.StartsWith("Damage done")) == 2, 15f);
        Host.Frame();

        // Each row shows the spell, its damage and its damage per second over the time to its last hit, rounded.
        string[] rows = GUI.HostDrawn.SkipWhile(t => t != "DPS (main/all)").Skip(1).ToArray();
        // After the header, rows come in threes: name, damage main/all, DPS main/all. For a log
        // reading "in 1.2s 30/48", the rows would be 30/48 and 25/40.
        Assert.Equal(new[] { "MAGIC MISSILE", "BOOMERANG" }, new[] { rows[0], rows[3] });
        var m = System.Text.RegularExpressions.Regex.Match(Host.Log.First(l => l.StartsWith("Damage done")), @"in ([\d.]+)s ([\d.]+)/([\d.]+)");
        float seconds = float.Parse(m.Groups[1].Value), main = float.Parse(m.Groups[2].Value), all = float.Parse(m.Groups[3].Value);
        Assert.InRange(seconds, 0.5f, 1.5f);
        Assert.True(all > 0f);
        Assert.Equal($"{Mathf.RoundToInt(main)}/{Mathf.RoundToInt(all)}", rows[1]);
        Assert.Equal($"{Mathf.RoundToInt(main / seconds)}/{Mathf.RoundToInt(all / seconds)}", rows[2]);
        // No boomerang or active projectile is left once the tester ends.
        Assert.Empty(Object.FindObjectsOfType<BoomerangProjectile>());
        Assert.Empty(Object.FindObjectsOfType<Projectile>().Where(p => p.isActiveAndEnabled));
        Assert.Empty(Host.Exceptions);
    }

    // D5
    [Fact]
    public void TheRunShortcutsSkipTheMenuAndAFlaggedStoryShowsOnStart()
    {
        // With TestMode on, StartRun keeps the difficulty, but the seed reads 0 rather than 7.
        RunManager run = scene.RunManager;
        run.TestMode = true;
        run.StartCoroutine(run.StartRun(7, scene.Difficulties[2]));
        Host.Frame();
        Assert.Same(scene.Difficulties[2], run.Difficulty);
        Assert.Equal(0, run.CurrentSeed);
        run.TestMode = false;

        // With the run manager switched off, the title goes straight to a sandbox: the items granted, every exit open.
        run.Enabled = false;
        run.ShopItems = new[] { scene.SpellPrefab<PulseProjectileSpell>().GetComponent<ShopItem>() };
        scene.OpenTitle();
        Host.Run(4f);
        Assert.False(scene.Title.gameObject.activeSelf);
        Assert.Equal(EntityState.Ready, scene.Player.State);
        Assert.Contains(scene.Player.Spells.Spells, s => s?.name == "Pulse");
        ExitInteractible[] exits = scene.LevelGenerator.GetComponentsInChildren<ExitInteractible>();
        Assert.NotEmpty(exits);
        // Every exit offers one reward, the fifth shop item.
        Assert.All(exits, exit => Assert.Same(scene.ShopItemManager.Items[4], exit.Option.Rewards.Single()));

        // With the debug flag set, activating the intro shows it. Skip stays enabled until
        // AnimEnd.
        scene.Intro._DebugShowOnStart = true;
        scene.Intro.gameObject.SetActive(true);
        Host.RunUntil(() => scene.Skip.Enabled, 5f);
        Assert.True(scene.Skip.Enabled);
        scene.Intro.AnimEnd();
        Host.Run(0.5f);
        Assert.False(scene.Skip.Enabled);
    }

    // D6
    [Fact]
    public void TheImporterReadsTheExportAndThePerformanceManagerResetsTheSwitchKeyword()
    {
        Host.Frame();
        // The player's turn animator holds the parsed Aseprite export, with frame rectangles in
        // pixels and tags as from/to frame indices.
        AsepriteJson json = scene.Player.GetComponent<PlayerAnimator>().TurnSpriteAnimator.Animations.Imported;
        Assert.Equal(24, json.frames.Length);
        Assert.Equal(250, json.frames[0].duration);
        Assert.Equal(new[] { 32, 0, 32, 32 }, new[] { json.frames[1].frame.x, json.frames[1].frame.y, json.frames[1].frame.w, json.frames[1].frame.h });
        AsepriteFrameTag run = json.meta.frameTags.Single(t => t.name == "run_right");
        Assert.Equal((8, 11), (run.from, run.to));

        // The keyword is global shader state, so the test first checks that it is off. Disabling
        // and re-enabling the manager clears it again.
        Assert.False(Shader.IsKeywordEnabled("UNITY_SWITCH"));
        scene.PerformanceManager.ToggleSwitch();
        Assert.True(Shader.IsKeywordEnabled("UNITY_SWITCH"));
        scene.PerformanceManager.enabled = false;
        scene.PerformanceManager.enabled = true;
        Assert.False(Shader.IsKeywordEnabled("UNITY_SWITCH"));
    }
}

/// <summary>
/// Checks that build only the objects they need rather than a whole scene.
/// </summary>
public class DebugRuleTests : WorldTest
{
    [Fact]
    public void DPSResultsDivideTheDamageByTheTimeToTheLastHit()
    {
        // A fresh result reports a Duration of 1. Damage at 2 s followed by 3 idle seconds gives a
        // Duration of 2, the time to the last hit, so the DPS is 30 / 2 = 15 and the main DPS is
        // 20 / 2 = 10.
        var result = new DPSTestResult { TestStart = Time.time };
        Assert.Equal(1f, result.Duration);
        Host.Run(2f);
        result.DamageDone += 30f;
        result.DamageDoneMain += 20f;
        Host.Run(3f);
        Assert.Equal(2.0, result.Duration, 1);
        Assert.Equal(15.0, result.Dps, 0);
        Assert.Equal(10.0, result.DpsMain, 0);
    }

    /// <summary>
    /// Builds a turn sprite animator from a JSON string. The importer reads the text asset, "idle_"
    /// plus a direction suffix names each tag, and the sprite mesh gets front and behind materials
    /// and a 64 by 16 texture, four 16-pixel frames across. The object is activated last, after
    /// every reference is set.
    /// </summary>
    static TurnSpriteAnimator Animator(string json)
    {
        GameObject go = GameScene.Object("Turn Sprite");
        TurnSpriteAnimator turn = go.AddComponent<TurnSpriteAnimator>();
        turn.Animations = go.AddComponent<AsepriteImporter>();
        turn.Animations.Json = new TextAsset(json);
        turn.DirectionSuffixes = new[] { "up", "right", "down", "left" };
        turn.Camera = GameScene.Part<Camera>("Camera");
        turn.Animation = GameScene.Part<MeshRenderer>("Sprite", go.transform).gameObject.AddComponent<TurnSpriteAnimation>();
        turn.Animation.GetComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Sprite"));
        turn.Animation.BehindMaterial = new Material(Shader.Find("Behind"));
        turn.Animation.Texture2D = new Texture2D(64, 16, TextureFormat.RGBA32, false);
        turn.AnimationName = "idle_";
        go.SetActive(true);
        return turn;
    }

    [Fact]
    public void TheTurnSpriteStepsThroughEveryFrameOfItsTagBothWaysAndSwitchesTagsAtOnce()
    {
        // The braces are doubled for string.Format. Four frames, each 16 wide, sit at x = 0, 16,
        // 32 and 48 and last 100 ms each. idle_up spans frames 0 to 2, and idle_right is frame 3
        // alone.
        const string frame = "{{\"frame\":{{\"x\":{0},\"y\":0,\"w\":16,\"h\":16}},\"duration\":100}}";
        string frames = string.Join(",", Enumerable.Range(0, 4).Select(i => string.Format(frame, i * 16)));
        TurnSpriteAnimator turn = Animator("{\"frames\":[" + frames + "],\"meta\":{\"frameTags\":["
            + "{\"name\":\"idle_up\",\"from\":0,\"to\":2},{\"name\":\"idle_right\",\"from\":3,\"to\":3}]}}");
        Material sheet = turn.Animation.GetComponent<MeshRenderer>().sharedMaterial;
        var seen = new System.Collections.Generic.List<(int, float)>();
        // Takes 24 steps of 0.05 s and records only changes. At 100 ms a frame, 1, 2, 0 repeats
        // over idle_up's three frames, and the UV offset x equals the frame index.
        for (int i = 0; i < 24; i++)
        {
            Host.Frame(0.05f);
            (int, float) now = (turn.Frame, sheet.GetVector("_UVOffset").x);
            if (seen.Count == 0 || seen[^1] != now) seen.Add(now);
        }
        Assert.Equal(new[] { (1, 1f), (2, 2f), (0, 0f), (1, 1f), (2, 2f), (0, 0f) }, seen.Take(6));
        Assert.Equal(3, turn.FrameCount);

        turn.Backwards = true;
        int start = turn.Frame;
        Host.RunUntil(() => turn.Frame != start, 1f, 0.05f);
        // Going backwards from frame f, the next frame is (f + 2) % 3: from 1 it goes to 0, and
        // from 0 it goes to 2.
        Assert.Equal((start + 2) % 3, turn.Frame);

        // Facing right switches to idle_right within 0.01 s, which gives an offset of 3.
        turn.transform.forward = Vector3.right;
        Host.Frame(0.01f);
        Assert.Equal(3f, sheet.GetVector("_UVOffset").x);

        // An offset set by hand is in frames too.
        sheet.SetTexture("_MainTex", turn.Animation.Texture2D);
        turn.Animation.FrameSize = new Vector2Int(16, 16);
        // SetOffset takes frames, not pixels: (2, 0) on 16-pixel frames gives x = 2.
        turn.Animation.SetOffset(new Vector2Int(2, 0));
        Assert.Equal(2f, sheet.GetVector("_UVOffset").x);
    }
}
