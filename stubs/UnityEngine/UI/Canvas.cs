// Stand-ins for UnityEngine.Canvas, UnityEngine.CanvasGroup and UnityEngine.UI.LayoutRebuilder. Nothing is
// drawn and layout calls do nothing. A disabled Canvas, and CanvasGroups (interactable, blocksRaycasts,
// ignoreParentGroups), are honoured by Selectable.IsInteractable and by the host's clicks (HostUI).
namespace UnityEngine
{
    [RequireComponent(typeof(RectTransform))]
    public class Canvas : Behaviour
    {
        public static void ForceUpdateCanvases() { }
    }

    public class CanvasGroup : Behaviour
    {
        [SerializeField] float m_Alpha = 1f;
        [SerializeField] bool m_Interactable = true;
        [SerializeField] bool m_BlocksRaycasts = true;
        [SerializeField] bool m_IgnoreParentGroups;

        public float alpha { get => m_Alpha; set => m_Alpha = value; }
        public bool interactable { get => m_Interactable; set => m_Interactable = value; }
        public bool blocksRaycasts { get => m_BlocksRaycasts; set => m_BlocksRaycasts = value; }
        public bool ignoreParentGroups { get => m_IgnoreParentGroups; set => m_IgnoreParentGroups = value; }
    }
}

namespace UnityEngine.UI
{
    public class LayoutRebuilder
    {
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
    }
}
