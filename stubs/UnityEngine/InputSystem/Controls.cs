// Stand-in for the Unity Input System: control types. Buttons and keys hold a 0..1 value, sticks and
// the pointer position a Vector2. The host drives them through HostPress/HostRelease/HostSet; values
// and this-frame edges are latched when a frame starts (see InputSystem).
namespace UnityEngine.InputSystem.Controls
{
    public class AxisControl : InputControl { }

    public class ButtonControl : AxisControl
    {
        public bool wasPressedThisFrame => pressedThisFrame;

        public void HostPress() => HostSet(new Vector2(1f, 0f));
        public void HostRelease() => HostSet(Vector2.zero);
    }

    public class KeyControl : ButtonControl { }

    /// <summary>Pressed while any key is; set by the keyboard, not by the host.</summary>
    public class AnyKeyControl : ButtonControl { }

    public class Vector2Control : InputControl { }

    public class StickControl : Vector2Control { }
}
