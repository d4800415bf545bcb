/*
 * Owns the player's input actions and tracks which control scheme is in use. The actions are
 * created and enabled lazily on first access and disposed on disable. OnEnable picks a starting
 * scheme from whether a gamepad is connected. Load then applies saved binding overrides from
 * settings and forces a scheme change so the mask and listeners refresh. Each frame Update
 * switches to the scheme of whichever device was used. GetButtonPrompt builds rich-text sprite
 * tags for an action's bindings in a scheme.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SocialPlatforms;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public enum InputMode
{
    Controller,
    KeyboardAndMouse
}

public class InputManager : Singleton<InputManager>
{
    private PlayerInputActions actions;
    private Coroutine lockout;
    public InputMode InputMode;

    public const string KeyboardAndMouse = "Keyboard And Mouse";
    public const string ControllerTwinStick = "Controller Twin Stick";
    public const string ControllerSingleStick = "Controller Single Stick";

    /// <summary>
    /// Maps the first segment of a gamepad layout name to a sprite-name prefix; gamepads not listed
    /// here show their raw control name instead of an icon.
    /// </summary>
    Dictionary<string, string> deviceToIcon = new() {
        { "XInputControllerWindows", "xbox_" },
        { "DualShock4GamepadHID", "ds4_" },
        { "NPad", "nintendo_" },
        { "Keyboard", "keyboard_" }
    };

    public string CurrentControlScheme { get; private set; }
    public event Action<string> ControlSchemeChanged;

    internal void ResetAllBindings()
    {
        Actions.RemoveAllBindingOverrides();
        Save();
    }

    public PlayerInputActions Actions
    {
        get
        {
            if (actions == null)
            {
                actions = new PlayerInputActions();
                actions?.Enable();
            }
            return actions;
        }
    }

    void OnDisable()
    {
        Debug.Log("InputManager::OnDisable");
        // Disposing and nulling lets the Actions getter build a fresh, enabled set if the manager
        // is enabled again.
        if (actions != null) actions.Dispose();
        actions = null;
    }

    void OnEnable()
    {
        if (Gamepad.current != null)
        {
            CurrentControlScheme = ControllerTwinStick;
            InputMode = InputMode.Controller;
        } else {
            CurrentControlScheme = KeyboardAndMouse;
            InputMode = InputMode.KeyboardAndMouse;
        }

        Load();
    }

    public string GetButtonPrompt(string actionName, string group = "")
    {
        var action = Singleton<InputManager>.Instance.Actions.FindAction(actionName);
        List<string> buttonSprites = new();

        if (group == "") group = CurrentControlScheme;
        var device = "Keyboard";
        if (group != KeyboardAndMouse)
        {
            device = "XInputControllerWindows";
            // A layout such as DualShock4GamepadHID picks the ds4_ prefix; with no gamepad
            // connected, controller groups fall back to the Xbox prefix.
            if (Gamepad.current != null) device = Gamepad.current.layout.Split('/')[0];
        }

        var anyValid = false;
        foreach (var binding in action.bindings)
        {
            // A binding with no groups or an empty path shows nothing but marks the action as
            // having a valid binding, which changes the empty-result text below.
            if (binding.groups == null || binding.effectivePath == "")
            {
                anyValid = true;
                continue;
            }

            // Group matching is a substring test on the binding's group string.
            if (binding.groups.Contains(group))
            {
                var splitPath = binding.effectivePath.Split('/');
                var spriteName = "keyboard_";

                if (splitPath[0] == "<Gamepad>")
                {
                    if (deviceToIcon.ContainsKey(device))
                    {
                        spriteName = deviceToIcon[device];
                    }
                    else
                    {
                        buttonSprites.Add(splitPath.Last());
                        continue;
                    }
                }
                else if (splitPath[0] == "<Mouse>")
                {
                    spriteName = "mouse_";
                }
                else
                {
                    spriteName = "keyboard_";
                    // Left and right modifier keys share one sprite each.
                    if (splitPath[1] == "leftShift" || splitPath[1] == "rightShift") splitPath[1] = "shift";
                    if (splitPath[1] == "leftAlt" || splitPath[1] == "rightAlt") splitPath[1] = "alt";
                    if (splitPath[1] == "leftCtrl" || splitPath[1] == "rightCtrl") splitPath[1] = "ctrl";
                }

                // Every path segment after the device is joined with underscores; for example
                // <Keyboard>/leftShift becomes keyboard_shift, and <Gamepad>/dpad/up on a
                // DualShock becomes ds4_dpad_up.
                var spriteString = spriteName+string.Join("/", splitPath.Skip(1).ToArray()).Replace("/", "_");
                buttonSprites.Add($"<voffset=-0.2em><sprite name=\"{spriteString}\"></voffset>");
            }
        }

        // When nothing is shown, "-" is returned if some binding had no groups or an empty path,
        // and otherwise the action name in brackets.
        if (buttonSprites.Count == 0)
        {
            if (anyValid) return "-";
            return $"[{actionName}]";
        }
        return string.Join("", buttonSprites);
    }

    public void LockoutInput(float t = 1f)
    {
        // A new lockout replaces a running one, so the earlier one cannot re-enable input early.
        if (lockout != null) StopCoroutine(lockout);
        lockout = StartCoroutine(LockoutInputCoroutine(t));
    }

    IEnumerator LockoutInputCoroutine(float t)
    {
        Actions.Disable();
        yield return new WaitForSecondsRealtime(t);
        Actions.Enable();
    }

    public void Load()
    {
        Debug.Log($"Loading : ({Singleton<Settings>.Instance.InputBindings.Value})");
        Actions.LoadBindingOverridesFromJson(Singleton<Settings>.Instance.InputBindings.Value);
        // force makes OnControlSchemeChanged reapply the binding mask and notify listeners even
        // though the scheme name is unchanged, so prompts pick up the loaded overrides.
        OnControlSchemeChanged(CurrentControlScheme, force: true);
    }

    public void Save()
    {
        var json = Actions.SaveBindingOverridesAsJson();
        Debug.Log($"Saving : ({json})");
        Singleton<Settings>.Instance.InputBindings.Value = json;
        OnControlSchemeChanged(CurrentControlScheme, force: true);
    }

    void Update()
    {
        // Every device is checked each frame; when several are used in the same frame, the last
        // one checked decides the scheme.
        foreach (var device in InputSystem.devices)
        {
            if (device is Keyboard keyboard && keyboard.anyKey.wasPressedThisFrame
            || device is Mouse mouse && (mouse.leftButton.wasPressedThisFrame || mouse.rightButton.wasPressedThisFrame))
            {
                OnControlSchemeChanged(KeyboardAndMouse);
            }
            else if (device is Gamepad gamepad)
            {
                // Any actuated control counts as gamepad use, and the ControllerMode setting
                // chooses between the twin- and single-stick schemes; any other mode leaves the
                // scheme unchanged.
                var anyActuated = gamepad.allControls.Any(c => c.IsActuated());
                if (anyActuated)
                {
                    if (Singleton<Settings>.Instance.ControllerMode.Value == ControllerMode.TwinStick)
                    {
                        OnControlSchemeChanged(ControllerTwinStick);
                    }
                    else if (Singleton<Settings>.Instance.ControllerMode.Value == ControllerMode.SingleStick)
                    {
                        OnControlSchemeChanged(ControllerSingleStick);
                    }
                }
            }
        }
    }

    public void OnControlSchemeChanged(string controlScheme, bool force = false)
    {
        // Skips repeat calls for the current scheme unless forced, so Update's per-frame calls
        // raise ControlSchemeChanged only on a real switch.
        if (controlScheme == CurrentControlScheme && !force) return;
        Debug.Log("Control scheme changed to: " + controlScheme);
        CurrentControlScheme = controlScheme;
        // The mask limits the active bindings to the scheme's group, so keyboard bindings are
        // ignored while a controller scheme is current, and the reverse.
        Actions.bindingMask = InputBinding.MaskByGroup(controlScheme);
        if (controlScheme == KeyboardAndMouse)
        {
            InputMode = InputMode.KeyboardAndMouse;
        } else {
            InputMode = InputMode.Controller;
        }
        ControlSchemeChanged?.Invoke(controlScheme);
    }
}
