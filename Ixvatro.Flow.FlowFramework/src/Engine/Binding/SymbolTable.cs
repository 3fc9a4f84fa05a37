using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Ixvatro.Flow.FlowFramework.Model;

namespace Ixvatro.Flow.FlowFramework.Engine.Binding
{
    /// <summary>
    /// The referenceable items of one tree, indexed by scoped name. References are resolved
    /// against it, searching outward from the scope of the item that holds the reference.
    /// </summary>
    public class SymbolTable : IEnumerable<IReferenceableItem>
    {
        private readonly object _lockObject = new object();
        private readonly Dictionary<string, List<IReferenceableItem>> _itemsByScopedName = new Dictionary<string, List<IReferenceableItem>>(StringComparer.Ordinal);
        private readonly Dictionary<IReferenceableItem, string> _scopedNamesByItem = new Dictionary<IReferenceableItem, string>();

        public IFrameworkItem RootItem { get; private set; }

        public SymbolTable(IFrameworkItem rootItem)
        {
            RootItem = rootItem;
        }

        public int Count
        {
            get { lock (_lockObject) { return _scopedNamesByItem.Count; } }
        }

        public void Add(IReferenceableItem item)
        {
            if (item == null)
            {
                return;
            }

            lock (_lockObject)
            {
                if (_scopedNamesByItem.ContainsKey(item))
                {
                    RemoveFromIndex(item);
                }

                AddToIndex(item);
            }
        }

        public bool Remove(IReferenceableItem item)
        {
            if (item == null)
            {
                return false;
            }

            lock (_lockObject)
            {
                return RemoveFromIndex(item);
            }
        }

        /// <summary>
        /// Moves an item that is in the table to the index entry of its current scoped name.
        /// </summary>
        public void NotifyScopedNameChanged(IReferenceableItem item)
        {
            lock (_lockObject)
            {
                if (item != null && RemoveFromIndex(item))
                {
                    AddToIndex(item);
                }
            }
        }

        /// <summary>
        /// A new item label comes with a new scoped name of the item or one of its scopes, so the
        /// item is indexed again.
        /// </summary>
        public void NotifyItemLabelChanged(IReferenceableItem item)
        {
            NotifyScopedNameChanged(item);
        }

        /// <summary>
        /// Every item defined under the scoped name.
        /// </summary>
        public IEnumerable<IReferenceableItem> this[string scopedName]
        {
            get
            {
                lock (_lockObject)
                {
                    List<IReferenceableItem> items;
                    return scopedName != null && _itemsByScopedName.TryGetValue(scopedName, out items) ? items.ToList() : new List<IReferenceableItem>();
                }
            }
        }

        /// <summary>
        /// The first item under the scoped name whose type is or derives from the given type, or null.
        /// </summary>
        public IReferenceableItem this[Type type, string scopedName]
        {
            get { return this[scopedName].FirstOrDefault(item => type.IsInstanceOfType(item)); }
        }

        /// <summary>
        /// Every item whose type is or derives from the given type.
        /// </summary>
        public IEnumerable<IReferenceableItem> this[Type type]
        {
            get { return this.Where(item => type.IsInstanceOfType(item)).ToList(); }
        }

        /// <summary>
        /// True when an item defined under the scoped name cannot be used as the given type, so the
        /// name cannot resolve to that type.
        /// </summary>
        public bool IsNameConflict(Type type, string scopedName)
        {
            return this[scopedName].Any(item => !type.IsInstanceOfType(item));
        }

        /// <summary>
        /// Resolves a name as written at the binding site: first relative to each scope boundary
        /// that encloses the site, nearest first, and then as a fully scoped name. With
        /// requireExactTypeMatch only items of exactly the given type count.
        /// </summary>
        public IReferenceableItem ScopedSearch(string value, IFrameworkItem bindingSite, Type type, bool requireExactTypeMatch)
        {
            if (string.IsNullOrEmpty(value))
            {
                return null;
            }

            Func<IReferenceableItem, bool> isMatch = item => requireExactTypeMatch ? item.GetType() == type : type.IsInstanceOfType(item);

            if (bindingSite != null)
            {
                var visited = new HashSet<IScopeBoundary>();
                var boundaries = bindingSite as IScopeBoundary != null
                    ? new[] { (IScopeBoundary)bindingSite }.Concat(bindingSite.BindingScopeBoundaries())
                    : bindingSite.BindingScopeBoundaries();

                foreach (IScopeBoundary boundary in boundaries)
                {
                    for (IScopeBoundary scope = boundary; scope != null && visited.Add(scope); scope = scope.ScopeBoundary)
                    {
                        if (string.IsNullOrEmpty(scope.ScopedName))
                        {
                            continue;
                        }

                        IReferenceableItem match = this[scope.ScopedName + "." + value].FirstOrDefault(isMatch);
                        if (match != null)
                        {
                            return match;
                        }
                    }
                }
            }

            return this[value].FirstOrDefault(isMatch);
        }

        /// <summary>
        /// Maps the source item and every item defined beneath it to a new empty husk under the
        /// matching new parent. Items already in the mapping are kept.
        /// </summary>
        public static void GetSourceToDuplicateDefinitionMappings(IFrameworkItem source, IFrameworkItem parentItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            if (source == null)
            {
                return;
            }

            IFrameworkItem duplicate;
            if (!duplicateMapping.TryGetValue(source, out duplicate))
            {
                duplicate = source.DuplicateHusk(parentItem);
                duplicateMapping.Add(source, duplicate);
            }

            foreach (IFrameworkItem child in source.DefinedAstNodes())
            {
                GetSourceToDuplicateDefinitionMappings(child, duplicate, duplicateMapping);
            }
        }

        public IEnumerator<IReferenceableItem> GetEnumerator()
        {
            lock (_lockObject)
            {
                return _scopedNamesByItem.Keys.ToList().GetEnumerator();
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        private void AddToIndex(IReferenceableItem item)
        {
            string scopedName = item.ScopedName ?? string.Empty;
            List<IReferenceableItem> items;
            if (!_itemsByScopedName.TryGetValue(scopedName, out items))
            {
                items = new List<IReferenceableItem>();
                _itemsByScopedName.Add(scopedName, items);
            }

            items.Add(item);
            _scopedNamesByItem[item] = scopedName;
        }

        private bool RemoveFromIndex(IReferenceableItem item)
        {
            string scopedName;
            if (!_scopedNamesByItem.TryGetValue(item, out scopedName))
            {
                return false;
            }

            _scopedNamesByItem.Remove(item);
            List<IReferenceableItem> items;
            if (_itemsByScopedName.TryGetValue(scopedName, out items))
            {
                items.Remove(item);
                if (items.Count == 0)
                {
                    _itemsByScopedName.Remove(scopedName);
                }
            }

            return true;
        }
    }
}
