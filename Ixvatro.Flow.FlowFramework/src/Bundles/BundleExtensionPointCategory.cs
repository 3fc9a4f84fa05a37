/*
 * Models a named category in a bundle's settings tree that holds an ordered list of extension
 * points and two attributes: a creation-button flag that defaults to true and an optional
 * IconPath32 string. Data comes in from XML through ParseAttribute and ParseChild, or from another
 * instance through CopyFrom, MergeFrom and DuplicateInto. Property setters record explicit
 * assignments and raise change notifications. Collection changes define or undefine symbols.
 * EmitXmlForAction and EmitXmlForProperty then patch the mapped XElement in place, so the source
 * XML follows edits to the model. GetBimlFragment and GetJson instead serialize the whole node
 * from scratch. InitializeAstNode must run in the constructor before anything touches the
 * collection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixvatro.Flow.FlowFramework.Markup;
using Ixvatro.Flow.FlowFramework.Engine;
using Ixvatro.Utility.Xml;

namespace Ixvatro.Flow.FlowFramework.Bundles
{
    public class BundleExtensionPointCategory : NamedBundleItem
    {
        /// <summary>
        /// Created once in InitializeAstNode and never reassigned, so ExtensionPoints never returns
        /// null after construction. Callers change the list through the returned collection itself.
        /// </summary>
        private Ixvatro.Utility.Collections.VulcanCollection<Ixvatro.Flow.FlowFramework.Bundles.BundleExtensionPoint> _extensionPoints;

        /// <summary>
        /// Starts as true in InitializeAstNode, which matches DisplayCreationButtonDefaultValue and
        /// the default check in GetBimlAttributeFragment.
        /// </summary>
        private bool _displayCreationButton;
        /// <summary>
        /// Becomes true only when a setter call actually changes the value, and nothing in this
        /// class resets it. DisplayCreationButton_EmitSingletonXml writes the attribute only while
        /// this is true, so a value still at its constructor default is never written into existing
        /// XML.
        /// </summary>
        private bool _isDisplayCreationButtonExplicitlySet;
        /// <summary>
        /// Incremented on every setter call that gets past the read-only check, including calls
        /// that assign the same value; nothing in this class reads it.
        /// </summary>
        private int _countSetDisplayCreationButton;

        /// <summary>
        /// Null means no icon path: the XML emitter removes the attribute and the fragment and JSON
        /// writers skip it (unless JSON null values are requested).
        /// </summary>
        private string _iconPath32;
        /// <summary>
        /// Same role as the DisplayCreationButton flag: set only on a real change, and read by
        /// IconPath32_EmitSingletonXml before it writes a non-null value.
        /// </summary>
        private bool _isIconPath32ExplicitlySet;
        private int _countSetIconPath32;

        /// <summary>
        /// Backing field for the IsInBrokenLiveBimlScript override; unlike the other setters, its
        /// setter has no read-only check and no explicit-set flag.
        /// </summary>
        private bool _isInBrokenLiveBimlScript;

        /// <param name="parentItem">The parent item in the FlowFramework tree</param>
        public BundleExtensionPointCategory(Ixvatro.Flow.FlowFramework.Model.IFrameworkItem parentItem)
        : base(parentItem)
        {
            // The base constructor has already run; this creates the extension point collection
            // and sets the creation-button default before any caller can reach them.
            InitializeAstNode();
        }

        [Ixvatro.Flow.FlowFramework.Markup.AstXNameBinding("ExtensionPoint", Ixvatro.Flow.FlowFramework.Markup.PropertyRole.Definition, Ixvatro.Flow.FlowFramework.Markup.SchemaType.Child, true)]
        public Ixvatro.Utility.Collections.VulcanCollection<Ixvatro.Flow.FlowFramework.Bundles.BundleExtensionPoint> ExtensionPoints
        {
            get
            {
                return _extensionPoints;
            }
        }        

        /// <summary>
        /// Binds this property to a plain attribute of the same name on the category element.
        /// </summary>
        [Ixvatro.Flow.FlowFramework.Markup.AstXNameBinding("DisplayCreationButton", Ixvatro.Flow.FlowFramework.Markup.PropertyRole.Definition, Ixvatro.Flow.FlowFramework.Markup.SchemaType.Attribute, false)]        
        public bool DisplayCreationButton
        {
            get
            {
                return _displayCreationButton;
            }
            set
            {
                // If the node is read-only and the global override switch is off, the assignment
                // is silently dropped: no counter change, no flag and no event.
                if (!Ixvatro.Utility.ComponentModel.VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems && (this.IsAstNodeReadOnly))
                {
                    return;
                }

                _countSetDisplayCreationButton++;

                // With the global change infrastructure disabled, the value is still stored and a
                // real change still marks the property as explicitly set, but no change events or
                // target notifications are raised.
                if (Ixvatro.Utility.ComponentModel.VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
                {
                    if (_displayCreationButton != value)
                    {
                        _isDisplayCreationButtonExplicitlySet = true;
                    }

                    _displayCreationButton = value;
                    return;
                }

                // On the normal path only a real change does any work, so assigning the current
                // value raises nothing.
                if (this._displayCreationButton != value)
                {
                    bool oldValue = this._displayCreationButton;
                    this._displayCreationButton = value;
                    // The flag is set before the notifications, so any handler that ends up in
                    // DisplayCreationButton_EmitSingletonXml already sees the property as
                    // explicitly set and writes it.
                    _isDisplayCreationButtonExplicitlySet = true;

                    // Passes both old and new values; the notification target is optional and is
                    // skipped when null.
                    VulcanOnPropertyChanged("DisplayCreationButton", oldValue, this._displayCreationButton);
                    if (PropertyChangeNotificationTarget != null)
                    {
                        PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("DisplayCreationButton"));
                    }
                }
            }
        }        

        [Ixvatro.Flow.FlowFramework.Markup.AstXNameBinding("IconPath32", Ixvatro.Flow.FlowFramework.Markup.PropertyRole.Definition, Ixvatro.Flow.FlowFramework.Markup.SchemaType.Attribute, false)]        
        public string IconPath32
        {
            get
            {
                return _iconPath32;
            }
            set
            {
                // Same read-only guard as DisplayCreationButton: a blocked assignment leaves every
                // field untouched.
                if (!Ixvatro.Utility.ComponentModel.VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems && (this.IsAstNodeReadOnly))
                {
                    return;
                }

                _countSetIconPath32++;

                if (Ixvatro.Utility.ComponentModel.VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
                {
                    // String inequality compares by value, so null and an empty string count as
                    // different: assigning "" over null marks the property as explicitly set.
                    if (_iconPath32 != value)
                    {
                        _isIconPath32ExplicitlySet = true;
                    }

                    _iconPath32 = value;
                    return;
                }

                // Only a real value change updates the flag and raises notifications.
                if (this._iconPath32 != value)
                {
                    string oldValue = this._iconPath32;
                    this._iconPath32 = value;
                    _isIconPath32ExplicitlySet = true;

                    VulcanOnPropertyChanged("IconPath32", oldValue, this._iconPath32);
                    if (PropertyChangeNotificationTarget != null)
                    {
                        PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("IconPath32"));
                    }
                }
            }
        }        

        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            // Lookup uses exact, case-sensitive property names. The bool is returned boxed, and
            // any other name goes to the base class.
            switch (propertyName)
            {
                case "ExtensionPoints":
                    return ExtensionPoints;
                case "DisplayCreationButton":
                    return DisplayCreationButton;
                case "IconPath32":
                    return IconPath32;
            }

            return base.GetPropertyValue(propertyName);
        }

        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        public override void NotifyCollectionPropertyChanged(object sender, string propertyName, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Only the ExtensionPoints collection is handled here; the base class always runs
            // afterwards for every property name.
            switch (propertyName)
            {
                case "ExtensionPoints": 
                    _extensionPoints_CollectionChanged(sender, e);
                    break;
            }
            base.NotifyCollectionPropertyChanged(sender, propertyName, e);
        }

        private void _extensionPoints_CollectionChanged(object sender,  System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // For Remove and Replace, each outgoing item is undefined. The foreach casts every old
            // item to IReferenceableItem, so the list may only hold items that implement it.
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove || e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Replace) 
            {
                foreach (Ixvatro.Flow.FlowFramework.Model.IReferenceableItem item in e.OldItems)
                {
                    item.Undefine();
                }
            }

            // For Add and Replace, each incoming item gets its XML property name set before
            // DefineSymbol. A Replace passes through both branches, so old symbols are undefined
            // before new ones are defined. Move and Reset take neither branch but are still
            // forwarded below.
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add || e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Replace) 
            {
                foreach (Ixvatro.Flow.FlowFramework.Model.IReferenceableItem item in e.NewItems)
                {
                    ((Ixvatro.Utility.Xml.IXObjectMappingProvider)item).XmlMapping.PropertyName = "ExtensionPoints";
                    item.DefineSymbol();
                }
            }

            // The change is forwarded for every action type, after any symbol work is done.
            VulcanOnCollectionPropertyChanged("ExtensionPoints", e);
            if (this.PropertyChangeNotificationTarget != null)
            {
                this.PropertyChangeNotificationTarget.NotifyCollectionPropertyChanged(this, "ExtensionPoints", e);
            }
        }

        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        public override void CopyFrom(Ixvatro.Flow.FlowFramework.Model.IFrameworkItem frameworkItem, Ixvatro.Flow.FlowFramework.Engine.Binding.UnboundReferences unboundReferences)
        {
            // The base part is copied first. A source that is not a BundleExtensionPointCategory
            // gets only that base copy.
            base.CopyFrom(frameworkItem, unboundReferences);

            BundleExtensionPointCategory node = frameworkItem as BundleExtensionPointCategory;
            if (node != null)
            {
                // Each source extension point object is reparented to this node and passed to Add;
                // no Duplicate call is made, so these are the source's own objects, not copies.
                foreach (BundleExtensionPoint xobj in node.ExtensionPoints)
                {
                    xobj.ParentItem = this;

                    this.ExtensionPoints.Add(xobj);
                }

                // Both attributes are assigned through their setters, so read-only checks,
                // explicit-set flags and notifications all apply.
                this.DisplayCreationButton = node.DisplayCreationButton;

                this.IconPath32 = node.IconPath32;

            }
        }

        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        public override void MergeFrom(Ixvatro.Flow.FlowFramework.Model.IFrameworkItem frameworkItem, Ixvatro.Flow.FlowFramework.Engine.Binding.UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            // The base merge runs first, then the collection is aligned, then each attribute is
            // re-owned and assigned.
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);

            BundleExtensionPointCategory node = frameworkItem as BundleExtensionPointCategory;
            if (node != null)
            {
                ExtensionPoints_MergeCollectionProperty(node.ExtensionPoints, unboundReferences, mergeBoundXObjects);

                // Null when this node has no mapped element; the attribute re-annotation steps are
                // then skipped, but the values are still assigned.
                var parentXObject = this.XmlMapping.GetXObject() as System.Xml.Linq.XElement;

                var attributeName = System.Xml.Linq.XName.Get("DisplayCreationButton");
                if (parentXObject != null)
                {
                    var xAttribute = parentXObject.Attribute(attributeName);
                    if (xAttribute != null)
                    {
                        // Any XAttribute already present gets its framework-item annotation
                        // replaced with this node, so later lookups from the attribute resolve to
                        // this instance.
                        xAttribute.RemoveAnnotations(typeof(Ixvatro.Flow.FlowFramework.Model.IFrameworkItem));
                        xAttribute.AddAnnotation(this);
                    }
                }
                // If the merged value equals the current one, the setter raises nothing and the
                // explicit-set flag stays as it was.
                this.DisplayCreationButton = node.DisplayCreationButton;

                attributeName = System.Xml.Linq.XName.Get("IconPath32");
                if (parentXObject != null)
                {
                    var xAttribute = parentXObject.Attribute(attributeName);
                    if (xAttribute != null)
                    {
                        xAttribute.RemoveAnnotations(typeof(Ixvatro.Flow.FlowFramework.Model.IFrameworkItem));
                        xAttribute.AddAnnotation(this);
                    }
                }
                this.IconPath32 = node.IconPath32;

            }
        }

        /// <summary>
        /// Aligns this list with the source by position, using Name and the size difference. For
        /// example, with this [A, C] and source [A, B, C], deltaCount is 1. At index 0 the names
        /// match and A merges. At index 1, C does not match B, so a new item of B's type is
        /// inserted, giving [A, new, C] and deltaCount 0. It merges from B, and C then merges at
        /// index 2. When deltaCount is 0, mismatched names are merged in place rather than inserted
        /// or removed.
        /// </summary>
        private void ExtensionPoints_MergeCollectionProperty(Ixvatro.Utility.Collections.VulcanCollection<Ixvatro.Flow.FlowFramework.Bundles.BundleExtensionPoint> sourceList, Ixvatro.Flow.FlowFramework.Engine.Binding.UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            int deltaCount = sourceList.Count - this.ExtensionPoints.Count;
            int mainIndex = 0;

            foreach (var sourceItem in sourceList)
            {
                // Insertion happens only while the source is longer and the current slot is
                // missing or has a different name.
                if (deltaCount != 0 && (mainIndex >= this.ExtensionPoints.Count || this.ExtensionPoints[mainIndex].Name != sourceItem.Name) && deltaCount > 0)
                {
                    // InstantiateForMerge creates an empty instance of the source item's runtime
                    // type with this node as parent; the MergeFrom call below fills it in.
                    this.ExtensionPoints.Insert(mainIndex, (BundleExtensionPoint)BundleItem.InstantiateForMerge(sourceItem.GetType(), this, null, this.ForceDisableIncrementalChangeTracking));
                    deltaCount--;
                }
                else if (deltaCount != 0 && deltaCount < 0)
                {
                    // While the source is shorter, mismatched items are dropped at this position.
                    // For example, this [A, X, B] against source [A, B] gives deltaCount -1; at
                    // index 1, X is removed, leaving [A, B] to merge.
                    while ((mainIndex >= this.ExtensionPoints.Count || this.ExtensionPoints[mainIndex].Name != sourceItem.Name) && deltaCount < 0)
                    {
                        this.ExtensionPoints.RemoveAt(mainIndex);
                        deltaCount++;
                    }
                }

                //If the two items are the same type, simply merge them, otherwise
                //destroy the current one and replace it with the new one.
                if (this.ExtensionPoints[mainIndex].GetType() == sourceItem.GetType())
                {
                    //Merge
                    this.ExtensionPoints[mainIndex].MergeFrom(sourceItem, unboundReferences, mergeBoundXObjects);
                }
                else
                {
                    //Remove and re-add
                    this.ExtensionPoints.RemoveAt(mainIndex);
                    // A type mismatch replaces the slot with a fresh instance of the source's
                    // type, which is then filled by merging from the source.
                    this.ExtensionPoints.Insert(mainIndex, (BundleExtensionPoint)BundleItem.InstantiateForMerge(sourceItem.GetType(), this, null, this.ForceDisableIncrementalChangeTracking));

                    this.ExtensionPoints[mainIndex].MergeFrom(sourceItem, unboundReferences, mergeBoundXObjects);

                    if (this.ExtensionPoints[mainIndex].Name == sourceItem.Name)
                    {
                        // Iterates a snapshot of the references, so RedirectReference can change
                        // the References collection without breaking the enumeration.
                        var referencesToUpdate = new List<Ixvatro.Flow.FlowFramework.Engine.Binding.FrameworkItemReference>(this.ExtensionPoints[mainIndex].References);
                        foreach (var reference in referencesToUpdate)
                        {
                            reference.RedirectReference(sourceItem);
                        }
                    }
                }

                // mainIndex advances once per source item, so after the loop it equals the source
                // count.
                mainIndex++;
            }

            // Removes leftover trailing items. For example, this [A, B, C] against source [A, B]
            // leaves deltaCount -1 after the loop, and C is removed at index 2.
            while (deltaCount < 0)
            {
                this.ExtensionPoints.RemoveAt(mainIndex);
                deltaCount++;
            }
        }

        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        public override void EmitXmlForAction(Ixvatro.Flow.FlowFramework.Engine.Actions.AstEnginePropertyAction action)
        {
            // Nothing is emitted, not even the base part, until the XML mapping is complete.
            if (!this.XmlMapping.IsMappingComplete)
            {
                return;
            }

            base.EmitXmlForAction(action);

            switch (action.PropertyName)
            {
                case "ExtensionPoints":
                    // Collection actions carry index and item details, so the action is cast to
                    // the collection action type before dispatch.
                    ExtensionPoints_EmitCollectionXml((Ixvatro.Flow.FlowFramework.Engine.Actions.AstEngineCollectionAction)action);
                    break;
                case "DisplayCreationButton":
                    DisplayCreationButton_EmitSingletonXml();
                    break;
                case "IconPath32":
                    IconPath32_EmitSingletonXml();
                    break;
            }
        }

        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            // Same mapping guard as EmitXmlForAction. For the collection, the index is treated as
            // a single-slot replace.
            if (!this.XmlMapping.IsMappingComplete)
            {
                return;
            }

            base.EmitXmlForProperty(propertyName, index);

            switch (propertyName)
            {
                case "ExtensionPoints":
                    // Rebuilds the element at this one position from the item's own mapped XML.
                    ExtensionPoints_EmitCollectionReplaceXml(index);
                    break;
                case "DisplayCreationButton":
                    DisplayCreationButton_EmitSingletonXml();
                    break;
                case "IconPath32":
                    IconPath32_EmitSingletonXml();
                    break;
            }
        }

        /// <summary>
        /// ActionType holds a single value, so at most one of the following branches runs for a
        /// given action.
        /// </summary>
        private void ExtensionPoints_EmitCollectionXml(Ixvatro.Flow.FlowFramework.Engine.Actions.AstEngineCollectionAction action)
        {
            if (action.ActionType == Ixvatro.Flow.FlowFramework.Engine.Actions.ActionType.CollectionAdd)
            {
                // All added items are emitted under a single wrapper lookup, starting at
                // NewStartingIndex.
                this.ExtensionPoints_EmitCollectionAddWithWrapperXml(action.NewStartingIndex, action.NewItems.Count);
            }

            if (action.ActionType == Ixvatro.Flow.FlowFramework.Engine.Actions.ActionType.CollectionRemove)
            {
                // Each removed item is located at OldStartingIndex plus its offset within
                // OldItems.
                for (int index = 0; index < action.OldItems.Count; index++)
                {
                    this.ExtensionPoints_EmitCollectionRemoveXml(index, action);
                }

                // Once the model list is empty, the wrapper element is cleaned up as well.
                if (this.ExtensionPoints.Count == 0)
                {
                    this.RemoveCollectionXmlElement("ExtensionPoints");
                }
            }

            if (action.ActionType == Ixvatro.Flow.FlowFramework.Engine.Actions.ActionType.CollectionClear)
            {
                // A Clear drops the whole wrapper element, including anything inside it such as
                // comments.
                this.ExtensionPoints_EmitCollectionClearXml();
            }

            if (action.ActionType == Ixvatro.Flow.FlowFramework.Engine.Actions.ActionType.CollectionMove)
            {
                this.ExtensionPoints_EmitCollectionMoveXml(action.OldStartingIndex, action.NewStartingIndex);
            }

            if (action.ActionType == Ixvatro.Flow.FlowFramework.Engine.Actions.ActionType.CollectionReplace)
            {
                this.ExtensionPoints_EmitCollectionReplaceXml(action.NewStartingIndex);
            }
        }

        private void ExtensionPoints_EmitCollectionAddXml(int index, System.Xml.Linq.XElement listElement)
        {
            // Finds the existing item element that the helper reports for this index; it can be
            // null, for example when the list is empty.
            var targetXElement = Ixvatro.Flow.FlowFramework.Engine.XmlEmitter.GetTargetCollectionXElement(listElement, index, false);

            var newItem = this.ExtensionPoints[index];

            var expectedXName = System.Xml.Linq.XName.Get("ExtensionPoint", "http://schemas.ixvatro.com/Settings.xsd");
            // Indentation comes from the found element's own indent, or from the wrapper's indent
            // plus one; for example, a wrapper at indent 2 puts items at 3. It stays 0 when both
            // are null.
            var indentCount = 0;

            if (targetXElement != null)
            {
                indentCount = Ixvatro.Flow.FlowFramework.Engine.XmlEmitter.GetLeftIndexCount(targetXElement);
            }
            else if (listElement != null)
            {
                indentCount = Ixvatro.Flow.FlowFramework.Engine.XmlEmitter.GetLeftIndexCount(listElement) + 1;
            }

            // The parent is set before generating markup so the fragment is built with this node
            // as its parent.
            newItem.ParentItem = this;
            var EmittedXml = new Ixvatro.Utility.Common.CulturedStringBuilder();
            // The namespace declaration is included so the parsed node's element names carry the
            // settings schema namespace, like the rest of the document. PreserveWhitespace keeps
            // the generated indentation.
            newItem.GetBimlFragment(EmittedXml, indentCount, true);
            var newNode = System.Xml.Linq.XElement.Parse(EmittedXml.ToString(), System.Xml.Linq.LoadOptions.PreserveWhitespace);

            if (targetXElement == null && listElement != null)
            {
                // Appended at the end of the wrapper, followed by a newline and an indent one
                // level shallower, so the wrapper's closing tag stays aligned.
                listElement.Add(new System.Xml.Linq.XText(Ixvatro.Utility.Common.CulturedStringBuilder.GetIndent(indentCount, listElement.Value)), newNode, new System.Xml.Linq.XText(Environment.NewLine + Ixvatro.Utility.Common.CulturedStringBuilder.GetIndent(indentCount - 1)));
            }
            else if (targetXElement != null && index == 0)
            {
                // At index 0 the node is placed before the found element, followed by a newline.
                targetXElement.AddBeforeSelf(new System.Xml.Linq.XText(Ixvatro.Utility.Common.CulturedStringBuilder.GetIndent(indentCount)), newNode, new System.Xml.Linq.XText(Environment.NewLine));
            }
            else if (targetXElement != null)
            {
                // Otherwise the node is placed after the element the helper returned, preceded by
                // a newline and indent. If both the target and the wrapper are null, the parsed
                // node is not attached anywhere.
                targetXElement.AddAfterSelf(new System.Xml.Linq.XText(System.Environment.NewLine + Ixvatro.Utility.Common.CulturedStringBuilder.GetIndent(indentCount)), newNode);
            }

            // The mapping's property name is set after insertion, whichever placement branch ran.
            newItem.XmlMapping.PropertyName = "ExtensionPoints";
        }

        private void ExtensionPoints_EmitCollectionAddWithWrapperXml(int startingIndex, int count)
        {
            // The wrapper is looked up once for the whole batch; the helper receives the current
            // item count and the number being added.
            var listElement = Ixvatro.Flow.FlowFramework.Engine.XmlEmitter.GetListElement(this.XmlMapping, this.BimlFile, "ExtensionPoints", "http://schemas.ixvatro.com/Settings.xsd", this.ExtensionPoints.Count, count);

            for (int index = 0; index < count; index++)
            {
                // Items go in ascending index order, so each later item lands relative to the one
                // before it.
                this.ExtensionPoints_EmitCollectionAddXml(startingIndex + index, listElement);
            }
        }

        private void ExtensionPoints_EmitCollectionRemoveXml(int index, Ixvatro.Flow.FlowFramework.Engine.Actions.AstEngineCollectionAction action)
        {
            // Each missing link in the chain (mapping, file, mapped element, wrapper, target) ends
            // the removal silently.
            if ((this.XmlMapping == null) || (this.BimlFile == null))
            {
                return;
            }

            var parentXObject = this.XmlMapping.GetXObject() as System.Xml.Linq.XElement;

            if (parentXObject == null)
            {
                return;
            }

            var listElement = parentXObject.Element(System.Xml.Linq.XName.Get("ExtensionPoints", "http://schemas.ixvatro.com/Settings.xsd"));

            if (listElement == null)
            {
                return;
            }

            var targetXElement = Ixvatro.Flow.FlowFramework.Engine.XmlEmitter.GetTargetCollectionXElement(listElement, action.OldStartingIndex + index, true);

            if (targetXElement == null)
            {
                return;
            }

            // Walks backwards over whitespace-only text nodes before the element and removes them,
            // so no blank line remains. It stops at the first non-text node or text with content.
            var previousNode = targetXElement.PreviousNode as System.Xml.Linq.XText;

            while (previousNode != null && previousNode.ToString().Trim().Length == 0)
            {
                var tempText = previousNode.PreviousNode as System.Xml.Linq.XText;
                previousNode.Remove();
                previousNode = tempText;
            }

            targetXElement.Remove();
        }

        private void ExtensionPoints_EmitCollectionClearXml()
        {
            // Same silent guard chain as removal; without a wrapper element there is nothing to
            // clear.
            if ((this.XmlMapping == null) || (this.BimlFile == null))
            {
                return;
            }

            var parentXObject = this.XmlMapping.GetXObject() as System.Xml.Linq.XElement;

            if (parentXObject == null)
            {
                return;
            }

            var listElement = parentXObject.Element(System.Xml.Linq.XName.Get("ExtensionPoints", "http://schemas.ixvatro.com/Settings.xsd"));

            if (listElement == null)
            {
                return;
            }

            listElement.Remove();
        }

        private void ExtensionPoints_EmitCollectionMoveXml(int oldIndex, int newIndex)
        {
            if ((this.XmlMapping == null) || (this.BimlFile == null))
            {
                return;
            }

            var parentXObject = this.XmlMapping.GetXObject() as System.Xml.Linq.XElement;

            if (parentXObject == null)
            {
                return;
            }

            var listElement = parentXObject.Element(System.Xml.Linq.XName.Get("ExtensionPoints", "http://schemas.ixvatro.com/Settings.xsd"));

            // A move needs a wrapper, at least two items and different indexes; otherwise the XML
            // is left as it is.
            if (listElement != null && (this.ExtensionPoints.Count > 1) && (oldIndex != newIndex))
            {
                var movedElement = Ixvatro.Flow.FlowFramework.Engine.XmlEmitter.GetTargetCollectionXElement(listElement, oldIndex, true);

                // Only the element is moved; whitespace text around it stays where it was.
                movedElement.Remove();

                // Indexes count the remaining item elements. For example, with three items, moving
                // 0 to 2 removes a from [a, b, c], and since 2 is the last position it goes after
                // index 1, giving [b, c, a]. Moving 2 to 0 removes c and places it before index 0,
                // giving [c, a, b].
                if (newIndex == this.ExtensionPoints.Count - 1)
                {
                    Ixvatro.Flow.FlowFramework.Engine.XmlEmitter.GetTargetCollectionXElement(listElement, newIndex - 1, true).AddAfterSelf(movedElement);
                }
                else
                {
                    Ixvatro.Flow.FlowFramework.Engine.XmlEmitter.GetTargetCollectionXElement(listElement, newIndex, true).AddBeforeSelf(movedElement);
                }
            }
        }

        private void ExtensionPoints_EmitCollectionReplaceXml(int index)
        {
            if ((this.XmlMapping == null) || (this.BimlFile == null))
            {
                return;
            }

            var parentXObject = this.XmlMapping.GetXObject() as System.Xml.Linq.XElement;

            if (parentXObject == null)
            {
                return;
            }

            var listElement = parentXObject.Element(System.Xml.Linq.XName.Get("ExtensionPoints", "http://schemas.ixvatro.com/Settings.xsd"));

            if (listElement != null)
            {
                // The replacement reuses the new item's existing mapped XML rather than generating
                // fresh markup.
                var oldElement = Ixvatro.Flow.FlowFramework.Engine.XmlEmitter.GetTargetCollectionXElement(listElement, index, true);
                var newItem = this.ExtensionPoints[index];

                var expectedXName = System.Xml.Linq.XName.Get("ExtensionPoint", "http://schemas.ixvatro.com/Settings.xsd");
                newItem.ParentItem = this;
                // The element is renamed to ExtensionPoint in the settings schema namespace, so it
                // matches what ParseChild looks for.
                var newXObject = Ixvatro.Flow.FlowFramework.Engine.XmlEmitter.ChangeXObjectName(newItem.XmlMapping.GetXObject(), expectedXName);

                newItem.XmlMapping.PropertyName = "ExtensionPoints";
                // The new element takes the old element's place in the same position.
                oldElement.ReplaceWith(newXObject);
            }
        }

        private void DisplayCreationButton_EmitSingletonXml()
        {
            // Does nothing when the node has no mapped element.
            var parentXObject = this.XmlMapping.GetXObject() as System.Xml.Linq.XElement;

            if (parentXObject != null)
            {
                var attributeName = System.Xml.Linq.XName.Get("DisplayCreationButton");
                // Writes only when the property was explicitly set, and never removes the
                // attribute. The bool text is lowercased, so setting false writes
                // DisplayCreationButton="false".
                if (_isDisplayCreationButtonExplicitlySet)
                {
                    parentXObject.SetAttributeValue(attributeName, this.DisplayCreationButton.ToString().ToLowerInvariant());
                }
            }
        }

        private void IconPath32_EmitSingletonXml()
        {
            var parentXObject = this.XmlMapping.GetXObject() as System.Xml.Linq.XElement;

            if (parentXObject != null)
            {
                // A null path removes the attribute whether or not it was explicitly set.
                if (this.IconPath32 == null)
                {
                    var xAttribute = parentXObject.Attribute(System.Xml.Linq.XName.Get("IconPath32"));
                    if (xAttribute != null)
                    {
                        xAttribute.Remove();
                    }
                }
                else
                {
                    var attributeName = System.Xml.Linq.XName.Get("IconPath32");
                    // A non-null path is written only after an explicit assignment;
                    // SetAttributeValue adds the attribute or replaces its existing value.
                    if (_isIconPath32ExplicitlySet)
                    {
                        parentXObject.SetAttributeValue(attributeName, (this.IconPath32 == null ? string.Empty : this.IconPath32.ToString()));
                    }
                }
            }
        }

        private void RemoveCollectionXmlElement(string propertyName)
        {
            if ((this.XmlMapping == null) || (this.BimlFile == null))
            {
                return;
            }

            var parentXObject = this.XmlMapping.GetXObject() as System.Xml.Linq.XElement;

            if (parentXObject == null)
            {
                return;
            }

            // The wrapper is looked up by property name in the settings schema namespace.
            var collectionElement = parentXObject.Element(System.Xml.Linq.XName.Get(propertyName, "http://schemas.ixvatro.com/Settings.xsd"));

            // A wrapper that still contains a comment is kept, so user comments are not lost.
            if (collectionElement != null && (!collectionElement.Nodes().OfType<System.Xml.Linq.XComment>().Any()))
            {
                // Removes every text node directly before the wrapper, not only whitespace,
                // walking backwards until a non-text node.
                var previousNode = collectionElement.PreviousNode as System.Xml.Linq.XText;

                while (previousNode != null)
                {
                    var tempText = previousNode.PreviousNode as System.Xml.Linq.XText;
                    previousNode.Remove();
                    previousNode = tempText;
                }

                collectionElement.Remove();
            }

            // When all the collection elements are deleted, the parent list element must also be deleted.
            if (!parentXObject.HasElements && (!parentXObject.Nodes().OfType<System.Xml.Linq.XComment>().Any()) && string.IsNullOrWhiteSpace(parentXObject.Value))
            {
                // Clears the parent's whitespace-only content but keeps the element and its
                // attributes.
                parentXObject.RemoveNodes();
            }
        }

        private void InitializeAstNode()
        {
            // ParentItem and PropertyName give the collection its owner and the name that
            // NotifyCollectionPropertyChanged dispatches on.
            _extensionPoints = new Ixvatro.Utility.Collections.VulcanCollection<Ixvatro.Flow.FlowFramework.Bundles.BundleExtensionPoint>();
            _extensionPoints.ParentItem = this;
            _extensionPoints.PropertyName = "ExtensionPoints";
            // IconPath32 is left null, which matches IconPath32DefaultValue.
            _displayCreationButton = true;
        }

        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        public override bool IsInBrokenLiveBimlScript
        {
            get
            {
                return _isInBrokenLiveBimlScript;
            }
            set
            {

                // Raises a change only on a real change; the read-only state of the node is not
                // checked here.
                if (_isInBrokenLiveBimlScript != value)
                {
                    bool oldValue = this._isInBrokenLiveBimlScript;
                    this._isInBrokenLiveBimlScript = value;

                    VulcanOnPropertyChanged("IsInBrokenLiveBimlScript", oldValue, this._isInBrokenLiveBimlScript);
                    if (PropertyChangeNotificationTarget != null)
                    {
                        PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("TemplateIcon16"));
                    }
                }
            }
        }
        /// <summary>
        /// Gets all nodes defined below this point in the hierarchy.
        /// </summary>
        /// <returns>The collection of nodes</returns>
        public override Ixvatro.Utility.Collections.VulcanCollection<Ixvatro.Flow.FlowFramework.Model.IFrameworkItem> DefinedAstNodes()
        {
            Ixvatro.Utility.Collections.VulcanCollection<Ixvatro.Flow.FlowFramework.Model.IFrameworkItem> metadataFrameworkItems = new Ixvatro.Utility.Collections.VulcanCollection<Ixvatro.Flow.FlowFramework.Model.IFrameworkItem>();
            // Base nodes come first, followed only by the direct extension points, not their
            // descendants.
            metadataFrameworkItems.AddRange(base.DefinedAstNodes());

            if (this._extensionPoints != null)
            {
                foreach (BundleExtensionPoint node in this._extensionPoints)
                {
                    metadataFrameworkItems.Add(node);
                }
            }

            return metadataFrameworkItems;
        }

        public override string GetSchemaLocalName()
        {
            // Returns the element name Category when the item sits under ExtensionPointCategories
            // or has no property name yet, as with a fresh husk; GetBimlFragment uses this name
            // for its tags.
            if (this.XmlMapping.PropertyName == "ExtensionPointCategories" || this.XmlMapping.PropertyName == null)
            {
                return "Category";
            }

            return base.GetSchemaLocalName();
        }

        public override System.Collections.Generic.IEnumerable<Ixvatro.Flow.FlowFramework.Model.IScopeBoundary> BindingScopeBoundaries()
        {
            // A new list on each call, holding only this node's own scope boundary.
            return new System.Collections.Generic.List<Ixvatro.Flow.FlowFramework.Model.IScopeBoundary>()
            {
                this.ScopeBoundary
            };
        }

        public override Ixvatro.Flow.FlowFramework.Model.IFrameworkItem Duplicate()
        {
            // Each short overload fills in a default (the current parent, or a fresh mapping) and
            // ends in the two-argument version.
            return this.Duplicate(this.ParentItem);
        }

        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        public override Ixvatro.Flow.FlowFramework.Model.IFrameworkItem Duplicate(System.Collections.Generic.Dictionary<Ixvatro.Flow.FlowFramework.Model.IFrameworkItem, Ixvatro.Flow.FlowFramework.Model.IFrameworkItem> duplicateMapping)
        {
            return this.Duplicate(this.ParentItem, duplicateMapping);
        }

        public override Ixvatro.Flow.FlowFramework.Model.IFrameworkItem Duplicate(Ixvatro.Flow.FlowFramework.Model.IFrameworkItem parentItem)
        {
            return this.Duplicate(parentItem, new System.Collections.Generic.Dictionary<Ixvatro.Flow.FlowFramework.Model.IFrameworkItem, Ixvatro.Flow.FlowFramework.Model.IFrameworkItem>());
        }

        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        public override Ixvatro.Flow.FlowFramework.Model.IFrameworkItem Duplicate(Ixvatro.Flow.FlowFramework.Model.IFrameworkItem parentItem,  System.Collections.Generic.Dictionary<Ixvatro.Flow.FlowFramework.Model.IFrameworkItem, Ixvatro.Flow.FlowFramework.Model.IFrameworkItem> duplicateMapping)
        {
            // The helper fills duplicateMapping with a target for this node, and DuplicateInto
            // then reads a target for each extension point from it. A missing key makes the
            // dictionary indexer throw KeyNotFoundException.
            Ixvatro.Flow.FlowFramework.Engine.Binding.SymbolTable.GetSourceToDuplicateDefinitionMappings(this, parentItem, duplicateMapping);

            this.DuplicateInto(duplicateMapping[this], duplicateMapping);

            return duplicateMapping[this];
        }

        /// <summary> 
        /// Duplicates only this the current item into the target item.
        /// </summary>
        /// <param name="targetItem">The instance to add the duplicated item to</param>
        /// <param name="duplicateMapping">Mapping of original items to duplicated items</param>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        public override void DuplicateInto(Ixvatro.Flow.FlowFramework.Model.IFrameworkItem targetItem, System.Collections.Generic.Dictionary<Ixvatro.Flow.FlowFramework.Model.IFrameworkItem, Ixvatro.Flow.FlowFramework.Model.IFrameworkItem> duplicateMapping)
        {
            // The type check runs after base.DuplicateInto, so an incompatible target is rejected
            // only after the base part has been processed.
            base.DuplicateInto(targetItem, duplicateMapping);

            if (targetItem == null || !(typeof(Ixvatro.Flow.FlowFramework.Bundles.BundleExtensionPointCategory).IsAssignableFrom(targetItem.GetType())))
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            BundleExtensionPointCategory localTargetNode = (Ixvatro.Flow.FlowFramework.Bundles.BundleExtensionPointCategory)targetItem;

            foreach (BundleExtensionPoint xObj in this.ExtensionPoints)
            {
                // Each child's mapped duplicate is added to the target before its own
                // DuplicateInto fills it, keeping the original order.
                Ixvatro.Flow.FlowFramework.Model.IFrameworkItem newObj = duplicateMapping[xObj];
                localTargetNode.ExtensionPoints.Add((BundleExtensionPoint)newObj);

                xObj.DuplicateInto(newObj, duplicateMapping);
            }

            // Attributes are copied through the target's setters, so its read-only state and
            // change notifications apply.
            localTargetNode.DisplayCreationButton = this.DisplayCreationButton;

            localTargetNode.IconPath32 = this.IconPath32;
        }
        /// <summary> 
        /// Frameswork Item Husk shallow clone.
        /// </summary>
        /// <param name="parentItem">The instance to add the duplicated item to</param>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        public override Ixvatro.Flow.FlowFramework.Model.IFrameworkItem DuplicateHusk(Ixvatro.Flow.FlowFramework.Model.IFrameworkItem parentItem)
        {
            // Builds an empty shell under the given parent with the constructor defaults. Only the
            // XML property name and element name are copied; no children or attribute values are.
            var item = new BundleExtensionPointCategory(parentItem);

            item.XmlMapping.PropertyName = XmlMapping.PropertyName;
            item.XmlMapping.XmlElementName = XmlMapping.XmlElementName;

            return item;
        }

        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, System.Collections.Generic.Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            // The base writes its properties first. includeLeadingComma is passed by ref so each
            // later property knows whether it needs a preceding comma.
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);

            #region Xml Objects
            // An empty list is omitted unless includeEmptyCollections is set; when written, it is
            // a JSON array under the extensionPoints or ExtensionPoints key.
            if (includeEmptyCollections || this.ExtensionPoints.Count > 0)
            {
                builder.AppendFormat("{0}\"{1}\": [", (includeLeadingComma) ? "," : String.Empty, camelCaseNames ? "extensionPoints" : "ExtensionPoints");
                builder.AppendLine();

                includeLeadingComma = true;
                Ixvatro.Flow.FlowFramework.Engine.JsonEmitter.ProcessJsonPropertyList(builder, false, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, this.ExtensionPoints);
                builder.AppendLine("]");
            }
            #endregion

            #region XML Attributes
            // Only the non-default false is written, unless default values are requested. For
            // example, a default true with includeDefaultValues off writes nothing, while false
            // with camelCase writes "displayCreationButton": false.
            if (!this.DisplayCreationButton || (includeDefaultValues))
            {
                builder.AppendFormat("{0}\"{1}\": {2}", includeLeadingComma ? "," : String.Empty, camelCaseNames ? "displayCreationButton" : "DisplayCreationButton" ,this.DisplayCreationButton.ToString().ToLowerInvariant());
                includeLeadingComma = true;
            }

            // A non-null path is written as an escaped JSON string; a null path is written as the
            // literal null only when includeNullValues is set.
            if ((this.IconPath32 != null) || includeNullValues)
            {
                builder.AppendFormat("{0}\"{1}\": {2}", (includeLeadingComma) ? "," : String.Empty, camelCaseNames ? "iconPath32" : "IconPath32" ,(this.IconPath32 == null ? "null" : "\"" + Ixvatro.Utility.Online.JsonExtensions.JsonEscape(this.IconPath32.ToString()) + "\""));
                includeLeadingComma = true;
            }
            #endregion
        }

        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        public static System.Reflection.ICustomAttributeProvider GetReflectionInfoFromXmlParsePath(string input)
        {
            // Resolves a slash-separated path. For example, "IconPath32" returns that
            // PropertyInfo, "ExtensionPoints/ExtensionPoint" returns the BundleExtensionPoint
            // type, and "ExtensionPoints/ExtensionPoint/Name" hands "Name" to
            // BundleExtensionPoint's resolver.
            var index = input.IndexOf("/", System.StringComparison.Ordinal);
            if (index < 0)
            {
                switch (input)
                {
                    case "ExtensionPoints":
                        return typeof(BundleExtensionPointCategory).GetProperty("ExtensionPoints");
                    case "DisplayCreationButton":
                        return typeof(BundleExtensionPointCategory).GetProperty("DisplayCreationButton");
                    case "IconPath32":
                        return typeof(BundleExtensionPointCategory).GetProperty("IconPath32");
                }
            }
            else
            {
                string segment = input.Substring(0, index);
                string childInput = input.Substring(index + 1);
                switch (segment)
                {
                    case "ExtensionPoints":
                        var indexChild = childInput.IndexOf("/", System.StringComparison.Ordinal);
                        if (indexChild < 0)
                        {
                            switch (childInput)
                            {
                                case "ExtensionPoint":
                                    return typeof(BundleExtensionPoint);
                            }
                        }
                        else
                        {
                            segment = childInput.Substring(0, indexChild);
                            childInput = childInput.Substring(indexChild + 1);
                            switch (segment)
                            {
                                case "ExtensionPoint":
                                    return BundleExtensionPoint.GetReflectionInfoFromXmlParsePath(childInput);
                            }

                        }
                        // An unmatched child segment falls through to the base lookup with the
                        // full original input.
                        break;
                }
            }

            return NamedBundleItem.GetReflectionInfoFromXmlParsePath(input);

        }

        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        public static System.Collections.Generic.IEnumerable<System.Reflection.PropertyInfo> GetPotentialParentProperties()
        {
            // The only parent property listed is BundleRoot.ExtensionPointCategories, which
            // matches the Category name chosen in GetSchemaLocalName.
            return new System.Collections.Generic.List<System.Reflection.PropertyInfo>()
            {
                typeof(Ixvatro.Flow.FlowFramework.Bundles.BundleRoot).GetProperty("ExtensionPointCategories")
            };
        }
        /// <summary>
        /// Returns true if the given object is structurally equivalent to this one
        /// </summary>
        public override bool StructureEquals(object value)
        {
            BundleExtensionPointCategory valueCast = value as BundleExtensionPointCategory;

            // Null or any other type is never structurally equal.
            if (valueCast == null)
            {
                return false;
            }

            return this.StructureEquals(valueCast);
        }

        private bool StructureEquals(BundleExtensionPointCategory value)
        {
            if (!base.StructureEquals(value))
            {
                return false;
            }
            
            if (this.ExtensionPoints.Count != value.ExtensionPoints.Count)
            {
                return false;
            }

            for (int index = 0; index < ExtensionPoints.Count; index++)
            {
                // Items are compared by reference first and structurally only when they differ, so
                // two identical references pass even if both are null. A null entry here facing a
                // non-null entry returns false.
                if(ExtensionPoints[index] != value.ExtensionPoints[index])
                {
                    if(ExtensionPoints[index] == null || !ExtensionPoints[index].StructureEquals(value.ExtensionPoints[index]))
                    {
                        return false;
                    }
                }
            }

            if (this.DisplayCreationButton != value.DisplayCreationButton)
            {
                return false;
            }

            // Ordinal value comparison, so null and an empty path count as different.
            if (this.IconPath32 != value.IconPath32)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Gets the name of the AST type
        /// </summary>
        public static string FriendlyTypeNameStatic
        {
            get
            {
                return "BundleExtensionPointCategory";
            }
        }
        /// <summary>
        /// Gets the name of the AST type
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        public override string FriendlyTypeName
        {
            get
            {
                return BundleExtensionPointCategory.FriendlyTypeNameStatic;
            }
        }
        /// <summary>
        /// Gets all items defined by all descendants in the hierarchy below this point in the model.
        /// </summary>
        public override System.Collections.Generic.IEnumerable<Ixvatro.Utility.Tuples.Tuple<Ixvatro.Flow.FlowFramework.Model.IFrameworkItem, string, Ixvatro.Flow.FlowFramework.Model.IReferenceableItem>> GetAllItemsReferencedByDefinedSuccessors()
        {
            List<Ixvatro.Utility.Tuples.Tuple<Ixvatro.Flow.FlowFramework.Model.IFrameworkItem, string, Ixvatro.Flow.FlowFramework.Model.IReferenceableItem>> referenceableItems = new List<Ixvatro.Utility.Tuples.Tuple<Ixvatro.Flow.FlowFramework.Model.IFrameworkItem, string, Ixvatro.Flow.FlowFramework.Model.IReferenceableItem>>();
            // Base results come first, then each extension point's results in list order.
            referenceableItems.AddRange(base.GetAllItemsReferencedByDefinedSuccessors());

            //
            // Loop through collections:
            //
            foreach (BundleExtensionPoint node in this.ExtensionPoints)
            {
                referenceableItems.AddRange(node.GetAllItemsReferencedByDefinedSuccessors());
            }

            return referenceableItems;
        }

        protected override void ParseAttribute(System.Xml.Linq.XAttribute attribute, Ixvatro.Flow.FlowFramework.Engine.ParserContext context)
        {
            // XName.ToString gives just the local name only for attributes with no namespace; a
            // namespaced attribute prints with its namespace and goes to the base class.
            switch (attribute.Name.ToString())
            {
                case "DisplayCreationButton":
                    {
                        bool value;
                        // bool.TryParse ignores case and surrounding whitespace. An unparsable
                        // value keeps the current value (true by default) without an error, and
                        // the annotations below are still added.
                        if (bool.TryParse(attribute.Value, out value))
                        {
                            this.DisplayCreationButton = value;
                        }

                        // The node and property-name annotations let a later lookup map this
                        // XAttribute back to its owner and property.
                        attribute.AddAnnotation(this);
                        attribute.AddAnnotation("DisplayCreationButton");
                        break;
                    }
                case "IconPath32":
                    {
                        // The raw value is stored as is, so an empty attribute becomes an empty
                        // string rather than null.
                        this.IconPath32 = attribute.Value;

                        attribute.AddAnnotation(this);
                        attribute.AddAnnotation("IconPath32");
                        break;
                    }
                default:
                    base.ParseAttribute(attribute, context);
                    break;
            }
        }

        protected override void ParseChild(System.Xml.Linq.XElement child, Ixvatro.Flow.FlowFramework.Engine.ParserContext context)
        {
            // Only a wrapper named ExtensionPoints in the context's default namespace is handled
            // here; other child elements go to the base class.
            if (child.Name == System.Xml.Linq.XName.Get("ExtensionPoints", context.LanguageSettings.DefaultXmlNamespace))
            {
                int index = 0;
                foreach (var element in child.Elements())
                {
                    // Children with other names are skipped without error, and index counts only
                    // matching elements. For example, [ExtensionPoint, Foo, ExtensionPoint] gives
                    // indexes 0 and 1.
                    if (element.Name == System.Xml.Linq.XName.Get("ExtensionPoint", context.LanguageSettings.DefaultXmlNamespace))
                    {
                        BundleExtensionPoint newNode = new BundleExtensionPoint(this);
                        newNode.BimlFile = context.BimlFile;
                        newNode.XmlMapping.Index = index++;
                        newNode.XmlMapping.PropertyName = "ExtensionPoints";
                        newNode.XmlMapping.FlowFile = (Ixvatro.Utility.Files.IFlowFile)context.BimlFile;
                        newNode.ForceDisableIncrementalChangeTracking = context.LanguageSettings.ForceDisableIncrementalChangeTracking;

                        // Each child is parsed fully in its own sub-context before it is added, so
                        // the collection receives a populated item.
                        Ixvatro.Flow.FlowFramework.Engine.ParserContext subContext = context.CreateSubContext(element, newNode);
                        newNode.ParseInto(subContext);

                        this.ExtensionPoints.Add(newNode);
                    }
                }
            }
            else
            {
                base.ParseChild(child, context);
            }
        }

        public static bool DisplayCreationButtonDefaultValue
        {
            get
            {
                // Must match the constructor default and the true comparison in
                // GetBimlAttributeFragment.
                return true;
            }
        }

        public static string IconPath32DefaultValue
        {
            get
            {
                return null;
            }
        }

        public static new object GetDefaultValue(string propertyName)
        {
            // ExtensionPoints has no default here; it and any other unknown name go to
            // NamedBundleItem.
            switch (propertyName)
            {
                case "DisplayCreationButton":
                    return DisplayCreationButtonDefaultValue;

                case "IconPath32":
                    return IconPath32DefaultValue;

            }

            return NamedBundleItem.GetDefaultValue(propertyName);
        }

        public new static T GetDefaultValue<T>(string propertyName)
        {
           // Casting a null result to a value type T throws; for example, asking for bool on
           // IconPath32 unboxes null.
           return (T) GetDefaultValue(propertyName);
        }

        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        public override void GetBimlFragment(Ixvatro.Utility.Common.CulturedStringBuilder builder, int indentCount, bool includeDefaultNamespace)
        {
            // The tag name comes from GetSchemaLocalName, so a category under
            // ExtensionPointCategories is written as Category.
            string xObjName = GetSchemaLocalName(); 

            builder.Append(indentCount, "<{0}", xObjName);
            GetBimlAttributeFragment(builder);

            if (includeDefaultNamespace)
            {
                 builder.Append(@" xmlns=""http://schemas.ixvatro.com/Settings.xsd""");
            }

            // With no child nodes the element closes itself, for example <Category
            // DisplayCreationButton="false" /> after the base attributes.
            if (!HasAnyBimlChildNodes())
            {
                builder.AppendLine(" />");
                return;
            }

            builder.AppendLine(">");

            // Children are indented one level deeper, and the closing tag is written at the
            // element's own indent.
            GetBimlChildFragment(builder, indentCount + 1);
            builder.AppendLine(indentCount, "</{0}>", xObjName);
        }

        protected override void GetBimlAttributeFragment(Ixvatro.Utility.Common.CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);

            // Only the non-default false is written, lowercased to match the JSON and XML
            // emitters.
            if (DisplayCreationButton != true)
            {
                builder.Append(@" {0}=""{1}""", "DisplayCreationButton", DisplayCreationButton.ToString().ToLowerInvariant());
            }

            if (this.IconPath32 != null)
            {
                // Non-null paths are escaped as attribute text before being written.
                builder.Append(@" {0}=""{1}""", "IconPath32", UnencodedXml.EscapeXmlAttribute(this.IconPath32 == null ? string.Empty : this.IconPath32.ToString()));
            }
        }

        protected override bool GetBimlChildFragment(Ixvatro.Utility.Common.CulturedStringBuilder builder, int indentCount)
        {
            // Base children are written first; the ExtensionPoints wrapper is added only when the
            // list is non-empty.
            bool hasFoundNode = base.GetBimlChildFragment(builder, indentCount);

            if (this.ExtensionPoints.Count > 0)
            {
                hasFoundNode = true;
                
                builder.AppendLine(indentCount, "<{0}>", "ExtensionPoints");

                foreach (var item in this.ExtensionPoints)
                {
                    // Children are written without a namespace declaration; they inherit it from
                    // the enclosing element.
                    item.GetBimlFragment(builder, indentCount + 1, false);
                }

                builder.AppendLine(indentCount, "</{0}>", "ExtensionPoints");
            }

            return hasFoundNode;
        }

        protected override bool HasAnyBimlChildNodes()
        {
            // Must agree with GetBimlChildFragment, so that GetBimlFragment never writes an open
            // tag with no children or self-closes an element that has some.
            return (this.ExtensionPoints.Count > 0) || base.HasAnyBimlChildNodes();
        }

    }
}
