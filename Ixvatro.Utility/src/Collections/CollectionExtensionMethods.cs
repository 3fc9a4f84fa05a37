/*
 * In-place list helpers: Move relocates one element, and Sync makes a list hold exactly the
 * target's items by removing extras and inserting missing ones at their target index.
 */
using System.Collections.Generic;
using System.Linq;

namespace Ixvatro.Utility.Collections
{
    public static class CollectionExtensionMethods
    {
        public static void Move<T>(this IList<T> list, int oldIndex, int newIndex)
        {
            T item = list[oldIndex];
            list.RemoveAt(oldIndex);

            if (newIndex > oldIndex)
            {
                // Removal shifted later items left, so [a,b,c,d] with Move(0,2) inserts at 1 and
                // gives [b,a,c,d].
                newIndex--;
            }
            list.Insert(newIndex, item);
        }

        public static void Sync<T>(this IList<T> list, IEnumerable<T> target)
        {
            // ToList copies the items to remove first, so the list is not changed while Where is
            // still enumerating it.
            foreach (T item in list.Where(i => !target.Contains(i)).ToList())
            {
                list.Remove(item);
            }

            int index = 0;

            foreach (T item in target)
            {
                if (!list.Contains(item))
                {
                    list.Insert(index, item);
                }

                index++;
            }
        }
    }
}
