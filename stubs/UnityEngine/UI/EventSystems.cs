// Stand-in for UnityEngine.EventSystems: UIBehaviour, EventSystem (current = last enabled one; the selected
// object with OnDeselect/OnSelect sent to the handler components; whether the pointer is over an object it could
// hit), event data and handler interfaces.
// There is no raycasting or input processing of its own: the host acts as the player through HostUI.
using System;
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }
        protected virtual void OnEnable() { }
        protected virtual void Start() { }
        protected virtual void OnDisable() { }
    }

    public abstract class BaseInputModule : UIBehaviour { }

    public class EventSystem : UIBehaviour
    {
        static readonly List<EventSystem> enabledSystems = new List<EventSystem>();

        static EventSystem()
        {
            Host.Resetting += enabledSystems.Clear;
        }

        GameObject m_CurrentSelected;
        bool selecting;

        public static EventSystem current => enabledSystems.Count > 0 ? enabledSystems[enabledSystems.Count - 1] : null;

        public GameObject currentSelectedGameObject => m_CurrentSelected;

        // Whether the pointer rests on an object a pointer could hit (the host moves it through HostUI).
        public bool IsPointerOverGameObject() => HostUI.Hovered != null && UIEvents.Raycastable(HostUI.Hovered);

        protected override void OnEnable()
        {
            base.OnEnable();
            enabledSystems.Remove(this);
            enabledSystems.Add(this);
        }

        protected override void OnDisable()
        {
            enabledSystems.Remove(this);
            base.OnDisable();
        }

        public void SetSelectedGameObject(GameObject selected)
        {
            if (selecting)
            {
                Debug.LogError("Attempting to select " + selected + " while already selecting an object.");
                return;
            }
            if (selected == m_CurrentSelected)
                return;

            selecting = true;
            try
            {
                var data = new BaseEventData(this);
                UIEvents.Execute<IDeselectHandler>(m_CurrentSelected, h => h.OnDeselect(data));
                m_CurrentSelected = selected;
                UIEvents.Execute<ISelectHandler>(m_CurrentSelected, h => h.OnSelect(data));
            }
            finally
            {
                selecting = false;
            }
        }
    }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton { Left, Right }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }

        public InputButton button { get; set; }
        public Vector2 position { get; set; }
        public Vector2 pressPosition { get; set; }
    }

    public enum MoveDirection { Left, Up, Right, Down, None }

    public interface IPointerEnterHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IPointerDownHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler { void OnPointerClick(PointerEventData eventData); }
    public interface ISelectHandler { void OnSelect(BaseEventData eventData); }
    public interface IDeselectHandler { void OnDeselect(BaseEventData eventData); }
    public interface ISubmitHandler { void OnSubmit(BaseEventData eventData); }

    // Event delivery as the engine does it: to the components of one object that are active and enabled,
    // or to the first object up the parents that has such a handler.
    internal static class UIEvents
    {
        internal static bool Execute<T>(GameObject go, Action<T> call) where T : class
        {
            if (go == null)
                return false;
            var handled = false;
            foreach (var handler in go.GetComponents<T>())
            {
                if (handler is Behaviour b && !b.isActiveAndEnabled)
                    continue;
                call(handler);
                handled = true;
            }
            return handled;
        }

        internal static GameObject Handler<T>(GameObject go) where T : class
        {
            for (var t = go != null ? go.transform : null; t != null; t = t.parent)
            {
                foreach (var handler in t.GetComponents<T>())
                {
                    if (!(handler is Behaviour b) || b.isActiveAndEnabled)
                        return t.gameObject;
                }
            }
            return null;
        }

        internal static GameObject ExecuteHierarchy<T>(GameObject go, Action<T> call) where T : class
        {
            var target = Handler<T>(go);
            Execute(target, call);
            return target;
        }

        // Whether the enabled CanvasGroups above t allow interaction (or raycasts).
        internal static bool GroupsAllow(Transform t, bool raycasts)
        {
            for (; t != null; t = t.parent)
            {
                var stop = false;
                foreach (var group in t.GetComponents<CanvasGroup>())
                {
                    if (!group.enabled)
                        continue;
                    if (!(raycasts ? group.blocksRaycasts : group.interactable))
                        return false;
                    stop |= group.ignoreParentGroups;
                }
                if (stop)
                    return true;
            }
            return true;
        }

        // Whether a pointer could hit go: active, under no disabled Canvas, not behind a group blocking raycasts.
        internal static bool Raycastable(GameObject go)
        {
            if (!go.activeInHierarchy || !GroupsAllow(go.transform, true))
                return false;
            for (var t = go.transform; t != null; t = t.parent)
            {
                var canvas = t.GetComponent<Canvas>();
                if (canvas != null && !canvas.enabled)
                    return false;
            }
            return true;
        }
    }
}
