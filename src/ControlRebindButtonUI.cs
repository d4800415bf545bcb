/*
 * Shows one input action's keyboard-and-mouse and controller bindings and lets the player rebind
 * them interactively through the Input System. Initialize must run first to set the action. Each
 * button then routes to a single-binding rebind or, for non-button keyboard actions, a
 * four-direction composite rebind run as a coroutine. While a rebind listens, the
 * rebindingOperation field holds the running operation, and RebindStarted, RebindEnded and
 * SuccessfulRebind report progress with the binding group name. The prompt texts refresh after
 * each rebind and whenever the InputManager reports a control scheme change.
 */
using Shapes;
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public class ControlRebindButtonUI : MonoBehaviour
{
    public event Action<ControlRebindButtonUI, string> RebindStarted;
    public event Action<ControlRebindButtonUI, string> RebindEnded;
    public event Action<ControlRebindButtonUI, string> SuccessfulRebind;

    public CanvasGroup CanvasGroup;
    public LocalizedLabel ControlNameText;
    public TextMeshProUGUI MKBindingNameText;
    public TextMeshProUGUI ControllerBindingNameText;
    public Button RebindMKButton;
    public Button RebindControllerButton;
    
    /// <summary>
    /// Set only by Initialize; every other method dereferences it, so none of them may run before
    /// Initialize.
    /// </summary>
    private InputAction action;
    public InputAction Action
    {
        get => action;
    }

    /// <summary>
    /// Holds the operation currently listening for input. It is reassigned for each rebind and for
    /// each composite part, and disposed in the completion or cancel callbacks.
    /// </summary>
    private InputActionRebindingExtensions.RebindingOperation rebindingOperation;

    private void OnEnable()
    {
        RebindMKButton.onClick.AddListener(OnClickRebindMKButton);
        RebindControllerButton.onClick.AddListener(OnClickRebindControllerButton);
    }

    private void OnDisable()
    {
        RebindMKButton.onClick.RemoveListener(OnClickRebindMKButton);
        RebindControllerButton.onClick.RemoveListener(OnClickRebindControllerButton);
    }

    /// <summary>
    /// Rebinds one binding of the action in the given group, accepting controls under either match
    /// path. The text shows the prompt until the operation finishes and UpdateText replaces it.
    /// </summary>
    private void RebindButton(string bindingGroup, string matchPath1, string matchPath2, TextMeshProUGUI text)
    {
        RebindStarted?.Invoke(this, bindingGroup);

        text.text = Singleton<LocalizationManager>.Instance.Get("settings_controls_rebind_prompt");
        // Menu navigation is switched off while listening, so the press being captured isn't also
        // handled by the menu; both callbacks switch it back on.
        Singleton<UIManager>.Instance.EventSystem.enabled = false;

        // Binding index -1 leaves the choice of binding to the binding group instead of a fixed
        // index. Both match paths are accepted, so "<Keyboard>" plus "<Mouse>" allows either
        // device, while the controller call passes "<Gamepad>" twice. Start and select can't be
        // bound, and "UI/Cancel" or Escape aborts instead of binding. After a match, the operation
        // waits 0.1 seconds for a better control before completing.
        rebindingOperation = action.PerformInteractiveRebinding(-1)
            .WithCancelingThrough("UI/Cancel")
            .WithCancelingThrough("<Keyboard>/escape")
            .WithBindingGroup(bindingGroup)
            .WithControlsHavingToMatchPath(matchPath1)
            .WithControlsHavingToMatchPath(matchPath2)
            .WithControlsExcluding("<Gamepad>/start")
            .WithControlsExcluding("<Gamepad>/select")
            .OnMatchWaitForAnother(0.1f)
            .OnCancel(operation =>
            {
                Debug.Log("Rebind OnCancel.");
                rebindingOperation.Dispose();
                UpdateText();
                Singleton<UIManager>.Instance.EventSystem.enabled = true;
                RebindEnded?.Invoke(this, bindingGroup);
            })
            .OnComplete(operation =>
            {
                // On success, RebindEnded is raised before SuccessfulRebind. This path saves
                // nothing itself, unlike the composite path.
                Debug.Log($"Rebind OnCompleted: {action.name} => {operation.selectedControl.displayName} : ({operation.selectedControl.path})");
                Singleton<UIManager>.Instance.EventSystem.enabled = true;
                
                UpdateText();

                rebindingOperation.Dispose();
                RebindEnded?.Invoke(this, bindingGroup);

                OnSuccessfulRebind(bindingGroup);
            })
            .Start();
    }


    private void OnSuccessfulRebind(string bindingGroup)
    {
        SuccessfulRebind?.Invoke(this, bindingGroup);
    }

    /// <summary>
    /// A composite rebind spans several inputs and frames, so it runs as a coroutine on this
    /// component; deactivating the object stops it midway.
    /// </summary>
    private void RebindComposite(string bindingGroup, string matchPath1, string matchPath2, TextMeshProUGUI text)
    {
        StartCoroutine(RebindCompositeCoroutine(bindingGroup, matchPath1, matchPath2, text));
    }

    private IEnumerator RebindCompositeCoroutine(string bindingGroup, string matchPath1, string matchPath2, TextMeshProUGUI text)
    {
        // Looks up the composite binding named "Keyboard" and then its Up, Down, Left and Right
        // parts; the player is prompted for each part in that order.
        var compositeSyntax = action.ChangeCompositeBinding("Keyboard");

        var bindings = new[]
        {
            compositeSyntax.NextPartBinding("Up"),
            compositeSyntax.NextPartBinding("Down"),
            compositeSyntax.NextPartBinding("Left"),
            compositeSyntax.NextPartBinding("Right"),
        };

        var save = true;
        foreach (var binding in bindings)
        {
            var completed = false;
            var canceled = false;

            // The prompt key is built from the part name, so part "Up" reads "input_direction_Up".
            text.text = Singleton<LocalizationManager>.Instance.Get("input_direction_" + binding.binding.name);

            // Each part gets its own operation aimed at that part's binding index, and any control
            // with the Cancel usage aborts the whole sequence.
            rebindingOperation = action.PerformInteractiveRebinding(-1)
                .WithTargetBinding(binding.bindingIndex)
                .WithBindingGroup(bindingGroup)
                .WithCancelingThrough("*/{Cancel}")
                .WithControlsHavingToMatchPath(matchPath1)
                .WithControlsHavingToMatchPath(matchPath2)
                .OnMatchWaitForAnother(0.1f)
                .OnCancel(operation =>
                {
                    canceled = true;
                })
                .OnComplete(operation =>
                {
                    Debug.Log($"Rebind OnCompleted: {action.name} => {operation.selectedControl.displayName}");

                    rebindingOperation.Dispose();
                    completed = true;
                })
                .Start();
            // Polls once per frame until a callback sets one of the flags, which keeps the parts
            // strictly one after another.
            while (!completed && !canceled)
            {
                yield return null;
            }

            // A cancel ends the loop and skips saving; parts bound before the cancel keep their
            // new paths on the action but are not saved.
            if (canceled)
            {
                UpdateText();
                Singleton<UIManager>.Instance.EventSystem.enabled = true;
                save = false;
                break;
            }
        }
        UpdateText();

        // Only a run in which all four parts completed is saved. It then calls the InputManager's
        // scheme-change handler with the current scheme and true.
        if (save)
        {
            Singleton<InputManager>.Instance.Save();
            Singleton<InputManager>.Instance.OnControlSchemeChanged(Singleton<InputManager>.Instance.CurrentControlScheme, true);
        }
    }

    public void OnClickRebindMKButton()
    {
        // Button actions take one key or mouse button; any other action type goes through the
        // four-direction composite.
        if (action.type == InputActionType.Button)
        {
            RebindButton("Keyboard And Mouse", "<Keyboard>", "<Mouse>", MKBindingNameText);
        }
        else
        {
            RebindComposite("Keyboard And Mouse", "<Keyboard>", "<Mouse>", MKBindingNameText);
        }
    }

    public void OnClickRebindControllerButton()
    {
        // Controller rebinds always use the single-binding path, limited to gamepad controls.
        RebindButton("Controller Twin Stick", "<Gamepad>", "<Gamepad>", ControllerBindingNameText);
    }

    /// <summary>
    /// Call this once per instance: each call adds another ControlSchemeChanged handler, while
    /// OnDestroy removes only one.
    /// </summary>
    public void Initialize(InputAction action)
    {
        this.action = action;
        UpdateText();
        gameObject.SetActive(true);

        // Spaces in the action name become underscores, so an action named "Move Left" looks up
        // "input_control_Move_Left".
        ControlNameText.Initialize("input_control_" + action.name.Replace(" ", "_"));

        // Value actions can't use the single-binding path. Only Movement keeps its keyboard
        // button, for the composite, and no value action can be rebound on the controller.
        if (action.type == InputActionType.Value)
        {
            if (action != Singleton<InputManager>.Instance.Actions.Default.Movement)
            {
                RebindMKButton.interactable = false;
            }
            RebindControllerButton.interactable = false;
        }

        Singleton<InputManager>.Instance.ControlSchemeChanged += OnControlSchemeChanged;
    }

    private void OnDestroy()
    {
        // The InputManager may already be gone during teardown, hence the null check before
        // unsubscribing.
        if (Singleton<InputManager>.Instance != null)
            Singleton<InputManager>.Instance.ControlSchemeChanged -= OnControlSchemeChanged;
    }

    public void UpdateText()
    {
        // The aim action shows a fixed mouse sprite tag instead of a looked-up prompt; the
        // controller text is looked up for every action.
        if (action == Singleton<InputManager>.Instance.Actions.Default.StickAim)
        {
            MKBindingNameText.text = ("<sprite name=\"mouse_id\">");
        }
        else
        {
            MKBindingNameText.text = Singleton<InputManager>.Instance.GetButtonPrompt(action.name, "Keyboard And Mouse");

        }
        ControllerBindingNameText.text = Singleton<InputManager>.Instance.GetButtonPrompt(action.name, "Controller Twin Stick");
    }

    private void OnControlSchemeChanged(string scheme)
    {
        UpdateText();
    }
}
