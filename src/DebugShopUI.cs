/*
 * Debug shop panel whose visibility needs both its Visible flag and the debug mode setting. Each
 * frame it eases its CanvasGroup alpha toward 1 or 0. While visible, it scrolls the list to keep
 * the selected item in view.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class DebugShopUI : MonoBehaviour
{
    public DebugShopButtonUI ButtonPrefab;
    public RectTransform ItemsRoot;

    public Selectable[] Selectables;

    public ScrollRect ScrollRect;

    public bool Visible;
    private CanvasGroup canvasGroup;
    private CanvasGroup parentCanvasGroup;

    private List<GameObject> buttons = new();

    private bool initialized;
    private void Start()
    {
        canvasGroup = GetComponent<CanvasGroup>();
        parentCanvasGroup = GetComponentInParent<CanvasGroup>();
    }

    private void Initialize()
    {
        initialized = true;
        gameObject.SetActive(false);
    }

    private void Update()
    {
        var visible = Visible && Singleton<Settings>.Instance.DebugMode.Value;
        canvasGroup.interactable = visible;
        // Unscaled time keeps the fade running when the time scale is 0.
        canvasGroup.alpha = Mathf.Lerp(canvasGroup.alpha, visible ? 1f : 0f, Time.unscaledDeltaTime * 10f);

        if (visible && !initialized)
        {
            Initialize();
        }

        if (!visible)
        {
            return;
        }

        // Scrolling happens only when the selection is one of the tracked buttons.
        if (buttons.Contains(Singleton<UIManager>.Instance.EventSystem.currentSelectedGameObject))
        {
            ScrollWithSelection(Singleton<UIManager>.Instance.EventSystem.currentSelectedGameObject, ScrollRect.GetComponent<RectTransform>(), ItemsRoot);
        }
    }

    /// <summary>
    /// Content y grows as the list scrolls down, and the item's distance from the top is the
    /// absolute value of its anchored y. With content y 0, a 300-high viewport and a 40-high item
    /// at y -320, the item's bottom is 340, past 300, so content moves to 40. With content y 200
    /// and the item at -150, 150 lies above 200, so content moves to 130.
    /// </summary>
    private void ScrollWithSelection(GameObject selected, RectTransform scrollRect, RectTransform content)
    {
        // Only direct children of the content are handled.
        if (selected.transform.parent != content.transform)
        {
            return;
        }

        var rt = selected.GetComponent<RectTransform>();
        var top = content.anchoredPosition.y;
        var bottom = content.anchoredPosition.y + scrollRect.rect.height;
        var buttonBottom = Mathf.Abs(rt.anchoredPosition.y) + rt.rect.height / 2f;

        if (buttonBottom > bottom)
        {
            var newTop = buttonBottom - scrollRect.rect.height;
            content.anchoredPosition = new Vector2(content.anchoredPosition.x, newTop);
        }
        else
        {
            if (Mathf.Abs(rt.anchoredPosition.y) < top)
            {
                content.anchoredPosition = new Vector2(content.anchoredPosition.x, Mathf.Abs(rt.anchoredPosition.y) - rt.rect.height / 2f);
            }
        }
    }
}
