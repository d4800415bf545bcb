// Stand-in for UnityEngine.UI Graphic, MaskableGraphic and Image. Keeps colour, sprite and fill amount;
// nothing is drawn. SetNativeSize sizes the RectTransform to the sprite's rect.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        [SerializeField] Color m_Color = Color.white;

        public virtual Color color { get => m_Color; set => m_Color = value; }

        public RectTransform rectTransform => transform as RectTransform ?? gameObject.AddComponent<RectTransform>();
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        [SerializeField] Sprite m_Sprite;
        [SerializeField] float m_FillAmount = 1f;

        public Sprite sprite { get => m_Sprite; set => m_Sprite = value; }

        public float fillAmount { get => m_FillAmount; set => m_FillAmount = Mathf.Clamp01(value); }

        public void SetNativeSize()
        {
            if (m_Sprite != null)
                rectTransform.sizeDelta = new Vector2(m_Sprite.rect.width, m_Sprite.rect.height);
        }
    }
}
