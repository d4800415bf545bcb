// What the tests do as a player would, on the scene that GameScene builds: keys, mouse and clicks through
// the host's calls, walking into exits and pedestals, hitting what the player's spells would hit.
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using UnityEngine.UI;

public static class Play
{
    public static string Label(Component c) => c.GetComponentInChildren<TMP_Text>(true).text;

    public static void Hold(ButtonControl button, float seconds)
    {
        button.HostPress();
        Host.Run(seconds);
        button.HostRelease();
    }

    public static void Hold(Key key, float seconds)
    {
        Keyboard.current.HostPress(key);
        Host.Run(seconds);
        Keyboard.current.HostRelease(key);
    }

    public static void Press(Key key, float hold = 0.1f)
    {
        Hold(key, hold);
        Host.Run(0.1f);
    }

    /// <summary>Presses and releases a key, then waits out the hotkeys' shared half-second cooldown.</summary>
    public static void Tap(Key key)
    {
        Keyboard.current.HostPress(key);
        Host.Frame();
        Keyboard.current.HostRelease(key);
        Host.Frame();
        Host.Run(0.55f);
    }

    /// <summary>Keeps the aim on a point on the ground, as a player following it with the cursor does.</summary>
    public static void Aim(Vector3 target)
    {
        Singleton<RunManager>.Instance.Player.Aim.TestMode(target);
        Host.Run(0.05f);
    }

    /// <summary>Deals damage as the player's first spell would.</summary>
    public static void Hit(Player player, HitBox hitBox, float damage) =>
        hitBox.DoDamage(new DamageInfo { Delta = -damage, Source = player.Spells.Spells.First(s => s != null), HitBox = hitBox });

    public static void Interact(Player player, Interactible target)
    {
        player.transform.position = target.transform.position + Vector3.back;
        Host.Run(0.2f);
        Press(Key.E);
        Host.Run(0.5f);
    }

    /// <summary>A target dummy: an Entity with a HitBox on the enemies layer that stays where it is put.</summary>
    public static Entity Dummy(Vector3 position, float health = 500f) => GameScene.TestTarget<Entity>("Target Dummy", position, null, health);

    /// <summary>Buys a spell from the shop as a purchase does, after the shop's checks.</summary>
    public static OnCanInteractResult Buy(Player player, ComposedSpell prefab)
    {
        OnCanInteractResult result = prefab.ShopItem.CanPurchase(player.Interact, false);
        if (result.IsYes())
        {
            player.StartCoroutine(prefab.ShopItem.OnPurchase(player.Interact));
            Host.Run(0.1f);
        }
        return result;
    }

    /// <summary>Sells what is in the slot and buys the spell into it.</summary>
    public static T Equip<T>(GameScene scene, int slot) where T : Spell
    {
        Player player = scene.Player;
        if (player.Spells.Spells[slot] != null)
            player.StartCoroutine(Sell(player.Spells.Spells[slot]));
        Host.Run(0.1f);
        Buy(player, scene.SpellPrefab<T>().ComposedSpell);
        Host.Run(0.6f);
        return (T)player.Spells.Spells[slot].Spell;
    }

    /// <summary>Sells in the frame's update, as the sell bar does.</summary>
    static System.Collections.IEnumerator Sell(ComposedSpell spell)
    {
        yield return null;
        spell.ShopItem.Sell();
    }

    /// <summary>Takes a spell-upgrade reward for the spell and clicks the choice whose upgrade the test picks.</summary>
    public static string TakeUpgrade(GameScene scene, Spell spell, System.Func<SpellUpgrade, bool> pick, int seed, params SpellUpgrade[] offer)
    {
        Player player = scene.Player;
        var (upgrades, spells) = ShopItemManager.InitializeSpellUpgrades();
        if (offer.Length > 0) upgrades = offer.ToList();
        SpellUpgradeReward reward = ShopItemManager.InitializeSpellUpgrade(scene.SpellUpgradeTemplate, upgrades, new List<Spell> { spell }, scene.ShopItemManager.transform, new XRandom(seed));
        player.StartCoroutine(reward.GetComponent<ShopItem>().OnPurchase(player.Interact));
        Host.Run(0.3f);
        var buttons = scene.SpellUpgradeSelector.ButtonRoot.GetComponentsInChildren<SpellUpgradeSelectorButtonUI>();
        string shown = string.Join(" | ", buttons.Select(b => b.NameText.text));
        HostUI.Click((buttons.FirstOrDefault(b => pick(b.SpellUpgrade)) ?? buttons[0]).gameObject);
        Host.Run(0.3f);
        return shown;
    }

    /// <summary>When a spell upgrade asks which of the spell's upgrades to take, clicks the first and gives its name.</summary>
    public static string ChooseUpgrade(GameScene scene)
    {
        SpellUpgradeSelectorButtonUI[] upgrades = scene.SpellUpgradeSelector.ButtonRoot.GetComponentsInChildren<SpellUpgradeSelectorButtonUI>();
        if (!scene.SpellUpgradeSelector.GetComponent<CanvasGroup>().interactable || upgrades.Length == 0) return null;
        HostUI.Click(upgrades[0].gameObject);
        return upgrades[0].NameText.text;
    }

    /// <summary>A blessing as the shop holds it: the shop item's own object is what the player equips.</summary>
    public static Blessing SpeedBlessing()
    {
        GameObject go = GameScene.Object("Movement Speed");
        ShopItem item = go.AddComponent<ShopItem>();
        item.Icon = GameScene.BlankSprite();
        item.BaseCost = 60;
        MovementSpeedBlessing blessing = go.AddComponent<MovementSpeedBlessing>();
        blessing.Speed.Values = new[] { 1.2f, 1.4f };
        go.SetActive(true);
        return blessing;
    }

    /// <summary>Opens the debug page in the options, revealed as a developer does from the inspector (the options page away
    /// from hidden pages), and clicks one of its toggles.</summary>
    public static void DebugPage(GameScene scene, Toggle toggle)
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

    /// <summary>True when the straight way from a to b stays on the navmesh at a's height and nothing solid stands between.</summary>
    static bool ClearWay(Vector3 a, Vector3 b)
    {
        for (float t = 0f; t <= 1f; t += 0.1f)
            if (!NavMesh.SamplePosition(Vector3.Lerp(a, b, t), out NavMeshHit hit, 0.5f, NavMesh.AllAreas) || Mathf.Abs(hit.position.y - a.y) > 0.1f)
                return false;
        int solid = ~LayerMask.GetMask("Player", "PlayerDash", "Enemies", "Projectiles", "Pickups");
        return !Physics.Raycast(a + Vector3.up * 0.5f, (b - a).normalized, Vector3.Distance(a, b), solid, QueryTriggerInteraction.Ignore)
            && !Physics.Raycast(a + Vector3.up, (b - a).normalized, Vector3.Distance(a, b), solid, QueryTriggerInteraction.Ignore);
    }

    /// <summary>A point on open ground at distance from p, reached in a straight line.</summary>
    public static Vector3 GroundNear(Vector3 p, float distance) =>
        Enumerable.Range(0, 16).Select(i => p + Quaternion.Euler(0f, i * 22.5f, 0f) * Vector3.forward * distance).First(q => ClearWay(p, q));

    public static void Despawn(GameScene scene)
    {
        foreach (EnemyPool pool in scene.EnemyManager.EnemyPools) pool.DespawnAll();
        Host.Frame();
    }

    /// <summary>A boulder rolling at home from 6 units that hurts what it hits and leaves a burning step every unit.</summary>
    public static (GameObject boulder, Vector3 lane) RollBoulder(GameScene scene, Vector3 home)
    {
        Vector3 lane = GroundNear(home, 6f);
        GameObject boulder = GameScene.Object("Boulder");
        boulder.transform.position = lane + Vector3.up * 0.6f;
        boulder.AddComponent<SphereCollider>().radius = 0.5f;
        boulder.AddComponent<Rigidbody>().velocity = (home - lane).normalized * 6f;
        boulder.AddComponent<DamageCollision>().Amount = 12f;
        StepSpawner steps = boulder.AddComponent<StepSpawner>();
        steps.Prefab = scene.EnemyPrefab<StriderEnemy>().DamageTrailPrefab;
        steps.SourceTransform = boulder.transform;
        steps.Distance = 1f;
        boulder.SetActive(true);
        return (boulder, lane);
    }

    /// <summary>A gravity well scaled twice near home and a loose ball 7 units from it.</summary>
    public static (GameObject well, Vector3 wellAt, GameObject ball) GravityWellAndBall(Vector3 home)
    {
        Vector3 wellAt = GroundNear(home, 10f);
        GameObject well = GameScene.Object("Gravity Well");
        well.transform.position = wellAt;
        well.transform.localScale = Vector3.one * 2f;
        GravityWell gravity = well.AddComponent<GravityWell>();
        gravity.Strength = 20f;
        gravity.RadialStrength = AnimationCurve.Linear(0f, 1f, 1f, 0f);
        gravity.LayerMask = LayerMask.GetMask("Default");
        well.SetActive(true);
        GameObject ball = new GameObject("Loose Ball");
        ball.transform.position = wellAt + (home - wellAt).normalized * 7f + Vector3.up * 0.5f;
        ball.AddComponent<SphereCollider>().radius = 0.5f;
        ball.AddComponent<Rigidbody>();
        return (well, wellAt, ball);
    }

    public static void WalkInto(Player player, ExitInteractible exit)
    {
        player.transform.position = exit.ExitTrigger.transform.position;
        Host.Run(0.2f);
    }

    public static ExitInteractible Exit(GameScene scene, System.Func<LevelOption, bool> leadsTo) =>
        scene.LevelGenerator.GetComponentsInChildren<ExitInteractible>().First(e => e.Option != null && leadsTo(e.Option));

    /// <summary>Kills every enemy as the player's first spell would, until the encounter is cleared.</summary>
    public static void Clear(GameScene scene, EncounterLevel encounter)
    {
        Host.RunUntil(() =>
        {
            foreach (BaseEnemy enemy in scene.EnemyManager.Enemies.ToArray().Where(e => e.gameObject.activeSelf && e.Health.IsAlive))
                Hit(scene.Player, enemy.GetComponent<HitBox>(), enemy.Health.Max);
            return encounter.Cleared || !scene.Player.Health.IsAlive;
        }, 120f);
    }

    /// <summary>Walks from the current level to the section's boss level: into shops where offered, clearing encounters otherwise.</summary>
    public static Boss1Level ToBoss(GameScene scene)
    {
        RunManager run = scene.RunManager;
        while (run.CurrentLevel is not Boss1Level)
        {
            Xunit.Assert.True(scene.Player.Health.IsAlive, "The player died on the way to the boss.");
            if (run.CurrentLevel is EncounterLevel encounter)
            {
                Clear(scene, encounter);
                Host.RunUntil(() => scene.LevelGenerator.GetComponentsInChildren<ExitInteractible>().Any(e => e.Option != null), 10f);
            }
            ExitInteractible[] exits = scene.LevelGenerator.GetComponentsInChildren<ExitInteractible>().Where(e => e.Option != null).ToArray();
            // One encounter follows another in the same Level object, so the wait is for the next entry.
            bool entered = false;
            System.Action<Level> onEntered = l => entered = true;
            GlobalEvents.Instance.LevelEntered += onEntered;
            WalkInto(scene.Player, exits.FirstOrDefault(e => e.Option.Level is ShopLevel) ?? exits[0]);
            Host.RunUntil(() => entered && scene.Player.CanAct || !scene.Player.Health.IsAlive, 30f);
            GlobalEvents.Instance.LevelEntered -= onEntered;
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

    static string Offers(ArenaMode arena, GameScene scene) =>
        string.Join(", ", arena.Buttons.Select(b => b.gameObject.activeSelf ? scene.ShopItemManager.Items.First(i => i.Icon == b.GetComponentsInChildren<Image>()[0].sprite).name : "-"));

    /// <summary>
    /// Plays the arena as a player would until done: every half second the player steps up to the nearest
    /// enemy (where it stands, on the ground) and kills it, staying for its coins (the experience); a level-up's offer is clicked. Returns
    /// what happened, a line per level-up and per newly seen enemy type.
    /// </summary>
    public static List<string> Survive(GameScene scene, System.Func<bool> done, float maxSeconds, int pick = 0)
    {
        ArenaMode arena = scene.Arena;
        Player player = scene.Player;
        var events = new List<string>();
        var seen = new HashSet<string>();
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
                    player.transform.position = target.transform.position;
                    Hit(player, target.GetComponent<HitBox>(), target.Health.Max);
                }
            }
            return done();
        }, maxSeconds);
        return events;
    }
}
