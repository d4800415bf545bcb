/*
 * Squashes and stretches the object in X against Y, with the wobble speed rising with ground speed
 * measured between FixedUpdate calls on FlatY positions. At rest the phase advances 2 rad/s; at 1
 * unit/s with Frequency 3, it advances 5 rad/s. X and Y swing by ±0.2 × Scale around 1.
 */
using UnityEngine;

public class WobbleWalk : MonoBehaviour
{
    public float Frequency = 3f;
    public float Scale = 1f;

    private Vector3 lastPosition;
    private float wobblePhase;
    private Transform t;

    void Start()
    {
        t = transform;
    }

    void FixedUpdate()
    {
        Vector3 v = Vector3Utils.FlatY(t.position) - Vector3Utils.FlatY(lastPosition);
        float velocity = v.magnitude / Time.fixedDeltaTime;
        float f = 2f + velocity * Frequency;

        wobblePhase += Time.fixedDeltaTime * f;
        float c = Mathf.Sin(wobblePhase);
        t.localScale = new Vector3(
            1f + c * 0.2f * Scale,
            1f - c * 0.2f * Scale,
            1f
        );
        lastPosition = t.position;
    }
}
