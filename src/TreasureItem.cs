using System.Collections;
using UnityEngine;

/// <summary>
/// A shop item or reward that gives the player gold; refused while the purse is full.
/// </summary>
public class TreasureItem : MonoBehaviour, IPurchasable
{
    public int Amount = 300;

    public OnCanInteractResult CanPurchase(InteractAction interact, bool appearInShop)
    {
        if (appearInShop)
        {
            return OnCanInteractResult.YesCanAppearInShop;
        }
        Currency currency = interact.Player.Currency;
        return currency.Amount >= currency.MaxValue ? OnCanInteractResult.NoMaxCurrency : OnCanInteractResult.YesCanInteract;
    }

    public IEnumerator OnPurchase(InteractAction interact)
    {
        interact.Player.Currency.Modify(Amount);
        yield break;
    }
}
