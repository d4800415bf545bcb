/*
 * Scales a UI element up to 1.125 while it is hovered or is the UIManager's current selection, and
 * eases it back to 1 otherwise.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ButtonEnlarger : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler {
    public bool DisableScaling = false;
    
    bool hovered;
    void Update() {
        if (DisableScaling) return;
        var enter = hovered || Singleton<UIManager>.Instance.CurrentSelection == gameObject;
        // Uses unscaled time, so it still animates when timeScale is 0. At 60 fps, each frame
        // closes about 25% of the remaining gap.
        transform.localScale = Vector3.Lerp(transform.localScale, enter
                ? Vector3.one * 1.125f
                : Vector3.one,
            Time.unscaledDeltaTime * 15);
    }

    public void OnPointerEnter(PointerEventData eventData) {
        hovered = true;
        // Hover is recorded even when the component is disabled, but only an enabled component
        // takes the selection.
        if (enabled) {
            Singleton<UIManager>.Instance.CurrentSelection = gameObject;
        }
    }

    public void OnPointerExit(PointerEventData eventData) {
        hovered = false;
    }
}
