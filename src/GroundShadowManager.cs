/*
 * Keeps ground shadows registered with the first binding of a VFX property binder, which OnEnable
 * casts to CustomVFXBinder. When the binder has no bindings or the first one is another type, the
 * field stays null and Add and Remove do nothing.
 */
using UnityEngine.VFX;
using UnityEngine.VFX.Utility;

public class GroundShadowManager : Singleton<GroundShadowManager>
{
    public VisualEffect VisualEffect;
    public VFXPropertyBinder VFXPropertyBinder;

    CustomVFXBinder propertyBinder;

    void OnEnable() {
        if (VFXPropertyBinder.m_Bindings.Count > 0) {
            propertyBinder = VFXPropertyBinder.m_Bindings[0] as CustomVFXBinder;
        }
    }

    public void Add(GroundShadow groundShadow) {
        if (propertyBinder != null) {
            propertyBinder.Targets.Add(groundShadow);
        }
    }

    public void Remove(GroundShadow groundShadow) {
        if (propertyBinder != null) {
            propertyBinder.Targets.Remove(groundShadow);
        }
    }

}
