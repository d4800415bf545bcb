/*
 * Holds global game state: pause requests from objects, a stacked time-scale stat, seed and
 * difficulty data, and a performance monitor. Update drops destroyed pausers and sets
 * Time.timeScale to zero while any pauser remains, and to TimeScale.Value otherwise.
 * FadeThenReloadScene disables UI input, fades the camera and then all audio, and loads the Game
 * scene.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Profiling;
using UnityEngine.SceneManagement;
using UnityEngine.XR;
using Debug = UnityEngine.Debug;

public class GameManager : Singleton<GameManager>
{
    List<GameObject> pausers = new();

    public int Seed;
    public bool RandomizeSeed = true;

    public StackStat<float> TimeScale;

    public bool StartWithBlackout = true;

    public bool Paused => pausers.Count > 0;

    public PerformanceMonitor PerformanceMonitor { get; private set; }

    public void Pause(GameObject gameObject)
    {
        pausers.Add(gameObject);
    }

    public void Unpause(GameObject gameObject)
    {
        pausers.Remove(gameObject);
    }

    void OnEnable()
    {
        Instance.CleanUp();

        PerformanceMonitor = GetComponent<PerformanceMonitor>();

        if (StartWithBlackout) Singleton<CameraFade>.Instance.SetFadedOut();
        else Singleton<CameraFade>.Instance.SetFadedIn();
    }

    public IEnumerator FadeThenReloadScene()
    {
        Singleton<UIManager>.Instance.EventSystem.enabled = false;
        yield return Singleton<CameraFade>.Instance.FadeOut();
        yield return Singleton<AudioMixerManager>.Instance.FadeOutAll();
        ReloadScene();
    }

    void Update()
    {
        // Unity's overloaded == makes destroyed GameObjects compare equal to null, so a pauser
        // destroyed without calling Unpause is dropped here instead of keeping the game paused.
        pausers.RemoveAll(pauser => (pauser == null));
        Time.timeScale = (Paused ? 0f : 1f) * TimeScale.Value;
    }

    private void ReloadScene()
    {
        SceneManager.LoadScene("Game");
    }

    public void CleanUp()
    {
        System.GC.Collect();
    }

    public DifficultySetting[] Difficulties;
}
