/*
 * Gathers the ShopItem components under this object and picks random rewards from them, choosing a
 * reward category by weight and then an item of that category. Initialize must run before
 * GetRandomRewards, because it creates the seeded random generator and fills Items.
 * GetRandomRewards narrows the pool to purchasable items, maps each item to a category through
 * GetRewardTypeForShopItem, and drops a category from the weights once it has no items left. A
 * drawn spell upgrade item is not returned itself: it is cloned into a new SpellUpgradeReward,
 * using the spell and upgrade lists that InitializeSpellUpgrades builds from the player's spells.
 */
using System;
using System.Linq;
using UnityEngine;
using System.Collections.Generic;

public class ShopItemManager : Singleton<ShopItemManager>
{
    public List<ShopItem> Items;

    public List<ShopItemType> RandomPriority = new List<ShopItemType>();

    [NonSerialized]
    public ShopItem[] PrimaryRandomSpells;
    [NonSerialized]
    public ShopItem[] SecondaryRandomSpells;
    [NonSerialized]
    public ShopItem[] UtilityRandomSpells;

    /// <summary>
    /// Stays null until Initialize runs, and every random draw in GetRandomRewards goes through it,
    /// so the same seed repeats the same sequence of picks.
    /// </summary>
    private XRandom random;
    private List<ShopItem> randomItems;

    public void Initialize(int seed)
    {
        random = new XRandom(seed);

        Items = GetComponentsInChildren<ShopItem>().ToList();

        randomItems = random.ItemTake(Items, Items.Count);

        // Each of these filters calls GetComponent<Spell>() on every Spell-typed item and reads
        // its Type, so such items need a Spell component here.
        PrimaryRandomSpells = Items.Where(i => i.Type == ShopItemType.Spell && i.GetComponent<Spell>().Type == SpellType.Primary).ToArray();
        SecondaryRandomSpells = Items.Where(i => i.Type == ShopItemType.Spell && i.GetComponent<Spell>().Type == SpellType.Secondary).ToArray();
        UtilityRandomSpells = Items.Where(i => i.Type == ShopItemType.Spell && i.GetComponent<Spell>().Type == SpellType.Utility).ToArray();
    }

    /// <summary>
    /// Unity calls this when the inspector changes, which keeps the serialized Items list in step
    /// with the child objects.
    /// </summary>
    void OnValidate()
    {
        Items = GetComponentsInChildren<ShopItem>().ToList();
    }

    /// <summary>
    /// The first five categories compare ShopItem.Type directly. BlessingUpgrade needs a Blessing
    /// component that is equipped and below MaxLevel. The spell categories go by the Spell
    /// component's SpellType. Anything else yields false.
    /// </summary>
    public bool MatchShopItemToRewardType(ShopItem shopItem, RandomRewardType type)
    {
        if (type == RandomRewardType.Blessing)
        {
            return shopItem.Type == ShopItemType.Blessing;
        }

        if (type == RandomRewardType.SpellUpgrade)
        {
            return shopItem.Type == ShopItemType.SpellUpgrade;
        }

        if (type == RandomRewardType.Heal)
        {
            return shopItem.Type == ShopItemType.Heal;
        }

        if (type == RandomRewardType.Treasure)
        {
            return shopItem.Type == ShopItemType.Treasure;
        }

        if (type == RandomRewardType.AddBlessingSlots)
        {
            return shopItem.Type == ShopItemType.AddBlessingSlots;
        }

        if (type == RandomRewardType.BlessingUpgrade)
        {
            var blessing = shopItem.GetComponent<Blessing>();

            if (blessing == null)
            {
                return false;
            }

            return blessing.IsEquipped && blessing.Level < blessing.MaxLevel;
        }

        // Only spell categories or unhandled ones get here; an item without a Spell component
        // never matches them.
        var spell = shopItem.GetComponent<Spell>();

        if (spell == null)
        {
            return false;
        }

        if (type == RandomRewardType.PrimarySpell)
        {
            return spell.Type == SpellType.Primary;
        }

        if (type == RandomRewardType.SecondarySpell)
        {
            return spell.Type == SpellType.Secondary;
        }

        if (type == RandomRewardType.UtilitySpell)
        {
            return spell.Type == SpellType.Utility;
        }

        return false;
    }

    /// <summary>
    /// An unequipped blessing maps to Blessing, and an equipped one maps to BlessingUpgrade without
    /// any level check, unlike MatchShopItemToRewardType. Blessing-typed items need a Blessing
    /// component.
    /// </summary>
    public RandomRewardType GetRewardTypeForShopItem(ShopItem shopItem)
    {
        if (shopItem.Type == ShopItemType.Blessing)
        {
            if (!shopItem.GetComponent<Blessing>().IsEquipped)
            {
                return RandomRewardType.Blessing;
            }

            return RandomRewardType.BlessingUpgrade;
        }

        if (shopItem.Type == ShopItemType.SpellUpgrade)
        {
            return RandomRewardType.SpellUpgrade;
        }

        if (shopItem.Type == ShopItemType.Heal)
        {
            return RandomRewardType.Heal;
        }

        if (shopItem.Type == ShopItemType.Treasure)
        {
            return RandomRewardType.Treasure;
        }

        if (shopItem.Type == ShopItemType.AddBlessingSlots)
        {
            return RandomRewardType.AddBlessingSlots;
        }

        var spell = shopItem.GetComponent<Spell>();

        if (spell == null)
        {
            return RandomRewardType.None;
        }

        if (spell.Type == SpellType.Primary)
        {
            return RandomRewardType.PrimarySpell;
        }

        else if (spell.Type == SpellType.Secondary)
        {
            return RandomRewardType.SecondarySpell;
        }

        else if (spell.Type == SpellType.Utility)
        {
            return RandomRewardType.UtilitySpell;
        }

        return RandomRewardType.None;
    }

    public List<ShopItem> GetRandomRewards(int count, Dictionary<RandomRewardType, float> weights, Func<ShopItem, bool> filter = null, bool canAppearInShop = false)
    {
        // An item stays in the pool only if CanPurchase for the player's Interact with
        // canAppearInShop answers yes and the optional filter, when one is given, accepts it.
        var items = Items.Where(si => si.CanPurchase(RunManager.Instance.Player.Interact, canAppearInShop).IsYes() && (filter == null || filter(si))).ToList();

        var (upgradableSpellUpgrades, upgradableSpells) = InitializeSpellUpgrades();

        var selectedItems = new List<ShopItem>();

        var weightList = weights.Select(w => new { key = w.Key, weight = w.Value }).OrderBy(w => w.weight).ToList();

        // Runs until count items are chosen or every key has been removed from weights. The
        // caller's dictionary is changed in place as categories run out.
        while (selectedItems.Count < count && weights.Count > 0)
        {
            var randomType = random.ItemWeighted(weightList, w => w.weight).key;

            // Returns null when no remaining pool item maps to the drawn category.
            var randomItem = random.Item(items, null, si => GetRewardTypeForShopItem(si) == randomType);

            if (randomItem == null)
            {
                weights.Remove(randomType);
                continue;
            }

            if (randomItem.Type == ShopItemType.SpellUpgrade)
            {
                // With no spell left to upgrade, the category is dropped so the loop does not keep
                // drawing it.
                if (upgradableSpells.Count == 0)
                {
                    weights.Remove(RandomRewardType.SpellUpgrade);
                    continue;
                }

                // The result is a fresh clone parented to this transform. The template item is
                // removed from the pool so the same call does not draw it twice.
                var reward = InitializeSpellUpgrade(randomItem, upgradableSpellUpgrades, upgradableSpells, transform, random);

                selectedItems.Add(reward.GetComponent<ShopItem>());

                items.Remove(randomItem);
            }

            else
            {
                selectedItems.Add(randomItem);
                items.Remove(randomItem);
            }
        }

        // This loop only logs the picks and leaves the result unchanged.
        foreach (var item in selectedItems)
        {
            if (item.Type == ShopItemType.SpellUpgrade)
            {
                var upgradeReward = item.GetComponent<SpellUpgradeReward>();

                Debug.Log("SPELL UPGRADE " + upgradeReward.Spell.ComposedSpell.ShopItem.Name);

                foreach (var upgrade in upgradeReward.SpellUpgrades)
                {
                    Debug.Log("UPGRADE: " + upgrade.Name);
                }

                continue;
            }

            Debug.Log("SELECTED: " + item.Name);
        }

        return selectedItems;
    }

    public static SpellUpgradeReward InitializeSpellUpgrade(
        ShopItem item, List<SpellUpgrade> upgradableSpellUpgrades, 
        List<Spell> upgradableSpells, Transform root, XRandom random)
    {
        // Removing the chosen spell from the shared list means later upgrade rewards in the same
        // GetRandomRewards call target a different spell.
        var upgradableSpell = random.Item(upgradableSpells);

        upgradableSpells.Remove(upgradableSpell);

        // Draws up to three upgrades, using only those whose Spell is the chosen spell.
        var selectedUpgrades = random.ItemTake(upgradableSpellUpgrades, 3, u => u.Spell == upgradableSpell);

        var reward = GameObject.Instantiate(item.GetComponent<SpellUpgradeReward>(), root);

        // Unity appends "(Clone)" to instantiated object names, and this strips it.
        reward.gameObject.name = reward.gameObject.name.Replace("(Clone)", "");

        reward.Initialize(upgradableSpell, selectedUpgrades.ToArray());

        return reward;
    }

    public static (List<SpellUpgrade>, List<Spell>) InitializeSpellUpgrades()
    {
        var upgradableSpellUpgrades = new List<SpellUpgrade>();

        var upgradableSpells = new List<Spell>();

        // Each non-null spell entry adds every upgrade whose CanUpgrade is true, and lists its
        // spell once. For example, a spell with two upgradable upgrades and one that cannot
        // upgrade contributes two upgrades and one spell entry, while a spell with none is left
        // out.
        foreach (var spell in RunManager.Instance.Player.Spells.Spells.Where(sp => sp != null))
        {
            foreach (var upgrade in spell.Spell.Upgrades)
            {
                if (!upgrade.CanUpgrade())
                {
                    continue;
                }

                if (!upgradableSpells.Contains(spell.Spell))
                {
                    upgradableSpells.Add(spell.Spell);
                }

                upgradableSpellUpgrades.Add(upgrade);
            }
        }

        return (upgradableSpellUpgrades, upgradableSpells);
    }
}
