using System.Collections;
using System.Collections.Specialized;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using Ixvatro.Utility.ComponentModel;
using Ixvatro.Utility.Xml;

namespace Ixvatro.Utility.Collections
{
	/// <summary>
	/// An ObservableCollection Implementation for use in the VulcanExpression object graph.
	/// </summary>
	/// <remarks> 
	/// Collections that are part of the VulcanExpression object order will be implemented by this class to allow for granular event monitoring and
	/// [de-]serialization. 
	/// </remarks>
	/// <typeparam name="T">Any class type</typeparam>
	[Serializable()]
	[DataContract]
	public class VulcanCollection<T> : ObservableCollection<T>
	{
		/// <summary>
		/// If set, the type T supports a dynamic indexer based upon an indexable property name.
		/// </summary>
		public string IndexerPropertyName { get; set; }

		#region Collection Access Methods

		/// <summary>
		/// Returns a collection element utilizing a transparent indexer:
		/// 
		/// 1) If the type T supports an indexer and has a ScopedName property, the first element with a matching ScopedName is returned.
		/// 2) If the type T has a publically visible property name designated by the IndexerPropertyName property, an element with a matching element name is returned.
		/// </summary>
		public T this[string propertyValue]
		{
			get
			{
				// ScopedName lookup applies only to reference types implementing
				// IScopedNameIndexable. When it finds no match, the lookup falls through to
				// IndexerPropertyName instead of returning default.
				if (typeof(IScopedNameIndexable).IsAssignableFrom(typeof(T)) && typeof(T).IsClass)
				{
					T match = this.FirstOrDefault(item => ((IScopedNameIndexable)item).ScopedName == propertyValue);

					if (match != null)
						return match;
				}

				if (propertyValue != null && IndexerPropertyName != null && !string.IsNullOrEmpty(IndexerPropertyName))
				{
					// The property is looked up by reflection for each item, so
					// IndexerPropertyName must name a public instance property of T. The test
					// calls propertyValue.Equals, so a string key matches only property values
					// that are strings with the same content.
					return this.FirstOrDefault(item => propertyValue.Equals(typeof(T).GetProperty(IndexerPropertyName).GetValue(item, null)));
				}

				return default(T);
			}
		}
        /// <summary>
        /// Returns true if the collection has an item matching a certain indexed value.
        /// </summary>
        ///  <param name="propertyValue">A value to match to the index.</param>
        public bool HasItem(object propertyValue)
        {
            // This is the same reflective match as the string indexer, without the ScopedName
            // step. A null value or an unset IndexerPropertyName gives false.
            if (propertyValue != null && IndexerPropertyName != null && !string.IsNullOrEmpty(IndexerPropertyName))
            {
                return this.Any(item => propertyValue.Equals(typeof(T).GetProperty(IndexerPropertyName).GetValue(item, null)));
            }

            return false;
        }

		#endregion
		#region Property Change Event

		/// <summary>
		/// Gets or sets the <see cref="IVulcanCollectionParent"/> instance on which the collection has a property for.
		/// </summary>
		public IVulcanCollectionParent ParentItem { get; set; }
		
		/// <summary>
		/// Gets or sets the name of the property of the parent item.
		/// </summary>
		public string PropertyName { get; set; }

        /// <summary>
        /// Edits are allowed when the global override is on, when there is no parent, or when the
        /// parent is not read-only. When edits are denied, the overrides below return without
        /// changing anything and raise no exception or event.
        /// </summary>
        private bool IsEditPermitted
        {
            get
            {
                return VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || this.ParentItem == null || !this.ParentItem.IsAstNodeReadOnly;
            }
        }

		#endregion

		#region Overriden Base Methods

		protected override void InsertItem(int index, T item)
		{
            if (this.IsEditPermitted)
            {
                // Only an item whose mapping has no PropertyName yet is bound to this collection's
                // property and position. Items already mapped keep their values.
                var xmlMapping = item as IXObjectMappingProvider;
                if (xmlMapping != null && xmlMapping.XmlMapping != null && xmlMapping.XmlMapping.PropertyName == null)
                {
                    xmlMapping.XmlMapping.PropertyName = this.PropertyName;
                    xmlMapping.XmlMapping.Index = index;
                }

                // Items at index and after move down one slot, so their stored Index grows by
                // one. For example, inserting at 1 into three items changes the Index of the
                // items at 1 and 2 to 2 and 3. This runs before base.InsertItem, while those
                // items still sit in their old slots.
                if (index < this.Count)
                {
                    for (var i = index; i < this.Count; i++)
                    {
                        var existingItem = this[i] as IXObjectMappingProvider;
                        if (existingItem != null && existingItem.XmlMapping != null)
                        {
                            existingItem.XmlMapping.Index = existingItem.XmlMapping.Index + 1;
                        }
                    }
                }

                base.InsertItem(index, item);
            }
        }

		protected override void MoveItem(int oldIndex, int newIndex)
		{
            if (this.IsEditPermitted)
            {
                var step = oldIndex < newIndex ? -1 : 1;
                for (var i = Math.Min(oldIndex, newIndex); i <= Math.Max(oldIndex, newIndex); i++)
                {
                    var existingItem = this[i] as IXObjectMappingProvider;
                    if (existingItem != null && existingItem.XmlMapping != null)
                    {
                        existingItem.XmlMapping.Index = existingItem.XmlMapping.Index + (i == oldIndex ? newIndex - oldIndex : step);
                    }
                }

                base.MoveItem(oldIndex, newIndex);
            }
		}

		protected override void RemoveItem(int index)
        {
            if (this.IsEditPermitted)
            {
                // Stored Index values drop by one for every slot from index onward, including the
                // item being removed, and this happens before base.RemoveItem.
                if (index < this.Count)
                {
                    for (var i = index; i < this.Count; i++)
                    {
                        var existingItem = this[i] as IXObjectMappingProvider;

                        if (existingItem != null && existingItem.XmlMapping != null)
                        {
                            existingItem.XmlMapping.Index = existingItem.XmlMapping.Index - 1;
                        }
                    }
                }

                base.RemoveItem(index);
            }
		}

		protected override void SetItem(int index, T item)
		{
            if (this.IsEditPermitted)
            {
                // No other item shifts here, because the replaced slot keeps its position.
                var xmlMapping = item as IXObjectMappingProvider;
                if (xmlMapping != null && xmlMapping.XmlMapping != null && xmlMapping.XmlMapping.PropertyName == null)
                {
                    xmlMapping.XmlMapping.PropertyName = this.PropertyName;
                    xmlMapping.XmlMapping.Index = index;
                }

                base.SetItem(index, item);
            }
		}

		protected override void ClearItems()
		{
            if (this.IsEditPermitted)
            {
                // Removing one item at a time routes each removal through RemoveItem, so mappings
                // are renumbered and a Remove event is raised per item. base.ClearItems then
                // raises a Reset on the empty collection.
                while (this.Count > 0)
                {
                    this.RemoveAt(0);
                }

                base.ClearItems();
            }
		}

		protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
		{
			// Base handlers run first, so the parent is told only after the collection's own
			// subscribers have seen the change. The parent is notified only when both ParentItem
			// and PropertyName are set.
			base.OnCollectionChanged(e);

			if (ParentItem != null && PropertyName != null)
				ParentItem.NotifyCollectionPropertyChanged(this, PropertyName, e);
		}

		#endregion

		#region Constructors
		/// <summary>
		/// Initializes a new instance of the <see cref="VulcanCollection&lt;T&gt;"/> class.
		/// </summary>
		public VulcanCollection() :
			base()
		{

		}

		/// <summary>
		/// Initializes a new instance of the <see cref="VulcanCollection&lt;T&gt;"/> class based upon an 
		/// initial set of items.
		/// </summary>
		public VulcanCollection(List<T> list) :
			base(list)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="VulcanCollection&lt;T&gt;"/> class.
		/// </summary>
		public VulcanCollection(IEnumerable<T> collection) :
			base(collection)
		{
		}

		#endregion

		#region Other Methods

		/// <summary>
		/// Each item goes through Add, so there is one permission check and one change event per
		/// item rather than a single batched event.
		/// </summary>
		public void AddRange (IEnumerable<T> items)
		{
			foreach (var item in items)
				this.Add (item);
		}

		public void Replace (T item, T replacement)
		{
			// item must be in the collection. Otherwise IndexOf returns -1 and RemoveAt(-1) throws
			// ArgumentOutOfRangeException.
			var index = this.IndexOf(item);
			this.RemoveAt(index);
			this.Insert(index, replacement);
		}

		public void Replace (T item, IEnumerable<T> replacements)
		{
			var index = this.IndexOf(item);
			this.RemoveAt(index);

			// Inserting in reverse at one index leaves the replacements in their original order.
			// For example, replacing x with [a, b] inserts b and then a, giving a, b at x's old
			// slot.
			foreach (var replacement in replacements.Reverse())
				this.Insert(index, replacement);
		}

		#endregion
	}

	/// <summary>
	/// Supports VulcanCollections PropertyChanged infrastructure for <see cref="VulcanExpression"/> component model reactivity.
	/// </summary>
	/// <seealso cref="System.Collections.Specialized.NotifyCollectionChangedEventArgs"/>
	public class VulcanCollectionPropertyChangedEventArgs : NotifyCollectionChangedEventArgs
	{
		public string PropertyName { get; set; }
		public VulcanCollectionPropertyChangedEventArgs(string propertyName, NotifyCollectionChangedAction action) : base(action) { this.PropertyName = propertyName; }
		public VulcanCollectionPropertyChangedEventArgs(string propertyName, NotifyCollectionChangedAction action, IList changedItems) : base(action, changedItems) { this.PropertyName = propertyName; }
		public VulcanCollectionPropertyChangedEventArgs(string propertyName, NotifyCollectionChangedAction action, object changedItem) : base(action, changedItem) { this.PropertyName = propertyName; }
		public VulcanCollectionPropertyChangedEventArgs(string propertyName, NotifyCollectionChangedAction action, IList newItems, IList oldItems) : base(action, newItems, oldItems) { this.PropertyName = propertyName; }
		public VulcanCollectionPropertyChangedEventArgs(string propertyName, NotifyCollectionChangedAction action, IList changedItems, int startingIndex) : base(action, changedItems, startingIndex) { this.PropertyName = propertyName; }
		public VulcanCollectionPropertyChangedEventArgs(string propertyName, NotifyCollectionChangedAction action, object changedItem, int index) : base(action, changedItem, index) { this.PropertyName = propertyName; }
		public VulcanCollectionPropertyChangedEventArgs(string propertyName, NotifyCollectionChangedAction action, object newItem, object oldItem) : base(action, newItem, oldItem) { this.PropertyName = propertyName; }
		public VulcanCollectionPropertyChangedEventArgs(string propertyName, NotifyCollectionChangedAction action, IList newItems, IList oldItems, int startIndex) : base(action, newItems, oldItems, startIndex) { this.PropertyName = propertyName; }
		public VulcanCollectionPropertyChangedEventArgs(string propertyName, NotifyCollectionChangedAction action, IList changedItems, int index, int oldIndex) : base(action, changedItems, index, oldIndex) { this.PropertyName = propertyName; }
		public VulcanCollectionPropertyChangedEventArgs(string propertyName, NotifyCollectionChangedAction action, object changedItem, int index, int oldIndex) : base(action, changedItem, index, oldIndex) { this.PropertyName = propertyName; }
		public VulcanCollectionPropertyChangedEventArgs(string propertyName, NotifyCollectionChangedAction action, object newItem, object oldItem, int index) : base(action, newItem, oldItem, index) { this.PropertyName = propertyName; }
	}
}
