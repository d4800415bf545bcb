/*
 * Bobs the object around its starting local position, each axis following its own sine of
 * accumulated update time with a set amplitude, frequency and phase. The defaults move only on Y.
 */
using UnityEngine;

public class LocalSinusMovement : MonoBehaviour
{
    public Vector3 Amount = new Vector3(0, 0.2f, 0);
    public Vector3 Frequency = new Vector3(0, 2, 0);
    public Vector3 Phase = new Vector3(1, 2, 3);

    Vector3 baseOffset;
    float phase;
    void Start()
    {
        baseOffset = transform.localPosition;
    }


    void Update()
    {
        phase += Time.deltaTime;
        transform.localPosition = baseOffset + new Vector3(
            Mathf.Sin(phase * Frequency.x + Phase.x) * Amount.x,
            Mathf.Sin(phase * Frequency.y + Phase.y) * Amount.y,
            Mathf.Sin(phase * Frequency.z + Phase.z) * Amount.z
        );
    }
}
