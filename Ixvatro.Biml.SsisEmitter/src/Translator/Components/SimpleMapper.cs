using System;
using System.Collections.Generic;
using System.Linq;

namespace Ixvatro.Biml.SsisEmitter.Translator.Components
{
    /// <summary>
    /// A kind of inner-join between a set of sources and a dictionary of targets
    /// </summary>
    internal class SimpleMapper<TSource, TTarget>
    {
        /// <summary>
        /// For populating a dictionary of TTargets for fast retrieval later.
        /// </summary>
        public SimpleMapper(bool caseSensitive)
        {
            // One comparer drives both the target dictionary and FindDuplicates callers, so
            // lookups and duplicate checks follow the same case rule.
            Comparer = caseSensitive ? StringComparer.Ordinal : StringComparer.OrdinalIgnoreCase;

            // Keys are compared ordinally, so no culture-specific case folding takes place.
            TargetDictionary = new Dictionary<string, TTarget>(Comparer);
        }

        public SimpleMapper(bool caseSensitive, IEnumerable<TTarget> targets, Func<TTarget, bool> targetFilter, Func<TTarget, string> targetKeySelector)
            : this(caseSensitive)
        {
            AddTargets(targets, targetFilter, targetKeySelector);
        }

        /// <summary>
        /// This overload keeps every target, because its filter always returns true.
        /// </summary>
        public SimpleMapper(bool caseSensitive, IEnumerable<TTarget> targets, Func<TTarget, string> targetKeySelector) : this(caseSensitive, targets, t => true, targetKeySelector) { }

        /// <summary>
        /// May be used to accumulate or replace what is loaded into the dictionary of TTargets, for fast retrieval later
        /// </summary>
        public void AddTargets(IEnumerable<TTarget> targets, Func<TTarget, bool> targetFilter, Func<TTarget, string> targetKeySelector)
        {

            // The filter and key selector run once per target, in sequence order.
            foreach (var item in targets.Where(targetFilter))
            {
                // The indexer overwrites, so with a duplicate key the last target wins and no
                // exception is raised. A null key throws ArgumentNullException.
                TargetDictionary[targetKeySelector(item)] = item;
            }
        }

        /// <summary>
        /// Looks up the target for the source key and raises the OnLookupAttempted callback, if any.
        /// </summary>
        public MappedItem<TSource, TTarget> Map(TSource source, string sourceKey, OnLookupAttempted onLookupAttempted)
        {
            
            TTarget result;

            // On a miss, result is default(TTarget) and found is false. A null sourceKey throws
            // ArgumentNullException.
            var found = TargetDictionary.TryGetValue(sourceKey, out result);

            // The callback fires for hits and misses alike, so it can report unresolved keys.
            onLookupAttempted?.Invoke(source, result, found);

            return new MappedItem<TSource, TTarget>(source, result, found);
        }

        /// <summary>
        /// Looks up the target for the source key.
        /// </summary>
        public MappedItem<TSource, TTarget> Map(TSource source, string sourceKey) => Map(source, sourceKey, null);

        /// <summary>
        /// Maps each source that passes the filter, raising the OnLookupAttempted callback for each lookup.
        /// </summary>
        public IEnumerable<MappedItem<TSource, TTarget>> Map(IEnumerable<TSource> sources, Func<TSource, bool> sourceFilter, Func<TSource, string> sourceKeySelector, OnLookupAttempted onLookupAttempted) => sources.Where(sourceFilter).Select(source => Map(source, sourceKeySelector(source), onLookupAttempted));

        /// <summary>
        /// Maps each source that passes the filter.
        /// </summary>
        public IEnumerable<MappedItem<TSource, TTarget>> Map(IEnumerable<TSource> sources, Func<TSource, bool> sourceFilter, Func<TSource, string> sourceKeySelector) => sources.Where(sourceFilter).Select(source => Map(source, sourceKeySelector(source)));

        /// <summary>
        /// Finds any keys in the source that occur more than once
        /// </summary>
        public static IEnumerable<string> FindDuplicates<T>(IEnumerable<T> items, StringComparer comparer, Func<T, string> keySelector) => items.GroupBy(keySelector, i => i, comparer).Where(g => g.Count() > 1).Select(t => t.Key);

        /// <summary>
        /// Callers can edit this dictionary directly, bypassing AddTargets and its filter.
        /// </summary>
        public IDictionary<string, TTarget> TargetDictionary { get; protected set; }

        public StringComparer Comparer { get; protected set; }

        /// <summary>
        /// When found is false, target holds default(TTarget).
        /// </summary>
        public delegate void OnLookupAttempted(TSource source, TTarget target, bool found);
    }
}
