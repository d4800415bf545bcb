// Stand-in for the Unity engine: the inspector and component attributes. They only mark code;
// SerializeField is read by Instantiate and JsonUtility.
using System;

namespace UnityEngine
{
    public class PropertyAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
    /// <summary>
    /// Neither the header text nor the range bounds are kept here, unlike Unity, whose
    /// HeaderAttribute keeps header and RangeAttribute keeps min and max as public fields.
    /// </summary>
    public sealed class HeaderAttribute : PropertyAttribute { public HeaderAttribute(string header) { } }
    public sealed class RangeAttribute : PropertyAttribute { public RangeAttribute(float min, float max) { } }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)] public sealed class RequireComponent : Attribute { public RequireComponent(Type type) { } }
    [AttributeUsage(AttributeTargets.Method)] public sealed class ContextMenu : Attribute { public ContextMenu(string itemName) { } }
    [AttributeUsage(AttributeTargets.Class)] public sealed class CreateAssetMenuAttribute : Attribute { public string fileName { get; set; } }
    [AttributeUsage(AttributeTargets.Class)] public sealed class AddComponentMenu : Attribute { public AddComponentMenu(string menuName) { } }
    [AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteAlways : Attribute { }
}

namespace UnityEngine.Serialization { internal static class Namespace { } }
namespace UnityEngine.Assertions { internal static class Namespace { } }
namespace UnityEngine.Jobs { internal static class Namespace { } }
namespace UnityEngine.Profiling { internal static class Namespace { } }
namespace UnityEngine.XR { internal static class Namespace { } }
namespace UnityEngine.SocialPlatforms { internal static class Namespace { } }
namespace UnityEngine.Rendering.VirtualTexturing { internal static class Namespace { } }
