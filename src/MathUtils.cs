using UnityEngine;

public static class MathUtils
{
    /// <summary>
    /// Rises along a quarter sine from 0 and stays at 1 once x reaches 1 / k, e.g. with k = 3 any x
    /// from 0.33 up gives 1.
    /// </summary>
    public static float SinShelf(float x, float k)
    {
        return Mathf.Sin(Mathf.Clamp01(x * k) * Mathf.PI * 0.5f);
    }
}
