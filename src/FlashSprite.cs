/*
 * Shows a hurt flash and an overlay colour on every child renderer through MaterialPropertyBlocks.
 * Flash raises flashAmount to Max, and LateUpdate decays it by 2 per second. LateUpdate writes
 * _Emission and _Overlay only when the amount or the OverlayColor stack value changed since the
 * last write. Blocks are created on the first write.
 */
using UnityEngine;

public class FlashSprite : MonoBehaviour
{
    public float Max = 1f;

    public StackStat<Color> OverlayColor = new StackStat<Color>();

    private Renderer[] renderers;
    private MaterialPropertyBlock[] materialPropertyBlocks;
    private float flashAmount;
    private float flashDecay = 2f;
    private bool first = true;

    private Color lastOverlayColor = Color.clear;
    private float lastFlashAmount;

    // Start is called before the first frame update
    void Start()
    {
        renderers = GetComponentsInChildren<Renderer>();
        materialPropertyBlocks = new MaterialPropertyBlock[renderers.Length];
    }

    private void LateUpdate()
    {
        UpdateFlash();
    }

    private void UpdateFlash()
    {
        // With Max 1, a flash fades to zero in 0.5 s.
        flashAmount = Mathf.Clamp(flashAmount - Time.deltaTime * flashDecay, 0f, Max);
        Color overlay = OverlayColor.Value;

        // Once the flash has decayed to 0 and the overlay is steady, no renderer is touched.
        if (flashAmount == lastFlashAmount && overlay == lastOverlayColor)
            return;

        Color emission = ColorUtils.Pink * Mathf.Min(MathUtils.SinShelf(flashAmount, 3f), Max);

        if (first)
        {
            for (int i = 0; i < renderers.Length; i++)
            {
                materialPropertyBlocks[i] = new MaterialPropertyBlock();

                // Renderers that are not MeshRenderers and not set to shadows-only are switched to
                // two-sided shadow casting and receive shadows.
                if (renderers[i] is not MeshRenderer && renderers[i].shadowCastingMode != UnityEngine.Rendering.ShadowCastingMode.ShadowsOnly)
                {
                    renderers[i].shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.TwoSided;
                    renderers[i].receiveShadows = true;
                }

                // Starts from the renderer's existing block so its other properties are kept.
                renderers[i].GetPropertyBlock(materialPropertyBlocks[i]);
            }

            first = false;
        }

        for (int i = 0; i < renderers.Length; i++)
        {
            // Renderers destroyed since Start are skipped; the array is never rebuilt.
            if (renderers[i] == null)
                continue;
            materialPropertyBlocks[i].SetColor("_Emission", emission);
            materialPropertyBlocks[i].SetColor("_Overlay", overlay);
            renderers[i].SetPropertyBlock(materialPropertyBlocks[i]);
        }

        lastFlashAmount = flashAmount;
        lastOverlayColor = overlay;
    }

    public void Flash()
    {
        // Does nothing when the QualityFlash setting is off.
        if (!Singleton<Settings>.Instance.QualityFlash.Value)
            return;

        flashAmount = Max;
    }
}
