// Music and sound: the music player with a playlist of silent tracks, the mixer and its manager,
// the sound effect pool under the ObjectPoolManager, and the survival music: the Addressables entry
// holding a generated tone, the marker XML from Data/ and the player on an object with an AudioSource.
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Audio;

public partial class GameScene
{
    public MusicPlayer MusicPlayer;
    public AudioMixer AudioMixer;
    public AudioMixerManager AudioMixerManager;
    public SoundEffectPool SoundEffectPool;
    public AddressableManager AddressableManager;
    public SurvivalMusicPlayer SurvivalMusic;
    public TextAsset SurvivalMusicXml;

    /// <summary>Stereo 48 kHz, four bars of eight beats at 190 BPM; each bar restarts a 440 Hz tone, bar k at 0.2·(k+1).</summary>
    public static AudioClip SurvivalTone()
    {
        int bar = (int)(48000 * 60 / 190f * 8);
        float[] data = new float[bar * 4 * 2];
        for (int n = 0; n < bar * 4; n++)
            data[2 * n] = data[2 * n + 1] = 0.2f * (n / bar + 1) * Mathf.Sin(2 * Mathf.PI * 440 * (n % bar) / 48000f);
        AudioClip clip = AudioClip.Create("Survival Music", bar * 4, 2, 48000, false);
        clip.SetData(data, 0);
        return clip;
    }

    void BuildMixer()
    {
        GameObject mixer = Object("AudioMixerManager");
        AudioMixerManager = mixer.AddComponent<AudioMixerManager>();
        AudioMixerManager.AudioMixer = AudioMixer = new AudioMixer { name = "Mixer" };
        mixer.SetActive(true);
    }

    void BuildAudio()
    {
        GameObject music = Object("MusicPlayer");
        MusicPlayer = music.AddComponent<MusicPlayer>();
        MusicPlayer.AudioSourceA = music.AddComponent<AudioSource>();
        MusicPlayer.AudioSourceB = music.AddComponent<AudioSource>();
        MusicPlayer.MusicTracks = new[] { 1, 2, 3 }.Select(i => AudioClip.Create("Track " + i, 48000 * 8, 2, 48000, false)).ToArray();
        music.SetActive(true);

        BuildMixer();

        GameObject source = Host.Prefab("Sound Effect Source");
        SoundEffectPoolObject sound = source.AddComponent<SoundEffectPoolObject>();
        sound.AudioSource = source.AddComponent<AudioSource>();
        ObjectPoolManager.SoundEffectSource = SoundEffectPool = Pool<SoundEffectPool, SoundEffectPoolObject>("Sound Effects", sound, ObjectPoolManager.transform);

        GameObject addressables = Object("AddressableManager");
        AddressableManager = addressables.AddComponent<AddressableManager>();
        AddressableManager.SurvivalMusic = new AssetReferenceT<AudioClip>();
        AddressableManager.SurvivalMusic.SetAsset(SurvivalTone());
        addressables.SetActive(true);

        SurvivalMusicXml = new TextAsset(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Data", "SurvivalMusic.xml")));
        GameObject survival = Object("Survival Music");
        AudioSource survivalSource = survival.AddComponent<AudioSource>();
        SurvivalMusic = survival.AddComponent<SurvivalMusicPlayer>();
        SurvivalMusic.CurrentLoopIndex = SurvivalMusic.NextLoopIndex = 0;
        SurvivalMusic.CrossfadeIndex = 3;
        survival.SetActive(true);
        // Play On Awake without a clip: the source plays what OnAudioFilterRead writes.
        survivalSource.Play();
    }
}
