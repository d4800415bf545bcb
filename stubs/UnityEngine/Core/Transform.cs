// Stand-in for the Unity engine: Transform hierarchy with local and world position, rotation and
// scale. World values are composed through the parents (rotation and scale per axis, no shear).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        Transform parentTransform;
        readonly List<Transform> children = new List<Transform>();

        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        public Transform parent { get => parentTransform; set => SetParent(value); }

        public Transform root => parentTransform == null ? this : parentTransform.root;

        public int childCount => children.Count;

        public Transform GetChild(int index) => children[index];

        internal IEnumerable<Transform> Children() => children;

        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();

        public Vector3 position
        {
            get => parentTransform == null ? localPosition : parentTransform.rotation * Vector3.Scale(parentTransform.lossyScale, localPosition) + parentTransform.position;
            set => localPosition = parentTransform == null ? value : Divide(Quaternion.Inverse(parentTransform.rotation) * (value - parentTransform.position), parentTransform.lossyScale);
        }

        public Quaternion rotation
        {
            get => parentTransform == null ? localRotation : parentTransform.rotation * localRotation;
            set => localRotation = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value;
        }

        public Vector3 lossyScale => parentTransform == null ? localScale : Vector3.Scale(parentTransform.lossyScale, localScale);

        public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }
        public Vector3 up { get => rotation * Vector3.up; set => rotation = Quaternion.FromToRotation(Vector3.up, value); }
        public Vector3 right => rotation * Vector3.right;

        public Matrix4x4 localToWorldMatrix => Matrix4x4.TRS(position, rotation, lossyScale);
        public Matrix4x4 worldToLocalMatrix => localToWorldMatrix.inverse;

        static Vector3 Divide(Vector3 v, Vector3 s) => new Vector3(s.x == 0 ? 0 : v.x / s.x, s.y == 0 ? 0 : v.y / s.y, s.z == 0 ? 0 : v.z / s.z);

        public void SetParent(Transform p) => SetParent(p, true);

        public void SetParent(Transform p, bool worldPositionStays)
        {
            // Nothing stops a transform from being parented under itself or one of its
            // descendants, which Unity refuses with an error.
            if (p == parentTransform) return;
            Vector3 pos = position;
            Quaternion rot = rotation;
            Vector3 scale = lossyScale;
            bool wasActive = gameObject != null && gameObject.activeInHierarchy;
            parentTransform?.children.Remove(this);
            parentTransform = p;
            p?.children.Add(this);
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
                localScale = p == null ? scale : Divide(scale, p.lossyScale);
            }
            if (gameObject == null || gameObject.isAsset) return;
            if (p != null && p.gameObject.isAsset)
            {
                // Put under a prefab, the object becomes part of it, as Instantiate's clones under a prefab do.
                gameObject.MakeAsset();
                return;
            }
            if (!wasActive && gameObject.activeInHierarchy) Host.Activate(gameObject);
            else if (wasActive && !gameObject.activeInHierarchy) Host.Deactivate(gameObject);
        }

        public bool IsChildOf(Transform p)
        {
            for (Transform t = this; t != null; t = t.parentTransform)
                if (t == p) return true;
            return false;
        }

        public void SetAsFirstSibling() => SetSiblingIndex(0);

        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

        public void SetSiblingIndex(int index)
        {
            // A root transform keeps its place here, while Unity reorders root objects within
            // their scene.
            if (parentTransform == null) return;
            List<Transform> list = parentTransform.children;
            list.Remove(this);
            list.Insert(Mathf.Clamp(index, 0, list.Count), this);
        }

        public void Rotate(float xAngle, float yAngle, float zAngle) => localRotation = localRotation * Quaternion.Euler(xAngle, yAngle, zAngle);

        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            Quaternion q = Quaternion.AngleAxis(angle, axis);
            position = point + q * (position - point);
            rotation = q * rotation;
        }

        internal void ReplaceWith(Transform replacement)
        {
            replacement.Attach(gameObject);
            replacement.localPosition = localPosition;
            replacement.localRotation = localRotation;
            replacement.localScale = localScale;
            replacement.parentTransform = parentTransform;
            if (parentTransform != null) parentTransform.children[parentTransform.children.IndexOf(this)] = replacement;
            foreach (Transform child in children) { child.parentTransform = replacement; replacement.children.Add(child); }
            children.Clear();
            GameObject go = gameObject;
            go.components[go.components.IndexOf(this)] = replacement;
            go.transform = replacement;
            destroyed = true;
            if (!go.isAsset) { Host.Unregister(this); Host.Register(replacement); }
        }
    }
}
