using UnityEngine;

/// <summary>
/// Eases the object's scale back to one; Nudge pops it larger first. Unscaled time, so it runs in
/// paused menus.
/// </summary>
public class LerpScaleToOne : MonoBehaviour {
    public float NudgeScale = 1.25f;
    public float Speed = 15f;

    public void Nudge() {
        transform.localScale = Vector3.one * NudgeScale;
    }

    void Update() {
        transform.localScale = Vector3.Lerp(transform.localScale, Vector3.one, Time.unscaledDeltaTime * Speed);
    }
}
