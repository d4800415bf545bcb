// Stand-in for UnityEngine.RectTransform. Anchors and pivot are fixed at the centre, so anchoredPosition is
// the local x/y position and the rect is sizeDelta centred on it. No layout or anchoring to the parent.
namespace UnityEngine
{
    public sealed class RectTransform : Transform
    {
        public enum Axis { Horizontal, Vertical }

        [SerializeField] Vector2 m_SizeDelta = new Vector2(100f, 100f);

        public Vector2 anchoredPosition
        {
            get { var p = localPosition; return new Vector2(p.x, p.y); }
            set => localPosition = new Vector3(value.x, value.y, localPosition.z);
        }

        public Vector2 sizeDelta { get => m_SizeDelta; set => m_SizeDelta = value; }

        public Rect rect => new Rect(-m_SizeDelta.x / 2f, -m_SizeDelta.y / 2f, m_SizeDelta.x, m_SizeDelta.y);

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            m_SizeDelta = axis == Axis.Horizontal ? new Vector2(size, m_SizeDelta.y) : new Vector2(m_SizeDelta.x, size);
        }

        // Bottom-left, top-left, top-right, bottom-right, in world space.
        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            var r = rect;
            fourCornersArray[0] = ToWorld(r.x, r.y);
            fourCornersArray[1] = ToWorld(r.x, r.y + r.height);
            fourCornersArray[2] = ToWorld(r.x + r.width, r.y + r.height);
            fourCornersArray[3] = ToWorld(r.x + r.width, r.y);
        }

        Vector3 ToWorld(float x, float y)
        {
            var s = lossyScale;
            return position + rotation * new Vector3(x * s.x, y * s.y, 0f);
        }
    }
}
