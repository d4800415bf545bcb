/*
 * Adds a currency check to the base interaction rules. On interact it runs the base coroutine,
 * then charges the reroll cost and asks the shop to reroll.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// Pays the player's reroll cost to draw new items onto the shop's pedestals.
/// </summary>
public class RerollInteractible : Interactible
{
    public ShopLevel Shop;

    public override OnCanInteractResult CanInteract(InteractAction interact)
    {
        var result = base.CanInteract(interact);
        if (result.IsNo())
        {
            return result;
        }
        if (interact.Player.Currency.Amount < interact.Player.Stats.RerollCost)
        {
            return OnCanInteractResult.NoNotEnoughCurrency;
        }
        return result;
    }

    public override IEnumerator OnInteract(InteractAction interact)
    {
        if (CanInteract(interact).IsNo())
        {
            yield break;
        }
        yield return base.OnInteract(interact);
        // The cost is read only after the base coroutine finishes, so the amount charged can
        // differ from the one CanInteract checked.
        interact.Player.Currency.Modify(-interact.Player.Stats.RerollCost);
        Shop.DoReroll();
    }
}
