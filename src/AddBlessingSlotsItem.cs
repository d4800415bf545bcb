using System.Collections;
using UnityEngine;

/// <summary>
/// A shop item or reward that gives the player more blessing slots.
/// </summary>
public class AddBlessingSlotsItem : MonoBehaviour, IPurchasable
{
    public int Count = 1;

    public OnCanInteractResult CanPurchase(InteractAction interact, bool appearInShop)
    {
        return appearInShop ? OnCanInteractResult.YesCanAppearInShop : OnCanInteractResult.YesCanInteract;
    }

    public IEnumerator OnPurchase(InteractAction interact)
    {
        interact.Player.Blessings.AddSlots(Count);
        yield break;
    }
}
