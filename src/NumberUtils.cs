using UnityEngine;

public static class NumberUtils
{
    /// <summary>
    /// 0.25 gives "25%".
    /// </summary>
    public static string AsPercent(this float v)
    {
        return Mathf.RoundToInt(v * 100f) + "%";
    }

    /// <summary>
    /// Below 10 keeps at most one decimal, so 0.5 gives "0.5" and 2 gives "2"; from 10 up it rounds
    /// to a whole number, so 12.6 gives "13".
    /// </summary>
    public static string ToDecimalIfSmall(float v)
    {
        if (Mathf.Abs(v) < 10f)
            return v.ToString("0.#");
        return Mathf.RoundToInt(v).ToString();
    }
}
