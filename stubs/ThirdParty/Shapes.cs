// Stand-in for the Shapes drawing package: the immediate-mode text call is accepted and draws nothing.
using UnityEngine;

namespace Shapes
{
    public enum TextAlign { Center }

    public static class Draw
    {
        public static void Text(Vector3 pos, Vector3 normal, string content, TextAlign align, float fontSize) { }
    }
}
