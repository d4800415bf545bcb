// Stand-in for UnityEngine.UI.ScrollRect. Keeps content and viewport (the content is a child of the viewport);
// normalizedPosition moves the content's anchoredPosition, with centred pivots: (0,0) shows its bottom-left
// part, (1,1) its top-right part. No dragging, inertia, elasticity or scrollbars.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : UIBehaviour
    {
        [SerializeField] RectTransform m_Content;
        [SerializeField] RectTransform m_Viewport;

        public RectTransform content { get => m_Content; set => m_Content = value; }
        public RectTransform viewport { get => m_Viewport; set => m_Viewport = value; }

        public Vector2 normalizedPosition
        {
            get
            {
                if (m_Content == null)
                    return Vector2.zero;
                var hidden = Hidden();
                var p = m_Content.anchoredPosition;
                return new Vector2(hidden.x > 0f ? 0.5f - p.x / hidden.x : 0f, hidden.y > 0f ? 0.5f - p.y / hidden.y : 0f);
            }
            set
            {
                if (m_Content == null)
                    return;
                var hidden = Hidden();
                m_Content.anchoredPosition = new Vector2(hidden.x * (0.5f - value.x), hidden.y * (0.5f - value.y));
            }
        }

        // How much of the content does not fit in the view, per axis.
        Vector2 Hidden()
        {
            var view = (m_Viewport != null ? m_Viewport : transform as RectTransform).rect;
            var content = m_Content.rect;
            return new Vector2(Mathf.Max(0f, content.width - view.width), Mathf.Max(0f, content.height - view.height));
        }
    }
}
