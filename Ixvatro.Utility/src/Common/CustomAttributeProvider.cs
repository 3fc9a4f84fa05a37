/*
 * Caches reflection attribute lookups keyed by member, attribute type and whether inherited
 * attributes are included, so GetCustomAttributes runs once per combination. Global creates one
 * shared instance on its first read. All cache reads and writes happen under one lock object.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reflection;

namespace Ixvatro.Utility.Common
{
    public class CustomAttributeProvider
    {
        private static CustomAttributeProvider _customAttributeProvider;
        /// <summary>
        /// The maps nest from member to attribute type to the checkAncestors flag, ending at the
        /// stored Collection held as object.
        /// </summary>
        private readonly Dictionary<ICustomAttributeProvider, Dictionary<Type, Dictionary<bool, object>>> _cache;
        private object _lockobject = new object();

        public CustomAttributeProvider()
        {
            _cache = new Dictionary<ICustomAttributeProvider, Dictionary<Type, Dictionary<bool, object>>>();
        }

        public static CustomAttributeProvider Global
        {
            get
            {
                if (_customAttributeProvider == null)
                {
                    _customAttributeProvider = new CustomAttributeProvider();
                }

                return _customAttributeProvider;
            }
        }

        public Collection<TCustomAttribute> GetAttribute<TCustomAttribute>(ICustomAttributeProvider memberInfo,
            bool checkAncestors)
        {
            var attributeType = typeof(TCustomAttribute);
            // The lock covers the whole check-then-add sequence, because Dictionary does not
            // support concurrent writes.
            lock (_lockobject)
            {
                if (!_cache.ContainsKey(memberInfo))
                {
                    _cache.Add(memberInfo, new Dictionary<Type, Dictionary<bool, object>>());
                }

                var attributesByType = _cache[memberInfo];
                if (!attributesByType.ContainsKey(attributeType))
                {
                    attributesByType.Add(attributeType, new Dictionary<bool, object>());
                }
                var attributesByCheckAncestors = attributesByType[attributeType];

                if (!attributesByCheckAncestors.ContainsKey(checkAncestors))
                {
                    var attributes = memberInfo.GetCustomAttributes(attributeType, checkAncestors) as TCustomAttribute[];
                    attributesByCheckAncestors.Add(checkAncestors, new Collection<TCustomAttribute>(attributes));
                }

                // Later calls return this same cached Collection instance, so any change a caller
                // makes to it appears in later results.
                return attributesByCheckAncestors[checkAncestors] as Collection<TCustomAttribute>;
            }
        }
    }
}
