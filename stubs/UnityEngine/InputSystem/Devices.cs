// Stand-in for the Unity Input System: controls, devices (Keyboard, Mouse, Gamepad) and the InputSystem
// class that runs the input update. The host presses, moves and releases controls through the public
// Host* calls; at the start of each frame every control latches its value and this-frame edges, pending
// interactive rebinds look at what was pressed, and enabled actions update (raising their events).
// A keyboard and a mouse exist from the start; a gamepad only after Gamepad.HostConnect(). Host.Reset
// recreates the devices and drops enabled actions and pending rebinds. No real hardware is read.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem
{
    public class InputControl
    {
        internal const float PressPoint = 0.5f;
        internal InputDevice owner;
        internal string subPath;
        internal string[] usages = new string[0];
        internal Vector2 live, value;
        internal bool pressedThisFrame;
        bool pendingPress;

        public string name { get; internal set; }
        public string displayName { get; internal set; }
        public string layout { get; internal set; }
        public string path => owner == null ? "/" + name : "/" + owner.name + "/" + subPath;

        public bool IsActuated(float threshold = 0f) => value.magnitude > 0f && value.magnitude >= threshold;

        /// <summary>Sets the control's value; seen by the game from the next frame on.</summary>
        public void HostSet(Vector2 v)
        {
            if (v.x == live.x && v.y == live.y) return;
            pendingPress |= live.magnitude < PressPoint && v.magnitude >= PressPoint;
            live = v;
            owner?.Changed();
        }

        internal void Latch()
        {
            value = live;
            pressedThisFrame = pendingPress;
            pendingPress = false;
        }
    }

    public class InputDevice : InputControl
    {
        internal readonly string baseLayout;
        internal InputControl[] controls = new InputControl[0];

        public ReadOnlyArray<InputControl> allControls => new ReadOnlyArray<InputControl>(controls);

        internal InputDevice(string layout, string baseLayout)
        {
            name = this.layout = layout;
            displayName = InputSystem.Humanize(layout);
            this.baseLayout = baseLayout;
        }

        internal T Add<T>(string subPath, string layout, params string[] usages) where T : InputControl, new()
        {
            var c = new T { owner = this, subPath = subPath, name = subPath.Split('/').Last(), layout = layout, usages = usages };
            c.displayName = InputSystem.Humanize(c.name);
            controls = controls.Append(c).ToArray();
            return c;
        }

        internal virtual void Changed() { }
    }

    /// <summary>
    /// This enum has only part of Unity's Key members, in a different order, so an integer cast to
    /// Key names a different key than it does in Unity.
    /// </summary>
    public enum Key
    {
        None, Space, Enter, Tab, Escape, Backspace,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Digit1, Digit2, Digit3, Digit4, Digit5, Digit6, Digit7, Digit8, Digit9, Digit0,
        LeftShift, RightShift, LeftAlt, RightAlt, LeftCtrl, RightCtrl,
        LeftArrow, RightArrow, UpArrow, DownArrow,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12
    }

    public class Keyboard : InputDevice
    {
        readonly Dictionary<Key, KeyControl> keys = new Dictionary<Key, KeyControl>();

        public static Keyboard current => InputSystem.keyboard;
        public AnyKeyControl anyKey { get; }
        /// <summary>
        /// Only the U key has a property here. Unity exposes one for every key, plus an indexer by
        /// Key.
        /// </summary>
        public KeyControl uKey => keys[Key.U];

        internal Keyboard() : base("Keyboard", "Keyboard")
        {
            anyKey = Add<AnyKeyControl>("anyKey", "AnyKey");
            foreach (Key k in Enum.GetValues(typeof(Key)))
            {
                if (k == Key.None) continue;
                string n = k.ToString().Replace("Digit", "");
                keys[k] = Add<KeyControl>(char.ToLowerInvariant(n[0]) + n.Substring(1), "Key", k == Key.Escape ? new[] { "Back", "Cancel" } : new string[0]);
            }
        }

        public void HostPress(Key key) => keys[key].HostPress();
        public void HostRelease(Key key) => keys[key].HostRelease();

        internal override void Changed() => anyKey.HostSet(new Vector2(keys.Values.Any(k => k.live.x >= PressPoint) ? 1f : 0f, 0f));
    }

    public class Pointer : InputDevice
    {
        public Vector2Control position { get; }

        internal Pointer(string layout) : base(layout, layout)
        {
            position = Add<Vector2Control>("position", "Vector2");
        }
    }

    public class Mouse : Pointer
    {
        public static Mouse current => InputSystem.mouse;
        public ButtonControl leftButton { get; }
        public ButtonControl rightButton { get; }

        internal Mouse() : base("Mouse")
        {
            leftButton = Add<ButtonControl>("leftButton", "Button");
            rightButton = Add<ButtonControl>("rightButton", "Button");
        }

        public void HostMove(Vector2 screenPosition) => position.HostSet(screenPosition);
    }

    /// <summary>An Xbox controller on Windows (layout XInputControllerWindows, binds as &lt;Gamepad&gt;).</summary>
    public class Gamepad : InputDevice
    {
        public static Gamepad current => InputSystem.gamepad;
        public StickControl leftStick { get; }
        public StickControl rightStick { get; }
        public ButtonControl buttonSouth { get; }
        public ButtonControl buttonEast { get; }
        public ButtonControl buttonWest { get; }
        public ButtonControl buttonNorth { get; }
        public ButtonControl leftShoulder { get; }
        public ButtonControl rightShoulder { get; }
        public ButtonControl leftTrigger { get; }
        public ButtonControl rightTrigger { get; }
        public ButtonControl startButton { get; }
        public ButtonControl selectButton { get; }

        internal Gamepad() : base("XInputControllerWindows", "Gamepad")
        {
            leftStick = Add<StickControl>("leftStick", "Stick");
            rightStick = Add<StickControl>("rightStick", "Stick");
            buttonSouth = Add<ButtonControl>("buttonSouth", "Button", "Submit");
            buttonEast = Add<ButtonControl>("buttonEast", "Button", "Back", "Cancel");
            buttonWest = Add<ButtonControl>("buttonWest", "Button");
            buttonNorth = Add<ButtonControl>("buttonNorth", "Button");
            leftShoulder = Add<ButtonControl>("leftShoulder", "Button");
            rightShoulder = Add<ButtonControl>("rightShoulder", "Button");
            leftTrigger = Add<ButtonControl>("leftTrigger", "Button");
            rightTrigger = Add<ButtonControl>("rightTrigger", "Button");
            startButton = Add<ButtonControl>("start", "Button");
            selectButton = Add<ButtonControl>("select", "Button");
        }

        /// <summary>Plugs in a new gamepad, which becomes Gamepad.current.</summary>
        public static Gamepad HostConnect()
        {
            InputSystem.AddDevice(InputSystem.gamepad = new Gamepad());
            return InputSystem.gamepad;
        }
    }

    public static class InputSystem
    {
        internal static Keyboard keyboard;
        internal static Mouse mouse;
        internal static Gamepad gamepad;
        static InputDevice[] all;
        internal static readonly List<InputAction> enabledActions = new List<InputAction>();
        internal static readonly List<InputActionRebindingExtensions.RebindingOperation> rebinds = new List<InputActionRebindingExtensions.RebindingOperation>();
        static readonly Dictionary<string, InputControl[]> resolved = new Dictionary<string, InputControl[]>();

        public static ReadOnlyArray<InputDevice> devices => new ReadOnlyArray<InputDevice>(all);

        static InputSystem()
        {
            Host.FrameStarting += Update;
            Host.Resetting += Reset;
            Reset();
        }

        static void Reset()
        {
            foreach (var action in enabledActions) action.Stop();
            enabledActions.Clear();
            rebinds.Clear();
            resolved.Clear();
            gamepad = null;
            all = new InputDevice[] { keyboard = new Keyboard(), mouse = new Mouse() };
        }

        internal static void AddDevice(InputDevice device)
        {
            all = all.Append(device).ToArray();
            resolved.Clear();
        }

        static void Update()
        {
            foreach (var device in all)
                foreach (var control in device.controls) control.Latch();
            foreach (var rebind in rebinds.ToArray()) Guarded(rebind.Update);
            foreach (var action in enabledActions.ToArray()) Guarded(action.Update);
        }

        /// <summary>A game callback that throws is logged, as Unity does, and the update goes on.</summary>
        static void Guarded(Action update)
        {
            try { update(); }
            catch (Exception e) { Host.LogException(e); }
        }

        internal static InputControl[] Resolve(string path)
        {
            if (!resolved.TryGetValue(path, out var controls))
                resolved[path] = controls = all.SelectMany(d => d.controls).Where(c => Matches(path, c, false)).ToArray();
            return controls;
        }

        /// <summary>Binding path match: "&lt;Layout&gt;" or "*" for the device, then a control path or a
        /// "{Usage}". With prefix, a path also matches every control below it.</summary>
        internal static bool Matches(string path, InputControl control, bool prefix)
        {
            int slash = path.IndexOf('/');
            string device = slash < 0 ? path : path.Substring(0, slash);
            // Only "<Layout>" or "*" can match the device part here. A path that starts with a
            // device name, such as "/Keyboard/a", gives an empty device part and never matches,
            // though Unity accepts it.
            if (device != "*" && !Same(device, "<" + control.owner.layout + ">") && !Same(device, "<" + control.owner.baseLayout + ">")) return false;
            if (slash < 0) return prefix;
            string rest = path.Substring(slash + 1);
            if (rest.StartsWith("{")) return control.usages.Any(u => Same(rest, "{" + u + "}"));
            return Same(rest, control.subPath) || prefix && control.subPath.StartsWith(rest + "/", StringComparison.OrdinalIgnoreCase);
        }

        internal static bool Same(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

        internal static string Humanize(string name)
        {
            var sb = new StringBuilder();
            foreach (char ch in name)
            {
                if (sb.Length == 0) sb.Append(char.ToUpperInvariant(ch));
                else sb.Append(char.IsUpper(ch) ? " " + ch : ch.ToString());
            }
            return sb.ToString();
        }
    }
}
