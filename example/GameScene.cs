// The host's part of the start: builds the objects that the game's scene and prefabs would hold,
// in the order the scene would enable them. Art and sound are blank placeholders; values that a
// prefab would hold get plain working numbers.
using UnityEngine;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;

public class GameScene
{
    public PlatformManager PlatformManager;
    public Settings Settings;
    public GameManager GameManager;
    public CameraFade CameraFade;
    public DifficultySetting[] Difficulties;

    /// <summary>Starts an object inactive so its fields can be set before Awake and OnEnable, as a scene load does.</summary>
    public static GameObject Object(string name, Transform parent = null)
    {
        var go = new GameObject(name);
        go.SetActive(false);
        if (parent != null) go.transform.SetParent(parent, false);
        return go;
    }

    public static T Asset<T>(string name) where T : ScriptableObject
    {
        T asset = ScriptableObject.CreateInstance<T>();
        asset.name = name;
        return asset;
    }

    public static GameScene Build()
    {
        var scene = new GameScene();

        GameObject platform = Object("PlatformManager");
        scene.PlatformManager = platform.AddComponent<PlatformManager>();
        scene.PlatformManager.SteamPlatform = Asset<SteamPlatform>("SteamPlatform");
        platform.SetActive(true);

        GameObject settings = Object("Settings");
        scene.Settings = settings.AddComponent<Settings>();
        scene.Settings.SSAOSRF = Asset<Blit>("SSAO");
        scene.Settings.RimLightSRF = Asset<Blit>("RimLight");
        scene.Settings.ColorGradeSRF = Asset<Blit>("ColorGrade");
        scene.Settings.MainLight = new GameObject("Main Light").AddComponent<Light>();
        Settings defaults = scene.Settings;
        defaults.MasterVolume.Value = defaults.MusicVolume.Value = defaults.SoundEffectsVolume.Value = defaults.ScreenShake.Value = 1f;
        defaults.Resolution.Value = Screen.currentResolution;
        defaults.WindowMode.Value = WindowMode.FullScreen;
        foreach (Modifiable<bool> quality in new[] { defaults.QualitySSAO, defaults.QualityRimLight, defaults.QualityShadows, defaults.QualityColorGrade, defaults.QualitySquash,
            defaults.QualityTrails, defaults.QualityProjectileSquash, defaults.QualityFlash, defaults.QualityDamageNumbers, defaults.ShowIntro, defaults.AutomaticallySubmitScore, defaults.LeaderboardTop })
            quality.Value = true;
        settings.SetActive(true);

        GameObject fade = Object("CameraFade");
        scene.CameraFade = fade.AddComponent<CameraFade>();
        scene.CameraFade.Image = fade.AddComponent<Image>();
        scene.CameraFade.FadeOutAudioClip = fade.AddComponent<AudioSource>();
        scene.CameraFade.FadeInAudioClip = fade.AddComponent<AudioSource>();
        fade.SetActive(true);

        GameObject game = Object("GameManager");
        scene.GameManager = game.AddComponent<GameManager>();
        scene.GameManager.TimeScale.BaseValue = 1f;
        scene.Difficulties = new[] { Asset<DifficultySetting>("Easy"), Asset<DifficultySetting>("Normal"), Asset<DifficultySetting>("Hard") };
        scene.Difficulties[0].PlayerHealth = 100;
        scene.Difficulties[2].PlayerHealth = 40;
        scene.Difficulties[2].EnemyHealthMultiplier = 1.5f;
        scene.Difficulties[2].ScoreMultiplier = 2;
        scene.GameManager.Difficulties = scene.Difficulties;
        game.SetActive(true);

        return scene;
    }
}
