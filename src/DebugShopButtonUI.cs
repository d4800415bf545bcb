/*
 * One row of the debug shop. It shows a shop item's name, purchase-check result, description and
 * icon, and buys the item on click; the texts refresh on language change.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class DebugShopButtonUI : MonoBehaviour
{
    public TextMeshProUGUI NameText;
    public TextMeshProUGUI DescriptionText;
    public Image Icon;
    public Button Button;

    private ShopItem shopItem;

    public void Initialize(ShopItem shopItem)
    {
        this.shopItem = shopItem;

        UpdateTexts();

        GetComponentInParent<DebugPanelUI>();
        Button.onClick.AddListener(OnClickedButton);

        // Removed when the button is destroyed.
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

    public void UpdateTexts()
    {
        // The check result appears in half-size text after the name, and the button is clickable
        // only when the result is a yes.
        var result = shopItem.CanPurchase(Singleton<RunManager>.Instance.Player.Interact, false);
        NameText.text = $"{shopItem.Name} <size=50%>({result})</size>";
        Button.interactable = result.IsYes();
        DescriptionText.text = shopItem.Description;
        Icon.sprite = shopItem.Icon;
        Icon.SetNativeSize();
    }

    /// <summary>
    /// Every debug purchase flags the run as cheated before the purchase coroutine starts. The
    /// coroutine runs on this button, so it stops if the button is disabled or destroyed.
    /// </summary>
    private void OnClickedButton()
    {
        Singleton<RunManager>.Instance.CheatedRun = true;
        StartCoroutine(shopItem.OnPurchase(Singleton<RunManager>.Instance.Player.Interact));
    }
}
