/*
 * Wraps a List<T>, so items keep the order they were added in, duplicates are allowed, and
 * enumerating walks the inner list directly.
 */
using System.Collections;
using System.Collections.Generic;

namespace Engine.Models
{
    /// <summary>
    /// A list of items that can be added, removed and walked.
    /// </summary>
    public class ObservableList<T> : IEnumerable<T>
    {
        private readonly List<T> _items = new List<T>();

        public int Count
        {
            get { return _items.Count; }
        }

        public void Add(T item)
        {
            _items.Add(item);
        }

        /// <summary>
        /// Removes only the first item equal to the given one and returns false when there is none.
        /// </summary>
        public bool Remove(T item)
        {
            return _items.Remove(item);
        }

        public bool Contains(T item)
        {
            return _items.Contains(item);
        }

        public IEnumerator<T> GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
