// Stand-in for the VFX Graph's property binder utilities. ExposedProperty turns a property name into an id through a
// name table (ids are handed out in first-use order; the table is cleared on Host.Reset). VFXPropertyBinder, each
// LateUpdate, runs UpdateBinding on every enabled binding in m_Bindings whose IsValid accepts the VisualEffect on the
// same GameObject; a VFXBinderBase adds itself to that list when enabled.
using System;
using System.Collections.Generic;

namespace UnityEngine.VFX.Utility {
    [Serializable]
    public class ExposedProperty {
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();

        static ExposedProperty() {
            Host.Resetting += ids.Clear;
        }

        [SerializeField] string m_Name;

        public ExposedProperty() {
        }

        ExposedProperty(string name) {
            m_Name = name;
        }

        public static implicit operator ExposedProperty(string name) => new ExposedProperty(name);

        public static implicit operator int(ExposedProperty property) {
            if (!ids.TryGetValue(property.m_Name, out int id)) {
                id = ids.Count + 1;
                ids.Add(property.m_Name, id);
            }
            return id;
        }

        public override string ToString() => m_Name;
    }

    [RequireComponent(typeof(VisualEffect))]
    public class VFXPropertyBinder : MonoBehaviour {
        public List<VFXBinderBase> m_Bindings = new List<VFXBinderBase>();

        void LateUpdate() {
            VisualEffect effect = GetComponent<VisualEffect>();
            for (int i = 0; i < m_Bindings.Count; i++) {
                VFXBinderBase binding = m_Bindings[i];
                if (binding != null && binding.isActiveAndEnabled && binding.IsValid(effect)) {
                    binding.UpdateBinding(effect);
                }
            }
        }
    }

    [RequireComponent(typeof(VFXPropertyBinder))]
    public abstract class VFXBinderBase : MonoBehaviour {
        public abstract bool IsValid(VisualEffect component);

        public abstract void UpdateBinding(VisualEffect component);

        protected virtual void OnEnable() {
            VFXPropertyBinder binder = GetComponent<VFXPropertyBinder>();
            if (!binder.m_Bindings.Contains(this)) {
                binder.m_Bindings.Add(this);
            }
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class VFXBinderAttribute : PropertyAttribute {
        public VFXBinderAttribute(string menuPath) {
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class VFXPropertyBindingAttribute : PropertyAttribute {
        public VFXPropertyBindingAttribute(params string[] editorTypes) {
        }
    }
}
