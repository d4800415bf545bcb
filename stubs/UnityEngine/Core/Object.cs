// Stand-in for the Unity engine: the base Object. Compares equal to null once destroyed; Destroy is
// deferred to the end of the frame; Instantiate clones hierarchies (see Cloner). Nothing is rendered.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        static int nextInstanceId = 1;
        readonly int instanceId = nextInstanceId++;
        string objectName = "";
        internal bool destroyed;

        public virtual string name { get => objectName; set => objectName = value; }

        public int GetInstanceID() => instanceId;

        public override string ToString() => $"{name} ({GetType().FullName})";

        static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;

        public static bool operator ==(Object a, Object b)
        {
            if (IsNull(a) || IsNull(b)) return IsNull(a) && IsNull(b);
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static implicit operator bool(Object o) => !IsNull(o);

        public override bool Equals(object other) => other is Object o ? this == o : other == null && IsNull(this);

        public override int GetHashCode() => instanceId;

        internal virtual void DestroyNow()
        {
            destroyed = true;
        }

        public static void Destroy(Object obj) => Destroy(obj, 0f);

        public static void Destroy(Object obj, float t)
        {
            if (IsNull(obj)) return;
            Host.ScheduleDestroy(obj, Time.time + t);
        }

        public static void DestroyImmediate(Object obj)
        {
            if (IsNull(obj)) return;
            obj.DestroyNow();
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            // The root is always marked here, while Unity applies DontDestroyOnLoad only to root
            // GameObjects or their components and warns for any other object.
            if (go != null) go.transform.root.gameObject.keepOnLoad = true;
        }

        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>(false).FirstOrDefault();

        public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType<T>(false);

        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object
        {
            if (typeof(GameObject).IsAssignableFrom(typeof(T)))
                return Host.LiveGameObjects().Where(g => includeInactive || g.activeInHierarchy).Cast<T>().ToArray();
            return Host.AllComponents<Component>()
                .Where(c => c is T && (includeInactive || c.gameObject.activeInHierarchy))
                .Cast<T>().ToArray();
        }

        public static T Instantiate<T>(T original) where T : Object => (T)Cloner.Clone(original, null, null, null, false);

        public static T Instantiate<T>(T original, Transform parent) where T : Object => Instantiate(original, parent, false);

        public static T Instantiate<T>(T original, Transform parent, bool instantiateInWorldSpace) where T : Object =>
            (T)Cloner.Clone(original, parent, null, null, instantiateInWorldSpace);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
            (T)Cloner.Clone(original, null, position, rotation, true);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object =>
            (T)Cloner.Clone(original, parent, position, rotation, true);
    }
}
