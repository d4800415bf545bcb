// Stand-in for the Unity engine: SceneManagement. Loading a scene destroys every object not kept by
// DontDestroyOnLoad at the end of the frame and asks the host's SceneBuilder to build the scene again.
namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        public static Scene GetActiveScene() => new Scene { name = Host.ActiveScene };

        public static void LoadScene(string sceneName) => Host.RequestScene(sceneName);
    }
}
