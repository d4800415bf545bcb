// Enemies as the scene and their prefabs hold them: one prefab and pool per enemy class (plain health,
// speed and damage) under the ObjectPoolManager, EnemyManager with those pools, the enemy bullets'
// ProjectileManager (placeholder mesh and material), the enemy melee pool, the hazards enemies leave
// (explosions, landings, meteors, beam trails: damage spheres whose particle system ends them), the
// ground effects, the goop nodules, and a legacy Enemy prefab carrying every EnemyBehaviour.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.VFX;
using UnityEngine.VFX.Utility;

public partial class GameScene
{
    public EnemyManager EnemyManager;
    public ProjectileManager ProjectileManager;
    public GroundEffectManager GroundEffectManager;
    public DamageSourcePool EnemyMelee;
    public GoopNodulePool GoopNodules;
    public EnemySpawnData[] EnemySpawns;
    public Enemy LegacyEnemy;

    /// <summary>
    /// The exact-type check skips subclasses, so only a prefab whose runtime type is T is returned.
    /// First throws if there is none, and EnemyManager must already be built.
    /// </summary>
    public T EnemyPrefab<T>() where T : BaseEnemy => EnemyManager.EnemyPools.Select(p => p.Prefab).OfType<T>().First(e => e.GetType() == typeof(T));

    /// <summary>
    /// The layer is looked up once, when the class is initialized.
    /// </summary>
    static readonly int EnemiesLayer = LayerMask.NameToLayer("Enemies");

    /// <summary>
    /// When no position is passed, the child sits at the parent's origin.
    /// </summary>
    static Transform EnemyChild(string name, GameObject parent, Vector3 localPosition = default) => Piece(name, parent.transform, localPosition);

    /// <summary>A damage sphere hurting the player; a non-looping particle system destroys it after its lifetime.</summary>
    static DamageSphere HazardPrefab(string name, float radius, float damage, float lifetime)
    {
        GameObject go = Host.Prefab(name);
        DamageSphere sphere = go.AddComponent<DamageSphere>();
        sphere.Radius = radius;
        sphere.Damage = damage;
        // Every hazard from this helper is physical damage aimed at the Player layer, with
        // Frequency fixed at 1. Only radius, damage and particle duration vary.
        sphere.Frequency = 1f;
        sphere.DamageType = DamageType.Physical;
        sphere.LayerMask = LayerMask.GetMask("Player");
        ParticleSystem.MainModule main = go.AddComponent<ParticleSystem>().main;
        main.duration = lifetime;
        main.loop = false;
        main.stopAction = ParticleSystemStopAction.Destroy;
        return sphere;
    }

    static LineRenderer EnemyLine(string name, GameObject parent, int points)
    {
        LineRenderer line = EnemyChild(name, parent).gameObject.AddComponent<LineRenderer>();
        line.sharedMaterial = new Material(Shader.Find("Enemy Line")) { name = name };
        line.positionCount = points;
        // Lines start disabled, so they stay hidden until enemy code turns them on.
        line.enabled = false;
        return line;
    }

    /// <summary>The parts every pooled enemy prefab carries: body, health, hitbox, flash, mini health bar, sprite frames, swell root and squash.</summary>
    static T NewEnemy<T>(string name, float health, int cost, List<BaseEnemy> prefabs, bool composite = false) where T : BaseEnemy
    {
        GameObject go = Host.Prefab(name);
        go.layer = EnemiesLayer;
        go.AddComponent<Rigidbody>().drag = 8f;
        CapsuleCollider body = go.AddComponent<CapsuleCollider>();
        body.center = Vector3.up;
        // Composite prefabs such as the Worm get a CompositeHealth instead of a plain Health.
        // Either way, the bar and the HitBox below share that same instance.
        Health hp = composite ? go.AddComponent<CompositeHealth>() : go.AddComponent<Health>();
        hp.Amount = hp.Max = health;
        go.AddComponent<HitBox>().Health = hp;
        go.AddComponent<FlashSprite>();
        // The bar floats 2.5 above the root, with status icons 0.25 and damage text 0.5 above the
        // bar.
        MiniHealthBarUI bar = EnemyChild("Mini Health Bar", go, Vector3.up * 2.5f).gameObject.AddComponent<MiniHealthBarUI>();
        bar.Health = hp;
        bar.Background = EnemyChild("Background", bar.gameObject);
        bar.Bar = EnemyChild("Bar", bar.Background.gameObject).gameObject.AddComponent<SpriteRenderer>();
        bar.StatusIconRoot = EnemyChild("Status Icons", bar.gameObject, Vector3.up * 0.25f);
        bar.DamageText = EnemyChild("Damage", bar.gameObject, Vector3.up * 0.5f).gameObject.AddComponent<TMPro.TextMeshPro>();

        // The nesting runs Swell Root → Wobble → Sprite, 1 up. Scaling the swell root therefore
        // carries the wobble and the sprite with it.
        Transform swell = EnemyChild("Swell Root", go);
        GameObject wobble = Child("Wobble", swell.gameObject, true);
        wobble.AddComponent<WobbleWalk>();
        Transform sprite = EnemyChild("Sprite", wobble, Vector3.up);
        SpriteRenderer renderer = sprite.gameObject.AddComponent<SpriteRenderer>();
        EnemyAnimator animator = go.AddComponent<EnemyAnimator>();
        animator.SpriteRenderer = renderer;
        // The walk frames (two) and the attack frame (one) are blank placeholders.
        animator.WalkFrames = new[] { BlankSprite(), BlankSprite() };
        animator.AttackFrames = new[] { BlankSprite() };

        T enemy = go.AddComponent<T>();
        enemy.GroundMask = LayerMask.GetMask("Ground");
        enemy.VisionBlockerMask = LayerMask.GetMask("Walls", "Ground");
        enemy.SpriteRenderer = renderer;
        enemy.SwellRoot = swell;
        // The swell rises to full at 0.8 and drops back to 0 at the end.
        enemy.SwellCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.8f, 1f), new Keyframe(1f, 0f));
        enemy.Squash = sprite.gameObject.AddComponent<Squash>();
        enemy.JumpHeightCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.5f, 1f), new Keyframe(1f, 0f));
        enemy.JumpSpeedCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);
        enemy.HurtSoundEffect = Silent(name + " Hurt");

        EnemySpawnData spawnData = go.AddComponent<EnemySpawnData>();
        spawnData.Cost = cost;
        spawnData.Icon = new Texture2D(1, 1, TextureFormat.RGBA32, false);
        spawnData.Enemy = enemy;

        // Adding to the caller's list is the only way a prefab reaches the pools and spawn data in
        // BuildEnemies. Boss 3 passes a throwaway list to stay out.
        prefabs.Add(enemy);
        return enemy;
    }

    /// <summary>
    /// A segment is kinematic, with a 0.5 sphere and its own Health behind its own HitBox, so each
    /// segment is hit separately.
    /// </summary>
    static WormSegment WormSegmentPrefab(string name, float health)
    {
        GameObject go = Host.Prefab(name);
        go.layer = EnemiesLayer;
        go.AddComponent<Rigidbody>().isKinematic = true;
        go.AddComponent<SphereCollider>().radius = 0.5f;
        WormSegment segment = go.AddComponent<WormSegment>();
        segment.Health = go.AddComponent<Health>();
        segment.Health.Amount = segment.Health.Max = health;
        go.AddComponent<HitBox>().Health = segment.Health;
        segment.SpriteRenderer = go.AddComponent<SpriteRenderer>();
        segment.ForwardSprite = BlankSprite();
        segment.BackwardSprite = BlankSprite();
        segment.DeadSprite = BlankSprite();
        return segment;
    }

    /// <summary>
    /// Needs ObjectPoolManager, Floor, LevelGenerator and RunManager to exist before it runs.
    /// </summary>
    void BuildEnemies()
    {
        RunManager.LevelGenerator = LevelGenerator;

        GameObject bullets = Object("ProjectileManager");
        ProjectileManager = bullets.AddComponent<ProjectileManager>();
        ProjectileManager.ProjectileMesh = new Mesh { name = "Enemy Bullet" };
        ProjectileManager.ProjectileMaterial = new Material(Shader.Find("Enemy Bullet")) { name = "Enemy Bullet" };
        // Enemy bullets collide with the player, walls and ground.
        ProjectileManager.ProjectileHitMask = LayerMask.GetMask("Player", "Walls", "Ground");
        bullets.SetActive(true);

        GameObject groundEffects = Object("GroundEffectManager");
        VisualEffect groundEffect = groundEffects.AddComponent<VisualEffect>();
        VFXPropertyBinder groundBinder = BindCustomVFX(groundEffect);
        GroundEffectManager = groundEffects.AddComponent<GroundEffectManager>();
        GroundEffectManager.VisualEffect = groundEffect;
        GroundEffectManager.VFXPropertyBinder = groundBinder;
        groundEffects.SetActive(true);

        // The melee hazard has radius 1.25, 15 damage and a one-second particle life. DespawnAfter
        // is set separately to 0.25.
        DamageSphere melee = HazardPrefab("Enemy Melee", 1.25f, 15f, 1f);
        melee.DespawnAfter = 0.25f;
        EnemyMelee = Pool<DamageSourcePool, DamageSource>("Enemy Melee", melee, ObjectPoolManager.transform, 4);
        ObjectPoolManager.EnemyMelee = EnemyMelee;

        GameObject goop = Host.Prefab("Goop Nodule");
        GoopNodule nodule = goop.AddComponent<GoopNodule>();
        nodule.CollisionMask = LayerMask.GetMask("Ground", "Walls");
        nodule.LineRenderer = goop.AddComponent<LineRenderer>();
        nodule.ScaleCarrier = EnemyChild("Scale", goop);
        GoopNodules = Pool<GoopNodulePool, GoopNodule>("Goop Nodules", nodule, ObjectPoolManager.transform, 8);
        // The goop spawn point hangs off the Floor at (−25, 0.5, −25).
        GoopNodules.SpawnPoint = EnemyChild("Goop Spawn", Floor.gameObject, new Vector3(-25f, 0.5f, -25f));
        ObjectPoolManager.GoopNodules = GoopNodules;

        var prefabs = new List<BaseEnemy>();
        // One silent clip is shared as the shoot sound of Nova, Skull Bat and Sniper.
        SoundEffect shoot = Silent("Enemy Shoot");

        // Costs range from 100 (Chaser, Exploder, Skull Bat, Test Enemy) to 300 (Meteor Wizard,
        // Strider, Worm).
        NewEnemy<ChaserEnemy>("Chaser", 30f, 100, prefabs);

        ExploderEnemy exploder = NewEnemy<ExploderEnemy>("Exploder", 20f, 100, prefabs);
        exploder.ExplodeDamage = 30f;
        exploder.ExplosionPrefab = HazardPrefab("Explosion", 3f, 30f, 0.3f);

        GhostHenEnemy hen = NewEnemy<GhostHenEnemy>("Ghost Hen", 40f, 200, prefabs);
        GameObject egg = Host.Prefab("Ghost Egg");
        egg.layer = EnemiesLayer;
        egg.AddComponent<SphereCollider>().radius = 0.4f;
        Health eggHealth = egg.AddComponent<Health>();
        eggHealth.Amount = eggHealth.Max = 10f;
        // The egg has its own 10-point Health flagged to destroy the egg when it dies.
        eggHealth.DestroyOnDeath = true;
        egg.AddComponent<HitBox>().Health = eggHealth;
        egg.AddComponent<Animator>();
        // First needs the Chaser already in the list, so the Chaser must be built before the Ghost
        // Hen, or this throws.
        egg.AddComponent<GhostEgg>().SpawnPrefab = prefabs.OfType<ChaserEnemy>().First();
        hen.EggPrefab = egg.transform;

        JumperEnemy jumper = NewEnemy<JumperEnemy>("Jumper", 50f, 150, prefabs);
        jumper.LandDamage = 20f;
        jumper.LandEffect = HazardPrefab("Landing", 2f, 20f, 0.3f);

        MeteorWizardEnemy wizard = NewEnemy<MeteorWizardEnemy>("Meteor Wizard", 60f, 300, prefabs);
        wizard.TeleportCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);
        wizard.ParticleSystem = EnemyChild("Sparks", wizard.gameObject).gameObject.AddComponent<ParticleSystem>();
        wizard.MeteorCount = 5;
        // Boss 3 later reuses this meteor prefab through EnemyPrefab<MeteorWizardEnemy>().
        wizard.MeteorPrefab = HazardPrefab("Meteor", 2.5f, 25f, 0.3f);

        NovaEnemy nova = NewEnemy<NovaEnemy>("Nova", 50f, 200, prefabs);
        nova.ShotCount = 8;
        nova.ShotSalvos = 2;
        nova.ShootSound = shoot;

        NewEnemy<ShooterEnemy>("Shooter", 40f, 150, prefabs);
        NewEnemy<SkullBatEnemy>("Skull Bat", 20f, 100, prefabs).ShootSound = shoot;

        SniperEnemy sniper = NewEnemy<SniperEnemy>("Sniper", 40f, 200, prefabs);
        sniper.LineRenderer = EnemyLine("Laser Sight", sniper.gameObject, 4);
        sniper.ChargeSound = Silent("Sniper Charge");
        sniper.ShootSound = shoot;
        GameObject rail = Host.Prefab("Enemy Rail");
        RailDamage railDamage = rail.AddComponent<RailDamage>();
        railDamage.Damage = 20f;
        railDamage.DamageMask = LayerMask.GetMask("Player");
        railDamage.BlockMask = LayerMask.GetMask("Walls", "Ground");
        railDamage.LineRenderer = rail.AddComponent<LineRenderer>();
        railDamage.WidthCurve = AnimationCurve.Linear(0f, 1f, 1f, 0f);
        railDamage.StartEffect = EnemyChild("Start", rail).gameObject.AddComponent<CustomVFXBindable>();
        railDamage.StartEffectSphere = EnemyChild("Start Sphere", rail);
        railDamage.EndEffect = EnemyChild("End", rail).gameObject.AddComponent<CustomVFXBindable>();
        sniper.RailDamagePrefab = railDamage;

        StriderEnemy strider = NewEnemy<StriderEnemy>("Strider", 80f, 300, prefabs);
        strider.Rotation = EnemyChild("Rotation", strider.gameObject);
        strider.AimRotation = EnemyChild("Aim", strider.gameObject, new Vector3(0f, 1.5f, 0f));
        strider.LineRenderer = EnemyLine("Beam", strider.gameObject, 2);
        strider.SourceEffect = EnemyChild("Beam Source", strider.gameObject);
        strider.TargetEffect = EnemyChild("Beam Target", strider.gameObject);
        // The beam's source and target effects start inactive.
        strider.SourceEffect.gameObject.SetActive(false);
        strider.TargetEffect.gameObject.SetActive(false);
        strider.TrackDuration = 3f;
        StriderLegs(strider.gameObject);
        strider.BeamSound = Silent("Strider Beam");
        strider.BeamWidth = AnimationCurve.Linear(0f, 1f, 1f, 1f);
        // The trail hazard has radius 1, deals 5 damage and lasts three seconds before its
        // particles remove it.
        DamageSphere trail = HazardPrefab("Beam Trail", 1f, 5f, 3f);
        trail.gameObject.AddComponent<GroundEffect>();
        strider.DamageTrailPrefab = trail;

        // composite: true gives the worm a CompositeHealth. The head's own Health, added below, is
        // left at its defaults.
        WormEnemy worm = NewEnemy<WormEnemy>("Worm", 100f, 300, prefabs, composite: true);
        worm.gameObject.AddComponent<SegmentedWorm>();
        worm.SegmentCount = 6;
        // Middle and tail segments are separate prefabs with 20 health each. SegmentCount is 6.
        worm.MidPrefab = WormSegmentPrefab("Worm Segment", 20f);
        worm.TailPrefab = WormSegmentPrefab("Worm Tail", 20f);
        GameObject head = EnemyChild("Head", worm.gameObject).gameObject;
        worm.Head = head.AddComponent<WormSegment>();
        worm.Head.Health = head.AddComponent<Health>();
        worm.Head.SpriteRenderer = head.AddComponent<SpriteRenderer>();

        NewEnemy<TestEnemy>("Test Enemy", 30f, 100, prefabs);

        GameObject enemies = Object("EnemyManager");
        EnemyManager = enemies.AddComponent<EnemyManager>();
        // Each prefab gets one pool, built in list order, named like "Chaser Pool" and holding 2
        // initially. The same order carries into EnemySpawns.
        foreach (BaseEnemy prefab in prefabs)
        {
            GameObject pool = Object(prefab.name + " Pool", ObjectPoolManager.transform);
            EnemyPool enemyPool = pool.AddComponent<EnemyPool>();
            enemyPool.Prefab = prefab;
            enemyPool.InitialCount = 2;
            pool.SetActive(true);
            EnemyManager.EnemyPools.Add(enemyPool);
        }
        enemies.SetActive(true);
        // This reads each prefab's EnemySpawnData, which NewEnemy always adds, so the array lines
        // up index by index with the pools.
        EnemySpawns = prefabs.Select(p => p.GetComponent<EnemySpawnData>()).ToArray();

        // The legacy prefab is built after the pools and gets no pool or spawn data.
        LegacyEnemy = LegacyEnemyPrefab();
    }

    /// <summary>The older enemy: an Enemy that finds the player by itself, with each behaviour its prefab could carry.</summary>
    Enemy LegacyEnemyPrefab()
    {
        // Unlike NewEnemy, there is no mini health bar, wobble or spawn data here, and the sprite
        // hangs directly under the swell root.
        GameObject go = Host.Prefab("Legacy Enemy");
        go.layer = EnemiesLayer;
        Rigidbody body = go.AddComponent<Rigidbody>();
        body.drag = 8f;
        go.AddComponent<CapsuleCollider>().center = Vector3.up;
        Health health = go.AddComponent<Health>();
        health.Amount = health.Max = 40f;
        go.AddComponent<HitBox>().Health = health;
        go.AddComponent<FlashSprite>();
        Transform swell = EnemyChild("Swell Root", go);
        EnemyAnimator animator = go.AddComponent<EnemyAnimator>();
        animator.SpriteRenderer = EnemyChild("Sprite", swell.gameObject, Vector3.up).gameObject.AddComponent<SpriteRenderer>();
        animator.SpriteRenderer.gameObject.AddComponent<Squash>();

        Enemy enemy = go.AddComponent<Enemy>();
        enemy.TargetMask = LayerMask.GetMask("Player");
        // Vision is blocked by walls only, whereas NewEnemy enemies also count the ground.
        enemy.VisionBlockerMask = LayerMask.GetMask("Walls");
        enemy.SpriteRenderer = animator.SpriteRenderer;

        ChaserBehaviour chaser = go.AddComponent<ChaserBehaviour>();
        chaser.Acceleration = 50f;
        chaser.EnemyAnimator = animator;
        go.AddComponent<MoveRandomlyBehaviour>().EnemyAnimator = animator;
        LeapBehaviour leap = go.AddComponent<LeapBehaviour>();
        leap.ForceForward = 120f;
        leap.ForceUp = 15f;
        // The leap force curve fades linearly from full at the start to zero at the end.
        leap.ForceCurve = AnimationCurve.Linear(0f, 1f, 1f, 0f);
        ShootBehaviour shoot = go.AddComponent<ShootBehaviour>();
        shoot.SwellRoot = swell;
        shoot.SwellCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);
        SniperBehaviour sniper = go.AddComponent<SniperBehaviour>();
        sniper.LineRenderer = EnemyLine("Sweep", go, 2);
        sniper.AimRotation = EnemyChild("Aim", go, new Vector3(0f, 1.5f, 0f));
        sniper.SourceEffect = EnemyChild("Sweep Source", go);
        sniper.TargetEffect = EnemyChild("Sweep Target", go);
        sniper.VisionBlockerMask = LayerMask.GetMask("Walls");
        sniper.GroundMask = LayerMask.GetMask("Ground");
        // The sweep hazard has radius 1, deals 5 damage and lasts two seconds.
        sniper.DamageSourcePrefab = HazardPrefab("Sweep Burn", 1f, 5f, 2f);
        go.AddComponent<DummyBehaviour>();
        return enemy;
    }
}
