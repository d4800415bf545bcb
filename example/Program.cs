// The start: the game as its build runs it on the engine stand-in. The first scene is the logos splash
// (the host ends its video), which loads the game scene and its title; the frame loop runs for the
// simulated seconds given on the command line, then the window closes (Application.Quit: the platform
// shuts down and writes pending settings). Prints what the game logs; exit 1 if the game threw.
using System.Globalization;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Program
{
    const float VideoSeconds = 3f;

    public static int Main(string[] args)
    {
        float seconds = args.Length > 0 && float.TryParse(args[0], NumberStyles.Float, CultureInfo.InvariantCulture, out float s) ? s : 10f;
        Host.SceneBuilder = GameScene.LoadScene;
        SceneManager.LoadScene("Logos");
        Host.Frame();
        Debug.Log($"[host] scene {SceneManager.GetActiveScene().name}: the video plays");
        Host.Run(VideoSeconds);
        Object.FindObjectOfType<LogosUI>().VideoPlayer.HostFinish();
        Host.Run(seconds);
        Debug.Log($"[host] scene {SceneManager.GetActiveScene().name}, {Singleton<UIManager>.Instance.CurrentContext?.name} open; the window closes after {Time.frameCount} frames");
        Application.Quit();
        return Host.Exceptions.Count == 0 ? 0 : 1;
    }
}
