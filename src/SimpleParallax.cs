/*
 * Raises each child by Parallax times a sine-modulated Value, weighted by ParallaxCurve. Child i
 * of n samples the curve at i/n, so the last child never samples 1. Runs in edit mode too.
 */
using UnityEngine;

[ExecuteAlways]
public class SimpleParallax : MonoBehaviour
{
    public float Value;
    public float Parallax = 5f;
    public float SineFrequency = 1f;
    public float SineAmplitude = 1f;
    public AnimationCurve ParallaxCurve;

    private void Update()
    {
        float offset = Value + Mathf.Sin(Time.time * SineFrequency) * SineAmplitude;
        for (int i = 0; i < transform.childCount; i++)
        {
            float t = (float)i / transform.childCount;
            transform.GetChild(i).localPosition = new Vector3(0f, Parallax * offset * ParallaxCurve.Evaluate(t), 0f);
        }
    }
}
