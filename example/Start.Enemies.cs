// The enemies' part of the run from the start: in a generated level with the player in it, spawns each
// enemy kind through EnemyManager.SpawnEnemy as a level's wave does and watches it act, kills it for its
// coins and its return to the pool, fires enemy bullets at a wall and into the open, and runs the legacy
// enemy's behaviours and the hazards prefabs carry.
using System.Linq;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.VFX.Utility;

public static class EnemiesStart
{
    /// <summary>True when the straight way from a to b stays on the navmesh at a's height and nothing solid stands between.</summary>
    public static bool Clear(Vector3 a, Vector3 b)
    {
        for (float t = 0f; t <= 1f; t += 0.1f)
            if (!NavMesh.SamplePosition(Vector3.Lerp(a, b, t), out NavMeshHit hit, 0.5f, NavMesh.AllAreas) || Mathf.Abs(hit.position.y - a.y) > 0.1f)
                return false;
        int solid = ~LayerMask.GetMask("Player", "PlayerDash", "Enemies", "Projectiles", "Pickups");
        return !Physics.Raycast(a + Vector3.up * 0.5f, (b - a).normalized, Vector3.Distance(a, b), solid, QueryTriggerInteraction.Ignore)
            && !Physics.Raycast(a + Vector3.up, (b - a).normalized, Vector3.Distance(a, b), solid, QueryTriggerInteraction.Ignore);
    }

    /// <summary>Directions (of 16) in which open ground reaches distance from p.</summary>
    static int Openness(Vector3 p, float distance) =>
        Enumerable.Range(0, 16).Count(i => Clear(p, p + Quaternion.Euler(0f, i * 22.5f, 0f) * Vector3.forward * distance));

    /// <summary>A point on open ground at distance from p, reached in a straight line.</summary>
    public static Vector3 GroundNear(Vector3 p, float distance) =>
        Enumerable.Range(0, 16).Select(i => p + Quaternion.Euler(0f, i * 22.5f, 0f) * Vector3.forward * distance).First(q => Clear(p, q));

    /// <summary>Generates the level and brings the player back, healed, on its most open spawn point.</summary>
    public static Player EnterLevel(GameScene scene, int seed)
    {
        scene.LevelGenerator.Generate(seed);
        Host.Frame();
        Vector3 spot = scene.LevelGenerator.SpawnPoints.Select(sp => sp.transform.position).OrderByDescending(p => Openness(p, 10f)).First();
        Player player = scene.Player;
        scene.RunManager.Difficulty.Activate();
        player.Health.Amount = player.Health.Max;
        player.gameObject.SetActive(true);
        player.transform.position = spot;
        player.StartCoroutine(player.Respawn(spot));
        Host.Run(2.5f);
        return player;
    }

    public static void Despawn(GameScene scene)
    {
        foreach (EnemyPool pool in scene.EnemyManager.EnemyPools) pool.DespawnAll();
        Host.Frame();
    }

    /// <summary>Currency dropped so far: what the player holds and the coins on the ground.</summary>
    public static int Money(Player player) => player.Currency.Amount + Object.FindObjectsOfType<CurrencyPickup>().Sum(c => c.Amount);

    static int Shots(GameScene scene) => scene.EffectsManager.ProjectileTrails.EventCount("Muzzle Flash");

    static float Hp(Entity e) => Mathf.Round(e.Health.Amount);

    static void Hit(Component target, float amount) =>
        target.GetComponent<HitBox>().DoDamage(new DamageInfo { Delta = -amount, Type = DamageType.Physical, HitBox = target.GetComponent<HitBox>(), Position = target.transform.position });

    static Vector3 home;

    /// <summary>Back home, healed, once the last hit's invulnerability is over.</summary>
    static void Rest(Player player)
    {
        Host.RunUntil(() => !player.Health.Invulnerable, 3f);
        player.transform.position = home;
        player.Rigidbody.velocity = Vector3.zero;
        player.Health.Amount = player.Health.Max;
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

    public static void Run(GameScene scene, int seed)
    {
        Player player = EnterLevel(scene, seed);
        home = player.transform.position;
        EnemyManager manager = scene.EnemyManager;
        Debug.Log($"[enemies] level {seed} generated; the player stands at {home} with {Hp(player)} HP, blessings: {string.Join(", ", player.GetComponent<PlayerBlessings>().Blessings.Select(b => b.name))}");

        // E1: a wave telegraphs, then spawns through the pool; health is the pool's times the difficulty's.
        Vector3 near = GroundNear(home, 7f);
        scene.EffectsManager.SpawnEnemy(near);
        ChaserEnemy chaser = (ChaserEnemy)manager.SpawnEnemy(scene.EnemyPrefab<ChaserEnemy>(), near);
        EnemyPool chaserPool = manager.EnemyPools.First(p => p.Prefab == scene.EnemyPrefab<ChaserEnemy>());
        Debug.Log($"[enemies] chaser spawned at {near}: health {chaser.Health.Amount}/{chaser.Health.Max} (pool {chaserPool.MaxHealth} x {scene.RunManager.Difficulty.EnemyHealthMultiplier}), targets the player: {chaser.Target == player.transform}, enemies {manager.Enemies.Count}");

        // E2: the chaser closes in, hops back and leaps in with a melee hit.
        float before = player.Health.Amount;
        Host.RunUntil(() => player.Health.Amount < before, 6f);
        Debug.Log($"[enemies] chaser closed to {Vector3.Distance(chaser.transform.position, player.transform.position):0.0} units and hit: player {before} -> {Hp(player)} HP");

        // E4: killed, it drops coins where it died and goes back to its pool for the next spawn.
        int money = Money(player), deaths = scene.EffectsManager.EnemyDeathEffect.EventCount("Spawn");
        Vector3 died = chaser.transform.position;
        Hit(chaser, 100f);
        Host.Frame();
        CurrencyPickup coin = Object.FindObjectOfType<CurrencyPickup>();
        Debug.Log($"[enemies] chaser killed at {died}: {Money(player) - money} currency dropped, a coin {Vector3.Distance(coin.transform.position, died):0.0} units from there, death effects played {scene.EffectsManager.EnemyDeathEffect.EventCount("Spawn") - deaths}, in its pool again: {chaserPool.Inactive.Contains(chaser)}, enemies {manager.Enemies.Count}");
        DifficultySetting difficulty = scene.RunManager.Difficulty;
        scene.RunManager.Difficulty = scene.Difficulties[2];
        BaseEnemy again = manager.SpawnEnemy(scene.EnemyPrefab<ChaserEnemy>(), near);
        Debug.Log($"[enemies] on Hard the same chaser is reused: {again == chaser}, health {again.Health.Amount}/{again.Health.Max}");
        scene.RunManager.Difficulty = difficulty;
        Despawn(scene);

        Watch<ShooterEnemy>(scene, player, 9f, 5f, "shooter strafes and fires cones");
        Watch<SkullBatEnemy>(scene, player, 9f, 4f, "skull bat strafes and fires single shots");
        Watch<NovaEnemy>(scene, player, 6f, 5f, "nova swells and fires rings");
        Watch<TestEnemy>(scene, player, 8f, 5f, "test enemy fires spread bursts");
        Watch<JumperEnemy>(scene, player, 9f, 5f, "jumper leaps and lands on the player");
        Watch<SniperEnemy>(scene, player, 8f, 5f, "sniper charges its sight and fires rails");
        ExposedProperty count = "ItemCount";
        Watch<StriderEnemy>(scene, player, 7f, 7f, "strider sweeps a ground beam", () => $", burning trails left (ground effects bound): {scene.GroundEffectManager.VisualEffect.GetInt(count)}");
        int telegraphs = scene.EffectsManager.TelegraphDamageEffect.EventCount("Telegraph Radius");
        Watch<MeteorWizardEnemy>(scene, player, 8f, 5f, "meteor wizard teleports and calls meteors", () => $", meteors telegraphed: {scene.EffectsManager.TelegraphDamageEffect.EventCount("Telegraph Radius") - telegraphs}");
        Host.Run(2.5f); // meteors already called still land

        // The exploder walks up, swells and explodes, and the explosion hurts the player.
        Rest(player);
        var exploder = (ExploderEnemy)manager.SpawnEnemy(scene.EnemyPrefab<ExploderEnemy>(), GroundNear(player.transform.position, 6f));
        Host.RunUntil(() => !exploder.Health.IsAlive, 6f);
        float swell = 1f;
        Host.RunUntil(() => { swell = Mathf.Max(swell, exploder.SwellRoot.localScale.y); return !exploder.gameObject.activeSelf; }, 2f);
        Host.Run(0.1f);
        Debug.Log($"[enemies] exploder reached the player and swelled to height x{swell:0.00}; explosion: player {player.Health.Max} -> {Hp(player)} HP, exploder back in its pool: {!exploder.gameObject.activeSelf}");

        // The ghost hen wanders and lays eggs; an egg hatches (its animation event) into a chaser.
        BaseEnemy hen = manager.SpawnEnemy(scene.EnemyPrefab<GhostHenEnemy>(), GroundNear(player.transform.position, 10f));
        string killer = null;
        hen.Health.Died += (h, d) => killer = ((d.Source as DamageSource)?.DamageParent ?? d.Source)?.ToString();
        Host.RunUntil(() => Object.FindObjectOfType<GhostEgg>() != null || !hen.Health.IsAlive, 5f);
        GhostEgg egg = Object.FindObjectOfType<GhostEgg>();
        Debug.Log($"[enemies] ghost hen laid an egg: {egg != null}, counted as an enemy: {manager.Enemies.Contains(egg)}{(killer == null ? "" : $" (the hen was killed first, by {killer})")}");
        if (egg != null)
        {
            egg.DoSpawn();
            Host.Frame();
            Debug.Log($"[enemies] the egg hatched (its animation event) into a chaser: {manager.Enemies.OfType<ChaserEnemy>().Count() == 1}, egg gone: {egg == null}");
        }
        Despawn(scene);

        // The worm's segments follow its head, hurt on contact, and break apart into coins when all are dead.
        Rest(player);
        Vector3 start = GroundNear(home, 6f);
        var worm = (WormEnemy)manager.SpawnEnemy(scene.EnemyPrefab<WormEnemy>(), start);
        Host.Run(3f);
        var segments = worm.GetComponent<SegmentedWorm>().Segments;
        float gap = Enumerable.Range(1, segments.Length - 1).Max(i => Vector3.Distance(segments[i].Position, segments[i - 1].Position));
        Debug.Log($"[enemies] worm of {segments.Length} segments crawled {Vector3.Distance(start, worm.transform.position):0.0} units toward spawn points, largest gap between segments {gap:0.00}, health {worm.Health.Amount}/{worm.Health.Max}");
        Rest(player);
        worm.transform.position = player.transform.position;
        Host.Run(0.2f);
        Debug.Log($"[enemies] worm crawling over the player: {player.Health.Max} -> {Hp(player)} HP");
        money = Money(player);
        foreach (WormSegment segment in segments.Skip(1)) Hit(segment, 100f);
        Host.Run(1f);
        Debug.Log($"[enemies] worm segments killed: it broke apart segment by segment into {Money(player) - money} currency and is back in its pool: {!worm.gameObject.activeSelf}");
        Despawn(scene);

        // E3: bullets die at a wall and at the end of their lifespan.
        Vector3 from = player.transform.position + Vector3.up;
        Vector3 wall = Enumerable.Range(0, 16).Select(i => Quaternion.Euler(0f, i * 22.5f, 0f) * Vector3.forward)
            .Select(d => Physics.Raycast(from, d, out RaycastHit hit, 30f, LayerMask.GetMask("Walls")) ? hit.point : Vector3.zero).Where(p => p != Vector3.zero)
            .OrderBy(p => Vector3.Distance(p, from)).FirstOrDefault();
        from += (wall - from).normalized * 1.5f;
        FastProjectile atWall = scene.ProjectileManager.Create(from, (wall - from).normalized * 12f, 10f, 10f);
        FastProjectile open = scene.ProjectileManager.Create(from + Vector3.up * 5f, Vector3.up * 12f, 0.5f, 10f);
        Host.RunUntil(() => !scene.ProjectileManager.Projectiles.Contains(atWall) && !scene.ProjectileManager.Projectiles.Contains(open), 5f);
        Debug.Log($"[enemies] bullet fired at the wall {Vector3.Distance(from, wall):0.0} units away ended after {atWall.Age:0.00} s at {Vector3.Distance(atWall.Position, wall):0.0} from it; the one fired into the open lived {open.Age:0.00} s of its 0.5 s: {!scene.ProjectileManager.Projectiles.Contains(open)}");

        Legacy(scene, player);
        Hazards(scene, player);

    }

    /// <summary>Spawns one enemy of a kind at distance from the player, lets it act, prints what it did and despawns it.</summary>
    static void Watch<T>(GameScene scene, Player player, float distance, float seconds, string what, System.Func<string> more = null) where T : BaseEnemy
    {
        Rest(player);
        int shots = Shots(scene);
        Vector3 at = GroundNear(player.transform.position, distance);
        BaseEnemy enemy = scene.EnemyManager.SpawnEnemy(scene.EnemyPrefab<T>(), at);
        float moved = 0f;
        Vector3 last = at;
        for (float t = 0f; t < seconds; t += 0.1f)
        {
            Host.Run(0.1f);
            moved += Vector3.Distance(last, enemy.transform.position);
            last = enemy.transform.position;
        }
        Debug.Log($"[enemies] {what}: travelled {moved:0.0} units, {Shots(scene) - shots} shots fired, player {player.Health.Max} -> {Hp(player)} HP{more?.Invoke()}");
        Despawn(scene);
    }

    /// <summary>E7: the older Enemy finds the player by itself; its behaviours run as the prefab's own script would start them.</summary>
    static void Legacy(GameScene scene, Player player)
    {
        Rest(player);
        Enemy legacy = Object.Instantiate(scene.LegacyEnemy, GroundNear(home, 9f), Quaternion.identity);
        legacy.Health.Amount = legacy.Health.Max = 400f; // outlasts what the player's blessings strike back with
        Host.RunUntil(() => legacy.Target != null, 2f);
        float far = Vector3.Distance(legacy.transform.position, player.transform.position);
        legacy.StartCoroutine(legacy.GetComponent<ChaserBehaviour>().Behave(legacy.Target, () => Vector3.Distance(legacy.transform.position, legacy.Target.position) < 5f));
        Host.Run(3f);
        Debug.Log($"[enemies] legacy enemy found the player: {legacy.Target == player.transform}; chasing took it from {far:0.0} to {Vector3.Distance(legacy.transform.position, player.transform.position):0.0} units");

        ShootBehaviour shoot = legacy.GetComponent<ShootBehaviour>();
        int shots = Shots(scene);
        bool could = shoot.CanShoot();
        legacy.StartCoroutine(shoot.Behave());
        Host.Run(2.5f);
        Debug.Log($"[enemies] legacy shoot behaviour (can shoot {could}): {Shots(scene) - shots} shots in volleys, player {player.Health.Max} -> {Hp(player)} HP, can shoot again at once: {shoot.CanShoot()}");

        LeapBehaviour leap = legacy.GetComponent<LeapBehaviour>();
        bool canLeap = leap.CanLeap();
        Rest(player);
        legacy.StartCoroutine(leap.Behave());
        Host.Run(2f);
        Debug.Log($"[enemies] legacy leap (can leap {canLeap}) ends in a melee slash: player {player.Health.Max} -> {Hp(player)} HP");

        SniperBehaviour sweep = legacy.GetComponent<SniperBehaviour>();
        bool canSweep = sweep.CanShoot();
        legacy.StartCoroutine(sweep.Behave());
        Host.Run(2.2f);
        Debug.Log($"[enemies] legacy sniper sweep (can fire {canSweep}) burns the ground it crosses: {Object.FindObjectsOfType<DamageSphere>().Count(d => d.name.StartsWith("Sweep Burn"))} burning spots");

        bool wandering = true;
        Vector3 was = legacy.transform.position;
        legacy.StartCoroutine(legacy.GetComponent<MoveRandomlyBehaviour>().Behave(() => !wandering));
        Host.Run(1.5f);
        wandering = false;
        Debug.Log($"[enemies] legacy random walk moved it {Vector3.Distance(was, legacy.transform.position):0.0} units");

        Hit(legacy, 5f);
        var stun = new DamageInfo { Delta = -5f, ShouldStun = true, HitBox = legacy.GetComponent<HitBox>() };
        legacy.GetComponent<HitBox>().DoDamage(stun);
        EntityState stunned = legacy.State;
        Host.Run(0.6f);
        Debug.Log($"[enemies] a stunning hit stuns it: {stunned}, then {legacy.State}");

        int money = Money(player);
        Hit(legacy, 1000f);
        Host.Frame();
        Debug.Log($"[enemies] legacy enemy killed: {Money(player) - money} currency dropped, destroyed: {legacy == null}");
    }

    /// <summary>E7: the hazards prefabs carry, each set where it acts.</summary>
    static void Hazards(GameScene scene, Player player)
    {
        Rest(player);

        // A rolling boulder hurts what it hits and leaves a burning step every unit it rolls.
        var (boulder, lane) = RollBoulder(scene, home);
        Host.Run(1.2f);
        ExposedProperty count = "ItemCount";
        Debug.Log($"[enemies] boulder rolled into the player: {player.Health.Max} -> {Hp(player)} HP, burning steps left: {scene.GroundEffectManager.VisualEffect.GetInt(count)}");
        Object.Destroy(boulder);

        // A gravity well scaled twice pulls a loose body at 7 units, past its unscaled radius of 5.
        var (well, wellAt, ball) = GravityWellAndBall(home);
        Host.Run(1f);
        Debug.Log($"[enemies] gravity well pulled the ball from 7.0 to {Vector3.Distance(Vector3Utils.FlatY(ball.transform.position), Vector3Utils.FlatY(wellAt)):0.0} units");
        Object.Destroy(well);
        Object.Destroy(ball);

        // A sphere that destroys projectiles stops enemy bullets flying through it.
        GameObject shield = GameScene.Object("Bullet Shield");
        shield.transform.position = home + Vector3.up;
        DamageSphere sphere = shield.AddComponent<DamageSphere>();
        sphere.Radius = 2f;
        sphere.DoDamage = true;
        sphere.DestroysProjectiles = true;
        sphere.LayerMask = 0;
        shield.SetActive(true);
        FastProjectile bullet = scene.ProjectileManager.Create(home + Vector3.up + Vector3.right * 6f, Vector3.left * 12f, 2f, 10f);
        Host.RunUntil(() => !scene.ProjectileManager.Projectiles.Contains(bullet), 2f);
        Debug.Log($"[enemies] bullet flying at the shield stopped {Vector3.Distance(bullet.Position, home + Vector3.up):0.0} units from its centre after {bullet.Age:0.00} s");
        Object.Destroy(shield);

        Host.Run(3f);
        Debug.Log($"[enemies] goop nodules spread from their spawn point since the start: {Object.FindObjectsOfType<GoopNodule>().Length}");
    }
}
