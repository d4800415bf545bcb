using UnityEngine;

public static class DestroyUtils
{
    /// <summary>
    /// Outside play mode (level generation in the editor) the children are destroyed at once.
    /// </summary>
    public static void DestroyChildren(this Transform t)
    {
        for (int i = t.childCount - 1; i >= 0; i--)
        {
            GameObject child = t.GetChild(i).gameObject;
            if (Application.isPlaying)
                Object.Destroy(child);
            else
                Object.DestroyImmediate(child);
        }
    }
}
