using System;
using UnityEngine;

/// <summary>
/// An int kept within 0..MaxValue (only 0 and up when HasMax is off).
/// </summary>
[Serializable]
public class ModifiableInt
{
    [SerializeField]
    private int amount;

    public int MaxValue = int.MaxValue;

    public bool HasMax = true;

    public int Amount => amount;

    /// <summary>
    /// Gets the delta actually applied after clamping.
    /// </summary>
    public event Action<ModifiableInt, int> Modified;

    /// <summary>
    /// Gets the requested delta before clamping, so gains past the cap are still seen.
    /// </summary>
    public event Action<ModifiableInt, int> ModifiedNotBounded;

    public void Modify(int delta)
    {
        ModifiedNotBounded?.Invoke(this, delta);
        int previous = amount;
        amount = HasMax ? Mathf.Clamp(amount + delta, 0, MaxValue) : Mathf.Max(amount + delta, 0);
        Modified?.Invoke(this, amount - previous);
    }

    public void Set(int value)
    {
        Modify(value - amount);
    }
}
