// Stand-in for the Unity Input System: ReadOnlyArray<T>, a read-only view over an array.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine.InputSystem.Utilities
{
    public struct ReadOnlyArray<TValue> : IReadOnlyList<TValue>
    {
        readonly TValue[] array;

        public ReadOnlyArray(TValue[] array) { this.array = array ?? new TValue[0]; }

        public int Count => array.Length;
        public TValue this[int index] => array[index];
        public IEnumerator<TValue> GetEnumerator() => ((IEnumerable<TValue>)array).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
