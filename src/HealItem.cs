using System.Collections;
using UnityEngine;

/// <summary>
/// A shop item or reward that heals the player; refused while health is full.
/// </summary>
public class HealItem : MonoBehaviour, IPurchasable
{
    public float Amount = 30f;

    public OnCanInteractResult CanPurchase(InteractAction interact, bool appearInShop)
    {
        if (appearInShop)
        {
            return OnCanInteractResult.YesCanAppearInShop;
        }
        Health health = interact.Player.Health;
        return health.Amount >= health.Max ? OnCanInteractResult.NoMaxHP : OnCanInteractResult.YesCanInteract;
    }

    public IEnumerator OnPurchase(InteractAction interact)
    {
        interact.Player.Heal(Amount);
        yield break;
    }
}
