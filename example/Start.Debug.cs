// The debug and developer tools from the start, as a developer uses them, in the game scene loaded afresh:
// in a level the player's sprite frames read from the Aseprite export, the FPS overlay and debug mode
// switched on from the hidden debug page, each hotkey (the test enemy, the hundred regenerations (the
// first five of them), the canvas, a reward pedestal on U), a cheat grant from the debug shop and an upgrade
// from the character screen's debug buttons, the hotkeys blocked with debug mode off, the intro shown on
// start, the crowd stress test, the title's benchmark, the DPS test scene, and last the scene reload on F1
// into the run manager's sandbox.
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;

public static class DebugStart
{
    /// <summary>Presses and releases a key, then waits out the hotkeys' shared half-second cooldown.</summary>
    public static void Tap(Key key)
    {
        Keyboard.current.HostPress(key);
        Host.Frame();
        Keyboard.current.HostRelease(key);
        Host.Frame();
        Host.Run(0.55f);
    }

    /// <summary>Opens the debug page in the options, revealed as a developer does from the inspector (the options page away
    /// from hidden pages), and clicks one of its toggles.</summary>
    public static void DebugPage(GameScene scene, UnityEngine.UI.Toggle toggle)
    {
        OpenDebugPage(scene);
        HostUI.Click(toggle.gameObject);
        scene.Options.Hide();
        Host.Run(0.3f);
    }

    public static void OpenDebugPage(GameScene scene)
    {
        scene.DebugPanel.Hidden = false;
        scene.DebugPanel.Activate();
        Host.Run(0.2f);
    }

    /// <summary>Generates a level and brings the player back in it.</summary>
    public static Player EnterLevel(GameScene scene, int seed)
    {
        scene.LevelGenerator.Generate(seed);
        Host.Frame();
        Player player = scene.Player;
        Vector3 spot = scene.LevelGenerator.SpawnPoints[0].transform.position;
        player.gameObject.SetActive(true);
        player.Health.Amount = player.Health.Max;
        player.transform.position = spot;
        scene.RunManager.Difficulty.Activate();
        player.StartCoroutine(player.Respawn(spot));
        Host.Run(2.5f);
        return player;
    }

    /// <summary>The texts the immediate-mode GUI drew in the last frame that contain any of the words.</summary>
    static string Drawn(params string[] words) => string.Join(", ", GUI.HostDrawn.Where(t => words.Any(t.Contains)));

    public static void Run(GameScene scene, int seed)
    {
        // The game scene loads afresh with its title; the developer leaves the title for a level.
        UnityEngine.SceneManagement.SceneManager.LoadScene("Game");
        Host.Frame();
        scene = GameScene.Current;
        Host.Run(1f);
        Host.RunUntil(() => !scene.CameraFade.IsFading, 5f);
        scene.Title.Hide();
        scene.CameraFollow.enabled = true;
        Player player = EnterLevel(scene, seed);
        Settings settings = scene.Settings;
        DebugPanelUI page = scene.DebugPanel;

        // The sprite body: the importer read the export, and running toward the aim steps through a run tag's
        // frames, each cut from the sheet by its rect (the material's UV offset counts 32-pixel cells).
        TurnSpriteAnimator turn = player.GetComponent<PlayerAnimator>().TurnSpriteAnimator;
        AsepriteJson json = turn.Animations.Imported;
        Material sheet = turn.Animation.GetComponent<MeshRenderer>().sharedMaterial;
        var cells = new System.Collections.Generic.List<string>();
        player.Aim.TestMode(player.transform.position + Vector3.right * 20f);
        Keyboard.current.HostPress(Key.D);
        for (int i = 0; i < 90; i++)
        {
            Host.Frame();
            Vector4 cell = sheet.GetVector("_UVOffset");
            string now = $"{turn.Frame}:({cell.x:0},{cell.y:0})";
            if (i >= 30 && turn.AnimationName == "run_" && (cells.Count == 0 || cells[^1] != now)) cells.Add(now);
        }
        Keyboard.current.HostRelease(Key.D);
        Host.Run(0.5f);
        Debug.Log($"[debug] Aseprite export: {json.frames.Length} frames, tags {string.Join(" ", json.meta.frameTags.Select(t => $"{t.name}:{t.from}-{t.to}"))}");
        Debug.Log($"[debug] running right: frame:(sheet cell) {string.Join(" ", cells.Take(8))} ...; standing: {turn.AnimationName} tag of {turn.FrameCount} frames");

        DebugPage(scene, page.ShowFPSToggle);
        Host.Run(1f);
        Debug.Log($"[debug] FPS overlay on from the debug page ({settings.ShowFPS.Value}): {Drawn(" avg", " max")}");
        DebugPage(scene, page.ShowFPSToggle);
        DebugPage(scene, page.DebugModeToggle);
        Debug.Log($"[debug] debug mode on from the debug page: {settings.DebugMode.Value}; its shop lists {page.ShopRoot.childCount} items");

        Vector3 aim = player.Aim.TargetDisplay.position;
        Vector3 nearest = scene.LevelGenerator.SpawnPoints.Select(sp => sp.transform.position).OrderBy(p => Vector3.Distance(p, aim)).First();
        Tap(Key.F2);
        TestEnemy enemy = Object.FindObjectsOfType<TestEnemy>().First();
        Debug.Log($"[debug] F2: the test enemy spawned {Vector3.Distance(Vector3Utils.FlatY(enemy.transform.position), Vector3Utils.FlatY(nearest)):0.0} from the spawn point nearest the aim target");
        Host.Run(4f);
        Debug.Log($"[debug] it strafes and shoots: player health {player.Health.Amount}/{player.Health.Max}");
        enemy.Kill();

        // F3 starts a hundred regenerations, one a frame, over the sections; five are enough to watch here.
        var sections = new System.Collections.Generic.List<string>();
        scene.LevelGenerator.Generated += (g, s) => sections.Add(scene.RunManager.Sections.First(x => x.Environment.gameObject.activeSelf).name);
        Host.EchoLog = false;
        Keyboard.current.HostPress(Key.F3);
        Host.Frame();
        Keyboard.current.HostRelease(Key.F3);
        Host.RunUntil(() => sections.Count >= 5, 5f);
        scene.DebugManager.StopAllCoroutines();
        Host.Run(0.55f);
        Host.EchoLog = true;
        Debug.Log($"[debug] F3: regenerations over the sections {string.Join(", ", sections)}, logged as {Host.Log.Last(l => l.StartsWith("RunRegenTest"))} (stopped there)");

        Canvas canvas = Object.FindObjectOfType<Canvas>();
        Tap(Key.F4);
        bool hidden = !canvas.enabled;
        Tap(Key.F4);
        Debug.Log($"[debug] F4: canvas {canvas.name} hidden {hidden}, shown again {canvas.enabled}");

        Tap(Key.U);
        RewardInteractible reward = Object.FindObjectsOfType<RewardInteractible>().First();
        SpellUpgradeReward upgrade = scene.ShopItemManager.GetComponentsInChildren<SpellUpgradeReward>().Last();
        Debug.Log($"[debug] U: a reward pedestal at a spawn point ({scene.LevelGenerator.SpawnPoints.Any(sp => sp.transform.position == reward.transform.position)}), holding upgrades of {upgrade.Spell.name}: {string.Join(", ", upgrade.SpellUpgrades.Select(u => u.GetType().Name))}");

        // A cheat grant from the debug shop, and an upgrade from the character screen's debug buttons.
        ShopItem pulseItem = scene.SpellPrefab<PulseProjectileSpell>().GetComponent<ShopItem>();
        DebugShopButtonUI pulse = page.ShopRoot.GetComponentsInChildren<DebugShopButtonUI>()[scene.ShopItemManager.Items.IndexOf(pulseItem)];
        OpenDebugPage(scene);
        HostUI.Click(pulse.Button.gameObject);
        scene.Options.Hide();
        Host.Run(0.3f);
        Debug.Log($"[debug] debug shop: clicked {pulse.NameText.text}; cheated run {scene.RunManager.CheatedRun}, spells {string.Join(", ", player.Spells.Spells.Where(s => s != null).Select(s => s.name))}");
        scene.RunManager.CheatedRun = false;
        Tap(Key.Tab);
        SpellUpgrade charges = player.Spells.Spells.First(s => s != null && s.name == "Pulse").Spell.Upgrades[0];
        string button = $"{charges.Name} ({charges.Level})";
        bool drawn = GUI.HostDrawn.Contains(button);
        GUI.HostClick(button);
        Host.Frame();
        Debug.Log($"[debug] character screen (cheated run reset): debug button \"{button}\" drawn {drawn}, clicked: level {charges.Level}, cheated run {scene.RunManager.CheatedRun}");
        Tap(Key.Tab);

        DebugPage(scene, page.DebugModeToggle);
        int enemies = scene.EnemyManager.Enemies.Count;
        Tap(Key.F2);
        Tap(Key.F4);
        Debug.Log($"[debug] debug mode {settings.DebugMode.Value}: F2 spawned {scene.EnemyManager.Enemies.Count - enemies} enemies, F4 left the canvas shown {canvas.enabled}");

        // The intro flagged to show on start, as when its scene is opened to work on it; its animation's end closes it.
        scene.Intro._DebugShowOnStart = true;
        scene.Intro.gameObject.SetActive(true);
        Host.RunUntil(() => scene.Skip.Enabled, 5f);
        bool shown = scene.Skip.Enabled;
        scene.Intro.AnimEnd();
        Host.Run(0.5f);
        Debug.Log($"[debug] intro shown on start: {shown}, closed at its end: {!scene.Skip.Enabled}");
        scene.Intro.gameObject.SetActive(false);
        scene.CameraFade.SetFadedIn();

        // The crowd stress scene: it buys its spells, heals the player every frame, and F1 brings ten enemies.
        scene.PerfTest.gameObject.SetActive(true);
        Host.Run(3f);
        Tap(Key.F1);
        ChaserEnemy[] crowd = Object.FindObjectsOfType<ChaserEnemy>();
        Host.Run(2f);
        Debug.Log($"[debug] stress test: spells {string.Join(", ", player.Spells.Spells.Where(s => s != null).Select(s => s.name))}; F1 brought {crowd.Length} chasers; player health after their attacks {player.Health.Amount}/{player.Health.Max}");
        foreach (ChaserEnemy chaser in crowd) chaser.Kill();
        scene.PerfTest.gameObject.SetActive(false);
        Host.Run(1f);

        // With the benchmark object active, the title's start (run again, as the benchmark itself does when done)
        // runs the benchmark: a hundred pooled chasers for ten seconds (at ten frames and ten physics steps a
        // second here), then the title shows itself as usual.
        scene.Benchmarking.gameObject.SetActive(true);
        scene.Title.StartCoroutine(scene.Title.Start());
        Time.fixedDeltaTime = 0.1f;
        Host.RunUntil(() => !scene.Benchmarking.gameObject.activeSelf, 20f, 0.1f);
        Time.fixedDeltaTime = 0.02f;
        Debug.Log($"[debug] benchmark: {Host.Log.Last(l => l.StartsWith("Result:"))} (frames per real second), FPS overlay forced on meanwhile and back to {settings.ShowFPS.Value}, title back {scene.Title.isActiveAndEnabled}");
        Host.Run(1f);
        Host.RunUntil(() => !scene.CameraFade.IsFading, 5f);

        // The DPS test scene: the player, out of its spells, is handed each spell in turn and fires at the dummies.
        foreach (ComposedSpell spell in player.Spells.Spells.Where(s => s != null).ToArray())
            spell.Sell();
        int logged = Host.Log.Count;
        scene.DPSTester.gameObject.SetActive(true);
        Host.RunUntil(() => Host.Log.Skip(logged).Count(l => l.StartsWith("Damage done")) == scene.DPSTester.SpellsToTest.Length, 30f);
        Host.Frame();
        Debug.Log($"[debug] DPS table (spell, damage main/all, DPS main/all): {string.Join("; ", GUI.HostDrawn.SkipWhile(t => t != "DPS (main/all)").Skip(1).Chunk(3).Select(r => string.Join(" ", r)))}; boomerangs left {Object.FindObjectsOfType<BoomerangProjectile>().Length}");

        // Last: F1 with debug mode on reloads the scene. In the reloaded scene the run manager is switched off (with
        // a spell to grant), as a developer does for a sandbox: the title skips the menu, the exits open, the player comes back.
        DebugPage(scene, page.DebugModeToggle);
        Keyboard.current.HostPress(Key.F1);
        Host.Frame();
        Keyboard.current.HostRelease(Key.F1);
        Host.Frame();
        bool reloaded = GameScene.Current != scene;
        scene = GameScene.Current;
        scene.RunManager.Enabled = false;
        scene.RunManager.ShopItems = new[] { scene.SpellPrefab<RailSpell>().GetComponent<ShopItem>() };
        Host.Run(4f);
        Debug.Log($"[debug] F1: the scene reloaded {reloaded}, debug mode after loading {scene.Settings.DebugMode.Value}; sandbox: title shown {scene.Title.gameObject.activeSelf}, player {scene.Player.State} with {string.Join(", ", scene.Player.Spells.Spells.Where(s => s != null).Select(s => s.name))}, "
            + $"{scene.LevelGenerator.GetComponentsInChildren<ExitInteractible>().Count(e => e.Option != null)} exits open");
    }
}
