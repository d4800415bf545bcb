/*
 * Keeps the spell bar's drag slots in step with SpellsAction. Adding a spell creates an icon in
 * the given slot index, and removing one destroys it. A successful drag swaps the two spells in
 * SpellsAction, while a swap made elsewhere swaps the drag targets. After swaps, slot prompts are
 * refreshed, and tooltips are hidden whenever a drag starts or ends.
 */
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Serialization;

public class SpellBarUI : MonoBehaviour
{
    public SpellsAction SpellsAction;
    public SpellBarIconUI IconPrefab;
    
    DragHandler dragHandler;

    public DragHandler DragHandler => dragHandler;

    void OnEnable()
    {
        dragHandler = GetComponent<DragHandler>();
        dragHandler.DragStarted += OnDragStarted;
        dragHandler.DragEnded += OnDragEnded;
        dragHandler.DragSuccessful += OnDragSuccessful;
        
        SpellsAction.SpellAdded += OnSpellAdded;
        SpellsAction.SpellRemoved += OnSpellRemoved;
        SpellsAction.SpellsSwapped += OnSpellsSwapped;

        foreach (var target in dragHandler.Targets)
        {
            target.PointerEnter += OnPointerEnterTarget;
            target.PointerExit += OnPointerExitTarget;
        }
    }

    /// <summary>
    /// Set while this component calls SwapSpells, so any SpellsSwapped raised during that call
    /// doesn't swap the drag targets a second time.
    /// </summary>
    bool ignoreSpellsSwapped = false;
    void OnSpellsSwapped(SpellsAction spells, int a, int b)
    {
        if (ignoreSpellsSwapped) return;
        dragHandler.Swap(a, b);
        foreach (var target in dragHandler.Targets)
        {
            if (target.Item != null)
            {
                target.Item.GetComponent<SpellBarIconUI>().UpdatePrompt();
            }
        }
    }

    public void HideTooltips()
    {
        foreach (var target in dragHandler.Targets)
        {
            if (target.Item != null)
            {
                target.Item.GetComponent<SpellBarIconUI>().HideTooltip();
            }
        }
    }

    void OnDragStarted(DragItem dragItem)
    {
        HideTooltips();
    }

    void OnDragEnded(DragItem dragItem)
    {
        HideTooltips();
    }

    void OnPointerEnterTarget(DragTarget target)
    {
    }

    void OnPointerExitTarget(DragTarget target)
    {
    }

    void OnSpellAdded(SpellsAction spells, ComposedSpell spell, int slot)
    {
        var icon = Instantiate(IconPrefab, transform);
        icon.Initialize(spell);
        var dragItem = icon.GetComponent<DragItem>();
        // Links the slot and the item to each other; slot must be a valid index into Targets.
        dragItem.Target = dragHandler.Targets[slot];
        dragHandler.Targets[slot].Item = dragItem;
    }

    void OnSpellRemoved(SpellsAction spells, ComposedSpell spell, int slot)
    {
        // Expects an item to be present in the slot being cleared.
        Destroy(dragHandler.Targets[slot].Item.gameObject);
        dragHandler.Targets[slot].Item = null;
    }

    void OnDragSuccessful((DragTarget, DragTarget) ev)
    {
        var (newTarget, oldTarget) = ev;
        
        ignoreSpellsSwapped = true;
        // Indices are the two targets' positions in the handler's list.
        SpellsAction.SwapSpells(dragHandler.Targets.IndexOf(newTarget), dragHandler.Targets.IndexOf(oldTarget));
        ignoreSpellsSwapped = false;
        newTarget.Item?.GetComponent<SpellBarIconUI>()?.UpdatePrompt();
        oldTarget.Item?.GetComponent<SpellBarIconUI>()?.UpdatePrompt();

    }
}
