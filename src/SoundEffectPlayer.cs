using UnityEngine;


public class SoundEffectPlayer : MonoBehaviour
{
    public SoundEffect SoundEffect;

    public bool PlayOnStart = true;
    public float Delay;
    public float Volume = 1;
    public float Pitch = 1;

    private SoundEffectPoolObject poolObject;
    void Start()
    {
        if (PlayOnStart)
        {
            if (Delay <= 0)
                Play();
            else
                Invoke(nameof(Play), Delay);
        }
    }


    private void OnDestroy()
    {
        // Only drops the reference; a playing sound keeps going and returns to its pool itself, a
        // looping one when its pool is despawned.
        poolObject = null;
    }

    public void Play()
    {
        if (SoundEffect == null)
            return;

        poolObject = SoundEffect.Play(transform.position, Volume, Pitch);
    }

    // Animation events must return void
    public void AnimPlay(SoundEffect soundEffect)
    {
        SoundEffect = soundEffect;
        Play();
    }
}
