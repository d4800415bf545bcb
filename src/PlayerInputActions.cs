// Written by hand in the form of the Input System's generated C# wrapper for the
// PlayerInputActions.inputactions asset: the asset JSON (maps, actions, bindings with their groups)
// and typed accessors for the Default and UI maps.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.InputSystem;

public partial class PlayerInputActions : IInputActionCollection2, IDisposable
{
    /// <summary>
    /// This one asset owns both action maps. Every action field and accessor below points into it,
    /// so enabling, masking and disposing all go through it.
    /// </summary>
    public InputActionAsset asset { get; }
    /// <summary>
    /// Each new wrapper parses the JSON into its own asset, so two instances have separate
    /// InputAction objects with their own enable states and binding masks. The actions stay
    /// disabled until Enable is called on the wrapper or on a map.
    /// </summary>
    public PlayerInputActions()
    {
        // There are two maps: Default for play and UI for menus. Value actions (Movement,
        // StickAim, MousePosition) pass on continuous control data, while Button actions report
        // presses. A binding's groups string lists the schemes it belongs to, separated by
        // semicolons: Keyboard And Mouse, Controller Twin Stick or Controller Single Stick. The
        // JSON declares no control schemes of its own, so these names take effect only through
        // bindingMask. The Movement composite binding carries no group; its Up, Down, Left and
        // Right parts do, each bound twice, to WASD and to the arrow keys.
        asset = InputActionAsset.FromJson(@"{
            ""name"": ""PlayerInputActions"",
            ""maps"": [
                {
                    ""name"": ""Default"",
                    ""actions"": [
                        { ""name"": ""Movement"", ""type"": ""Value"" },
                        { ""name"": ""StickAim"", ""type"": ""Value"" },
                        { ""name"": ""MousePosition"", ""type"": ""Value"" },
                        { ""name"": ""MouseClick"", ""type"": ""Button"" },
                        { ""name"": ""Spell 1"", ""type"": ""Button"" },
                        { ""name"": ""Spell 2"", ""type"": ""Button"" },
                        { ""name"": ""Spell 3"", ""type"": ""Button"" },
                        { ""name"": ""Spell 4"", ""type"": ""Button"" },
                        { ""name"": ""Interact"", ""type"": ""Button"" },
                        { ""name"": ""MoveLock"", ""type"": ""Button"" },
                        { ""name"": ""Pause"", ""type"": ""Button"" }
                    ],
                    ""bindings"": [
                        { ""id"": ""a7ed477e-da73-4a55-8be7-383861599c4a"", ""path"": ""<Gamepad>/leftStick"", ""groups"": ""Controller Twin Stick;Controller Single Stick"", ""action"": ""Movement"" },
                        { ""name"": ""Keyboard"", ""id"": ""931ea18b-e0a9-4f55-bd85-e0de0ae0b774"", ""path"": ""2DVector"", ""action"": ""Movement"", ""isComposite"": true },
                        { ""name"": ""Up"", ""id"": ""9c9ac99d-74e9-4ba7-b3c8-060a61d6be0e"", ""path"": ""<Keyboard>/w"", ""groups"": ""Keyboard And Mouse"", ""action"": ""Movement"", ""isPartOfComposite"": true },
                        { ""name"": ""Down"", ""id"": ""1663a227-1658-4e34-a2fd-463472ec897f"", ""path"": ""<Keyboard>/s"", ""groups"": ""Keyboard And Mouse"", ""action"": ""Movement"", ""isPartOfComposite"": true },
                        { ""name"": ""Left"", ""id"": ""b71c0368-4783-40eb-9967-c0c24f5961a0"", ""path"": ""<Keyboard>/a"", ""groups"": ""Keyboard And Mouse"", ""action"": ""Movement"", ""isPartOfComposite"": true },
                        { ""name"": ""Right"", ""id"": ""7303ce9f-e55b-48fc-bbae-e994a61fe549"", ""path"": ""<Keyboard>/d"", ""groups"": ""Keyboard And Mouse"", ""action"": ""Movement"", ""isPartOfComposite"": true },
                        { ""name"": ""Up"", ""id"": ""9720219f-2b52-47c2-916f-891301ebb25a"", ""path"": ""<Keyboard>/upArrow"", ""groups"": ""Keyboard And Mouse"", ""action"": ""Movement"", ""isPartOfComposite"": true },
                        { ""name"": ""Down"", ""id"": ""f938bcdf-8292-4838-ac5f-e555ef198d6f"", ""path"": ""<Keyboard>/downArrow"", ""groups"": ""Keyboard And Mouse"", ""action"": ""Movement"", ""isPartOfComposite"": true },
                        { ""name"": ""Left"", ""id"": ""d79ede1a-1d9a-4de6-beb1-b1076ca51ed1"", ""path"": ""<Keyboard>/leftArrow"", ""groups"": ""Keyboard And Mouse"", ""action"": ""Movement"", ""isPartOfComposite"": true },
                        { ""name"": ""Right"", ""id"": ""be14de2f-b442-4380-b91d-d441e6ef4f0a"", ""path"": ""<Keyboard>/rightArrow"", ""groups"": ""Keyboard And Mouse"", ""action"": ""Movement"", ""isPartOfComposite"": true },
                        { ""id"": ""f21e4767-921f-463b-98c7-adbd1f225974"", ""path"": ""<Gamepad>/rightStick"", ""groups"": ""Controller Twin Stick"", ""action"": ""StickAim"" },
                        { ""id"": ""ef2515e5-fd40-4aaa-a7ee-2333d51233cc"", ""path"": ""<Mouse>/position"", ""groups"": ""Keyboard And Mouse"", ""action"": ""MousePosition"" },
                        { ""id"": ""ceac26f0-6b59-41c3-bd5c-d5a3e612dfa7"", ""path"": ""<Mouse>/leftButton"", ""groups"": ""Keyboard And Mouse"", ""action"": ""MouseClick"" },
                        { ""id"": ""0e8a8fcb-ffd9-465a-be73-a6fdd684a0f0"", ""path"": ""<Mouse>/leftButton"", ""groups"": ""Keyboard And Mouse"", ""action"": ""Spell 1"" },
                        { ""id"": ""2bc5b1e5-2a0d-4b5a-93e3-51d23aa334a9"", ""path"": ""<Gamepad>/rightTrigger"", ""groups"": ""Controller Twin Stick;Controller Single Stick"", ""action"": ""Spell 1"" },
                        { ""id"": ""968e0ab8-9482-4fdf-bc4a-495a12f7fc0a"", ""path"": ""<Mouse>/rightButton"", ""groups"": ""Keyboard And Mouse"", ""action"": ""Spell 2"" },
                        { ""id"": ""444b3600-a10f-4790-9f11-56d0e094333e"", ""path"": ""<Gamepad>/leftTrigger"", ""groups"": ""Controller Twin Stick;Controller Single Stick"", ""action"": ""Spell 2"" },
                        { ""id"": ""351d4e60-d7d3-4dc1-89cf-fa8bd527b921"", ""path"": ""<Keyboard>/space"", ""groups"": ""Keyboard And Mouse"", ""action"": ""Spell 3"" },
                        { ""id"": ""c2cf9528-9a64-41eb-b114-5c6675ed73ba"", ""path"": ""<Gamepad>/rightShoulder"", ""groups"": ""Controller Twin Stick;Controller Single Stick"", ""action"": ""Spell 3"" },
                        { ""id"": ""8c030ce2-bcc9-4abc-ad29-16d696cc3236"", ""path"": ""<Keyboard>/q"", ""groups"": ""Keyboard And Mouse"", ""action"": ""Spell 4"" },
                        { ""id"": ""347daa87-e936-40f2-b4c4-312e09beed63"", ""path"": ""<Gamepad>/leftShoulder"", ""groups"": ""Controller Twin Stick;Controller Single Stick"", ""action"": ""Spell 4"" },
                        { ""id"": ""c8ca159e-2be3-4d21-a632-6229dcc02a44"", ""path"": ""<Keyboard>/e"", ""groups"": ""Keyboard And Mouse"", ""action"": ""Interact"" },
                        { ""id"": ""2e597d6d-99c5-4321-9147-cf65b5fb3556"", ""path"": ""<Gamepad>/buttonSouth"", ""groups"": ""Controller Twin Stick;Controller Single Stick"", ""action"": ""Interact"" },
                        { ""id"": ""a1566844-15f2-4022-a001-00e63611ab97"", ""path"": ""<Keyboard>/leftShift"", ""groups"": ""Keyboard And Mouse"", ""action"": ""MoveLock"" },
                        { ""id"": ""421f084e-e507-4da3-abd4-1ac2047b3c99"", ""path"": ""<Gamepad>/buttonWest"", ""groups"": ""Controller Twin Stick;Controller Single Stick"", ""action"": ""MoveLock"" },
                        { ""id"": ""ea300e04-67c1-4ba8-a7e9-5d6a0b2e98e3"", ""path"": ""<Keyboard>/escape"", ""groups"": ""Keyboard And Mouse"", ""action"": ""Pause"" },
                        { ""id"": ""559f2954-2d5f-4152-b47f-e97527aa1d73"", ""path"": ""<Gamepad>/start"", ""groups"": ""Controller Twin Stick;Controller Single Stick"", ""action"": ""Pause"" }
                    ]
                },
                {
                    ""name"": ""UI"",
                    ""actions"": [
                        { ""name"": ""Submit"", ""type"": ""Button"" },
                        { ""name"": ""Cancel"", ""type"": ""Button"" },
                        { ""name"": ""Click"", ""type"": ""Button"" },
                        { ""name"": ""Spells"", ""type"": ""Button"" },
                        { ""name"": ""Sell"", ""type"": ""Button"" },
                        { ""name"": ""PageLeft"", ""type"": ""Button"" },
                        { ""name"": ""PageRight"", ""type"": ""Button"" },
                        { ""name"": ""Debug1"", ""type"": ""Button"" },
                        { ""name"": ""Debug2"", ""type"": ""Button"" },
                        { ""name"": ""Debug3"", ""type"": ""Button"" },
                        { ""name"": ""Debug4"", ""type"": ""Button"" }
                    ],
                    ""bindings"": [
                        { ""id"": ""63a2c81a-5c86-4707-972a-f9238fe45c92"", ""path"": ""<Keyboard>/enter"", ""groups"": ""Keyboard And Mouse"", ""action"": ""Submit"" },
                        { ""id"": ""0b22c8b3-0f33-4a00-8b2e-59f0ec3a5877"", ""path"": ""<Gamepad>/buttonSouth"", ""groups"": ""Controller Twin Stick;Controller Single Stick"", ""action"": ""Submit"" },
                        { ""id"": ""899b789f-3a56-43b9-827c-0e0bdeaafcc1"", ""path"": ""<Keyboard>/escape"", ""groups"": ""Keyboard And Mouse"", ""action"": ""Cancel"" },
                        { ""id"": ""c03f4337-0933-42dd-a281-e0779e2b3ac6"", ""path"": ""<Gamepad>/buttonEast"", ""groups"": ""Controller Twin Stick;Controller Single Stick"", ""action"": ""Cancel"" },
                        { ""id"": ""90ba7a1d-647e-4da3-9476-ed6e585cf8ad"", ""path"": ""<Mouse>/leftButton"", ""groups"": ""Keyboard And Mouse"", ""action"": ""Click"" },
                        { ""id"": ""76479a76-9eb5-44ac-a929-69af532ef0ff"", ""path"": ""<Keyboard>/tab"", ""groups"": ""Keyboard And Mouse"", ""action"": ""Spells"" },
                        { ""id"": ""2a9f55d7-5070-4865-bbfd-289c82c063f5"", ""path"": ""<Gamepad>/select"", ""groups"": ""Controller Twin Stick;Controller Single Stick"", ""action"": ""Spells"" },
                        { ""id"": ""a07c3d1d-748d-4d3a-a6ed-90187c8f4aea"", ""path"": ""<Keyboard>/x"", ""groups"": ""Keyboard And Mouse"", ""action"": ""Sell"" },
                        { ""id"": ""91756ab1-3592-4a0b-963c-0a2aa8b95c5c"", ""path"": ""<Gamepad>/buttonNorth"", ""groups"": ""Controller Twin Stick;Controller Single Stick"", ""action"": ""Sell"" },
                        { ""id"": ""24b9c4c1-e183-413e-904a-b5d47eedf6a0"", ""path"": ""<Keyboard>/q"", ""groups"": ""Keyboard And Mouse"", ""action"": ""PageLeft"" },
                        { ""id"": ""ec637acd-688e-4cc3-89f6-1aa8d0942632"", ""path"": ""<Gamepad>/leftShoulder"", ""groups"": ""Controller Twin Stick;Controller Single Stick"", ""action"": ""PageLeft"" },
                        { ""id"": ""73ef4bfe-871e-49a8-99f7-30ae10b1509a"", ""path"": ""<Keyboard>/e"", ""groups"": ""Keyboard And Mouse"", ""action"": ""PageRight"" },
                        { ""id"": ""3e6c4478-2992-496f-bb64-7d235dff826c"", ""path"": ""<Gamepad>/rightShoulder"", ""groups"": ""Controller Twin Stick;Controller Single Stick"", ""action"": ""PageRight"" },
                        { ""id"": ""ed220e15-dbc4-45ac-a3ba-d8b0b1ac57cf"", ""path"": ""<Keyboard>/f1"", ""groups"": ""Keyboard And Mouse"", ""action"": ""Debug1"" },
                        { ""id"": ""a3170478-84d2-488b-83b6-86f6f1e2a3c7"", ""path"": ""<Keyboard>/f2"", ""groups"": ""Keyboard And Mouse"", ""action"": ""Debug2"" },
                        { ""id"": ""bf03e1bf-a846-4e18-86e3-d85da6a528c2"", ""path"": ""<Keyboard>/f3"", ""groups"": ""Keyboard And Mouse"", ""action"": ""Debug3"" },
                        { ""id"": ""c20ab59b-cc38-41d0-9cf9-abe336fc0d48"", ""path"": ""<Keyboard>/f4"", ""groups"": ""Keyboard And Mouse"", ""action"": ""Debug4"" }
                    ]
                }
            ]
        }");
        // Default
        m_Default = asset.FindActionMap("Default", throwIfNotFound: true);
        // throwIfNotFound makes the constructor throw as soon as a name here and one in the JSON
        // drift apart, instead of leaving a null field to fail later. Movement merges the left
        // stick and the keyboard composite; as a Value action it follows whichever bound control
        // is actuated most.
        m_Default_Movement = m_Default.FindAction("Movement", throwIfNotFound: true);
        // StickAim has only the right-stick binding in the Twin Stick group, so masking to
        // Controller Single Stick or Keyboard And Mouse leaves it with no active binding.
        m_Default_StickAim = m_Default.FindAction("StickAim", throwIfNotFound: true);
        // MousePosition follows the pointer's screen position and is bound only for Keyboard And
        // Mouse.
        m_Default_MousePosition = m_Default.FindAction("MousePosition", throwIfNotFound: true);
        // The mouse left button is bound to MouseClick, Spell 1 and the UI map's Click, so one
        // click performs each of them whose map is enabled.
        m_Default_MouseClick = m_Default.FindAction("MouseClick", throwIfNotFound: true);
        // Lookups use the JSON names, which for the spells contain a space ("Spell 1"), while the
        // fields and accessors drop it.
        m_Default_Spell1 = m_Default.FindAction("Spell 1", throwIfNotFound: true);
        // Spell 2 is the right mouse button or the left trigger; Spell 3 is Space or the right
        // shoulder.
        m_Default_Spell2 = m_Default.FindAction("Spell 2", throwIfNotFound: true);
        m_Default_Spell3 = m_Default.FindAction("Spell 3", throwIfNotFound: true);
        m_Default_Spell4 = m_Default.FindAction("Spell 4", throwIfNotFound: true);
        // Interact is E or the gamepad south button; both also appear in the UI map, as PageRight
        // and Submit.
        m_Default_Interact = m_Default.FindAction("Interact", throwIfNotFound: true);
        // MoveLock is left shift or the gamepad west button.
        m_Default_MoveLock = m_Default.FindAction("MoveLock", throwIfNotFound: true);
        // Pause is Escape or the gamepad start button; Escape is also the UI map's Cancel.
        m_Default_Pause = m_Default.FindAction("Pause", throwIfNotFound: true);
        // UI
        m_UI = asset.FindActionMap("UI", throwIfNotFound: true);
        // The UI map is looked up the same way, and a missing map or action throws here as well.
        m_UI_Submit = m_UI.FindAction("Submit", throwIfNotFound: true);
        m_UI_Cancel = m_UI.FindAction("Cancel", throwIfNotFound: true);
        m_UI_Click = m_UI.FindAction("Click", throwIfNotFound: true);
        // Spells is Tab or the gamepad select button.
        m_UI_Spells = m_UI.FindAction("Spells", throwIfNotFound: true);
        // Sell is X or the gamepad north button, which the Default map leaves unbound.
        m_UI_Sell = m_UI.FindAction("Sell", throwIfNotFound: true);
        // PageLeft has the same two controls as Spell 4 (Q and the left shoulder). PageRight
        // shares E with Interact and the right shoulder with Spell 3.
        m_UI_PageLeft = m_UI.FindAction("PageLeft", throwIfNotFound: true);
        m_UI_PageRight = m_UI.FindAction("PageRight", throwIfNotFound: true);
        // Debug1 to Debug4 are bound only to F1 to F4 in the Keyboard And Mouse group, with no
        // controller binding.
        m_UI_Debug1 = m_UI.FindAction("Debug1", throwIfNotFound: true);
        m_UI_Debug2 = m_UI.FindAction("Debug2", throwIfNotFound: true);
        m_UI_Debug3 = m_UI.FindAction("Debug3", throwIfNotFound: true);
        m_UI_Debug4 = m_UI.FindAction("Debug4", throwIfNotFound: true);
    }

    /// <summary>
    /// Object.Destroy removes the asset at the end of the frame, not at once. After Dispose, the
    /// actions and accessors of this wrapper must not be used.
    /// </summary>
    public void Dispose()
    {
        UnityEngine.Object.Destroy(asset);
    }

    /// <summary>
    /// The mask applies across both maps. For example, InputBinding.MaskByGroup("Keyboard And
    /// Mouse") keeps only the bindings in that group, and null lifts the mask so every binding is
    /// live again.
    /// </summary>
    public InputBinding? bindingMask
    {
        get => asset.bindingMask;
        set => asset.bindingMask = value;
    }

    /// <summary>
    /// Enumerates every action of the asset, across both maps.
    /// </summary>
    public IEnumerator<InputAction> GetEnumerator()
    {
        return asset.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }

    /// <summary>
    /// Enables both maps together. With both on, a shared control acts in each, e.g. one press of E
    /// performs Interact and PageRight. Enabling a single map through Default.Enable or UI.Enable
    /// avoids that.
    /// </summary>
    public void Enable()
    {
        asset.Enable();
    }

    /// <summary>
    /// Disables every action in both maps, whereas Disable on one map struct affects that map only.
    /// </summary>
    public void Disable()
    {
        asset.Disable();
    }

    /// <summary>
    /// Searches the whole asset. A bare name such as "Interact" and a "Map/Action" path such as
    /// "UI/Submit" both work, and a miss returns null unless throwIfNotFound is set.
    /// </summary>
    public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
    {
        return asset.FindAction(actionNameOrId, throwIfNotFound);
    }

    // Default
    private readonly InputActionMap m_Default;
    /// <summary>
    /// These readonly fields are assigned once in the constructor, and the map structs read them
    /// through the wrapper reference.
    /// </summary>
    private readonly InputAction m_Default_Movement;
    private readonly InputAction m_Default_StickAim;
    private readonly InputAction m_Default_MousePosition;
    private readonly InputAction m_Default_MouseClick;
    private readonly InputAction m_Default_Spell1;
    private readonly InputAction m_Default_Spell2;
    private readonly InputAction m_Default_Spell3;
    private readonly InputAction m_Default_Spell4;
    private readonly InputAction m_Default_Interact;
    private readonly InputAction m_Default_MoveLock;
    private readonly InputAction m_Default_Pause;
    /// <summary>
    /// The struct holds only the wrapper reference, so copying it is cheap and every copy hands out
    /// the same InputAction objects.
    /// </summary>
    public struct DefaultActions
    {
        private PlayerInputActions m_Wrapper;
        /// <summary>
        /// Needs a constructed wrapper: default(DefaultActions) has a null wrapper, and every
        /// member would throw.
        /// </summary>
        public DefaultActions(PlayerInputActions wrapper) { m_Wrapper = wrapper; }
        public InputAction Movement => m_Wrapper.m_Default_Movement;
        public InputAction StickAim => m_Wrapper.m_Default_StickAim;
        public InputAction MousePosition => m_Wrapper.m_Default_MousePosition;
        public InputAction MouseClick => m_Wrapper.m_Default_MouseClick;
        public InputAction Spell1 => m_Wrapper.m_Default_Spell1;
        public InputAction Spell2 => m_Wrapper.m_Default_Spell2;
        public InputAction Spell3 => m_Wrapper.m_Default_Spell3;
        public InputAction Spell4 => m_Wrapper.m_Default_Spell4;
        public InputAction Interact => m_Wrapper.m_Default_Interact;
        public InputAction MoveLock => m_Wrapper.m_Default_MoveLock;
        public InputAction Pause => m_Wrapper.m_Default_Pause;
        /// <summary>
        /// Enable and Disable act on the Default map alone, leaving UI as it is.
        /// </summary>
        public void Enable() { m_Wrapper.m_Default.Enable(); }
        public void Disable() { m_Wrapper.m_Default.Disable(); }
        /// <summary>
        /// True once the map is enabled, whether through this struct or through the wrapper's
        /// Enable.
        /// </summary>
        public bool enabled => m_Wrapper.m_Default.enabled;
    }
    /// <summary>
    /// Builds a new struct on each read; it keeps no state, so there is nothing to cache.
    /// </summary>
    public DefaultActions Default => new DefaultActions(this);

    // UI
    private readonly InputActionMap m_UI;
    /// <summary>
    /// The UI fields mirror the Default ones, one per action in the order of the JSON.
    /// </summary>
    private readonly InputAction m_UI_Submit;
    private readonly InputAction m_UI_Cancel;
    private readonly InputAction m_UI_Click;
    private readonly InputAction m_UI_Spells;
    private readonly InputAction m_UI_Sell;
    private readonly InputAction m_UI_PageLeft;
    private readonly InputAction m_UI_PageRight;
    private readonly InputAction m_UI_Debug1;
    private readonly InputAction m_UI_Debug2;
    private readonly InputAction m_UI_Debug3;
    private readonly InputAction m_UI_Debug4;
    /// <summary>
    /// Same pattern as DefaultActions, for the UI map.
    /// </summary>
    public struct UIActions
    {
        private PlayerInputActions m_Wrapper;
        public UIActions(PlayerInputActions wrapper) { m_Wrapper = wrapper; }
        public InputAction Submit => m_Wrapper.m_UI_Submit;
        public InputAction Cancel => m_Wrapper.m_UI_Cancel;
        public InputAction Click => m_Wrapper.m_UI_Click;
        public InputAction Spells => m_Wrapper.m_UI_Spells;
        public InputAction Sell => m_Wrapper.m_UI_Sell;
        public InputAction PageLeft => m_Wrapper.m_UI_PageLeft;
        public InputAction PageRight => m_Wrapper.m_UI_PageRight;
        public InputAction Debug1 => m_Wrapper.m_UI_Debug1;
        public InputAction Debug2 => m_Wrapper.m_UI_Debug2;
        public InputAction Debug3 => m_Wrapper.m_UI_Debug3;
        public InputAction Debug4 => m_Wrapper.m_UI_Debug4;
        /// <summary>
        /// Switching maps, e.g. UI.Enable with Default.Disable while a menu is open, keeps shared
        /// keys from acting in both.
        /// </summary>
        public void Enable() { m_Wrapper.m_UI.Enable(); }
        public void Disable() { m_Wrapper.m_UI.Disable(); }
        /// <summary>
        /// Reports only the UI map's state.
        /// </summary>
        public bool enabled => m_Wrapper.m_UI.enabled;
    }
    /// <summary>
    /// Returns a fresh struct on each read, over the same actions.
    /// </summary>
    public UIActions UI => new UIActions(this);
}
