// The host's part of the start: builds the objects that the game's scene and prefabs would hold,
// in the order the scene would enable them, and sets the script execution order. Art and sound are blank placeholders; values that a
// prefab would hold get plain working numbers.
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;
using UnityEngine.VFX;
using UnityEngine.VFX.Utility;

public partial class GameScene
{
    public PlatformManager PlatformManager;
    public Settings Settings;
    public GameManager GameManager;
    public CameraFade CameraFade;
    public CameraFollow CameraFollow;
    public LocalizationManager LocalizationManager;
    public DifficultySetting[] Difficulties;

    /// <summary>Starts an object inactive so its fields can be set before Awake and OnEnable, as a scene load does.</summary>
    public static GameObject Object(string name, Transform parent = null)
    {
        var go = new GameObject(name);
        go.SetActive(false);
        if (parent != null) go.transform.SetParent(parent, false);
        return go;
    }

    /// <summary>A placeholder object with a component, for fields a scene would fill with art or sound.</summary>
    public static T Part<T>(string name, Transform parent = null) where T : Component
    {
        var go = new GameObject(name);
        if (parent != null) go.transform.SetParent(parent, false);
        return go.AddComponent<T>();
    }

    /// <summary>The camera rig: it follows Source toward Target inside the level's Bounds.</summary>
    void BuildCamera()
    {
        GameObject rig = Object("Camera Rig");
        CameraFollow = rig.AddComponent<CameraFollow>();
        CameraFollow.Rotation = new GameObject("Rotation").transform;
        CameraFollow.Rotation.SetParent(rig.transform, false);
        CameraFollow.Distance = new GameObject("Distance").transform;
        CameraFollow.Distance.SetParent(CameraFollow.Rotation, false);
        CameraFollow.Camera = Part<Camera>("Main Camera", CameraFollow.Distance);
        CameraFollow.Camera.tag = "MainCamera";
        BoxCollider bounds = Part<BoxCollider>("Camera Bounds");
        bounds.isTrigger = true;
        bounds.size = new Vector3(20f, 1f, 20f);
        CameraFollow.Bounds = bounds;
        CameraFollow.Source = CameraFollow.Target = new GameObject("Camera Focus").transform;
        rig.SetActive(true);
    }

    /// <summary>The localization tables shipped in Data/Localization, English first.</summary>
    static TextAsset[] LocalizationTables()
    {
        string folder = System.IO.Path.Combine(System.AppContext.BaseDirectory, "Data", "Localization");
        return System.IO.Directory.GetFiles(folder, "*.txt")
            .OrderBy(f => System.IO.Path.GetFileNameWithoutExtension(f) == "English" ? 0 : 1)
            .Select(f => new TextAsset(System.IO.File.ReadAllText(f)) { name = System.IO.Path.GetFileNameWithoutExtension(f) })
            .ToArray();
    }

    /// <summary>Gives a VisualEffect the properties a custom-bound effect exposes and the binder that fills them.</summary>
    public static VFXPropertyBinder BindCustomVFX(VisualEffect effect)
    {
        ExposedProperty map = "AttributeMap", count = "ItemCount";
        effect.SetTexture(map, null);
        effect.SetInt(count, 0);
        VFXPropertyBinder binder = effect.GetComponent<VFXPropertyBinder>();
        if (binder == null) binder = effect.gameObject.AddComponent<VFXPropertyBinder>();
        effect.gameObject.AddComponent(typeof(EffectsManager).Assembly.GetType("CustomVFXBinder"));
        return binder;
    }

    public static T Asset<T>(string name) where T : ScriptableObject
    {
        T asset = ScriptableObject.CreateInstance<T>();
        asset.name = name;
        return asset;
    }

    /// <summary>The managers that every scene of the game holds: the platform, settings, localization, the fade and the game manager.</summary>
    void BuildCore()
    {
        // The project's script execution order: the enemy pools fill before the title can start the benchmark, and the
        // screen stack leaves only its top screen interactable after the screens have run.
        Host.ExecutionOrder[typeof(EnemyManager)] = -100;
        Host.ExecutionOrder[typeof(UIManager)] = 100;

        GameObject platform = Object("PlatformManager");
        PlatformManager = platform.AddComponent<PlatformManager>();
        PlatformManager.SteamPlatform = Asset<SteamPlatform>("SteamPlatform");
        platform.SetActive(true);

        GameObject settings = Object("Settings");
        Settings = settings.AddComponent<Settings>();
        Settings.SSAOSRF = Asset<Blit>("SSAO");
        Settings.RimLightSRF = Asset<Blit>("RimLight");
        Settings.ColorGradeSRF = Asset<Blit>("ColorGrade");
        Settings.MainLight = new GameObject("Main Light").AddComponent<Light>();
        Settings defaults = Settings;
        defaults.MasterVolume.Value = defaults.MusicVolume.Value = defaults.SoundEffectsVolume.Value = defaults.ScreenShake.Value = 1f;
        defaults.Resolution.Value = Screen.currentResolution;
        defaults.WindowMode.Value = WindowMode.FullScreen;
        foreach (Modifiable<bool> quality in new[] { defaults.QualitySSAO, defaults.QualityRimLight, defaults.QualityShadows, defaults.QualityColorGrade, defaults.QualitySquash,
            defaults.QualityTrails, defaults.QualityProjectileSquash, defaults.QualityFlash, defaults.QualityDamageNumbers, defaults.ShowIntro, defaults.AutomaticallySubmitScore, defaults.LeaderboardTop })
            quality.Value = true;
        settings.SetActive(true);

        GameObject localization = Object("LocalizationManager");
        LocalizationManager = localization.AddComponent<LocalizationManager>();
        LocalizationManager.Sources = LocalizationTables();
        localization.SetActive(true);

        GameObject fade = Object("CameraFade");
        CameraFade = fade.AddComponent<CameraFade>();
        CameraFade.Image = fade.AddComponent<Image>();
        CameraFade.FadeOutAudioClip = fade.AddComponent<AudioSource>();
        CameraFade.FadeInAudioClip = fade.AddComponent<AudioSource>();
        fade.SetActive(true);

        GameObject game = Object("GameManager");
        GameManager = game.AddComponent<GameManager>();
        GameManager.TimeScale.BaseValue = 1f;
        Difficulties = new[] { Asset<DifficultySetting>("Easy"), Asset<DifficultySetting>("Normal"), Asset<DifficultySetting>("Hard") };
        Difficulties[0].PlayerHealth = 100;
        Difficulties[2].PlayerHealth = 40;
        Difficulties[2].EnemyHealthMultiplier = 1.5f;
        Difficulties[2].ScoreMultiplier = 2;
        GameManager.Difficulties = Difficulties;
        game.SetActive(true);
    }

    public static GameScene Build()
    {
        var scene = new GameScene();
        scene.BuildCore();
        scene.BuildCamera();
        // Each part of the game adds its objects here, in the order the scene enables them.
        scene.BuildPlayer();
        scene.BuildAudio();
        scene.BuildLevels();
        scene.BuildMenus();
        scene.BuildSpells();
        scene.BuildBlessings();
        scene.BuildEnemies();
        scene.BuildRun();
        scene.BuildLeaderboards();
        scene.BuildDebug();
        scene.BuildBosses();
        scene.BuildVisuals();
        return scene;
    }
}
