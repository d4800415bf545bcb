/*
 * Runs a shop pedestal that sells a `ShopItem` for currency. The price is the item's `BaseCost`
 * times `PriceMultiplier`, rounded and capped at 500. `Initialize` stores the item, reseeds it and
 * draws the icons; selecting shows a tooltip with the price and follows the player's
 * `SomethingChanged`. Interacting rechecks `CanInteract`, charges the price, empties the pedestal
 * and awaits the item's `OnPurchase`.
 */
using System.Collections;
using System.Linq;
using UnityEngine;

public class ShopItemInteractible : Interactible
{
    [Header("Visuals")]
    public SpriteRenderer Icon;
    public SpriteRenderer UpgradeIcon;
    public SpriteRenderer BlessingUpgradeIcon;
    public Transform BuyEffect;
    public Transform TooltipAnchor;

    [Header("Sound Effects")]
    public SoundEffect InteractSuccessfulSoundEffect;
    public SoundEffect InteractFailedSoundEffect;

    public ShopItem _DebugItem;

    ShopItem shopItem;

    float priceMultiplier = 1f;

    /// <summary>
    /// The setter redraws at once, so a discount applied after `Initialize` is picked up.
    /// </summary>
    public float PriceMultiplier
    {
        get
        {
            return priceMultiplier;
        }
        set
        {
            priceMultiplier = value;
            UpdateTexts();
        }
    }

    bool interacting;

    /// <summary>
    /// Uses `BaseCost`, not `ShopItem.Cost`, so cost components and the free-level rule do not
    /// apply here. For example, 120 × 1.5 gives 180, and 400 × 1.5 gives 600, which is capped to
    /// 500. An empty pedestal reports 9999.
    /// </summary>
    public int CurrentCost
    {
        get
        {

            if (shopItem != null)
            {
                return Mathf.Min(500, Mathf.RoundToInt(shopItem.BaseCost * PriceMultiplier));
            }
            return 9999;
        }
    }

    void Start()
    {
        if (_DebugItem != null)
        {
            Initialize(_DebugItem);
        }
    }

    public void Initialize(ShopItem shopItem)
    {
        this.shopItem = shopItem;

        // A null item leaves the pedestal empty and never subscribes to language changes.
        if (shopItem == null)
        {
            return;
        }

        foreach (var randomizable in shopItem.GetComponents<IRandomizable>())
        {
            // Seeds fall in 0 to 9998, since the int overload of `Random.Range` excludes its
            // maximum.
            randomizable.Randomize(Random.Range(0, 9999));
        }

        // The icon is drawn at 0.75 scale when idle and full scale while selected.
        Icon.transform.localScale = Vector3.one * 0.75f;

        UpdateTexts();

        // Added once per pedestal and removed when it is destroyed.
        Singleton<Settings>.Instance.Language.Modified -= OnLanguageModified;
        Singleton<Settings>.Instance.Language.Modified += OnLanguageModified;
    }

    void OnLanguageModified(Language language) => UpdateTexts();

    void OnDestroy()
    {
        if (Singleton<Settings>.Instance != null)
        {
            Singleton<Settings>.Instance.Language.Modified -= OnLanguageModified;
        }
    }

    /// <summary>
    /// Here only the icons are refreshed; the tooltip text is built in `OnSelect`.
    /// </summary>
    void UpdateTexts()
    {
        if (shopItem == null)
        {
            Clear();
            return;
        }

        Icon.sprite = shopItem.Icon;

        if (shopItem.Type == ShopItemType.Blessing)
        {
            var blessing = shopItem.GetComponent<Blessing>();
            BlessingUpgradeIcon.enabled = blessing != null && blessing.IsEquipped;
            UpgradeIcon.enabled = false;
        }
        else
        {
            BlessingUpgradeIcon.enabled = false;
            UpgradeIcon.sprite = shopItem.IconBorder;
            UpgradeIcon.enabled = shopItem.IconBorder != null;
        }
    }

    public override bool OnSelect(InteractAction interact)
    {
        if (!base.OnSelect(interact))
        {
            return false;
        }
        if (shopItem == null)
        {
            return false;
        }

        // Must stay paired with the removal in `OnDeselect`.
        interact.Player.SomethingChanged += UpdateTexts;

        var result = CanInteract(interact);
        var isYes = result.IsYes();

        // A price of 180 gives "<prompt> -$180". A currency shortfall shows the refusal text with
        // " (-$180)" appended, so the price stays visible.
        var purchasePrompt = isYes ? $"{Singleton<LocalizationManager>.Instance.Get("purchase_shop_item_prompt", false)} -${CurrentCost}" : Singleton<LocalizationManager>.Instance.Get("on_interact_result_" + StringUtils.ToSnakeCase(result.ToString()), false);
        if (result == OnCanInteractResult.NoNotEnoughCurrency)
        {
            purchasePrompt += $" (-${CurrentCost})";
        }
        Singleton<TooltipFrameUI>.Instance.Show(TooltipAnchor, shopItem.Name, shopItem.Description, purchasePrompt, isYes);
        Icon.transform.localScale = Vector3.one * 1f;

        UpdateTexts();

        return true;
    }

    public override void OnDeselect(InteractAction interact)
    {
        base.OnDeselect(interact);

        interact.Player.SomethingChanged -= UpdateTexts;

        Icon.transform.localScale = Vector3.one * 0.75f;

        Singleton<TooltipFrameUI>.Instance.Hide(TooltipAnchor);
    }

    internal void Clear()
    {
        Icon.sprite = null;
        UpgradeIcon.enabled = false;
        BlessingUpgradeIcon.enabled = false;
        shopItem = null;
    }

    public override IEnumerator OnInteract(InteractAction interact)
    {
        yield return base.OnInteract(interact);

        var result = CanInteract(interact);
        Debug.Log($"CanPurchase {result}");
        if (shopItem != null && result.IsYes())
        {
            var purchasedItem = shopItem;
            // Read before `Clear`, because `CurrentCost` falls back to 9999 once the item is gone.
            var cost = -CurrentCost;
            Clear();

            Singleton<TooltipFrameUI>.Instance.Hide(TooltipAnchor);

            interacting = true;
            // Currency is taken before the item's effects run.
            interact.Player.Currency.Modify(cost);
            yield return purchasedItem.OnPurchase(interact);
            interacting = false;

            Singleton<EffectsManager>.Instance.RewardPicked(transform.position);

            InteractSuccessfulSoundEffect.Play(transform.position, 1, 1);
        }
        else
        {
            InteractFailedSoundEffect.Play(transform.position, 1, 1);
        }
    }

    /// <summary>
    /// Order matters: empty or busy, then the base rules, then the item's requirements, and
    /// currency last, so a missing dependency is reported before a shortfall.
    /// </summary>
    public override OnCanInteractResult CanInteract(InteractAction interact)
    {
        if (shopItem == null || interacting)
        {
            return OnCanInteractResult.NoAlreadyInteracting;
        }

        var result = base.CanInteract(interact);
        if (result.IsNo())
        {
            return result;
        }

        var shopItemResult = shopItem.CanPurchase(interact, false);
        if (shopItemResult.IsNo())
        {
            return shopItemResult;
        }

        // Strictly less than, so holding exactly the price is enough.
        if (interact.Player.Currency.Amount < CurrentCost)
        {
            return OnCanInteractResult.NoNotEnoughCurrency;
        }
        return OnCanInteractResult.YesCanInteract;
    }
}
