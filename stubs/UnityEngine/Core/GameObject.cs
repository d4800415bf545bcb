// Stand-in for the Unity engine: GameObject with its components, active state, tag and layer.
// AddComponent runs Awake and OnEnable on live active objects; objects the host marks as assets
// (prefabs) get no callbacks and are not found by FindObjectOfType.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool isAsset;
        internal bool keepOnLoad;
        bool active = true;

        public Transform transform { get; internal set; }
        /// <summary>
        /// Any integer is accepted as a layer here, while Unity logs an error for layers outside 0
        /// to 31.
        /// </summary>
        public int layer { get; set; }
        /// <summary>
        /// Any string is accepted as a tag here, unlike Unity, whose setter throws for a tag that
        /// is not defined in the project.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public GameObject gameObject => this;

        /// <summary>
        /// While Host.CreatingAssets is true, a constructed object becomes an asset with no
        /// callbacks; in Unity a GameObject built with new always joins the active scene.
        /// </summary>
        public GameObject(string name) : this(name, Host.CreatingAssets) { }

        internal GameObject(string name, bool asset)
        {
            this.name = name;
            isAsset = asset;
            transform = new Transform();
            transform.Attach(this);
            components.Add(transform);
            if (!isAsset) Host.Register(this);
        }

        public bool activeSelf => active;

        internal void MakeAsset()
        {
            isAsset = true;
            Host.Unregister(this);
            foreach (Transform child in transform) child.gameObject.MakeAsset();
        }

        internal void SetActiveSilently(bool value) => active = value;

        public bool activeInHierarchy => active && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (active == value) return;
            bool wasActive = activeInHierarchy;
            active = value;
            if (isAsset) return;
            if (!wasActive && activeInHierarchy) Host.Activate(this);
            else if (wasActive && !activeInHierarchy) Host.Deactivate(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (transform.GetType() == type) return transform;
                transform.ReplaceWith((Transform)Activator.CreateInstance(type));
                return transform;
            }
            var c = (Component)Activator.CreateInstance(type);
            Cloner.InitSerializedFields(c);
            c.Attach(this);
            components.Add(c);
            if (!isAsset)
            {
                Host.Register(c);
                if (activeInHierarchy) Host.Wake(c);
            }
            return c;
        }

        internal void RemoveComponent(Component c) => components.Remove(c);

        public T GetComponent<T>() => (T)(object)components.FirstOrDefault(c => c is T && !c.destroyed);

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public T[] GetComponents<T>() => components.Where(c => c is T && !c.destroyed).Cast<T>().ToArray();

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);

        public T GetComponentInChildren<T>(bool includeInactive) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var result = new List<T>();
            Collect(this, includeInactive, result);
            return result.ToArray();
        }

        static void Collect<T>(GameObject go, bool includeInactive, List<T> result)
        {
            if (!includeInactive && !go.activeInHierarchy) return;
            result.AddRange(go.GetComponents<T>());
            foreach (Transform child in go.transform) Collect(child.gameObject, includeInactive, result);
        }

        public T GetComponentInParent<T>() => GetComponentsInParent<T>().FirstOrDefault();

        public T[] GetComponentsInParent<T>(bool includeInactive = false)
        {
            var result = new List<T>();
            for (Transform t = transform; t != null; t = t.parent)
                if (includeInactive || t.gameObject.activeInHierarchy) result.AddRange(t.gameObject.GetComponents<T>());
            return result.ToArray();
        }

        internal override void DestroyNow()
        {
            if (destroyed) return;
            if (activeInHierarchy) Host.Deactivate(this);
            foreach (Transform child in transform.Children().ToArray()) child.gameObject.DestroyNow();
            foreach (Component c in components.ToArray()) c.DestroyNow();
            transform.SetParent(null);
            transform.destroyed = true;
            base.DestroyNow();
            Host.Unregister(this);
        }
    }
}
