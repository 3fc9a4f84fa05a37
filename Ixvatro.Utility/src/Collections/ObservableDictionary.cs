/*
 * Wraps a private Dictionary and forwards every read to it. Each write path (Add, the indexer
 * setter, Remove and Clear) changes the inner dictionary first and only then calls
 * OnCollectionChanged. That method raises CollectionChanged with the event it was given, then
 * PropertyChanged for "Count". A change is therefore already visible when listeners run. A failed
 * or no-op change (duplicate add, absent key, empty clear) raises nothing.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;

namespace Ixvatro.Utility.Collections
{
    /// <summary>
    /// A dictionary that raises CollectionChanged with KeyValuePair items: Add for a new key, Remove
    /// for a removed one, and Replace (new pair, old pair) when the indexer changes the value of a
    /// present key.
    /// </summary>
    public class ObservableDictionary<TKey, TValue> : IDictionary<TKey, TValue>, INotifyCollectionChanged, INotifyPropertyChanged
    {
        /// <summary>
        /// Holds every pair. Key equality, enumeration order and exceptions are those of Dictionary
        /// with its default comparer.
        /// </summary>
        private readonly Dictionary<TKey, TValue> _dictionary = new Dictionary<TKey, TValue>();

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public event PropertyChangedEventHandler PropertyChanged;

        public TValue this[TKey key]
        {
            get
            {
                // A missing key throws from Dictionary; only TryGetValue and ContainsKey test for
                // presence without throwing.
                return _dictionary[key];
            }
            set
            {
                TValue oldValue;
                // A present key is overwritten in place and reported as Replace: setting d["a"] =
                // 2 when "a" held 1 raises Replace with new ("a", 2) and old ("a", 1).
                if (_dictionary.TryGetValue(key, out oldValue))
                {
                    _dictionary[key] = value;
                    OnCollectionChanged(new NotifyCollectionChangedEventArgs(
                        NotifyCollectionChangedAction.Replace,
                        new KeyValuePair<TKey, TValue>(key, value),
                        new KeyValuePair<TKey, TValue>(key, oldValue)));
                }
                else
                {
                    // An absent key goes through Add, so it is reported as Add, not Replace.
                    Add(key, value);
                }
            }
        }

        public ICollection<TKey> Keys
        {
            // Returns the inner dictionary's live key view, which later changes show through
            // without an event of its own.
            get { return _dictionary.Keys; }
        }

        public ICollection<TValue> Values
        {
            get { return _dictionary.Values; }
        }

        public int Count
        {
            get { return _dictionary.Count; }
        }

        bool ICollection<KeyValuePair<TKey, TValue>>.IsReadOnly
        {
            get { return false; }
        }

        public void Add(TKey key, TValue value)
        {
            // Dictionary.Add throws on a duplicate key before the event line is reached, so
            // listeners never hear of a failed add.
            _dictionary.Add(key, value);
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, new KeyValuePair<TKey, TValue>(key, value)));
        }

        void ICollection<KeyValuePair<TKey, TValue>>.Add(KeyValuePair<TKey, TValue> item)
        {
            Add(item.Key, item.Value);
        }

        public bool Remove(TKey key)
        {
            TValue value;
            // The value is fetched before removal because the Remove event carries the whole pair;
            // an absent key returns false and raises nothing.
            if (!_dictionary.TryGetValue(key, out value))
            {
                return false;
            }

            _dictionary.Remove(key);
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, new KeyValuePair<TKey, TValue>(key, value)));
            return true;
        }

        bool ICollection<KeyValuePair<TKey, TValue>>.Remove(KeyValuePair<TKey, TValue> item)
        {
            // Removes only when both key and value match: a pair with the right key but another
            // value leaves the dictionary unchanged and returns false.
            return ((ICollection<KeyValuePair<TKey, TValue>>)_dictionary).Contains(item) && Remove(item.Key);
        }

        /// <summary>
        /// Raises one Remove with all the pairs, so listeners see what left.
        /// </summary>
        public void Clear()
        {
            // Clearing an empty dictionary raises no event.
            if (_dictionary.Count == 0)
            {
                return;
            }

            // Pairs are copied first because the event needs them after the inner dictionary has
            // been emptied.
            var removedItems = new List<KeyValuePair<TKey, TValue>>(_dictionary);
            _dictionary.Clear();
            // The IList cast selects the constructor that takes a list of changed items.
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, (IList)removedItems));
        }

        public bool ContainsKey(TKey key)
        {
            return _dictionary.ContainsKey(key);
        }

        public bool TryGetValue(TKey key, out TValue value)
        {
            return _dictionary.TryGetValue(key, out value);
        }

        bool ICollection<KeyValuePair<TKey, TValue>>.Contains(KeyValuePair<TKey, TValue> item)
        {
            return ((ICollection<KeyValuePair<TKey, TValue>>)_dictionary).Contains(item);
        }

        void ICollection<KeyValuePair<TKey, TValue>>.CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex)
        {
            ((ICollection<KeyValuePair<TKey, TValue>>)_dictionary).CopyTo(array, arrayIndex);
        }

        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        {
            return _dictionary.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        protected virtual void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            // Count is announced after every change, including a Replace that leaves it unchanged.
            CollectionChanged?.Invoke(this, e);
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Count"));
        }
    }
}
