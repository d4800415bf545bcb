/*
 * Describes a purchasable item and delegates most behaviour to sibling components on the same
 * object. `IHasCost` parts add to the price, other `IPurchasable` parts add purchase checks and
 * effects, `ISellable` parts undo on sale, and optional providers replace the localized name and
 * description. It also keeps the player's burn and chill counters in step through purchase and
 * sale.
 */
using System.Collections;
using System.Linq;
using UnityEngine;

public class ShopItem : MonoBehaviour, IPurchasable
{
    public ShopItemType Type = ShopItemType.Blessing;
    public Sprite Icon;
    public Sprite IconBorder;
    public int BaseCost = 1;
    public int MinSection = 0;
    public int MaxSection = 999;
    public bool AvailableInSurvival = true;
    public bool RequireOrbitals;
    public bool RequireBurn;
    public bool RequireChill;
    public bool AddsBurn;
    public bool AddsChill;
    public bool FirstLevelSelection;
    /// <summary>
    /// Recomputed on every read, so the result follows the current level and any changes to the
    /// cost components.
    /// </summary>
    public int Cost => CalculateCost();
    /// <summary>
    /// Three quarters of the current cost, rounded down: a cost of 10 sells for 7.
    /// </summary>
    public int SellCost => Mathf.FloorToInt(CalculateCost() * 0.75f);

    public string Name
    {
        get
        {
            var nameProvider = GetComponent<IShopItemNameProvider>();
            if (nameProvider != null)
            {
                return nameProvider.GetShopItemName();
            }
            // Without a provider the name comes from the localization key and is upper-cased.
            return Singleton<LocalizationManager>.Instance.Get(LocalizationKey, false).ToUpper();
        }
    }

    public string Description
    {
        get
        {
            var descriptionProvider = GetComponent<IShopItemDescriptionProvider>();
            if (descriptionProvider != null)
            {
                return descriptionProvider.GetShopItemDescription();
            }
            return Singleton<LocalizationManager>.Instance.Get(LocalizationKey + "_description", false);
        }
    }

    /// <summary>
    /// Spaces in the object name become underscores: an object named "Magic Shield" uses
    /// `shop_item_Magic_Shield`.
    /// </summary>
    public string LocalizationKey => $"shop_item_{this.gameObject.name.Replace(' ', '_')}";

    /// <summary>
    /// Items are free in `ArenaMode` or `EntranceLevel`; otherwise the cost is `BaseCost` plus each
    /// `IHasCost` part, e.g. 1 + 3 + 5 = 9.
    /// </summary>
    public virtual int CalculateCost()
    {
        if (Singleton<RunManager>.Instance.CurrentLevel != null)
        {
            if (Singleton<RunManager>.Instance.CurrentLevel is ArenaMode || Singleton<RunManager>.Instance.CurrentLevel is EntranceLevel)
            {
                return 0;
            }
        }
        var result = BaseCost;
        foreach (var h in GetComponents<IHasCost>())
        {
            result += h.GetCost();
        }
        return result;
    }

    public IEnumerator OnPurchase(InteractAction interact)
    {
        if (AddsChill)
        {
            // `Sell` decrements these counters, so they count the owned items that add each
            // effect.
            interact.Player.HasChill++;
        }
        if (AddsBurn)
        {
            interact.Player.HasBurn++;
        }

        // Excludes components whose exact type is `ShopItem` so this method does not await itself;
        // the other effects run one after another.
        var purchasables = GetComponents<IPurchasable>().Where(ip => ip.GetType() != typeof(ShopItem));
        foreach (var p in purchasables)
        {
            yield return p.OnPurchase(interact);
        }
    }

    public void Sell()
    {
        foreach (var s in GetComponents<ISellable>())
        {
            s.Sell();
        }

        // Credits the run's player from `RunManager` rather than the player passed to
        // `OnPurchase`.
        Singleton<RunManager>.Instance.Player.Currency.Modify(SellCost);
        if (AddsChill)
        {
            Singleton<RunManager>.Instance.Player.HasChill--;
        }
        if (AddsBurn)
        {
            Singleton<RunManager>.Instance.Player.HasBurn--;
        }
    }

    /// <summary>
    /// Dependency flags are checked first; then each other `IPurchasable` on the object is asked,
    /// and the first refusal wins. `appearInShop` only picks which yes result is returned.
    /// </summary>
    public OnCanInteractResult CanPurchase(InteractAction interact, bool appearInShop)
    {
        var player = interact.GetComponent<Player>();
        if (RequireOrbitals && player.HasOrbitals == 0)
        {
            return OnCanInteractResult.NoMissingDependency;
        }
        if (RequireBurn && player.HasBurn == 0)
        {
            return OnCanInteractResult.NoMissingDependency;
        }
        if (RequireChill && player.HasChill == 0)
        {
            return OnCanInteractResult.NoMissingDependency;
        }
        foreach (var purchasable in GetComponents<IPurchasable>())
        {
            // Compares references so this component is skipped while other implementers are still
            // asked.
            if ((object)purchasable != (object)this)
            {
                var result = purchasable.CanPurchase(interact, appearInShop);
                if (result.IsNo())
                {
                    return result;
                }
            }
        }
        if (appearInShop)
        {
            return OnCanInteractResult.YesCanAppearInShop;
        }
        return OnCanInteractResult.YesCanInteract;
    }
}
