/*
 * Builds a spell tooltip with the name, description and icon from the spell's ShopItem and a sell
 * bar. It also adds one row per stat, gathered from every ISpellInfoStat on the spell or its
 * children. A static field keeps at most one tooltip registered and destroys the previous one when
 * another is initialized.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Key and value for one stat row; Key is passed to a LocalizedLabel.
/// </summary>
public class StatInfo
{
    public string Key;
    public string Value;
}

public class SpellInfoStatUI : MonoBehaviour
{
    public LocalizedLabel NameLabel;
    public TextMeshProUGUI ValueText;

    public void Initialize(StatInfo statInfo)
    {
        NameLabel.Key = statInfo.Key;
        NameLabel.Initialize(statInfo.Key);
        ValueText.text = statInfo.Value;
    }
}


public class SpellInfoUI : MonoBehaviour
{
    public Image Icon;
    public TextMeshProUGUI NameText;
    public TextMeshProUGUI DescriptionText;
    public Transform StatRoot;
    public SpellInfoStatUI StatPrefab;
    public SellBarUI SellBarUI;
    
    public ComposedSpell _DebugSpell;

    ComposedSpell spell;
    ShopItem shopItem;

    static SpellInfoUI currentTooltip;

    void Start()
    {
        if(_DebugSpell != null)
        {
            Initialize(_DebugSpell);
        }
    }

    void OnDestroy()
    {
        // Clears the static field only if it still points here, so destroying an older tooltip
        // doesn't drop the newer one.
        if (currentTooltip == this)
        {
            currentTooltip = null;
        }
    }

    public void Initialize(ComposedSpell spell)
    {
        // Destroys the previous tooltip before registering this one; a second call on the same
        // tooltip refreshes it.
        if (currentTooltip != null && currentTooltip != this)
        {
            Destroy(currentTooltip.gameObject);
        }
        currentTooltip = this;
        
        // An empty slot shows a localized placeholder, clears the icon and description and hides
        // the sell bar; existing stat rows are not touched.
        if (spell == null)
        {
            NameText.text =  Singleton<LocalizationManager>.Instance.Get("spell_list_empty_spell_mod_slot",false);
            DescriptionText.text = "";
            Icon.sprite = null;
            SellBarUI.gameObject.SetActive(false);
            return;
        }
        
        this.spell = spell;
        shopItem = spell.GetComponent<ShopItem>();
        SellBarUI.gameObject.SetActive(true);
        SellBarUI.Initialize(spell.ShopItem);
        UpdateUI();
    }

    void UpdateUI()
    {
        Icon.sprite = shopItem.Icon;
        NameText.text = shopItem.Name;
        DescriptionText.text = shopItem.Description;
        // Old stat rows are removed before the new list is built, so repeated calls don't pile
        // them up.
        DestroyUtils.DestroyChildren(StatRoot);
        
        var statInfos = new List<StatInfo>();
        foreach(var spellStat in spell.GetComponentsInChildren<ISpellInfoStat>())
        {
            statInfos.AddRange(spellStat.GetSpellStatInfos());
        }
        
        foreach(var statInfo in statInfos)
        {
            var stat = Instantiate(StatPrefab, Vector3.zero, Quaternion.identity, StatRoot);
            stat.Initialize(statInfo);
        }
    }
}
