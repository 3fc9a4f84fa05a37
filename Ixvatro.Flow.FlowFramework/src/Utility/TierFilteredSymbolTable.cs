using System;
using System.Collections.Generic;
using System.Linq;

using Ixvatro.Flow.FlowFramework.Engine.Binding;
using Ixvatro.Flow.FlowFramework.Model;

namespace Ixvatro.Flow.FlowFramework.Utility
{
    /// <summary>
    /// A view over a SymbolTable that hides items with no BimlFile and items whose file tier is
    /// above Tier. The queries run lazily, so changing Tier also affects results that have not yet
    /// been enumerated.
    /// </summary>
    public class TierFilteredSymbolTable : IEnumerable<IReferenceableItem>
    {
        readonly SymbolTable _symbolTable;

        /// <summary>
        /// Gets or sets the tier of this symbol table.
        /// </summary>
        /// <value>The tier.</value>
        public int Tier { get; set; }

        public TierFilteredSymbolTable(SymbolTable symbolTable)
        {
            _symbolTable = symbolTable;
        }

        /// <summary>
        /// Indicates whether there are any items under the given namespace (scopedName) that is incompatible for
        /// membership in the given CLR type hierarchy, indicating the namespace cannot resolve in the given context.
        /// </summary>
        /// <param name="type">The Type (CLR) of items expected to reside in the namespace.</param>
        /// <param name="scopedName">Name of the scoped namespace.</param>
        /// <returns></returns>
        public bool IsNameConflict(Type type, string scopedName)
        {
            return _symbolTable.IsNameConflict(type, scopedName);
        }

        /// <summary>
        /// Matching uses IsAssignableFrom, so items of derived types also match.
        /// </summary>
        IEnumerable<IReferenceableItem> GetNameAndTypeMatches(Type type, string name)
        {
            return (from t in this[name] where type.IsAssignableFrom(t.GetType()) select t);
        }

        /// <summary>
        /// Returns the match with the smallest AncestorDistance from the binding site, or null if
        /// none matches. On a tie the first match found wins, and a match at distance int.MaxValue
        /// is never picked.
        /// </summary>
        public IReferenceableItem GetMostLocalMatch(Type type, string name, IFrameworkItem bindingSite)
        {
            IReferenceableItem mostLocalMatch = null;
            var smallestAncestorDistance = int.MaxValue;
            foreach (var match in GetNameAndTypeMatches(type, name))
            {
                var ancestorDistance = bindingSite.AncestorDistance(match);
                if (ancestorDistance < smallestAncestorDistance)
                {
                    smallestAncestorDistance = ancestorDistance;
                    mostLocalMatch = match;
                }
            }

            return mostLocalMatch;

        }

        public IEnumerable<IReferenceableItem> this[string name]
        {
            get
            {
                return from item in _symbolTable[name]
                       where item.BimlFile != null && item.BimlFile.Tier <= Tier
                       select item;
            }
        }

        public IReferenceableItem this[Type type, string name]
        {
            get
            {
                var item = _symbolTable[type, name];
                // Returns null when the item's file is missing or sits above this tier.
                return item.BimlFile != null && item.BimlFile.Tier <= Tier ? item : null;
            }
        }

        public IEnumerable<IReferenceableItem> this[Type type]
        {
            get
            {
                return from item in _symbolTable[type]
                       where item.BimlFile != null && item.BimlFile.Tier <= Tier
                       select item;
            }
        }

        public IEnumerator<IReferenceableItem> GetEnumerator()
        {
            return (from item in _symbolTable
                    where item.BimlFile != null && item.BimlFile.Tier <= Tier
                    select item).GetEnumerator();
        }

        #region IEnumerable Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion
    }
}
