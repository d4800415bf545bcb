using UnityEngine;

/// <summary>
/// Survives scene loads and forwards per-frame update and quit to the chosen platform.
/// </summary>
public class PlatformManager : Singleton<PlatformManager>
{
    [Header("Platforms")]
    public Platform VanillaPlatform;
    public Platform SteamPlatform;
    public Platform SwitchPlatform;
    public Platform Platform { get; private set; }

    void OnEnable()
    {
        // A duplicate manager from a reloaded scene destroys itself, so the platform is never
        // initialized twice.
        if (_instance != null)
        {
            Destroy(gameObject);
            return;
        }
        DontDestroyOnLoad(gameObject);

        // Always Steam here; the other platform fields are not chosen.
        Platform = SteamPlatform;
        Debug.Log($"Initializing {Platform}");
        Platform.Initialize();
    }

    void Update()
    {
        // A duplicate from a reloaded scene has no platform until it is gone at the end of the frame.
        if (Platform != null)
            Platform.Update();
    }

    void OnApplicationQuit()
    {
        Debug.Log($"Shutting down {Platform}");
        Platform.Shutdown();
    }
}
