using System.Collections;
using System.Collections.Generic;

namespace Engine.Models
{
    /// <summary>
    /// A list that tells when items are added or removed.
    /// </summary>
    public class ObservableList<T> : IEnumerable<T>
    {
        public delegate void ListChangedEventHandler(ObservableList<T> list);

        public event ListChangedEventHandler ListChangedEvent;

        private readonly List<T> _items = new List<T>();

        public int Count
        {
            get { return _items.Count; }
        }

        public void Add(T item)
        {
            _items.Add(item);
            FireListChangedEvent();
        }

        public bool Remove(T item)
        {
            bool removed = _items.Remove(item);
            if (removed)
            {
                FireListChangedEvent();
            }
            return removed;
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

        private void FireListChangedEvent()
        {
            if (ListChangedEvent != null)
            {
                ListChangedEvent(this);
            }
        }
    }
}
