// Debug and developer tools as the scene and a test scene place them: the debug manager (hotkeys behind the
// DebugMode setting), the hidden debug page in the options with its toggles and shop buttons, the old debug
// shop list, the performance overlay and manager, the title's benchmark, and (inactive until a host turns
// them on, as a test scene would load them) the DPS test area with its dummies, a practice dummy and the
// crowd stress test. The player's turn-sprite animator reads the Aseprite export in Data/Player.json.
using System.Linq;
using Unity.AI.Navigation;
using UnityEngine;
using UnityEngine.UI;
using DefaultNamespace;

public partial class GameScene
{
    public DebugManager DebugManager;
    public DebugPanelUI DebugPanel;
    public DebugShopUI DebugShop;
    public PerformanceMonitor PerformanceMonitor;
    public PerformanceManager PerformanceManager;
    public Benchmarking Benchmarking;
    public DPSTester DPSTester;
    public TestDummy TestDummy;
    public PerfTest PerfTest;
    public TextAsset PlayerAnimation;

    static readonly string[] TurnDirections = { "up", "right", "down", "left" };

    void BuildDebug()
    {
        GameObject debug = Object("DebugManager");
        DebugManager = debug.AddComponent<DebugManager>();
        DebugManager.DebugEnemy = EnemyPrefab<TestEnemy>();
        DebugManager.Enemies = EnemyManager.EnemyPools.Select(p => p.Prefab).ToArray();
        DebugManager.Spells = SpellPrefabs.Select(s => s.GetComponent<ShopItem>()).ToArray();
        DebugManager.ShopItemInteractiblePrefab = ShopPedestalPrefab;
        DebugManager.RewardInteractiblePrefab = RewardPrefab;
        DebugManager.ShopItemPrefab = SpellUpgradeTemplate;
        DebugManager.Sections = RunManager.Sections;
        DebugManager.Generator = LevelGenerator;
        debug.SetActive(true);

        BuildDebugPanel();

        GameObject monitor = Object("Performance Monitor");
        PerformanceMonitor = monitor.AddComponent<PerformanceMonitor>();
        PerformanceMonitor.Texture = new Texture2D(1, 1, TextureFormat.RGBA32, false);
        monitor.SetActive(true);
        PerformanceManager = Part<PerformanceManager>("PerformanceManager");

        Benchmarking = Title.Benchmarking;
        Benchmarking.UIRoot = Title.gameObject;
        Benchmarking.Generator = LevelGenerator;
        Benchmarking.Player = Player;
        Benchmarking.ProjectilePool = PlayerProjectiles;
        Benchmarking.EnemyPrefab = EnemyPrefab<ChaserEnemy>();

        BuildDPSTester();
        BuildPerfTest();

        // The player's sprite body: frames cut from a 192x128 sheet by the Aseprite export.
        PlayerAnimation = new TextAsset(System.IO.File.ReadAllText(System.IO.Path.Combine(System.AppContext.BaseDirectory, "Data", "Player.json"))) { name = "Player" };
        TurnSpriteAnimator turn = Player.GetComponent<PlayerAnimator>().TurnSpriteAnimator;
        turn.Animations.Json = PlayerAnimation;
        turn.DirectionSuffixes = TurnDirections;
        turn.Camera = CameraFollow.Camera;
        turn.Animation = TurnSprite("Sprite", turn.transform);
    }

    static TurnSpriteAnimation TurnSprite(string name, Transform parent)
    {
        TurnSpriteAnimation sprite = Part<MeshRenderer>(name, parent).gameObject.AddComponent<TurnSpriteAnimation>();
        sprite.Texture2D = new Texture2D(192, 128, TextureFormat.RGBA32, false);
        sprite.GetComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Turn Sprite")) { name = name };
        sprite.BehindMaterial = new Material(Shader.Find("Turn Sprite Behind")) { name = name + " Behind" };
        sprite.FrameSize = new Vector2Int(32, 32);
        return sprite;
    }

    void BuildDebugPanel()
    {
        DebugPanel = SectionPanel<DebugPanelUI>(Options, "settings_debug");
        Transform t = DebugPanel.transform;
        DebugPanel.DebugModeToggle = UIToggle("settings_debug_mode", t, 200f);
        DebugPanel.ShowFPSToggle = UIToggle("settings_show_fps", t, 150f);
        DebugPanel.ShowFPSGraphsToggle = UIToggle("settings_show_fps_graphs", t, 100f);
        DebugPanel.ShopRoot = UIObject("Shop", t, 0f, 0f).transform;
        DebugPanel.DebugShopButtonUIPrefab = UIPrefab(() =>
        {
            GameObject go = UIObject("Debug Shop Button", null);
            go.AddComponent<Image>();
            DebugShopButtonUI button = go.AddComponent<DebugShopButtonUI>();
            button.Button = go.AddComponent<Button>();
            button.Icon = UIObject("Icon", go.transform, -150f).AddComponent<Image>();
            button.NameText = UIText("Name", go.transform, 0f, 10f);
            button.DescriptionText = UIText("Description", go.transform, 0f, -10f);
            return button;
        });

        GameObject list = UIObject("Debug Shop List", t, 400f, 0f);
        list.AddComponent<CanvasGroup>().alpha = 0f;
        DebugShop = list.AddComponent<DebugShopUI>();
        DebugShop.ButtonPrefab = DebugPanel.DebugShopButtonUIPrefab;
        DebugShop.ScrollRect = list.AddComponent<ScrollRect>();
        DebugShop.ScrollRect.viewport = (RectTransform)list.transform;
        DebugShop.ItemsRoot = DebugShop.ScrollRect.content = (RectTransform)UIObject("Items", list.transform).transform;
        DebugShop.Selectables = new Selectable[0];
    }

    /// <summary>A target: an Entity with a HitBox on the enemies layer that stays where it is put.</summary>
    public static T TestTarget<T>(string name, Vector3 position, Transform parent, float health) where T : Entity
    {
        GameObject go = Object(name, parent);
        go.layer = LayerMask.NameToLayer("Enemies");
        go.transform.position = position;
        CapsuleCollider capsule = go.AddComponent<CapsuleCollider>();
        capsule.radius = 0.5f;
        capsule.height = 2f;
        capsule.center = Vector3.up;
        go.AddComponent<Rigidbody>().isKinematic = true;
        Health hp = go.AddComponent<Health>();
        hp.Max = hp.Amount = health;
        go.AddComponent<HitBox>().Health = hp;
        go.AddComponent<FlashSprite>();
        Part<SpriteRenderer>("Sprite", go.transform).gameObject.AddComponent<Squash>();
        T target = go.AddComponent<T>();
        go.SetActive(true);
        return target;
    }

    /// <summary>The DPS test scene's objects: the tester where the player stands, three dummies ahead and a practice dummy aside.</summary>
    void BuildDPSTester()
    {
        GameObject area = Object("DPS Test");
        area.transform.position = new Vector3(0f, 0.05f, -6f);
        // The test area stands on its own ground, apart from the levels.
        GameObject ground = new GameObject("Ground") { layer = LayerMask.NameToLayer("Ground") };
        ground.transform.SetParent(area.transform, false);
        BoxCollider box = ground.AddComponent<BoxCollider>();
        box.size = new Vector3(20f, 1f, 20f);
        box.center = new Vector3(0f, -0.5f, 0f);
        DPSTester = area.AddComponent<DPSTester>();
        DPSTester.Player = Player;
        DPSTester.Dummies = new[]
        {
            TestTarget<DPSDummy>("DPS Dummy", new Vector3(0f, 0f, 0f), area.transform, 100000f),
            TestTarget<DPSDummy>("DPS Dummy Left", new Vector3(-2.5f, 0f, 1f), area.transform, 100000f),
            TestTarget<DPSDummy>("DPS Dummy Right", new Vector3(2.5f, 0f, 1f), area.transform, 100000f),
        };
        DPSTester.Duration = 1.5f;
        DPSTester.SpellsToTest = new Spell[] { SpellPrefab<ProjectileSpell>(), SpellPrefab<PulseProjectileSpell>(), SpellPrefab<BoomerangSpell>() }
            .Select(s => s.GetComponent<ShopItem>()).ToArray();
        DPSTester.HUD = UIManager.HUD.GetComponent<CanvasGroup>();
        DPSTester.BarTexture = new Texture2D(1, 1, TextureFormat.RGBA32, false);

        TestDummy = TestTarget<TestDummy>("Practice Dummy", new Vector3(6f, 0f, -4f), area.transform, 100f);
        TestDummy.gameObject.AddComponent<DPSVisualizer>().Interval = 1f;

        // A boomerang still out when a test ends goes with it.
        SpellPrefab<BoomerangSpell>().ProjectilePrefab.gameObject.AddComponent<RemoveOnTestEnd>();
    }

    /// <summary>The crowd stress scene's runner: a navmesh surface to build, two spells to buy and the enemy to crowd with.</summary>
    void BuildPerfTest()
    {
        GameObject go = Object("Perf Test");
        go.AddComponent<NavMeshSurface>();
        PerfTest = go.AddComponent<PerfTest>();
        PerfTest.Player = Player;
        PerfTest.HUD = UIManager.HUD;
        PerfTest.ShopItems = new[] { SpellPrefab<PulseProjectileSpell>().GetComponent<ShopItem>() };
        PerfTest.CameraBounds = CameraFollow.Bounds;
        PerfTest.Enemy = EnemyPrefab<ChaserEnemy>();
    }
}
