/*
 * Bobs the object along Magnitude around the local position captured on enable. A random phase
 * between 0 and 100 keeps copies out of step.
 */
using UnityEngine;

public class SinousMovement : MonoBehaviour
{
    public Vector3 Magnitude = Vector3.up;
    public float Frequency = 2f;

    private Vector3 baseLocalPosition;
    private float timeOffset;

    private void OnEnable()
    {
        baseLocalPosition = transform.localPosition;
        timeOffset = Random.value * 100f;
    }

    // Update is called once per frame
    void Update()
    {
        transform.localPosition = baseLocalPosition + Magnitude * Mathf.Sin(Time.time * Frequency + timeOffset);
    }
}
