/*
 * Builds the controls settings list. Each time the panel is shown, it replaces its rows with one
 * ControlRebindButtonUI per input action and links their navigation. The actions and their order
 * are fixed in BuildUI, and a reset button clears all bindings through the InputManager.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public class ControlRebindUI : UIContext
{
    public ControlRebindButtonUI ButtonPrefab;
    public Transform ButtonRoot;
    public Button ResetAllButton;

    private List<ControlRebindButtonUI> buttons = new();

    private void Awake()
    {
        ResetAllButton.onClick.AddListener(() =>
        {
            Singleton<InputManager>.Instance.ResetAllBindings();
        });
    }
    
    private void BuildUI()
    {
        var actions = Singleton<InputManager>.Instance.Actions;
        var inputActions = new[]
        {
            actions.Default.Movement,
            actions.Default.StickAim,
            actions.Default.Spell1,
            actions.Default.Spell2,
            actions.Default.Spell3,
            actions.Default.Spell4,
            actions.Default.Interact,
        };

        // Rows from an earlier Show are destroyed first, so reopening the panel doesn't stack
        // duplicate rows.
        foreach (var button in buttons)
        {
            Destroy(button.gameObject);
        }
        buttons.Clear();

        ControlRebindButtonUI lastButton = null;
        foreach (var action in inputActions)
        {
            var newButton = Instantiate(ButtonPrefab, ButtonRoot);
            newButton.Initialize(action);
            buttons.Add(newButton);

            // Each row's buttons are linked to the row above in the same column; for the first row
            // the previous button is null.
            UIUtils.ConnectButtons(lastButton?.RebindMKButton, newButton.RebindMKButton);
            UIUtils.ConnectButtons(lastButton?.RebindControllerButton, newButton.RebindControllerButton);

            lastButton = newButton;
        }

        // Relies on the action list being non-empty. The reset button is linked to both buttons of
        // the first row.
        UIUtils.ConnectButtons(ResetAllButton, buttons[0].RebindMKButton);
        UIUtils.ConnectButtons(ResetAllButton, buttons[0].RebindControllerButton);
        // Each clone switches itself on in Initialize, so hiding the prefab object afterwards
        // doesn't hide the rows.
        ButtonPrefab.gameObject.SetActive(false);
    }

    public override void Show()
    {
        BuildUI();
        base.Show();
    }

    private void Update()
    {
        ForceChildSelected();
        UpdateFade(5f);
        HideOnBack();
    }
}
