/*
 * Tests for the player in a scene from GameScene.Build. Before each test the player is respawned
 * at the origin under the activated difficulty, and 2.5 seconds are run. The tests drive the
 * player through the host's keyboard, mouse and gamepad calls, and through short-lived damage
 * triggers dropped on it. They then check health, position, currency, pickups, status effects and
 * the input scheme.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

public class PlayerTests : WorldTest
{
    readonly GameScene scene;
    readonly Player player;

    /// <summary>
    /// xUnit makes a new instance for each Fact, so every test gets its own scene. After the 2.5 s
    /// run the first test expects CanAct to be true.
    /// </summary>
    public PlayerTests()
    {
        scene = GameScene.Build();
        player = scene.Player;
        scene.RunManager.Difficulty.Activate();
        player.StartCoroutine(player.Respawn(Vector3.zero));
        Host.Run(2.5f);
    }

    /// <summary>
    /// Puts a trigger sphere one unit above the player, runs a tenth of a second so it can hit,
    /// then deactivates it so it cannot hit again later. Callers use only its effect; the returned
    /// trap is already inactive.
    /// </summary>
    DamageTrigger Trap(float amount, DamageType type)
    {
        GameObject go = GameScene.Object("Trap");
        go.AddComponent<SphereCollider>().isTrigger = true;
        DamageTrigger trap = go.AddComponent<DamageTrigger>();
        trap.Amount = amount;
        trap.DamageType = type;
        go.transform.position = player.transform.position + Vector3.up;
        go.SetActive(true);
        Host.Run(0.1f);
        go.SetActive(false);
        return trap;
    }

    [Fact]
    public void ThePlayerSpawnsWalksWhereTheKeysSayAndAimsAtTheMouse()
    {
        Assert.True(player.CanAct);
        Keyboard.current.HostPress(Key.D);
        Host.Run(0.5f);
        Keyboard.current.HostRelease(Key.D);
        // Holding D for 0.5 s moves along +x. The range means a speed of about 5 to 10 units a
        // second: 0.5 × 5 = 2.5 and 0.5 × 10 = 5.
        Assert.InRange(player.transform.position.x, 2.5f, 5f);
        Assert.Equal(Vector3.right, player.Movement.LastMove);
        // A cursor near the top centre of the screen aims along world +z, so screen-up maps to
        // forward on the ground here.
        Mouse.current.HostMove(new Vector2(Screen.width * 0.5f, Screen.height * 0.95f));
        Host.Run(0.1f);
        Assert.True(player.Aim.AimDirection.z > 0.9f);
    }

    [Fact]
    public void DamageIsRefusedWhileInvulnerableAPitReturnsToSafeGroundAndDeathComesOnce()
    {
        int died = 0;
        player.Health.Died += (h, d) => died++;
        Trap(10, DamageType.Physical);
        // The second trap comes right after the first and is refused, so only 10 is lost in total.
        Trap(10, DamageType.Physical);
        Assert.Equal(player.Health.Max - 10, player.Health.Amount);

        // The 1.5 s lets the invulnerability from the hit run out before the pit damage is dealt.
        Host.Run(1.5f);
        Vector3 safe = player.transform.position;
        // At x = 40 the player is off the safe spot; the pit damage has to bring it back within 2
        // units of where it stood.
        player.transform.position = new Vector3(40f, 0f, 0f);
        Trap(5, DamageType.Pit);
        Assert.True(Vector3.Distance(safe, player.transform.position) < 2f);

        Host.Run(1.5f);
        Trap(999, DamageType.Physical);
        // A hit after death must not raise Died a second time, which is why the count is exactly
        // 1.
        player.Health.Modify(new DamageInfo { Delta = -5 });
        Assert.Equal(1, died);
        Assert.False(player.gameObject.activeSelf);

        // Brought back at another spot, the player stands there and its handlers run once per hit.
        Vector3 spot = safe + new Vector3(6f, 0f, 6f);
        player.Health.Amount = player.Health.Max;
        // The coroutine runs on RunManager because the player's own GameObject is inactive after
        // death, and Unity cannot start coroutines on an inactive object.
        scene.RunManager.StartCoroutine(player.Respawn(spot));
        Host.Run(2.5f);
        // FlatY compares only the horizontal position, so the height at which the respawn places
        // the player does not matter.
        Assert.True(Vector3.Distance(Vector3Utils.FlatY(spot), Vector3Utils.FlatY(player.transform.position)) < 0.5f);
        int changed = 0;
        player.SomethingChanged += () => changed++;
        player.Health.Modify(new DamageInfo { Delta = -5 });
        Assert.Equal((1, player.Health.Max - 5), (changed, player.Health.Amount));
    }

    [Fact]
    public void OnALevelThePitsAreOpenAndWalkingOffAnEdgeRightAfterAHitCostsPitDamageAndPutsThePlayerBack()
    {
        PathLevelGenerator generator = scene.LevelGenerator;
        generator.Generate(1);
        Host.Frame();
        Matrix4x4 matrix = generator.GetMatrix();
        // The matrix maps a tile's grid (x, height, y) to world space. A ray from 5 units above
        // each pit tile, 20 units down on the Ground layer, must find nothing solid.
        PathTile[] tiles = generator.Tiles.Cast<PathTile>().ToArray();
        Assert.All(tiles.Where(t => t.Type == PathTileType.Pit), t =>
            Assert.False(Physics.Raycast(matrix.MultiplyPoint3x4(new Vector3(t.Position.x, 5f, t.Position.y)), Vector3.down, 20f, LayerMask.GetMask("Ground"), QueryTriggerInteraction.Ignore)));

        // A ground tile with a pit on its -y side, which lies down and to the right on screen.
        PathTile edge = tiles.First(t => t.Type == PathTileType.Ground && generator.Get(t.Position + Vector2Int.down)?.Type == PathTileType.Pit);
        Vector3 start = matrix.MultiplyPoint3x4(new Vector3(edge.Position.x, edge.Height, edge.Position.y));
        player.transform.position = start;
        // The wait lets earlier invulnerability end, so the trap's hit lands. The pit damage must
        // then land during the invulnerability that follows that hit.
        Host.Run(1.5f);
        Trap(10, DamageType.Physical);
        float health = player.Health.Amount;
        // D and S together walk diagonally, toward the pit on the tile's -y side. The run stops as
        // soon as health drops, or after 3 s.
        Keyboard.current.HostPress(Key.D);
        Keyboard.current.HostPress(Key.S);
        Host.RunUntil(() => player.Health.Amount < health, 3f);
        Keyboard.current.HostRelease(Key.D);
        Keyboard.current.HostRelease(Key.S);
        Host.Run(1f);
        DamageTrigger pit = generator.GetComponentInChildren<DamageTrigger>();
        // Health ends exactly one pit hit below the post-trap value, and the damage comes from the
        // generator's pit trigger.
        Assert.Equal((DamageType.Pit, health - pit.Amount), (pit.DamageType, player.Health.Amount));
        Assert.True(Vector3.Distance(start, player.transform.position) < 3f);
    }

    [Fact]
    public void CoinsAreCollectedUpToTheCapAndAHeartHeals()
    {
        player.Stats.MaxCurrencyStat.BaseValue = 50;
        Trap(20, DamageType.Physical);
        // 400 coins are spawned, but only 50 fit under the cap.
        scene.PickupManager.SpawnCurrency(400, player.transform.position + Vector3.right);
        scene.PickupManager.HealthPickupPool.Spawn(player.transform.position + Vector3.left, Quaternion.identity);
        Host.Run(3f);
        Assert.Equal(50, player.Currency.Amount);
        // The heart heals 15: Max − 20 from the trap + 15 = Max − 5.
        Assert.Equal(player.Health.Max - 5, player.Health.Amount);

        // A pickup taken back to its pool while blinking shows again when spawned anew.
        Pickup heart = scene.PickupManager.HealthPickupPool.Spawn(player.transform.position + Vector3.left * 20f, Quaternion.identity);
        // Spawned 20 units away so the player does not collect it. The test waits for a blink to
        // turn the renderer off.
        Host.RunUntil(() => !heart.Renderer.enabled, 5f);
        heart.Pool.Despawn(heart);
        // The pool hands back the same instance, and spawning it again turns its renderer back on.
        Assert.Same(heart, scene.PickupManager.HealthPickupPool.Spawn(player.transform.position + Vector3.left * 20f, Quaternion.identity));
        Assert.True(heart.Renderer.enabled);
    }

    [Fact]
    public void HealthRoundsAwayFromZeroAndClamps()
    {
        Health health = player.Health;
        health.Amount = 50;
        // 2.2 damage rounds away from zero to 3, so 50 becomes 47. A 1.1 heal becomes 2, so 47
        // becomes 49. 500 clamps at Max.
        health.Modify(new DamageInfo { Delta = -2.2f });
        Assert.Equal(47, health.Amount);
        health.Modify(new DamageInfo { Delta = 1.1f });
        Assert.Equal(49, health.Amount);
        health.Modify(new DamageInfo { Delta = 500 });
        Assert.Equal(health.Max, health.Amount);
    }

    [Fact]
    public void InvulnerabilityTokensBlockDamageUntilRemovedOrDestroyed()
    {
        Host.Run(1.5f);
        Health health = player.Health;
        float start = health.Amount;
        var token = new GameObject("Token");
        // Two tokens block damage at once. The first is removed by hand, and the second stops
        // counting once its GameObject is destroyed. Only the last −5 lands.
        health.AddInvulnerableToken(scene.GameManager);
        health.AddInvulnerableToken(token);
        health.Modify(new DamageInfo { Delta = -5 });
        health.Modify(new DamageInfo { Delta = 3 });
        health.RemoveInvulnerableToken(scene.GameManager);
        Object.DestroyImmediate(token);
        health.Modify(new DamageInfo { Delta = -5 });
        Assert.Equal(start - 5, health.Amount);
    }

    [Fact]
    public void ABleedTicksThenExpiresAndTakesItsOverlayWithIt()
    {
        Host.Run(1.5f);
        float start = player.Health.Amount;
        FlashSprite flash = player.GetComponent<FlashSprite>();
        var bleed = new BleedStatusEffect { Duration = 2.5f, Interval = 1.2f, Damage = 2 };
        // Applying the bleed adds one overlay colour modifier. By the end of the 2.5 s duration it
        // has dealt three ticks of 2, then both the effect and the modifier are gone.
        bleed.Apply(player);
        Assert.Single(flash.OverlayColor.Modifiers);
        Host.Run(3f);
        Assert.Equal(start - 6, player.Health.Amount);
        Assert.Equal(0, player.StatusEffects.Count);
        Assert.Empty(flash.OverlayColor.Modifiers);
    }

    [Fact]
    public void TheSchemeFollowsTheDeviceUsedAndRebindingsSurviveARestart()
    {
        InputManager input = scene.InputManager;
        // Pressing a button on a newly connected gamepad switches the scheme to twin-stick and the
        // mode to Controller. A later keyboard key switches the mode back.
        Gamepad pad = Gamepad.HostConnect();
        pad.buttonSouth.HostPress();
        Host.Run(0.1f);
        Assert.Equal(InputManager.ControllerTwinStick, input.CurrentControlScheme);
        Assert.Equal(InputMode.Controller, input.InputMode);
        pad.buttonSouth.HostRelease();
        Keyboard.current.HostPress(Key.E);
        Host.Run(0.1f);
        Keyboard.current.HostRelease(Key.E);
        Assert.Equal(InputMode.KeyboardAndMouse, input.InputMode);
        // The lockout disables the Default map for one second. 1.1 s later it is enabled again.
        input.LockoutInput(1f);
        Assert.False(input.Actions.Default.enabled);
        Host.Run(1.1f);
        Assert.True(input.Actions.Default.enabled);

        // Interact is rebound to F for the keyboard-and-mouse group and saved. After Host.Reset, a
        // newly built scene must load that binding, so pressing F presses Interact.
        input.Actions.Default.Interact.ApplyBindingOverride("<Keyboard>/f", InputManager.KeyboardAndMouse);
        input.Save();
        Host.Run(1.5f);
        Host.Reset();
        GameScene again = GameScene.Build();
        Keyboard.current.HostPress(Key.F);
        Host.Run(0.1f);
        Assert.True(again.InputManager.Actions.Default.Interact.IsPressed());

        // Disabled and enabled again, the manager hands out live actions with the saved bindings.
        again.InputManager.enabled = false;
        // Re-enabling the manager must leave the UI map enabled and keep the F binding.
        again.InputManager.enabled = true;
        Host.Run(0.1f);
        Assert.True(again.InputManager.Actions.UI.enabled && again.InputManager.Actions.Default.Interact.IsPressed());
    }
}
