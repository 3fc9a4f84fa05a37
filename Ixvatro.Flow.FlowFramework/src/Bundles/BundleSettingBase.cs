using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Ixvatro.Flow.FlowFramework.Engine;
using Ixvatro.Flow.FlowFramework.Engine.Actions;
using Ixvatro.Flow.FlowFramework.Engine.Binding;
using Ixvatro.Flow.FlowFramework.Markup;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Utility.Collections;
using Ixvatro.Utility.Common;
using Ixvatro.Utility.ComponentModel;
using Ixvatro.Utility.Files;
using Ixvatro.Utility.Online;
using Ixvatro.Utility.Xml;

namespace Ixvatro.Flow.FlowFramework.Bundles
{
    /// <summary>
    /// Base Setting Class
    /// </summary>
    public abstract partial class BundleSettingBase : NamedBundleItem
    {
        #region Fields

        /// <summary>
        /// AST property field namespace.
        /// <para>
        /// Type: System.String
        /// </para>
        /// <para>
        /// Default: null
        /// </para>
        /// </summary>
        private string _namespace;

        /// <summary>
        /// Used to determine if the property field namespace has been explicitly set by this code or from XML.
        /// </summary>
        private bool _isNamespaceExplicitlySet;

        /// <summary>
        /// Count of the number of times the property field namespace is set.
        /// </summary>
        private int _countSetNamespace;

        /// <summary>
        /// AST property field triggers. <para>
        /// Type: Ixvatro.Utility.Collections.VulcanCollection`1[Ixvatro.Flow.FlowFramework.Bundles.BundleSettingTrigger]
        /// </para>
        /// </summary>
        private VulcanCollection<BundleSettingTrigger> _triggers;

        /// <summary>
        /// AST property field permittedvalues. <para>
        /// Type: Ixvatro.Utility.Collections.VulcanCollection`1[Ixvatro.Flow.FlowFramework.Bundles.BundleSettingPermittedValue]
        /// </para>
        /// </summary>
        private VulcanCollection<BundleSettingPermittedValue> _permittedValues;

        /// <summary>
        /// AST property field isrequired.
        /// <para>
        /// Type: System.Boolean
        /// </para>
        /// <para>
        /// Default: false
        /// </para>
        /// </summary>
        private bool _isRequired;

        /// <summary>
        /// Used to determine if the property field isrequired has been explicitly set by this code or from XML.
        /// </summary>
        private bool _isIsRequiredExplicitlySet;

        /// <summary>
        /// Count of the number of times the property field isrequired is set.
        /// </summary>
        private int _countSetIsRequired;

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor for BundleSettingBase
        /// </summary>
        /// <param name="parentItem">Parent item of this instance.</param>
        protected BundleSettingBase(IFrameworkItem parentItem) : base(parentItem)
        {
            this.InitializeAstNode();
        }
        #region ValueHandling

        /// <summary>
        /// Will set the value of the setting
        /// </summary>
        /// <param name="value">Value to be set</param>
        public virtual void SetValue(object value)
        {
            // In this class the value is discarded.
            return;
        }

        /// <summary>
        /// Will return the value of the setting
        /// </summary>
        /// <returns>Current value of this setting</returns>
        public virtual object GetValue()
        {
            // In this class the value is always an empty string.
            return string.Empty;
        }

        /// <summary>
        /// Will return the JSON value of the setting
        /// </summary>
        /// <returns>Current value of this setting</returns>
        public virtual string GetJsonValue()
        {
            return string.Empty;
        }

        #endregion

        #endregion

        #region Properties

        /// <summary>
        /// AST property wrapper for namespace.
        /// <para>
        /// Type: System.String
        /// </para>
        /// <para>
        /// @Default Value: null
        /// </para>
        /// </summary>
        [AstXNameBinding("Namespace", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string Namespace
        {
            get
            {
                return this._namespace;
            }
            // Assignments are silently dropped while the node is read-only, unless
            // OverrideReadOnlyFrameworkItems is set. The set counter rises on every accepted
            // assignment, even one that repeats the current value. The explicit-set flag and the
            // change events follow only a real change.
            set
            {
                // only allow changes if frameworkitems are not readonly, or we are overriding the readonly ownership
                if (VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || !IsAstNodeReadOnly)
                {
                    // tracking for deduping XML
                    this._countSetNamespace++;
                    // fast path where we bypass if DisableAllChangeEventInfrastructure is set, and simply set to prevent event spam
                    if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
                    {
                        // With the change infrastructure disabled, no events are raised. A real
                        // change still marks the value as explicit, so later XML emission writes
                        // it.
                        if (this._namespace != value)
                        {
                            this._isNamespaceExplicitlySet = true;
                        }

                        // Assigned even when equal. A repeated value changes nothing but the
                        // counter.
                        this._namespace = value;
                        return;
                    }
                    // handle the change, raising all needed events
                    else if (this._namespace != value)
                    {
                        // The old value is kept so the change event carries both values.
                        var oldValue = this._namespace;
                        this._namespace = value;
                        this._isNamespaceExplicitlySet = true;
                        // Local listeners are notified before PropertyChangeNotificationTarget.
                        this.VulcanOnPropertyChanged("Namespace", oldValue, this._namespace);
                        if (this.PropertyChangeNotificationTarget != null)
                        {
                            this.PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("Namespace"));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// AST property wrapper for triggers.
        /// <para>
        /// Type: Ixvatro.Utility.Collections.VulcanCollection`1[Ixvatro.Flow.FlowFramework.Bundles.BundleSettingTrigger]
        /// </para>
        /// </summary>
        [AstXNameBinding("Trigger", PropertyRole.Definition, SchemaType.Child, true)]
        public VulcanCollection<BundleSettingTrigger> Triggers
        {
            get
            {
                return this._triggers;
            }
        }

        /// <summary>
        /// AST property wrapper for permittedvalues.
        /// <para>
        /// Type: Ixvatro.Utility.Collections.VulcanCollection`1[Ixvatro.Flow.FlowFramework.Bundles.BundleSettingPermittedValue]
        /// </para>
        /// </summary>
        [AstXNameBinding("PermittedValue", PropertyRole.Definition, SchemaType.Child, true)]
        public VulcanCollection<BundleSettingPermittedValue> PermittedValues
        {
            get
            {
                return this._permittedValues;
            }
        }

        /// <summary>
        /// AST property wrapper for isrequired.
        /// <para>
        /// Type: System.Boolean
        /// </para>
        /// <para>
        /// @Default Value: false
        /// </para>
        /// </summary>
        [AstXNameBinding("IsRequired", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool IsRequired
        {
            get
            {
                return this._isRequired;
            }
            // Same rules as Namespace. The field starts at false, so assigning false to a fresh
            // item neither marks it explicit nor raises an event. This includes IsRequired="false"
            // read from XML.
            set
            {
                // only allow changes if frameworkitems are not readonly, or we are overriding the readonly ownership
                if (VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || !IsAstNodeReadOnly)
                {
                    // tracking for deduping XML
                    this._countSetIsRequired++;
                    // fast path where we bypass if DisableAllChangeEventInfrastructure is set, and simply set to prevent event spam
                    if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
                    {
                        if (this._isRequired != value)
                        {
                            this._isIsRequiredExplicitlySet = true;
                        }

                        this._isRequired = value;
                        return;
                    }
                    // handle the change, raising all needed events
                    else if (this._isRequired != value)
                    {
                        var oldValue = this._isRequired;
                        this._isRequired = value;
                        this._isIsRequiredExplicitlySet = true;
                        this.VulcanOnPropertyChanged("IsRequired", oldValue, this._isRequired);
                        if (this.PropertyChangeNotificationTarget != null)
                        {
                            this.PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("IsRequired"));
                        }
                    }
                }
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Retrieves values from objects and wraps them in an BimlScriptTypeWrapper
        /// for evaluation in BimlScripts.  This method is normally called only
        /// by the BimlScript engine.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            if (propertyName == "Namespace")
            {
                return this.Namespace;
            }
            else if (propertyName == "Triggers")
            {
                return this.Triggers;
            }
            else if (propertyName == "PermittedValues")
            {
                return this.PermittedValues;
            }
            else if (propertyName == "IsRequired")
            {
                // The boolean is returned boxed.
                return this.IsRequired;
            }

            // Unknown names go to the base class.
            return base.GetPropertyValue(propertyName);
        }

        /// <summary>
        /// This method is the derived NotifyCollectionPropertyChanged implementation
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void NotifyCollectionPropertyChanged(object sender, string propertyName, NotifyCollectionChangedEventArgs e)
        {
            // Both checks run before the base call, so the base sees every collection change as
            // well.
            if (propertyName == "Triggers")
            {
                this._triggers_CollectionChanged(sender, e);
            }

            if (propertyName == "PermittedValues")
            {
                this._permittedValues_CollectionChanged(sender, e);
            }

            base.NotifyCollectionPropertyChanged(sender, propertyName, e);
        }


        /// <summary>
        /// Handle collection changed events
        /// </summary>
        /// <param name="sender">
        /// Sender of this event will be some object.  By convention we expect this to be
        /// an instance of VulcanCollection that is a property on some IFrameworkItem.
        /// </param>
        /// <param name="e">Describes the exact change that was made to the observed collection.</param>
        private void _triggers_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only added or replacing items are tagged with the property name. Removed items keep
            // the one they had.
            if (e.Action == NotifyCollectionChangedAction.Add || e.Action == NotifyCollectionChangedAction.Replace)
            {
                foreach (var item in e.NewItems)
                {
                    ((IFrameworkItem)item).XmlMapping.PropertyName = "Triggers";
                }
            }

            // Local listeners are notified before PropertyChangeNotificationTarget.
            this.VulcanOnCollectionPropertyChanged("Triggers", e);
            if (this.PropertyChangeNotificationTarget != null)
            {
                this.PropertyChangeNotificationTarget.NotifyCollectionPropertyChanged(this, "Triggers", e);
            }
        }

        /// <summary>
        /// Handle collection changed events
        /// </summary>
        /// <param name="sender">
        /// Sender of this event will be some object.  By convention we expect this to be
        /// an instance of VulcanCollection that is a property on some IFrameworkItem.
        /// </param>
        /// <param name="e">Describes the exact change that was made to the observed collection.</param>
        private void _permittedValues_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add || e.Action == NotifyCollectionChangedAction.Replace)
            {
                foreach (var item in e.NewItems)
                {
                    ((IFrameworkItem)item).XmlMapping.PropertyName = "PermittedValues";
                }
            }

            this.VulcanOnCollectionPropertyChanged("PermittedValues", e);
            if (this.PropertyChangeNotificationTarget != null)
            {
                this.PropertyChangeNotificationTarget.NotifyCollectionPropertyChanged(this, "PermittedValues", e);
            }
        }


        /// <summary>
        /// Clones this instance of BundleSettingBase.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void CopyFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences)
        {
            // Base state is copied first. A source of another type contributes only base state.
            base.CopyFrom(frameworkItem, unboundReferences);

            if (frameworkItem is BundleSettingBase dirtyBundleSettingBase)
            {
                this.Namespace = dirtyBundleSettingBase.Namespace;
                // The source's child objects themselves are added, with ParentItem pointed at this
                // instance. No new children are created, and this instance's existing children are
                // kept, so copying twice appends twice.
                foreach (var item in dirtyBundleSettingBase.Triggers)
                {
                    item.ParentItem = this;
                    this.Triggers.Add(item);
                }

                foreach (var item in dirtyBundleSettingBase.PermittedValues)
                {
                    item.ParentItem = this;
                    this.PermittedValues.Add(item);
                }

                this.IsRequired = dirtyBundleSettingBase.IsRequired;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            // Base state is merged first. A source that is not a BundleSettingBase contributes
            // only base state.
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);

            if (frameworkItem is BundleSettingBase dirtyBundleSettingBase)
            {
                // Each existing attribute is re-annotated before its property is assigned. By the
                // time the setter runs, the attribute carries this instance as its IFrameworkItem
                // annotation instead of whatever item it had.
                var xObject = this.XmlMapping.GetXObject() as System.Xml.Linq.XElement;

                XName attributeName = XName.Get("Namespace");
                if (xObject != null)
                {
                    var attribute = xObject.Attribute(attributeName);
                    if (attribute != null)
                    {
                        attribute.RemoveAnnotations(typeof(IFrameworkItem));
                        attribute.AddAnnotation(this);
                    }
                }
                // Assigning an equal value does not mark Namespace as explicitly set or raise
                // events. See the setter.
                this.Namespace = dirtyBundleSettingBase.Namespace;
                this.Triggers_MergeCollectionProperty(dirtyBundleSettingBase.Triggers, unboundReferences, mergeBoundXObjects);

                this.PermittedValues_MergeCollectionProperty(dirtyBundleSettingBase.PermittedValues, unboundReferences, mergeBoundXObjects);

                attributeName = XName.Get("IsRequired");
                if (xObject != null)
                {
                    var attribute = xObject.Attribute(attributeName);
                    if (attribute != null)
                    {
                        attribute.RemoveAnnotations(typeof(IFrameworkItem));
                        attribute.AddAnnotation(this);
                    }
                }
                this.IsRequired = dirtyBundleSettingBase.IsRequired;
            }
        }



        /// <summary>
        /// Reshapes Triggers to match sourceList position by position, reusing existing items where
        /// it can. numObjectsToChange is the source count minus the current count. While it is
        /// positive, a fresh item is inserted at the current index before merging. While it is
        /// negative, items are removed at the current index until the counts match. Example: source
        /// 3, current 1 gives 2, so new items are inserted at 0 and 1, and the original item,
        /// pushed to index 2, is merged with the third source item. Source 1, current 3 gives -2,
        /// so index 0 is removed twice and the original third item is the one merged.
        /// </summary>
        private void Triggers_MergeCollectionProperty(VulcanCollection<BundleSettingTrigger> sourceList, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            var numObjectsToChange = sourceList.Count - this.Triggers.Count;
            var i = 0;
            foreach (var sourceItem in sourceList)
            {
                // At most one item is inserted per source item (the break), but removals run until
                // the counts are equal, and all of them happen at the first index reached.
                while (numObjectsToChange != 0)
                {
                    if (numObjectsToChange > 0)
                    {
                        this.Triggers.Insert(i, (BundleSettingTrigger)BundleSettingTrigger.InstantiateForMerge(sourceItem.GetType(), this, null, ForceDisableIncrementalChangeTracking));

                        --numObjectsToChange;
                        break;
                    }

                    while (numObjectsToChange < 0)
                    {
                        this.Triggers.RemoveAt(i);
                        ++numObjectsToChange;
                    }
                }

                // Only an item of exactly the same runtime type is merged in place. Otherwise it
                // is replaced by a fresh instance of the source item's type, so one subtype is
                // never merged into another.
                if (this.Triggers[i].GetType() == sourceItem.GetType())
                {
                    this.Triggers[i].MergeFrom((IFrameworkItem)sourceItem, unboundReferences, mergeBoundXObjects);
                }
                else
                {
                    this.Triggers.RemoveAt(i);
                    this.Triggers.Insert(i, (BundleSettingTrigger)BundleSettingTrigger.InstantiateForMerge(sourceItem.GetType(), this, null, ForceDisableIncrementalChangeTracking));
                    this.Triggers[i].MergeFrom(sourceItem, unboundReferences, mergeBoundXObjects);
                }

                ++i;
            }

            // This still has work only when sourceList is empty, because the first loop pass
            // otherwise brings the count to zero. Then i is 0 and every remaining item is removed
            // from the front. Example: source 0, current 2 removes both.
            for (; numObjectsToChange < 0; ++numObjectsToChange)
            {
                this.Triggers.RemoveAt(i);
            }
        }

        /// <summary>
        /// Same reshaping as Triggers_MergeCollectionProperty, applied to PermittedValues. See the
        /// worked counts there.
        /// </summary>
        private void PermittedValues_MergeCollectionProperty(VulcanCollection<BundleSettingPermittedValue> sourceList, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            var numObjectsToChange = sourceList.Count - this.PermittedValues.Count;
            var i = 0;
            foreach (var sourceItem in sourceList)
            {
                while (numObjectsToChange != 0)
                {
                    if (numObjectsToChange > 0)
                    {
                        this.PermittedValues.Insert(i, (BundleSettingPermittedValue)BundleSettingPermittedValue.InstantiateForMerge(sourceItem.GetType(), this, null, ForceDisableIncrementalChangeTracking));

                        --numObjectsToChange;
                        break;
                    }

                    while (numObjectsToChange < 0)
                    {
                        this.PermittedValues.RemoveAt(i);
                        ++numObjectsToChange;
                    }
                }

                if (this.PermittedValues[i].GetType() == sourceItem.GetType())
                {
                    this.PermittedValues[i].MergeFrom((IFrameworkItem)sourceItem, unboundReferences, mergeBoundXObjects);
                }
                else
                {
                    this.PermittedValues.RemoveAt(i);
                    this.PermittedValues.Insert(i, (BundleSettingPermittedValue)BundleSettingPermittedValue.InstantiateForMerge(sourceItem.GetType(), this, null, ForceDisableIncrementalChangeTracking));
                    this.PermittedValues[i].MergeFrom(sourceItem, unboundReferences, mergeBoundXObjects);
                }

                ++i;
            }

            for (; numObjectsToChange < 0; ++numObjectsToChange)
            {
                this.PermittedValues.RemoveAt(i);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForAction(AstEnginePropertyAction action)
        {
            // XML is touched only after the mapping is complete, and base properties are handled
            // first. Collection properties expect an AstEngineCollectionAction; any other action
            // type for them throws InvalidCastException.
            if (this.XmlMapping.IsMappingComplete)
            {
                base.EmitXmlForAction(action);
                if (action.PropertyName == "Namespace")
                {
                    this.Namespace_EmitSingletonXml();
                }

                if (action.PropertyName == "Triggers")
                {
                    this.Triggers_EmitCollectionXml((AstEngineCollectionAction)action);
                }

                if (action.PropertyName == "PermittedValues")
                {
                    this.PermittedValues_EmitCollectionXml((AstEngineCollectionAction)action);
                }

                if (action.PropertyName == "IsRequired")
                {
                    this.IsRequired_EmitSingletonXml();
                }
            }
        }


        /// <summary>
        /// Cache specific Xml emissions based on the property that is being set/added with an index.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        /// <param name="index">Index of the property.</param>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            // On this index-based path, any Triggers or PermittedValues change is emitted as a
            // replace at index.
            if (this.XmlMapping.IsMappingComplete)
            {
                base.EmitXmlForProperty(propertyName, index);
                if (propertyName == "Namespace")
                {
                    this.Namespace_EmitSingletonXml();
                }

                if (propertyName == "Triggers")
                {
                    this.Triggers_EmitCollectionReplaceXml(index);
                }

                if (propertyName == "PermittedValues")
                {
                    this.PermittedValues_EmitCollectionReplaceXml(index);
                }

                if (propertyName == "IsRequired")
                {
                    this.IsRequired_EmitSingletonXml();
                }
            }
        }

        /// <summary>
        /// Generate Xml for the Namespace property of type System.String with a default of null.
        /// </summary>
        private void Namespace_EmitSingletonXml()
        {
            // A null Namespace removes the attribute. A non-null value is written only once it has
            // been explicitly set, so a value never changed through the setter leaves the
            // attribute untouched.
            var thisx = this.XmlMapping.GetXObject() as System.Xml.Linq.XElement;
            if (thisx != null)
            {
                if (this.Namespace == null)
                {
                    var propertyAttribute = thisx.Attribute(XName.Get("Namespace"));
                    propertyAttribute?.Remove();
                }
                else
                {
                    var propertyAttribute = XName.Get("Namespace");
                    if (this._isNamespaceExplicitlySet)
                    {
                        thisx.SetAttributeValue(propertyAttribute, this.Namespace == null ? String.Empty : this.Namespace.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// Generate Xml for the Triggers property of type Ixvatro.Utility.Collections.VulcanCollection`1[Ixvatro.Flow.FlowFramework.Bundles.BundleSettingTrigger]
        /// </summary>
        /// <param name="action">AST engine collection action used to determine how XML generation should occur.</param>
        private void Triggers_EmitCollectionXml(AstEngineCollectionAction action)
        {
            if (action.ActionType == ActionType.CollectionAdd)
            {
                this.Triggers_EmitCollectionAddWithWrapperXml(action.NewStartingIndex, action.NewItems.Count);
            }

            if (action.ActionType == ActionType.CollectionRemove)
            {
                // One removal per old item, each located from OldStartingIndex. Once the
                // collection is empty, the wrapper element is removed too, unless it holds
                // comments.
                for (int i = 0; i < action.OldItems.Count; i++)
                {
                    this.Triggers_EmitCollectionRemoveXml(i, action);
                }

                if (this.Triggers.Count == 0)
                {
                    RemoveCollectionXmlElement("Triggers");
                }
            }

            if (action.ActionType == ActionType.CollectionClear)
            {
                this.Triggers_EmitCollectionClearXml();
            }

            if (action.ActionType == ActionType.CollectionMove)
            {
                this.Triggers_EmitCollectionMoveXml(action.OldStartingIndex, action.NewStartingIndex);
            }

            if (action.ActionType == ActionType.CollectionReplace)
            {
                this.Triggers_EmitCollectionReplaceXml(action.NewStartingIndex);
            }
        }

        /// <summary>
        /// Builds the markup for the item at index and inserts it into listElement. The indent
        /// matches the element found at index. When there is none, it is one level deeper than the
        /// list element; for example, a list at indent 2 gives an item at indent 3.
        /// </summary>
        private void Triggers_EmitCollectionAddXml(int index, XElement listElement)
        {
            var nextItem = XmlEmitter.GetTargetCollectionXElement(listElement, index, false);
            var item = this.Triggers[index];
            XName xName = XName.Get("Trigger", "http://schemas.ixvatro.com/Settings.xsd");
            var indentCount = 0;
            if (nextItem != null)
            {
                indentCount = XmlEmitter.GetLeftIndexCount(nextItem);
            }
            else if (listElement != null)
            {
                indentCount = XmlEmitter.GetLeftIndexCount(listElement) + 1;
            }

            item.ParentItem = this;
            CulturedStringBuilder builder = new();
            item.GetBimlFragment(builder, indentCount, true);
            // PreserveWhitespace keeps the indentation the fragment was built with.
            XElement newElement = System.Xml.Linq.XElement.Parse(builder.ToString(), System.Xml.Linq.LoadOptions.PreserveWhitespace);
            // With no element found at index, the item is appended at the end of the list. It is
            // followed by a newline and an indent one level less than the item, so the closing
            // list tag lines up with its opening tag. If listElement is null as well, nothing is
            // inserted, but the item is still tagged below.
            if (nextItem == null && listElement != null)
            {
                XElement ownerNode = listElement;
                ownerNode.Add(new System.Xml.Linq.XText(CulturedStringBuilder.GetIndent(indentCount, ownerNode.Value)), newElement, new System.Xml.Linq.XText(Environment.NewLine + CulturedStringBuilder.GetIndent(indentCount - 1)));
            }
            else if (nextItem != null)
            {
                // Index 0 goes before the found element, with a trailing newline. Other indexes go
                // after it, with a leading newline, so the whitespace always sits between the new
                // element and its neighbour.
                if (index == 0)
                {
                    nextItem.AddBeforeSelf(new System.Xml.Linq.XText(CulturedStringBuilder.GetIndent(indentCount)), newElement, new System.Xml.Linq.XText(Environment.NewLine));
                }
                else
                {
                    nextItem.AddAfterSelf(new System.Xml.Linq.XText(Environment.NewLine + CulturedStringBuilder.GetIndent(indentCount)), newElement);
                }
            }

            item.XmlMapping.PropertyName = "Triggers";
        }

        /// <summary>
        /// The list element is fetched once, and the items are then emitted one per added item in
        /// ascending index order into that same element.
        /// </summary>
        private void Triggers_EmitCollectionAddWithWrapperXml(int startingIndex, int count)
        {
            var listElement = XmlEmitter.GetListElement(this.XmlMapping, this.BimlFile, "Triggers", "http://schemas.ixvatro.com/Settings.xsd", this.Triggers.Count, count);
            for (var i = 0; i < count; i++)
            {
                this.Triggers_EmitCollectionAddXml(startingIndex + i, listElement);
            }
        }

        /// <summary>
        /// Removes the item's element together with the whitespace-only text nodes directly before
        /// it. It walks backwards until it meets a node that is not text or text with content, so
        /// the removed item leaves no blank line behind.
        /// </summary>
        private void Triggers_EmitCollectionRemoveXml(int index, AstEngineCollectionAction action)
        {
            if (this.XmlMapping != null && this.BimlFile != null)
            {
                var backingXObject = this.XmlMapping.GetXObject() as System.Xml.Linq.XElement;
                if (backingXObject != null)
                {
                    var listElement = backingXObject.Element(XName.Get("Triggers", "http://schemas.ixvatro.com/Settings.xsd"));

                    if (listElement != null)
                    {
                        var removeItem = XmlEmitter.GetTargetCollectionXElement(listElement, action.OldStartingIndex + index, true);
                        if (removeItem != null)
                        {
                            var startingWhiteSpace = removeItem.PreviousNode as System.Xml.Linq.XText;
                            while (startingWhiteSpace != null && startingWhiteSpace.ToString().Trim().Length == 0)
                            {
                                var previousTextNode = startingWhiteSpace.PreviousNode as System.Xml.Linq.XText;
                                startingWhiteSpace.Remove();
                                startingWhiteSpace = previousTextNode;
                            }

                            removeItem.Remove();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Removes the whole Triggers wrapper, including any comments inside it. The whitespace
        /// around it is left in place.
        /// </summary>
        private void Triggers_EmitCollectionClearXml()
        {
            if (this.XmlMapping != null && this.BimlFile != null)
            {
                var backingXObject = this.XmlMapping.GetXObject() as System.Xml.Linq.XElement;
                if (backingXObject != null)
                {
                    var listElement = backingXObject.Element(XName.Get("Triggers", "http://schemas.ixvatro.com/Settings.xsd"));
                    listElement?.Remove();
                }
            }
        }

        /// <summary>
        /// Moves one item's element inside the Triggers list element so the XML order follows the
        /// collection after a move.
        /// </summary>
        private void Triggers_EmitCollectionMoveXml(int oldIndex, int newIndex)
        {
            if (this.XmlMapping != null && this.BimlFile != null)
            {
                var backingXObject = this.XmlMapping.GetXObject() as System.Xml.Linq.XElement;
                if (backingXObject != null)
                {
                    var listElement = backingXObject.Element(XName.Get("Triggers", "http://schemas.ixvatro.com/Settings.xsd"));

                    if (listElement != null)
                    {
                        // A single item, or a move to the same index, leaves the XML as it is.
                        if (this.Triggers.Count > 1 && oldIndex != newIndex)
                        {
                            var xElement = XmlEmitter.GetTargetCollectionXElement(listElement, oldIndex, true);
                            // After this removal the list holds Count - 1 elements, so a move to
                            // the last index has no element at newIndex. It is anchored after the
                            // element at newIndex - 1 instead. Example: items a, b, c, move 0 to
                            // 2: once a is removed, b and c sit at 0 and 1, and a is added after
                            // c. Move 0 to 1: a is added before c, giving b, a, c.
                            xElement.Remove();
                            if (newIndex == this.Triggers.Count - 1)
                            {
                                XmlEmitter.GetTargetCollectionXElement(listElement, newIndex - 1, true).AddAfterSelf(xElement);
                            }
                            else
                            {
                                XmlEmitter.GetTargetCollectionXElement(listElement, newIndex, true).AddBeforeSelf(xElement);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Swaps the element at index for the replacement item's own XObject, renamed to the
        /// Trigger element name. An element must exist at index in the list element, and Triggers
        /// must hold at least index + 1 items.
        /// </summary>
        private void Triggers_EmitCollectionReplaceXml(int index)
        {
            if (this.XmlMapping != null && this.BimlFile != null)
            {
                var backingXObject = this.XmlMapping.GetXObject() as System.Xml.Linq.XElement;
                if (backingXObject != null)
                {
                    var listElement = backingXObject.Element(XName.Get("Triggers", "http://schemas.ixvatro.com/Settings.xsd"));

                    if (listElement != null)
                    {
                        var targetItem = XmlEmitter.GetTargetCollectionXElement(listElement, index, true);
                        var replacementItem = this.Triggers[index];
                        var imageName = XName.Get("Trigger", "http://schemas.ixvatro.com/Settings.xsd");
                        replacementItem.ParentItem = this;
                        var replacementObject = XmlEmitter.ChangeXObjectName(replacementItem.XmlMapping.GetXObject(), imageName);
                        replacementItem.XmlMapping.PropertyName = "Triggers";
                        targetItem.ReplaceWith(replacementObject);
                    }
                }
            }
        }

        /// <summary>
        /// Generate Xml for the PermittedValues property of type Ixvatro.Utility.Collections.VulcanCollection`1[Ixvatro.Flow.FlowFramework.Bundles.BundleSettingPermittedValue]
        /// </summary>
        /// <param name="action">AST engine collection action used to determine how XML generation should occur.</param>
        private void PermittedValues_EmitCollectionXml(AstEngineCollectionAction action)
        {
            if (action.ActionType == ActionType.CollectionAdd)
            {
                this.PermittedValues_EmitCollectionAddWithWrapperXml(action.NewStartingIndex, action.NewItems.Count);
            }

            if (action.ActionType == ActionType.CollectionRemove)
            {
                for (int i = 0; i < action.OldItems.Count; i++)
                {
                    this.PermittedValues_EmitCollectionRemoveXml(i, action);
                }

                if (this.PermittedValues.Count == 0)
                {
                    RemoveCollectionXmlElement("PermittedValues");
                }
            }

            if (action.ActionType == ActionType.CollectionClear)
            {
                this.PermittedValues_EmitCollectionClearXml();
            }

            if (action.ActionType == ActionType.CollectionMove)
            {
                this.PermittedValues_EmitCollectionMoveXml(action.OldStartingIndex, action.NewStartingIndex);
            }

            if (action.ActionType == ActionType.CollectionReplace)
            {
                this.PermittedValues_EmitCollectionReplaceXml(action.NewStartingIndex);
            }
        }

        /// <summary>
        /// Same insertion and indentation rules as Triggers_EmitCollectionAddXml, for
        /// PermittedValue elements.
        /// </summary>
        private void PermittedValues_EmitCollectionAddXml(int index, XElement listElement)
        {
            var nextItem = XmlEmitter.GetTargetCollectionXElement(listElement, index, false);
            var item = this.PermittedValues[index];
            XName xName = XName.Get("PermittedValue", "http://schemas.ixvatro.com/Settings.xsd");
            var indentCount = 0;
            if (nextItem != null)
            {
                indentCount = XmlEmitter.GetLeftIndexCount(nextItem);
            }
            else if (listElement != null)
            {
                indentCount = XmlEmitter.GetLeftIndexCount(listElement) + 1;
            }

            item.ParentItem = this;
            CulturedStringBuilder builder = new();
            item.GetBimlFragment(builder, indentCount, true);
            XElement newElement = System.Xml.Linq.XElement.Parse(builder.ToString(), System.Xml.Linq.LoadOptions.PreserveWhitespace);
            if (nextItem == null && listElement != null)
            {
                XElement ownerNode = listElement;
                ownerNode.Add(new System.Xml.Linq.XText(CulturedStringBuilder.GetIndent(indentCount, ownerNode.Value)), newElement, new System.Xml.Linq.XText(Environment.NewLine + CulturedStringBuilder.GetIndent(indentCount - 1)));
            }
            else if (nextItem != null)
            {
                if (index == 0)
                {
                    nextItem.AddBeforeSelf(new System.Xml.Linq.XText(CulturedStringBuilder.GetIndent(indentCount)), newElement, new System.Xml.Linq.XText(Environment.NewLine));
                }
                else
                {
                    nextItem.AddAfterSelf(new System.Xml.Linq.XText(Environment.NewLine + CulturedStringBuilder.GetIndent(indentCount)), newElement);
                }
            }

            item.XmlMapping.PropertyName = "PermittedValues";
        }

        private void PermittedValues_EmitCollectionAddWithWrapperXml(int startingIndex, int count)
        {
            var listElement = XmlEmitter.GetListElement(this.XmlMapping, this.BimlFile, "PermittedValues", "http://schemas.ixvatro.com/Settings.xsd", this.PermittedValues.Count, count);
            for (var i = 0; i < count; i++)
            {
                this.PermittedValues_EmitCollectionAddXml(startingIndex + i, listElement);
            }
        }

        /// <summary>
        /// Same whitespace-trimming removal as Triggers_EmitCollectionRemoveXml.
        /// </summary>
        private void PermittedValues_EmitCollectionRemoveXml(int index, AstEngineCollectionAction action)
        {
            if (this.XmlMapping != null && this.BimlFile != null)
            {
                var backingXObject = this.XmlMapping.GetXObject() as System.Xml.Linq.XElement;
                if (backingXObject != null)
                {
                    var listElement = backingXObject.Element(XName.Get("PermittedValues", "http://schemas.ixvatro.com/Settings.xsd"));

                    if (listElement != null)
                    {
                        var removeItem = XmlEmitter.GetTargetCollectionXElement(listElement, action.OldStartingIndex + index, true);
                        if (removeItem != null)
                        {
                            var startingWhiteSpace = removeItem.PreviousNode as System.Xml.Linq.XText;
                            while (startingWhiteSpace != null && startingWhiteSpace.ToString().Trim().Length == 0)
                            {
                                var previousTextNode = startingWhiteSpace.PreviousNode as System.Xml.Linq.XText;
                                startingWhiteSpace.Remove();
                                startingWhiteSpace = previousTextNode;
                            }

                            removeItem.Remove();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Removes the whole PermittedValues wrapper, including any comments inside it.
        /// </summary>
        private void PermittedValues_EmitCollectionClearXml()
        {
            if (this.XmlMapping != null && this.BimlFile != null)
            {
                var backingXObject = this.XmlMapping.GetXObject() as System.Xml.Linq.XElement;
                if (backingXObject != null)
                {
                    var listElement = backingXObject.Element(XName.Get("PermittedValues", "http://schemas.ixvatro.com/Settings.xsd"));
                    listElement?.Remove();
                }
            }
        }

        /// <summary>
        /// Same move logic as Triggers_EmitCollectionMoveXml. A move to the last index is anchored
        /// after the element at newIndex - 1.
        /// </summary>
        private void PermittedValues_EmitCollectionMoveXml(int oldIndex, int newIndex)
        {
            if (this.XmlMapping != null && this.BimlFile != null)
            {
                var backingXObject = this.XmlMapping.GetXObject() as System.Xml.Linq.XElement;
                if (backingXObject != null)
                {
                    var listElement = backingXObject.Element(XName.Get("PermittedValues", "http://schemas.ixvatro.com/Settings.xsd"));

                    if (listElement != null)
                    {
                        if (this.PermittedValues.Count > 1 && oldIndex != newIndex)
                        {
                            var xElement = XmlEmitter.GetTargetCollectionXElement(listElement, oldIndex, true);
                            xElement.Remove();
                            if (newIndex == this.PermittedValues.Count - 1)
                            {
                                XmlEmitter.GetTargetCollectionXElement(listElement, newIndex - 1, true).AddAfterSelf(xElement);
                            }
                            else
                            {
                                XmlEmitter.GetTargetCollectionXElement(listElement, newIndex, true).AddBeforeSelf(xElement);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same in-place swap as Triggers_EmitCollectionReplaceXml, renamed to the PermittedValue
        /// element name.
        /// </summary>
        private void PermittedValues_EmitCollectionReplaceXml(int index)
        {
            if (this.XmlMapping != null && this.BimlFile != null)
            {
                var backingXObject = this.XmlMapping.GetXObject() as System.Xml.Linq.XElement;
                if (backingXObject != null)
                {
                    var listElement = backingXObject.Element(XName.Get("PermittedValues", "http://schemas.ixvatro.com/Settings.xsd"));

                    if (listElement != null)
                    {
                        var targetItem = XmlEmitter.GetTargetCollectionXElement(listElement, index, true);
                        var replacementItem = this.PermittedValues[index];
                        var imageName = XName.Get("PermittedValue", "http://schemas.ixvatro.com/Settings.xsd");
                        replacementItem.ParentItem = this;
                        var replacementObject = XmlEmitter.ChangeXObjectName(replacementItem.XmlMapping.GetXObject(), imageName);
                        replacementItem.XmlMapping.PropertyName = "PermittedValues";
                        targetItem.ReplaceWith(replacementObject);
                    }
                }
            }
        }

        /// <summary>
        /// Generate Xml for the IsRequired property of type System.Boolean with a default of False.
        /// </summary>
        private void IsRequired_EmitSingletonXml()
        {
            // This never removes the attribute, even for false. Once explicitly set, the value is
            // written in lower case as "true" or "false".
            var thisx = this.XmlMapping.GetXObject() as System.Xml.Linq.XElement;
            if (thisx != null)
            {
                var propertyAttribute = XName.Get("IsRequired");
                if (this._isIsRequiredExplicitlySet)
                {
                    thisx.SetAttributeValue(propertyAttribute, this.IsRequired.ToString().ToLowerInvariant());
                }
            }
        }


        /// <summary>
        /// Removes the wrapper element named propertyName only when it contains no comments, so
        /// comments written inside it survive an emptied collection. Unlike single-item removal,
        /// every text node directly before the wrapper is removed, whatever its content.
        /// </summary>
        private void RemoveCollectionXmlElement(string propertyName)
        {
            if (this.XmlMapping != null && this.BimlFile != null)
            {
                var backingXObject = this.XmlMapping.GetXObject() as System.Xml.Linq.XElement;
                if (backingXObject != null)
                {
                    var listElement = backingXObject.Element(XName.Get(propertyName, "http://schemas.ixvatro.com/Settings.xsd"));

                    if (listElement != null && !listElement.Nodes().OfType<XComment>().Any())
                    {
                        var startingWhiteSpace = listElement.PreviousNode as System.Xml.Linq.XText;
                        while (startingWhiteSpace != null)
                        {
                            var previousTextNode = startingWhiteSpace.PreviousNode as System.Xml.Linq.XText;
                            startingWhiteSpace.Remove();
                            startingWhiteSpace = previousTextNode;
                        }

                        listElement.Remove();
                    }

                    // If the owning element is left with no child elements, no comments and only
                    // whitespace text, its remaining nodes are cleared. For example, a newline and
                    // indentation left between its tags are dropped, leaving an empty element.
                    if (!backingXObject.HasElements && !backingXObject.Nodes().OfType<XComment>().Any() && string.IsNullOrWhiteSpace(backingXObject.Value))
                    {
                        backingXObject.RemoveNodes();
                    }
                }
            }
        }

        /// <summary>
        /// Initializes the AST properties of this instance.
        /// </summary>
        private void InitializeAstNode()
        {
            // Both collections are created once here and have no setters, so they are never
            // replaced and references to them stay valid.
            this._triggers = new VulcanCollection<BundleSettingTrigger>() { ParentItem = this, PropertyName = "Triggers" };
            this._permittedValues = new VulcanCollection<BundleSettingPermittedValue>() { ParentItem = this, PropertyName = "PermittedValues" };
        }

        /// <summary>
        /// Returns all IFrameworkItems this node AST defines/owns.  This is used during the
        /// binding process so that we know what node identifiers/names are in scope at
        /// different points in a Flow file.
        /// </summary>
        /// <returns>Collection of IFrameworkItems</returns>
        public override VulcanCollection<IFrameworkItem> DefinedAstNodes()
        {
            VulcanCollection<IFrameworkItem> results = new();

            // Base nodes come first, then Triggers, then PermittedValues.
            results.AddRange(base.DefinedAstNodes());

            if (this._triggers != null)
            {
                foreach (var node in this._triggers)
                {
                    results.Add(node);
                }
            }

            if (this._permittedValues != null)
            {
                foreach (var node in this._permittedValues)
                {
                    results.Add(node);
                }
            }

            return results;
        }

        /// <summary>
        /// Used to return the specific schema name for the element. Some objects are a part of the name.
        /// </summary>
        /// <returns>Schema Name for this Biml Element.</returns>
        public override string GetSchemaLocalName()
        {
            // The element name depends on the collection the item sits in. Only under a "Settings"
            // property does the concrete subtype pick the name, and derived types not listed here
            // get null.
            if (this.XmlMapping.PropertyName == "Settings")
            {
                string schemaName = null;

                if (this is BundleBooleanSetting)
                {
                    schemaName = "BooleanSetting";
                }
                else if (this is BundleInt32Setting)
                {
                    schemaName = "Int32Setting";
                }
                else if (this is BundleInt64Setting)
                {
                    schemaName = "Int64Setting";
                }
                else if (this is BundleStringSetting)
                {
                    schemaName = "StringSetting";
                }
                else if (this is BundleSelectSetting)
                {
                    schemaName = "SelectSetting";
                }

                return schemaName;
            }

            return base.GetSchemaLocalName();
        }
        /// <summary>
        /// Used during the binding stage in FlowFramework to determine the scope boundaries for binding. It means
        /// that values outside the scope boundary don't have to be considered when evaluating what values
        /// are available.
        /// </summary>
        /// <returns>IFrameworkItem values that define the scope boundary.</returns>
        public override IEnumerable<IScopeBoundary> BindingScopeBoundaries()
        {
            // The only scope boundary is this item's own ScopeBoundary.
            return new List<IScopeBoundary> { this.ScopeBoundary };
        }

        /// <summary>
        /// Does a deep duplicate of the BundleSettingBase.
        /// </summary>
        /// <returns>Duplicated BundleSettingBase.</returns>
        public override IFrameworkItem Duplicate()
        {
            // This abstract class always throws. Every concrete subtype must override each
            // Duplicate overload and DuplicateHusk.
            throw new NotSupportedException("Cannot duplicate abstract IFrameworkElement class.  You are missing a Duplicate method on a non-abstract derived type.");
        }


        /// <summary>
        /// Does a duplicate of the BundleSettingBase while utilizing a duplicate mapping.
        /// </summary>
        /// <returns>Duplicated BundleSettingBase.</returns>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem Duplicate(System.Collections.Generic.Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            throw new NotSupportedException("Cannot duplicate abstract IFrameworkElement class.  You are missing a Duplicate method on a non-abstract derived type.");
        }



        /// <summary>
        /// Does a deep duplicate of the BundleSettingBase.
        /// </summary>
        /// <param name="parentItem">Parent item of this duplicated item.<para />
        /// The parent cannot be null.
        /// </param>
        /// <returns>Duplicated BundleSettingBase.</returns>
        public override IFrameworkItem Duplicate(IFrameworkItem parentItem)
        {
            throw new NotSupportedException("Cannot duplicate abstract IFrameworkElement class.  You are missing a Duplicate method on a non-abstract derived type.");
        }

        /// <summary>
        /// Does a duplicate of the BundleSettingBase while utilizing a duplicate mapping.
        /// </summary>
        /// <param name="parentItem">Parent item of this duplicated item.<para />
        /// The parent cannot be null.
        /// </param>
        /// <returns>Duplicated BundleSettingBase.</returns>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem Duplicate(IFrameworkItem parentItem, System.Collections.Generic.Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            throw new NotSupportedException("Cannot duplicate abstract IFrameworkElement class.  You are missing a Duplicate method on a non-abstract derived type.");
        }

        /// <summary>
        /// Does a deep duplicate of the BundleSettingBase.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, System.Collections.Generic.Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            base.DuplicateInto(targetItem, duplicateMapping);

            // The type check runs after the base copy, so on a wrong target the base state is
            // already written before the ArgumentException.
            if (targetItem == null || typeof(BundleSettingBase).IsAssignableFrom(targetItem.GetType()) == false)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            BundleSettingBase dupe = (BundleSettingBase)targetItem;

            // The duplicate's setters apply, so a read-only dupe keeps its own values unless the
            // read-only override is set.
            dupe.Namespace = this.Namespace;
            foreach (BundleSettingTrigger childItem in this.Triggers)
            {
                // duplicateMapping must already hold an entry for every child; a missing one
                // throws KeyNotFoundException. Each duplicate is added to dupe before its own
                // contents are filled in.
                var duplicateChild = duplicateMapping[childItem];
                dupe.Triggers.Add((BundleSettingTrigger)duplicateChild);
                childItem.DuplicateInto(duplicateChild, duplicateMapping);
            }

            foreach (BundleSettingPermittedValue childItem in this.PermittedValues)
            {
                var duplicateChild = duplicateMapping[childItem];
                dupe.PermittedValues.Add((BundleSettingPermittedValue)duplicateChild);
                childItem.DuplicateInto(duplicateChild, duplicateMapping);
            }

            dupe.IsRequired = this.IsRequired;
        }


        /// <summary>
        /// Does a shallow duplicate of the BundleSettingBase, ignoring child nodes.
        /// </summary>
        /// <returns>Duplicated BundleSettingBase.</returns>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            throw new NotSupportedException("Cannot duplicate abstract IFrameworkElement class.  You are missing a Duplicate method on a non-abstract derived type.");
        }


        /// <summary>
        /// Serializes the class to a JSON based representation.
        /// </summary>
        /// <param name="builder">StringBuilder these values are added to.</param>
        /// <param name="overrideProperties">Optional: Dictionary that holds properties that will override other property values during serialization.</param>
        /// <param name="includeLeadingComma">Indicates if this value should be prefixed with a comma.</param>
        /// <param name="includeGuid">Specifies whether to include the guid value in the JSON.</param>
        /// <param name="includeScopedName">Specifies whether to include the scoped name value in the JSON.</param>
        /// <param name="camelCaseNames">Specifies whether to include camelCase names in the JSON.</param>
        /// <param name="includeObjectType">Specifies whether to include the ObjectType property.</param>
        /// <param name="includeDefaultValues">Specifies whether to include the default values in the JSON.</param>
        /// <param name="includeNullValues">Specifies whether to include null values in the JSON.</param>
        /// <param name="includeEmptyCollections">Specifies whether to include empty collections in the JSON.</param>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            // includeLeadingComma carries the separator across properties and back to the caller.
            // Example: with it false and Namespace "a", this writes "Namespace": "a" and sets it
            // true, so the next property starts with a comma. A null Namespace is written as JSON
            // null only when includeNullValues is set.
            if (this.Namespace != null || includeNullValues)
            {
                builder.AppendFormat("{0}\"{1}\": {2}", includeLeadingComma ? "," : string.Empty, camelCaseNames ? "namespace" : "Namespace", this.Namespace == null ? "null" : "\"" + JsonExtensions.JsonEscape(this.Namespace.ToString()) + "\"");
                includeLeadingComma = true;
            }

            // A collection is written when it is non-empty or includeEmptyCollections is set. Its
            // item list starts without a comma.
            if (includeEmptyCollections || this.Triggers.Count > 0)
            {
                builder.AppendFormat("{0}\"{1}\": [", includeLeadingComma ? "," : string.Empty, camelCaseNames ? "triggers" : "Triggers");
                builder.AppendLine();
                includeLeadingComma = true;
                JsonEmitter.ProcessJsonPropertyList(builder, false, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, this.Triggers);
                builder.AppendLine("]");
            }

            if (includeEmptyCollections || this.PermittedValues.Count > 0)
            {
                builder.AppendFormat("{0}\"{1}\": [", includeLeadingComma ? "," : string.Empty, camelCaseNames ? "permittedValues" : "PermittedValues");
                builder.AppendLine();
                includeLeadingComma = true;
                JsonEmitter.ProcessJsonPropertyList(builder, false, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, this.PermittedValues);
                builder.AppendLine("]");
            }

            // False is omitted unless includeDefaultValues is set. The value is written as a bare
            // true or false.
            if (this.IsRequired != false || includeDefaultValues)
            {
                builder.AppendFormat("{0}\"{1}\": {2}", includeLeadingComma ? "," : string.Empty, camelCaseNames ? "isRequired" : "IsRequired", this.IsRequired.ToString().ToLowerInvariant());
                includeLeadingComma = true;
            }
        }
        /// <summary>
        /// Gets the API reflection info from a parse path indicating where an instance of BimlScriptTypeWrapper
        /// will be mapped.  BimlScriptTypeWrapper is used only in the context of BimlScript development.
        /// </summary>
        /// <remarks>
        /// This method walks the hierarchy of tokens at the beginning of a parse path
        /// to find the first unmapped part of that path.  
        /// 
        /// The parsepath format is the same as the XmlPath format, TagA/TagB... 
        /// </remarks>
        /// <param name="input">Member that contains the input.</param>
        /// <returns>
        /// Reflection information about the schema item the return value should be wrapped with.
        /// </returns>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static ICustomAttributeProvider GetReflectionInfoFromXmlParsePath(string input)
        {
            // Resolves a slash-separated path one segment at a time. "Triggers" returns the
            // property, "Triggers/Trigger" returns the item type, and "Triggers/Trigger/X" hands
            // "X" to BundleSettingTrigger. Matching is ordinal and case-sensitive.
            int indexOfSeparator = input.IndexOf("/", System.StringComparison.Ordinal);
            if (indexOfSeparator < 0)
            {
                if (input == "Namespace")
                {
                    return typeof(BundleSettingBase).GetProperty("Namespace");
                }
                else if (input == "Triggers")
                {
                    return typeof(BundleSettingBase).GetProperty("Triggers");
                }
                else if (input == "PermittedValues")
                {
                    return typeof(BundleSettingBase).GetProperty("PermittedValues");
                }
                else if (input == "IsRequired")
                {
                    return typeof(BundleSettingBase).GetProperty("IsRequired");
                }
            }
            else
            {
                var first = input.Substring(0, indexOfSeparator);
                var remainder = input.Substring(indexOfSeparator + 1);
                if (first == "Triggers")
                {
                    indexOfSeparator = remainder.IndexOf("/", System.StringComparison.Ordinal);
                    if (indexOfSeparator < 0)
                    {
                        if (remainder == "Trigger")
                        {
                            return typeof(BundleSettingTrigger);
                        }
                    }
                    else
                    {
                        first = remainder.Substring(0, indexOfSeparator);
                        remainder = remainder.Substring(indexOfSeparator + 1);
                        if (first == "Trigger")
                        {
                            return BundleSettingTrigger.GetReflectionInfoFromXmlParsePath(remainder);
                        }
                    }
                }

                if (first == "PermittedValues")
                {
                    indexOfSeparator = remainder.IndexOf("/", System.StringComparison.Ordinal);
                    if (indexOfSeparator < 0)
                    {
                        if (remainder == "PermittedValue")
                        {
                            return typeof(BundleSettingPermittedValue);
                        }
                    }
                    else
                    {
                        first = remainder.Substring(0, indexOfSeparator);
                        remainder = remainder.Substring(indexOfSeparator + 1);
                        if (first == "PermittedValue")
                        {
                            return BundleSettingPermittedValue.GetReflectionInfoFromXmlParsePath(remainder);
                        }
                    }
                }
            }

            // Every path not matched above, including unknown nested paths, goes to the base class
            // with the full input.
            return NamedBundleItem.GetReflectionInfoFromXmlParsePath(input);
        }


        /// <summary>
        /// Gets the properties of types that can contain the Ixvatro.Flow.FlowFramework.Bundles.BundleSettingBase.
        /// <para/>
        /// This list is generated from all unique types passed to AstXNameBinding attributes.
        /// <para />
        /// Properties on these types are resolved when determining the parent types for existing in the Biml XML file.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static System.Collections.Generic.IEnumerable<PropertyInfo> GetPotentialParentProperties()
        {
            // The only container is BundleSettingCategory's Settings property.
            var typeList = new List<Type> { typeof(BundleSettingCategory) };

            PropertyInfo info;
            List<PropertyInfo> props = new();
            foreach (Type type in typeList)
            {
                info = type.GetProperty("Settings");
                props.Add(info);
            }

            return (IEnumerable<PropertyInfo>)props;
        }

        /// <summary>
        /// Check for item structure equality to this BundleSettingBase.
        /// </summary>
        /// <param name="value">Value this instance is being compared to.</param>
        /// <returns>True if structure equal, false otherwise.</returns>
        public override bool StructureEquals(object value)
        {
            var bundleSettingBase = value as BundleSettingBase;
            // Null or any other type compares unequal.
            return bundleSettingBase != null && this.StructureEquals(bundleSettingBase);
        }

        /// <summary>
        /// Check for structural equality to this BundleSettingBase.
        /// </summary>
        /// <param name="value">Value this instance is being compared to.</param>
        /// <returns>True if structure equal, false otherwise.</returns>
        private bool StructureEquals(BundleSettingBase value)
        {
            if (!base.StructureEquals(value))
            {
                return false;
            }

            if (this.Namespace != value.Namespace)
            {
                return false;
            }


            // The comparison is order-sensitive. Items that are the same reference count as equal
            // without a call, and a null on this side fails.
            if (this.Triggers.Count != value.Triggers.Count)
            {
                return false;
            }

            for (var i = 0; i < this.Triggers.Count; i++)
            {
                if (this.Triggers[i] != value.Triggers[i])
                {
                    if (this.Triggers[i] == null || !this.Triggers[i].StructureEquals(value.Triggers[i]))
                    {
                        return false;
                    }
                }
            }


            if (this.PermittedValues.Count != value.PermittedValues.Count)
            {
                return false;
            }

            for (var i = 0; i < this.PermittedValues.Count; i++)
            {
                if (this.PermittedValues[i] != value.PermittedValues[i])
                {
                    if (this.PermittedValues[i] == null || !this.PermittedValues[i].StructureEquals(value.PermittedValues[i]))
                    {
                        return false;
                    }
                }
            }


            if (this.IsRequired != value.IsRequired)
            {
                return false;
            }


            return true;
        }
        #endregion

        #region IBimlObject

        /// <summary>
        /// This property is a static version of the FriendlyTypeName intended to be used when referencing this type.
        /// </summary>
        public static string FriendlyTypeNameStatic
        {
            get
            {
                return "BundleSettingBase";
            }
        }

        /// <summary>
        /// Friendly name of the AST node type.
        /// </summary>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override string FriendlyTypeName
        {
            get
            {
                return BundleSettingBase.FriendlyTypeNameStatic;
            }
        }
        #endregion

        #region Dependency Management

        /// <summary>
        /// Gets the list of all properties on this AST node which can refer to a unique ID defined on another AST node.  The
        /// unique ID property is defined based on the ReferenceableItem.  This will be used for further validation/evaluation
        /// including topological sorting to ensure all unique identifiers are evaluated before references to those unique IDs
        /// are evaluated.
        /// </summary>
        /// <returns>List of properties which are typed (or contain a list of ID references), where the ID references a named identifier.</returns>
        public override IEnumerable<Ixvatro.Utility.Tuples.Tuple<IFrameworkItem, string, IReferenceableItem>> GetAllItemsReferencedByDefinedSuccessors()
        {
            List<Ixvatro.Utility.Tuples.Tuple<IFrameworkItem, string, IReferenceableItem>> results = new();
            // Base references come first, then those of each Trigger, then each PermittedValue.
            results.AddRange(base.GetAllItemsReferencedByDefinedSuccessors());

            foreach (BundleSettingTrigger node in this.Triggers)
            {
                results.AddRange(node.GetAllItemsReferencedByDefinedSuccessors());
            }

            foreach (BundleSettingPermittedValue node in this.PermittedValues)
            {
                results.AddRange(node.GetAllItemsReferencedByDefinedSuccessors());
            }
            return results;
        }
        #endregion

        #region XML Parsing

        /// <summary>
        /// Parses the individual name value attributes on this item ONLY.
        /// </summary>
        /// <param name="attribute">XML Name Attribute on this specific item.</param>
        /// <param name="context">ParserContext of this instance.</param>
        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            // bool.TryParse ignores case. A value it cannot parse leaves IsRequired unchanged, but
            // the attribute is still annotated with this item and the property name.
            if (attribute.Name == "IsRequired")
            {
                if (bool.TryParse(attribute.Value, out bool boolRet))
                {
                    this.IsRequired = boolRet;
                }

                attribute.AddAnnotation(this);
                attribute.AddAnnotation("IsRequired");
            }
            else if (attribute.Name == "Namespace")
            {
                // Always assigned, so an empty attribute yields an empty string, not null.
                this.Namespace = attribute.Value;

                attribute.AddAnnotation(this);
                attribute.AddAnnotation("Namespace");
            }
            else
            {
                base.ParseAttribute(attribute, context);
            }
        }

        /// <summary>
        /// Assign child items to their property collection, or singleton.
        /// </summary>
        /// <param name="child">Child element being parsed.</param>
        /// <param name="context">ParserContext of this instance.</param>
        protected override void ParseChild(XElement child, ParserContext context)
        {
            if (child.Name == XName.Get("PermittedValues", context.LanguageSettings.DefaultXmlNamespace))
            {
                // Index counts only matching PermittedValue elements. Other child elements are
                // skipped without using up an index. Each child is fully parsed before it is
                // added, so the collection-changed handler sees a complete item.
                int i = 0;
                foreach (XElement innerNode in child.Elements())
                {
                    if (innerNode.Name == XName.Get("PermittedValue", context.LanguageSettings.DefaultXmlNamespace))
                    {
                        BundleSettingPermittedValue bundleSettingPermittedValue = new(this);
                        bundleSettingPermittedValue.BimlFile = context.BimlFile;
                        bundleSettingPermittedValue.XmlMapping.Index = i++;
                        bundleSettingPermittedValue.XmlMapping.PropertyName = "PermittedValues";
                        bundleSettingPermittedValue.XmlMapping.FlowFile = (IFlowFile)context.BimlFile;
                        bundleSettingPermittedValue.ForceDisableIncrementalChangeTracking = context.LanguageSettings.ForceDisableIncrementalChangeTracking;

                        ParserContext newContext = context.CreateSubContext(innerNode, bundleSettingPermittedValue);
                        bundleSettingPermittedValue.ParseInto(newContext);
                        this.PermittedValues.Add(bundleSettingPermittedValue);
                    }
                }
            }
            else if (child.Name == XName.Get("Triggers", context.LanguageSettings.DefaultXmlNamespace))
            {
                // Same numbering and parse-then-add order as for PermittedValues. Example:
                // Trigger, Other, Trigger gives indexes 0 and 1.
                int i = 0;
                foreach (XElement innerNode in child.Elements())
                {
                    if (innerNode.Name == XName.Get("Trigger", context.LanguageSettings.DefaultXmlNamespace))
                    {
                        BundleSettingTrigger bundleSettingTrigger = new(this);
                        bundleSettingTrigger.BimlFile = context.BimlFile;
                        bundleSettingTrigger.XmlMapping.Index = i++;
                        bundleSettingTrigger.XmlMapping.PropertyName = "Triggers";
                        bundleSettingTrigger.XmlMapping.FlowFile = (IFlowFile)context.BimlFile;
                        bundleSettingTrigger.ForceDisableIncrementalChangeTracking = context.LanguageSettings.ForceDisableIncrementalChangeTracking;

                        ParserContext newContext = context.CreateSubContext(innerNode, bundleSettingTrigger);
                        bundleSettingTrigger.ParseInto(newContext);
                        this.Triggers.Add(bundleSettingTrigger);
                    }
                }
            }
            else
            {
                base.ParseChild(child, context);
            }
        }
        #endregion

        #region DefaultValueHandling

        /// <summary>
        /// Default value for the namespace. Default: null
        /// </summary>
        public static string NamespaceDefaultValue
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Default value for the isrequired. Default: false
        /// </summary>
        public static bool IsRequiredDefaultValue
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Used by the BimlScriptEngine to get access to the engine default value.
        /// </summary>
        public static new object GetDefaultValue(string propertyName)
        {
            // Only Namespace and IsRequired are answered here. Other names go to NamedBundleItem.
            if (propertyName == "Namespace")
            {
                return BundleSettingBase.NamespaceDefaultValue;
            }

            if (propertyName == "IsRequired")
            {
                return BundleSettingBase.IsRequiredDefaultValue;
            }

            return NamedBundleItem.GetDefaultValue(propertyName);
        }

        /// <summary>
        /// Gets the default value for this type and property.  Default value overrides are
        /// set in schema .rir files.  This is a type-safe version of the method.
        /// </summary>
        /// <typeparam name="T">Type of the property being accessed</typeparam>
        /// <param name="propertyName">Name of the property to retrieve a default value for.</param>
        /// <returns>Default value of the provided item or null.</returns>
        public static T GetDefaultValue<T>(string propertyName)
        {
            // Unboxing a null default into a value type throws NullReferenceException, for example
            // GetDefaultValue<bool> for a property whose default is null.
            return (T)BundleSettingBase.GetDefaultValue(propertyName);
        }

        #endregion

        #region BIMLSerialization

        /// <summary>
        /// Serializes the class to a BIML (XML) representation in a streaming manner ignoring many annotation and database functions in favor of speed and size.
        /// </summary>
        /// <param name="builder">StringBuilder to which the BIML fragment will be added.</param>
        /// <param name="indentCount">Number of indents (4 spaces) to attach.</param>
        /// <param name="includeDefaultNamespace">Specifies whether or not Biml namespace is included with this object.</param>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetBimlFragment(CulturedStringBuilder builder, int indentCount, bool includeDefaultNamespace)
        {
            var schemaType = this.GetSchemaLocalName();
            // The xmlns attribute is written only when asked for. Child items are written without
            // it, so they take the namespace from this element. With no child nodes the element is
            // self-closing.
            builder.Append(indentCount, "<{0}", schemaType);
            this.GetBimlAttributeFragment(builder);
            if (includeDefaultNamespace)
            {
                builder.Append(" xmlns=\"http://schemas.ixvatro.com/Settings.xsd\"");
            }

            if (!this.HasAnyBimlChildNodes())
            {
                builder.AppendLine(" />");
            }
            else
            {
                builder.AppendLine(">");
                this.GetBimlChildFragment(builder, indentCount + 1);
                builder.AppendLine(indentCount, "</{0}>", schemaType);
            }
        }

        /// <summary>
        /// Biml fragment for an AST node attribute.
        /// <remarks>Overload this method to generate BIML.</remarks>
        /// </summary>
        /// <param name="builder">String builder used to produce the BIML fragment for this item.</param>
        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);

            // Written only when non-null, and escaped for an attribute. An empty string gives
            // Namespace="".
            if (this.Namespace != null)
            {
                builder.Append(" Namespace=\"{0}\"", UnencodedXml.EscapeXmlAttribute(this.Namespace == null ? string.Empty : this.Namespace.ToString()));
            }

            // Written only when true, so false and never-set produce the same markup.
            if (this.IsRequired)
            {
                builder.Append(" IsRequired=\"{0}\"", this.IsRequired.ToString().ToLowerInvariant());
            }
        }

        /// <summary>
        /// Biml for all child AST nodes.
        /// <remarks>Overload this method to generate BIML.</remarks>
        /// </summary>
        protected override bool GetBimlChildFragment(CulturedStringBuilder builder, int indentCount)
        {
            var hasChildElements = base.GetBimlChildFragment(builder, indentCount);

            // A wrapper is written only when its collection is non-empty, Triggers before
            // PermittedValues.
            if (this.Triggers.Count > 0)
            {
                hasChildElements = true;
                builder.AppendLine(indentCount, "<Triggers>");
                foreach (var item in this.Triggers)
                {
                    item.GetBimlFragment(builder, indentCount + 1, false);
                }

                builder.AppendLine(indentCount, "</Triggers>");
            }

            if (this.PermittedValues.Count > 0)
            {
                hasChildElements = true;
                builder.AppendLine(indentCount, "<PermittedValues>");
                foreach (var item in this.PermittedValues)
                {
                    item.GetBimlFragment(builder, indentCount + 1, false);
                }

                builder.AppendLine(indentCount, "</PermittedValues>");
            }

            return hasChildElements;
        }

        /// <summary>
        /// Perform checks to see if the node has any BIML values.
        /// <remarks>Overload this method to generate BIML.</remarks>
        /// </summary>
        /// <returns>True if there are any BIML values to produce, false otherwise.</returns>
        protected override bool HasAnyBimlChildNodes()
        {
            // Must agree with GetBimlChildFragment, or the self-closing choice in GetBimlFragment
            // would leave an element open or empty.
            return this.Triggers.Count > 0 || this.PermittedValues.Count > 0 || base.HasAnyBimlChildNodes();
        }
        #endregion
    }
}
