/*
 * Fills a selection card with a shop item's name, description and icon, then refreshes its
 * canvases.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SpellSelectionIconUI : MonoBehaviour
{
    public TextMeshProUGUI NameText;
    public TextMeshProUGUI DescriptionText;
    public Image Icon;
    public Button Button;

    public void Initialize(ShopItem shopItem)
    {
        NameText.text = shopItem.Name;
        DescriptionText.text = shopItem.Description;
        Icon.sprite = shopItem.Icon;
        UIUtils.UpdateCanvases(transform);        
    }
}
