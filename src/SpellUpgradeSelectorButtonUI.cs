/*
 * Fills one upgrade-choice button from a SpellUpgrade. It shows the name with a cyan level-up
 * suffix, the description, the owning spell's shop icon and a border for the upgrade's tier, and
 * it keeps the upgrade for the selector to read.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SpellUpgradeSelectorButtonUI : MonoBehaviour
{
    public TextMeshProUGUI NameText;
    public TextMeshProUGUI DescriptionText;
    public Image Icon;
    public Image IconBorder;
    public Button Button;
    public SpellUpgrade SpellUpgrade { get; private set; }

    public void Initialize(SpellUpgrade spellUpgrade)
    {
        SpellUpgrade = spellUpgrade;
        NameText.text = spellUpgrade.Name +  " " + spellUpgrade.GetLevelUpDescription().WithColor(ColorUtils.Cyan); 
        DescriptionText.text = spellUpgrade.Description;
        // The icon comes from the shop item of the upgrade's composed spell. SetNativeSize then
        // resizes the image to the sprite.
        Icon.sprite = spellUpgrade.Spell.ComposedSpell.ShopItem.Icon;
        Icon.SetNativeSize();
        IconBorder.sprite = Singleton<IconManager>.Instance.GetTierBorder(spellUpgrade.Tier);
        IconBorder.SetNativeSize();
        // UpdateCanvases runs last, after the text and sprite sizes have changed.
        UIUtils.UpdateCanvases(transform);
    }
}
