/*
 * Adds itself to GroundShadowManager while enabled and removes itself when disabled, skipping
 * either step when the instance is null.
 */
using System.Collections.Generic;
using UnityEngine;

public class GroundShadow : CustomVFXBindable
{
    private void OnEnable()
    {
        Singleton<GroundShadowManager>.Instance?.Add(this);
    }

    private void OnDisable()
    {
        Singleton<GroundShadowManager>.Instance?.Remove(this);
    }
}
