using System.Text;
using UnityEngine;

public static class StringUtils
{
    public static string WithColor(this string s, Color color)
    {
        return $"<color=#{ColorUtility.ToHtmlStringRGBA(color)}>{s}</color>";
    }

    /// <summary>
    /// Size is relative to the current text, so 1.5 gives &lt;size=150%&gt;.
    /// </summary>
    public static string WithSize(this string s, float size)
    {
        return $"<size={Mathf.RoundToInt(size * 100f)}%>{s}</size>";
    }

    /// <summary>
    /// "NoMissingDependency" gives "no_missing_dependency"; a run of capitals stays one word, so
    /// "NoMaxHP" gives "no_max_hp".
    /// </summary>
    public static string ToSnakeCase(this string s)
    {
        StringBuilder result = new StringBuilder();
        for (int i = 0; i < s.Length; i++)
        {
            char c = s[i];
            if (i > 0 && char.IsUpper(c) && (!char.IsUpper(s[i - 1]) || (i + 1 < s.Length && char.IsLower(s[i + 1]))))
            {
                result.Append('_');
            }
            result.Append(char.ToLowerInvariant(c));
        }
        return result.ToString();
    }
}
