/*
 * Copies ChromaticAberrationIntensity into the profile's ChromaticAberration every frame, in edit
 * mode too, so changes to the field drive the effect live.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

[ExecuteAlways]
public class PostEffectAnimator : MonoBehaviour
{
    public VolumeProfile VolumeProfile;
    public float ChromaticAberrationIntensity;

    private ChromaticAberration chromaticAberration;

    void Update()
    {
        // Looked up on demand and cached. If the profile holds several, the last match wins.
        if (chromaticAberration == null)
        {
            foreach (var component in VolumeProfile.components)
            {
                if (component is ChromaticAberration)
                {
                    chromaticAberration = (ChromaticAberration)component;
                }
            }
        }

        chromaticAberration.intensity.value = ChromaticAberrationIntensity;
    }
}
