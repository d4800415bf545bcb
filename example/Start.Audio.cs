// Music and sound from the start: a crossfade and the playlist, sound effects from the pool, a volume
// setting and a low-pass request at the mixer, and the survival music driven the way ArenaMode drives it.
using System;
using System.Linq;
using UnityEngine;

/// <summary>Sits after a filter on the same object and keeps the loudest sample of the last buffer, as a level meter would.</summary>
public class AudioMeter : MonoBehaviour
{
    public float Peak;

    void OnAudioFilterRead(float[] data, int channels) => Peak = data.Max(Math.Abs);
}

public static class AudioStart
{
    public static void Run(GameScene scene, int seed)
    {
        MusicPlayer music = scene.MusicPlayer;
        music.CurrentTrackChanged += clip => Console.WriteLine($"  [{Time.time:0.00}s] music now {(clip != null ? clip.name : "silent")}");
        AudioSource from = music.CurrentAudioSource, to = music.NotCurrentAudioSource;
        music.StartCoroutine(music.Crossfade(AudioClip.Create("Title Theme", 48000 * 30, 2, 48000, false), 2f));
        Host.Run(1f);
        Console.WriteLine($"Crossfade halfway: outgoing volume {from.volume:0.00}, incoming {to.volume:0.00}");
        Host.Run(1.1f);
        Console.WriteLine("Playlist of 8 s tracks:");
        music.PlayPlaylist();
        Host.Run(11f);

        SoundEffect hit = GameScene.Silent("Hit");
        hit.PitchVariation = 0.1f;
        SoundEffectPoolObject first = hit.Play(Vector3.zero), second = hit.Play(Vector3.one);
        Console.WriteLine($"Sound effect played twice in a frame: first {(first != null ? $"at pitch {first.AudioSource.pitch:0.00}" : "dropped")}, second {(second != null ? "played" : "dropped")}; free sources {scene.SoundEffectPool.Inactive.Count}");
        Host.Run(0.2f);
        Console.WriteLine($"After the {hit.Variations[0].length} s clip: free sources {scene.SoundEffectPool.Inactive.Count}");

        GameObject torch = GameScene.Object("Torch");
        torch.AddComponent<AudioSource>();
        torch.AddComponent<RandomAudioSource>();
        SoundEffectPlayer crackle = torch.AddComponent<SoundEffectPlayer>();
        crackle.SoundEffect = GameScene.Silent("Crackle");
        crackle.Delay = 0.5f;
        torch.SetActive(true);
        Host.Run(0.3f);
        int free = scene.SoundEffectPool.Inactive.Count;
        Host.Run(0.3f);
        Console.WriteLine($"Torch: random pitch {torch.GetComponent<AudioSource>().pitch:0.00}; its sound played after its delay: {free - scene.SoundEffectPool.Inactive.Count == 1}");
        free = scene.SoundEffectPool.Inactive.Count;
        crackle.AnimPlay(hit);
        Console.WriteLine($"Animation event played {crackle.SoundEffect.name}: free sources {free} → {scene.SoundEffectPool.Inactive.Count}");

        float previous = scene.Settings.SoundEffectsVolume.Value;
        scene.Settings.SoundEffectsVolume.Value = 0.5f;
        scene.AudioMixer.GetFloat("Sound Effects Volume", out float db);
        Console.WriteLine($"Sound effects volume 0.5 reaches the mixer as {db:0.0} dB");
        scene.Settings.SoundEffectsVolume.Value = previous;

        var menu = new GameObject("Menu");
        scene.AudioMixerManager.EnableLowPass(menu);
        Console.WriteLine("Low-pass requested, cutoff: " + string.Join(" → ", Enumerable.Range(0, 5).Select(_ => Cutoff(scene, 0.5f))) + " Hz");
        scene.AudioMixerManager.DisableLowPass(menu);
        Console.WriteLine("Low-pass released, cutoff: " + string.Join(" → ", Enumerable.Range(0, 5).Select(_ => Cutoff(scene, 0.5f))) + " Hz");

        // ArenaMode.Play: Initialize with MusicXml, fade the music player out, Play; then each frame its loop asks for the
        // loop of the arena time and its Update moves Crossfade toward -1 (main loop alone until a spell is picked) or 1.
        SurvivalMusicPlayer survival = scene.SurvivalMusic;
        AudioMeter meter = survival.gameObject.AddComponent<AudioMeter>();
        survival.StartCoroutine(survival.Initialize(scene.SurvivalMusicXml));
        music.StartCoroutine(music.Crossfade(null, 2, false));
        survival.Play();
        Console.WriteLine($"Survival music: bar {survival.BeatDuration:0.00} s; spell picked at 6 s");
        float time = 0f;
        for (int s = 1; s <= 11; s++)
        {
            while (time < s)
            {
                Host.Frame();
                time += Time.deltaTime;
                survival.NextLoopIndex = survival.GetLoopIndexForTime(time);
                bool shouldStop = time < 6f;
                survival.Crossfade = Mathf.MoveTowards(survival.Crossfade, shouldStop ? -1 : 1, Time.unscaledDeltaTime * (shouldStop ? 5 : 1));
            }
            Console.WriteLine($"  {time:0.0}s: loop {survival.CurrentLoopIndex} (next {survival.NextLoopIndex}), crossfade {survival.Crossfade:0.00}, buffer peak {meter.Peak:0.00}");
        }

        AudioMixerManager mixer = scene.AudioMixerManager;
        mixer.StartCoroutine(mixer.FadeOutAll());
        Host.Run(0.6f);
        scene.AudioMixer.GetFloat("Master Volume", out db);
        Console.WriteLine($"FadeOutAll before a reload: master volume {db:0} dB");
        mixer.OnMasterVolumeModified(scene.Settings.MasterVolume.Value);
    }

    static string Cutoff(GameScene scene, float seconds)
    {
        Host.Run(seconds);
        scene.AudioMixer.GetFloat("LowPassCutoffFreq", out float cutoff);
        return cutoff.ToString("0");
    }
}
