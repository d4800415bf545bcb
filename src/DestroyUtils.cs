using UnityEngine;

public static class DestroyUtils
{
    /// <summary>
    /// Outside play mode (level generation in the editor) the children are destroyed at once. In
    /// play mode they are switched off first, so lookups later in the same frame see only new ones.
    /// </summary>
    public static void DestroyChildren(this Transform t)
    {
        for (int i = t.childCount - 1; i >= 0; i--)
        {
            GameObject child = t.GetChild(i).gameObject;
            if (Application.isPlaying)
            {
                child.SetActive(false);
                Object.Destroy(child);
            }
            else
                Object.DestroyImmediate(child);
        }
    }
}
