// Stand-in for the Unity engine: the immediate-mode GUI (GUI, GUILayout) and Gizmos. Calls are
// accepted and draw nothing; GUI.color, Gizmos.color and Gizmos.matrix keep their values. The texts of
// the labels and buttons drawn in the current frame are kept for the host, and a GUILayout button
// reports a click only when the host clicked its text (HostClick). Layout and positions are not computed.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class GUI
    {
        static readonly List<string> drawn = new List<string>();
        static readonly List<string> clicks = new List<string>();

        static GUI()
        {
            Host.Resetting += () => { color = Color.white; drawn.Clear(); clicks.Clear(); };
            Host.FrameStarting += drawn.Clear;
        }

        /// <summary>Host side: the texts of the labels and buttons drawn in this frame, in drawing order.</summary>
        public static IReadOnlyList<string> HostDrawn => drawn;

        /// <summary>Host side: the next GUILayout button drawn with this text reports a click.</summary>
        public static void HostClick(string text) => clicks.Add(text);

        internal static bool Draw(string text, bool button)
        {
            drawn.Add(text);
            return button && clicks.Remove(text);
        }

        public static Color color { get; set; } = Color.white;

        public static void Label(Rect position, string text) => Draw(text, false);

        public static void DrawTexture(Rect position, Texture image) { }

        public static void DrawTextureWithTexCoords(Rect position, Texture image, Rect texCoords) { }
    }

    public sealed class GUILayoutOption
    {
        internal GUILayoutOption() { }
    }

    public static class GUILayout
    {
        public static GUILayoutOption Width(float width) => new GUILayoutOption();

        public static void BeginHorizontal(params GUILayoutOption[] options) { }

        public static void EndHorizontal() { }

        public static void BeginVertical(params GUILayoutOption[] options) { }

        public static void EndVertical() { }

        public static void Space(float pixels) { }

        public static void Label(string text, params GUILayoutOption[] options) => GUI.Draw(text, false);

        public static bool Button(string text, params GUILayoutOption[] options) => GUI.Draw(text, true);
    }

    public static class Gizmos
    {
        static Gizmos()
        {
            Host.Resetting += () => { color = Color.white; matrix = Matrix4x4.identity; };
        }

        public static Color color { get; set; } = Color.white;

        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;

        public static void DrawLine(Vector3 from, Vector3 to) { }

        public static void DrawCube(Vector3 center, Vector3 size) { }

        public static void DrawWireCube(Vector3 center, Vector3 size) { }

        public static void DrawSphere(Vector3 center, float radius) { }

        public static void DrawWireSphere(Vector3 center, float radius) { }
    }
}
