using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Utility.Collections;

namespace Ixvatro.Flow.FlowFramework.Utility
{
    /// <summary>
    /// A live view of a collection that shows only the items whose file sits at or below Tier,
    /// like TierFilteredSymbolTable does for symbols.
    /// </summary>
    public class TierFilteredVulcanCollection<T> : IEnumerable<T> where T : IFrameworkItem
    {
        private readonly VulcanCollection<T> _collection;

        /// <summary>
        /// Gets or sets the tier of this view.
        /// </summary>
        public int Tier { get; set; }

        public TierFilteredVulcanCollection(VulcanCollection<T> collection)
        {
            _collection = collection;
        }

        public int Count
        {
            get { return this.Count(); }
        }

        public T this[int index]
        {
            get { return this.ElementAt(index); }
        }

        public IEnumerator<T> GetEnumerator()
        {
            return (from item in _collection
                    where item.BimlFile != null && item.BimlFile.Tier <= Tier
                    select item).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
