/*
 * Registers bindable objects with the first binding of a VFX property binder, which OnEnable casts
 * to CustomVFXBinder, so that binder tracks them for the ground effect.
 */
using UnityEngine;
using UnityEngine.VFX;
using UnityEngine.VFX.Utility;

public class GroundEffectManager : Singleton<GroundEffectManager>
{
    public VisualEffect VisualEffect;
    public VFXPropertyBinder VFXPropertyBinder;

    CustomVFXBinder propertyBinder;

    void OnEnable() {
        propertyBinder = VFXPropertyBinder.m_Bindings[0] as CustomVFXBinder;
    }

    public void Add(ICustomVFXBindable customVFXBindable) {
        propertyBinder.Targets.Add(customVFXBindable);
    }

    public void Remove(ICustomVFXBindable customVFXBindable) {
        propertyBinder.Targets.Remove(customVFXBindable);
    }

}
