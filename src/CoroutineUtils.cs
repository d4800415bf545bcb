using System;
using System.Collections;
using UnityEngine;

public static class CoroutineUtils
{
    /// <summary>
    /// Calls step once a frame with the elapsed seconds, starting at 0, and a last time with
    /// t = duration so lerps land on their end value. Returning true stops early, without the last
    /// call.
    /// </summary>
    public static IEnumerator DurationUpdate(float duration, Func<float, bool> step, bool unscaledTime = false)
    {
        float t = 0f;
        while (t < duration)
        {
            if (step(t))
                yield break;
            yield return null;
            t += unscaledTime ? Time.unscaledDeltaTime : Time.deltaTime;
        }
        step(duration);
    }

    /// <summary>
    /// Like DurationUpdate, but steps once per physics step.
    /// </summary>
    public static IEnumerator DurationFixedUpdate(float duration, Func<float, bool> step, bool unscaledTime = false)
    {
        float t = 0f;
        while (t < duration)
        {
            if (step(t))
                yield break;
            yield return new WaitForFixedUpdate();
            t += unscaledTime ? Time.fixedUnscaledDeltaTime : Time.fixedDeltaTime;
        }
        step(duration);
    }

    public static IEnumerator Duration(float duration, Func<float, bool> step, bool fixedUpdate)
    {
        return fixedUpdate ? DurationFixedUpdate(duration, step) : DurationUpdate(duration, step);
    }
}
