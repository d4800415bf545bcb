/*
 * Keeps a serialized base value and an ordered list of modifiers, each receiving the previous
 * one's result, and caches the folded result. Changes through BaseValue, AddModifier and
 * RemoveModifier recompute at once and raise Modified. The cache flag is not serialized, so a
 * loaded stat computes on its first read.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A base value folded through its modifiers in the order they were added.
/// </summary>
[Serializable]
public class StackStat<T>
{
    [SerializeField]
    private T baseValue;

    [NonSerialized]
    private List<IStatModifier<T>> modifiers;

    [NonSerialized]
    private T value;

    [NonSerialized]
    private bool computed;

    public event Action<StackStat<T>> Modified;

    public T BaseValue
    {
        get => baseValue;
        set
        {
            baseValue = value;
            UpdateValue();
        }
    }

    /// <summary>
    /// Edits made straight to this list leave Value stale until UpdateValue runs.
    /// </summary>
    public List<IStatModifier<T>> Modifiers => modifiers ??= new List<IStatModifier<T>>();

    /// <summary>
    /// Computed on first read and cached until the next UpdateValue.
    /// </summary>
    public T Value
    {
        get
        {
            if (!computed)
            {
                value = ApplyModifiers(GetBaseValue());
                computed = true;
            }
            return value;
        }
    }

    public void AddModifier(IStatModifier<T> modifier)
    {
        Modifiers.Add(modifier);
        UpdateValue();
    }

    public void RemoveModifier(IStatModifier<T> modifier)
    {
        Modifiers.Remove(modifier);
        UpdateValue();
    }

    public void UpdateValue()
    {
        value = ApplyModifiers(GetBaseValue());
        computed = true;
        Modified?.Invoke(this);
    }

    protected virtual T GetBaseValue()
    {
        return baseValue;
    }

    protected T ApplyModifiers(T stat)
    {
        foreach (var modifier in Modifiers)
        {
            // Order matters: with base 1, adding 2 then tripling gives 9, while tripling then
            // adding 2 gives 5.
            stat = modifier.ModifyStat(stat);
        }
        return stat;
    }
}
