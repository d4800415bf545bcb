// Stand-in for the Unity Input System: the UI input module type. It carries no behaviour; the UI
// stand-in's EventSystem takes clicks and selection from the host directly.
using UnityEngine.EventSystems;

namespace UnityEngine.InputSystem.UI
{
    public class InputSystemUIInputModule : BaseInputModule { }
}
