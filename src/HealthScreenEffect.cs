/*
 * Pulses chromatic aberration and a screen overlay after damage, at low health and in slow motion.
 * OnEnable subscribes to Health.Modified and resets the profile's ChromaticAberration to
 * baseIntensity. Update blends the intensity using IntensityCurve over the time since the last
 * hit.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

public class HealthScreenEffect : MonoBehaviour
{
    public VolumeProfile VolumeProfile;
    public Health Health;

    public AnimationCurve IntensityCurve;
    public CanvasGroup Overlay;

    public float HitIntensity = 10f;
    private float baseIntensity = 0.02f;
    private ChromaticAberration chromaticAberration;

    private float lastHit = -1000f;

    private void OnEnable()
    {
        Health.Modified += OnHealthModified;
        // Places the last hit far in the past, so the curve is sampled at a large time.
        lastHit = -1000f;

        foreach (var component in VolumeProfile.components)
        {
            if (component is ChromaticAberration)
            {
                chromaticAberration = (ChromaticAberration)component;
                chromaticAberration.intensity.value = baseIntensity;
            }
        }
    }

    private void OnDisable()
    {
        Health.Modified -= OnHealthModified;
    }

    private void Update()
    {
        if (chromaticAberration == null)
            return;

        float t = TimeUtils.Since(lastHit);
        // At 20 health or less, 0.125 is added to the intensity and the overlay stays visible.
        float low = Health.Amount <= 20f ? 0.125f : 0f;
        // Slow motion adds to the intensity; a timeScale of 0.5 adds 0.25.
        float intensity = IntensityCurve.Evaluate(t) + low + (1f - Time.timeScale) * 0.5f;
        chromaticAberration.intensity.Override(Mathf.Lerp(baseIntensity, HitIntensity, intensity));
        // The sine factor swings the overlay between 0.5× and 1.5×.
        Overlay.alpha = (intensity + low * 4.5f) * (Mathf.Sin(Time.time * 4f) * 0.5f + 1f);
    }

    private void OnHealthModified(Health health, DamageInfo damageInfo)
    {
        // Healing and zero changes are ignored; only a negative delta counts as a hit.
        if (damageInfo.Delta >= 0f)
            return;
        lastHit = Time.time;
    }
}
