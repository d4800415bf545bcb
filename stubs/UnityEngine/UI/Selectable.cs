// Stand-in for UnityEngine.UI Selectable, Navigation, Button, Toggle and Slider. Interactable state (with
// parent CanvasGroups), selection on pointer down, navigation (explicit links, or the nearest selectable in
// that direction for automatic/horizontal/vertical), Button.onClick on click or submit, Toggle flips on click or
// submit, Slider values clamped to 0..1 (the default range; the game sets no other) and stepped by left/right
// moves. No colour or sprite transitions.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [Serializable]
    public struct Navigation
    {
        [Flags]
        public enum Mode { None = 0, Horizontal = 1, Vertical = 2, Automatic = 3, Explicit = 4 }

        [SerializeField] Mode m_Mode;
        [SerializeField] Selectable m_SelectOnUp;
        [SerializeField] Selectable m_SelectOnDown;
        [SerializeField] Selectable m_SelectOnLeft;
        [SerializeField] Selectable m_SelectOnRight;

        public Mode mode { get => m_Mode; set => m_Mode = value; }
        public Selectable selectOnUp { get => m_SelectOnUp; set => m_SelectOnUp = value; }
        public Selectable selectOnDown { get => m_SelectOnDown; set => m_SelectOnDown = value; }
        public Selectable selectOnLeft { get => m_SelectOnLeft; set => m_SelectOnLeft = value; }
        public Selectable selectOnRight { get => m_SelectOnRight; set => m_SelectOnRight = value; }

        public static Navigation defaultNavigation => new Navigation { m_Mode = Mode.Automatic };
    }

    public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
    {
        [SerializeField] Navigation m_Navigation = Navigation.defaultNavigation;
        [SerializeField] bool m_Interactable = true;
        [SerializeField] Graphic m_TargetGraphic;

        public Navigation navigation { get => m_Navigation; set => m_Navigation = value; }

        public bool interactable
        {
            get => m_Interactable;
            set
            {
                if (m_Interactable == value)
                    return;
                m_Interactable = value;
                var es = EventSystem.current;
                if (!value && es != null && es.currentSelectedGameObject == gameObject)
                    es.SetSelectedGameObject(null);
            }
        }

        // Like the editor's default, a missing target graphic is the Graphic on the same object.
        public Graphic targetGraphic
        {
            get
            {
                if (m_TargetGraphic == null)
                    m_TargetGraphic = GetComponent<Graphic>();
                return m_TargetGraphic;
            }
            set => m_TargetGraphic = value;
        }

        public Image image { get => targetGraphic as Image; set => m_TargetGraphic = value; }

        public virtual bool IsInteractable() => m_Interactable && UIEvents.GroupsAllow(transform, false);

        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left)
                return;
            if (IsInteractable() && m_Navigation.mode != Navigation.Mode.None && EventSystem.current != null)
                EventSystem.current.SetSelectedGameObject(gameObject);
        }

        /// <summary>
        /// Unity's Selectable records pointer-down, pointer-inside and selected state in these
        /// handlers and re-evaluates its transition; here they keep no state.
        /// </summary>
        public virtual void OnPointerUp(PointerEventData eventData) { }
        public virtual void OnPointerEnter(PointerEventData eventData) { }
        public virtual void OnPointerExit(PointerEventData eventData) { }
        public virtual void OnSelect(BaseEventData eventData) { }
        public virtual void OnDeselect(BaseEventData eventData) { }

        internal virtual void Move(MoveDirection direction)
        {
            var next = FindSelectable(direction);
            if (next != null && next.isActiveAndEnabled && EventSystem.current != null)
                EventSystem.current.SetSelectedGameObject(next.gameObject);
        }

        internal Selectable FindSelectable(MoveDirection direction)
        {
            var nav = m_Navigation;
            var horizontal = direction == MoveDirection.Left || direction == MoveDirection.Right;
            if (nav.mode == Navigation.Mode.Explicit)
            {
                switch (direction)
                {
                    case MoveDirection.Left: return nav.selectOnLeft;
                    case MoveDirection.Right: return nav.selectOnRight;
                    case MoveDirection.Up: return nav.selectOnUp;
                    case MoveDirection.Down: return nav.selectOnDown;
                    default: return null;
                }
            }
            if ((nav.mode & (horizontal ? Navigation.Mode.Horizontal : Navigation.Mode.Vertical)) == 0 || direction == MoveDirection.None)
                return null;

            Vector3 dir;
            switch (direction)
            {
                case MoveDirection.Left: dir = Vector3.left; break;
                case MoveDirection.Right: dir = Vector3.right; break;
                case MoveDirection.Up: dir = Vector3.up; break;
                default: dir = Vector3.down; break;
            }
            dir = transform.rotation * dir;

            // The best candidate lies ahead in that direction and is closest, favouring those straight ahead.
            Selectable best = null;
            var bestScore = 0f;
            foreach (var other in Host.AllComponents<Selectable>())
            {
                if (other == this || !other.isActiveAndEnabled || !other.IsInteractable() || other.m_Navigation.mode == Navigation.Mode.None)
                    continue;
                // Unity measures from the point where a ray in that direction leaves this object's
                // rect, not from its centre. This stub measures centre to centre, so close or
                // large candidates can rank differently.
                var offset = other.transform.position - transform.position;
                var dot = Vector3.Dot(dir, offset);
                if (dot <= 0f)
                    continue;
                var score = dot / (offset.magnitude * offset.magnitude);
                if (score > bestScore)
                {
                    bestScore = score;
                    best = other;
                }
            }
            return best;
        }
    }

    public class Button : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent { }

        [SerializeField] ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick { get => m_OnClick; set => m_OnClick = value; }

        void Press()
        {
            if (isActiveAndEnabled && IsInteractable())
                m_OnClick.Invoke();
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left)
                Press();
        }

        public virtual void OnSubmit(BaseEventData eventData)
        {
            Press();
        }
    }

    public class Toggle : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool> { }

        [SerializeField] bool m_IsOn;

        public ToggleEvent onValueChanged = new ToggleEvent();

        public bool isOn { get => m_IsOn; set => Set(value, true); }

        public void SetIsOnWithoutNotify(bool value) => Set(value, false);

        /// <summary>
        /// No ToggleGroup exists here. In Unity, a Toggle in a group also tells the group, which
        /// switches the other members off.
        /// </summary>
        void Set(bool value, bool sendCallback)
        {
            if (m_IsOn == value)
                return;
            m_IsOn = value;
            if (sendCallback)
                onValueChanged.Invoke(m_IsOn);
        }

        void InternalToggle()
        {
            if (isActiveAndEnabled && IsInteractable())
                isOn = !isOn;
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left)
                InternalToggle();
        }

        public virtual void OnSubmit(BaseEventData eventData)
        {
            InternalToggle();
        }
    }

    public class Slider : Selectable
    {
        [Serializable]
        public class SliderEvent : UnityEvent<float> { }

        [SerializeField] float m_Value;
        [SerializeField] SliderEvent m_OnValueChanged = new SliderEvent();

        public virtual float value { get => m_Value; set => Set(value, true); }

        public SliderEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }

        protected virtual void Set(float input, bool sendCallback)
        {
            var newValue = Mathf.Clamp01(input);
            if (m_Value == newValue)
                return;
            m_Value = newValue;
            if (sendCallback)
                m_OnValueChanged.Invoke(newValue);
        }

        // Left/right step the value by a tenth of the range unless navigation leads elsewhere that way.
        internal override void Move(MoveDirection direction)
        {
            // Unity steps on left/right only for horizontal sliders and on up/down for vertical
            // ones, reversing for reversed directions, with a step of a tenth of max minus min or
            // 1 for whole numbers. This stub steps left/right whatever its direction.
            if ((direction == MoveDirection.Left || direction == MoveDirection.Right) && isActiveAndEnabled && IsInteractable()
                && (navigation.mode == Navigation.Mode.Automatic || FindSelectable(direction) == null))
            {
                Set(m_Value + (direction == MoveDirection.Right ? 0.1f : -0.1f), true);
                return;
            }
            base.Move(direction);
        }
    }
}
