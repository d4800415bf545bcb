/*
 * Drives a results panel that fades in and out through a CanvasGroup, lists text rows for gains
 * and messages, and animates a displayed currency number toward a target. The shown number is kept
 * in its own counter, separate from any real balance. Callers set it with SetCurrency, then chain
 * the coroutines Show, CurrencyIncrease, HealthIncrease or Message. Each of those adds one text
 * row under ItemsRoot and waits in unscaled time. Start must run first, since it caches the
 * CanvasGroup and hides the panel.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public class ResultsScreenUI : MonoBehaviour
{
    public Currency Currency;
    public TextMeshProUGUI TitleText;
    public TextMeshProUGUI CurrencyText;
    public Transform ItemsRoot;
    public TextMeshProUGUI ItemPrefab;
    public AnimationCurve TickCurve;
    public PlayerInputActions Actions => Singleton<InputManager>.Instance.Actions;

    private CanvasGroup canvasGroup;
    /// <summary>
    /// Displayed amount only; SetCurrency sets it directly and CurrencyIncrease steps it.
    /// </summary>
    private int fakeCurrency;

    void Start()
    {
        canvasGroup = GetComponent<CanvasGroup>();
        canvasGroup.alpha = 0;
        canvasGroup.interactable = false;
        canvasGroup.blocksRaycasts = false;
    }

    public void SetCurrency(int amount)
    {
        fakeCurrency = amount;
        UpdateCurrencyText();
    }

    public IEnumerator Show()
    {
        // Clears rows left from the previous showing before fading in.
        DestroyUtils.DestroyChildren(ItemsRoot);
        UpdateCurrencyText();
        // Alpha rises at 3 per second, so the fade takes about a third of a second, and input is
        // enabled only once the panel is fully opaque.
        while (canvasGroup.alpha < 1f)
        {
            canvasGroup.alpha += Time.deltaTime * 3f;
            yield return null;
        }

        canvasGroup.alpha = 1f;
        canvasGroup.interactable = true;
        canvasGroup.blocksRaycasts = true;
    }

    public IEnumerator Hide()
    {
        // Input is cut before fading, so the panel can't be clicked while it disappears; at 5 per
        // second the fade-out lasts about 0.2 s.
        canvasGroup.interactable = false;
        canvasGroup.blocksRaycasts = false;
        while (canvasGroup.alpha > 0f)
        {
            canvasGroup.alpha -= Time.deltaTime * 5f;
            yield return null;
        }

        canvasGroup.alpha = 0f;
    }

    void UpdateCurrencyText()
    {
        CurrencyText.text = fakeCurrency.ToString();
    }

    public IEnumerator CurrencyIncrease(string title, int amount, bool limit = true)
    {
        var item = Instantiate(ItemPrefab, Vector3.zero, Quaternion.identity, ItemsRoot);
        var sign = amount > 0 ? "+" : "";
        item.text = $"{title} {sign}{amount}";
        yield return new WaitForSecondsRealtime(0.125f);

        // With limit on, the target is capped at the player's MaxCurrency; if the counter is
        // already above the cap, a gain gives a target below it and the loop below never runs.
        int target = limit ? Mathf.Min(Singleton<RunManager>.Instance.Player.Stats.MaxCurrency, fakeCurrency + amount) : fakeCurrency + amount;

        // While the gap is 10 or more, it steps a third of the gap (integer division, at least 1)
        // every 0.025 s; after that it steps by 1, with waits growing from 0.095 s to 0.185 s.
        // Example, 0 to 30: 10, 16, 20, 23, then one at a time to 30.
        while (amount > 0 && fakeCurrency < target || amount < 0 && fakeCurrency > target)
        {

            var diff = target - fakeCurrency;
            if (Mathf.Abs(diff) < 10)
            {
                fakeCurrency += (int)Mathf.Sign(diff);
                UpdateCurrencyText();
                yield return new WaitForSecondsRealtime(0.05f + (0.15f * (10 - Mathf.Abs(diff))) / 10);
            }
            else
            {
                fakeCurrency += Mathf.Max(1, Mathf.Abs(diff) / 3) * (int)Mathf.Sign(diff);
                UpdateCurrencyText();
                yield return new WaitForSecondsRealtime(0.025f);
            }
        }
        yield return new WaitForSecondsRealtime(0.25f);
    }

    /// <summary>
    /// Only adds a row and waits half a second; no number is animated.
    /// </summary>
    public IEnumerator HealthIncrease(string title, float amount)
    {
        var item = Instantiate(ItemPrefab, Vector3.zero, Quaternion.identity, ItemsRoot);
        var sign = amount > 0 ? "+" : "";
        item.text = $"{title} {sign}{amount}";
        yield return new WaitForSecondsRealtime(0.5f);
        
    }

    public IEnumerator Message(string message)
    {
        var item = Instantiate(ItemPrefab, Vector3.zero, Quaternion.identity, ItemsRoot);
        item.text = message;
        yield return new WaitForSecondsRealtime(0.5f);
    }
}
