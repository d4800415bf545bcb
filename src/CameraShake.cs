/*
 * Collects shake from Shake calls, weighted by horizontal distance. Each Update decays that amount
 * and jitters the local position by it times Scale and the screen-shake setting.
 */
using UnityEngine;

public class CameraShake : Singleton<CameraShake> {
    public Camera Camera;
    public float MaxDistance = 25f;
    public float Decay = 2f;
    public float Scale = .5f;

    private float amount = 0f;

    public void Shake(Vector3 position, float intensity = 1f) {
        float xzDistance = Vector3.Scale(position - transform.position, new Vector3(1, 0, 1)).magnitude;
        // The falloff depends only on horizontal distance; Lerp clamps t. With MaxDistance 25, up
        // to 12.5 units gives full intensity, 25 gives half, and 37.5 or more adds nothing.
        amount += intensity * Mathf.Lerp(1f, 0f, (xzDistance / MaxDistance) - .5f);
    }

    private void Update() {
        transform.localPosition = Vector3.Lerp(transform.localPosition, Vector3.zero, Time.deltaTime * 15f);

        float scale = Scale * Singleton<Settings>.Instance.ScreenShake.Value;
        // amount stays in 0..1 and falls by Decay per second, so a full shake fades out in half a
        // second at Decay 2.
        amount = Mathf.Clamp(amount - Decay * Time.deltaTime, 0f, 1f);
        transform.localPosition = Vector3.Lerp(transform.localPosition, Random.insideUnitSphere * amount * scale, Time.deltaTime * 10f);
    }
}
