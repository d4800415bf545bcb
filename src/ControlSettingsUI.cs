/*
 * Builds the control-rebinding panel from a fixed list of gameplay actions, one rebind row each,
 * with a reset-all button placed after the rows. Each row's keyboard/mouse and controller buttons
 * are chained for navigation to the row above, and the last row links to reset-all. Rows report
 * rebind start, end and success back here. While a rebind listens, the other rows are locked.
 * After a success, conflicting bindings on the other actions are cleared, then bindings are saved
 * and the current control scheme is re-applied.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Linq;

public class ControlSettingsUI : BaseSectionPanelUI
{
    private List<ControlRebindButtonUI> buttons = new List<ControlRebindButtonUI>();
    public ControlRebindButtonUI ButtonPrefab;
    public Button ResetAllButton;
    public Transform ButtonRoot;
    public override void Initialize(SectionsUI sectionsUI, Button sectionButton)
    {
        var actions = Singleton<InputManager>.Instance.Actions;
        var toOverride = new InputAction[]
        {
            actions.Default.Movement,
            actions.Default.StickAim,
            actions.Default.Spell1,
            actions.Default.Spell2,
            actions.Default.Spell3,
            actions.Default.Spell4,
            actions.Default.Interact,
        };

        // Rows from an earlier call are destroyed and the list emptied, so calling Initialize
        // again rebuilds the rows instead of adding a second set.
        foreach (var button in buttons)
        {
            Destroy(button.gameObject);
        }

        buttons.Clear();

        // prev is null for the first row, so that row's buttons are connected with no upper
        // neighbour.
        ControlRebindButtonUI prev = null;
        foreach (var action in toOverride)
        {
            var button = Instantiate(ButtonPrefab, ButtonRoot);
            button.Initialize(action);
            buttons.Add(button);

            UIUtils.ConnectButtons(prev?.RebindMKButton, button.RebindMKButton);
            UIUtils.ConnectButtons(prev?.RebindControllerButton, button.RebindControllerButton);

            prev = button;

            // Instances copy the prefab's active state, and the prefab itself is switched off
            // below, so each row is switched on explicitly.
            button.gameObject.SetActive(true);

            button.RebindStarted += OnRebindStarted;
            button.RebindEnded += OnRebindEnded;
            button.SuccessfulRebind += OnSuccessfulRebind;
        }

        UIUtils.UpdateCanvases(transform);

        // Moved after every rebind row in the hierarchy so it lays out below them. buttons.Last()
        // relies on toOverride never being empty.
        ResetAllButton.transform.SetAsLastSibling();
        UIUtils.ConnectButtons(buttons.Last().RebindMKButton, ResetAllButton);
        UIUtils.ConnectButtons(buttons.Last().RebindControllerButton, ResetAllButton);

        ResetAllButton.onClick.AddListener(OnClickResetAllButton);

        ButtonPrefab.gameObject.SetActive(false);

        base.Initialize(sectionsUI, sectionButton);
    }

    /// <summary>
    /// While a rebind is listening, every row is locked; only for the "Keyboard And Mouse" group
    /// does the row being rebound stay interactable.
    /// </summary>
    private void OnRebindStarted(ControlRebindButtonUI bindingButton, string bindingGroup)
    {
        foreach (var otherButton in buttons)
        {
            // Example: a controller rebind on the Interact row disables every row, Interact
            // included, while a keyboard rebind on it leaves only the Interact row usable.
            otherButton.CanvasGroup.interactable = bindingGroup == "Keyboard And Mouse" && bindingButton == otherButton;
        }
    }

    private void OnRebindEnded(ControlRebindButtonUI bindingButton, string bindingGroup)
    {
        foreach (var otherButton in buttons)
        {
            otherButton.CanvasGroup.interactable = true;
        }
    }

    void OnSuccessfulRebind(ControlRebindButtonUI controlRebindButtonUI, string bindingGroup)
    {
        var action = controlRebindButtonUI.Action;

        Singleton<InputManager>.Instance.LockoutInput(1.0f);


        // effectivePath is the override path when one is set, otherwise the default path. This
        // collects the paths the just-rebound action now uses in this binding group.
        var groupBindingPaths = action.bindings
            .Where(b => b.groups.Contains(bindingGroup))
            .Select(b => b.effectivePath)
            .ToList();

        foreach (var otherButton in buttons)
        {
            if (otherButton == controlRebindButtonUI)
            {
                continue;
            }

            foreach (var binding in otherButton.Action.bindings)
            {
                // A binding on another action conflicts when it uses one of those paths in the
                // same group. Example: if Spell1 is rebound to a key Spell2 uses for keyboard,
                // Spell2's bindings in that group get an empty override path, leaving them
                // unbound.
                if (groupBindingPaths.Contains(binding.effectivePath) && binding.groups.Contains(bindingGroup))
                {
                    otherButton.Action.ApplyBindingOverride("", bindingGroup, null);
                }
            }
        }

        // The new bindings are saved first, then the current control scheme is re-notified with
        // true.
        Singleton<InputManager>.Instance.Save();
        Singleton<InputManager>.Instance.OnControlSchemeChanged(Singleton<InputManager>.Instance.CurrentControlScheme, true);
    }

    private void OnClickResetAllButton()
    {
        // Same save and scheme re-notify as after a successful rebind, so reset-all leaves the UI
        // in the same state as a rebind would.
        Singleton<InputManager>.Instance.ResetAllBindings();
        Singleton<InputManager>.Instance.Save();
        Singleton<InputManager>.Instance.OnControlSchemeChanged(Singleton<InputManager>.Instance.CurrentControlScheme, true);
    }
}
