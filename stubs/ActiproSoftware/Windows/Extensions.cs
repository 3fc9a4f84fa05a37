// Stand-in for the collection extension methods of the editor controls library (ActiproSoftware.Windows.Extensions),
// written from its callers in 001 (MetadataConnectionInfoViewModel fills observable collections from a result list).
using System.Collections.Generic;

namespace ActiproSoftware.Windows.Extensions
{
    public static class CollectionExtensions
    {
        /// <summary>
        /// Adds each of the items, in order, to the collection; nothing when items is null.
        /// </summary>
        public static void AddRange<T>(this ICollection<T> collection, IEnumerable<T> items)
        {
            if (items == null)
            {
                return;
            }

            foreach (var item in items)
            {
                collection.Add(item);
            }
        }
    }
}
