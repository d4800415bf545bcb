using UnityEngine;

public static class Vector2IntUtils
{
    public static readonly Vector2Int[] Directions4 = new[]
    {
        Vector2Int.up, Vector2Int.down, Vector2Int.left, Vector2Int.right
    };

    public static readonly Vector2Int[] Directions8 = new[]
    {
        Vector2Int.up, Vector2Int.down, Vector2Int.left, Vector2Int.right,
        new Vector2Int(1, 1), new Vector2Int(1, -1), new Vector2Int(-1, 1), new Vector2Int(-1, -1)
    };

    public static Vector3 AsVector3(this Vector2Int v)
    {
        // Grid x and y map onto world x and z, so (2, 3) becomes (2, 0, 3).
        return new Vector3(v.x, 0, v.y);
    }
}
