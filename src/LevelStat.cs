using System;
using UnityEngine;

/// <summary>
/// A stack stat whose base comes from a per-level table; level 0 is the first entry and an empty
/// table falls back to BaseValue.
/// </summary>
[Serializable]
public class LevelStat<T> : StackStat<T>
{
    public T[] Values = new T[0];

    public bool Visible = true;

    [SerializeField]
    private int level;

    /// <summary>
    /// Clamped to 0..MaxLevel; setting it recomputes Value.
    /// </summary>
    public int Level
    {
        get => level;
        set
        {
            level = Mathf.Clamp(value, 0, MaxLevel);
            UpdateValue();
        }
    }

    public int MaxLevel => Mathf.Max(0, Values.Length - 1);

    /// <summary>
    /// The value at any level with the current modifiers; levels past the table repeat the last
    /// entry.
    /// </summary>
    public T GetLevelValue(int level)
    {
        return ApplyModifiers(GetTableValue(level));
    }

    public virtual string FormatValue(T value)
    {
        return value.ToString();
    }

    public string FormatLevelValue(int level)
    {
        return FormatValue(GetLevelValue(level));
    }

    protected override T GetBaseValue()
    {
        return GetTableValue(level);
    }

    private T GetTableValue(int level)
    {
        return Values.Length == 0 ? BaseValue : Values[Mathf.Clamp(level, 0, Values.Length - 1)];
    }
}
