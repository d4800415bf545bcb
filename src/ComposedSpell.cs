/*
 * Wrapper for an equippable, purchasable spell: it caches the Spell and ShopItem on the same
 * object. It also links the spell to the owning SpellsAction, slot and player. Buying instantiates
 * a copy, equips it into a free slot and points its Prefab at the root prefab. That Prefab link is
 * what the already-owned check compares against.
 */
using System;
using System.Collections;
using System.Linq;
using UnityEngine;
public class ComposedSpell : DamageSource, IPurchasable, ISellable {
    [NonSerialized]
    public ComposedSpell Prefab;
    public bool CanMoveWhileCasting;
    public bool IgnoreGlobalCooldown;
    public int PreferredSlot;
    [NonSerialized]
    public bool TestButtonPressed;
    public bool IsActive { get => Spell.IsActive; }
    public Spell Spell { get; private set; }
    public CastState State;
    public float CurrentStateProgress;
    public float CurrentStateDuration;
    private SpellsAction spells;
    public SpellsAction Spells { get => spells; set => spells = value; }
    public int CurrentSlot { get; set; }
    public Player Player { get => spells?.Player; }
    private ShopItem shopItem;
    public ShopItem ShopItem { get => shopItem; }
    public Sprite Icon { get => shopItem.Icon; }
    /// <summary>
    /// Equipped exactly while a SpellsAction is set; Unequip clears it.
    /// </summary>
    public bool IsEquipped { get => Spells != null; }
    private void OnEnable() {
        Spell = GetComponent<Spell>();
        shopItem = GetComponent<ShopItem>();
    }
    public virtual string GetNumberDescription() {
        return "";
    }
    private bool buttonWasPressed;
    public OnCanInteractResult CanPurchase(InteractAction interact, bool appearInShop) {
        var spells = interact.GetComponent<SpellsAction>();
        // Shop listing skips the slot and ownership checks below.
        if (appearInShop) { return OnCanInteractResult.YesCanAppearInShop; }
        if (spells.GetFreeSlot(this) < 0) { return OnCanInteractResult.NoNotEnoughSpellSlots; }
        // Ownership is matched by the Prefab link, not by instance.
        if (spells.Spells.Any(sp => sp != null && sp.Prefab == this)) { return OnCanInteractResult.NoAlreadyOwned; }
        return OnCanInteractResult.YesCanInteract;
    }
    public IEnumerator OnPurchase(InteractAction interact) {
        ComposedSpell cs = Instantiate(this, interact.transform.position, Quaternion.identity, interact.transform.parent);
        cs.gameObject.name = gameObject.name;
        // A copy bought from an existing copy keeps the root prefab, so ownership checks still
        // match.
        if (Prefab != null) {
            cs.Prefab = Prefab;
        }
        else {
            cs.Prefab = this;
        }
        var spells = interact.GetComponent<SpellsAction>();
        int slot = spells.GetFreeSlot(cs);
        spells.Equip(slot, cs);
        cs.Equip(spells, slot);
        yield return null;
    }
    public event Action<ComposedSpell> Equipped;
    public event Action<ComposedSpell> Unequipped;
    public void Equip(SpellsAction spells, int slot) {
        this.spells = spells;
        // Damage dealt by this spell is attributed to the spells component as its parent.
        DamageParent = spells;
        CurrentSlot = slot;
        Equipped?.Invoke(this);
    }
    public void Unequip(SpellsAction spells, int slot) {
        // Destroy takes effect at the end of the frame, so Unequipped handlers still get a live
        // object. Spells is cleared only after the event, so IsEquipped is still true while
        // handlers run.
        Destroy(gameObject);
        Unequipped?.Invoke(this);
        this.spells = null;
    }
    public void Sell() {
        // The slot is freed first, then this spell destroys itself and raises Unequipped.
        spells.Unequip(CurrentSlot);
        Unequip(spells, CurrentSlot);
    }
}
