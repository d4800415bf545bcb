using System;
using System.Collections;
using System.Collections.Generic;

namespace TELDAVIK.Data
{
    /// <summary>
    /// A list that raises ItemAdded and ItemRemoved when items go in or out.
    /// </summary>
    public class ObservableList<T> : IEnumerable<T>
    {
        private readonly List<T> items = new List<T>();

        public event Action<ObservableList<T>, T> ItemAdded;

        public event Action<ObservableList<T>, T> ItemRemoved;

        public int Count => items.Count;

        public T this[int index] => items[index];

        public void Add(T item)
        {
            items.Add(item);
            ItemAdded?.Invoke(this, item);
        }

        /// <summary>
        /// ItemRemoved is raised only when the item was in the list.
        /// </summary>
        public bool Remove(T item)
        {
            if (!items.Remove(item))
                return false;
            ItemRemoved?.Invoke(this, item);
            return true;
        }

        public T Find(Predicate<T> match)
        {
            return items.Find(match);
        }

        public T[] ToArray()
        {
            return items.ToArray();
        }

        public IEnumerator<T> GetEnumerator()
        {
            return items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
