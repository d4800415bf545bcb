/*
 * Asset describing a sound with several clip variations. Play picks a random variation, takes a
 * source from the shared pool at the given position, and plays it with the asset's volume and
 * pitch scaled by the caller's, plus a random pitch jitter. It returns the pooled object, or null
 * when nothing plays.
 */
using UnityEngine;

[CreateAssetMenu]
public class SoundEffect : ScriptableObject
{
    public AudioClip[] Variations;
    [Range(0, 1)]
    public float PitchVariation;
    [Range(0, 2)]
    public float Volume = 1;
    [Range(0, 2)]
    public float Pitch = 1;
    [System.NonSerialized]
    private float lastPlayed = -1;
    public bool Looping = false;

    public SoundEffectPoolObject Play(Vector3 position, float volume = 1, float pitch = 1)
    {
        // At most one play per asset per frame: a second call with the same Time.time returns
        // null.
        if (Time.time == lastPlayed)
            return null;

        if (Singleton<ObjectPoolManager>.Instance == null || Singleton<ObjectPoolManager>.Instance.SoundEffectSource == null || Singleton<ObjectPoolManager>.Instance.SoundEffectSource.Inactive.Count == 0)
            return null;

        if (Variations == null || Variations.Length == 0)
            return null;
        var clip = Variations[Random.Range(0 , Variations.Length)];
        if (clip == null)
            return null;

        var spawn = Singleton<ObjectPoolManager>.Instance.SoundEffectSource.Spawn(position, Quaternion.identity);
        spawn.AudioSource.loop = Looping;

        spawn.Play(clip, volume * Volume, pitch * Pitch + Random.Range(-PitchVariation, PitchVariation));


        lastPlayed = Time.time;
        return spawn;
    }

    public SoundEffectPoolObject Play(float volume = 1, float pitch = 1)
    {
        return Play(Vector3.zero, volume, pitch);
    }
}
