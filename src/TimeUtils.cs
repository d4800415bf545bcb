using UnityEngine;

public static class TimeUtils
{
    /// <summary>
    /// Seconds of scaled time since t, where t was read from Time.time.
    /// </summary>
    public static float Since(float t)
    {
        return Time.time - t;
    }
}
