using UnityEngine;

public class RandomAudioSource : MonoBehaviour
{
    public float MinPitch = 0.9f;
    public float MaxPitch = 1.1f;
    // Start is called before the first frame update
    void Start()
    {
        // Pitch is chosen once per object, before its sound is heard.
        GetComponent<AudioSource>().pitch = Random.Range(MinPitch, MaxPitch);

    }
}
