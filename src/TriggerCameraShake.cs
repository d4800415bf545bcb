/*
 * When it starts, shakes the camera once at this object's position with Amount.
 */
using UnityEngine;

public class TriggerCameraShake : MonoBehaviour
{
    public float Amount = .25f;

    private void Start() {
        Singleton<CameraShake>.Instance.Shake(transform.position, Amount);
    }
}
