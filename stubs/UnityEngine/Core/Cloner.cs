// Stand-in for the Unity engine: what Instantiate does. Clones a hierarchy (new component instances,
// so field initialisers run), copies the serialized fields (public or [SerializeField]; plain
// [Serializable] classes, arrays and lists deep-copied; references into the cloned hierarchy pointed
// at the clones), then runs Awake/OnEnable on the active live copies. Engine stand-in components copy
// all their own state.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Cloner
    {
        static readonly Assembly stubs = typeof(Object).Assembly;
        static readonly Type[] coreTypes = { typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(Transform), typeof(ScriptableObject) };

        internal static Object Clone(Object original, Transform parent, Vector3? position, Quaternion? rotation, bool worldStays)
        {
            GameObject root = original as GameObject ?? (original as Component)?.gameObject;
            if (root == null)
            {
                var map0 = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
                Object copy = (Object)CopyObject(original, map0);
                copy.name = original.name + "(Clone)";
                return copy;
            }

            bool asset = Host.CreatingAssets || (parent != null && parent.gameObject.isAsset);
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject clone = CreateTree(root, asset, map);
            clone.name = root.name + "(Clone)";
            foreach (var pair in map.ToArray())
                if (pair.Key is Component from && !(from is Transform && from.GetType() == typeof(Transform)))
                    CopyFields(from, pair.Value, map);

            Transform t = clone.transform;
            if (position.HasValue)
            {
                t.SetParent(parent, false);
                t.position = position.Value;
                t.rotation = rotation.Value;
            }
            else if (parent != null && worldStays)
            {
                t.position = root.transform.position;
                t.rotation = root.transform.rotation;
                t.SetParent(parent, true);
            }
            else if (parent != null) t.SetParent(parent, false);
            else
            {
                t.position = root.transform.position;
                t.rotation = root.transform.rotation;
            }

            clone.SetActiveSilently(root.activeSelf);
            if (!asset && clone.activeInHierarchy) Host.Activate(clone);
            return original is GameObject ? clone : (Object)map[original];
        }

        static GameObject CreateTree(GameObject source, bool asset, Dictionary<object, object> map)
        {
            var go = new GameObject(source.name, asset);
            go.SetActiveSilently(false);
            go.layer = source.layer;
            go.tag = source.tag;
            map[source] = go;
            foreach (Component c in source.components)
            {
                Component copy = go.AddComponent(c.GetType());
                map[c] = copy;
                if (c is Behaviour b) ((Behaviour)copy).enabled = b.enabled;
            }
            Transform t = go.transform;
            t.localPosition = source.transform.localPosition;
            t.localRotation = source.transform.localRotation;
            t.localScale = source.transform.localScale;
            foreach (Transform child in source.transform)
            {
                GameObject childCopy = CreateTree(child.gameObject, asset, map);
                childCopy.transform.SetParent(t, false);
                childCopy.SetActiveSilently(child.gameObject.activeSelf);
            }
            go.SetActiveSilently(source.activeSelf);
            return go;
        }

        static object CopyObject(object source, Dictionary<object, object> map)
        {
            Type type = source.GetType();
            object copy = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(type, true)
                : RuntimeHelpers.GetUninitializedObject(type);
            map[source] = copy;
            CopyFields(source, copy, map);
            return copy;
        }

        static void CopyFields(object from, object to, Dictionary<object, object> map)
        {
            for (Type t = from.GetType(); t != null && t != typeof(object); t = t.BaseType)
            {
                if (coreTypes.Contains(t)) continue;
                bool allFields = t.Assembly == stubs;
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                    if (!allFields && !IsSerialized(f)) continue;
                    if (TryCopy(f.GetValue(from), f.FieldType, allFields, map, out object value)) f.SetValue(to, value);
                }
            }
        }

        /// <summary>
        /// As Unity's serializer does for a new component or asset: empty strings, arrays and lists,
        /// and a new instance for each plain [Serializable] class field left null.
        /// </summary>
        internal static void InitSerializedFields(object target, int depth = 0)
        {
            // Nesting stops sooner here than in Unity, whose serializer fills nested classes up to
            // ten levels deep.
            if (depth > 7) return;
            for (Type t = target.GetType(); t != null && t.Assembly != stubs; t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!IsSerialized(f) || f.GetValue(target) != null) continue;
                    Type ft = f.FieldType;
                    if (ft == typeof(string)) f.SetValue(target, "");
                    else if (ft.IsArray) f.SetValue(target, Array.CreateInstance(ft.GetElementType(), 0));
                    else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(target, Activator.CreateInstance(ft));
                    else if (ft.IsClass && ft.IsSerializable && !ft.IsAbstract && !typeof(Object).IsAssignableFrom(ft) && !typeof(Delegate).IsAssignableFrom(ft)
                        && ft.GetConstructor(Type.EmptyTypes) != null)
                    {
                        object value = Activator.CreateInstance(ft);
                        f.SetValue(target, value);
                        InitSerializedFields(value, depth + 1);
                    }
                }
        }

        internal static bool IsSerialized(FieldInfo f) =>
            !f.IsInitOnly && !f.IsLiteral && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField)));

        static bool TryCopy(object value, Type declared, bool anyType, Dictionary<object, object> map, out object result)
        {
            result = value;
            if (value == null || value is string || value.GetType().IsPrimitive || value.GetType().IsEnum) return true;
            // A plain class instance reached from two fields maps to one shared copy here, unlike
            // Unity, whose serializer stores such classes inline so each field's clone gets its
            // own copy.
            if (map.TryGetValue(value, out object mapped)) { result = mapped; return true; }
            if (value is Object) return true;
            if (value is Delegate) return false;
            Type type = value.GetType();
            // Any struct is copied as it stands, even one not marked [Serializable], unlike Unity,
            // which skips fields of such struct types and leaves them at their defaults in the
            // clone.
            if (type.IsValueType) return true;
            if (value is Array array)
            {
                Type element = type.GetElementType();
                Array copy = Array.CreateInstance(element, array.Length);
                for (int i = 0; i < array.Length; i++)
                    if (TryCopy(array.GetValue(i), element, anyType, map, out object e)) copy.SetValue(e, i);
                result = copy;
                return true;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(type);
                Type element = type.GetGenericArguments()[0];
                foreach (object item in (IList)value)
                    list.Add(TryCopy(item, element, anyType, map, out object e) ? e : null);
                result = list;
                return true;
            }
            if (anyType && value is IDictionary dict)
            {
                var copy = (IDictionary)Activator.CreateInstance(type);
                foreach (DictionaryEntry entry in dict) copy[entry.Key] = TryCopy(entry.Value, typeof(object), true, map, out object e) ? e : null;
                result = copy;
                return true;
            }
            if (type.IsSerializable || (anyType && type.Assembly == stubs))
            {
                result = CopyObject(value, map);
                return true;
            }
            return anyType;
        }
    }
}
