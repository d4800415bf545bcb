/*
 * Fades a TextMeshProUGUI toward SelectedColor while its Selectable is UIManager's current
 * selection, and back to its starting color otherwise.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TextColorBySelection : MonoBehaviour
{
    public Color SelectedColor = Color.white;
    public Selectable Selectable;
    Color defaultColor;
    TextMeshProUGUI text;
    bool isSelected => Selectable.gameObject == Singleton<UIManager>.Instance.CurrentSelection;

    private void OnEnable()
    {
        // When no Selectable is assigned, the nearest one up the hierarchy is used.
        if (Selectable == null)
            Selectable = GetComponentInParent<Selectable>();
        text = GetComponent<TextMeshProUGUI>();
        defaultColor = text.color;
    }

    private void Update()
    {
        // The lerp factor uses unscaled time, so the fade also runs while the game is paused. At
        // 60 fps it is 15/60 = 0.25, so the text covers a quarter of the remaining gap each frame.
        text.color = Color.Lerp(text.color, isSelected ? SelectedColor : defaultColor, Time.unscaledDeltaTime * 15);
    }
}
