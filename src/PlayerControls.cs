/*
 * Reads the player's held inputs from the shared input action map on every property access. Spell
 * and SpellAction number the spell buttons 1 to 4. Update samples the mouse position only while
 * the default map is enabled, then disables that map whenever the pointer is over a UI object.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class PlayerControls : MonoBehaviour
{
    public bool MouseClick => IsHeld(Actions.Default.MouseClick);
    public Vector2 MousePosition { get; private set; }
    /// <summary>
    /// In single-stick mode, aiming follows the movement stick; otherwise it uses the separate aim
    /// stick.
    /// </summary>
    public Vector3 StickAim => Singleton<Settings>.Instance.ControllerMode.Value == ControllerMode.SingleStick ? Actions.Default.Movement.ReadValue<Vector2>().AsVector3() : Actions.Default.StickAim.ReadValue<Vector2>().AsVector3();
    public Vector3 Movement => Actions.Default.Movement.ReadValue<Vector2>().AsVector3();
    public bool Spell1 => IsHeld(Actions.Default.Spell1);
    public bool Spell2 => IsHeld(Actions.Default.Spell2);
    public bool Spell3 => IsHeld(Actions.Default.Spell3);
    public bool Spell4 => IsHeld(Actions.Default.Spell4);
    public bool Interact => IsHeld(Actions.Default.Interact);
    public bool MoveLock => IsHeld(Actions.Default.MoveLock);
    public PlayerInputActions Actions => Singleton<InputManager>.Instance.Actions;

    bool IsHeld(InputAction action) => action.IsPressed();

    /// <summary>
    /// Indices outside 1 to 4 read as not held, and SpellAction returns null for them.
    /// </summary>
    public bool Spell(int i) => i switch
    {
        1 => Spell1,
        2 => Spell2,
        3 => Spell3,
        4 => Spell4,
        _ => false
    };

    public InputAction SpellAction(int i) => i switch
    {
        1 => Actions.Default.Spell1,
        2 => Actions.Default.Spell2,
        3 => Actions.Default.Spell3,
        4 => Actions.Default.Spell4,
        _ => null
    };

    void Update()
    {
        if (Actions.Default.enabled)
        {
            MousePosition = Actions.Default.MousePosition.ReadValue<Vector2>();
        }

        var over = Singleton<UIManager>.Instance.IsPointerOverUIObject();

        if (Actions.Default.enabled & over)
        {
            Actions.Default.Disable();
            return;
        }

        if (!Actions.Default.enabled & over)
        {
            Actions.Default.Disable();
        }
    }
}
