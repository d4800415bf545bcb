// Stand-in for the community URP "Blit" renderer feature: keeps its settings (the blit material) and
// the active flag of ScriptableRendererFeature. No pass is built or run.
using System;
using UnityEngine;
using UnityEngine.Rendering.Universal;

public class Blit : ScriptableRendererFeature
{
    [Serializable]
    public class BlitSettings
    {
        public Material blitMaterial;
    }

    public BlitSettings settings = new BlitSettings();

    /// <summary>Would rebuild the pass from settings; there is no pass to build.</summary>
    public override void Create() { }
}
