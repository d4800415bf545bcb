/*
 * Runs the spell pick at the start of a run. It builds one icon button per primary random spell
 * and gives up to three of them a random free upgrade, using an RNG seeded with the run's seed. It
 * then polls the selection each frame to fill the name and description texts. Once a button is
 * clicked, it tears down the buttons and sells every current spell except dashes. It hooks
 * SpellAdded so the chosen free upgrade is levelled on the spell that the purchase adds, and then
 * waits for the purchase.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class SpellSelectionUI : UIContext
{
    public Button IconPrefab;
    public Transform IconRoot;
    public CanvasGroupFader CanvasGroupFader;
    public TMPro.TextMeshProUGUI NameText;
    public TMPro.TextMeshProUGUI DescriptionText;

    /// <summary>
    /// ForceChildSelected runs every frame while visible, so focus cannot leave this menu.
    /// </summary>
    private void Update()
    {
        if (isVisible)
            ForceChildSelected();
    }

    /// <summary>
    /// Callers yield on this coroutine. It ends only after a spell has been clicked and its
    /// OnPurchase coroutine has finished.
    /// </summary>
    public IEnumerator SelectSpell()
    {
        SpellSelectionInfo selectedSpellInfo = null;
        var RNG = new XRandom(Singleton<RunManager>.Instance.CurrentSeed);
        selectedSpellInfo = null;
        Show();
        CanvasGroupFader.Visible = true;
        IconPrefab.gameObject.SetActive(false);
        var spells = Singleton<ShopItemManager>.Instance.PrimaryRandomSpells;
        var buttons = new List<Button>();
        List<ShopItem> shopItems = new();
        // Only the spells that ItemTake returns for the count 3 receive an upgrade and have the
        // marker child shown.
        var freeUpgradedSpells = RNG.ItemTake(spells, 3);
        var infos = new List<SpellSelectionInfo>();
        foreach (ShopItem spell in spells)
        {
            var button = Instantiate(IconPrefab, IconRoot);
            var info = new SpellSelectionInfo() { ShopItem = spell };
            infos.Add(info);
            if (freeUpgradedSpells.Contains(spell))
            {
                var upgrades = spell.GetComponents<SpellUpgrade>().ToList();
                // Child 0 of the button prefab is the free-upgrade marker. It is turned on here
                // and explicitly off otherwise, because each clone starts from the prefab's state.
                button.transform.GetChild(0).gameObject.SetActive(true);
                info.Upgrade = RNG.Item(upgrades);
                // UpgradeIndex stores a position rather than the component. LevelUpFreeUpgrade
                // uses it to find the matching upgrade on the separate ComposedSpell that the
                // purchase adds.
                info.UpgradeIndex = upgrades.IndexOf(info.Upgrade);
            }
            else
            {
                button.transform.GetChild(0).gameObject.SetActive(false);
            }
            button.gameObject.SetActive(true);
            button.GetComponent<Image>().sprite = spell.Icon;
            // Each iteration gets its own info, so each button's listener records its own spell.
            // The polling loop below reacts to this.
            button.onClick.AddListener(() => { selectedSpellInfo = info; });
            buttons.Add(button);
        }
        UIUtils.HorizontalNavigation(buttons.ToArray(), true);
        // The initial focus comes from UnityEngine.Random, not the seeded RNG. The int overload
        // excludes the upper bound, so the index runs from 0 to Count-1.
        Singleton<UIManager>.Instance.EventSystem.SetSelectedGameObject(buttons[Random.Range(0, buttons.Count)].gameObject);
        NameText.text = "";
        DescriptionText.text = "";
        GameObject sel = null;
        var upgradeLabel = "#" + ColorUtility.ToHtmlStringRGBA(ColorUtils.Cyan);
        var freeLabel = "#" + ColorUtility.ToHtmlStringRGBA(ColorUtils.Pink);
        var freeWord = Singleton<LocalizationManager>.Instance.Get("spell_equipper_free_upgrade").ToUpper();
        while (true)
        {
            var currentSelectedGameObject = Singleton<UIManager>.Instance.EventSystem.currentSelectedGameObject;
            // buttons and infos are filled in the same order, so index i pairs a button with its
            // info.
            for (var i = 0; i < buttons.Count; i++)
            {
                // sel remembers the last described button, so the texts are rewritten only when
                // focus moves to a different button.
                if (sel != currentSelectedGameObject && buttons[i].gameObject == currentSelectedGameObject)
                {
                    sel = currentSelectedGameObject;
                    var shopItem = infos[i].ShopItem;
                    NameText.text = shopItem.Name;
                    var upgrade = infos[i].Upgrade;
                    if (upgrade != null)
                        DescriptionText.text =
                            $"{shopItem.Description}\n\n <color={freeLabel}><size=80%>{freeWord}</size></color>\n<color={upgradeLabel}>{upgrade.Name} {upgrade.GetLevelUpDescription()}</color>\n{upgrade.Description}";
                    else
                        DescriptionText.text = shopItem.Description;
                }
            }

            // The coroutine yields once per frame before it checks for a click, so the onClick
            // listener has a chance to set selectedSpellInfo.
            yield return null;
            if (selectedSpellInfo != null)
            {
                CanvasGroupFader.Visible = false;
                Hide();
                foreach (var button in buttons) Destroy(button.gameObject);
                foreach (var spell in shopItems)
                    if (spell != selectedSpellInfo.ShopItem)
                        Destroy(spell.gameObject);
                // This loop runs over a copied array, so the live spell list is not being
                // enumerated while Sell runs. Null slots and DashSpell entries are kept.
                foreach (var spell in Singleton<RunManager>.Instance.Player.Spells.Spells.ToArray())
                    if (spell != null && !(spell.Spell is DashSpell))
                        spell.Sell();
                // This handler is subscribed before OnPurchase so it sees the spell that the
                // purchase adds. It levels the upgrade at UpgradeIndex once, then removes itself.
                // When UpgradeIndex is below zero it returns before doing anything.
                void LevelUpFreeUpgrade(SpellsAction spells, ComposedSpell spell, int slot)
                {
                    if (selectedSpellInfo.UpgradeIndex < 0)
                        return;
                    // The player's Spells is assigned to the new spell before its upgrade is
                    // levelled.
                    spell.Spells = Singleton<RunManager>.Instance.Player.Spells;
                    var spellUpgrades = spell.GetComponents<SpellUpgrade>();
                    spellUpgrades[selectedSpellInfo.UpgradeIndex].LevelUp();
                    Singleton<RunManager>.Instance.Player.Spells.SpellAdded -= LevelUpFreeUpgrade;
                }

                Singleton<RunManager>.Instance.Player.Spells.SpellAdded += LevelUpFreeUpgrade;
                // The player's Interact is passed to OnPurchase, and this coroutine waits for the
                // purchase to complete.
                yield return selectedSpellInfo.ShopItem.OnPurchase(Singleton<RunManager>.Instance.Player.Interact);
                break;
            }
        }
    }
}
