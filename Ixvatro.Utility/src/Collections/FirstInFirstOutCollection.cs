/*
 * A queue that also records added items in a hash set, so FastContains answers without scanning
 * the queue. Add and Remove update both the queue and the set, and the interface Clear empties
 * both.
 */
using System.Collections.Generic;

namespace Ixvatro.Utility.Collections
{
    public class FirstInFirstOutCollection<T> : Queue<T>, IOneInOneOutCollection<T>
    {
        private HashSet<T> _lookupCache;

        public FirstInFirstOutCollection()
        {
            _lookupCache = new HashSet<T>();
        }

        public new void Add(T item)
        {
            Enqueue(item);
            _lookupCache.Add(item);
        }

        public void AddRange(IEnumerable<T> items)
        {
            foreach (T item in items)
            {
                Add(item);
            }
        }

        /// <summary>
        /// The lookup uses the default equality comparer for T.
        /// </summary>
        public bool FastContains(T item)
        {
            return _lookupCache.Contains(item);
        }

        public new T Remove()
        {
            var item = Dequeue();
            _lookupCache.Remove(item);

            return item;
        }

        T IOneInOneOutCollection<T>.Peek()
        {
            return Peek();
        }

        void IOneInOneOutCollection<T>.Clear()
        {
            Clear();
            _lookupCache.Clear();
        }
    }
}
