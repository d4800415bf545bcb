/*
 * Shows a hold-to-sell bar for one shop item. Holding the Sell action for Duration unscaled
 * seconds raises Sold and then sells the item, and the bar's width tracks how long it has been
 * held. Initialize must supply the item before the text or the hold can work.
 */
using System;
using TMPro;
using UnityEngine;

public class SellBarUI : MonoBehaviour
{
    public RectTransform Container;
    public RectTransform Bar;
    public TextMeshProUGUI Text;
    public float Duration = 3f;

    private ShopItem shopItem;
    private float holdTimer;
    
    public void Initialize(ShopItem shopItem)
    {
        this.shopItem = shopItem;
        UpdateText();
    }

    void UpdateText()
    {
        var price = shopItem.SellCost;
        // Items with no positive sell price show the destroy prompt instead of a price.
        if (price > 0)
        {
            Text.text = $"{Singleton<LocalizationManager>.Instance.Get("sell_bar_prompt", false)} (+${price})";
        }
        else
        {
            Text.text = Singleton<LocalizationManager>.Instance.Get("destroy_bar_prompt", false) ?? "";
        }
        
    }

    void Update()
    {
        if (shopItem != null && Singleton<InputManager>.Instance.Actions.UI.Sell.IsPressed())
        {
            holdTimer += Time.unscaledDeltaTime;
            if (holdTimer >= Duration)
            {
                holdTimer = 0f;
                OnSell();
            }
        }
        else
        {
            // Letting go halves the timer each frame, so the bar drains quickly instead of
            // resetting at once.
            holdTimer *= 0.5f;
        }
        
        Bar.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, Container.sizeDelta.x * Mathf.Clamp01(holdTimer / Duration));
    }

    public event Action<SellBarUI> Sold;
    void OnSell()
    {
        // Listeners run before Sell is called on the item.
        Sold?.Invoke(this);
        shopItem.Sell();
    }
}
