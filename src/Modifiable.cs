using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A saved setting that raises Modified when its value changes.
/// </summary>
[Serializable]
public class Modifiable<T>
{
    [SerializeField]
    private T value;

    public event Action<T> Modified;

    public T Value
    {
        get => value;
        set
        {
            if (EqualityComparer<T>.Default.Equals(this.value, value))
                return;
            this.value = value;
            Modified?.Invoke(value);
        }
    }

    /// <summary>
    /// Raises Modified with the current value, e.g. after the field was overwritten from JSON.
    /// </summary>
    public void OnModified()
    {
        Modified?.Invoke(value);
    }
}
