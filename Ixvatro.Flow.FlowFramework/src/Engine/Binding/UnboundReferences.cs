using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Ixvatro.Flow.FlowFramework.Files;
using Ixvatro.Flow.FlowFramework.Model;

namespace Ixvatro.Flow.FlowFramework.Engine.Binding
{
    /// <summary>
    /// The references read by the parser that are not bound yet, kept per file. ResolveAll binds
    /// them against a symbol table; whatever stays here after that could not be resolved.
    /// </summary>
    public class UnboundReferences : IEnumerable<BindingItem>
    {
        private readonly object _lockObject = new object();
        private readonly Dictionary<BimlFile, HashSet<BindingItem>> _itemsByFile = new Dictionary<BimlFile, HashSet<BindingItem>>();
        private readonly HashSet<BindingItem> _itemsWithoutFile = new HashSet<BindingItem>();

        public int Count
        {
            get
            {
                lock (_lockObject)
                {
                    return _itemsWithoutFile.Count + _itemsByFile.Values.Sum(items => items.Count);
                }
            }
        }

        public void Add(BindingItem bindingItem)
        {
            lock (_lockObject)
            {
                GetFileSet(bindingItem.BimlFile, true).Add(bindingItem);
            }
        }

        public bool Remove(BindingItem bindingItem)
        {
            lock (_lockObject)
            {
                HashSet<BindingItem> items = GetFileSet(bindingItem.BimlFile, false);
                if (items != null && items.Remove(bindingItem))
                {
                    return true;
                }

                // The item's file may have been changed after it was added.
                return _itemsWithoutFile.Remove(bindingItem) || _itemsByFile.Values.Any(set => set.Remove(bindingItem));
            }
        }

        public List<BindingItem> ToList()
        {
            lock (_lockObject)
            {
                return _itemsWithoutFile.Concat(_itemsByFile.Values.SelectMany(items => items)).ToList();
            }
        }

        /// <summary>
        /// The pending references held by the given item.
        /// </summary>
        public HashSet<BindingItem> this[IFrameworkItem parentItem]
        {
            get { return new HashSet<BindingItem>(ToList().Where(item => item.ParentItem == parentItem)); }
        }

        /// <summary>
        /// The pending references of one file. Setting it replaces all of that file's references
        /// with the given ones.
        /// </summary>
        public UnboundReferences this[BimlFile bimlFile]
        {
            get
            {
                var result = new UnboundReferences();
                lock (_lockObject)
                {
                    HashSet<BindingItem> items = GetFileSet(bimlFile, false);
                    if (items != null)
                    {
                        foreach (BindingItem item in items)
                        {
                            result.GetFileSet(bimlFile, true).Add(item);
                        }
                    }
                }

                return result;
            }
            set
            {
                List<BindingItem> newItems = value == null ? new List<BindingItem>() : value.ToList();
                lock (_lockObject)
                {
                    HashSet<BindingItem> items = GetFileSet(bimlFile, true);
                    items.Clear();
                    foreach (BindingItem item in newItems)
                    {
                        // A reference of another file (one a merge unbound there) stays that file's.
                        (item.BimlFile != null && item.BimlFile != bimlFile ? GetFileSet(item.BimlFile, true) : items).Add(item);
                    }
                }
            }
        }

        public void ResolveAll(SymbolTable symbolTable)
        {
            Resolve(symbolTable, ToList());
        }

        /// <summary>
        /// Binds only the pending references of the given file.
        /// </summary>
        public void ResolveAll(SymbolTable symbolTable, BimlFile bimlFile)
        {
            List<BindingItem> items;
            lock (_lockObject)
            {
                HashSet<BindingItem> fileItems = GetFileSet(bimlFile, false);
                items = fileItems == null ? new List<BindingItem>() : fileItems.ToList();
            }

            Resolve(symbolTable, items);
        }

        /// <summary>
        /// Drops the file's references that no longer stand for its markup: those whose item has
        /// left the file and those whose XML was replaced by a newer document.
        /// </summary>
        public void ScrubResolved(BimlFile bimlFile)
        {
            lock (_lockObject)
            {
                HashSet<BindingItem> items = GetFileSet(bimlFile, false);
                if (items != null)
                {
                    items.RemoveWhere(item => (item.ParentItem != null && item.ParentItem.BimlFile != bimlFile)
                        || (item.XObject != null && bimlFile != null && bimlFile.XDocument != null && item.XObject.Document != bimlFile.XDocument));
                }
            }
        }

        public IEnumerator<BindingItem> GetEnumerator()
        {
            return ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Binds in priority order, highest first, and repeats while any reference binds, since a
        /// bound reference can bring the name another one looks for into scope.
        /// </summary>
        private void Resolve(SymbolTable symbolTable, List<BindingItem> items)
        {
            if (symbolTable == null)
            {
                return;
            }

            var pending = items.OrderByDescending(item => item.Priority).ToList();
            bool anyBound = true;
            while (anyBound && pending.Count > 0)
            {
                anyBound = false;
                foreach (BindingItem item in pending.ToList())
                {
                    if (item.Bind(symbolTable))
                    {
                        Remove(item);
                        pending.Remove(item);
                        anyBound = true;
                    }
                }
            }
        }

        private HashSet<BindingItem> GetFileSet(BimlFile bimlFile, bool create)
        {
            if (bimlFile == null)
            {
                return _itemsWithoutFile;
            }

            HashSet<BindingItem> items;
            if (!_itemsByFile.TryGetValue(bimlFile, out items) && create)
            {
                items = new HashSet<BindingItem>();
                _itemsByFile.Add(bimlFile, items);
            }

            return items;
        }
    }
}
