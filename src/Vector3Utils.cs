/*
 * Extension methods that flatten vectors onto the XZ plane, cap their length, and test whether a
 * point lies within a distance band around a center.
 */
using UnityEngine;

public static class Vector3Utils 
{
    public static Vector3 FlatY(this Vector3 v) 
    {
        return new Vector3(v.x, 0, v.z);
    }

    public static Vector3 Cap(this Vector3 v, float length)
    {
        // Keeps direction but shortens, e.g. (3, 4, 0) capped at 2.5 gives (1.5, 2, 0).
        if (v.magnitude > length) { return v.normalized * length; }
        else                      { return v; }
    }

    public static Vector2 ToUV(this Vector3 v)
    {
        return new Vector2(v.x, v.z);
    }

    public static bool WithinDonutDistance(this Vector3 center, Vector3 other, float minDistance, float maxDistance)
    {
        float distance = Vector3.Distance(center, other);
        // Both bounds are inclusive.
        return distance >= minDistance && distance <= maxDistance;
    }
}
