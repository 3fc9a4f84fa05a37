using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Ixvatro.Utility.Common
{
    /// <summary>
    /// Reflection helpers over the properties of object model types.
    /// </summary>
    public static class CommonUtility
    {
        /// <summary>
        /// The values of item's public instance properties that are T, and the T elements of those
        /// that are collections. Indexers are skipped.
        /// </summary>
        public static IEnumerable<T> AllPropertyChildren<T>(object item)
        {
            if (item == null)
            {
                yield break;
            }

            foreach (PropertyInfo propertyInfo in item.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (!propertyInfo.CanRead || propertyInfo.GetIndexParameters().Length > 0)
                {
                    continue;
                }

                object value = propertyInfo.GetValue(item, null);
                if (value is T)
                {
                    yield return (T)value;
                }
                else if (value is IEnumerable && !(value is string))
                {
                    foreach (object element in (IEnumerable)value)
                    {
                        if (element is T)
                        {
                            yield return (T)element;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// True when type has a public property that carries an attribute of attributeType.
        /// </summary>
        public static bool HasProperty(Type type, Type attributeType)
        {
            return type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Any(propertyInfo => propertyInfo.IsDefined(attributeType, true));
        }

        /// <summary>
        /// True when type is, or implements, the generic type that containerType is built from,
        /// whatever its type arguments: IsContainerOf(typeof(ICollection&lt;object&gt;), typeof(List&lt;int&gt;)) is true.
        /// A non-generic containerType is tested by assignability.
        /// </summary>
        public static bool IsContainerOf(Type containerType, Type type)
        {
            if (!containerType.IsGenericType)
            {
                return containerType.IsAssignableFrom(type);
            }

            Type definition = containerType.GetGenericTypeDefinition();
            for (Type current = type; current != null; current = current.BaseType)
            {
                if (current.IsGenericType && current.GetGenericTypeDefinition() == definition)
                {
                    return true;
                }
            }

            return type.GetInterfaces().Any(i => i.IsGenericType && i.GetGenericTypeDefinition() == definition);
        }
    }
}
