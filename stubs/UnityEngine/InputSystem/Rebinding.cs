// Stand-in for the Unity Input System: binding overrides (apply, remove, save/load as JSON in the
// {"bindings":[{"action","id","path"}]} form), composite part lookup, and interactive rebinding. A
// started rebind takes the next button or key the host presses (checked at frame start): a control
// matching a canceling path cancels; otherwise one that passes the match/exclude path filters becomes
// the override ("<Keyboard>/e", "<Gamepad>/buttonSouth" ...) of the target binding (the given index, or
// the first binding in the binding group) once the OnMatchWaitForAnother time has passed.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Encodings.Web;
using System.Text.Json;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    public static class InputActionRebindingExtensions
    {
        public static void ApplyBindingOverride(this InputAction action, string newPath, string group = null, string path = null)
        {
            for (int i = 0; i < action.m_Bindings.Length; i++)
            {
                ref var binding = ref action.m_Bindings[i];
                if (InputBinding.SharesGroup(binding.groups, group) && (path == null || binding.path == path)) binding.overridePath = newPath;
            }
        }

        public static void RemoveAllBindingOverrides(this IInputActionCollection2 actions)
        {
            foreach (var action in actions)
                for (int i = 0; i < action.m_Bindings.Length; i++) action.m_Bindings[i].overridePath = null;
        }

        public static string SaveBindingOverridesAsJson(this IInputActionCollection2 actions)
        {
            var overrides = actions.SelectMany(a => a.m_Bindings.Where(b => b.overridePath != null)
                .Select(b => new { action = a.map.name + "/" + a.name, b.id, path = b.overridePath }));
            // Unity's saved entries also carry interactions and processors fields. This stub
            // writes only action, id and path.
            return JsonSerializer.Serialize(new { bindings = overrides }, new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping });
        }

        /// <summary>Replaces all overrides with those in json, matched to bindings by id.</summary>
        public static void LoadBindingOverridesFromJson(this IInputActionCollection2 actions, string json)
        {
            actions.RemoveAllBindingOverrides();
            if (string.IsNullOrEmpty(json)) return;
            using var doc = JsonDocument.Parse(json);
            foreach (var o in doc.RootElement.GetProperty("bindings").EnumerateArray())
            {
                string id = o.GetProperty("id").GetString();
                foreach (var action in actions)
                    for (int i = 0; i < action.m_Bindings.Length; i++)
                        if (action.m_Bindings[i].id == id) action.m_Bindings[i].overridePath = o.GetProperty("path").GetString();
            }
        }

        public static RebindingOperation PerformInteractiveRebinding(this InputAction action, int bindingIndex = -1) =>
            new RebindingOperation(action, bindingIndex);

        public sealed class RebindingOperation : IDisposable
        {
            readonly InputAction action;
            int targetIndex;
            string group;
            float wait;
            readonly List<string> cancelPaths = new List<string>(), matchPaths = new List<string>(), excludePaths = new List<string>();
            Action<RebindingOperation> onComplete, onCancel;
            InputControl candidate;
            float matchTime;

            public InputControl selectedControl { get; private set; }

            internal RebindingOperation(InputAction action, int bindingIndex)
            {
                this.action = action;
                targetIndex = bindingIndex;
            }

            public RebindingOperation WithTargetBinding(int bindingIndex) { targetIndex = bindingIndex; return this; }
            public RebindingOperation WithBindingGroup(string group) { this.group = group; return this; }
            public RebindingOperation WithCancelingThrough(string binding) { cancelPaths.Add(binding); return this; }
            public RebindingOperation WithControlsHavingToMatchPath(string path) { matchPaths.Add(path); return this; }
            public RebindingOperation WithControlsExcluding(string path) { excludePaths.Add(path); return this; }
            public RebindingOperation OnMatchWaitForAnother(float seconds) { wait = seconds; return this; }
            public RebindingOperation OnComplete(Action<RebindingOperation> callback) { onComplete = callback; return this; }
            public RebindingOperation OnCancel(Action<RebindingOperation> callback) { onCancel = callback; return this; }

            /// <summary>
            /// This stub does not check that the action is disabled, whereas Unity throws when a
            /// rebind is started on an enabled action.
            /// </summary>
            public RebindingOperation Start()
            {
                InputSystem.rebinds.Add(this);
                return this;
            }

            public void Dispose() => InputSystem.rebinds.Remove(this);

            internal void Update()
            {
                if (candidate == null)
                {
                    foreach (var control in InputSystem.devices.SelectMany(d => d.controls))
                    {
                        if (!(control is ButtonControl) || control is AnyKeyControl || !control.pressedThisFrame) continue;
                        if (cancelPaths.Any(p => InputSystem.Matches(p, control, false)))
                        {
                            InputSystem.rebinds.Remove(this);
                            onCancel?.Invoke(this);
                            return;
                        }
                        if (matchPaths.Count > 0 && !matchPaths.Any(p => InputSystem.Matches(p, control, true))) continue;
                        if (excludePaths.Any(p => InputSystem.Matches(p, control, true))) continue;
                        candidate = control;
                        matchTime = Time.realtimeSinceStartup;
                        break;
                    }
                }
                if (candidate == null || Time.realtimeSinceStartup < matchTime + wait) return;

                int index = targetIndex >= 0 ? targetIndex : Array.FindIndex(action.m_Bindings, b => !b.isComposite && InputBinding.SharesGroup(b.groups, group));
                action.m_Bindings[index].overridePath = "<" + candidate.owner.baseLayout + ">/" + candidate.subPath;
                selectedControl = candidate;
                candidate = null;
                InputSystem.rebinds.Remove(this);
                onComplete?.Invoke(this);
            }
        }
    }

    public static class InputActionSetupExtensions
    {
        public static CompositeSyntax ChangeCompositeBinding(this InputAction action, string compositeName) =>
            new CompositeSyntax(action, Array.FindIndex(action.m_Bindings, b => b.isComposite && InputSystem.Same(b.name, compositeName)));

        public struct CompositeSyntax
        {
            readonly InputAction action;
            readonly int compositeIndex;

            internal CompositeSyntax(InputAction action, int compositeIndex)
            {
                this.action = action;
                this.compositeIndex = compositeIndex;
            }

            /// <summary>The first part of this composite with the given name.</summary>
            public BindingSyntax NextPartBinding(string partName)
            {
                int i = compositeIndex + 1;
                while (!InputSystem.Same(action.m_Bindings[i].name, partName)) i++;
                return new BindingSyntax(action, i);
            }
        }

        public struct BindingSyntax
        {
            readonly InputAction action;

            internal BindingSyntax(InputAction action, int bindingIndex)
            {
                this.action = action;
                this.bindingIndex = bindingIndex;
            }

            public int bindingIndex { get; }
            public InputBinding binding => action.m_Bindings[bindingIndex];
        }
    }
}
