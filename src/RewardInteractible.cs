/*
 * Runs a pedestal that hands over a `ShopItem` for free, with no currency check or charge.
 * `Initialize` stores the item, reseeds its randomizable parts, sets the icons and subscribes to
 * language changes. Selecting caches the item's purchase check, follows the player's
 * `SomethingChanged` to redraw the description text, lifts the camera and shows the tooltip;
 * `OnDeselect` undoes each of these. Interacting rechecks `CanInteract`, empties the pedestal and
 * then awaits the item's own `OnPurchase`, with the `interacting` flag blocking a second use
 * meanwhile.
 */
using System.Collections;
using System.Linq;
using UnityEngine;

public class RewardInteractible : Interactible
{
    [Header("Visuals")]
    public SpriteRenderer Icon;
    public SpriteRenderer UpgradeIcon;
    public SpriteRenderer BlessingUpgradeIcon;
    public TMPro.TextMeshPro NameText;
    public TMPro.TextMeshPro DescriptionText;
    public TMPro.TextMeshPro ButtonText;
    public LocalizedLabel ButtonLabel;

    ShopItem shopItem;
    [Header("Sound Effects")]
    public SoundEffect InteractSuccessfulSoundEffect;
    public SoundEffect InteractFailedSoundEffect;
    public ShopItem _DebugItem;

    /// <summary>
    /// Set only in `OnSelect` and read by `UpdateTexts`, so the prompt line keeps the result from
    /// the moment of selection even when `SomethingChanged` or a language change redraws the text.
    /// </summary>
    OnCanInteractResult lastInteractResult;
    /// <summary>
    /// True only while the item's `OnPurchase` coroutine runs; `CanInteract` then answers
    /// `NoAlreadyInteracting`.
    /// </summary>
    bool interacting;

    /// <summary>
    /// For spell-upgrade items, first binds `SpellUpgradeReward` to the player's spell at index 3
    /// and the first three `SpellUpgrade` components on it, so the player needs at least four spell
    /// slots.
    /// </summary>
    void InitializeDebug()
    {
        if (_DebugItem.Type == ShopItemType.SpellUpgrade)
        {
            _DebugItem.GetComponent<SpellUpgradeReward>().Initialize(Singleton<RunManager>.Instance.Player.Spells.Spells[3].Spell,
                Singleton<RunManager>.Instance.Player.Spells.Spells[3].GetComponents<SpellUpgrade>().Take(3).ToArray());
        }
        Initialize(_DebugItem);
    }

    void Start()
    {
        if (_DebugItem != null)
        {
            // Called by method name, one second after `Start`; renaming `InitializeDebug` would
            // stop this call without a compile error.
            Invoke("InitializeDebug", 1);
        }
    }

    public void Initialize(ShopItem shopItem)
    {
        this.shopItem = shopItem;

        // `Random.Range` with int bounds excludes the maximum, so each component gets a seed from
        // 0 to 9998, and a repeated `Initialize` reseeds them.
        foreach (var randomizable in shopItem.GetComponents<IRandomizable>())
        {
            randomizable.Randomize(Random.Range(0, 9999));
        }

        Icon.sprite = shopItem.Icon;
        // Blessings show their own marker only when a `Blessing` component exists and is equipped;
        // every other type shows `IconBorder` as the ring, hidden when no border sprite is set.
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

        // Subscribed once per pedestal and removed when it is destroyed.
        Singleton<Settings>.Instance.Language.Modified -= OnLanguageModified;
        // Removing before adding leaves exactly one handler even if `Initialize` runs again on the
        // same pedestal.
        Singleton<Settings>.Instance.Language.Modified += OnLanguageModified;
    }

    void OnLanguageModified(Language language) => UpdateTexts();

    void OnDestroy()
    {
        // Skips unsubscribing when no `Settings` instance exists at destroy time.
        if (Singleton<Settings>.Instance != null)
        {
            Singleton<Settings>.Instance.Language.Modified -= OnLanguageModified;
        }
    }

    void UpdateTexts()
    {
        if (shopItem == null)
        {
            Clear();
            return;
        }

        Icon.sprite = shopItem.Icon;
        // A yes result gives the pickup prompt (empty if the lookup returns null); a no result
        // builds the key `on_interact_result_` plus the snake-cased result name and tints it pink.
        var promptLine = lastInteractResult.IsYes() ? (Singleton<LocalizationManager>.Instance.Get("pickup_shop_item_prompt", false) ?? "") : $"<color=#{ColorUtility.ToHtmlStringRGB(ColorUtils.Pink)}>{Singleton<LocalizationManager>.Instance.Get("on_interact_result_"+StringUtils.ToSnakeCase(lastInteractResult.ToString()), false)}</color>";
        // Rich text with three lines: prompt, the item name in bold cyan at double size, then the
        // description.
        var prompt = $"{promptLine}\n<size=200%><b><color=#{ColorUtility.ToHtmlStringRGB(ColorUtils.Cyan)}>{shopItem.Name}</color></b></size>\n{shopItem.Description}";
        DescriptionText.text = prompt;
    }

    /// <summary>
    /// Dropping `shopItem` is what makes `CanInteract` refuse and `OnSelect` fail until the
    /// pedestal is initialized again.
    /// </summary>
    internal void Clear()
    {
        Icon.sprite = null;
        UpgradeIcon.enabled = false;
        BlessingUpgradeIcon.enabled = false;
        DescriptionText.text = "";
        shopItem = null;
    }

    public Transform TooltipAnchor;

    public override bool OnSelect(InteractAction interact)
    {
        if (!base.OnSelect(interact))
        {
            return false;
        }
        if (shopItem == null)
        {
            Clear();
            return false;
        }

        // Only the item's own requirements are checked here, not the base `Interactible` rules.
        lastInteractResult = shopItem.CanPurchase(interact, false);

        // Must stay paired with the removal in `OnDeselect`, or the player would keep redrawing
        // this pedestal after it is left.
        interact.Player.SomethingChanged += UpdateTexts;

        UpdateTexts();

        // Raises the camera by 4 units while selected; `OnDeselect` resets it to zero.
        Singleton<CameraFollow>.Instance.Offset = (Vector3.up * 4);

        // Turns the description text to face the same way as the camera so it reads straight on.
        DescriptionText.transform.forward = Singleton<CameraFollow>.Instance.Camera.transform.forward;
        Icon.transform.localScale = Vector3.one * 1.5f;

        var isYes = lastInteractResult.IsYes();

        var purchasePrompt = isYes ? Singleton<LocalizationManager>.Instance.Get("pickup_shop_item_prompt", false) : Singleton<LocalizationManager>.Instance.Get("on_interact_result_" + StringUtils.ToSnakeCase(lastInteractResult.ToString()), false);

        Singleton<TooltipFrameUI>.Instance.Show(TooltipAnchor, shopItem.Name, shopItem.Description, purchasePrompt, isYes);

        return true;
    }

    public override void OnDeselect(InteractAction interact)
    {
        base.OnDeselect(interact);
        interact.Player.SomethingChanged -= UpdateTexts;

        UpdateTexts();

        Singleton<CameraFollow>.Instance.Offset = Vector3.zero;

        Icon.transform.localScale = Vector3.one;

        Singleton<TooltipFrameUI>.Instance.Hide(TooltipAnchor);
    }

    public override IEnumerator OnInteract(InteractAction interact)
    {
        yield return base.OnInteract(interact);

        var result = CanInteract(interact);
        if (shopItem != null && result.IsYes())
        {
            // Keeps the item locally because `Clear` nulls the field before the purchase runs, so
            // the pedestal already reads as empty during `OnPurchase`.
            var purchasedItem = shopItem;
            Clear();

            Singleton<TooltipFrameUI>.Instance.Hide(TooltipAnchor);

            interacting = true;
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
    /// Checks run in order: empty or busy, then the base rules, then the item's requirements; the
    /// first refusal is returned.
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

        return shopItem.CanPurchase(interact, false);
    }
}
