// Stand-in for the Unity Input System: actions, action maps and the action asset (read from the
// .inputactions JSON by FromJson). An enabled action resolves its bindings' effective paths to device
// controls once per frame (see InputSystem): the strongest binding wins, a 2D-vector composite builds
// its vector from its Up/Down/Left/Right parts, bindings outside the asset's bindingMask groups are
// ignored. Press/release edges, "performed" and the started/performed/canceled events follow from
// that update. No interactions, processors or control schemes objects.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem
{
    /// <summary>
    /// Unity also has a PassThrough action type. An action of that type in the JSON makes
    /// Enum.Parse in FromJson throw here.
    /// </summary>
    public enum InputActionType { Value, Button }

    public struct InputBinding
    {
        internal string id, path, overridePath;
        internal bool isComposite, isPartOfComposite;

        public string name { get; internal set; }
        public string groups { get; internal set; }
        public string effectivePath => overridePath ?? path;

        public static InputBinding MaskByGroup(string group) => new InputBinding { groups = group };

        /// <summary>True if the ';'-separated group lists share a group; a null mask matches all.</summary>
        internal static bool SharesGroup(string groups, string mask) =>
            mask == null || mask.Split(';').Any(m => (groups ?? "").Split(';').Any(g => InputSystem.Same(g, m)));
    }

    public interface IInputActionCollection2 : IEnumerable<InputAction>
    {
    }

    public sealed class InputAction
    {
        internal InputActionMap map;
        internal InputBinding[] m_Bindings = new InputBinding[0];
        internal bool enabled;
        Vector2 value;
        bool pressed, pressedThisFrame, releasedThisFrame, performedThisFrame;

        public struct CallbackContext
        {
            public InputAction action { get; internal set; }
        }

        public string name { get; }
        public InputActionType type { get; }
        public ReadOnlyArray<InputBinding> bindings => new ReadOnlyArray<InputBinding>(m_Bindings);
        public bool triggered => performedThisFrame;

        public event Action<CallbackContext> started, performed, canceled;

        internal InputAction(string name, InputActionType type)
        {
            this.name = name;
            this.type = type;
        }

        /// <summary>
        /// float gives the vector's magnitude here, even for a 2D action, where Unity throws on a
        /// type mismatch. Any type other than float or bool is cast from the stored Vector2, so
        /// another struct type throws InvalidCastException.
        /// </summary>
        public TValue ReadValue<TValue>() where TValue : struct =>
            (TValue)(typeof(TValue) == typeof(float) ? value.magnitude : typeof(TValue) == typeof(bool) ? pressed : (object)value);

        public bool IsPressed() => pressed;
        public bool WasPressedThisFrame() => pressedThisFrame;
        public bool WasReleasedThisFrame() => releasedThisFrame;
        public bool WasPerformedThisFrame() => performedThisFrame;

        /// <summary>Takes the current state without edges, so a control held while enabling does not "press".</summary>
        internal void Enable()
        {
            if (enabled) return;
            enabled = true;
            InputSystem.enabledActions.Add(this);
            value = Evaluate(out _);
            pressed = value.magnitude >= InputControl.PressPoint;
        }

        /// <summary>
        /// This is internal too, unlike Unity, so disabling goes only through the map or the asset.
        /// </summary>
        internal void Disable()
        {
            if (!enabled) return;
            bool inProgress = value.magnitude > 0f;
            Stop();
            InputSystem.enabledActions.Remove(this);
            if (inProgress) canceled?.Invoke(new CallbackContext { action = this });
        }

        internal void Stop()
        {
            enabled = pressed = pressedThisFrame = releasedThisFrame = performedThisFrame = false;
            value = Vector2.zero;
        }

        internal void Update()
        {
            if (!enabled) return;
            Vector2 previous = value;
            bool wasPressed = pressed;
            value = Evaluate(out bool pressEdge);
            pressed = value.magnitude >= InputControl.PressPoint;
            pressedThisFrame = !wasPressed && (pressed || pressEdge);
            releasedThisFrame = !pressed && (wasPressed || pressedThisFrame);
            bool active = value.magnitude > 0f, wasActive = previous.magnitude > 0f;
            performedThisFrame = type == InputActionType.Button ? pressedThisFrame : active && (value.x != previous.x || value.y != previous.y);

            var context = new CallbackContext { action = this };
            if (!wasActive && (active || pressedThisFrame)) started?.Invoke(context);
            if (performedThisFrame) performed?.Invoke(context);
            if (!active && (wasActive || pressedThisFrame)) canceled?.Invoke(context);
        }

        Vector2 Evaluate(out bool pressEdge)
        {
            pressEdge = false;
            string mask = map.asset.bindingMask?.groups;
            Vector2 best = Vector2.zero;
            for (int i = 0; i < m_Bindings.Length; i++)
            {
                Vector2 v;
                if (m_Bindings[i].isComposite)
                {
                    float up = 0f, down = 0f, left = 0f, right = 0f;
                    for (int j = i + 1; j < m_Bindings.Length && m_Bindings[j].isPartOfComposite; j++)
                    {
                        float part = Read(m_Bindings[j], mask, ref pressEdge).magnitude;
                        switch (m_Bindings[j].name.ToLowerInvariant())
                        {
                            case "up": up = Math.Max(up, part); break;
                            case "down": down = Math.Max(down, part); break;
                            case "left": left = Math.Max(left, part); break;
                            case "right": right = Math.Max(right, part); break;
                        }
                    }
                    v = new Vector2(right - left, up - down);
                    if (v.magnitude > 0f) v = v.normalized;
                }
                else if (m_Bindings[i].isPartOfComposite) continue;
                else v = Read(m_Bindings[i], mask, ref pressEdge);
                if (v.magnitude > best.magnitude) best = v;
            }
            return best;
        }

        static Vector2 Read(InputBinding binding, string mask, ref bool pressEdge)
        {
            Vector2 best = Vector2.zero;
            if (!InputBinding.SharesGroup(binding.groups, mask)) return best;
            foreach (var control in InputSystem.Resolve(binding.effectivePath))
            {
                pressEdge |= control.pressedThisFrame;
                if (control.value.magnitude > best.magnitude) best = control.value;
            }
            return best;
        }
    }

    public sealed class InputActionMap
    {
        internal InputActionAsset asset;
        internal readonly List<InputAction> actions = new List<InputAction>();

        public string name { get; }
        public bool enabled => actions.Any(a => a.enabled);

        internal InputActionMap(string name) { this.name = name; }

        public void Enable() { foreach (var action in actions) action.Enable(); }
        public void Disable() { foreach (var action in actions) action.Disable(); }

        public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
        {
            var action = actions.Find(a => InputSystem.Same(a.name, actionNameOrId));
            if (action == null && throwIfNotFound) throw new ArgumentException($"Cannot find action '{actionNameOrId}' in map '{name}'");
            return action;
        }
    }

    public class InputActionAsset : ScriptableObject, IEnumerable<InputAction>
    {
        readonly List<InputActionMap> maps = new List<InputActionMap>();

        public InputBinding? bindingMask { get; set; }

        /// <summary>Reads the .inputactions JSON: name, maps[] with actions[] (name, type) and bindings[]
        /// (name, id, path, groups, action, isComposite, isPartOfComposite).</summary>
        public static InputActionAsset FromJson(string json)
        {
            var asset = CreateInstance<InputActionAsset>();
            using var doc = JsonDocument.Parse(json);
            asset.name = Text(doc.RootElement, "name");
            foreach (var m in doc.RootElement.GetProperty("maps").EnumerateArray())
            {
                var map = new InputActionMap(Text(m, "name")) { asset = asset };
                foreach (var a in m.GetProperty("actions").EnumerateArray())
                    map.actions.Add(new InputAction(Text(a, "name"), Enum.Parse<InputActionType>(Text(a, "type"))) { map = map });
                foreach (var b in m.GetProperty("bindings").EnumerateArray())
                {
                    var action = map.FindAction(Text(b, "action"), true);
                    action.m_Bindings = action.m_Bindings.Append(new InputBinding
                    {
                        name = Text(b, "name"), id = Text(b, "id"), path = Text(b, "path"), groups = Text(b, "groups"),
                        isComposite = Flag(b, "isComposite"), isPartOfComposite = Flag(b, "isPartOfComposite")
                    }).ToArray();
                }
                asset.maps.Add(map);
            }
            return asset;
        }

        static string Text(JsonElement e, string property) => e.TryGetProperty(property, out var p) ? p.GetString() : "";
        static bool Flag(JsonElement e, string property) => e.TryGetProperty(property, out var p) && p.GetBoolean();

        public InputActionMap FindActionMap(string nameOrId, bool throwIfNotFound = false)
        {
            var map = maps.Find(m => InputSystem.Same(m.name, nameOrId));
            if (map == null && throwIfNotFound) throw new ArgumentException($"Cannot find action map '{nameOrId}' in '{name}'");
            return map;
        }

        public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
        {
            var action = this.FirstOrDefault(a => InputSystem.Same(a.name, actionNameOrId));
            if (action == null && throwIfNotFound) throw new ArgumentException($"Cannot find action '{actionNameOrId}' in '{name}'");
            return action;
        }

        public void Enable() { foreach (var map in maps) map.Enable(); }
        public void Disable() { foreach (var map in maps) map.Disable(); }

        public IEnumerator<InputAction> GetEnumerator() => maps.SelectMany(m => m.actions).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        internal override void DestroyNow()
        {
            base.DestroyNow();
            Disable();
        }
    }
}
