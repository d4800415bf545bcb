/*
 * Runs drag-and-drop between a list of DragTarget slots, each holding at most one DragItem. A
 * submit or pointer press on a filled slot starts a drag. While dragging, Update watches the
 * EventSystem selection and previews the swap under the selected slot. A second submit or press,
 * or a pointer release after dragging, commits the swap, and moving the selection off every slot
 * cancels it. The events report the start and end of a drag and the (from, to) pair of each
 * successful move.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;

public class DragHandler : MonoBehaviour
{
    public event System.Action<DragItem> DragStarted;
    public event System.Action<DragItem> DragEnded;

    public event System.Action<(DragTarget, DragTarget)> DragSuccessful;

    public List<DragTarget> Targets;

    public DragItem CurrentlyDragged;
    private DragTarget currentSelectedTarget;
    /// <summary>
    /// Computed when the selection changes during a drag; EndDrag commits only if it is true.
    /// </summary>
    private bool isCurrentSelectedTargetValid;
    /// <summary>
    /// Only updated while a drag is active.
    /// </summary>
    private GameObject lastSelectedGameObject;

    public bool IsDragging { get; internal set; }

    /// <summary>
    /// Slots other than the origin are dimmed where the swap would be invalid, and their items are
    /// made half transparent; the dragged item stays fully opaque.
    /// </summary>
    private void StartDrag(DragItem dragItem)
    {
        dragItem.OnDragStarted();
        foreach (var target in Targets)
        {
            if (target != dragItem.Target)
            {
                target.UpdateValid(IsSwapValid(dragItem.Target, target));
                if (target.Item != null)
                {
                    target.Item.CanvasGroup.alpha = 0.5f;
                }
            }
            else
            {
                target.Item.CanvasGroup.alpha = 1f;
            }
        }
        CurrentlyDragged = dragItem;
        IsDragging = true;

        DragStarted?.Invoke(CurrentlyDragged);
    }

    /// <summary>
    /// Swaps by index without checks or events. Either slot may be empty, in which case only the
    /// other item moves.
    /// </summary>
    public void Swap(int a, int b)
    {
        var aTarget = Targets[a];
        var bTarget = Targets[b];
        var aItem = Targets[a].Item;
        var bItem = Targets[b].Item;

        aTarget.Item = bItem;
        bTarget.Item = aItem;

        if (aItem != null)
        {
            aItem.Target = bTarget;
            aItem.transform.SetParent(aItem.Target.transform);
            aItem.Animate();
        }

        if (bItem != null)
        {
            bItem.Target = aTarget;
            bItem.transform.SetParent(bItem.Target.transform);
            bItem.Animate();
        }
    }

    private void EndDrag(DragItem dragItem, DragTarget target)
    {
        var previousTarget = dragItem.Target;

        foreach (var dragTarget in Targets)
        {
            if (dragTarget.Item != null)
            {
                dragTarget.Item.PreviewTarget = null;
                dragTarget.Item.Animate();
            }
            dragTarget.UpdateValid(true);
        }

        // The validity comes from the last selection change, not from the target passed in.
        if (!isCurrentSelectedTargetValid)
        {
            CancelDrag();
            return;
        }

        // This must run before dragItem.OnDragEnd, which changes dragItem.Target. Here the
        // occupant moves to the origin and sets origin.Item to itself, so the dragged item's
        // OnDragEnd sees that the origin no longer points to it and leaves it alone. In the
        // reverse order the origin would end up empty.
        if (target.Item != null)
        {
            target.Item.OnDragEnd(dragItem.Target);
        }

        dragItem.OnDragEnd(target);

        // DragEnded fires while CurrentlyDragged is still set, and DragSuccessful fires after the
        // drag state is cleared.
        DragEnded?.Invoke(CurrentlyDragged);
        CurrentlyDragged = null;
        IsDragging = false;
        DragSuccessful?.Invoke((previousTarget, target));

        foreach (var dragTarget in Targets)
        {
            if (dragTarget.Item != null)
            {
                dragTarget.Item.CanvasGroup.alpha = 1f;
            }
        }
    }

    /// <summary>
    /// IsDragging is cleared even when nothing is being dragged. Previews are undone, and the items
    /// animate back to their own slots.
    /// </summary>
    public void CancelDrag()
    {
        IsDragging = false;
        if (CurrentlyDragged == null)
        {
            return;
        }

        foreach (var dragTarget in Targets)
        {
            if (dragTarget.Item != null)
            {
                dragTarget.Item.PreviewTarget = null;
                dragTarget.Item.CanvasGroup.alpha = 1f;
                dragTarget.Item.Animate();
            }
            dragTarget.UpdateValid(true);
        }

        DragEnded?.Invoke(CurrentlyDragged);
        CurrentlyDragged.OnCancelDrag();
        CurrentlyDragged = null;
    }

    private void Update()
    {
        if (CurrentlyDragged == null)
        {
            return;
        }
        // Polled rather than event-driven: a change in the selected object since the previous drag
        // frame drives the previews.
        var currentSelected = EventSystem.current.currentSelectedGameObject;

        if (currentSelected != lastSelectedGameObject)
        {
            OnCurrentSelectedChanged(lastSelectedGameObject, currentSelected);
        }

        lastSelectedGameObject = currentSelected;
    }

    private void OnCurrentSelectedChanged(GameObject previous, GameObject current)
    {
        // Selecting nothing, or anything that isn't one of the slots, cancels the drag.
        if (current == null || Targets.All(item => item.gameObject != current))
        {
            currentSelectedTarget = null;
            CancelDrag();
            return;
        }

        var dragTarget = current.GetComponent<DragTarget>();
        if (dragTarget == null)
        {
            return;
        }
        currentSelectedTarget = dragTarget;

        // Example: dragging from A and selecting C, which holds X, moves X under A and the dragged
        // item under C. Moving on to an empty D sends X back to C and the dragged item to D. Items
        // in every other slot return to their own.
        if (CurrentlyDragged != null)
        {
            var previousTarget = CurrentlyDragged.Target;
            var target = currentSelectedTarget;

            isCurrentSelectedTargetValid = IsSwapValid(previousTarget, target);

            foreach (var slot in Targets)
            {
                if (slot.Item == null)
                {
                    continue;
                }
                if (slot != currentSelectedTarget)
                {
                    slot.Item.PreviewTarget = null;
                    slot.Item.transform.SetParent(slot.transform);
                    slot.Item.Animate();
                    continue;
                }

                if (slot != previousTarget)
                {
                    slot.Item.PreviewTarget = previousTarget;
                    slot.Item.transform.SetParent(slot.Item.PreviewTarget.transform);
                    slot.Item.Animate();
                }
            }

            previousTarget.Item.PreviewTarget = target;
            previousTarget.Item.transform.SetParent(previousTarget.Item.PreviewTarget.transform);
            previousTarget.Item.Animate();
        }
    }

    /// <summary>
    /// Valid when the destination is empty or the origin accepts the destination's item, and the
    /// destination accepts the dragged item.
    /// </summary>
    private bool IsSwapValid(DragTarget from, DragTarget to)
    {
        return (to.Item == null || from.CanDrop(to.Item)) && to.CanDrop(from.Item);
    }

    /// <summary>
    /// Hovering a slot during a drag selects it, so pointer movement goes through the same
    /// selection-driven preview.
    /// </summary>
    public void OnPointerEnterTarget(DragTarget dragTarget)
    {
        if (CurrentlyDragged == null)
        {
            return;
        }
        EventSystem.current.SetSelectedGameObject(dragTarget.gameObject);
    }

    public void OnPointerExitTarget(DragTarget dragTarget)
    {

    }

    /// <summary>
    /// Works as a toggle: with no drag, a filled slot starts one, and during a drag any slot ends
    /// it there. Submitting an empty slot with no drag does nothing.
    /// </summary>
    public void OnDragTargetSubmit(DragTarget dragTarget)
    {
        if (CurrentlyDragged == null && dragTarget.Item != null)
        {
            StartDrag(dragTarget.Item);
        }
        else if (CurrentlyDragged != null)
        {
            EndDrag(CurrentlyDragged, dragTarget);
        }
    }

    /// <summary>
    /// Drops on the selected slot, which pointer hover keeps in step with the slot under the
    /// pointer.
    /// </summary>
    public void OnDragDropTarget()
    {
        if (CurrentlyDragged == null)
        {
            return;
        }

        if (currentSelectedTarget == null)
        {
            CancelDrag();
            return;
        }

        EndDrag(CurrentlyDragged, currentSelectedTarget);
    }
}
