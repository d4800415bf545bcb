/*
 * Tests the game's audio by building a GameScene and stepping simulated time with Host.Frame and
 * Host.Run. Results are read from three places: the mixer's exposed parameters through GetFloat,
 * the players' sources and events, and an AudioMeter on the survival player's object. The meter
 * keeps the loudest sample of the last block handed to OnAudioFilterRead, so Peak shows the level
 * that object produces in the frame just run. Most tests build their own scene, and helpers share
 * setup only through their arguments.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class AudioTests : WorldTest
{
    /// <summary>
    /// Reads an exposed mixer parameter by name; the result of GetFloat is ignored, so an unknown
    /// name reads as 0.
    /// </summary>
    static float Mixer(GameScene scene, string name)
    {
        scene.AudioMixer.GetFloat(name, out float value);
        return value;
    }

    /// <summary>
    /// The meter goes on the survival player's own object so that its OnAudioFilterRead sees that
    /// object's audio. The Initialize coroutine is started before Play, and one frame is then run
    /// before the meter is returned.
    /// </summary>
    static AudioMeter StartSurvival(GameScene scene, TextAsset xml)
    {
        SurvivalMusicPlayer survival = scene.SurvivalMusic;
        AudioMeter meter = survival.gameObject.AddComponent<AudioMeter>();
        survival.StartCoroutine(survival.Initialize(xml));
        survival.Play();
        Host.Frame();
        return meter;
    }

    [Fact]
    public void ACrossfadeMovesTheVolumeAcrossThenQueuedFadesRunAndThePlaylistMovesOnWhenATrackEnds()
    {
        GameScene scene = GameScene.Build();
        MusicPlayer music = scene.MusicPlayer;
        AudioSource from = music.CurrentAudioSource, to = music.NotCurrentAudioSource;
        AudioClip theme = AudioClip.Create("Theme", 48000 * 30, 2, 48000, false);
        // Two crossfades are started back to back. The assertions below expect the second one to
        // wait until the first has finished rather than cut in.
        music.StartCoroutine(music.Crossfade(theme, 2f));
        music.StartCoroutine(music.Crossfade(null, 1f));
        Host.Run(1f);
        // Halfway through the 2 s fade, a linear move from 1 to 0 and from 0 to 1 puts both
        // sources at 0.5.
        Assert.Equal(0.5, from.volume, 0.02);
        Assert.Equal(0.5, to.volume, 0.02);
        Host.Run(1.1f);
        Assert.Same(theme, music.CurrentTrack);
        Assert.Same(to, music.CurrentAudioSource);
        Assert.True(to.isPlaying);
        // Another 1.1 s covers the queued 1 s fade to null, after which neither source plays and
        // no track is current.
        Host.Run(1.1f);
        Assert.Null(music.CurrentTrack);
        Assert.False(to.isPlaying || from.isPlaying);

        var changes = new List<AudioClip>();
        music.CurrentTrackChanged += changes.Add;
        music.PlayPlaylist();
        Host.Run(10.5f);
        // The first track is looked up rather than assumed. The next change must be the following
        // entry, wrapping with % 3, so the list is expected to hold three tracks.
        int first = Array.IndexOf(music.MusicTracks, changes[0]);
        Assert.Equal(new[] { music.MusicTracks[first], music.MusicTracks[(first + 1) % 3] }, changes);
    }

    [Fact]
    public void TheSurvivalPlayerFillsBuffersFromItsLoopAndMovesToTheNextLoopAtABarBoundary()
    {
        GameScene scene = GameScene.Build();
        SurvivalMusicPlayer survival = scene.SurvivalMusic;
        // At -1 the crossfade lets only the current loop sound, so Peak tracks one loop at a time.
        survival.Crossfade = -1f;
        AudioMeter meter = StartSurvival(scene, scene.SurvivalMusicXml);
        float start = Time.unscaledTime, time = 0f;
        while (survival.CurrentLoopIndex == 0 && time < 5f)
        {
            Host.Frame();
            time += Time.deltaTime;
            // Each frame the next loop is chosen from elapsed time, as the game would, until the
            // current loop changes or 5 s pass.
            survival.NextLoopIndex = survival.GetLoopIndexForTime(time);
            if (time > 1.1f && survival.CurrentLoopIndex == 0) Assert.Equal(0.2f, meter.Peak, 0.01f);
        }
        Assert.Equal(1, survival.CurrentLoopIndex);
        // The switch must land within one 1/60 s frame of BeatDuration after the start.
        Assert.InRange(Time.unscaledTime - start, survival.BeatDuration - 1 / 60f, survival.BeatDuration + 1 / 60f);
        Host.Frame();
        Assert.Equal(0.4f, meter.Peak, 0.01f);
    }

    [Fact]
    public void ASoundEffectPlaysOncePerFrameFromThePoolAndTheLowPassGlidesDownAndBackUpWhilePaused()
    {
        GameScene scene = GameScene.Build();
        SoundEffect hit = GameScene.Silent("Hit");
        int free = scene.SoundEffectPool.Inactive.Count;
        SoundEffectPoolObject played = hit.Play(Vector3.one);
        // A second Play in the same frame gets null, not a second pool object.
        Assert.Null(hit.Play(Vector3.one));
        Assert.True(played.AudioSource.isPlaying);
        Assert.Equal(free - 1, scene.SoundEffectPool.Inactive.Count);
        Host.Run(0.15f);
        Assert.Equal(free, scene.SoundEffectPool.Inactive.Count);
        hit.Looping = true;
        played = hit.Play(Vector3.one);
        Host.Run(0.5f);
        Assert.True(played.AudioSource.isPlaying);
        Assert.Equal(free - 1, scene.SoundEffectPool.Inactive.Count);

        AudioMixerManager mixer = scene.AudioMixerManager;
        Host.Run(2f);
        // With timeScale at 0 the cutoff still has to move, so the low pass must glide on unscaled
        // time.
        Time.timeScale = 0f;
        var menu = new GameObject("Menu");
        mixer.EnableLowPass(menu);
        Host.Run(0.25f);
        Assert.InRange(Mixer(scene, "LowPassCutoffFreq"), 1000f, 21000f);
        Host.Run(2f);
        Assert.InRange(Mixer(scene, "LowPassCutoffFreq"), 590f, 600f);
        mixer.DisableLowPass(menu);
        Host.Run(2.5f);
        Assert.True(Mixer(scene, "LowPassCutoffFreq") > 21900f);

        mixer.StartCoroutine(mixer.FadeOutAll());
        Host.Run(0.6f);
        // FadeOutAll ends at -99 dB, the same floor that FloatToDB gives for 0.
        Assert.Equal(-99f, Mixer(scene, "Master Volume"));
    }

    [Fact]
    public void VolumesReachTheMixerInDecibels()
    {
        Assert.Equal(0f, AudioUtils.FloatToDB(1f));
        Assert.Equal(-99f, AudioUtils.FloatToDB(0f));
        GameScene scene = GameScene.Build();
        Host.Frame();
        Assert.Equal(0f, Mixer(scene, "Master Volume"));
        scene.Settings.MusicVolume.Value = 0.5f;
        // 20 × log10(0.5) = -6.0206, so half volume reaches the mixer as about -6.02 dB.
        Assert.Equal(-6.02f, Mixer(scene, "Music Volume"), 0.01f);
    }

    [Fact]
    public void TheLoopForATimeLooksAheadByTheBarPositionTakesFractionalMarkersAndStaysOnTheLastLoop()
    {
        GameScene scene = GameScene.Build();
        Assert.Equal(0, scene.SurvivalMusic.GetLoopIndexForTime(1f));
        // A system that writes decimals with a comma reads the file's dotted numbers alike.
        var culture = System.Globalization.CultureInfo.CurrentCulture;
        // Under de-DE a comma is the decimal mark. Markers like 1920.5 must still parse with their
        // fraction, so the reader has to ignore the current culture.
        System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
        StartSurvival(scene, new TextAsset("<song><float name='BPM' value='190'/>"
            + "<obj class='MRangeMarkerEvent'><int name='ID' value='0'/><float name='Start' value='0'/><float name='Length' value='1920.5'/></obj>"
            + "<obj class='MRangeMarkerEvent'><int name='ID' value='1'/><float name='Start' value='1920.5'/><float name='Length' value='1919.5'/></obj></song>"));
        System.Globalization.CultureInfo.CurrentCulture = culture;
        // The loop index switches between 0.6 s and 0.65 s. At 60 s, well past the last marker, it
        // stays on loop 1.
        Assert.Equal(0, scene.SurvivalMusic.GetLoopIndexForTime(0.6f));
        Assert.Equal(1, scene.SurvivalMusic.GetLoopIndexForTime(0.65f));
        Assert.Equal(1, scene.SurvivalMusic.GetLoopIndexForTime(60f));
    }

    [Fact]
    public void TheSurvivalCrossfadeKeepsEqualPower()
    {
        GameScene scene = GameScene.Build();
        AudioMeter meter = StartSurvival(scene, scene.SurvivalMusicXml);
        Host.Run(1.1f);
        // The three settings give the two ends and the middle. The middle expects 0.7071, that is
        // 1/√2, the equal-power point.
        foreach ((float crossfade, float peak) in new[] { (-1f, 0.2f), (0f, 0.7071f), (1f, 0.8f) })
        {
            scene.SurvivalMusic.Crossfade = crossfade;
            Host.Frame();
            Assert.Equal(peak, meter.Peak, 0.01f);
        }
    }
}

/// <summary>Stands where the audio device reads the mixed buffer: keeps the loudest sample of the last block.</summary>
public class AudioMeter : MonoBehaviour
{
    public float Peak;

    /// <summary>
    /// Takes the largest absolute value over the whole interleaved block, so every channel counts.
    /// </summary>
    void OnAudioFilterRead(float[] data, int channels) => Peak = data.Max(System.Math.Abs);
}
