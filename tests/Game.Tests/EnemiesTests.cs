/*
 * Exercises enemies, their projectiles and hazards inside a freshly built GameScene. The
 * constructor bakes a navmesh over the floor, activates the run's difficulty and respawns the
 * player, then runs 2.5 s of host time so the player is standing before home is recorded. Tests
 * spawn enemies through the EnemyManager near home. They damage them through their HitBox, and
 * they find a pool by matching its prefab. Coin drops are measured as the fall in the inactive
 * counts of the two currency pools. Damage to the player is caught by subscribing to
 * Health.Modified only while HurtBy runs.
 */
using System.Linq;
using Unity.AI.Navigation;
using UnityEngine;
using Xunit;

/// <summary>On the floor with a navmesh baked over it; the worm, which roams between spawn points, gets a generated level, where the player stands.</summary>
public class EnemiesTests : WorldTest
{
    readonly GameScene scene;
    readonly Player player;
    /// <summary>
    /// Not readonly: the worm tests move it to a generated level's entry point so later spawns land
    /// on that level's navmesh.
    /// </summary>
    Vector3 home;

    public EnemiesTests()
    {
        scene = GameScene.Build();
        // Enemies move over the navmesh, so the floor is baked before any test spawns one.
        scene.Floor.gameObject.AddComponent<NavMeshSurface>().BuildNavMesh();
        player = scene.Player;
        scene.RunManager.Difficulty.Activate();
        // Respawn is a coroutine; the Host.Run below advances simulated time far enough for it to
        // finish and put the player in place.
        player.StartCoroutine(player.Respawn(Vector3.zero));
        Host.Run(2.5f);
        home = player.transform.position;
    }

    /// <summary>
    /// Play.GroundNear picks a ground point the given distance from home. The cast throws
    /// InvalidCastException if the manager hands back an enemy of another type.
    /// </summary>
    T Spawn<T>(float distance) where T : BaseEnemy => (T)scene.EnemyManager.SpawnEnemy(scene.EnemyPrefab<T>(), Play.GroundNear(home, distance));

    /// <summary>
    /// First throws InvalidOperationException when no pool holds this prefab, which fails the test
    /// at the lookup instead of later.
    /// </summary>
    EnemyPool PoolOf<T>() where T : BaseEnemy => scene.EnemyManager.EnemyPools.First(p => p.Prefab == scene.EnemyPrefab<T>());

    /// <summary>
    /// Damage is a negative Delta sent through the target's HitBox, the same path real hits take.
    /// The target must carry a HitBox component.
    /// </summary>
    static void Hit(Component target, float amount)
    {
        HitBox hitBox = target.GetComponent<HitBox>();
        hitBox.DoDamage(new DamageInfo { Delta = -amount, HitBox = hitBox, Position = target.transform.position });
    }

    /// <summary>
    /// A dropped coin is taken out of a pool, so coins dropped equals the count before minus the
    /// count after; a drop of four shows as a fall of 4.
    /// </summary>
    int CoinsLeftInPools() => scene.PickupManager.SmallCurrencyPool.Inactive.Count + scene.PickupManager.BigCurrencyPool.Inactive.Count;

    /// <summary>Runs until the player is hurt and gives the source of that damage.</summary>
    IDamageSource HurtBy(float seconds)
    {
        IDamageSource source = null;
        // Heals (Delta >= 0) are ignored, and ??= keeps only the first damaging source even if
        // more hits land before the wait ends.
        System.Action<Health, DamageInfo> hurt = (h, d) => { if (d.Delta < 0) source ??= d.Source; };
        player.Health.Modified += hurt;
        Host.RunUntil(() => source != null, seconds);
        // Unsubscribing keeps the handler from outliving the call and catching damage meant for a
        // later HurtBy. On timeout the method returns null.
        player.Health.Modified -= hurt;
        return source;
    }

    [Fact]
    public void AnEnemySpawnsFromItsPoolAtThePoolsHealthTimesTheDifficultyAndTargetsThePlayer()
    {
        EnemyPool pool = PoolOf<ChaserEnemy>();
        ChaserEnemy chaser = Spawn<ChaserEnemy>(7f);
        // 30 is the pool's health on the starting difficulty; the chaser's Amount matches it
        // because its multiplier leaves it unchanged.
        Assert.Equal(30f, pool.MaxHealth);
        Assert.Equal(30f, chaser.Health.Amount);
        Assert.Same(player.transform, chaser.Target);
        Assert.Contains(chaser, scene.EnemyManager.Enemies);
        Assert.DoesNotContain(chaser, pool.Inactive);

        // Despawning moves the chaser from the manager's live list back into the pool's inactive
        // set, which lets the next spawn reuse it.
        pool.Despawn(chaser);
        Assert.DoesNotContain(chaser, scene.EnemyManager.Enemies);
        Assert.Contains(chaser, pool.Inactive);
        scene.RunManager.Difficulty = scene.Difficulties[2];
        BaseEnemy again = scene.EnemyManager.SpawnEnemy(scene.EnemyPrefab<ChaserEnemy>(), home + Vector3.forward * 7f);
        // Same instance: the pool hands back the despawned chaser rather than building a new one.
        Assert.Same(chaser, again);
        // On Difficulties[2] the pool's 30 becomes 45 (30 × 1.5), and both Amount and Max are
        // reset, so a reused enemy keeps no health from its earlier life.
        Assert.Equal(45f, again.Health.Amount);
        Assert.Equal(45f, again.Health.Max);
    }

    [Fact]
    public void TheChaserClosesInToHitAndTheShootersBulletsHurtThePlayer()
    {
        ChaserEnemy chaser = Spawn<ChaserEnemy>(7f);
        // Melee damage comes from a DamageSphere whose DamageParent is the chaser, so a source
        // match needs that parent check and not the chaser itself.
        Assert.True(HurtBy(6f) is DamageSphere melee && melee.DamageParent == (IDamageSource)chaser);
        Assert.True(Vector3.Distance(chaser.transform.position, player.transform.position) < 3f);
        Play.Despawn(scene);

        // Waits for the invulnerability left by the melee hit to lapse, so the bullet's damage can
        // show in the health drop measured next.
        Host.RunUntil(() => !player.Health.Invulnerable, 2f);
        float before = player.Health.Amount;
        Spawn<ShooterEnemy>(9f);
        Assert.IsType<FastProjectile>(HurtBy(5f));
        // Exactly 20 below the value read after invulnerability ended, so only one bullet has hit
        // by then.
        Assert.Equal(before - 20f, player.Health.Amount);
    }

    [Fact]
    public void TheExploderSwellsBeforeItExplodesAndItsExplosionHurtsThePlayer()
    {
        ExploderEnemy exploder = Spawn<ExploderEnemy>(6f);
        // The exploder ends its own life without being hit; the test waits for health to report
        // dead before watching the swell.
        Host.RunUntil(() => !exploder.Health.IsAlive, 6f);
        float swell = 1f;
        // Records the largest y-scale of SwellRoot until the object deactivates; starting at 1
        // means no swell leaves the assertion failing.
        Host.RunUntil(() => { swell = Mathf.Max(swell, exploder.SwellRoot.localScale.y); return !exploder.gameObject.activeSelf; }, 2f);
        Assert.True(swell > 1.2f);
        // The explosion's damage may arrive after the object has deactivated, so it is caught in a
        // short window of its own.
        IDamageSource source = HurtBy(0.5f);
        Assert.True(source is DamageSphere explosion && explosion.DamageParent == (IDamageSource)exploder);
        Assert.Contains(exploder, PoolOf<ExploderEnemy>().Inactive);
    }

    [Fact]
    public void WormSegmentsFollowTheHeadHurtOnContactAndBreakApartIntoCoins()
    {
        // Entering level 1 generates a level; home becomes the player's spot there so the worm
        // spawns on that level's ground.
        home = Play.EnterLevel(scene, 1).transform.position;
        WormEnemy worm = Spawn<WormEnemy>(6f);
        Host.Run(2f);
        WormSegment[] segments = worm.GetComponent<SegmentedWorm>().Segments;
        Assert.Equal(6, segments.Length);
        // Each of the five links between neighbouring segments must stay between 0.4 and 1.6
        // units, so the body trails the head.
        Assert.All(Enumerable.Range(1, 5), i => Assert.InRange(Vector3.Distance(segments[i].Position, segments[i - 1].Position), 0.4f, 1.6f));

        Host.RunUntil(() => !player.Health.Invulnerable, 2f);
        worm.transform.position = player.transform.position;
        // On contact the worm itself is the damage source, unlike the chaser and exploder whose
        // hits come from a DamageSphere.
        Assert.Same(worm, HurtBy(0.5f));

        // Keeps the player from collecting the dropped coins, so every coin taken from a pool
        // stays counted in the difference below.
        player.GetComponent<PickupAction>().enabled = false;
        int coins = CoinsLeftInPools();
        // Segments 1 to 4 are hit for 100 each and the worm survives; only the hit on segment 5
        // kills it, and five coins are expected.
        foreach (WormSegment segment in segments.Skip(1).Take(4)) Hit(segment, 100f);
        Assert.True(worm.Health.IsAlive);
        Hit(segments[5], 100f);
        Assert.False(worm.Health.IsAlive);
        Host.Run(0.5f);
        Assert.Equal(5, coins - CoinsLeftInPools());
        Assert.Contains(worm, PoolOf<WormEnemy>().Inactive);
    }

    // E1
    [Fact]
    public void OnHardAWormsSegmentsCarryTheDifficultysHealthMultiplier()
    {
        home = Play.EnterLevel(scene, 1).transform.position;
        scene.RunManager.Difficulty = scene.Difficulties[2];
        WormEnemy worm = Spawn<WormEnemy>(6f);
        Host.Run(1f);
        float before = worm.Health.Amount;
        // A segment hit lowers the worm's shared Health by exactly the damage, 1 here, and on Hard
        // the Max is 150.
        Hit(worm.GetComponent<SegmentedWorm>().Segments[1], 1f);
        Assert.Equal((before - 1f, 150f), (worm.Health.Amount, worm.Health.Max));
    }

    [Fact]
    public void ShootRegularSpreadsItsBulletsWithinItsInaccuracy()
    {
        TestEnemy enemy = Spawn<TestEnemy>(8f);
        Vector3 toPlayer = Vector3Utils.FlatY(player.transform.position - enemy.transform.position);
        // Without an inaccuracy argument, all 10 shots must fly within 0.1 degrees of the
        // flattened line to the player.
        float[] straight = Enumerable.Range(0, 10).Select(i => Vector3.Angle(enemy.ShootRegular(player.transform.position).Forward, toPlayer)).ToArray();
        float[] spread = Enumerable.Range(0, 20).Select(i => Vector3.Angle(enemy.ShootRegular(player.transform.position, 25f).Forward, toPlayer)).ToArray();
        Assert.All(straight, a => Assert.True(a < 0.1f));
        Assert.All(spread, a => Assert.True(a <= 25.1f));
        // Spread is random; requiring at least one of 20 shots beyond 5 degrees shows the
        // inaccuracy is applied and not ignored.
        Assert.True(spread.Max() > 5f);

        // Three shots in a cone of 30 degrees fly at 30 to either side and straight.
        int shot = scene.ProjectileManager.Projectiles.Count;
        // Only projectiles created after this call are read, by skipping the count taken just
        // before it.
        enemy.ShootRegularCone(toPlayer.normalized, 3, 30f);
        float[] cone = scene.ProjectileManager.Projectiles.Skip(shot).Select(p => Mathf.Round(Vector3.Angle(toPlayer, p.Forward))).OrderBy(a => a).ToArray();
        // Rounded and sorted angles from the flat aim: the middle shot at 0 and the two outer ones
        // at 30 each.
        Assert.Equal(new[] { 0f, 30f, 30f }, cone);

        // The legacy enemy's volley of three spreads to its full 35 degrees on either side.
        Enemy legacy = Object.Instantiate(scene.LegacyEnemy, Play.GroundNear(home, 6f), Quaternion.identity);
        // Waits until the legacy enemy has a target and no projectiles remain, so the volley read
        // next is only its own.
        Host.RunUntil(() => legacy.Target != null && scene.ProjectileManager.Projectiles.Count == 0, 5f);
        legacy.StartCoroutine(legacy.GetComponent<ShootBehaviour>().Behave());
        Host.RunUntil(() => scene.ProjectileManager.Projectiles.Count > 0, 2f);
        Vector3[] volley = scene.ProjectileManager.Projectiles.Select(p => p.Forward).ToArray();
        // The widest angle between any two shots of the volley is 70, i.e. 35 to either side of
        // the centre.
        Assert.Equal(70f, Mathf.Round(volley.Max(a => volley.Max(b => Vector3.Angle(a, b)))));
    }

    [Fact]
    public void EnemyBulletsHurtWhatTheyHitAndDieAtWallsAndAtTheEndOfTheirLifespan()
    {
        GameObject block = new GameObject("Wall") { layer = LayerMask.NameToLayer("Walls") };
        block.AddComponent<BoxCollider>().size = new Vector3(1f, 3f, 6f);
        // The box is 1 wide centred at x = 10.5, so its near face is at x = 10, the point the
        // wall-bound bullet should stop at.
        block.transform.position = home + new Vector3(10.5f, 1.5f, 0f);
        Vector3 from = home + Vector3.up;
        Vector3 wall = home + new Vector3(10f, 1f, 0f);
        Vector3 direction = Vector3.right;
        ProjectileManager bullets = scene.ProjectileManager;
        // Starts 1.5 right of from and flies right at 12 units/s, so it covers 8.5 units to the
        // wall in about 0.71 s.
        FastProjectile atWall = bullets.Create(from + direction * 1.5f, direction * 12f, 10f, 10f);
        // Flies straight up into open air and hits nothing; its third argument, 0.5, matches the
        // age window 0.5 to 0.6 it is expected to end at.
        FastProjectile open = bullets.Create(from + Vector3.up * 5f, Vector3.up * 12f, 0.5f, 10f);
        Vector3 side = home + new Vector3(0f, 1f, 4f);
        // Starts 4 units to the side and aims at from, the point 1 above home, so at 12 units/s it
        // reaches the player in about 0.33 s, under the 0.5 checked.
        FastProjectile atPlayer = bullets.Create(side, (from - side).normalized * 12f, 2f, 10f);
        float health = player.Health.Amount;
        Host.RunUntil(() => bullets.Projectiles.Count == 0, 3f);
        Assert.True(Vector3.Distance(atWall.Position, wall) < 1f);
        Assert.InRange(open.Age, 0.5f, 0.6f);
        Assert.True(atPlayer.Age < 0.5f);
        // Only atPlayer is aimed at the player, and its hit alone takes 10 from health.
        Assert.Equal(health - 10f, player.Health.Amount);
    }

    [Fact]
    public void AKilledEnemyDropsCoinsForItsHealthWhereItDiedOnceAndGoesBackToItsPool()
    {
        StriderEnemy strider = Spawn<StriderEnemy>(9f);
        Vector3 died = strider.transform.position;
        int coins = CoinsLeftInPools();
        // 500 damage is far beyond the strider's health, so the kill happens inside this single
        // call.
        Hit(strider, 500f);
        Assert.Equal(4, coins - CoinsLeftInPools());
        // Every coin starts one unit above the death point, within 0.1.
        Assert.All(Object.FindObjectsOfType<CurrencyPickup>(), c => Assert.True(Vector3.Distance(c.transform.position, died + Vector3.up) < 0.1f));
        Assert.Contains(strider, PoolOf<StriderEnemy>().Inactive);
        Assert.DoesNotContain(strider, scene.EnemyManager.Enemies);
        Host.Run(2f);
        // After 2 s each coin has come to rest, speed under 0.1, within 2 units of the death
        // point.
        Assert.All(Object.FindObjectsOfType<CurrencyPickup>(), c => Assert.True(c.Rigidbody.velocity.magnitude < 0.1f && Vector3.Distance(c.transform.position, died) < 2f));
        // Damaging the already dead strider must drop nothing more, so the count stays at 4: coins
        // drop once per death.
        strider.Health.Modify(new DamageInfo { Delta = -5f });
        Assert.Equal(4, coins - CoinsLeftInPools());

        // On Hard the enemy has half again the health but drops the same coins.
        scene.RunManager.Difficulty = scene.Difficulties[2];
        BaseEnemy hard = Spawn<StriderEnemy>(9f);
        // Max 120 on Hard is half again its base, yet the coin count stays 4, so the drop does not
        // scale with the multiplier.
        Assert.Equal(120f, hard.Health.Max);
        coins = CoinsLeftInPools();
        Hit(hard, 500f);
        Assert.Equal(4, coins - CoinsLeftInPools());

        // A meteor wizard killed while hidden in its teleport comes back from its pool visible.
        MeteorWizardEnemy wizard = Spawn<MeteorWizardEnemy>(9f);
        // The sprite is disabled while the wizard hides in its teleport; killing it in that state
        // is what this part checks.
        Host.RunUntil(() => !wizard.SpriteRenderer.enabled, 2f);
        Hit(wizard, 500f);
        Assert.Same(wizard, Spawn<MeteorWizardEnemy>(9f));
        // One frame lets the reused wizard re-enable its sprite after the pool hands it back.
        Host.Frame();
        Assert.True(wizard.SpriteRenderer.enabled);
    }

    [Fact]
    public void TheLegacyEnemyFindsThePlayerChasesIsStunnedAndIsDestroyedForCoins()
    {
        // Instantiated directly, not through the EnemyManager, so it finds its target on its own.
        Enemy legacy = Object.Instantiate(scene.LegacyEnemy, Play.GroundNear(home, 9f), Quaternion.identity);
        Host.RunUntil(() => legacy.Target != null, 2f);
        Assert.Same(player.transform, legacy.Target);
        // The chase coroutine is started by hand with the found target.
        legacy.StartCoroutine(legacy.GetComponent<ChaserBehaviour>().Behave(legacy.Target));
        Host.Run(2f);
        Assert.True(Vector3.Distance(legacy.transform.position, player.transform.position) < 5f);

        HitBox hitBox = legacy.GetComponent<HitBox>();
        hitBox.DoDamage(new DamageInfo { Delta = -5f, ShouldStun = true, HitBox = hitBox });
        Assert.Equal(EntityState.Stunned, legacy.State);
        // 0.6 s is enough for the stun to wear off.
        Host.Run(0.6f);
        Assert.NotEqual(EntityState.Stunned, legacy.State);

        int coins = CoinsLeftInPools();
        Hit(legacy, 100f);
        Host.Frame();
        Assert.Equal(2, coins - CoinsLeftInPools());
        // Unity's overloaded == reports a destroyed object as null, and the destroy takes effect
        // at the end of the frame run above.
        Assert.True(legacy == null);
    }

    [Fact]
    public void HazardsHurtOnCollisionLeaveStepsPullWithinTheirScaledRadiusAndStopBullets()
    {
        float health = player.Health.Amount;
        var (boulder, lane) = Play.RollBoulder(scene, home);
        Host.Run(1.2f);
        Assert.Equal(health - 12f, player.Health.Amount);
        // Whole units the boulder has travelled from the lane start raised 0.6, e.g. 7.8 units
        // gives 7.
        int rolled = (int)Vector3.Distance(boulder.transform.position, lane + Vector3.up * 0.6f);
        // Roughly one GroundEffect per unit rolled: 6 or 7 are accepted when rolled is 7.
        Assert.InRange(Object.FindObjectsOfType<GroundEffect>().Length, rolled - 1, rolled);
        Object.Destroy(boulder);

        var (well, wellAt, ball) = Play.GravityWellAndBall(home);
        Host.Run(1f);
        // Compares flattened positions, so only the horizontal pull toward the well counts.
        Assert.True(Vector3.Distance(Vector3Utils.FlatY(ball.transform.position), Vector3Utils.FlatY(wellAt)) < 5f);

        GameObject shield = GameScene.Object("Bullet Shield");
        shield.transform.position = home + Vector3.up;
        DamageSphere sphere = shield.AddComponent<DamageSphere>();
        sphere.Radius = 2f;
        sphere.DestroysProjectiles = true;
        // A LayerMask of 0 selects no physics layers.
        sphere.LayerMask = 0;
        shield.SetActive(true);
        FastProjectile bullet = scene.ProjectileManager.Create(home + Vector3.up + Vector3.right * 6f, Vector3.left * 12f, 2f, 10f);
        Host.RunUntil(() => !scene.ProjectileManager.Projectiles.Contains(bullet), 2f);
        // The bullet starts 6 away and moves 12 units/s toward the centre; it must be removed
        // between 2 and 3 away, at the sphere's radius plus at most one step of travel.
        Assert.InRange(Vector3.Distance(bullet.Position, home + Vector3.up), 2f, 3f);
    }
}
