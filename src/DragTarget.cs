/*
 * A Button that acts as one drag-and-drop slot. It holds its DragItem in Item and forwards submit
 * and pointer input to the DragHandler among its parents; its events echo that input to other
 * listeners.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class DragTarget : Button
{
    public DragItem Item;

    public event System.Action<DragTarget> BeginDrag;
    public event System.Action<DragTarget> EndDrag;
    public event System.Action<DragTarget> PointerEnter;
    public event System.Action<DragTarget> PointerExit;
    public event System.Action<DragTarget> Focused;
    public event System.Action<DragTarget> Defocused;

    private DragHandler dragHandler;
    public CanvasGroup CanvasGroup { get; private set; }

    public bool CanDrop(DragItem dragItem)
    {
        // Every ICanDrop component on the item must accept this slot; an item with none can drop
        // anywhere.
        var canDrop = dragItem.GetComponents<ICanDrop>();
        if (canDrop.Length == 0)
        {
            return true;
        }
        return canDrop.All(cd => cd.CanDropOnTarget(this));
    }

    public void UpdateValid(bool isValidForCurrentDrag)
    {
        // Invalid slots are dimmed to 0.25. CanvasGroup is cached in Start, so Start must have run
        // first.
        CanvasGroup.alpha = isValidForCurrentDrag ? 1f : 0.25f;
    }

    protected override void Start()
    {
        base.Start();
        CanvasGroup = GetComponent<CanvasGroup>();
        dragHandler = GetComponentInParent<DragHandler>();
    }

    public void OnBeginDrag()
    {
        BeginDrag?.Invoke(this);
    }

    public void OnEndDrag()
    {
        EndDrag?.Invoke(this);
    }

    public override void OnSubmit(BaseEventData eventData)
    {
        base.OnSubmit(eventData);
        // Submits carrying pointer data are skipped; pointer presses reach the handler through
        // OnPointerDown.
        if (eventData is PointerEventData)
        {
            return;
        }

        dragHandler.OnDragTargetSubmit(this);
    }

    public override void OnPointerEnter(PointerEventData eventData)
    {
        base.OnPointerEnter(eventData);
        PointerEnter?.Invoke(this);
        dragHandler.OnPointerEnterTarget(this);
    }

    public override void OnPointerExit(PointerEventData eventData)
    {
        base.OnPointerExit(eventData);
        PointerExit?.Invoke(this);
        dragHandler.OnPointerExitTarget(this);
    }

    /// <summary>
    /// A press toggles the drag: pressing a filled slot lifts its item, and pressing again ends the
    /// drag on the pressed slot.
    /// </summary>
    public override void OnPointerDown(PointerEventData eventData)
    {
        base.OnPointerDown(eventData);
        dragHandler.OnDragTargetSubmit(this);
    }

    public override void OnPointerUp(PointerEventData eventData)
    {
        base.OnPointerUp(eventData);
        // A release more than 10 pixels from the press point counts as a drag and drops on the
        // selected slot; a shorter click leaves the item lifted until the next press.
        if (Vector2.Distance(eventData.pressPosition, eventData.position) > 10f)
        {
            dragHandler.OnDragDropTarget();
        }
    }

    public override void OnSelect(BaseEventData eventData)
    {
        base.OnSelect(eventData);
        Focused?.Invoke(this);
    }

    public override void OnDeselect(BaseEventData eventData)
    {
        base.OnDeselect(eventData);
        Defocused?.Invoke(this);
    }
}
