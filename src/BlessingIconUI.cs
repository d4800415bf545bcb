/*
 * Shows one blessing's icon and level badge, plus a tooltip with its name, description, sell price
 * and level. Initialize must run first, because it caches the ShopItem that UpdateUI reads. Hover
 * and navigation selection both show the tooltip, and leaving the icon or losing selection hides
 * it.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class BlessingIconUI : MonoBehaviour, IPointerDownHandler, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler {
    public Blessing Blessing { get; private set; }

    public Image Icon;
    public Selectable Selectable;
    public SellBarUI SellBarUI;
    public GameObject LevelBadge;
    public TextMeshProUGUI LevelText;

    [Header("Tooltip")]
    public Transform TooltipRoot;
    public TextMeshProUGUI TooltipTitle, TooltipDescription, TooltipSellPrice, TooltipLevelText;

    /// <summary>
    /// Rounds down; for example, a SellCost of 12.7 gives 12.
    /// </summary>
    private int sellPrice => Mathf.FloorToInt(shopItem.SellCost);

    private ShopItem shopItem;


    public void Initialize(Blessing blessing) {
        Blessing = blessing;
        shopItem = blessing.GetComponent<ShopItem>();

        UpdateUI();
        TooltipRoot.gameObject.SetActive(false);
        SellBarUI.Initialize(blessing.GetComponent<ShopItem>());
    }

    public void UpdateUI() {
        Icon.sprite = shopItem.Icon;
        TooltipTitle.text = shopItem.Name;
        TooltipDescription.text = shopItem.Description;
        TooltipSellPrice.text = $"${shopItem.SellCost}";
        
        // Level is zero-based, so both values are shown plus one. Level 0 with MaxLevel 2 reads
        // "1/3", and the badge stays hidden until Level reaches 1.
        TooltipLevelText.text = $"{Blessing.Level + 1}/{Blessing.MaxLevel + 1}";
        LevelBadge.SetActive(Blessing.Level > 0);
        LevelText.text = (Blessing.Level + 1).ToString();
    }

    /// <summary>
    /// Only the right button closes the tooltip; other buttons return early.
    /// </summary>
    public void OnPointerDown(PointerEventData eventData) {
        // turn off tooltip
        if (eventData.button != PointerEventData.InputButton.Right) {
            return;
        }

        TooltipRoot.gameObject.SetActive(false);
    }

    public void OnPointerEnter(PointerEventData eventData) {
        UpdateUI();
        TooltipRoot.gameObject.SetActive(true);
        // The icon fades to half alpha while hovered and goes back to opaque on exit.
        Icon.color = new Color(1, 1, 1, 0.5f);
    }

    public void OnPointerExit(PointerEventData eventData) {
        TooltipRoot.gameObject.SetActive(false);
        Icon.color = new Color(1, 1, 1, 1);
    }

    public void OnSelect(BaseEventData eventData) {
        UpdateUI();
        TooltipRoot.gameObject.SetActive(true);
    }

    public void OnDeselect(BaseEventData eventData) {
        TooltipRoot.gameObject.SetActive(false);
    }
}
