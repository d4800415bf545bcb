/*
 * Plain holder of a grid position and a direction as integer vectors.
 */
using UnityEngine;

class Cursor
{
    public Vector2Int Position;
    public Vector2Int Direction;
}
