// Stand-in for UnityEngine.Rect and RectInt (engine value types): position and size with the
// min/max/center accessors the game uses; RectInt's min/max setters keep the opposite edge fixed as
// Unity's do.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct Rect
    {
        public float x;
        public float y;
        public float width;
        public float height;

        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    }

    [Serializable]
    public struct RectInt
    {
        public int x;
        public int y;
        public int width;
        public int height;

        public int xMin {
            get => Math.Min(x, x + width);
            set { int oldMax = xMax; x = value; width = oldMax - x; }
        }
        public int yMin {
            get => Math.Min(y, y + height);
            set { int oldMax = yMax; y = value; height = oldMax - y; }
        }
        public int xMax {
            get => Math.Max(x, x + width);
            set => width = value - x;
        }
        public int yMax {
            get => Math.Max(y, y + height);
            set => height = value - y;
        }

        public Vector2Int min { set { xMin = value.x; yMin = value.y; } }
        public Vector2Int max { set { xMax = value.x; yMax = value.y; } }

        public Vector2 center => new Vector2(x + width / 2f, y + height / 2f);
    }
}
