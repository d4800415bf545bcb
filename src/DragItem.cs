/*
 * An item that sits in one DragTarget slot. Whenever Animate is called, it glides toward its slot,
 * or toward a preview slot if one is set. The DragHandler drives its start, end and cancel calls.
 */
using UnityEngine;
using UnityEngine.UI;

public class DragItem : MonoBehaviour
{
    public event System.Action<DragTarget, DragItem> DragStarted;
    public event System.Action<DragTarget, DragItem> DragEnd;
    public event System.Action<DragItem> DragCanceled;

    public CanvasGroup CanvasGroup { get; private set; }
    public DragTarget Target;
    public DragTarget PreviewTarget;
    public bool IsDragged;

    private bool animateToTarget = true;
    private DragHandler dragHandler;

    private void OnEnable()
    {
        dragHandler = GetComponentInParent<DragHandler>();
        CanvasGroup = GetComponent<CanvasGroup>();
    }

    public void Animate()
    {
        animateToTarget = true;
    }

    private void Update()
    {
        if (animateToTarget)
        {
            // PreviewTarget takes priority over Target.
            var target = PreviewTarget != null ? PreviewTarget : Target;
            if (target == null)
            {
                return;
            }

            // Each frame it covers 15 times the unscaled frame time of the remaining distance, so
            // it also moves at a time scale of 0, and it snaps once within 0.1 units.
            if (Vector3.Distance(transform.position, target.transform.position) < 0.1f)
            {
                transform.position = target.transform.position;
                animateToTarget = false;
            }
            else
            {
                transform.position = Vector3.Lerp(transform.position, target.transform.position, Time.unscaledDeltaTime * 15f);
            }
        }
    }

    public void OnDragStarted()
    {
        IsDragged = true;
        animateToTarget = false;
        // The large index puts the item last among its siblings, so it draws above them.
        transform.SetSiblingIndex(1337);
        DragStarted?.Invoke(Target, this);
    }

    public void OnDragEnd(DragTarget target)
    {
        // The old slot is cleared only if it still points here; during a swap, the other item has
        // already claimed it.
        if (Target.Item == this)
        {
            Target.Item = null;
        }
        
        Target = target;
        target.Item = this;
        IsDragged = false;
        animateToTarget = true;
        DragEnd?.Invoke(target, this);
    }

    public void OnCancelDrag()
    {
        CanvasGroup.alpha = 1f;
        animateToTarget = true;
        DragCanceled?.Invoke(this);
    }

}
