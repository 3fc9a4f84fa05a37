#pragma warning disable 0618
namespace Ixvatro.Flow.FlowFramework.Bundles
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Reflection;
    using System.ComponentModel;
    using System.Text;
    using System.Xml;
    using System.Xml.Linq;
    using Ixvatro.Flow.FlowFramework.Engine.Actions;
    using Ixvatro.Flow.FlowFramework.Model;
    using Ixvatro.Flow.FlowFramework.Engine;
    using Ixvatro.Flow.FlowFramework.Validation;
    using Ixvatro.Flow.FlowFramework.Engine.Binding;
    using Ixvatro.Flow.FlowFramework.Markup;
    using System.Linq;
    using Ixvatro.Utility;
    using Ixvatro.Utility.Collections;
    using Ixvatro.Utility.Common;
    using Ixvatro.Utility.ComponentModel;
    using Ixvatro.Utility.Xml;
    using Ixvatro.Utility.Web;
    using Ixvatro.Utility.Online;
    using Ixvatro.Utility.Tuples;

    /// <summary>
    /// Adds two model properties, Setters and Value. Each override below handles just those two
    /// names and hands every other property name to BundleItem.
    /// </summary>
    public class BundleSettingTrigger : BundleItem
    {
        /// <summary>
        /// Created once in InitializeAstNode and exposed only through a getter, so callers change
        /// the collection's contents but never replace the collection.
        /// </summary>
        private VulcanCollection<BundleSettingTriggerSetter> _setters;

        private string _value;

        /// <summary>
        /// Stays false until the Value setter has taken its change path once. This makes the first
        /// assignment raise a change notification even when the new value equals the current one,
        /// for example null assigned over the initial null.
        /// </summary>
        private bool __isNotFirstSet__value;

        /// <summary>
        /// Counts every assignment to Value that passes the read-only check, including ones that
        /// leave the value unchanged or skip notification. Validate reports the missing required
        /// property only while this is zero, so parsing Value="" still counts as supplied.
        /// </summary>
        private int _countSetValue;

        /// <summary>
        /// Creates an instance of an BundleSettingTrigger node.
        /// </summary>
        /// <param name="parentItem">The parent of this node.</param>
        public BundleSettingTrigger(IFrameworkItem parentItem) : base(parentItem) {
            // Runs in the constructor so Setters is never null when parsing, copying or
            // serializing begins.
            this.InitializeAstNode();
        }

        /// <summary>
        /// Setters are applied in collection order. A setter with no File, or whose File has no
        /// BimlFile, is skipped without any error.
        /// </summary>
        public void Apply()
        {
            foreach (var setter in Setters)
            {
                if (setter.File == null || setter.File.BimlFile == null) continue;
                setter.File.BimlFile.SetProperty(setter.Property, setter.Value);
            }
        }

        /// <summary>
        /// Binds each child Setter element in the XML to an entry of this collection.
        /// </summary>
        [AstXNameBinding("Setter", PropertyRole.Definition, SchemaType.Child, true)]
        public VulcanCollection<BundleSettingTriggerSetter> Setters
        {
			get { return this._setters; }
		}

        /// <summary>
        /// Binds to the Value attribute of the node's XML element. A null value means the attribute
        /// is absent, as Value_EmitSingletonXml shows.
        /// </summary>
        [AstXNameBinding("Value", PropertyRole.Definition, SchemaType.Attribute)]
        public string Value
        {
			get { return this._value; }
			set
            {
                // While the node is read-only and the global override is off, the assignment is
                // dropped entirely: no count, no store and no event.
                if (VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || !this.IsAstNodeReadOnly)
                {
                    this._countSetValue++;
                    // With the global change infrastructure switched off, the value is stored
                    // without the equality check, event or target notification, but the counter
                    // above has already been raised.
                    if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
                    {
                        this._value = value;
                        return;
                    }
                    // After the first set, assigning an equal string changes nothing but the
                    // counter.
                    if (this._value != value || !this.__isNotFirstSet__value)
                    {
                        this.__isNotFirstSet__value = true;
                        // The old value is captured before overwriting so listeners receive both
                        // the previous and the new value.
                        string oldValue = this._value;
                        this._value = value;
                        this.VulcanOnPropertyChanged("Value", oldValue, this._value);
                        if (this.PropertyChangeNotificationTarget != null)
                        {
                            this.PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("Value"));
                        }
                    }
                }
            }
		}

        [EditorBrowsable(EditorBrowsableState.Advanced)]
		public override object GetPropertyValue(string propertyName)
		{
			// Lookup by property name string. Unknown names fall through to the base class, which
			// handles its own properties.
			if (propertyName == "Setters") return this.Setters;
			if (propertyName == "Value") return this.Value;
			return base.GetPropertyValue(propertyName);
		}

        [EditorBrowsable(EditorBrowsableState.Advanced)]
		public override void NotifyCollectionPropertyChanged(object sender, string propertyName, NotifyCollectionChangedEventArgs e)
		{
			// Setters changes first run the local handler; every property name, including Setters,
			// is then forwarded to the base class.
			if (propertyName == "Setters") this._setters_CollectionChanged(sender, e);
			base.NotifyCollectionPropertyChanged(sender, propertyName, e);
		}

        private void _setters_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
            // Added or replacing items are tagged with the property name Setters, which the XML
            // emission code relies on. Remove, Move and Reset actions skip this step, since
            // NewItems is read only for Add and Replace.
            if (e.Action == NotifyCollectionChangedAction.Add || e.Action == NotifyCollectionChangedAction.Replace) {
                foreach(IFrameworkItem item in e.NewItems) {
                    item.XmlMapping.PropertyName = "Setters";
                }
            }
            // Raises the local collection event first, then informs the notification target when
            // one is attached.
            this.VulcanOnCollectionPropertyChanged("Setters", e);
            if (this.PropertyChangeNotificationTarget != null)
            {
                this.PropertyChangeNotificationTarget.NotifyCollectionPropertyChanged(this, "Setters", e);
            }
        }


        [EditorBrowsable(EditorBrowsableState.Advanced)]
		public override void CopyFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences)
		{
			// Base state is copied first. Setters from a source trigger are reparented and the
			// same instances are added here, not duplicates. If the source is not a
			// BundleSettingTrigger, only the base copy happens.
			base.CopyFrom(frameworkItem, unboundReferences);
			var srcItem = frameworkItem as BundleSettingTrigger;
			if (srcItem != null)
			{
				foreach(var setters in srcItem.Setters) 
				{
					((BundleSettingTriggerSetter)setters).ParentItem = this;
					this.Setters.Add((BundleSettingTriggerSetter)setters);
				}
				// Assigned through the property so the set counter and change events update as for
				// any other assignment.
				this.Value = srcItem.Value;
			}
		}

        /// <summary>
        /// Performs a merge by combining two subtrees and removing any mergeable or eliminatable tags.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
		public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
		{
			// Setters are merged by position. If the bound element has a Value attribute, its
			// IFrameworkItem annotation is replaced by this node so the attribute maps back here.
			// Value is then taken from the source through the property setter.
			base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
			var source = frameworkItem as BundleSettingTrigger;
			if (source != null)
			{
        		this.Setters_MergeCollectionProperty(source.Setters, unboundReferences, mergeBoundXObjects);
                var element = this.XmlMapping.GetXObject() as System.Xml.Linq.XElement;
                var attrName = System.Xml.Linq.XName.Get("Value");
                if (element != null)
                {
                    var attribute = element.Attribute(attrName);
                    if (attribute != null)
                    {
                        attribute.RemoveAnnotations(typeof(IFrameworkItem));
                        attribute.AddAnnotation(this);
                    }
                }
				this.Value = source.Value;
			}
		}
        /// <summary>
        /// Reshapes this.Setters to match sourceList index by index; diff is the source count minus
        /// the target count. For source [A,B,C] onto target [X], diff is 2: blank items are
        /// inserted at 0 and 1 and merged with A and B, then X at index 2 is merged with C. For
        /// source [A] onto target [X,Y,Z], diff is -2: index 0 is removed twice, and the remaining
        /// Z is merged with A.
        /// </summary>
        private void Setters_MergeCollectionProperty(VulcanCollection<BundleSettingTriggerSetter> sourceList, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            int diff = sourceList.Count - this.Setters.Count;
            int index = 0;

            foreach(var setters in sourceList) 
            {
                if (diff > 0)
                {
                    // The blank item is an instance of the source item's own concrete type, so the
                    // type check below always matches for inserted items.
                    this.Setters.Insert(index, (BundleSettingTriggerSetter)BundleItem.InstantiateForMerge(setters.GetType(), this, null, this.ForceDisableIncrementalChangeTracking));
                    diff--;
                }
                else 
                {
                    while (diff < 0)
                    {
                        this.Setters.RemoveAt(index);
                        diff++;
                    } 
                }
                // A matching concrete type is merged in place and keeps the existing object. A
                // different type is replaced by a fresh instance of the source's type, which is
                // then merged.
                if (this.Setters[index].GetType() == setters.GetType())
                {
                    this.Setters[index].MergeFrom(setters, unboundReferences, mergeBoundXObjects);
                }
                else 
                {
                    this.Setters.RemoveAt(index);
					this.Setters.Insert(index, (BundleSettingTriggerSetter)BundleItem.InstantiateForMerge(setters.GetType(), this, null, this.ForceDisableIncrementalChangeTracking));
                    this.Setters[index].MergeFrom(setters, unboundReferences, mergeBoundXObjects);
                }
                index++;
            }
            // After the loop diff can still be negative only when sourceList was empty and the
            // foreach never ran. Each removal is then at index 0, which clears every existing
            // setter.
            for(; diff < 0; diff++)
            {
                this.Setters.RemoveAt(index);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForAction(AstEnginePropertyAction action) {
            // Nothing is emitted until the XML mapping is complete. The base class emits its own
            // properties first, then this node handles its two.
            if (this.XmlMapping.IsMappingComplete)
            {
                base.EmitXmlForAction(action);
                if (action.PropertyName == "Setters")		
                    this.Setters_EmitCollectionXml((AstEngineCollectionAction)action);
                if (action.PropertyName == "Value")		
                    this.Value_EmitSingletonXml();
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index) {
            if (this.XmlMapping.IsMappingComplete)
            {
                base.EmitXmlForProperty(propertyName, index);
                if (propertyName == "Setters")		
                {
                    this.Setters_EmitCollectionReplaceXml(index);
                }
                if (propertyName == "Value")		
                {
                    this.Value_EmitSingletonXml();
                }
            }
        }

        private void Setters_EmitCollectionXml(AstEngineCollectionAction action)
        {
            // Adds go through the wrapper helper, which obtains the Setters list element, possibly
            // creating it, before inserting items.
            if (action.ActionType == ActionType.CollectionAdd) 
                this.Setters_EmitCollectionAddWithWrapperXml(action.NewStartingIndex, action.NewItems.Count);
            if (action.ActionType == ActionType.CollectionRemove)
            {
                // Each removed item is looked up at OldStartingIndex plus its offset within
                // OldItems.
                for (var index = 0; index < action.OldItems.Count; index++)
                    this.Setters_EmitCollectionRemoveXml(index, action);
                // When the last setter is gone, the Setters wrapper element is dropped as well,
                // unless it holds comments.
                if (this.Setters.Count == 0)
                    this.RemoveCollectionXmlElement("Setters");
            }
            if (action.ActionType == ActionType.CollectionClear) 
                this.Setters_EmitCollectionClearXml();
            if (action.ActionType == ActionType.CollectionMove) 
                this.Setters_EmitCollectionMoveXml(action.OldStartingIndex, action.NewStartingIndex);
            if (action.ActionType == ActionType.CollectionReplace) 
                this.Setters_EmitCollectionReplaceXml(action.NewStartingIndex);
        }
        /// <summary>
        /// Renders the item at the given index to markup text, parses it with whitespace preserved
        /// and places it in the wrapper. The indent matches the existing element at that index, or
        /// sits one level deeper than the wrapper when there is no such element.
        /// </summary>
        private void Setters_EmitCollectionAddXml(int index, XElement listElement)
        {
            var targetElement = XmlEmitter.GetTargetCollectionXElement(listElement, index, false);
            var item = this.Setters[index];
            var elementName = XName.Get("Setter", "http://schemas.ixvatro.com/Settings.xsd");
            var leftIndentCount = 0;
            if (targetElement != null)
                leftIndentCount = XmlEmitter.GetLeftIndexCount(targetElement);
            else if (listElement != null)
                leftIndentCount = XmlEmitter.GetLeftIndexCount(listElement) + 1;
            
            item.ParentItem = this;
            var sb = new CulturedStringBuilder();
            // The fragment carries the default namespace declaration, so the parsed element is in
            // the schema namespace and not in no namespace.
            item.GetBimlFragment(sb, leftIndentCount, true);
            var newFragment = XElement.Parse(sb.ToString(), LoadOptions.PreserveWhitespace);
                
            // With no element at the index, the new element is appended to the wrapper, followed
            // by a newline and the outer indent so the closing tag stays aligned.
            if (targetElement == null && listElement != null)
                listElement.Add(new XText(CulturedStringBuilder.GetIndent(leftIndentCount, listElement.Value)), newFragment, new XText(Environment.NewLine + CulturedStringBuilder.GetIndent(leftIndentCount - 1)));
            else if (targetElement != null)
            {
                // At index 0 the element goes before the found element, followed by a newline;
                // otherwise it goes after the found element, preceded by a newline and the indent.
                if (index == 0)
                    targetElement.AddBeforeSelf(new XText(CulturedStringBuilder.GetIndent(leftIndentCount)), newFragment, new XText(Environment.NewLine));
                else
                    targetElement.AddAfterSelf(new XText(Environment.NewLine + CulturedStringBuilder.GetIndent(leftIndentCount)), newFragment);
            }
            item.XmlMapping.PropertyName = "Setters";
        }
        private void Setters_EmitCollectionAddWithWrapperXml(int startingIndex, int count)
        {
            // Gets the Setters list element under this node's XML; the current count and the
            // number being added are passed along with the names.
            var listElement = XmlEmitter.GetListElement(this.XmlMapping, this.BimlFile, "Setters", "http://schemas.ixvatro.com/Settings.xsd", this.Setters.Count, count);
            for (int i = 0; i < count; i++)
            {
                this.Setters_EmitCollectionAddXml(startingIndex + i, listElement);
            }
        }
        /// <summary>
        /// Finds the Setters wrapper under this node's element and the removed item's element
        /// inside it. It deletes the whitespace-only text nodes directly before that element so no
        /// blank line is left, then removes the element. Nothing happens without a mapping, a file,
        /// the wrapper or the target.
        /// </summary>
        private void Setters_EmitCollectionRemoveXml(int index, AstEngineCollectionAction action) 
        {
            if (this.XmlMapping != null && this.BimlFile != null)
            {
                var listElement = this.XmlMapping.GetXObject() as XElement;
                
                if (listElement != null)
                {
                    var csharpNode = listElement.Element(XName.Get("Setters", "http://schemas.ixvatro.com/Settings.xsd"));
            
                    if (csharpNode != null)
                    {
                        var targetElement = XmlEmitter.GetTargetCollectionXElement(csharpNode, action.OldStartingIndex + index, true);
                    
                        if (targetElement != null)
                        {
							// Remove whitespace
							XText textNode;
							// The loop stops at the first preceding node that is not an XText or
							// that contains non-whitespace text.
							while((textNode = targetElement.PreviousNode as XText) != null && textNode.ToString().Trim().Length == 0)
							{
								var holder = textNode.PreviousNode as XText;
								textNode.Remove();
								textNode = holder;
							}
							targetElement.Remove();
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Clear removes the whole Setters wrapper element, child elements and any comments inside
        /// it included.
        /// </summary>
        private void Setters_EmitCollectionClearXml()
        {
            if (this.XmlMapping != null && this.BimlFile != null)
            {
                var listElement = this.XmlMapping.GetXObject() as XElement;

                if (listElement != null)
                {
                    var csharpNode = listElement.Element(XName.Get("Setters", "http://schemas.ixvatro.com/Settings.xsd"));

                    if (csharpNode != null)
                    {
                        csharpNode.Remove();
                    }
                }
            }
        }
        /// <summary>
        /// Moves the existing XML element rather than rebuilding it, and only when there are at
        /// least two setters and the indexes differ. The element at oldIndex is detached and then
        /// reinserted. With three setters, moving 0 to 2 leaves positions 0 and 1; since 2 equals
        /// Count - 1, the element goes after position 1. Moving 2 to 0 puts it before position 0.
        /// </summary>
        private void Setters_EmitCollectionMoveXml(int oldIndex, int newIndex)
        {
            if (this.XmlMapping != null && this.BimlFile != null)
            {
                var listElement = this.XmlMapping.GetXObject() as XElement;
                
                if (listElement != null)
                {
                    var csharpNode = listElement.Element(XName.Get("Setters", "http://schemas.ixvatro.com/Settings.xsd"));
            
                    if (csharpNode != null && this.Setters.Count > 1 && oldIndex != newIndex)
                    {
                        var oldXObject = XmlEmitter.GetTargetCollectionXElement(csharpNode, oldIndex, true);
                        oldXObject.Remove();
                        if (newIndex == this.Setters.Count - 1)
                            XmlEmitter.GetTargetCollectionXElement(csharpNode, newIndex - 1, true).AddAfterSelf(oldXObject);
                        else
                            XmlEmitter.GetTargetCollectionXElement(csharpNode, newIndex, true).AddBeforeSelf(oldXObject);
                    }
                }
            }
        }
        /// <summary>
        /// Replace emits no new text. It takes the new item's own bound XObject, renames it to
        /// Setter in the schema namespace and swaps it into the old element's place, so the item
        /// must already have XML behind its mapping.
        /// </summary>
        private void Setters_EmitCollectionReplaceXml(int index)
        {
            if (this.XmlMapping != null && this.BimlFile != null)
            {
                var listElement = this.XmlMapping.GetXObject() as XElement;

                if (listElement != null)
                {
                    var csharpNode = listElement.Element(XName.Get("Setters", "http://schemas.ixvatro.com/Settings.xsd"));
                    if (csharpNode != null)
                    {
                        var targetElement = XmlEmitter.GetTargetCollectionXElement(csharpNode, index, true);
                        var item = this.Setters[index];
                        var elementName = XName.Get("Setter", "http://schemas.ixvatro.com/Settings.xsd");
                        item.ParentItem = this;
                        var newItem = XmlEmitter.ChangeXObjectName(item.XmlMapping.GetXObject(), elementName);
                        item.XmlMapping.PropertyName = "Setters";
                        targetElement.ReplaceWith((XObject)newItem);
                    }
                }
            }
        }
        /// <summary>
        /// A null Value removes the attribute if present; any other value is written with
        /// SetAttributeValue, which adds or updates it.
        /// </summary>
        private void Value_EmitSingletonXml()		
        {
            var element = this.XmlMapping.GetXObject() as XElement;
            if (element != null)
            {
                if (this.Value == null)
                {
                    var attrToRemove = element.Attribute(XName.Get("Value"));
                    if (attrToRemove != null)
                        attrToRemove.Remove();
                }
                else 
                {
                    var name = XName.Get("Value");
                    element.SetAttributeValue(name, this.Value == null ? string.Empty : this.Value.ToString());
                }
            }
        }
        /// <summary>
        /// Removes a collection wrapper element once it has become empty of items. A wrapper
        /// holding any XML comment is kept so those comments are not lost.
        /// </summary>
        private void RemoveCollectionXmlElement(string propertyName)
        {
            if (this.XmlMapping != null && this.BimlFile != null)
            {
                var element = this.XmlMapping.GetXObject() as XElement;
        
                if (element != null)
                {
                    var collectionElement = element.Element(System.Xml.Linq.XName.Get(propertyName, "http://schemas.ixvatro.com/Settings.xsd"));
        
                    if (collectionElement != null && !collectionElement.Nodes().OfType<System.Xml.Linq.XComment>().Any())
					{
						// Remove whitespace
						XText textNode;
						// Unlike the item-removal loop, this removes every contiguous preceding
						// text node regardless of content, until a non-text node is reached.
						while((textNode = collectionElement.PreviousNode as XText) != null)
						{
							var holder = textNode.PreviousNode as XText;
							textNode.Remove();
							textNode = holder;
						}
                        collectionElement.Remove();
					}
					// If the parent element then has no child elements, no comments and only
					// whitespace text, its remaining nodes are cleared.
					if (!element.HasElements && !element.Nodes().OfType<System.Xml.Linq.XComment>().Any() && string.IsNullOrWhiteSpace(element.Value))
						element.RemoveNodes();
                }
            }
        }
        private void InitializeAstNode()
        {
            // The collection carries this node as parent and the name Setters, so its items can be
            // traced back to this property.
            this._setters = new VulcanCollection<BundleSettingTriggerSetter>() { ParentItem = this, PropertyName = "Setters"};}

        [EditorBrowsable(EditorBrowsableState.Advanced)]
		public override void Validate(ValidationReporter validationReporter)
		{
			base.Validate(validationReporter);
			// A Value that was set and later reset to null still passes, because only the
			// assignment count is checked.
			if (this._countSetValue < 1)
			{
				validationReporter.Report(this, "Value", Severity.Error, ValidationCode.ErrorRequiredPropertyNotSpecified,
				    "Required property 'Value' was not supplied for '" + this.ItemLabel + "'.", "Supply a value for 'Value'.");
			}
		}

        /// <summary>
        /// Returns a list of direct subnodes.
        /// </summary>
        public override VulcanCollection<IFrameworkItem> DefinedAstNodes()
        {
            // Base nodes come first, then the setters in order. Only direct children are listed;
            // the setters' own descendants are not added.
            var nodes = new VulcanCollection<IFrameworkItem>();
			nodes.AddRange(base.DefinedAstNodes());
			if (this._setters != null)
			{
				foreach(var item in this._setters) 
				{
					nodes.Add(item);
				}
			}
			return nodes;
        }

        /// <summary>
        /// Returns the name of the node in XML.
        /// </summary>
        public override string GetSchemaLocalName()
        {
            // Inside a collection named Triggers the element name is Trigger, matching
            // GetPotentialParentProperties; otherwise the base class chooses the name.
            if (this.XmlMapping.PropertyName == "Triggers")
                return "Trigger";
            else
                return base.GetSchemaLocalName();
        }

        /// <summary>
        /// Returns a list of scope boundaries that apply to the current scope.
        /// </summary>
        public override IEnumerable<IScopeBoundary> BindingScopeBoundaries()
        {
            // Returns only this node's own ScopeBoundary in a new list; the base class's
            // boundaries are not added.
            return new List<IScopeBoundary> { this.ScopeBoundary};
        }

        /// <summary>
        /// Duplicates an entry subtree.
        /// </summary>
        public override IFrameworkItem Duplicate()
        {
        	// Keeps the current parent and continues down the overload chain to the mapping-based
        	// Duplicate.
        	return this.Duplicate(this.ParentItem);
        }

        /// <summary>
        /// Duplicates an entry subtree.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem Duplicate(Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
        	return this.Duplicate(this.ParentItem, duplicateMapping);
		}

        /// <summary>
        /// Duplicates an entry subtree.
        /// </summary>
        public override IFrameworkItem Duplicate(IFrameworkItem parentItem)
        {
        	// Starts a fresh source-to-copy dictionary for a stand-alone duplication.
        	return this.Duplicate(parentItem, new Dictionary<IFrameworkItem, IFrameworkItem>());
        }

        /// <summary>
        /// Duplicates an entry subtree.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem Duplicate(IFrameworkItem parentItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
			// The symbol table fills duplicateMapping with a new node for this item and, as
			// DuplicateInto expects, for each setter. If this item's entry is missing, the
			// dictionary lookup throws KeyNotFoundException.
			SymbolTable.GetSourceToDuplicateDefinitionMappings(this, parentItem, duplicateMapping);
			this.DuplicateInto(duplicateMapping[this], duplicateMapping);
			return duplicateMapping[this];
		}
        /// <summary>
        /// Duplicates an entire subtree into an existing node.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
		public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
		{
            // Base state is duplicated first. The type check then accepts this class and its
            // subclasses and throws ArgumentException for null or any other type.
            base.DuplicateInto(targetItem, duplicateMapping);

			if (targetItem == null || !typeof(BundleSettingTrigger).IsAssignableFrom(targetItem.GetType()))
			{
				throw new System.ArgumentException("Provided target node is not of the correct type.");
			}
			var typedTargetNode = (BundleSettingTrigger) targetItem;
			// Each setter's pre-created copy is added to the target before being filled
			// recursively, so it is already in the target's collection while its own children are
			// copied.
			foreach(var items in this.Setters)
			{
				var mapping = duplicateMapping[items];
				typedTargetNode.Setters.Add((BundleSettingTriggerSetter)mapping);
				items.DuplicateInto(mapping, duplicateMapping);
			}
			// Copied through the property so the target's set counter rises and Validate does not
			// flag it.
			typedTargetNode.Value = this.Value;
		}

        /// <summary>
        /// Duplicates an entry subtree without children and edges.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
			// The husk keeps only the XML property and element names; it has no setters, and Value
			// is never assigned, so Validate reports it until Value is set.
			return new BundleSettingTrigger(parentItem) { XmlMapping = { PropertyName = this.XmlMapping.PropertyName, XmlElementName = this.XmlMapping.XmlElementName } };
        }

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override void GetJson(StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
		{
			// includeLeadingComma is shared with the base class. Each property emitted sets it to
			// true so the next one is prefixed with a comma.
			base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
			// Setters is written as an array when it has items or when empty collections are
			// requested. With camelCase and a preceding property, the output begins ,"setters": [
			// followed by a newline.
			if (includeEmptyCollections || this.Setters.Count > 0)
			{
				builder.AppendFormat(@"{0}""{1}"": [", includeLeadingComma ? "," : string.Empty, camelCaseNames ? "setters" : "Setters");
				builder.AppendLine();
				includeLeadingComma = true;
				JsonEmitter.ProcessJsonPropertyList(builder, false, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, this.Setters);
				builder.AppendLine("]");
			}

			// Null is written as the JSON literal null, and only when includeNullValues is set.
			// Any other value is quoted and escaped, for example "Value": "abc". No newline
			// follows this property.
			if (this.Value != null || includeNullValues)
			{
				builder.AppendFormat(@"{0}""{1}"": {2}", includeLeadingComma ? "," : string.Empty, camelCaseNames ? "value" : "Value", this.Value == null ? "null" : "\"" + this.Value.ToString().JsonEscape() + "\"");
				includeLeadingComma = true;
			}
		}
        /// <summary>
        /// Resolves a slash-separated XML path to reflection info. "Value" and "Setters" give their
        /// PropertyInfo, and "Setters/Setter" gives the setter type. "Setters/Setter/Property"
        /// delegates "Property" to BundleSettingTriggerSetter. Anything else, such as
        /// "Setters/Other", is passed whole to BundleItem.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static new ICustomAttributeProvider GetReflectionInfoFromXmlParsePath(String input)
        {
            // Split on the next slash in the input
            var firstSlash = input.IndexOf("/", StringComparison.Ordinal);
            if (firstSlash < 0)
            {
                // This is the target element, properties on this element are the target.
                if (input == "Setters")
                    return typeof(BundleSettingTrigger).GetProperty("Setters");
                if (input == "Value")
                    return typeof(BundleSettingTrigger).GetProperty("Value");
            }
            else
            {
                // There are two parts to the property, the name and the remainder
                var sourceProperty = input.Substring(0, firstSlash);
                var remainingPath = input.Substring(firstSlash + 1);

                if (sourceProperty == "Setters")
                {
                    var nextFirstSlash = remainingPath.IndexOf("/", StringComparison.Ordinal);

                    if (nextFirstSlash < 0)
                    {
                        // This is the target element, properties on this element are the target.
                        if (remainingPath == "Setter")
                            return typeof(BundleSettingTriggerSetter);
                    }
                    else
                    {
                        // There are two parts to the property, the name and the remainder
                        sourceProperty = remainingPath.Substring(0, nextFirstSlash);
                        remainingPath = remainingPath.Substring(nextFirstSlash + 1);
                        if (sourceProperty == "Setter") return BundleSettingTriggerSetter.GetReflectionInfoFromXmlParsePath(remainingPath);
                    }
                }
            }
            return BundleItem.GetReflectionInfoFromXmlParsePath(input);
        }
        /// <summary>
        /// Provides a list of properties that might match properties of this class.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public new static IEnumerable<PropertyInfo> GetPotentialParentProperties()
        {
			// Lists only the Triggers property of BundleSettingBase as a possible parent.
			return new List<PropertyInfo>() {
				typeof(BundleSettingBase).GetProperty("Triggers"),
			};
		}
		/// <summary>
		/// Evaluates equality without regard to references.
		/// </summary>
		/// <param name="value">The item to compare against.</param>
		/// <returns>True if the the item is structurally equivalent.</returns>
		public override bool StructureEquals(object value)
		{
			// Null or any object that is not a BundleSettingTrigger compares as not equal.
			var typedValue = value as BundleSettingTrigger;
			return typedValue != null && this.StructureEquals(typedValue);
		}

		private bool StructureEquals(BundleSettingTrigger value)
		{
			// Base structure first, then the setter count, then each setter by position, so the
			// same setters in a different order are not equal. Identical references, including two
			// nulls, skip the deep comparison, and a null on this side against a non-null one is
			// unequal.
			if (!base.StructureEquals(value)) return false;
			if (this.Setters.Count != value.Setters.Count) return false;
			for (int i = 0; i < this.Setters.Count; i++) {
				if (this.Setters[i] != value.Setters[i])
				{
					if (this.Setters[i] == null || !this.Setters[i].StructureEquals(value.Setters[i])) return false;
				}
			}
			// String inequality here is ordinal and case-sensitive; two nulls count as equal.
			if (this.Value != value.Value)
				return false;

			return true;
		}

		/// <summary>
		/// Returns a user friendly type name.
		/// </summary>
		new public static string FriendlyTypeNameStatic
		{
			// Fixed display name, independent of whether the node is written as Trigger in XML.
			get { return "BundleSettingTrigger"; }
		}

		[Browsable(false), EditorBrowsable(EditorBrowsableState.Advanced)]
		public override string FriendlyTypeName
		{
			get { return BundleSettingTrigger.FriendlyTypeNameStatic; }
		}

		/// <summary>
		/// Collects the base references, then each setter's, in collection order, into a new list.
		/// </summary>
		public override IEnumerable<Ixvatro.Utility.Tuples.Tuple<IFrameworkItem, string, IReferenceableItem>> GetAllItemsReferencedByDefinedSuccessors()
		{
			var referenceList = new List<Ixvatro.Utility.Tuples.Tuple<IFrameworkItem, string, IReferenceableItem>>();
			referenceList.AddRange(base.GetAllItemsReferencedByDefinedSuccessors());
			foreach (var items in this.Setters)
			{
				referenceList.AddRange(items.GetAllItemsReferencedByDefinedSuccessors());

			}
			return referenceList;
		}

		protected override void ParseAttribute(XAttribute attribute, ParserContext context)
		{
			// The attribute is annotated with this node and the property name, so the XML
			// attribute can be traced back to its owner. Returning here keeps the base class from
			// parsing it as well.
			if (attribute.Name == "Value")
			{
				// Assigned through the property, so parsing raises the set counter that Validate
				// checks.
				this.Value = attribute.Value;
				attribute.AddAnnotation(this);
				attribute.AddAnnotation("Value");
				return;
			}
			else
				base.ParseAttribute(attribute, context);
		}

		protected override void ParseChild(XElement child, ParserContext context)
		{
			// Only the Setters wrapper in the language's default namespace is handled here; any
			// other child goes to the base class.
			if (child.Name == XName.Get("Setters", context.LanguageSettings.DefaultXmlNamespace))
			{
                var indexSetters = 0;
				foreach(var setters in child.Elements()) {
					// Elements inside the wrapper with another name are skipped silently.
					if (setters.Name == XName.Get("Setter", context.LanguageSettings.DefaultXmlNamespace)) {
						var childItem = new BundleSettingTriggerSetter(this);
						childItem.BimlFile = context.BimlFile;
						// The index counts only Setter elements, so <Setter/><Other/><Setter/>
						// gives indexes 0 and 1.
						childItem.XmlMapping.Index = indexSetters++;
						childItem.XmlMapping.PropertyName = "Setters";
						childItem.XmlMapping.FlowFile = context.BimlFile;
						childItem.ForceDisableIncrementalChangeTracking = context.LanguageSettings.ForceDisableIncrementalChangeTracking;
						var childContext = context.CreateSubContext(setters, childItem);
						// Each child is parsed in its own sub-context, and only then added to
						// Setters, which fires the collection change handling.
						childItem.ParseInto(childContext);
						this.Setters.Add(childItem);
					}
				}
			}
			else 
				base.ParseChild(child, context);
		}

        /// <summary>
        /// Null default, matching the rule that an absent attribute means no Value.
        /// </summary>
        public new static string ValueDefaultValue {
            get { return null; }
        }

        /// <summary>
        /// Only Value is known here; other names go to BundleItem.
        /// </summary>
        new public static object GetDefaultValue(string propertyName)
        {
            switch (propertyName)
            {
                case "Value":
                    return BundleSettingTrigger.ValueDefaultValue;
                default:
                    return BundleItem.GetDefaultValue(propertyName);
            }
        }

        public new static T GetDefaultValue<T>(string propertyName)
        {
            // Unboxing the null default of Value to a non-nullable value type throws.
            return (T)GetDefaultValue(propertyName);
        }

        /// <summary>
        /// Convert the current item back to Biml
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetBimlFragment(CulturedStringBuilder builder, int indentCount, bool includeDefaultNamespace)
        {
            // Builds the opening tag from the schema local name, attributes and optional
            // namespace. Without setters or base children the element self-closes, for example
            // <Trigger Value="x" /> when no namespace is requested.
            var bimlName = this.GetSchemaLocalName();

            builder.Append(indentCount, "<{0}", bimlName);
            this.GetBimlAttributeFragment(builder);
            if (includeDefaultNamespace) builder.Append(@" xmlns=""http://schemas.ixvatro.com/Settings.xsd""");

            if (!this.HasAnyBimlChildNodes())
            {
                builder.AppendLine(" />");
                return;
            }
			
            builder.AppendLine(">");

            this.GetBimlChildFragment(builder, indentCount + 1);

            builder.AppendLine(indentCount, "</{0}>", bimlName);
        }

        /// <summary>
        /// Convert the current item's attributes back to Biml
        /// </summary>
        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);

            // Value is always written; null becomes an empty string, so a null Value parses back
            // as "" and then counts as supplied.
            builder.Append(@" Value=""{0}""", UnencodedXml.EscapeXmlAttribute(this.Value == null ? string.Empty : this.Value.ToString()));
        } 

        /// <summary>
        /// Convert the current item's children back to Biml
        /// </summary>
        /// <returns>True if any child elements were printed, False otherwise</returns>
        protected override bool GetBimlChildFragment(CulturedStringBuilder builder, int indentCount)
        {
            // Base children are printed first. The Setters wrapper follows, with each setter one
            // level deeper and no namespace declaration of its own.
            var childrenPrinted = base.GetBimlChildFragment(builder, indentCount);
			if (this.Setters.Count > 0)
			{
                childrenPrinted = true;
				builder.AppendLine(indentCount, "<Setters>");
				foreach (var setters in Setters)
					setters.GetBimlFragment(builder, indentCount + 1, false);
				builder.AppendLine(indentCount, "</Setters>");
			}
			return childrenPrinted;
        }

        /// <summary>
        /// Checks to see if this element has any child elements that need to be printed
        /// </summary>
        /// <returns>bool: True if child elements will be printed, False otherwise</returns>
        protected override bool HasAnyBimlChildNodes()
        {
            // Must agree with GetBimlChildFragment, so the element self-closes only when no child
            // would be printed.
            return (this.Setters.Count > 0) || base.HasAnyBimlChildNodes();
        }
	}
}
#pragma warning restore 0618
