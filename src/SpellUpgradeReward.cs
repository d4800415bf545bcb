/*
 * Shop item that lets the player pick an upgrade for one spell. CanPurchase always lets it appear
 * in a shop, but once Initialize has set a spell, interaction is refused unless the player holds
 * that spell's composed spell. OnPurchase waits for the upgrade selector UI, then levels up the
 * chosen upgrade, playing a sound only when one was picked.
 */
using UnityEngine;
using System.Collections;

public class SpellUpgradeReward : MonoBehaviour, IPurchasable, IShopItemNameProvider
{
    public bool IsInitialized;
    public Spell Spell;
    public SpellUpgrade[] SpellUpgrades;
    public int MinTier;
    public int MaxTier = 1;
    public SoundEffect SelectUpgradeSoundEffect;

    public OnCanInteractResult CanPurchase(InteractAction interact, bool appearInShop)
    {
        if (appearInShop) return OnCanInteractResult.YesCanAppearInShop;

        if (IsInitialized && !interact.Player.Spells.Spells.Contains(Spell.ComposedSpell)) {
            return OnCanInteractResult.NoApplicableSpell;
        }
        return OnCanInteractResult.YesCanInteract;
    }

    public IEnumerator OnPurchase(InteractAction interact)
    {
        yield return SpellUpgradeSelectorUI.Instance.Show(Spell, SpellUpgrades);
        if (SpellUpgradeSelectorUI.Instance.SelectedUpgrade != null)
        {
            SelectUpgradeSoundEffect.Play(interact.transform.position);

            SpellUpgradeSelectorUI.Instance.SelectedUpgrade.LevelUp();
        }
    }

    public void Initialize(Spell spell, SpellUpgrade[] spellUpgrades)
    {
        IsInitialized = true;

        Spell = spell;
        SpellUpgrades = spellUpgrades;
        GetComponent<ShopItem>().Icon = Spell.ComposedSpell.ShopItem.Icon;
    }

    public string GetShopItemName()
    {
        if (Spell == null) return "Uninitialized";

        var shopItem = GetComponent<ShopItem>();
        // The localized text's ¤0 placeholder is replaced by the spell's shop name, and the result
        // is upper-cased.
        return Singleton<LocalizationManager>.Instance.Get(shopItem.LocalizationKey)
            .Replace("¤0", Spell.ComposedSpell.ShopItem.Name)
            .ToUpper();
    }
}
