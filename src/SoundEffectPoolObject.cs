using UnityEngine;

public class SoundEffectPoolObject : MonoBehaviour, IPoolObject<SoundEffectPoolObject>
{
    public AudioSource AudioSource;

    private ObjectPool<SoundEffectPoolObject> pool;
    public ObjectPool<SoundEffectPoolObject> Pool { get => pool; set => pool = value; }

    public void Despawn()
    {
        AudioSource.Stop();
        AudioSource.clip = null;
    }

    public void Initialize()
    {
    }

    public void Spawn()
    {
    }

    public void Play(AudioClip clip, float volume = 1, float pitch = 1)
    {
        AudioSource.clip = clip;
        AudioSource.volume = volume;
        AudioSource.pitch = pitch;
        AudioSource.Play();
        // Cancels an earlier return timer so a reused source is not despawned in the middle of its
        // new clip.
        CancelInvoke(nameof(DespawnDelayed));
        // Clip length is at normal pitch, so lower pitch can be cut off and higher pitch holds the
        // source briefly past the end. A looping source plays until it is despawned.
        if (!AudioSource.loop)
            Invoke(nameof(DespawnDelayed), clip.length);
    }


    public void DespawnDelayed()
    {
        Pool.Despawn(this);
    }
}
