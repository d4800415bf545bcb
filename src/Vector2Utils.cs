/*
 * Extension methods that map a 2D vector onto the XZ plane, reduce it to per-axis signs, and
 * rotate an integer vector a quarter turn.
 */
using UnityEngine;

public static class Vector2Utils 
{
    public static Vector3 AsVector3(this Vector2 v)
    {
        return new Vector3(v.x, 0, v.y);
    }

    public static Vector2Int GetDirection(this Vector2 v)
    {
        if (v.magnitude == 0) { return Vector2Int.zero; }
        // Each axis becomes its sign, e.g. (0.3, -2) gives (1, -1).
        return new Vector2Int(v.x < 0 ? -1 : v.x > 0 ? 1 : 0, v.y < 0 ? -1 : v.y > 0 ? 1 : 0);
    }

    public static Vector2Int Rotate90Degrees(this Vector2Int v, bool clockwise)
    {
        // Clockwise maps (x, y) to (y, -x), e.g. (1, 0) becomes (0, -1).
        if (clockwise) { return new Vector2Int(v.y, -v.x); }
        else { return new Vector2Int(-v.y, v.x); }
    }
}
