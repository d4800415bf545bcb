/*
 * Keeps the ordered stack of open UIContexts, whose last entry is the current one, and reacts to
 * that stack every frame. Update switches the player's default input actions off while any context
 * is open and back on when none is. It also lets only the top context be interactable, moves an
 * animated selector image onto the EventSystem's current selection, and plays a sound whenever
 * that selection changes.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem.UI;
using UnityEngine.UI;

public class UIManager : Singleton<UIManager>
{
    public UIContext CurrentContext => stack.LastOrDefault();

    public List<UIContext> Contexts => stack;

    public EventSystem EventSystem;
    public InputSystemUIInputModule InputModule;
    public Image Selector;
    public CanvasGroupFader HUD;
    public SoundEffect SelectorMoveSoundEffect;

    private List<UIContext> stack = new List<UIContext>();

    public bool HasSelection => EventSystem.currentSelectedGameObject != null;

    public GameObject CurrentSelection { get => EventSystem.currentSelectedGameObject;
        set => EventSystem.SetSelectedGameObject(value);
    }
    
    public bool SelectedIsChildOf( Transform transform)
    {
        if (!HasSelection) return false;
        return EventSystem.currentSelectedGameObject.transform.IsChildOf(transform);
    }

    public bool IsSelected(GameObject gameObject)
    {
        if (EventSystem.currentSelectedGameObject == null)
            return false;

        return EventSystem.currentSelectedGameObject == gameObject;
    }
    
    public void PushContext(UIContext context)
    {
        // Removing first means that pushing an already open context moves it to the top instead of
        // adding a duplicate.
        if (stack.Contains(context))
        {
            stack.Remove(context);
        }
        stack.Add(context);
    }

    public void RemoveContext(UIContext context)
    {
        stack.Remove(context);
        // With no context left, the selection is cleared so that no hidden control stays selected.
        if (stack.Count == 0)
        {
            EventSystem.SetSelectedGameObject(null);
        }
    }
    
    private float selectorPhase;
    private GameObject lastSelected;
    private bool didAllowInput;
    
    void Update()
    {
        if (Singleton<InputManager>.Instance.Actions.Default.enabled && CurrentContext != null )
        {
            Singleton<RunManager>.Instance.Player.Controls.Actions.Default.Disable();
        }
        if (!Singleton<InputManager>.Instance.Actions.Default.enabled && CurrentContext == null )
        {
            Singleton<RunManager>.Instance.Player.Controls.Actions.Default.Enable();
        }

        for (int i = 0;i<Contexts.Count;i++)
        {
            // Only the last index is interactable, so lower contexts cannot be used while another
            // one sits above them.
            Contexts[i].CanvasGroup.interactable = i == (Contexts.Count - 1);
        }
        
        CurrentSelection = EventSystem.currentSelectedGameObject;
        bool hasSelection = CurrentSelection != null;
        if (hasSelection)
        {
            // The phase grows while a selection holds and restarts at 0 when the selection
            // changes, so each new selection starts its pulse from the same point.
            selectorPhase += Time.unscaledDeltaTime;
            if (EventSystem.currentSelectedGameObject != lastSelected)
                selectorPhase = 0;
            
            RectTransform selected = EventSystem.currentSelectedGameObject.GetComponent<RectTransform>();
            if (selected == null)
            {
                Selector.enabled = false;
            }
            else
            {
                Selector.enabled = true;
                Selector.rectTransform.position = Vector3.Lerp(Selector.rectTransform.position, selected.position,
                    Time.unscaledDeltaTime * 20);
                // The selector is padded by 4 + 2·sin(phase·10), which ranges from 2 to 6 units
                // and pulses about every 0.63 s. The result is scaled by the target's localScale
                // and eased in by 20 × unscaled delta each frame.
                Selector.rectTransform.sizeDelta = Vector2.Lerp(Selector.rectTransform.sizeDelta,
                    new Vector2(selected.rect.width + ((Mathf.Sin(selectorPhase * 10) * 2) + 4),
                        selected.rect.height + ((Mathf.Sin(selectorPhase * 10) * 2) + 4))
                    * selected.localScale, Time.unscaledDeltaTime * 20);
            }
        }
        else
        {
            Selector.enabled = false;
        }

        // This compares against lastSelected before it is updated below; moving to no selection
        // plays nothing.
        if (hasSelection && lastSelected != EventSystem.currentSelectedGameObject)
        {
            SelectorMoveSoundEffect.Play(1, 1);
        }
        lastSelected = EventSystem.currentSelectedGameObject;
    }
    
    public bool IsPointerOverUIObject()
    {
        return EventSystem.IsPointerOverGameObject();
    }

}
