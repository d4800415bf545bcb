/*
 * Drives an audio mixer from settings and runtime requests. It subscribes to the three volume
 * settings' Modified events in OnEnable and pushes their current values in Start, so the mixer
 * matches the settings from the first frame. Any object can ask for a low-pass filter; while at
 * least one request is held, Update eases the cutoff toward 590 Hz, and otherwise toward 22000 Hz.
 * FadeOutAll ramps master volume down from its current setting over half a second of unscaled
 * time.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

public class AudioMixerManager : Singleton<AudioMixerManager>
{
    public AudioMixer AudioMixer;
    public float CutoffSmooth = 4;

    /// <summary>
    /// Requests are counted, not keyed: adding the same object twice needs two DisableLowPass calls
    /// before the filter lifts.
    /// </summary>
    List<Object> lowPassWanters = new List<Object>();
    private float currentCutoff = 0;


    public void EnableLowPass(Object gameObject)
    {
        lowPassWanters.Add(gameObject);
    }

    public void DisableLowPass(Object gameObject)
    {
        lowPassWanters.Remove(gameObject);
    }

    void OnEnable()
    {
        Singleton<Settings>.Instance.MasterVolume.Modified += OnMasterVolumeModified;
        Singleton<Settings>.Instance.SoundEffectsVolume.Modified += OnSoundEffectsVolumeModified;
        Singleton<Settings>.Instance.MusicVolume.Modified += OnMusicVolumeModified;
    }

    void Start()
    {
        OnMasterVolumeModified(Singleton<Settings>.Instance.MasterVolume.Value);
        OnSoundEffectsVolumeModified(Singleton<Settings>.Instance.SoundEffectsVolume.Value);
        OnMusicVolumeModified(Singleton<Settings>.Instance.MusicVolume.Value);
    }

    void Update()
    {
        var targetCutoff = 22000f;
        if (lowPassWanters.Count > 0) targetCutoff = 590f;
        // Exponential easing on unscaled time, so it keeps moving while the game is paused; with
        // CutoffSmooth 4 at 60 fps, each frame closes about 6.7% of the remaining gap.
        currentCutoff = Mathf.Lerp(currentCutoff, targetCutoff, Time.unscaledDeltaTime * CutoffSmooth);
        AudioMixer.SetFloat("LowPassCutoffFreq", currentCutoff);
    }

    public IEnumerator FadeOutAll() {
        var volume = Singleton<Settings>.Instance.MasterVolume.Value;
        yield return CoroutineUtils.DurationUpdate(.5f, (float t) => {
            AudioMixer.SetFloat("Master Volume", AudioUtils.FloatToDB((1 - t / .5f) * volume));
            return false;
        }, unscaledTime: true);
    }

    public void OnSoundEffectsVolumeModified(float value)
    {
        AudioMixer.SetFloat("Sound Effects Volume", AudioUtils.FloatToDB(value));
    }

    public void OnMusicVolumeModified(float value)
    {
        AudioMixer.SetFloat("Music Volume", AudioUtils.FloatToDB(value));
    }

    public void OnMasterVolumeModified(float value)
    {
        AudioMixer.SetFloat("Master Volume", AudioUtils.FloatToDB(value));
    }
}
