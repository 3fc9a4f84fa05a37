using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace Ixvatro.Utility.Collections
{
    /// <summary>
    /// A set that raises CollectionChanged for every item added or removed. Adding an item already
    /// present changes nothing and raises nothing. Clear raises one Remove with all the items, so
    /// listeners see what left.
    /// </summary>
    public class ObservableHashSet<T> : ICollection<T>, INotifyCollectionChanged, INotifyPropertyChanged
    {
        private readonly HashSet<T> _items = new HashSet<T>();

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public event PropertyChangedEventHandler PropertyChanged;

        public int Count
        {
            get { return _items.Count; }
        }

        bool ICollection<T>.IsReadOnly
        {
            get { return false; }
        }

        public bool Add(T item)
        {
            if (!_items.Add(item))
            {
                return false;
            }

            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item));
            return true;
        }

        void ICollection<T>.Add(T item)
        {
            Add(item);
        }

        public bool Remove(T item)
        {
            if (!_items.Remove(item))
            {
                return false;
            }

            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, item));
            return true;
        }

        public void Clear()
        {
            if (_items.Count == 0)
            {
                return;
            }

            var removedItems = _items.ToList();
            _items.Clear();
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, (IList)removedItems));
        }

        /// <summary>
        /// Adds each item not yet present, raising one Add per item.
        /// </summary>
        public void UnionWith(IEnumerable<T> other)
        {
            foreach (var item in other.ToList())
            {
                Add(item);
            }
        }

        /// <summary>
        /// Removes each item present, raising one Remove per item.
        /// </summary>
        public void ExceptWith(IEnumerable<T> other)
        {
            foreach (var item in other.ToList())
            {
                Remove(item);
            }
        }

        public bool Contains(T item)
        {
            return _items.Contains(item);
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            _items.CopyTo(array, arrayIndex);
        }

        public IEnumerator<T> GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        protected virtual void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            CollectionChanged?.Invoke(this, e);
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Count"));
        }
    }
}
