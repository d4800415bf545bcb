using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Seeded random numbers (SplitMix64): the same seed always gives the same sequence, so level
/// layouts and rewards can be reproduced.
/// </summary>
public class XRandom
{
    private ulong state;

    public XRandom(int seed)
    {
        state = (ulong)seed;
    }

    /// <summary>
    /// Seeded from Unity's global random state, so the sequence differs between runs.
    /// </summary>
    public XRandom() : this(UnityEngine.Random.Range(int.MinValue, int.MaxValue))
    {
    }

    private ulong Next()
    {
        state += 0x9E3779B97F4A7C15UL;
        ulong z = state;
        z = (z ^ (z >> 30)) * 0xBF58476D1CE4E5B9UL;
        z = (z ^ (z >> 27)) * 0x94D049BB133111EBUL;
        return z ^ (z >> 31);
    }

    /// <summary>
    /// In [0, 1).
    /// </summary>
    public float Float()
    {
        return (Next() >> 40) / (float)(1 << 24);
    }

    /// <summary>
    /// In [0, int.MaxValue].
    /// </summary>
    public int Int()
    {
        return (int)(Next() >> 33);
    }

    /// <summary>
    /// Max is exclusive, so Range(0, 16) gives 0..15; an empty range gives min.
    /// </summary>
    public int Range(int min, int max)
    {
        if (max <= min)
            return min;
        return min + (int)(Next() % (ulong)((long)max - min));
    }

    public float Range(float min, float max)
    {
        return min + Float() * (max - min);
    }

    /// <summary>
    /// A uniform point in the unit disc on the XZ plane, with y = 0.
    /// </summary>
    public Vector3 Disc()
    {
        float angle = Float() * Mathf.PI * 2f;
        float radius = Mathf.Sqrt(Float());
        return new Vector3(Mathf.Cos(angle) * radius, 0f, Mathf.Sin(angle) * radius);
    }

    /// <summary>
    /// Throws on an empty list.
    /// </summary>
    public T Item<T>(IList<T> items)
    {
        return items[Range(0, items.Count)];
    }

    /// <summary>
    /// Picks among the items that pass the filter, or gives fallback when none do.
    /// </summary>
    public T Item<T>(IList<T> items, T fallback, ItemFilter<T> filter = null)
    {
        List<T> matches = Filter(items, filter);
        return matches.Count == 0 ? fallback : Item(matches);
    }

    public T Item<T>(IList<T> items, ItemFilter<T> filter)
    {
        return Item(items, default, filter);
    }

    /// <summary>
    /// Draws up to count distinct items without replacement, in random order; fewer when not
    /// enough items pass the filter.
    /// </summary>
    public List<T> ItemTake<T>(IList<T> items, int count, ItemFilter<T> filter = null)
    {
        List<T> pool = Filter(items, filter);
        int taken = Mathf.Min(count, pool.Count);
        for (int i = 0; i < taken; i++)
        {
            int j = Range(i, pool.Count);
            (pool[i], pool[j]) = (pool[j], pool[i]);
        }
        pool.RemoveRange(taken, pool.Count - taken);
        return pool;
    }

    /// <summary>
    /// Each item's chance is its weight over the sum of weights.
    /// </summary>
    public T ItemWeighted<T>(IList<T> items, ItemWeight<T> weight)
    {
        float total = 0f;
        foreach (T item in items)
        {
            total += weight(item);
        }

        float roll = Float() * total;
        foreach (T item in items)
        {
            roll -= weight(item);
            if (roll < 0f)
                return item;
        }
        return items[items.Count - 1];
    }

    private static List<T> Filter<T>(IList<T> items, ItemFilter<T> filter)
    {
        List<T> matches = new List<T>();
        foreach (T item in items)
        {
            if (filter == null || filter(item))
                matches.Add(item);
        }
        return matches;
    }
}
