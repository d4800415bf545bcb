/*
 * Looks up a per-level value: level -1 or an empty array gives default, and other levels are
 * clamped into range.
 */
using System;
using UnityEngine;

[Serializable]
public class RankStat<T>
{
    public T[] Values;

    public T GetValue(int level) => level == -1 || Values.Length == 0 ? default : Values[Mathf.Clamp(level, 0, Values.Length - 1)];
}
