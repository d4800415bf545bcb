// Host side of the UI stand-in (not a Unity type): lets the example and the tests act as the player on the UI
// through EventSystem.current, as the input module would. Nothing happens while no EventSystem is enabled.
// Clicks reach only objects a pointer could hit (active, under enabled Canvases, not behind a CanvasGroup that
// blocks raycasts). Pointer positions are the objects' world x/y.
using System.Collections.Generic;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    public static class HostUI
    {
        static GameObject hovered;
        internal static GameObject Hovered => hovered;

        static HostUI()
        {
            Host.Resetting += () => hovered = null;
        }

        // Presses and releases a pointer button over go (null: empty space, which drops the selection).
        // Returns false if there is no EventSystem or go cannot be hit.
        public static bool Click(GameObject go, PointerEventData.InputButton button = PointerEventData.InputButton.Left)
        {
            var es = EventSystem.current;
            if (es == null || (go != null && !UIEvents.Raycastable(go)))
                return false;
            var data = Press(es, go, button, out var pressed);
            Release(es, data, pressed, go);
            return true;
        }

        // A mouse drag over frames: presses the left button over from, moves the pointer to to in the next frame,
        // and releases it there in the frame after.
        public static bool Drag(GameObject from, GameObject to)
        {
            var es = EventSystem.current;
            if (es == null || from == null || !UIEvents.Raycastable(from))
                return false;
            if (to != null && !UIEvents.Raycastable(to))
                to = null;
            var data = Press(es, from, PointerEventData.InputButton.Left, out var pressed);
            Host.Frame();
            MovePointer(es, to);
            data.position = PositionOf(to, data.position);
            Host.Frame();
            Release(es, data, pressed, to);
            return true;
        }

        public static void Select(GameObject go)
        {
            var es = EventSystem.current;
            if (es != null)
                es.SetSelectedGameObject(go);
        }

        // Submit on the selected object (a Button clicks, a Toggle flips).
        public static void Submit()
        {
            var es = EventSystem.current;
            if (es != null)
                UIEvents.Execute<ISubmitHandler>(es.currentSelectedGameObject, h => h.OnSubmit(new BaseEventData(es)));
        }

        // A navigation move from the selected object, following its Selectable's navigation.
        public static void MoveSelection(MoveDirection direction)
        {
            var es = EventSystem.current;
            if (es != null)
                UIEvents.Execute<Selectable>(es.currentSelectedGameObject, s => s.Move(direction));
        }

        static PointerEventData Press(EventSystem es, GameObject go, PointerEventData.InputButton button, out GameObject pressed)
        {
            MovePointer(es, go);
            var position = PositionOf(go, Vector2.zero);
            var data = new PointerEventData(es) { button = button, position = position, pressPosition = position };
            if (UIEvents.Handler<ISelectHandler>(go) != es.currentSelectedGameObject)
                es.SetSelectedGameObject(null);
            pressed = UIEvents.ExecuteHierarchy<IPointerDownHandler>(go, h => h.OnPointerDown(data));
            if (pressed == null)
                pressed = UIEvents.Handler<IPointerClickHandler>(go);
            return data;
        }

        static void Release(EventSystem es, PointerEventData data, GameObject pressed, GameObject over)
        {
            UIEvents.Execute<IPointerUpHandler>(pressed, h => h.OnPointerUp(data));
            if (pressed != null && pressed == UIEvents.Handler<IPointerClickHandler>(over))
                UIEvents.Execute<IPointerClickHandler>(pressed, h => h.OnPointerClick(data));
        }

        static void MovePointer(EventSystem es, GameObject target)
        {
            if (hovered == target)
                return;
            var data = new PointerEventData(es) { position = PositionOf(target, Vector2.zero) };
            var oldChain = Chain(hovered);
            var newChain = Chain(target);
            hovered = target;
            foreach (var go in oldChain)
                if (!newChain.Contains(go))
                    UIEvents.Execute<IPointerExitHandler>(go, h => h.OnPointerExit(data));
            foreach (var go in newChain)
                if (!oldChain.Contains(go))
                    UIEvents.Execute<IPointerEnterHandler>(go, h => h.OnPointerEnter(data));
        }

        // go and its parents, go first.
        static List<GameObject> Chain(GameObject go)
        {
            var chain = new List<GameObject>();
            for (var t = go != null ? go.transform : null; t != null; t = t.parent)
                chain.Add(t.gameObject);
            return chain;
        }

        static Vector2 PositionOf(GameObject go, Vector2 fallback) => go != null ? (Vector2)go.transform.position : fallback;
    }
}
