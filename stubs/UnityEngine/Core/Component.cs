// Stand-in for the Unity engine: Component, Behaviour and ScriptableObject. Messages (Awake, OnEnable,
// Start, Update, ...) are found by name and called by the Host's frame loop.
using System;

namespace UnityEngine
{
    public class Component : Object
    {
        internal bool awakened, enabledState, started;

        public GameObject gameObject { get; private set; }
        public Transform transform => gameObject.transform;

        public override string name { get => gameObject != null ? gameObject.name : base.name; set { if (gameObject != null) gameObject.name = value; else base.name = value; } }

        public string tag { get => gameObject.tag; set => gameObject.tag = value; }

        internal void Attach(GameObject go) => gameObject = go;

        internal virtual bool IsEnabledForMessages => true;

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public bool TryGetComponent<T>(out T component) => gameObject.TryGetComponent(out component);
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
        public T GetComponentInChildren<T>(bool includeInactive) => gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>() => gameObject.GetComponentsInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => gameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();

        internal override void DestroyNow()
        {
            if (destroyed || this is Transform) return;
            if (enabledState) { enabledState = false; Host.Send(this, "OnDisable"); }
            (this as MonoBehaviour)?.StopAllCoroutines();
            if (awakened) Host.Send(this, "OnDestroy");
            gameObject.RemoveComponent(this);
            base.DestroyNow();
            Host.Unregister(this);
        }
    }

    public class Behaviour : Component
    {
        bool isEnabled = true;

        public bool enabled
        {
            get => isEnabled;
            set
            {
                if (isEnabled == value) return;
                isEnabled = value;
                if (gameObject == null || gameObject.isAsset || !awakened || !gameObject.activeInHierarchy) return;
                if (value) Host.Wake(this);
                else if (enabledState) { enabledState = false; Host.Send(this, "OnDisable"); }
            }
        }

        public bool isActiveAndEnabled => isEnabled && gameObject != null && gameObject.activeInHierarchy;

        internal override bool IsEnabledForMessages => isEnabled;
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type);
            Cloner.InitSerializedFields(so);
            // The new instance is named after its type here, unlike Unity's CreateInstance, which
            // leaves the name empty.
            so.name = type.Name;
            Host.Send(so, "Awake");
            Host.Send(so, "OnEnable");
            return so;
        }
    }
}
