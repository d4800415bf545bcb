/*
 * Hold-to-skip indicator in unscaled time. Holding the Spells action fills a circle, and letting
 * go after it passes full, or holding until 1.2, raises Skipping and turns the widget off. Other
 * UI presses show it at half opacity for a second as a hint.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SkipUI : MonoBehaviour
{
    public bool Enabled;

    public TextMeshProUGUI Text;
    public Image Circle;

    CanvasGroup canvasGroup;
    float progress;
    float lastPing;

    public event Action Skipping;

    void OnEnable()
    {
        canvasGroup = GetComponent<CanvasGroup>();
    }

    void Update()
    {
        var delta = Time.unscaledDeltaTime;
        // While disabled the widget only fades out; a skip sets Enabled false, so a caller must
        // set it again to allow another skip.
        if (!Enabled)
        {
            canvasGroup.alpha -= delta * 5;
            return;
        }
        
        if (Singleton<InputManager>.Instance.Actions.UI.PageLeft.IsPressed() ||
            Singleton<InputManager>.Instance.Actions.UI.PageRight.IsPressed() ||
            Singleton<InputManager>.Instance.Actions.UI.Cancel.IsPressed() ||
            Singleton<InputManager>.Instance.Actions.UI.Click.IsPressed())
        {
            canvasGroup.alpha = 0.5f;
            lastPing = Time.unscaledTime;
        }

        if (Singleton<InputManager>.Instance.Actions.UI.Spells.IsPressed())
        {
            // At 0.5 per second the circle fills in 2 s, and the automatic skip at 1.2 comes after
            // 2.4 s.
            progress += delta * 0.5f;
            canvasGroup.alpha = Mathf.Min(0.85f, canvasGroup.alpha + delta * 5);
        }
        else if (progress <= 1f)
        {
            // Releasing drains ten times faster than the fill rate; past 1 the release skips below.
            progress = Mathf.Max(progress - delta * 5, 0);
            canvasGroup.alpha -= delta * 5;
        }

        Text.color = progress > 1f ? ColorUtils.White : ColorUtils.Pink;
        Circle.fillAmount = Mathf.Clamp01(progress);

        
        // Holds the hint at half opacity for one second after the last other button press,
        // overriding the fades above.
        if (Time.unscaledTime - lastPing < 1f)
        {
            canvasGroup.alpha = 0.5f; 
        }

        if (progress <= 0f)
        {
            canvasGroup.alpha = Mathf.Lerp(canvasGroup.alpha, 0f, delta);
        }

        if (progress > 1.2f || progress > 1f && !Singleton<InputManager>.Instance.Actions.UI.Spells.IsPressed())
        {
            Skipping?.Invoke();
            progress = 0f;
            Circle.fillAmount = 0f;
            canvasGroup.alpha = 0f;
            Enabled = false;
        }
    }
}
