// Stand-in for the Unity engine: the immediate-mode GUI (GUI, GUILayout) and Gizmos. Calls are
// accepted and draw nothing; GUI.color, Gizmos.color and Gizmos.matrix keep their values, and no
// GUILayout button is ever clicked.
namespace UnityEngine
{
    public static class GUI
    {
        static GUI()
        {
            Host.Resetting += () => color = Color.white;
        }

        public static Color color { get; set; } = Color.white;

        public static void Label(Rect position, string text) { }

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

        public static void Label(string text, params GUILayoutOption[] options) { }

        public static bool Button(string text, params GUILayoutOption[] options) => false;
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
