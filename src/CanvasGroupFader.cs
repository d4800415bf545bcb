/*
 * Eases a CanvasGroup's alpha toward shown or hidden. It enables input only while the group is
 * meant to be visible and past half alpha.
 */
using UnityEngine;

public class CanvasGroupFader : MonoBehaviour {
    public float Smooth = 2;
    public bool Visible = true;

    private CanvasGroup canvasGroup;

    void OnEnable() {
        // The group starts fully hidden every time the component is enabled.
        canvasGroup = GetComponent<CanvasGroup>();
        SetFadedOut();
    }

    void Update() {
        canvasGroup.alpha = Mathf.Lerp(canvasGroup.alpha, Visible ? 1 : 0, Time.unscaledDeltaTime * Smooth);
        // Raycasts and interaction switch on only once the fade-in passes alpha 0.5.
        canvasGroup.blocksRaycasts = Visible && canvasGroup.alpha > 0.5f;
        canvasGroup.interactable = Visible && canvasGroup.alpha > 0.5f;
    }

    public void SetFadedOut() {
        Visible = false;
        canvasGroup.alpha = 0;
    }

    public void SetFadedIn() {
        Visible = true;
        canvasGroup.alpha = 1;
    }
}
