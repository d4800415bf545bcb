// The player and what it stands on: the managers it calls (input, UI, effects, floating text,
// pickups, the run), the player object with its actions as its prefab holds them, and a floor.
using RootMotion.FinalIK;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem.UI;
using UnityEngine.UI;
using UnityEngine.VFX;
using UnityEngine.VFX.Utility;

public partial class GameScene
{
    public InputManager InputManager;
    public UIManager UIManager;
    public EffectsManager EffectsManager;
    public FloatingTextManager FloatingTextManager;
    public ObjectPoolManager ObjectPoolManager;
    public PickupManager PickupManager;
    public RunManager RunManager;
    public Player Player;
    public BoxCollider Floor;

    public static SoundEffect Silent(string name)
    {
        SoundEffect sound = Asset<SoundEffect>(name);
        // Each play now draws from this one variation: a mono clip of 4800 samples at 48000 Hz,
        // which lasts 0.1 seconds, with no sample data written to it.
        sound.Variations = new[] { AudioClip.Create(name, 4800, 1, 48000, false) };
        return sound;
    }

    /// <summary>
    /// Each call allocates a new 16×16 RGBA32 texture without mipmaps. The sprite's rect covers the
    /// whole texture and its pivot sits at the centre. No pixels are ever set.
    /// </summary>
    public static Sprite BlankSprite() => Sprite.Create(new Texture2D(16, 16, TextureFormat.RGBA32, false), new Rect(0, 0, 16, 16), new Vector2(0.5f, 0.5f));

    /// <summary>
    /// The pool gets its prefab and initial count before activation, so the count is already in
    /// place if the pool reads it when enabled. Callers here ask for 10 floating texts and 10 small
    /// coins, but only 2 big coins and 2 hearts.
    /// </summary>
    static T Pool<T, TItem>(string name, TItem prefab, Transform parent, int count = 10) where T : ObjectPool<TItem> where TItem : MonoBehaviour, IPoolObject<TItem>
    {
        GameObject go = Object(name, parent);
        T pool = go.AddComponent<T>();
        pool.Prefab = prefab;
        pool.InitialCount = count;
        go.SetActive(true);
        return pool;
    }

    /// <summary>The input manager and the UI root with its event system, screen stack and HUD.</summary>
    void BuildUI()
    {
        GameObject input = Object("InputManager");
        InputManager = input.AddComponent<InputManager>();
        input.SetActive(true);

        GameObject ui = Object("UI");
        ui.AddComponent<RectTransform>();
        ui.AddComponent<Canvas>();
        UIManager = ui.AddComponent<UIManager>();
        // The event system and the Input System UI module live on the same UI object. The UI
        // manager keeps references to both.
        UIManager.EventSystem = ui.AddComponent<EventSystem>();
        UIManager.InputModule = ui.AddComponent<InputSystemUIInputModule>();
        UIManager.Selector = Part<Image>("Selector", ui.transform);
        UIManager.SelectorMoveSoundEffect = Silent("Selector Move");
        GameObject hud = Object("HUD", ui.transform);
        hud.AddComponent<CanvasGroup>();
        // The fader is the HUD that `BuildPlayer` later hands to the run manager. `BuildUI` must
        // therefore run before the run manager is built.
        UIManager.HUD = hud.AddComponent<CanvasGroupFader>();
        hud.SetActive(true);
        // The UI root is activated last, after the HUD child under it has been configured and
        // activated.
        ui.SetActive(true);
    }

    void BuildPlayer()
    {
        // Order matters here. The UI comes first for its HUD fader, the floor and player precede
        // the run manager that takes the player, and the camera is wired last because it needs the
        // player's aim target. `CameraFollow` must already be set when this runs.
        BuildUI();

        // The event manager is created directly with `new GameObject`, and no reference to it is
        // kept in this class.
        new GameObject("EventManager").AddComponent<EventManager>();

        GameObject effects = Object("EffectsManager");
        EffectsManager = effects.AddComponent<EffectsManager>();
        EffectsManager.PlayerBuffEffect = Part<VisualEffect>("Player Buff", effects.transform);
        EffectsManager.PlayerDeathEffect = Part<VisualEffect>("Player Death", effects.transform);
        EffectsManager.EnemyDeathEffect = Part<VisualEffect>("Enemy Death", effects.transform);
        EffectsManager.EnemySpawnEffect = Part<VisualEffect>("Enemy Spawn", effects.transform);
        EffectsManager.TelegraphDamageEffect = Part<VisualEffect>("Telegraph", effects.transform);
        EffectsManager.ProjectileTrails = Part<VisualEffect>("Projectile Trails", effects.transform);
        // The property binder sits on the trails effect's own object, so it drives that effect.
        EffectsManager.ProjectileTrailsBinder = EffectsManager.ProjectileTrails.gameObject.AddComponent<VFXPropertyBinder>();
        EffectsManager.ProjectileHits = Part<VisualEffect>("Projectile Hits", effects.transform);
        EffectsManager.BloodStainDecal = Host.Prefab("Blood Stain").transform;
        EffectsManager.RewardPickedEffect = Host.Prefab("Reward Picked").transform;
        EffectsManager.RewardDespawnedEffect = Host.Prefab("Reward Despawned").transform;
        EffectsManager.SpawnEnemyGroupSound = Silent("Spawn Enemy Group");
        EffectsManager.SpawnEnemySound = Silent("Spawn Enemy");
        EffectsManager.ProjectileHitSoundEffect = Silent("Projectile Hit");
        // Holds the bit mask of the "Ground" layer, the same layer the floor below is placed on.
        EffectsManager.GroundMask = LayerMask.GetMask("Ground");
        effects.SetActive(true);

        GameObject floatingText = Host.Prefab("Floating Text");
        FloatingTextUI text = floatingText.AddComponent<FloatingTextUI>();
        text.Text = floatingText.AddComponent<TMPro.TextMeshPro>();
        text.Icon = floatingText.AddComponent<SpriteRenderer>();
        text.Animator = floatingText.AddComponent<Animator>();
        AnimationClip floating = new AnimationClip { name = "Floating Text", length = 1f };
        floating.events = new[] { new AnimationEvent { functionName = "AnimDestroy", time = 1f } };
        text.Animator.runtimeAnimatorController = new RuntimeAnimatorController { animationClips = new[] { floating } };
        GameObject texts = Object("FloatingTextManager");
        FloatingTextManager = texts.AddComponent<FloatingTextManager>();
        // The text object configured above serves as the prefab for a pool of the default 10
        // copies.
        FloatingTextManager.ObjectPool = Pool<FloatingTextUIObjectPool, FloatingTextUI>("Floating Texts", text, texts.transform);
        texts.SetActive(true);

        GameObject pools = Object("ObjectPoolManager");
        ObjectPoolManager = pools.AddComponent<ObjectPoolManager>();
        pools.SetActive(true);

        GameObject pickups = Object("PickupManager");
        PickupManager = pickups.AddComponent<PickupManager>();
        // Coin values come from `PickupPrefab`: 10 for a small coin and 100 for a big one. Only
        // two big coins and two hearts are pooled.
        PickupManager.SmallCurrencyPool = Pool<PickupObjectPool, Pickup>("Small Coins", PickupPrefab<CurrencyPickup>("Small Coin", 10), pickups.transform);
        PickupManager.BigCurrencyPool = Pool<PickupObjectPool, Pickup>("Big Coins", PickupPrefab<CurrencyPickup>("Big Coin", 100), pickups.transform, 2);
        // The heart's amount of 0 has no effect, because `PickupPrefab` only assigns `Amount` to
        // currency pickups.
        PickupManager.HealthPickupPool = Pool<PickupObjectPool, Pickup>("Hearts", PickupPrefab<HealthPickup>("Heart", 0), pickups.transform, 2);
        PickupManager.ExplodeForce = 4f;
        PickupManager.HeartCooldown.BaseValue = 10f;
        PickupManager.HealthChance.BaseValue = 0.1f;
        PickupManager.HealthDropSoundEffect = Silent("Health Drop");
        PickupManager.CurrencyDropSoundEffect = Silent("Currency Drop");
        PickupManager.CurrencyDropBigSoundEffect = Silent("Currency Drop Big");
        pickups.SetActive(true);

        GameObject floor = new GameObject("Floor") { layer = LayerMask.NameToLayer("Ground") };
        Floor = floor.AddComponent<BoxCollider>();
        // A 60×1×60 box centred at y = −0.5 has its top face at y = 0. It spans −30 to 30 on x and
        // z.
        Floor.size = new Vector3(60f, 1f, 60f);
        Floor.center = new Vector3(0f, -0.5f, 0f);

        // The player must exist before the run manager and the camera, both of which take
        // references to it.
        Player = BuildPlayerObject();

        GameObject run = Object("RunManager");
        RunManager = run.AddComponent<RunManager>();
        RunManager.Player = Player;
        RunManager.CameraFollow = CameraFollow;
        RunManager.HUDFader = UIManager.HUD;
        run.SetActive(true);

        CameraFollow.Source = Player.transform;
        // The camera follows the player's transform toward the aim action's target display, which
        // is the same transform given to `AimAction` in `BuildPlayerObject`.
        CameraFollow.Target = Player.GetComponent<AimAction>().TargetDisplay;
    }

    static Pickup PickupPrefab<T>(string name, int amount) where T : Pickup
    {
        GameObject go = Host.Prefab(name);
        // Pickups get their own layer, apart from the "Player" and "Ground" layers used elsewhere
        // in this file.
        go.layer = LayerMask.NameToLayer("Pickups");
        // Drag stands for the ground's friction, so a dropped pickup comes to rest.
        go.AddComponent<Rigidbody>().drag = 4f;
        // A 0.25 radius gives each pickup a collider half a unit wide.
        go.AddComponent<SphereCollider>().radius = 0.25f;
        T pickup = go.AddComponent<T>();
        pickup.Renderer = go.AddComponent<SpriteRenderer>();
        pickup.PickupSoundEffect = Silent(name + " Pickup");
        // Only currency pickups take the amount and spin over time. Any other pickup type ignores
        // the amount argument.
        if (pickup is CurrencyPickup coin)
        {
            coin.Amount = amount;
            go.AddComponent<RotateOverTime>();
        }
        return pickup;
    }

    Player BuildPlayerObject()
    {
        // The hierarchy is Player → Rotation Root → Projectile Source, Body, Turn Sprite, Cape and
        // both arms, so everything that turns hangs under the rotation root. The target display is
        // never parented and stays at the scene root.
        GameObject go = Object("Player");
        go.layer = LayerMask.NameToLayer("Player");
        // Lifting the player 0.05 above the floor's top face at y = 0 keeps the capsule's bottom
        // clear of the floor at spawn.
        go.transform.position = new Vector3(0f, 0.05f, 0f);
        Transform rotationRoot = new GameObject("Rotation Root").transform;
        // Passing false keeps local values, so the rotation root sits exactly at the player's
        // origin.
        rotationRoot.SetParent(go.transform, false);
        Transform projectileSource = new GameObject("Projectile Source").transform;
        projectileSource.SetParent(rotationRoot, false);
        // One unit up and half a unit forward of the rotation root. Because it is a child of that
        // root, the muzzle turns with it.
        projectileSource.localPosition = new Vector3(0f, 1f, 0.5f);
        Transform targetDisplay = new GameObject("Target Display").transform;
        SpriteRenderer body = Part<SpriteRenderer>("Body", rotationRoot);

        Rigidbody rigidbody = go.AddComponent<Rigidbody>();
        rigidbody.drag = 0f;
        CapsuleCollider capsule = go.AddComponent<CapsuleCollider>();
        capsule.radius = 0.5f;
        capsule.height = 2f;
        // With radius 0.5, height 2 and centre (0, 1, 0), the capsule spans local y = 0 to 2, so
        // its bottom rests at the player's feet.
        capsule.center = Vector3.up;
        Health health = go.AddComponent<Health>();
        // Both current and maximum health start at 60, matching the base `MaxHealthStat` set
        // below.
        health.Amount = health.Max = 60f;
        go.AddComponent<HitBox>().Health = health;
        go.AddComponent<FlashSprite>();

        Player player = go.AddComponent<Player>();
        player.RepawnEffectPrefab = Host.Prefab("Respawn Effect").transform;
        player.DespawnEffectPrefab = Host.Prefab("Despawn Effect").transform;
        player.DeathEffectPrefab = Host.Prefab("Death Effect").transform;
        player.SpawnCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);
        player.LowHealthAlertSound = Silent("Low Health");
        player.HurtSoundEffect = Silent("Player Hurt");
        player.DeathSoundEffect = Silent("Player Death");
        player.BodySprite = body;
        // The player is created in the spawning state rather than a playable one.
        player.State = EntityState.Spawning;

        PlayerStats stats = go.AddComponent<PlayerStats>();
        stats.MaxHealthStat.BaseValue = 60f;
        stats.CoinPullRadiusStat.BaseValue = 4f;
        stats.MaxCurrencyStat.BaseValue = 9999;
        stats.MovementSpeedStat.BaseValue = 8f;
        stats.MovementSpeedWhileCastingStat.BaseValue = 4f;
        stats.DamageInvulnerabilityDurationStat.BaseValue = 1f;
        stats.MaxBlessingsStat.BaseValue = 3;
        stats.HealthBackPerNodeStat.BaseValue = 10f;
        stats.RerollCostStat.BaseValue = 50;

        go.AddComponent<Currency>();
        // Three slots are added, matching the base `MaxBlessingsStat` of 3 set above.
        go.AddComponent<PlayerBlessings>().AddSlots(3);
        go.AddComponent<PlayerControls>();
        go.AddComponent<Orbitals>().Radius.BaseValue = 2f;

        var turnSprite = Part<TurnSpriteAnimator>("Turn Sprite", rotationRoot);
        turnSprite.Animations = turnSprite.gameObject.AddComponent<AsepriteImporter>();
        turnSprite.Animations.Json = new TextAsset("{}");
        PlayerAnimator animator = go.AddComponent<PlayerAnimator>();
        animator.TurnSpriteAnimator = turnSprite;
        animator.Camera = CameraFollow.Camera;
        // A single transform serves as the rotation, flip and tilt root, so all three motions
        // apply to the same subtree.
        animator.RotationRoot = animator.FlipRoot = animator.TiltRoot = rotationRoot;
        animator.ProjectileSource = projectileSource;
        animator.CapeOffset = Part<Transform>("Cape", rotationRoot);
        animator.Body = body;
        animator.RotationAnimator = rotationRoot.gameObject.AddComponent<Animator>();
        animator.LeftArm = Part<LimbIK>("Left Arm", rotationRoot);
        animator.RightArm = Part<LimbIK>("Right Arm", rotationRoot);

        // Safe footing and movement test against the same "Ground" mask as the floor and the
        // effects manager.
        go.AddComponent<SafeFooting>().GroundingMask = LayerMask.GetMask("Ground");
        AimAction aim = go.AddComponent<AimAction>();
        aim.RotationRoot = rotationRoot;
        aim.ProjectileSource = projectileSource;
        aim.TargetDisplay = targetDisplay;
        go.AddComponent<MovementAction>().GroundMask = LayerMask.GetMask("Ground");
        go.AddComponent<InteractAction>();
        go.AddComponent<SpellsAction>();
        PickupAction pickup = go.AddComponent<PickupAction>();
        // The pull radius of 4 matches `CoinPullRadiusStat`. Pickup happens only within 1 unit.
        pickup.Radius.BaseValue = 4f;
        pickup.PullForce.BaseValue = 40f;
        pickup.PickupRadius.BaseValue = 1f;
        // The player is activated only after every component has been added and configured.
        go.SetActive(true);
        return player;
    }
}
