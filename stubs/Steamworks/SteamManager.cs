// Stand-in for the Steamworks.NET sample SteamManager component: starts the Steam stand-in on Awake, pumps
// its call results every frame and shuts it down on quit or destroy. One instance; later ones destroy themselves.
using Steamworks;
using UnityEngine;

public class SteamManager : MonoBehaviour
{
    static SteamManager instance;
    bool initialized;

    static SteamManager() => Host.Resetting += () => instance = null;

    public static bool Initialized => instance != null && instance.initialized;

    void Awake()
    {
        if (instance != null) {
            Destroy(gameObject);
            return;
        }
        instance = this;
        DontDestroyOnLoad(gameObject);
        initialized = SteamAPI.Init();
        if (initialized) Debug.Log("[Steamworks] initialized as " + SteamFriends.GetPersonaName());
    }

    void Update()
    {
        if (initialized) SteamAPI.RunCallbacks();
    }

    void OnApplicationQuit() => ShutDown();

    void OnDestroy()
    {
        if (instance != this) return;
        ShutDown();
        instance = null;
    }

    void ShutDown()
    {
        if (!initialized) return;
        initialized = false;
        SteamAPI.Shutdown();
    }
}
