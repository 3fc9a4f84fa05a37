/*
 * Models one collapsible category in a bundle's settings tree and keeps that model in step with
 * its XML. The category holds two boolean flags, a collection of nested categories and a
 * collection of typed settings. Parsing fills the object from attributes and child elements.
 * Property setters and collection-change handlers then raise change events, define or undefine
 * child symbols, and forward each change to PropertyChangeNotificationTarget. The emit methods
 * replay those changes onto the mapped XElement in place, adding, removing, moving or replacing
 * child elements while keeping the indentation, but only once XmlMapping reports the mapping
 * complete. Copy, merge and duplicate paths rebuild the tree from another instance, and two
 * serializers write it out as element text or as JSON, each leaving out values that equal their
 * defaults.
 */
namespace Ixvatro.Flow.FlowFramework.Bundles
{
    #region Namespace
    using System;
    using System.Xml.Linq;
    using System.Text;
    using System.ComponentModel;
    using System.Reflection;
    using System.Linq;
    using Ixvatro.Flow.FlowFramework.Model;
    using Ixvatro.Flow.FlowFramework.Markup;
    using System.Collections.Generic;
    using Ixvatro.Flow.FlowFramework.Engine;
    using Ixvatro.Utility.Common;
    using Ixvatro.Utility.ComponentModel;
    using System.Collections.Specialized;
    using Ixvatro.Flow.FlowFramework.Engine.Actions;
    using Ixvatro.Flow.FlowFramework.Engine.Binding;
    using Ixvatro.Utility.Collections;
    using Ixvatro.Utility.Tuples;
    using Ixvatro.Utility.Xml;
    #endregion

    /// <summary>
    /// InitializeAstNode, called from the constructor, creates both collections, so Categories and
    /// Settings are non-null after construction. Much of the class works by dispatching on
    /// property-name strings. The same strings, CanCollapse, IsCollapsed, Categories and Settings,
    /// must match across the setters, the change handlers, the emitters, the parsers and
    /// GetPropertyValue.
    /// </summary>
    public class BundleSettingCategory : NamedBundleItem
        {
        #region Fields
        /// <summary>
        /// Backing value of CanCollapse; InitializeAstNode starts it at true.
        /// </summary>
        private bool _canCollapse;
        /// <summary>
        /// Raised once a setter call actually changes CanCollapse. CanCollapse_EmitSingletonXml
        /// writes the attribute only while this is true, so a value left at its initial state, or
        /// only ever assigned its current value, is never written into the mapped element.
        /// </summary>
        private bool _isCanCollapseExplicitlySet;
        /// <summary>
        /// Incremented on every setter call that passes the read-only gate, including calls that
        /// pass the value already held.
        /// </summary>
        private int _countSetCanCollapse;
        /// <summary>
        /// Backing value of IsCollapsed; InitializeAstNode starts it at false.
        /// </summary>
        private bool _isCollapsed;
        /// <summary>
        /// Raised once a setter call actually changes IsCollapsed; it gates
        /// IsCollapsed_EmitSingletonXml in the same way as the CanCollapse flag.
        /// </summary>
        private bool _isIsCollapsedExplicitlySet;
        private int _countSetIsCollapsed;
        /// <summary>
        /// Nested categories. The parent and the property name are fixed in InitializeAstNode, and
        /// the getter exposes this one instance for the item's whole life.
        /// </summary>
        private VulcanCollection < BundleSettingCategory > _categories;
        /// <summary>
        /// Settings of any of the five setting subtypes, held through their common base type
        /// BundleSettingBase.
        /// </summary>
        private VulcanCollection < BundleSettingBase > _settings;
        #endregion

        #region Constructor
        #pragma warning disable 1591
		/// <summary>
		/// Runs the base constructor with the parent. InitializeAstNode then sets the defaults
		/// directly on the fields, bypassing the setters, so no change events fire and neither
		/// explicit-set flag is raised.
		/// </summary>
		public BundleSettingCategory(IFrameworkItem parentItem) : base(parentItem)
        #pragma warning restore 1591
		{
            
			InitializeAstNode();
        }
		#endregion
        
		
        [AstXNameBinding("CanCollapse", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool CanCollapse
        {
            get
            {
                return _canCollapse;
            }
            set
            {
                // A read-only node ignores the assignment unless the global override flag is on.
                // The call returns before the counter is incremented, so rejected calls are not
                // counted.
                if (!VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems && this.IsAstNodeReadOnly)
                {
                    return;
                }
                _countSetCanCollapse++;
                // With the change infrastructure disabled, the value and the explicit flag are
                // still updated, but no property-changed event or target notification is raised.
                // The inner test keeps an assignment of the current value from marking it
                // explicit.
                if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
                {
                    if (_canCollapse != value)
                    {
                        if (!_isCanCollapseExplicitlySet)
                        {
                            _isCanCollapseExplicitlySet = true;
                        }
                    }
                    _canCollapse = value;
                    return;
                }
                // Normal path. An unchanged value does nothing, so repeated assignments raise no
                // events. Otherwise the field is updated before VulcanOnPropertyChanged runs, so
                // handlers read the new value, and the old value is passed alongside.
                if (_canCollapse != value)
                {
                    bool oldvalue = _canCollapse;
                    _canCollapse = value;
                    _isCanCollapseExplicitlySet = true;
                    this.VulcanOnPropertyChanged("CanCollapse", oldvalue, _canCollapse);
                    // The notification target is optional; when one is attached it receives a
                    // singleton-change notice naming CanCollapse.
                    if (this.PropertyChangeNotificationTarget != null)
                    {
                        this.PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("CanCollapse"));
                    }
                }
            }
        }


        [AstXNameBinding("IsCollapsed", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool IsCollapsed
        {
            get
            {
                return _isCollapsed;
            }
            set
            {
                // Same gate, counter and two paths as the CanCollapse setter, applied to
                // IsCollapsed and its own explicit flag.
                if (!VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems && this.IsAstNodeReadOnly)
                {
                    return;
                }
                _countSetIsCollapsed++;
                if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
                {
                    if (_isCollapsed != value)
                    {
                        if (!_isIsCollapsedExplicitlySet)
                        {
                            _isIsCollapsedExplicitlySet = true;
                        }
                    }
                    _isCollapsed = value;
                    return;
                }
                if (_isCollapsed != value)
                {
                    bool oldvalue = _isCollapsed;
                    _isCollapsed = value;
                    _isIsCollapsedExplicitlySet = true;
                    this.VulcanOnPropertyChanged("IsCollapsed", oldvalue, _isCollapsed);
                    if (this.PropertyChangeNotificationTarget != null)
                    {
                        this.PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("IsCollapsed"));
                    }
                }
            }
        }


        /// <summary>
        /// Getter only: the collection instance never changes, and callers change its contents,
        /// which drives the collection-change handling below.
        /// </summary>
        [AstXNameBinding("Category", PropertyRole.Definition, SchemaType.Child, true)]
        public VulcanCollection < BundleSettingCategory > Categories
        {
            get
            {
                return _categories;
            }
        }
        

        /// <summary>
        /// Each attribute maps one child element name to the setting subtype created for it.
        /// ParseChild, Settings_EmitCollectionReplaceXml and GetReflectionInfoFromXmlParsePath each
        /// repeat the same five name-to-type pairs, so adding a subtype means updating every one of
        /// them.
        /// </summary>
        [AstXNameBinding("BooleanSetting", PropertyRole.Definition, SchemaType.Child, true, SubtypeOverride = typeof(BundleBooleanSetting))]
        [AstXNameBinding("Int32Setting", PropertyRole.Definition, SchemaType.Child, true, SubtypeOverride = typeof(BundleInt32Setting))]
        [AstXNameBinding("Int64Setting", PropertyRole.Definition, SchemaType.Child, true, SubtypeOverride = typeof(BundleInt64Setting))]
        [AstXNameBinding("StringSetting", PropertyRole.Definition, SchemaType.Child, true, SubtypeOverride = typeof(BundleStringSetting))]
        [AstXNameBinding("SelectSetting", PropertyRole.Definition, SchemaType.Child, true, SubtypeOverride = typeof(BundleSelectSetting))]
        public VulcanCollection < BundleSettingBase > Settings
        {
            get
            {
                return _settings;
            }
        }
        

        /// <summary>
        /// Used by the Xml parser to access the values for all properties. Do not use this method to access values directly in your code.
        /// </summary>
        /// <param name="propertyName">Name of the property to get the value for.</param>
        /// <returns></returns>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            // Matching uses exact, case-sensitive string equality, and unknown names fall through
            // to the base class. Boolean values come back boxed.
            if(propertyName == "CanCollapse")
            {
                return this.CanCollapse;
            }
            if(propertyName == "IsCollapsed")
            {
                return this.IsCollapsed;
            }
            if(propertyName == "Categories")
            {
                return this.Categories;
            }
            if(propertyName == "Settings")
            {
                return this.Settings;
            }
            return base.GetPropertyValue(propertyName);
        }

		#region Collection Change Events
		/// <summary>
        /// Called when a collection property needs to be updated as a result of a 
        /// collection changed event.  This method does nothing but can be overridden
		/// to extend the functionality of specific object types.
		/// </summary>
        /// <param name="sender">The sender generating the collection changed event.</param>
        /// <param name="propertyName">The name of the property that changed.</param>
		/// <param name="e">The collection changed event arguments.</param>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void NotifyCollectionPropertyChanged(object sender, string propertyName, NotifyCollectionChangedEventArgs e)
        {
            // Both checks are independent ifs. The base handler runs after the local one in every
            // case, including for names this class does not own.
            if(propertyName == "Categories")
                this._categories_CollectionChanged(sender, e);
            if(propertyName == "Settings")
                this._settings_CollectionChanged(sender, e);
            base.NotifyCollectionPropertyChanged(sender, propertyName, e);
        }
        
        /// <summary>
        /// Keeps symbols in step with membership: removed items are undefined, and added items get
        /// their mapping property name and are then defined. Other actions such as Move or Reset
        /// touch no symbols here, but they are still raised and forwarded below. Every item must
        /// implement IReferenceableItem and IXObjectMappingProvider, or the casts throw
        /// InvalidCastException.
        /// </summary>
        private void _categories_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Replace falls into both branches, so the old items' symbols are undefined before the
            // new items' symbols are defined.
            if (e.Action == NotifyCollectionChangedAction.Remove || e.Action == NotifyCollectionChangedAction.Replace)
            {
                foreach (IReferenceableItem item in e.OldItems)
                   item.Undefine();
            }
            if (e.Action == NotifyCollectionChangedAction.Add || e.Action == NotifyCollectionChangedAction.Replace)
            {
				foreach(IReferenceableItem item in e.NewItems)
				{
					((IXObjectMappingProvider)item).XmlMapping.PropertyName = "Categories";
					item.DefineSymbol();
				}
            }
            
            // The change is raised on this item first, then forwarded to the notification target
            // if one is attached.
            this.VulcanOnCollectionPropertyChanged("Categories", e);
            if (this.PropertyChangeNotificationTarget != null)
            {
                this.PropertyChangeNotificationTarget.NotifyCollectionPropertyChanged(this, "Categories", e);
            }
        }
        
        /// <summary>
        /// Mirror of the Categories handler for the Settings collection; new items are stamped with
        /// the property name Settings.
        /// </summary>
        private void _settings_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Remove || e.Action == NotifyCollectionChangedAction.Replace)
            {
                foreach (IReferenceableItem item in e.OldItems)
                   item.Undefine();
            }
            if (e.Action == NotifyCollectionChangedAction.Add || e.Action == NotifyCollectionChangedAction.Replace)
            {
				foreach(IReferenceableItem item in e.NewItems)
				{
					((IXObjectMappingProvider)item).XmlMapping.PropertyName = "Settings";
					item.DefineSymbol();
				}
            }
            
            this.VulcanOnCollectionPropertyChanged("Settings", e);
            if (this.PropertyChangeNotificationTarget != null)
            {
                this.PropertyChangeNotificationTarget.NotifyCollectionPropertyChanged(this, "Settings", e);
            }
        }
        #endregion //Collection Change Events        

        
        
        #region Object Clone Methods
        #region Copy and Merge methods
        /// <summary>
        /// Copies the values from the provided object into this object.
        /// </summary>
        /// <param name="frameworkItem">Object to copy values from.</param>
        /// <param name="unboundReferences">Unbound references object.</param>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void CopyFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences)
        {
            // The base copies the inherited members first. The rest runs only when the source is a
            // BundleSettingCategory; for any other type only the base members are copied.
            base.CopyFrom(frameworkItem, unboundReferences);
            var typedFrameworkItem = frameworkItem as BundleSettingCategory;
            if(typedFrameworkItem != null)
            {
                // Assigned through the setters, so values that differ from this item's current
                // ones raise change events and become explicit, while equal values change nothing.
                this.CanCollapse = typedFrameworkItem.CanCollapse;
                this.IsCollapsed = typedFrameworkItem.IsCollapsed;
                // Source children are not cloned. Each same instance is reparented to this item
                // and appended after any existing children, so the source's collections still list
                // it too, and each Add goes through the usual collection-change handling.
                foreach (BundleSettingCategory item in typedFrameworkItem.Categories)
                {
					item.ParentItem = this;
					this.Categories.Add(item);
                }
                foreach (BundleSettingBase item in typedFrameworkItem.Settings)
                {
					item.ParentItem = this;
					this.Settings.Add(item);
                }
            }
        }
        
        /// <summary>
        /// Copies the values from the provided object into this object. This version updates
		/// existing child object properties, whereas the CopyFrom method replaces.
        /// </summary>
        /// <param name="frameworkItem">Object to copy values from.</param>
		/// <param name="unboundReferences">Unbound references object.</param>
        /// <param name="mergeBoundXObjects">True to merge bound XObject nodes, false to replace them.</param>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
		{
			// The base merges the inherited members first. The rest runs only for a
			// BundleSettingCategory source and updates this item in place rather than replacing
			// its children wholesale.
			base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
			var typedFrameworkItem = frameworkItem as BundleSettingCategory;
			if(typedFrameworkItem != null)
			{
				// This is this item's own mapped element. When it is not an XElement, both
				// attribute-rebinding blocks are skipped and only the values are merged.
				var sourceXObjectContainer = this.XmlMapping.GetXObject() as XElement;
                XName propertyXName = null;
                
				propertyXName = XName.Get("CanCollapse");
				if(sourceXObjectContainer != null)
				{
                    // An existing CanCollapse attribute is rebound to this item: all
                    // IFrameworkItem annotations are removed and this instance is attached, so a
                    // later lookup from the attribute finds this object.
                    var boundXObject = sourceXObjectContainer.Attribute(propertyXName);
					if(boundXObject != null)
                    {
                        boundXObject.RemoveAnnotations(typeof(IFrameworkItem));
                        boundXObject.AddAnnotation(this);
                    }
				}
                // Assigned after the rebinding and through the setter, so an actual change raises
                // the usual events and marks the value explicit.
                this.CanCollapse = typedFrameworkItem.CanCollapse;				
				propertyXName = XName.Get("IsCollapsed");
				if(sourceXObjectContainer != null)
				{
                    var boundXObject = sourceXObjectContainer.Attribute(propertyXName);
					if(boundXObject != null)
                    {
                        boundXObject.RemoveAnnotations(typeof(IFrameworkItem));
                        boundXObject.AddAnnotation(this);
                    }
				}
                this.IsCollapsed = typedFrameworkItem.IsCollapsed;				
				// The collections are merged position by position, reusing existing children
				// wherever the names and runtime types line up.
				this.Categories_MergeCollectionProperty(typedFrameworkItem.Categories, unboundReferences, mergeBoundXObjects);
				this.Settings_MergeCollectionProperty(typedFrameworkItem.Settings, unboundReferences, mergeBoundXObjects);
			}
		}
        
        /// <summary>
        /// Aligns this.Categories with sourceList by walking the source in order with a shared
        /// index. countDifference is the number of items still to insert (positive) or remove
        /// (negative). While it is non-zero, a name mismatch at the index is resolved by inserting
        /// or removing. An aligned item of the same runtime type is merged in place, and one of
        /// another type is swapped for a fresh instance. Leftover target items are removed at the
        /// end.
        /// </summary>
        private void Categories_MergeCollectionProperty(VulcanCollection < BundleSettingCategory > sourceList, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
			// Example: source [A, B, C] against target [A, C] gives 1. A merges at 0. At index 1,
			// C differs from B, so a new B is inserted and merged, and the difference drops to 0.
			// C then merges at index 2.
			var countDifference = sourceList.Count - this.Categories.Count;
			var index = 0;
			foreach(var sourceItem in sourceList)
			{
                if (countDifference != 0)
                {
                    // Running past the end of the target also counts as a mismatch, so extra
                    // source items are appended at the end.
                    if (index >= this.Categories.Count || this.Categories[index].Name != sourceItem.Name)  //Adding case
                    {
                        if (countDifference > 0)
                        {
                            // The target is shorter and the names differ, so a new item of the
                            // source's runtime type is inserted here, merged, and the index
                            // advanced before moving to the next source item.
                            this.Categories.Insert(index, (BundleSettingCategory)BundleItem.InstantiateForMerge(sourceItem.GetType(), this, null, ForceDisableIncrementalChangeTracking));
                            countDifference--;
                            this.Categories[index].MergeFrom(sourceItem, unboundReferences, mergeBoundXObjects);
                            index++;
				            continue;
                        }
                    }
                    // Example: source [A, C] against target [A, B, C] gives -1. At index 1, B
                    // differs from C, so B is removed and the difference reaches 0, which ends the
                    // loop, and C merges at the same index. Removal stops as soon as the names
                    // match or there is nothing left to remove.
                    while (countDifference < 0 && 
							(index >= this.Categories.Count || this.Categories[index].Name != sourceItem.Name))  //Removing case
                    {
                        this.Categories.RemoveAt(index);                        
						countDifference++;
                    }
                }
				// Runtime types are compared exactly, not by assignability, so only an item of the
				// identical type is merged in place.
				if (this.Categories[index].GetType() == sourceItem.GetType())
					this.Categories[index].MergeFrom(sourceItem, unboundReferences, mergeBoundXObjects);
				else
				{
					this.Categories.RemoveAt(index);
					// A fresh instance of the source's runtime type is created with this item as
					// parent, takes the removed item's place, and is merged from the source.
					this.Categories.Insert(index, (BundleSettingCategory)BundleItem.InstantiateForMerge(sourceItem.GetType(), this, null, ForceDisableIncrementalChangeTracking));
					this.Categories[index].MergeFrom(sourceItem, unboundReferences, mergeBoundXObjects);
					// If new object has same key value, we need to redirect all references to the new object
					if (this.Categories[index].Name == sourceItem.Name)
					{
						// We use a temp collection here to avoid collection modify errors
						var referencesToRedirect = new List<FrameworkItemReference>(this.Categories[index].References);
						// Each reference copied from the new item's References is pointed at
						// sourceItem through RedirectReference.
						foreach (var reference in referencesToRedirect)
							reference.RedirectReference(sourceItem);
					}
				}
				index++;
			}
            // Trailing case: source [A] against target [A, B] gives -1. After A merges, index is
            // 1, and B is removed there.
            while(countDifference < 0)
            {
                this.Categories.RemoveAt(index);
                countDifference++;
            }            
        }
        
        /// <summary>
        /// Same alignment algorithm as Categories_MergeCollectionProperty, applied to Settings.
        /// Inserted items take the concrete setting subtype of their source item.
        /// </summary>
        private void Settings_MergeCollectionProperty(VulcanCollection < BundleSettingBase > sourceList, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
			var countDifference = sourceList.Count - this.Settings.Count;
			var index = 0;
			foreach(var sourceItem in sourceList)
			{
                if (countDifference != 0)
                {
                    if (index >= this.Settings.Count || this.Settings[index].Name != sourceItem.Name)  //Adding case
                    {
                        if (countDifference > 0)
                        {
                            this.Settings.Insert(index, (BundleSettingBase)BundleItem.InstantiateForMerge(((BundleSettingBase)sourceItem).GetType(), this, null, ForceDisableIncrementalChangeTracking));
                            countDifference--;
                            this.Settings[index].MergeFrom(sourceItem, unboundReferences, mergeBoundXObjects);
                            index++;
				            continue;
                        }
                    }
                    while (countDifference < 0 && 
							(index >= this.Settings.Count || this.Settings[index].Name != sourceItem.Name))  //Removing case
                    {
                        this.Settings.RemoveAt(index);                        
						countDifference++;
                    }
                }
				// Exact type comparison means a target BooleanSetting and a source Int32Setting
				// with the same name are replaced rather than merged.
				if (((BundleSettingBase)this.Settings[index]).GetType() == ((BundleSettingBase)sourceItem).GetType())
					this.Settings[index].MergeFrom(sourceItem, unboundReferences, mergeBoundXObjects);
				else
				{
					this.Settings.RemoveAt(index);
					this.Settings.Insert(index, (BundleSettingBase)BundleItem.InstantiateForMerge(((BundleSettingBase)sourceItem).GetType(), this, null, ForceDisableIncrementalChangeTracking));
					this.Settings[index].MergeFrom(sourceItem, unboundReferences, mergeBoundXObjects);
					// If new object has same key value, we need to redirect all references to the new object
					if (this.Settings[index].Name == sourceItem.Name)
					{
						// We use a temp collection here to avoid collection modify errors
						var referencesToRedirect = new List<FrameworkItemReference>(this.Settings[index].References);
						foreach (var reference in referencesToRedirect)
							reference.RedirectReference(sourceItem);
					}
				}
				index++;
			}
            while(countDifference < 0)
            {
                this.Settings.RemoveAt(index);
                countDifference++;
            }            
        }        
        #endregion //Copy and Merge methods
        #endregion //Object Clone Methods
        
        #region Object Emit Methods        
        /// <summary>
        /// This code emits the appropriate XML for the given action provided.
        /// </summary>
        /// <param name="action">Action to emit XML for.</param>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForAction(AstEnginePropertyAction action)
        {
			// Nothing is emitted until the XML mapping is complete; until then even the base
			// emitter is skipped.
			if(!this.XmlMapping.IsMappingComplete) return;
            // Base members are emitted first, then the property named by the action. A name
            // matching none of this class's properties emits only the base part.
            base.EmitXmlForAction(action);            
			if(action.PropertyName == "CanCollapse")
            {
                CanCollapse_EmitSingletonXml();			
            }
			if(action.PropertyName == "IsCollapsed")
            {
                IsCollapsed_EmitSingletonXml();			
            }
			if(action.PropertyName == "Categories")
            { 
				// Collection properties must arrive as an AstEngineCollectionAction; the cast
				// throws if a plain action carries one of these names.
				Categories_EmitCollectionXml(((AstEngineCollectionAction)action));
            }
			if(action.PropertyName == "Settings")
            { 
				Settings_EmitCollectionXml(((AstEngineCollectionAction)action));
            }
        }

        /// <summary>
        /// This code emits the proper xml for the an object and optionally applies
        /// it to the correct location in BimlScript or the Livebimlscript file the object is exported to.
        /// </summary>
        /// <param name="propertyName">Name of the property to act upon.</param>
        /// <param name="index">Index of the item to act upon - only applies to collection properties.</param>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
			// Same completeness guard and base-first order as EmitXmlForAction.
			if(!this.XmlMapping.IsMappingComplete) return;		
            base.EmitXmlForProperty(propertyName, index);
			if(propertyName == "CanCollapse")
            {
                CanCollapse_EmitSingletonXml();			
            }
			if(propertyName == "IsCollapsed")
            {
                IsCollapsed_EmitSingletonXml();			
            }
			if(propertyName == "Categories")
            { 
				// For a collection property, the index picks the one child element that is
				// replaced from that item's own mapping.
				Categories_EmitCollectionReplaceXml(index);
            }
			if(propertyName == "Settings")
            { 
				Settings_EmitCollectionReplaceXml(index);
            }
        }

        /// <summary>
        /// Writes CanCollapse as a lowercase true or false attribute on the mapped element, but
        /// only once the value has been explicitly changed. Otherwise the element is left
        /// untouched: the attribute is neither added nor removed.
        /// </summary>
        private void CanCollapse_EmitSingletonXml()
        {
			var mappingXElement = this.XmlMapping.GetXObject() as XElement;
            if(mappingXElement != null)
            {
                XName propertyXName = XName.Get("CanCollapse");
				if (this._isCanCollapseExplicitlySet)
				{
				    mappingXElement.SetAttributeValue(propertyXName, this.CanCollapse.ToString().ToLowerInvariant());
				} 
			}
        }

        /// <summary>
        /// Same as CanCollapse_EmitSingletonXml, applied to IsCollapsed and its explicit flag.
        /// </summary>
        private void IsCollapsed_EmitSingletonXml()
        {
			var mappingXElement = this.XmlMapping.GetXObject() as XElement;
            if(mappingXElement != null)
            {
                XName propertyXName = XName.Get("IsCollapsed");
				if (this._isIsCollapsedExplicitlySet)
				{
				    mappingXElement.SetAttributeValue(propertyXName, this.IsCollapsed.ToString().ToLowerInvariant());
				} 
			}
        }        
        
        /// <summary>
        /// Turns one collection action into edits of the Categories wrapper element. Each action
        /// type is tested separately, so only the matching branch runs.
        /// </summary>
        private void Categories_EmitCollectionXml(AstEngineCollectionAction action)
        {
            if (action.ActionType == ActionType.CollectionAdd)
            {
				// An add creates the wrapper when needed and inserts one child element per new
				// item, starting at NewStartingIndex.
				this.Categories_EmitCollectionAddWithWrapperXml(action.NewStartingIndex, action.NewItems.Count);
            }
            if (action.ActionType == ActionType.CollectionRemove)
            {
                // Each old item is located at OldStartingIndex plus its offset within the removed
                // batch, and is removed together with its leading whitespace.
                for(int i=0;i < action.OldItems.Count;i++)
                {
					this.Categories_EmitCollectionRemoveXml(i, action);
                }
                // Once the collection is empty, the wrapper itself is removed as well, unless it
                // holds comments.
                if (this.Categories.Count == 0)
                    this.RemoveCollectionXmlElement("Categories");
            }
            if (action.ActionType == ActionType.CollectionClear)
            {
				// A clear drops the whole wrapper element, including any comments inside it.
				this.Categories_EmitCollectionClearXml();
            }
            if (action.ActionType == ActionType.CollectionMove)
            {
                this.Categories_EmitCollectionMoveXml(action.OldStartingIndex, action.NewStartingIndex);
            }
            if (action.ActionType == ActionType.CollectionReplace)
            {
                this.Categories_EmitCollectionReplaceXml(action.NewStartingIndex);
            }
        }
                
        /// <summary>
        /// Inserts the element for Categories[index] into listElement and matches the surrounding
        /// indentation. When a sibling element is found for that index, its indent is reused;
        /// otherwise the new element is nested one level deeper than the wrapper.
        /// </summary>
        private void Categories_EmitCollectionAddXml(int index, XElement listElement)
        {
			var afterXElement = XmlEmitter.GetTargetCollectionXElement(listElement, index, false);
            var obj = this.Categories[index];
		
			// Example: a wrapper at indent 2 with no sibling found gives 3. The trailing text
			// added below then puts the wrapper's closing tag back at indent 2.
			var indentCount = 0;
			if(afterXElement != null)
			{
				indentCount = XmlEmitter.GetLeftIndexCount(afterXElement);
			}
			else if(listElement != null)
            {
				indentCount = XmlEmitter.GetLeftIndexCount(listElement) + 1;
            }            
			
			// Reparented before rendering, so the fragment is produced in this item's context,
			// including the Category local name.
			obj.ParentItem = this;
			var csb = new CulturedStringBuilder();
			// Rendered with the namespace declaration so the text parses on its own.
			// PreserveWhitespace keeps the indentation written into the text when it is parsed.
			obj.GetBimlFragment(csb, indentCount, true);
			var emittedXObject = XElement.Parse(csb.ToString(), LoadOptions.PreserveWhitespace);            
			// With no sibling element, the code appends the indent, the element, then a newline
			// and one level less indent, so the wrapper's closing tag stays aligned.
			if (afterXElement == null && listElement != null)
			{
				listElement.Add(new XText(CulturedStringBuilder.GetIndent(indentCount, listElement.Value)),
								emittedXObject,
								new XText(Environment.NewLine + CulturedStringBuilder.GetIndent(indentCount - 1)));
			}
			else if (afterXElement != null)
			{
				// Index 0 goes before the found element, with a newline after it. Any other index
				// goes after it, preceded by a newline and the indent, so each element stays on
				// its own line.
				if (index == 0)
					afterXElement.AddBeforeSelf(new XText(CulturedStringBuilder.GetIndent(indentCount)),
						emittedXObject,
						new XText(Environment.NewLine));
				else
					afterXElement.AddAfterSelf(new XText(Environment.NewLine + CulturedStringBuilder.GetIndent(indentCount)),
						emittedXObject);
			}
			// Set last, once the element is in place, so the item's mapping reports Categories.
			obj.XmlMapping.PropertyName = "Categories";
        }
        
        /// <summary>
        /// Gets or creates the Categories wrapper through XmlEmitter.GetListElement, passing the
        /// current count and the number added. It then inserts each new item in ascending index
        /// order from startingIndex.
        /// </summary>
        private void Categories_EmitCollectionAddWithWrapperXml(int startingIndex, int count)
        {
			var parentXObject = XmlEmitter.GetListElement(this.XmlMapping, this.BimlFile, "Categories", "http://schemas.ixvatro.com/Settings.xsd", this.Categories.Count, count);
			for (int i = 0; i < count; i++)
				this.Categories_EmitCollectionAddXml(startingIndex + i, parentXObject);
        }
        
		/// <summary>
		/// Removes the element for one removed item. It needs a mapping, an owning file, a mapped
		/// XElement and an existing wrapper; if any of these is missing, or no element is found at
		/// the position, nothing changes.
		/// </summary>
		private void Categories_EmitCollectionRemoveXml(int index, AstEngineCollectionAction action)
        {
            if (this.XmlMapping != null && this.BimlFile != null)
            {
                var mappingXElement = this.XmlMapping.GetXObject() as XElement;
                if(mappingXElement != null)
                {
					XName parentXName = XName.Get("Categories", "http://schemas.ixvatro.com/Settings.xsd");
                    var parentXObject = mappingXElement.Element(parentXName);
					if(parentXObject != null)
                    {                        
						var childXObject = XmlEmitter.GetTargetCollectionXElement(parentXObject, action.OldStartingIndex + index, true);
						if (childXObject != null)
						{
                            // The run of whitespace-only text nodes just before the element is
                            // removed first, so no blank line is left behind. The walk stops at
                            // the first node that is not text or has content.
                            var previousNode = childXObject.PreviousNode as XText;
                            while (previousNode != null && previousNode.ToString().Trim().Length == 0)
                            {
                                var beforePrevious = previousNode.PreviousNode as XText;
                                previousNode.Remove();
                                previousNode = beforePrevious;
                            }
                            childXObject.Remove();
						}
					}
				}
			}
        }
        
		/// <summary>
		/// Removes the entire Categories wrapper element, if one exists, under the same mapping and
		/// file guards as a single removal.
		/// </summary>
		private void Categories_EmitCollectionClearXml()
        {
            if (this.XmlMapping != null && this.BimlFile != null)
            {
                var mappingXElement = this.XmlMapping.GetXObject() as XElement;
                if(mappingXElement != null)
                {
					XName parentXName = XName.Get("Categories", "http://schemas.ixvatro.com/Settings.xsd");
                    var parentXObject = mappingXElement.Element(parentXName);
					if(parentXObject != null)
                    {                        
						parentXObject.Remove();
					}
				}
			}
        }
        
		/// <summary>
		/// Moves the element at oldIndex to newIndex. The move is skipped when there is no wrapper,
		/// fewer than two items, or no actual change of position.
		/// </summary>
		private void Categories_EmitCollectionMoveXml(int oldIndex, int newIndex)
		{
			if (this.XmlMapping != null && this.BimlFile != null)
			{
				XName parentXName = XName.Get("Categories", "http://schemas.ixvatro.com/Settings.xsd");
				var mappingXElement = this.XmlMapping.GetXObject() as XElement;
				if(mappingXElement != null)
				{
					var parentXObject = mappingXElement.Element(parentXName);
					if (parentXObject != null && this.Categories.Count > 1 && oldIndex != newIndex)
					{
						var movedXObject = XmlEmitter.GetTargetCollectionXElement(parentXObject, oldIndex, true);
						// After the removal the list holds one element fewer, so the last position
						// has no element to insert before. That position is handled by inserting
						// after the element at newIndex - 1.
						movedXObject.Remove();
						// Example with [a, b, c]: moving 0 to 2 removes a, leaving [b, c], then
						// adds it after c, giving [b, c, a]. Moving 2 to 0 removes c and adds it
						// before a, giving [c, a, b].
						if (newIndex == this.Categories.Count - 1)
						{
							XmlEmitter.GetTargetCollectionXElement(parentXObject, newIndex - 1, true).AddAfterSelf(movedXObject);
						}
						else
						{
							XmlEmitter.GetTargetCollectionXElement(parentXObject, newIndex, true).AddBeforeSelf(movedXObject);
						}	
					}
				}
			}
		}
        
        /// <summary>
        /// Replaces the element at index with the XObject already mapped to Categories[index],
        /// renamed to Category by XmlEmitter.ChangeXObjectName. The item's existing mapped node is
        /// used, not a freshly rendered fragment.
        /// </summary>
        private void Categories_EmitCollectionReplaceXml(int index)
        {
            if (this.XmlMapping != null && this.BimlFile != null)
            {
                var mappingXElement = this.XmlMapping.GetXObject() as XElement;
                if(mappingXElement != null)
                {
					XName parentXName = XName.Get("Categories", "http://schemas.ixvatro.com/Settings.xsd");
                    var parentXObject = mappingXElement.Element(parentXName);
					if(parentXObject != null)
                    {                        
                        var replacedXObject = XmlEmitter.GetTargetCollectionXElement(parentXObject, index, true);
                        var obj = this.Categories[index];
						var newXRoot = XName.Get("Category", "http://schemas.ixvatro.com/Settings.xsd");
						obj.ParentItem = this;
						var changedXElement = obj.XmlMapping.GetXObject();
					
						var updatedXObject = XmlEmitter.ChangeXObjectName(changedXElement, newXRoot);						
						obj.XmlMapping.PropertyName = "Categories";
                        replacedXObject.ReplaceWith(updatedXObject);
					}
				}
			}
        }
        
        /// <summary>
        /// Mirror of Categories_EmitCollectionXml for the Settings wrapper, including removal of
        /// the empty wrapper.
        /// </summary>
        private void Settings_EmitCollectionXml(AstEngineCollectionAction action)
        {
            if (action.ActionType == ActionType.CollectionAdd)
            {
				this.Settings_EmitCollectionAddWithWrapperXml(action.NewStartingIndex, action.NewItems.Count);
            }
            if (action.ActionType == ActionType.CollectionRemove)
            {
                for(int i=0;i < action.OldItems.Count;i++)
                {
					this.Settings_EmitCollectionRemoveXml(i, action);
                }
                if (this.Settings.Count == 0)
                    this.RemoveCollectionXmlElement("Settings");
            }
            if (action.ActionType == ActionType.CollectionClear)
            {
				this.Settings_EmitCollectionClearXml();
            }
            if (action.ActionType == ActionType.CollectionMove)
            {
                this.Settings_EmitCollectionMoveXml(action.OldStartingIndex, action.NewStartingIndex);
            }
            if (action.ActionType == ActionType.CollectionReplace)
            {
                this.Settings_EmitCollectionReplaceXml(action.NewStartingIndex);
            }
        }
                
        /// <summary>
        /// Mirror of Categories_EmitCollectionAddXml for Settings items; the indentation rules and
        /// the worked example there apply unchanged.
        /// </summary>
        private void Settings_EmitCollectionAddXml(int index, XElement listElement)
        {
			var afterXElement = XmlEmitter.GetTargetCollectionXElement(listElement, index, false);
            var obj = this.Settings[index];

			var indentCount = 0;
			if(afterXElement != null)
			{
				indentCount = XmlEmitter.GetLeftIndexCount(afterXElement);
			}
			else if(listElement != null)
            {
				indentCount = XmlEmitter.GetLeftIndexCount(listElement) + 1;
            }            
			
			obj.ParentItem = this;
			var csb = new CulturedStringBuilder();
			obj.GetBimlFragment(csb, indentCount, true);
			var emittedXObject = XElement.Parse(csb.ToString(), LoadOptions.PreserveWhitespace);            
			if (afterXElement == null && listElement != null)
			{
				listElement.Add(new XText(CulturedStringBuilder.GetIndent(indentCount, listElement.Value)),
								emittedXObject,
								new XText(Environment.NewLine + CulturedStringBuilder.GetIndent(indentCount - 1)));
			}
			else if (afterXElement != null)
			{
				if (index == 0)
					afterXElement.AddBeforeSelf(new XText(CulturedStringBuilder.GetIndent(indentCount)),
						emittedXObject,
						new XText(Environment.NewLine));
				else
					afterXElement.AddAfterSelf(new XText(Environment.NewLine + CulturedStringBuilder.GetIndent(indentCount)),
						emittedXObject);
			}
			obj.XmlMapping.PropertyName = "Settings";
        }
        
        /// <summary>
        /// Gets or creates the Settings wrapper and inserts each new setting in ascending index
        /// order, as the Categories version does.
        /// </summary>
        private void Settings_EmitCollectionAddWithWrapperXml(int startingIndex, int count)
        {
			var parentXObject = XmlEmitter.GetListElement(this.XmlMapping, this.BimlFile, "Settings", "http://schemas.ixvatro.com/Settings.xsd", this.Settings.Count, count);
			for (int i = 0; i < count; i++)
				this.Settings_EmitCollectionAddXml(startingIndex + i, parentXObject);
        }
        
		/// <summary>
		/// Mirror of Categories_EmitCollectionRemoveXml for one Settings element and the whitespace
		/// that leads it.
		/// </summary>
		private void Settings_EmitCollectionRemoveXml(int index, AstEngineCollectionAction action)
        {
            if (this.XmlMapping != null && this.BimlFile != null)
            {
                var mappingXElement = this.XmlMapping.GetXObject() as XElement;
                if(mappingXElement != null)
                {
					XName parentXName = XName.Get("Settings", "http://schemas.ixvatro.com/Settings.xsd");
                    var parentXObject = mappingXElement.Element(parentXName);
					if(parentXObject != null)
                    {                        
						var childXObject = XmlEmitter.GetTargetCollectionXElement(parentXObject, action.OldStartingIndex + index, true);
						if (childXObject != null)
						{
                            var previousNode = childXObject.PreviousNode as XText;
                            while (previousNode != null && previousNode.ToString().Trim().Length == 0)
                            {
                                var beforePrevious = previousNode.PreviousNode as XText;
                                previousNode.Remove();
                                previousNode = beforePrevious;
                            }
                            childXObject.Remove();
						}
					}
				}
			}
        }
        
		/// <summary>
		/// Removes the whole Settings wrapper, if present.
		/// </summary>
		private void Settings_EmitCollectionClearXml()
        {
            if (this.XmlMapping != null && this.BimlFile != null)
            {
                var mappingXElement = this.XmlMapping.GetXObject() as XElement;
                if(mappingXElement != null)
                {
					XName parentXName = XName.Get("Settings", "http://schemas.ixvatro.com/Settings.xsd");
                    var parentXObject = mappingXElement.Element(parentXName);
					if(parentXObject != null)
                    {                        
						parentXObject.Remove();
					}
				}
			}
        }
        
		/// <summary>
		/// Mirror of Categories_EmitCollectionMoveXml, using the Settings count for the
		/// last-position case.
		/// </summary>
		private void Settings_EmitCollectionMoveXml(int oldIndex, int newIndex)
		{
			if (this.XmlMapping != null && this.BimlFile != null)
			{
				XName parentXName = XName.Get("Settings", "http://schemas.ixvatro.com/Settings.xsd");
				var mappingXElement = this.XmlMapping.GetXObject() as XElement;
				if(mappingXElement != null)
				{
					var parentXObject = mappingXElement.Element(parentXName);
					if (parentXObject != null && this.Settings.Count > 1 && oldIndex != newIndex)
					{
						var movedXObject = XmlEmitter.GetTargetCollectionXElement(parentXObject, oldIndex, true);
						movedXObject.Remove();
						if (newIndex == this.Settings.Count - 1)
						{
							XmlEmitter.GetTargetCollectionXElement(parentXObject, newIndex - 1, true).AddAfterSelf(movedXObject);
						}
						else
						{
							XmlEmitter.GetTargetCollectionXElement(parentXObject, newIndex, true).AddBeforeSelf(movedXObject);
						}	
					}
				}
			}
		}
        
        /// <summary>
        /// Mirror of Categories_EmitCollectionReplaceXml, except that the new element name depends
        /// on the item's runtime subtype.
        /// </summary>
        private void Settings_EmitCollectionReplaceXml(int index)
        {
            if (this.XmlMapping != null && this.BimlFile != null)
            {
                var mappingXElement = this.XmlMapping.GetXObject() as XElement;
                if(mappingXElement != null)
                {
					XName parentXName = XName.Get("Settings", "http://schemas.ixvatro.com/Settings.xsd");
                    var parentXObject = mappingXElement.Element(parentXName);
					if(parentXObject != null)
                    {                        
                        var replacedXObject = XmlEmitter.GetTargetCollectionXElement(parentXObject, index, true);
                        var obj = this.Settings[index];
						// The tests run in the order shown and stop at the first match; newXRoot
						// stays null for an item that is none of the five types.
						var newXRoot = (XName)null;
						if(obj is BundleBooleanSetting)
							newXRoot = XName.Get("BooleanSetting", "http://schemas.ixvatro.com/Settings.xsd");
						else if(obj is BundleInt32Setting)
							newXRoot = XName.Get("Int32Setting", "http://schemas.ixvatro.com/Settings.xsd");
						else if(obj is BundleInt64Setting)
							newXRoot = XName.Get("Int64Setting", "http://schemas.ixvatro.com/Settings.xsd");
						else if(obj is BundleStringSetting)
							newXRoot = XName.Get("StringSetting", "http://schemas.ixvatro.com/Settings.xsd");
						else if(obj is BundleSelectSetting)
							newXRoot = XName.Get("SelectSetting", "http://schemas.ixvatro.com/Settings.xsd");
						obj.ParentItem = this;
						var changedXElement = obj.XmlMapping.GetXObject();
					
						var updatedXObject = XmlEmitter.ChangeXObjectName(changedXElement, newXRoot);						
						obj.XmlMapping.PropertyName = "Settings";
                        replacedXObject.ReplaceWith(updatedXObject);
					}
				}
			}
        }

		/// <summary>
		/// Removes the named wrapper once its collection is empty, but only when the wrapper holds
		/// no comment nodes, so comments are kept in place.
		/// </summary>
		private void RemoveCollectionXmlElement(string propertyName)
        {
            if (this.XmlMapping != null && this.BimlFile != null)
            {
                var mappingXElement = this.XmlMapping.GetXObject() as XElement;
                if(mappingXElement != null)
                {
                    var collectionElement = mappingXElement.Element(XName.Get(propertyName, "http://schemas.ixvatro.com/Settings.xsd"));
                    if (collectionElement != null && !collectionElement.Nodes().OfType<XComment>().Any())
                    {
                        // Every consecutive text node immediately before the wrapper is removed,
                        // whether or not it is whitespace, up to the first sibling that is not
                        // text.
                        var previousNode = collectionElement.PreviousNode as XText;
                        while (previousNode != null)
                        {
                            var beforePrevious = previousNode.PreviousNode as XText;
                            previousNode.Remove();
                            previousNode = beforePrevious;
                        }
                        collectionElement.Remove();
                    }
                    // If the mapped element is left with no child elements, no comments and only
                    // whitespace text, its remaining nodes are cleared so no stray whitespace
                    // stays inside it.
                    if (!mappingXElement.HasElements && !mappingXElement.Nodes().OfType<XComment>().Any() && string.IsNullOrWhiteSpace(mappingXElement.Value))
                        mappingXElement.RemoveNodes();
                }
            }
        }
        #endregion //Object Emit Methods        
        
        #region AstNode Support Methods
        /// <summary>
        /// Sets the defaults directly on the fields, using the same values as
        /// CanCollapseDefaultValue and IsCollapsedDefaultValue. Each collection is given this item
        /// as parent and the property name that NotifyCollectionPropertyChanged dispatches on.
        /// </summary>
        private void InitializeAstNode()
        {
			this._canCollapse = true;
			this._isCollapsed = false;
			this._categories = new VulcanCollection < BundleSettingCategory >();
			this._categories.ParentItem = this;
			this._categories.PropertyName = "Categories";
			this._settings = new VulcanCollection < BundleSettingBase >();
			this._settings.ParentItem = this;
			this._settings.PropertyName = "Settings";
        }

		/// <summary>
		/// Backing field for IsInBrokenLiveBimlScript. Unlike the two flags, it has no read-only
		/// gate and no explicit-set tracking.
		/// </summary>
		private bool _isInBrokenLiveBimlScript;
        
        /// <summary>
        /// Specifies this item was not compiled in the LiveBimlBuilder as a result of having an error.  Should not be set explicitly.
        /// </summary>
		[Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
		public override bool IsInBrokenLiveBimlScript
		{
		  get {
			  return _isInBrokenLiveBimlScript;
		  }
		  set {	
			// Only an actual change raises an event. The attached target is then sent a
			// notification named TemplateIcon16, not this property's own name.
			if(_isInBrokenLiveBimlScript != value)
			{
			  bool oldvalue = _isInBrokenLiveBimlScript;
			  _isInBrokenLiveBimlScript = value;
			  this.VulcanOnPropertyChanged("IsInBrokenLiveBimlScript", oldvalue, _isInBrokenLiveBimlScript);
			  if (this.PropertyChangeNotificationTarget != null)
			  {
					this.PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("TemplateIcon16"));
			  }
			}
		  }
		}
        
        /// <summary>
        /// This method should be used whenever the Ast tree is rebuilt to account for
		/// changes in the tree. The final tree should have all parent AstNode's properties
		/// initialized properly as well as all SymbolTables.
        /// </summary>
        public override VulcanCollection<IFrameworkItem> DefinedAstNodes()
		{
			// Returns the base's nodes, then the direct children from Categories, then those from
			// Settings. Grandchildren are not added here, and each collection is null-guarded.
			var nodes = new VulcanCollection<IFrameworkItem>();
			nodes.AddRange(base.DefinedAstNodes());
			if (this._categories != null) 
			{
				foreach(var r in this._categories)
				{
					nodes.Add(r);
				}
			}
			if (this._settings != null) 
			{
				foreach(var r in this._settings)
				{
					nodes.Add(r);
				}
			}
			return nodes;
		}
        
		/// <summary>
		/// Returns the schema local name to be used when emitting the XML tag.
        /// </summary>
		/// <returns>Schema local name.</returns>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
		public override string GetSchemaLocalName()
        {
			// A null property name and the root's SettingCategories property both render as
			// Category, just like a nested item under Categories. Any other name defers to the
			// base.
			if (XmlMapping.PropertyName == "SettingCategories" || XmlMapping.PropertyName == null) 
			{
				return "Category";
			}
			if (XmlMapping.PropertyName == "Categories") 
			{
				return "Category";
			}
			return base.GetSchemaLocalName();
        }
        
		/// <summary>
		/// Used to retrieve the SymbolTable objects from each ancestor type that can contain
		/// symbols that the current object can reference/bind to.
        /// </summary>
		/// <returns>Enumerator for IScopeBoundary objects in order of closest to furthest.</returns>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
		public override IEnumerable<IScopeBoundary> BindingScopeBoundaries()
        {
			// Only this item's own scope boundary is returned; no ancestor boundaries are added
			// here.
			return new List<IScopeBoundary>() { ScopeBoundary };
        }
        #endregion //AstNode Support Methods
        
        #region Duplicate Methods
        /// <summary>
        /// This method duplicates this object instance and its entire descendant
        /// structure intelligently based on parent-child and reference relationships.
        /// </summary>
        /// <returns>Duplicated and returned object reference.</returns>
        public override IFrameworkItem Duplicate()
		{
			// All the overloads funnel into Duplicate(parentItem, duplicateMapping). Overloads
			// without a parent keep the current ParentItem, and overloads without a mapping start
			// with an empty dictionary.
			return this.Duplicate(this.ParentItem);
		}    
        
        /// <summary>
        /// This method duplicates this object instance and its entire descendant
        /// structure intelligently based on parent-child and reference relationships.
        /// </summary>
        /// <param name="duplicateMapping">Mapping of source to duplicated outputs.</param>
        /// <returns>Duplicated and returned object reference.</returns>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem Duplicate(Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
		{
			return this.Duplicate(this.ParentItem, duplicateMapping);
		}    
				
		/// <summary>
		/// This method duplicates this object instance and its entire descendant
		/// structure intelligently based on parent-child and reference relationships.
        /// </summary>
        /// <param name="parentItem">Parent item that the duplicated item is a child of.</param>
        /// <returns>Duplicated and returned object reference.</returns>
        public override IFrameworkItem Duplicate(IFrameworkItem parentItem)
		{
			return this.Duplicate(parentItem, new Dictionary<IFrameworkItem, IFrameworkItem>());
		}
        
		/// <summary>
		/// This method duplicates this object instance and its entire descendant
		/// structure intelligently based on parent-child and reference relationships.
        /// </summary>
        /// <param name="parentItem">Parent item that the duplicated item is a child of.</param>
        /// <param name="duplicateMapping">Mapping of source to duplicated outputs.</param>
        /// <returns>Duplicated and returned object reference.</returns>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem Duplicate(IFrameworkItem parentItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
			// The code that follows requires the mapping to hold an entry for this item and, in
			// DuplicateInto, one for every child. A missing entry throws KeyNotFoundException from
			// the dictionary indexer.
			SymbolTable.GetSourceToDuplicateDefinitionMappings(this, parentItem, duplicateMapping);
			this.DuplicateInto(duplicateMapping[this], duplicateMapping);
			return duplicateMapping[this];
		}

        /// <summary>
        /// This method duplicates this object instance and its entire descendant
        /// structure intelligently based on parent-child and reference relationships.
        /// </summary>
        /// <param name="targetItem">Target of the duplication.</param>
        /// <param name="duplicateMapping">Mapping of source to duplicated outputs.</param>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
			// Base members are duplicated first. The type check then requires the target to be a
			// BundleSettingCategory or a subclass, and otherwise throws ArgumentException.
			base.DuplicateInto(targetItem, duplicateMapping);
			if (targetItem == null || !typeof(BundleSettingCategory).IsAssignableFrom(targetItem.GetType()))
				throw new ArgumentException("Provided target node is not of the correct type.");

            var typedTarget = (BundleSettingCategory)targetItem;
            // Assigned through the target's setters, so its read-only gate and change events
            // apply.
            typedTarget.CanCollapse = this.CanCollapse;
            typedTarget.IsCollapsed = this.IsCollapsed;
            // Each child's companion is taken from the mapping and added to the target's
            // collection before its own contents are filled in, which keeps the source order.
            foreach (BundleSettingCategory item in this.Categories)
            {
                var companion = duplicateMapping[item];
                typedTarget.Categories.Add((BundleSettingCategory)companion);
                item.DuplicateInto(companion, duplicateMapping);
            }
            foreach (BundleSettingBase item in this.Settings)
            {
                var companion = duplicateMapping[item];
                typedTarget.Settings.Add((BundleSettingBase)companion);
                item.DuplicateInto(companion, duplicateMapping);
            }
        }
        
        
		/// <summary>
		/// This method duplicates the (single) object definition without regard for any
		/// of its child owned objects or its references.
        /// </summary>
        /// <param name="parentItem">Parent item that the duplicated item is a child of.</param>
        /// <returns>Duplicated and returned object reference.</returns>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
		public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
		{
			// A husk is a new instance with default values and empty collections under the given
			// parent. Only the mapping's property name and element name are carried over, so
			// GetSchemaLocalName gives the same answer for it.
			var item = new BundleSettingCategory(parentItem);
			item.XmlMapping.PropertyName = this.XmlMapping.PropertyName;
			item.XmlMapping.XmlElementName = this.XmlMapping.XmlElementName;
			return item;
		}
        #endregion //Duplicate Methods
        
        #region Json Methods
        /// <summary>
        /// Returns the Json structure reprenting this object.
        /// </summary>
        /// <param name="includeGuid">GUID</param>
        /// <param name="includeScopedName">Full name</param>
		/// <param name="camelCaseNames">Camel case name</param>
        /// <param name="includeObjectType">Include object type</param>
        /// <param name="includeDefaultValues">Include default property values.</param>
        /// <param name="includeNullValues">Include null properties</param>
        /// <param name="includeEmptyCollections">Include empty collections</param>
        /// <param name="builder">Provided StringBuilder to append to.</param>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            // includeLeadingComma is threaded through every writer, so each property after the
            // first written one gets a comma prefix.
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            // Only non-default values are written, unless includeDefaultValues is set: CanCollapse
            // when it is false, IsCollapsed when it is true. Example: CanCollapse false, with
            // camelCaseNames and a property already written, appends ,"canCollapse": false.
            if(!this.CanCollapse || includeDefaultValues)
            {
                builder.AppendFormat("{0}\"{1}\": {2}",
                    includeLeadingComma ? "," : string.Empty,
					camelCaseNames ? "canCollapse" : "CanCollapse",
                    this.CanCollapse.ToString().ToLowerInvariant());
                includeLeadingComma = true;
            }
            if(this.IsCollapsed || includeDefaultValues)
            {
                builder.AppendFormat("{0}\"{1}\": {2}",
                    includeLeadingComma ? "," : string.Empty,
					camelCaseNames ? "isCollapsed" : "IsCollapsed",
                    this.IsCollapsed.ToString().ToLowerInvariant());
                includeLeadingComma = true;
            }
			// A collection is written when it is non-empty or includeEmptyCollections is set. A
			// newline follows the opening bracket, JsonEmitter.ProcessJsonPropertyList writes the
			// items, and the closing bracket ends a line.
			int categoriesCount = this.Categories.Count();
			if(includeEmptyCollections || categoriesCount > 0)
			{
				builder.AppendFormat("{0}\"{1}\": [",
					includeLeadingComma ? "," : string.Empty,
					camelCaseNames ? "categories" : "Categories");
                builder.AppendLine();
				includeLeadingComma = true;
				JsonEmitter.ProcessJsonPropertyList(builder, false, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, this.Categories);
				builder.AppendLine("]");
			}
			int settingsCount = this.Settings.Count();
			if(includeEmptyCollections || settingsCount > 0)
			{
				builder.AppendFormat("{0}\"{1}\": [",
					includeLeadingComma ? "," : string.Empty,
					camelCaseNames ? "settings" : "Settings");
                builder.AppendLine();
				includeLeadingComma = true;
				JsonEmitter.ProcessJsonPropertyList(builder, false, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, this.Settings);
				builder.AppendLine("]");
			}
        }
        #endregion //Json Methods
        #region XmlParsePath methods
        
        /// <summary>
        /// Returns Reflection Information of the object from the xpath syntax
        /// </summary>
        /// <param name="input">Parse path to return information for.</param>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static ICustomAttributeProvider GetReflectionInfoFromXmlParsePath(string input)
        {
            // Resolves a slash-separated path one segment at a time, using ordinal comparison. A
            // single segment names a property of this type. Otherwise a collection name is
            // followed by a child element name: on its own that name yields the child's type, and
            // any further segments go to that type's resolver. Example:
            // Categories/Category/IsCollapsed recurses on IsCollapsed and returns its
            // PropertyInfo; Settings/Int32Setting returns typeof(BundleInt32Setting).
            var index = input.IndexOf("/", StringComparison.Ordinal);
            if (index < 0)
            {
                if (input == "CanCollapse")
                    return typeof(BundleSettingCategory).GetProperty("CanCollapse");
                if (input == "IsCollapsed")
                    return typeof(BundleSettingCategory).GetProperty("IsCollapsed");
                if (input == "Categories")
                    return typeof(BundleSettingCategory).GetProperty("Categories");
                if (input == "Settings")
                    return typeof(BundleSettingCategory).GetProperty("Settings");
            }
            else
            {
                var name = input.Substring(0, index);
                var remainder = input.Substring(index + 1);
                // Under Categories, only Category is accepted as the next segment; any other name
                // falls through to the base resolver.
                if (name == "Categories")
                {
                    index = remainder.IndexOf("/", StringComparison.Ordinal);
                    if (index < 0)
                    {
                        if (remainder == "Category")
                            return typeof(BundleSettingCategory);
                    }
                    else
                    {
                        name = remainder.Substring(0, index);
                        remainder = remainder.Substring(index + 1);
                        if (name == "Category")
                        {
                            return GetReflectionInfoFromXmlParsePath(remainder);
                        }
                    }   
                }
                // Under Settings, the five setting element names are accepted; longer paths are
                // handed to the matching subtype's static resolver.
                if (name == "Settings")
                {
                    index = remainder.IndexOf("/", StringComparison.Ordinal);
                    if (index < 0)
                    {
                        if (remainder == "BooleanSetting")
                            return typeof(BundleBooleanSetting);
                        if (remainder == "Int32Setting")
                            return typeof(BundleInt32Setting);
                        if (remainder == "Int64Setting")
                            return typeof(BundleInt64Setting);
                        if (remainder == "StringSetting")
                            return typeof(BundleStringSetting);
                        if (remainder == "SelectSetting")
                            return typeof(BundleSelectSetting);
                    }
                    else
                    {
                        name = remainder.Substring(0, index);
                        remainder = remainder.Substring(index + 1);
                        if (name == "BooleanSetting")
                        {
                            return BundleBooleanSetting.GetReflectionInfoFromXmlParsePath(remainder);
                        }
                        if (name == "Int32Setting")
                        {
                            return BundleInt32Setting.GetReflectionInfoFromXmlParsePath(remainder);
                        }
                        if (name == "Int64Setting")
                        {
                            return BundleInt64Setting.GetReflectionInfoFromXmlParsePath(remainder);
                        }
                        if (name == "StringSetting")
                        {
                            return BundleStringSetting.GetReflectionInfoFromXmlParsePath(remainder);
                        }
                        if (name == "SelectSetting")
                        {
                            return BundleSelectSetting.GetReflectionInfoFromXmlParsePath(remainder);
                        }
                    }   
                }
            }
            // Anything not matched here, including a recognised prefix with an unknown tail, is
            // passed whole to the base type's resolver.
            return NamedBundleItem.GetReflectionInfoFromXmlParsePath(input);
        }
        
        #endregion //XmlParsePath Methods
        
        #region Potential Parent Mapping Methods
        /// <summary>
        /// Returns the collection of properties that this object could possibly a member of.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static IEnumerable<PropertyInfo> GetPotentialParentProperties()
        {
            // BundleRoot.SettingCategories is the one property listed, which matches the
            // SettingCategories case in GetSchemaLocalName.
            return new List<PropertyInfo>()
                {
                    typeof(BundleRoot).GetProperty("SettingCategories"),
                };
        }
        #endregion //Potential Parent Mapping Methods
        
        #region Structure Equality Methods
        /// <summary>
        /// Two objects are structurally equal if their types are the same and their properties and children have the same engine determined names (the Name property for BundleItems).
        /// </summary>
        public override bool StructureEquals(object value)
        {
            // Null or any value that is not a BundleSettingCategory compares unequal.
            var typedValue = value as BundleSettingCategory;
            return typedValue != null && StructureEquals(typedValue);
        }

        /// <summary>
        /// Two objects are structurally equal if their types are the same and their properties and children have the same engine determined names (the Name property for BundleItems).
        /// </summary>
        private bool StructureEquals(BundleSettingCategory value)
        {
            // Compares the base members, both flags, then each collection by count and position.
            // Identical references at a position are skipped. Otherwise a null item on this side
            // fails, and the item's own StructureEquals decides, which also fails for a null on
            // the other side. Order matters: the same children in another order compare unequal.
            if (!base.StructureEquals(value)) return false;
            if (this.CanCollapse != value.CanCollapse) return false;
            if (this.IsCollapsed != value.IsCollapsed) return false;
                                    if (this.Categories.Count != value.Categories.Count) 
            { 
                 return false;
            }
            for (int i = 0; i < this.Categories.Count; i++) 
            {
                if (!Object.ReferenceEquals(this.Categories[i], value.Categories[i]))
                {
                    if (this.Categories[i] == null || !this.Categories[i].StructureEquals(value.Categories[i])) 
                    { 
                         return false;
                    }
                }
            }
                                                            if (this.Settings.Count != value.Settings.Count) 
            { 
                 return false;
            }
            for (int i = 0; i < this.Settings.Count; i++) 
            {
                if (!Object.ReferenceEquals(this.Settings[i], value.Settings[i]))
                {
                    if (this.Settings[i] == null || !this.Settings[i].StructureEquals(value.Settings[i])) 
                    { 
                         return false;
                    }
                }
            }
            return true;
        }
        #endregion //Structure Equality Methods
        
        #region Public Method Support Methods
		/// <summary>
		/// Gets the friendly name of a type (removing placeholders).
		/// </summary>
		public static string FriendlyTypeNameStatic => "BundleSettingCategory";

		/// <summary>
		/// Gets the friendly name of a instantiated object type (removing placeholders).
		/// </summary>
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Advanced)]
		public override string FriendlyTypeName 
        {
			get
			{
				// Instances report the same fixed name as the static property.
				return FriendlyTypeNameStatic;
			}
		}
        
        /// <summary>
        /// Must recursively gather all items referenced by this item or its descendant items but
        /// ONLY by DEFINED object instances.  No references or unbound bindings are to be included.
        /// This ensures that only the actual resolved values are considered.
        /// </summary>
        /// <returns>IEnumerable of tuples consisting of the DEFINED object instance 
        /// referring to either a reference or unbound object,
        /// the property path it is using as this includes collection property indexing, 
        /// and its resolved IReferenceableItem referred to object.</returns>
        public override IEnumerable<Ixvatro.Utility.Tuples.Tuple<IFrameworkItem, string, IReferenceableItem>> GetAllItemsReferencedByDefinedSuccessors()
        {
            // Gathers the base's entries, then recurses into every nested category and setting, so
            // the result covers the whole subtree in collection order.
            var frameworkItemReferences = new List<Ixvatro.Utility.Tuples.Tuple<IFrameworkItem, string, IReferenceableItem>>();
			frameworkItemReferences.AddRange(base.GetAllItemsReferencedByDefinedSuccessors());
            foreach (var item in Categories)
                frameworkItemReferences.AddRange(item.GetAllItemsReferencedByDefinedSuccessors());
            foreach (var item in Settings)
                frameworkItemReferences.AddRange(item.GetAllItemsReferencedByDefinedSuccessors());
            return frameworkItemReferences;
        }
        #endregion //Public Method Support Methods
        
        #region Simple Parser Methods
        /// <summary>
        /// This method parses all attributes of the object itself.
        /// </summary>
        /// <param name="attribute">Attribute to parse.</param>
        /// <param name="context">Context object of the calling parser.</param>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            // Both flags accept whatever bool.TryParse accepts: true or false in any letter case,
            // with surrounding whitespace. Any other text leaves the current value as it is, but
            // the attribute is still annotated.
            if(attribute.Name == (XName)"CanCollapse")
            {
                bool value;
				if (bool.TryParse(attribute.Value, out value))
				{
					// Assigned through the setter. An attribute equal to the current value, such
					// as CanCollapse="true" on a fresh item, leaves the explicit flag false, so
					// later emits leave the attribute alone; CanCollapse="false" sets the flag.
					this.CanCollapse = value; 
				}					
				// The attribute is annotated with this item and with the property name. The method
				// then returns, so the base never sees these attributes; MergeFrom later swaps the
				// item annotation.
				attribute.AddAnnotation(this);
                attribute.AddAnnotation("CanCollapse");
                return;
            }
            if(attribute.Name == (XName)"IsCollapsed")
            {
                bool value;
				if (bool.TryParse(attribute.Value, out value))
				{
					this.IsCollapsed = value; 
				}					
				attribute.AddAnnotation(this);
                attribute.AddAnnotation("IsCollapsed");
                return;
            }
			base.ParseAttribute(attribute, context);
        }

        /// <summary>
        /// This method parses all elements of the object itself.
        /// </summary>
        /// <param name="child">Element to parse.</param>
        /// <param name="context">Context object of the calling parser.</param>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        protected override void ParseChild(XElement child, ParserContext context)
        {
            // Only the wrapper elements Categories and Settings in the context's default namespace
            // are handled here; every other child goes to the base.
            if (child.Name == XName.Get("Categories", context.LanguageSettings.DefaultXmlNamespace))
            {
                // index counts only recognised child elements, so XmlMapping.Index matches the
                // item's position in the collection. Unrecognised elements inside the wrapper are
                // skipped silently.
                var index = 0;
                foreach (var c in child.Elements())
                {
                    if (c.Name == XName.Get("Category", context.LanguageSettings.DefaultXmlNamespace))
                    {
                        // Each child is created under this parent, tied to the file, given its
                        // mapping index and property name, and parsed in its own sub-context. Only
                        // then is it added, so the collection receives a fully parsed item.
                        var childItem = new BundleSettingCategory(this);
                        childItem.BimlFile = context.BimlFile;
                        childItem.XmlMapping.Index = index++;
                        childItem.XmlMapping.PropertyName = "Categories";
                        childItem.XmlMapping.FlowFile = context.BimlFile;
                        childItem.ForceDisableIncrementalChangeTracking = context.LanguageSettings.ForceDisableIncrementalChangeTracking;
                        var childContext = context.CreateSubContext(c, childItem);
                        childItem.ParseInto(childContext);
                        this.Categories.Add(childItem);
                    }
                }
            }
            else if (child.Name == XName.Get("Settings", context.LanguageSettings.DefaultXmlNamespace))
            {
                var index = 0;
                foreach (var c in child.Elements())
                {
					// Each recognised element name creates the matching setting subtype and goes
					// through the same steps as a category, sharing one index counter.
					if (c.Name == XName.Get("BooleanSetting", context.LanguageSettings.DefaultXmlNamespace))
					{
						var childItem = new BundleBooleanSetting(this);
						childItem.BimlFile = context.BimlFile;
						childItem.XmlMapping.Index = index++;
						childItem.XmlMapping.PropertyName = "Settings";
						childItem.XmlMapping.FlowFile = context.BimlFile;
						childItem.ForceDisableIncrementalChangeTracking = context.LanguageSettings.ForceDisableIncrementalChangeTracking;
						var childContext = context.CreateSubContext(c, childItem);
						childItem.ParseInto(childContext);
						this.Settings.Add(childItem);
					}
					else if (c.Name == XName.Get("Int32Setting", context.LanguageSettings.DefaultXmlNamespace))
					{
						var childItem = new BundleInt32Setting(this);
						childItem.BimlFile = context.BimlFile;
						childItem.XmlMapping.Index = index++;
						childItem.XmlMapping.PropertyName = "Settings";
						childItem.XmlMapping.FlowFile = context.BimlFile;
						childItem.ForceDisableIncrementalChangeTracking = context.LanguageSettings.ForceDisableIncrementalChangeTracking;
						var childContext = context.CreateSubContext(c, childItem);
						childItem.ParseInto(childContext);
						this.Settings.Add(childItem);
					}
					else if (c.Name == XName.Get("Int64Setting", context.LanguageSettings.DefaultXmlNamespace))
					{
						var childItem = new BundleInt64Setting(this);
						childItem.BimlFile = context.BimlFile;
						childItem.XmlMapping.Index = index++;
						childItem.XmlMapping.PropertyName = "Settings";
						childItem.XmlMapping.FlowFile = context.BimlFile;
						childItem.ForceDisableIncrementalChangeTracking = context.LanguageSettings.ForceDisableIncrementalChangeTracking;
						var childContext = context.CreateSubContext(c, childItem);
						childItem.ParseInto(childContext);
						this.Settings.Add(childItem);
					}
					else if (c.Name == XName.Get("StringSetting", context.LanguageSettings.DefaultXmlNamespace))
					{
						var childItem = new BundleStringSetting(this);
						childItem.BimlFile = context.BimlFile;
						childItem.XmlMapping.Index = index++;
						childItem.XmlMapping.PropertyName = "Settings";
						childItem.XmlMapping.FlowFile = context.BimlFile;
						childItem.ForceDisableIncrementalChangeTracking = context.LanguageSettings.ForceDisableIncrementalChangeTracking;
						var childContext = context.CreateSubContext(c, childItem);
						childItem.ParseInto(childContext);
						this.Settings.Add(childItem);
					}
					else if (c.Name == XName.Get("SelectSetting", context.LanguageSettings.DefaultXmlNamespace))
					{
						var childItem = new BundleSelectSetting(this);
						childItem.BimlFile = context.BimlFile;
						childItem.XmlMapping.Index = index++;
						childItem.XmlMapping.PropertyName = "Settings";
						childItem.XmlMapping.FlowFile = context.BimlFile;
						childItem.ForceDisableIncrementalChangeTracking = context.LanguageSettings.ForceDisableIncrementalChangeTracking;
						var childContext = context.CreateSubContext(c, childItem);
						childItem.ParseInto(childContext);
						this.Settings.Add(childItem);
					}}
            }
            else
            {
                base.ParseChild(child, context);
            }	
        }
        #endregion // Simple Parser Methods
        #region Default Values
        /// <summary>
        /// Default value for the CanCollapse property.
        /// </summary>
        public static bool CanCollapseDefaultValue => true;
        /// <summary>
        /// Default value for the IsCollapsed property.
        /// </summary>
        public static bool IsCollapsedDefaultValue => false;

        /// <summary>
        /// Returns the default value for a particular property of this type.
        /// </summary>
        /// <param name="propertyName">Name of the property to get default value for.</param>
        /// <returns></returns>
        public new static object GetDefaultValue(string propertyName)
        {
            // Hides the base static method. Unknown names fall through to
            // NamedBundleItem.GetDefaultValue, and the values are returned boxed.
            if(propertyName == "CanCollapse")
                return BundleSettingCategory.CanCollapseDefaultValue;
            if(propertyName == "IsCollapsed")
                return BundleSettingCategory.IsCollapsedDefaultValue;
            return NamedBundleItem.GetDefaultValue(propertyName);
        }

        /// <summary>
        /// Returns the default value for a particular property of this type.
        /// </summary>
        /// <typeparam name="T">Type to cast the result as.</typeparam>
        /// <param name="propertyName">Name of the property to get default value for.</param>
        /// <returns></returns>
        public new static T GetDefaultValue<T>(string propertyName)
        {
            // This is an unboxing cast, so T must match the stored type exactly, for example bool
            // for CanCollapse, or the cast throws InvalidCastException.
            return (T)GetDefaultValue(propertyName);
        }
        #endregion //Default Values
        #region Biml Fragment
		/// <summary>
		/// Generates a Biml fragment from this object instance (definition only).
		/// </summary>
		/// <param name="builder">Builder to append fragment to.</param>
		/// <param name="indentCount">Number of tabs to place in front of the fragment.</param>
        /// <param name="includeDefaultNamespace">Include default XML namespace</param>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
		public override void GetBimlFragment(CulturedStringBuilder builder, int indentCount, bool includeDefaultNamespace)
		{
			// Renders this item as indented element text. It writes an opening tag with attributes
			// and an optional namespace declaration for standalone parsing. It then writes either
			// a self-closing end, or the children at indentCount + 1 followed by a closing tag.
			string schemaLocalName = this.GetSchemaLocalName();
			builder.Append(indentCount, "<{0}", schemaLocalName);
			this.GetBimlAttributeFragment(builder);
            if (includeDefaultNamespace)
				builder.Append(" xmlns=\"http://schemas.ixvatro.com/Settings.xsd\"");
			// HasAnyBimlChildNodes must agree with GetBimlChildFragment. Otherwise a self-closing
			// tag would drop real children, or an element with nothing in it would get a separate
			// closing tag.
			if(!this.HasAnyBimlChildNodes())
			{
				builder.AppendLine(" />");
			} 
			else
			{
				builder.AppendLine(">");
				this.GetBimlChildFragment(builder, indentCount + 1);
				builder.AppendLine(indentCount, "</{0}>", schemaLocalName);		
			}
		}

		/// <summary>
		/// Generates a Biml attribute fragment from this object instance (definition only).
		/// </summary>
		/// <param name="builder">Builder to append fragment to.</param>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
		protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
		{
			base.GetBimlAttributeFragment(builder);
            // Attributes appear only for non-default values, whatever the explicit-set flags used
            // by the emit methods say. Example: CanCollapse false adds CanCollapse="false"; with
            // both flags at their defaults nothing is added.
            if (!this.CanCollapse)
			{
				builder.Append(" CanCollapse=\"{0}\"", this.CanCollapse.ToString().ToLowerInvariant());
			}
			if (this.IsCollapsed)
			{
				builder.Append(" IsCollapsed=\"{0}\"", this.IsCollapsed.ToString().ToLowerInvariant());
			}
			return;
        }

		/// <summary>
		/// Generates a Biml fragment from this object instance (definition only).
		/// </summary>
		/// <param name="builder">Builder to append fragment to.</param>
		/// <param name="indentCount">Number of tabs to place in front of the fragment.</param>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        protected override bool GetBimlChildFragment(CulturedStringBuilder builder, int indentCount)
		{
            // Base children come first. Each non-empty collection is wrapped in its own element
            // without a namespace, and its items are rendered with includeDefaultNamespace false,
            // so they share the enclosing default namespace.
            var hasOutput = base.GetBimlChildFragment(builder, indentCount);
			if(this.Categories.Count > 0)
			{
				hasOutput = true;
				builder.AppendLine(indentCount, "<Categories>");
				foreach(var item in this.Categories)
				{
					item.GetBimlFragment(builder, indentCount + 1, false);
				}
				builder.AppendLine(indentCount, "</Categories>");
			}
			if(this.Settings.Count > 0)
			{
				hasOutput = true;
				builder.AppendLine(indentCount, "<Settings>");
				foreach(var item in this.Settings)
				{
					item.GetBimlFragment(builder, indentCount + 1, false);
				}
				builder.AppendLine(indentCount, "</Settings>");
			}
			// True when the base or either collection wrote anything.
			return hasOutput;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        protected override bool HasAnyBimlChildNodes()
        {
            // Empty collections count as no content, matching the Count checks in
            // GetBimlChildFragment.
            return this.Categories.Count > 0 || this.Settings.Count > 0 || base.HasAnyBimlChildNodes();
        }
        #endregion //Biml Fragment
	}
}
