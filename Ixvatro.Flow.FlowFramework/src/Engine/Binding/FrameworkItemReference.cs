using System;
using System.Collections;
using System.Reflection;
using Ixvatro.Flow.FlowFramework.Model;

namespace Ixvatro.Flow.FlowFramework.Engine.Binding
{
    /// <summary>
    /// One use of a referenceable item: the item whose property (PropertyName) holds it. Two
    /// references are equal when all three parts are the same.
    /// </summary>
    public class FrameworkItemReference
    {
        public IFrameworkItem ReferencingItem { get; private set; }

        public string PropertyName { get; private set; }

        public IReferenceableItem ReferencedItem { get; private set; }

        /// <summary>
        /// The position in the referencing collection property, or -1 for a singleton property.
        /// </summary>
        public int CollectionIndex { get; private set; }

        public FrameworkItemReference(IFrameworkItem referencingItem, string propertyName, IReferenceableItem referencedItem)
            : this(referencingItem, propertyName, referencedItem, -1)
        {
        }

        public FrameworkItemReference(IFrameworkItem referencingItem, string propertyName, IReferenceableItem referencedItem, int collectionIndex)
        {
            ReferencingItem = referencingItem;
            PropertyName = propertyName;
            ReferencedItem = referencedItem;
            CollectionIndex = collectionIndex;
        }

        /// <summary>
        /// Points the referencing property at newItem instead (null clears it; in a collection the
        /// entry is removed). The property's own setter keeps the References sets up to date.
        /// </summary>
        public void RedirectReference(IReferenceableItem newItem)
        {
            PropertyInfo propertyInfo = ReferencingItem == null ? null : ReferencingItem.GetType().GetProperty(PropertyName);
            if (propertyInfo == null)
            {
                return;
            }

            var list = propertyInfo.GetValue(ReferencingItem, null) as IList;
            if (list != null && !(propertyInfo.PropertyType.IsInstanceOfType(newItem) && propertyInfo.CanWrite))
            {
                int index = CollectionIndex >= 0 ? CollectionIndex : list.IndexOf(ReferencedItem);
                if (index >= 0 && index < list.Count)
                {
                    if (newItem == null)
                    {
                        list.RemoveAt(index);
                    }
                    else
                    {
                        list[index] = newItem;
                    }
                }
            }
            else if (propertyInfo.CanWrite)
            {
                propertyInfo.SetValue(ReferencingItem, newItem, null);
            }

            ReferencedItem = newItem;
        }

        public override bool Equals(object obj)
        {
            var other = obj as FrameworkItemReference;
            return other != null
                && ReferenceEquals(ReferencingItem, other.ReferencingItem)
                && ReferenceEquals(ReferencedItem, other.ReferencedItem)
                && String.Equals(PropertyName, other.PropertyName, StringComparison.Ordinal);
        }

        public override int GetHashCode()
        {
            int hash = ReferencingItem == null ? 0 : ReferencingItem.GetHashCode();
            hash = (hash * 397) ^ (ReferencedItem == null ? 0 : ReferencedItem.GetHashCode());
            return (hash * 397) ^ (PropertyName == null ? 0 : PropertyName.GetHashCode());
        }
    }
}
