/*
 * On start, registers this object's CustomVFXBindable with the shared EffectsManager instance as a
 * projectile.
 */
using UnityEngine;

public class AddProjectileTrail : MonoBehaviour
{
    private CustomVFXBindable customVFXBindable;

    void Start()
    {
        customVFXBindable = GetComponent<CustomVFXBindable>();
        EffectsManager.Instance.AddProjectile(customVFXBindable);
    }
}
