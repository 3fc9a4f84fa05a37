namespace Ixvatro.Flow.FlowFramework.Bundles
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Reflection;
    using System.Xml;
    using System.Xml.Linq;
    using System.Xml.Schema;
    using System.Collections;
    using Ixvatro.Utility;
    using Ixvatro.Utility.ComponentModel;
    using Ixvatro.Utility.Xml;
    using System.Text;
    using Ixvatro.Utility.Common;
    using Ixvatro.Utility.EventListener;
    using Ixvatro.Utility.Online;
    using Ixvatro.Utility.Tuples;
    using Ixvatro.Flow.FlowFramework;
    using Ixvatro.Flow.FlowFramework.Engine;
    using Ixvatro.Flow.FlowFramework.Engine.Actions;
    using Ixvatro.Flow.FlowFramework.Engine.Binding;
    using Ixvatro.Flow.FlowFramework.Markup;
    using Ixvatro.Utility.Collections;
    using Ixvatro.Flow.FlowFramework.Utility;
    using Ixvatro.Flow.FlowFramework.Model;
    using Ixvatro.Flow.FlowFramework.Validation;
    using Ixvatro.Flow.FlowFramework.EventManager;
    using System.Resources;
    using System.Security;
    using Ixvatro.Flow.FlowFramework.Bundles;
    using System.Xml.Serialization;

    /// <summary>
    /// The NamedBundleItem is the node within the BLAST AST that refers to an item that has an explicit name and exists within a specific scope.
    /// </summary>
    public class NamedBundleItem : BundleItem, IReferenceableItem, INamedItem
    {
    
        #region Member Variables

        private string _name;
        private bool __isNotFirstSet__name;
        private int _countSetName;
        private string _description;
        private bool _isDescriptionExplicitlySet;
        private int _countSetDescription;
        private string _displayName;
        private bool _isDisplayNameExplicitlySet;
        private int _countSetDisplayName;
        private bool _isDocumentationVisible;
        private bool _isIsDocumentationVisibleExplicitlySet;
        private int _countSetIsDocumentationVisible;

        /// <summary>
        /// The list of weak event listeners for the ScopedNameChanged event.
        /// </summary>
        private List<WeakEventListener<IReferenceableItem, VulcanPropertyChangedEventArgs>> _scopedNameChangedListeners;

        /// <summary>
        /// The backing store for the scoped name prefix.
        /// </summary>
        protected string ScopedNamePrefixBackingStore;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="T:NamedBundleItem" /> class.
        /// </summary>
        /// <param name="parentItem">The parent item.</param>
        public NamedBundleItem(IFrameworkItem parentItem)
            : base(parentItem)
        {
            // Initialisation runs after the base constructor, so the base part of the item is
            // built before References exists.
            InitializeAstNode();
        }

        #endregion

        #region IReferenceableItem Members

        /// <summary>
        /// Gets the name of the scoped.
        /// </summary>
        /// <value>
        /// The name of the scoped.
        /// </value>
        public string ScopedName
        {
            get { return Name; }
        }

        /// <summary>
        /// Gets the name of the scoped.
        /// </summary>
        /// <value>
        /// The name of the scoped.
        /// </value>
        protected string BuildScopedName(string name)
        {
            return name;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Get or set the name of the item.
        /// </summary>
        [AstXNameBinding("Name", PropertyRole.Definition, SchemaType.Attribute)]
        public string Name
        {
            get { return _name; }
            set
            {
                // A value made of the single character U+0008 is stored as an empty string. Every
                // other value, including null, is stored as given.
                if (value == "\u0008")
                {
                    value = string.Empty;
                }

                // On a read-only node the assignment is dropped silently unless the global
                // override is on. In that case the set count also stays unchanged.
                if (VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || !IsAstNodeReadOnly)
                {
                    // The count rises on every accepted call, including calls that pass an
                    // unchanged value and calls made while change events are disabled. Validate
                    // depends on this count, not on the value, so an item whose Name was set to
                    // null still counts as supplied.
                    _countSetName++;
                    // With change events disabled, the value is stored without any notifications,
                    // symbol-table updates or successor updates.
                    if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
                    {
                        _name = value;
                        return;
                    }

                    // The first call always goes through this branch, even when the value equals
                    // the current one (for example null onto a fresh item), because
                    // __isNotFirstSet__name starts false. After that, assigning an unchanged value
                    // raises no events.
                    if (_name != value || !__isNotFirstSet__name)
                    {
                        __isNotFirstSet__name = true;
                        var oldValue = _name;
                        // The old scoped name and item label are captured before _name changes,
                        // because ScopedName is read straight from Name and would otherwise
                        // already show the new value.
                        var oldScopedName = ScopedName;
                        var oldItemLabel = ItemLabel;
                        // NameChanging handlers run while _name still holds the old value.
                        // NameChanged runs only after the scoped-name updates below have been
                        // sent.
                        OnNameChanging(oldValue, value);
                        _name = value;
                        VulcanOnPropertyChanged("Name", oldValue, _name);
                        OnScopedNameChanged(oldScopedName, ScopedName);

                        if (this is IScopeBoundary)
                        {
                            // When this item is a scope boundary, every defined successor is told
                            // the boundary's old and new scoped name. Each one appends "." plus
                            // its own name. For example, a boundary renamed from "Pkg" to "Pkg2"
                            // makes a successor named "Task" report "Pkg.Task" changing to
                            // "Pkg2.Task".
                            foreach (IReferenceableItem ri in AllDefinedSuccessors(false).OfType<IReferenceableItem>())
                            {
                                ri.NotifyScopeBoundaryScopedNameChanged(oldScopedName, ScopedName);
                                ri.NotifyScopeBoundaryItemLabelChanged(oldItemLabel, ItemLabel);
                            }
                        }
                        OnNameChanged(oldValue, _name);
                        if (PropertyChangeNotificationTarget != null)
                        {
                            PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("Name"));
                            PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("ScopedName"));
                            PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("ItemLabel"));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Get or set the text used to describe the item.
        /// </summary>
        [AstXNameBinding("Description", PropertyRole.Definition, SchemaType.Child)]
        public string Description
        {
            get { return _description; }
            set
            {
                if (VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || !IsAstNodeReadOnly)
                {
                    _countSetDescription++;
                    if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
                    {
                        // The explicit-set flag is raised only when the value actually differs.
                        // Assigning the current value, such as null onto a new item, leaves the
                        // Description unmarked, so the XML emit will not write it.
                        if (_description != value) { _isDescriptionExplicitlySet = true; }
                        _description = value;
                        return;
                    }

                    if (_description != value)
                    {
                        var oldValue = _description;
                        _description = value;
                        _isDescriptionExplicitlySet = true;
                        VulcanOnPropertyChanged("Description", oldValue, _description);
                        if (PropertyChangeNotificationTarget != null)
                        {
                            PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("Description"));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Get or set the text used to display the item.
        /// </summary>
        [AstXNameBinding("DisplayName", PropertyRole.Definition, SchemaType.Attribute)]
        public string DisplayName
        {
            get { return _displayName; }
            set
            {
                if (VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || !IsAstNodeReadOnly)
                {
                    _countSetDisplayName++;
                    if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
                    {
                        if (_displayName != value) { _isDisplayNameExplicitlySet = true; }
                        _displayName = value;
                        return;
                    }

                    if (_displayName != value)
                    {
                        var oldValue = _displayName;
                        _displayName = value;
                        _isDisplayNameExplicitlySet = true;
                        VulcanOnPropertyChanged("DisplayName", oldValue, _displayName);
                        if (PropertyChangeNotificationTarget != null)
                        {
                            PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("DisplayName"));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Determines if the item should be visible in Documentation.
        /// </summary>
        [AstXNameBinding("HideInDocumentation", PropertyRole.Definition, SchemaType.Attribute)]
        public bool IsDocumentationVisible
        {
            get { return _isDocumentationVisible; }
            set
            {
                if (VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || !IsAstNodeReadOnly)
                {
                    _countSetIsDocumentationVisible++;
                    if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
                    {
                        if (_isDocumentationVisible != value) { _isIsDocumentationVisibleExplicitlySet = true; }
                        _isDocumentationVisible = value;
                        return;
                    }

                    if (_isDocumentationVisible != value)
                    {
                        var oldValue = _isDocumentationVisible;
                        _isDocumentationVisible = value;
                        _isIsDocumentationVisibleExplicitlySet = true;
                        VulcanOnPropertyChanged("IsDocumentationVisible", oldValue, _isDocumentationVisible);
                        if (PropertyChangeNotificationTarget != null)
                        {
                            PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("IsDocumentationVisible"));
                        }
                    }
                }
            }
        }


        #endregion

        #region Clone and Copy Methods

        /// <summary>
        /// Gets the property value.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        /// <returns>
        /// The value of the property.
        /// </returns>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            if (propertyName == "Name")
            {
                return Name;
            }

            if (propertyName == "Description")
            {
                return Description;
            }

            if (propertyName == "DisplayName")
            {
                return DisplayName;
            }

            if (propertyName == "IsDocumentationVisible")
            {
                return IsDocumentationVisible;
            }

            // Names not handled here are resolved by the base type. The boolean property comes
            // back boxed.
            return base.GetPropertyValue(propertyName);
        }

        /// <summary>
        /// Copies the state of another AST node onto this node.
        /// </summary>
        /// <param name="frameworkItem">The framework item.</param>
        /// <param name="unboundReferences">The unbound references.</param>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void CopyFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences)
        {
            base.CopyFrom(frameworkItem, unboundReferences);

			NamedBundleItem typedFrameworkItem =
                frameworkItem as NamedBundleItem;
            // If the source is not a NamedBundleItem, only the base state is copied and these four
            // properties keep their current values.
            if (typedFrameworkItem != null)
            {
                Name = typedFrameworkItem.Name;
                Description = typedFrameworkItem.Description;
                DisplayName = typedFrameworkItem.DisplayName;
                IsDocumentationVisible = typedFrameworkItem.IsDocumentationVisible;
            }
        }

        /// <summary>
        /// Merges the state of another AST node onto this node.
        /// </summary>
        /// <param name="frameworkItem">The framework item.</param>
        /// <param name="unboundReferences">The unbound references.</param>
        /// <param name="mergeBoundXObjects">if set to <c>true</c> [merge bound X objects].</param>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);

			NamedBundleItem typedFrameworkItem =
                frameworkItem as NamedBundleItem;
            if (typedFrameworkItem != null)
            {
                // Each XML node already mapped to a property is re-annotated to point at this item
                // before the value is assigned. RemoveAnnotations clears any earlier
                // IFrameworkItem annotation so the node maps to exactly one item.
                var xElement = XmlMapping.GetXObject() as XElement;
                XName xName = XName.Get("Name");
                if (xElement != null)
                {
                    var xAttribute = xElement.Attribute(xName);
                    if (xAttribute != null)
                    {
                        xAttribute.RemoveAnnotations<IFrameworkItem>();
                        xAttribute.AddAnnotation(this);
                    }
                }
                // Values are assigned through the setters, so the read-only check, the
                // explicit-set flags and the change notifications all apply.
                Name = typedFrameworkItem.Name;

                xName = XName.Get("Description",
                    "http://schemas.ixvatro.com/Settings.xsd");
                if (xElement != null)
                {
                    var descriptionElement = xElement.Element(xName);
                    if (descriptionElement != null)
                    {
                        descriptionElement.RemoveAnnotations<IFrameworkItem>();
                        descriptionElement.AddAnnotation(this);
                    }
                }
                Description = typedFrameworkItem.Description;

                xName = XName.Get("DisplayName");
                if (xElement != null)
                {
                    var xAttribute = xElement.Attribute(xName);
                    if (xAttribute != null)
                    {
                        xAttribute.RemoveAnnotations<IFrameworkItem>();
                        xAttribute.AddAnnotation(this);
                    }
                }
                DisplayName = typedFrameworkItem.DisplayName;

                xName = XName.Get("IsDocumentationVisible");
                if (xElement != null)
                {
                    var xAttribute = xElement.Attribute(xName);
                    if (xAttribute != null)
                    {
                        xAttribute.RemoveAnnotations<IFrameworkItem>();
                        xAttribute.AddAnnotation(this);
                    }
                }
                IsDocumentationVisible = typedFrameworkItem.IsDocumentationVisible;
            }
        }

        #endregion

        #region Xml Emit

        /// <summary>
        /// Writes the current state of the AST node to the attached XML mapped nodes for the specified action.
        /// </summary>
        /// <param name="action">Action for which the XML should be emited.</param>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForAction(AstEnginePropertyAction action)
        {
            // Nothing is written, not even base state, until the XML mapping is complete.
            if (!XmlMapping.IsMappingComplete)
            {
                return;
            }

            base.EmitXmlForAction(action);


            // A change of scoped name makes each referencing item re-emit the property that holds
            // the reference, so XML that refers to this item follows the new name.
            if (action.PropertyName == "ScopedName")
            {
                if (References != null)
                {
                    foreach (FrameworkItemReference reference in References)
                    {
                        reference.ReferencingItem.EmitXmlForProperty(reference.PropertyName, reference.CollectionIndex);
                    }
                }
            }

            if (action.PropertyName == "Name")
            {
                Name_EmitSingletonXml();
            }

            if (action.PropertyName == "Description")
            {
                Description_EmitSingletonXml();
            }

            if (action.PropertyName == "DisplayName")
            {
                DisplayName_EmitSingletonXml();
            }

            if (action.PropertyName == "IsDocumentationVisible")
            {
                IsDocumentationVisible_EmitSingletonXml();
            }

        }

        /// <summary>
        /// Writes the current state of the AST node to the attached XML mapped nodes for the specified property.
        /// </summary>
        /// <param name="propertyName">The name of the property.</param>
        /// <param name="index">An index to specify which item within a collection.</param>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            if (!XmlMapping.IsMappingComplete)
            {
                return;
            }

            base.EmitXmlForProperty(propertyName, index);


            // Only the XML for the named property is rewritten here. The index is used only by the
            // base implementation.
            if (propertyName == "Name")
            {
                Name_EmitSingletonXml();
            }

            if (propertyName == "Description")
            {
                Description_EmitSingletonXml();
            }

            if (propertyName == "DisplayName")
            {
                DisplayName_EmitSingletonXml();
            }

            if (propertyName == "IsDocumentationVisible")
            {
                IsDocumentationVisible_EmitSingletonXml();
            }
        }

        private void Name_EmitSingletonXml()
        {
            var xElement = XmlMapping.GetXObject() as XElement;
            if (xElement != null)
            {
                // A null Name removes the attribute. Any other value is written whether or not it
                // was explicitly set, unlike DisplayName and Description.
                if (Name == null)
                {
                    XAttribute attribute =
                        xElement.Attribute(XName.Get("Name"));
                    if (attribute != null)
                    {
                        attribute.Remove();
                    }
                    return;
                }

                XName xName = XName.Get("Name");
                xElement.SetAttributeValue(xName,
                    Name == null ? string.Empty : Name.ToString());
            }
        }

        private void Description_EmitSingletonXml()
        {
            var xElement = XmlMapping.GetXObject() as XElement;
            if (xElement != null)
            {
                if (Description == null)
                {
                    XElement element =
                        xElement.Element(XName.Get("Description",
                    "http://schemas.ixvatro.com/Settings.xsd"));
                    if (element != null)
                    {
                        // Every text node directly before the element is removed along with it, so
                        // the indentation that led into it does not stay behind as a blank line.
                        var whitespace = element.PreviousNode as XText;
                        while (whitespace != null)
                        {
                            var previousWhitespace = whitespace.PreviousNode as XText;
                            whitespace.Remove();
                            whitespace = previousWhitespace;
                        }
                        element.Remove();

                        // If only whitespace is left in the parent, its nodes are cleared so the
                        // parent can collapse to an empty element.
                        if (!xElement.HasElements && string.IsNullOrWhiteSpace(xElement.Value))
                        {
                            xElement.RemoveNodes();
                        }
                    }
                }
                else
                {
                    XName xName = XName.Get("Description",
                    "http://schemas.ixvatro.com/Settings.xsd");
                    // A non-null Description is written only after the setter has changed it at
                    // least once. Otherwise the XML is left as it is.
                    if (_isDescriptionExplicitlySet)
                    {
                        var element = xElement.Element(xName);
                        if (element == null)
                        {
                            element = new XElement(xName);
                            var isUsingTabSpacing = XmlEmitter.UsesTabSpacing(xElement);
                            // If the parent already has content, the new child gets a single tab
                            // in front of it. Otherwise one level of indentation is computed from
                            // the parent's own padding.
                            var leftPadding = xElement.Nodes().Count() > 0
                                          ? new XText("\t")
                                          : XmlEmitter.GetLeftPadding(xElement, 1, true, isUsingTabSpacing);
                        // This padding, at the parent's depth, goes after the new child so the
                        // parent's closing tag keeps its indentation.
                        var rightPadding = XmlEmitter.GetLeftPadding(xElement, 0, true, isUsingTabSpacing);

                        // If either padding cannot be computed, the element is added without any
                        // surrounding whitespace.
                        if (leftPadding != null && rightPadding != null)
                        {
                            xElement.Add(leftPadding, element, rightPadding);
                        }
                        else
                            {
                                xElement.Add(element);
                            }
                        }

                        element.Value = Description == null ? string.Empty : Description.ToString();
                    }
                }
            }
        }

        private void DisplayName_EmitSingletonXml()
        {
            var xElement = XmlMapping.GetXObject() as XElement;
            if (xElement != null)
            {
                if (DisplayName == null)
                {
                    XAttribute attribute =
                        xElement.Attribute(XName.Get("DisplayName"));
                    if (attribute != null)
                    {
                        attribute.Remove();
                    }
                    return;
                }

                XName xName = XName.Get("DisplayName");
                // A non-null DisplayName is written only once it has been explicitly set. A null
                // DisplayName always removes the attribute.
                if (_isDisplayNameExplicitlySet)
                {
                    xElement.SetAttributeValue(xName,
                        DisplayName == null ? string.Empty : DisplayName.ToString());
                }
            }
        }

        private void IsDocumentationVisible_EmitSingletonXml()
        {
            var xElement = XmlMapping.GetXObject() as XElement;
            if (xElement != null)
            {
                XName xName = XName.Get("HideInDocumentation");
                // The flag is written only after an explicit change, in lowercase, because
                // bool.ToString yields "True" and "False".
                if (_isIsDocumentationVisibleExplicitlySet)
                {
                    xElement.SetAttributeValue(xName,
                        IsDocumentationVisible.ToString().ToLowerInvariant());
                }
            }
        }
        #endregion

        /// <summary>
        /// Initilizes any associated AST Node constructs
        /// </summary>
        private void InitializeAstNode()
        {
            #region Initalization
            // References is assigned only here, in the constructor path, so the reference methods
            // never see it as null on a constructed item.
            References =
                new HashSet<FrameworkItemReference>();
            // The field is set directly so the explicit-set flag stays false and no event fires.
            // The value matches IsDocumentationVisibleDefaultValue.
            _isDocumentationVisible = true;
            #endregion
        }

        #region Validation

        /// <summary>
        /// Explicit interface implementation routine to allow the framework to call the custom validation routine.
        /// </summary>
        /// <param name="validationReporter">A ValidationReporter instance used to report validation errors to the consumer of the AST.</param>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void Validate(ValidationReporter validationReporter)
        {
            base.Validate(validationReporter);

            // An error is reported only when the Name setter was never called. Any value assigned
            // through the setter, even null or empty, satisfies the check.
            if (_countSetName < 1)
            {
                validationReporter.Report(this, "Name", Severity.Error,
                    ValidationCode.ErrorRequiredPropertyNotSpecified,
                    "Required property 'Name' was not supplied for '" + ItemLabel + "'.",
                    "Supply a value for 'Name'.");
            }
        }

        
        #endregion


        #region Boundaries And Cloning

        
        /// <summary>
        /// Allow CommonParserRuleOutput to correctly bind object references.
        /// </summary>
        /// <returns></returns>
        public override IEnumerable<IScopeBoundary> BindingScopeBoundaries()
        {
            // The list always holds exactly one entry, the current ScopeBoundary, even when that
            // entry is null.
            return new List<IScopeBoundary>() { this.ScopeBoundary };
        }

        /// <summary>
        /// Duplicates the AST node, including all children, using the existing parent value.
        /// </summary>
        /// <returns>
        /// The duplicate item.
        /// </returns>
        public override IFrameworkItem Duplicate()
        {
            return Duplicate(this.ParentItem);
        }

        /// <summary>
        /// Duplicates the AST node, including all children, using the existing parent value.
        /// </summary>
        /// <param name="duplicateMapping">The duplicate mapping.</param>
        /// <returns>
        /// The duplicate item.
        /// </returns>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem Duplicate(Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            return Duplicate(this.ParentItem, duplicateMapping);
        }

        /// <summary>
        /// Duplicates the AST node, including all children.
        /// </summary>
        /// <param name="parentItem">The <see cref="IFrameworkItem" /> that will be set as the parent of the cloned sub-tree.</param>
        /// <returns>
        /// The duplicate item.
        /// </returns>
        public override IFrameworkItem Duplicate(IFrameworkItem parentItem)
        {
            // A fresh mapping is used here. The overloads that take a mapping share it, so items
            // across a larger duplicate keep consistent source-to-copy pairs.
            return Duplicate(parentItem, new Dictionary<IFrameworkItem, IFrameworkItem>());
        }

        /// <summary>
        /// Duplicates the AST node, including all children.
        /// </summary>
        /// <param name="parentItem">The <see cref="IFrameworkItem" /> that will be set as the parent of the cloned sub-tree.</param>
        /// <param name="duplicateMapping">The duplicate mapping.</param>
        /// <returns>
        /// The duplicate item.
        /// </returns>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem Duplicate(IFrameworkItem parentItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            // The symbol table must put an entry for this item into duplicateMapping. Otherwise
            // the indexer below throws KeyNotFoundException.
            SymbolTable.GetSourceToDuplicateDefinitionMappings(this, parentItem, duplicateMapping);
            DuplicateInto(duplicateMapping[this], duplicateMapping);

            return duplicateMapping[this];
        }

        /// <summary>
        /// Copies all properties into the target item.
        /// </summary>
        /// <param name="targetItem">The target item.</param>
        /// <param name="duplicateMapping">The duplicate mapping.</param>
        /// <exception cref="T:System.ArgumentException">Provided target node is not of the correct type.</exception>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            // Base state is copied before the target type is checked. A mismatched target
            // therefore has its base state written before the exception is thrown.
            base.DuplicateInto(targetItem, duplicateMapping);

            // Any NamedBundleItem or subclass is accepted as the target. A null target or any
            // other type throws ArgumentException.
            if (targetItem == null || !(typeof(NamedBundleItem).IsAssignableFrom(targetItem.GetType())))
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            NamedBundleItem castTargetItem = (NamedBundleItem)targetItem;
            // The copy goes through the target's setters, so the target's read-only state and
            // notifications apply.
            castTargetItem.Name = this.Name;
            castTargetItem.Description = this.Description;
            castTargetItem.DisplayName = this.DisplayName;
            castTargetItem.IsDocumentationVisible = this.IsDocumentationVisible;
        }

        /// <summary>
        /// Duplicate the AST Node, ignorning child nodes.
        /// </summary>
        /// <param name="parentItem">The <see cref="IFrameworkItem" /> that will be set as the parent of the cloned sub-tree.</param>
        /// <returns>
        /// The duplicate item.
        /// </returns>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            // Only the XML mapping's property and element names are carried over. Name,
            // Description and the other values stay unset.
            return new NamedBundleItem(parentItem)
            {
                XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName }
            };
        }

        #endregion

        #region JSON API

        /// <summary>
        /// AppendsJSON to a <see cref="T:System.Text.StringBuilder" />.
        /// </summary>
        /// <param name="builder">The <see cref="T:System.Text.StringBuilder" /> to append JSON to.</param>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(StringBuilder builder,
                                     Dictionary<string, string> overrideProperties,
                                     ref bool includeLeadingComma,
                                     bool includeGuid,
                                     bool includeScopedName,
                                     bool camelCaseNames,
                                     bool includeObjectType,
                                     bool includeDefaultValues,
                                     bool includeNullValues,
                                     bool includeEmptyCollections)
        {
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid,
                         includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues,
                         includeNullValues, includeEmptyCollections);

            // The scoped name is written whenever it is requested, without null handling or
            // escaping.
            if (includeScopedName)
            {
                builder.AppendFormat(@"{0}""{1}"": ""{2}""", 
                        includeLeadingComma ? "," : string.Empty,
                        camelCaseNames ? "scopedName" : "ScopedName", ScopedName);
                // Each property written sets the shared comma flag, so the next property, here or
                // in a subclass, is prefixed with ",".
                includeLeadingComma = true;
            }

            // A null string is left out unless includeNullValues is set, and then it is written as
            // a JSON null. For example, Name "A" with nothing written before it gives "Name": "A".
            if (Name != null || includeNullValues)
            {
                builder.AppendFormat(@"{0}""{1}"": {2}", 
                        includeLeadingComma ? "," : string.Empty,
                        camelCaseNames ? "name" : "Name", Name == null ? "null" : "\"" + Name.ToString().JsonEscape() + "\""); 
                includeLeadingComma = true;
            }

            if (Description != null || includeNullValues)
            {
                builder.AppendFormat(@"{0}""{1}"": {2}", 
                        includeLeadingComma ? "," : string.Empty,
                        camelCaseNames ? "description" : "Description", Description == null ? "null" : "\"" + Description.ToString().JsonEscape() + "\""); 
                includeLeadingComma = true;
            }

            if (DisplayName != null || includeNullValues)
            {
                builder.AppendFormat(@"{0}""{1}"": {2}", 
                        includeLeadingComma ? "," : string.Empty,
                        camelCaseNames ? "displayName" : "DisplayName", DisplayName == null ? "null" : "\"" + DisplayName.ToString().JsonEscape() + "\""); 
                includeLeadingComma = true;
            }

            // Only a false value is written by default, because true is the default. Setting
            // includeDefaultValues writes true as well.
            if (!IsDocumentationVisible || includeDefaultValues)
            {
                builder.AppendFormat(@"{0}""{1}"": {2}", 
                        includeLeadingComma ? "," : string.Empty,
                        camelCaseNames ? "isDocumentationVisible" : "IsDocumentationVisible", IsDocumentationVisible.ToString().ToLowerInvariant()); 
                includeLeadingComma = true;
            }

        }

        #endregion

        #region Reflection Help Methods

				/// <summary>
				/// Gets the reflection info from XML parse path.
				/// </summary>
				/// <param name="input">The input.</param>
				/// <returns></returns>
				[EditorBrowsable(EditorBrowsableState.Advanced)]
				public new static ICustomAttributeProvider GetReflectionInfoFromXmlParsePath(string input)
				{
					// Only single-segment paths are resolved here. Any path containing "/" goes
					// straight to the base lookup. The input must not be null, because IndexOf
					// would throw.
					if (input.IndexOf("/", StringComparison.Ordinal) < 0)
					{
						if (input == "Name") { return typeof(NamedBundleItem).GetProperty("Name"); }

						if (input == "Description") { return typeof(NamedBundleItem).GetProperty("Description"); }

						if (input == "DisplayName") { return typeof(NamedBundleItem).GetProperty("DisplayName"); }

						// The XML attribute HideInDocumentation maps to the IsDocumentationVisible
						// property.
						if (input == "HideInDocumentation") { return typeof(NamedBundleItem).GetProperty("IsDocumentationVisible"); }

					}
					return BundleItem.GetReflectionInfoFromXmlParsePath(input);
				}

        /// <summary>
        /// Gets the properties that may contain references
        /// to other objects from a deeper level of the AST.
        /// </summary>
        /// <returns>
        /// List of PropertyInfos which relate to references
        /// within the model
        /// </returns>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static IEnumerable<PropertyInfo> GetPotentialParentProperties()
        {
            // None of these properties hold references to deeper items, so the list is empty.
            return new List<PropertyInfo>();
        }

        #endregion
        
        #region IObjectStructure Members

        /// <summary>
        /// Indicates that the underlying type structures are identical.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>
        /// Returns true if the manually defined exposed structures are identical
        /// </returns>
        public override bool StructureEquals(object value)
        {

			NamedBundleItem typedValue = value as NamedBundleItem;

			// A null or a value of another type is never structurally equal.
			return typedValue != null && StructureEquals(typedValue);
        }

		private bool StructureEquals(NamedBundleItem value)
        {
            // Compare base
            if (!base.StructureEquals(value)) { return false; }

            // Description
            if (Description != value.Description)
            {
                return false;
            }

            // DisplayName
            if (DisplayName != value.DisplayName)
            {
                return false;
            }

            // IsDocumentationVisible
            if (IsDocumentationVisible != value.IsDocumentationVisible)
            {
                return false;
            }

            return true;
        }


        #endregion

        #region Friendly Type Name

        /// <summary>
		/// Returns a friendly, user visible name of the type to use when exposing the type to user interfaces. Do not change.
		/// </summary>
		/// <value></value>
		public static string FriendlyTypeNameStatic { get { return "NamedBundleItem"; } }

		/// <summary>
		/// Returns a friendly, user visible name of the type to use when exposing the type to user interfaces.
		/// </summary>
		/// <value></value>
		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override string FriendlyTypeName { get { return NamedBundleItem.FriendlyTypeNameStatic; } }

		#endregion

		#region IReferenceableItemMembers
        
        /// <summary>
        /// Occurs when the ScopedName property value changed.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public event EventHandler<VulcanPropertyChangedEventArgs> ScopedNameChanged;

        /// <summary>
        /// Occurs when the ItemLabel property value changed.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public event EventHandler<VulcanPropertyChangedEventArgs> ItemLabelChanged;

        #endregion

        #region Symbol Tables

        /// <summary>
        /// Get or set a reference to the ScopeBoundary for this item.
        /// </summary>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IScopeBoundary ScopeBoundary
        {
            get { return base.ScopeBoundary; }
            protected set 
            {
                var oldValue = base.ScopeBoundary;
                var didValueChange = oldValue != value;
                if (didValueChange)
                {
                    base.ScopeBoundary = value;
                    // Both scoped names are composed as the boundary's scoped name, then ".", then
                    // Name, or just Name when there is no boundary. For example, moving "T" from
                    // boundary "Pkg" to "Proj" compares "Pkg.T" with "Proj.T".
                    var oldScopedName = oldValue == null ? Name : oldValue.ScopedName + "." + Name;
                    var newScopedName = value == null ? Name : value.ScopedName + "." + Name;
                    // Successors are notified only when the composed scoped name actually differs.
                    if (oldScopedName != newScopedName)
                    {
                        foreach (IReferenceableItem ri in AllDefinedSuccessors().OfType<IReferenceableItem>())
                        {
                            ri.NotifyScopeBoundaryScopedNameChanged(ri.ScopedName, ri.ScopedName);
                            ri.NotifyScopeBoundaryItemLabelChanged(ri.ItemLabel, ri.ItemLabel);
                        }
                    }
                }
            }
        }

        #endregion
        
        /// <summary>
        /// Gets the scoped name prefix.
        /// </summary>
        /// <value>
        /// The scoped name prefix.
        /// </value>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public string ScopedNamePrefix 
        {
            get { return ScopedNamePrefixBackingStore; }
            protected set 
            {
                if (ScopedNamePrefixBackingStore != value)
                {
                    var oldSnPart2 = ScopedNamePrefixBackingStore == null
                                     ? Name
                                     : (ScopedNamePrefixBackingStore ?? string.Empty + "." + Name);
                    ScopedNamePrefixBackingStore = value;
                    var newSnPart2 = value == null
                                     ? Name
                                     : (ScopedNamePrefixBackingStore ?? string.Empty + "." + Name);

                    if (oldSnPart2 != newSnPart2)
                    {
                        foreach (IReferenceableItem ri in AllDefinedSuccessors().OfType<IReferenceableItem>())
                        {
                            ri.NotifyScopeBoundaryScopedNameChanged(ri.ScopedName, ri.ScopedName);
                            ri.NotifyScopeBoundaryItemLabelChanged(ri.ItemLabel, ri.ItemLabel);
                        }
                    }
                }
            }
        }

        #region Referencing

        /// <summary>
        /// The number of referencing items.
        /// </summary>
        private int _referenceCount;

        /// <summary>
        /// Gets the number of references to this item.
        /// </summary>
        /// <value>Indicates the number of referencing items.</value>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public int ReferenceCount
        {
            get { return _referenceCount; }
            set
            {
                // The change event fires only when the count actually moves.
                if (_referenceCount != value)
                {
                    var oldValue = _referenceCount;
                    _referenceCount = value;
                    VulcanOnPropertyChanged("ReferenceCount", oldValue, _referenceCount);
                }
            }
        }

        /// <summary>
        /// Gets the set of references to this item.
        /// </summary>
        /// <value>Indicates the set of items which reference this item.</value>
        [Browsable(false)]
        public HashSet<FrameworkItemReference> References { get; private set; }

        /// <summary>
        /// Add an item to the set of references to this item.
        /// </summary>
        /// <param name="frameworkItem">The <see cref="IFrameworkItem"/> which is making the reference.</param>
        /// <param name="propertyName">Name of the property which contains the reference.</param>
        /// <returns>Returns true if the reference added successfully.</returns>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public bool Reference(IFrameworkItem frameworkItem, string propertyName)
        {
            FrameworkItemReference fir = new FrameworkItemReference(frameworkItem, propertyName, this);
            // A reference already in the set is not added again, so ReferenceCount does not
            // change.
            if (!References.Contains(fir))
            {
                References.Add(fir);
                ReferenceCount = References.Count;
                return true;
            }
            return true;
        }
                
        /// <summary>
        /// Remove an item from the set of references to this item.
        /// </summary>
        /// <param name="frameworkItem">The <see cref="IFrameworkItem"/> which made the reference.</param>
        /// <param name="propertyName">Name of the property which contained the reference.</param>
        /// <returns>Returns true of the reference was removed, falls if the set of references does not contain the specified reference.</returns>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public bool Unreference(IFrameworkItem frameworkItem, string propertyName)
        {
            // Null arguments return false without touching the set or the count.
            if (frameworkItem != null && propertyName != null)
            {
                FrameworkItemReference fir = new FrameworkItemReference(frameworkItem, propertyName, this);
                bool value = References.Remove(fir);
                // ReferenceCount is reassigned from the set after every removal so the two always
                // agree. A change event fires only if the number differs.
                ReferenceCount = References.Count;
                return value;
            }

            return false;
        }
                
        /// <summary>
        /// Remove an item from the set of references to this item.
        /// </summary>
        /// <param name="frameworkItem">The <see cref="IFrameworkItem"/> which made the reference.</param>
        /// <returns>Returns true of the reference was removed, falls if the set of references does not contain the specified reference.</returns>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public bool Unreference(IFrameworkItem frameworkItem)
        {
            if (frameworkItem != null)
            {
                bool result = false;
                // The loop runs over a copy, because removing from a HashSet while enumerating it
                // throws InvalidOperationException.
                foreach (FrameworkItemReference fir in new List<FrameworkItemReference>(this.References))
                {
                    if (fir.ReferencingItem == frameworkItem && fir.ReferencedItem == this)
                    {
                        result = References.Remove(fir) || result;
                    }
                }
                ReferenceCount = References.Count;
                return result;
            }

            return false;
        }

        #endregion

        /// <summary>
        /// Adds this item to the symbol table via the <see cref="ISymbolTableProvider"/>.
        /// </summary>
        /// <returns>Returns true if a symbol table was available to add the item to.</returns>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public bool DefineSymbol()
        {
            // The item is added only when both the provider and its table exist. Otherwise nothing
            // changes and false is returned.
            if (SymbolTableProvider != null && SymbolTableProvider.SymbolTable != null)
            {
                SymbolTableProvider.SymbolTable.Add(this);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Removes this item from the symbol table via the <see cref="ISymbolTableProvider"/>.
        /// </summary>
        /// <returns>Returns true if removed from the <see cref="ISymbolTableProvider"/> successfully.</returns>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public bool Undefine()
        {
            bool symbolRemoved = false;
            // The loop walks a snapshot, so the reference set can change during redirection
            // without breaking the enumeration.
            foreach (FrameworkItemReference fir in new List<FrameworkItemReference>(this.References))
            {
                // Incoming references are cleared first. Then the references held by this item and
                // its defined successors are dropped. Only after that is the symbol is removed.
                fir.RedirectReference(null);
            }

            // Remove the item bound to this and all children defintions.
            foreach (var referencedItem in GetAllItemsReferencedByDefinedSuccessors())
            {
                // Item3 is the referenced item, Item1 the referencing item and Item2 the property
                // that holds the reference.
                referencedItem.Item3.Unreference(referencedItem.Item1, referencedItem.Item2);
            }

            if (SymbolTableProvider != null && SymbolTableProvider.SymbolTable != null)
            {
                symbolRemoved = SymbolTableProvider.SymbolTable.Remove(this);
            }
            RemoveUnboundReferencesBoundToDescendents();
            // The result reflects only the symbol-table removal. It is false when no provider or
            // table is available, even if references were cleared above.
            return symbolRemoved;
        }

        private void RemoveUnboundReferencesBoundToDescendents()
        {
        }

        /// <summary>
        /// Handles the scope boundary scoped name changed event.
        /// </summary>
        /// <param name="oldScopedName">Old name of the scoped.</param>
        /// <param name="newScopedName">New name of the scoped.</param>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public void NotifyScopeBoundaryScopedNameChanged(string oldScopedName, string newScopedName)
        {
            // The item's own name is appended to the boundary's names. For a boundary "Pkg"
            // renamed to "Pkg2", an item named "Task" reports "Pkg.Task" changing to "Pkg2.Task".
            string lastScopedNamePart = "." + Name;
            OnScopedNameChanged(oldScopedName + lastScopedNamePart, newScopedName + lastScopedNamePart);
        }

        /// <summary>
        /// Called when the ScopedName property value has changed.
        /// </summary>
        /// <param name="oldValue">The old property value.</param>
        /// <param name="newValue">The new property value.</param>
        protected void OnScopedNameChanged(string oldValue, string newValue)
        {
            // The symbol table is updated before the property-changed event and the
            // ScopedNameChanged event fire.
            var symTable = SymbolTableProvider;
            if (symTable != null && symTable.SymbolTable != null)
            {
                symTable.SymbolTable.NotifyScopedNameChanged(this);
            }

            VulcanOnPropertyChanged("ScopedName", oldValue, newValue);
            if (ScopedNameChanged != null)
            {
                ScopedNameChanged(this, new VulcanPropertyChangedEventArgs("ScopedName", oldValue, newValue));
            }

            // A scope boundary also forwards the change to its imported scope children, which do
            // not appear among its defined successors.
            if (this is IScopeBoundary && ((IScopeBoundary)this).ImportedScopeChildren != null)
            {
                foreach (IReferenceableItem ri in ((IScopeBoundary)this).ImportedScopeChildren)
                {
                    ri.NotifyScopeBoundaryScopedNameChanged(oldValue, this.ScopedName);
                    ri.NotifyScopeBoundaryItemLabelChanged(oldValue, this.ItemLabel);
                }
            }
        }

        /// <summary>
        /// Handles the scope boundary ItemLabel changed event.
        /// </summary>
        /// <param name="oldItemLabel">The old item label.</param>
        /// <param name="newItemLabel">The new item label.</param>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public void NotifyScopeBoundaryItemLabelChanged(string oldItemLabel, string newItemLabel)
        {
            string lastScopedNamePart = "." + Name;
            OnItemLabelChanged(oldItemLabel + lastScopedNamePart, newItemLabel + lastScopedNamePart);
        }

        /// <summary>
        /// Called when the ItemLabel property value has changed.
        /// </summary>
        /// <param name="oldValue">The old property value.</param>
        /// <param name="newValue">The new property value.</param>
        protected void OnItemLabelChanged(string oldValue, string newValue)
        {
            // As with the scoped name, the symbol table is told before any ItemLabel handlers run.
            var symTable = SymbolTableProvider;
            if (symTable != null && symTable.SymbolTable != null)
            {
                symTable.SymbolTable.NotifyItemLabelChanged(this);
            }

            VulcanOnPropertyChanged("ItemLabel", oldValue, newValue);
            if (ItemLabelChanged != null)
            {
                ItemLabelChanged(this, new VulcanPropertyChangedEventArgs("ItemLabel", oldValue, newValue));
            }
        }

        /// <summary>
        /// Called when the Name property value is changing.
        /// </summary>
        /// <param name="oldValue">The old property value.</param>
        /// <param name="newValue">The new property value.</param>
        protected void OnNameChanging(string oldValue, string newValue)
        {
            if (NameChanging != null)
            {
                NameChanging(this, new VulcanPropertyChangedEventArgs("Name", oldValue, newValue));
            }
        }

        /// <summary>
        /// Called when the Name property value has changed.
        /// </summary>
        /// <param name="oldValue">The old property value.</param>
        /// <param name="newValue">The new property value.</param>
        /// <remarks>This is called after the property has been set.</remarks>
        protected void OnNameChanged(string oldValue, string newValue)
        {
            if (NameChanged != null)
            {
                NameChanged(this, new VulcanPropertyChangedEventArgs("Name", oldValue, newValue));
            }
        }

        #region Attached Event Pattern
        
        /// <summary>
        /// Occurs when the Name property value is changing.
        /// </summary>
        /// <remarks>This is called before the property has been set.</remarks>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public event EventHandler<VulcanPropertyChangedEventArgs> NameChanging;

        /// <summary>
        /// Occurs when the Name property value has changed.
        /// </summary>
        /// <remarks>This is called after the property has been set.</remarks>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public event EventHandler<VulcanPropertyChangedEventArgs> NameChanged;
        
        /// <summary>
        /// Adds an event listener (weak reference) to the ScopedNameChanged event of the <paramref name="source"/> object.
        /// </summary> 
        /// <param name="source">The source object.</param>
        /// <param name="handler">The handler.</param>
        protected void AddScopedNameChangedEventListener(IReferenceableItem source, EventHandler<VulcanPropertyChangedEventArgs> handler)
        {
            // When change events are globally disabled, no listener is created or recorded.
            if (!VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
            {
                if (_scopedNameChangedListeners == null)
                {
                    _scopedNameChangedListeners = new List<WeakEventListener<IReferenceableItem, VulcanPropertyChangedEventArgs>>();
                }
                var listener = new WeakEventListener<IReferenceableItem, VulcanPropertyChangedEventArgs>(source, handler);
                // The listener is also kept locally so RemoveScopedNameChangedEventListener can
                // find the same instance that was registered with the event manager.
                _scopedNameChangedListeners.Add(listener);
                ScopedNameChangedEventManager.AddListener(source, listener);
            }
        }

        /// <summary>
        /// Removes an event listener (weak reference) to the ScopedNameChanged event of the <paramref name="source"/> object.
        /// </summary> 
        /// <param name="source">The source object.</param>
        /// <param name="handler">The handler.</param>
        protected void RemoveScopedNameChangedEventListener(IReferenceableItem source, EventHandler<VulcanPropertyChangedEventArgs> handler)
        {
            if (!VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure && _scopedNameChangedListeners != null)
            {
                // If the same source and handler were added more than once, the most recently
                // added listener is removed. A pair that was never recorded, including one added
                // while events were disabled, is ignored.
                var listener = _scopedNameChangedListeners.LastOrDefault((l) => { return l.Source == source && l.Handler == handler; });
                if (listener != null)
                {
                    _scopedNameChangedListeners.Remove(listener);
                    ScopedNameChangedEventManager.RemoveListener(source, listener);
                }
            }
        }

        #endregion

        #region XML Parsing

        /// <summary>
        /// Parses the specified XAttribute and applies the correct values to the specified object.
        /// </summary>
        /// <param name="attribute">The attribute.</param>
        /// <param name="context">The context.</param>
        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            if (attribute.Name == "DisplayName")
			{
                this.DisplayName = (attribute.Value);
                // Annotating the attribute with this item and the property name ties the XML node
                // back to the property. MergeFrom relies on these annotations.
                attribute.AddAnnotation(this);
                attribute.AddAnnotation("DisplayName");
                return;
			}
            if (attribute.Name == "HideInDocumentation")
			{
                bool typedValue;
                // bool.TryParse accepts "true" or "false" in any letter case. Any other text
                // leaves the flag unchanged, but the attribute is still annotated as consumed.
                if (bool.TryParse(attribute.Value, out typedValue))
        {
                    this.IsDocumentationVisible = typedValue;
                }
                attribute.AddAnnotation(this);
                attribute.AddAnnotation("IsDocumentationVisible");
                return;
			}
            if (attribute.Name == "Name")
			{
                // Parsing goes through the Name setter, so a U+0008 value becomes empty and the
                // set count rises. That makes Validate treat the attribute as supplied.
                this.Name = (attribute.Value);
                attribute.AddAnnotation(this);
                attribute.AddAnnotation("Name");
                return;
			}

            // Attributes not handled here fall through to the base parser.
            base.ParseAttribute(attribute, context);
        }

        /// <summary>
        /// Parses the specified XElement and applies the correct values to the specified object.
        /// </summary>
        /// <param name="child">The child.</param>
        /// <param name="context">The context.</param>
        protected override void ParseChild(XElement child, ParserContext context)
        {
            // Description is matched in the parser's default namespace. The XML emit always uses
            // the fixed Settings.xsd namespace.
            if (child.Name == XName.Get("Description", context.LanguageSettings.DefaultXmlNamespace))
			{
                this.Description = (child.Value);
                child.AddAnnotation(this);
                child.AddAnnotation("Description");
                return;
			}

            base.ParseChild(child, context);
		}

        #endregion

		#region PropertyDefaultValues

		/// <summary>
		/// Gets the Name default value.
		/// </summary>
		/// <value>
		/// The Name default value.
		/// </value>
		public static string NameDefaultValue
		{
			[EditorBrowsable(EditorBrowsableState.Advanced)]
			get
{
			return null;
}
		}
		
		/// <summary>
		/// Gets the Description default value.
		/// </summary>
		/// <value>
		/// The Description default value.
		/// </value>
		public static string DescriptionDefaultValue
		{
			[EditorBrowsable(EditorBrowsableState.Advanced)]
			get
{
			return null;
}
		}
		
		/// <summary>
		/// Gets the DisplayName default value.
		/// </summary>
		/// <value>
		/// The DisplayName default value.
		/// </value>
		public static string DisplayNameDefaultValue
		{
			[EditorBrowsable(EditorBrowsableState.Advanced)]
			get
{
			return null;
}
		}
		
		/// <summary>
		/// Gets the IsDocumentationVisible default value.
		/// </summary>
		/// <value>
		/// The IsDocumentationVisible default value.
		/// </value>
		public static bool IsDocumentationVisibleDefaultValue
		{
			[EditorBrowsable(EditorBrowsableState.Advanced)]
			get
{
			return true;
}
		}
		
		/// <summary>
		/// Get the default value for a property.
		/// </summary>
		/// <param name="propertyName">Name of the property.</param>
		/// <returns></returns>
		public static object GetDefaultValue(string propertyName)
		{
			
			if (propertyName == "Name")
			{
				return NameDefaultValue;
			}
			
			if (propertyName == "Description")
			{
				return DescriptionDefaultValue;
			}
			
			if (propertyName == "DisplayName")
			{
				return DisplayNameDefaultValue;
			}
			
			if (propertyName == "IsDocumentationVisible")
			{
				return IsDocumentationVisibleDefaultValue;
			}
			
			// Property names not handled here fall through to the base type's defaults.
			return BundleItem.GetDefaultValue(propertyName);
		}
		
		/// <summary>
		/// Get the default value for a property.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="propertyName">Name of the property.</param>
		/// <returns></returns>
		public static T GetDefaultValue<T>(string propertyName)
		{
			// The cast throws InvalidCastException if T does not match the stored type. It throws
			// NullReferenceException if T is a value type and the default is null.
			return (T)NamedBundleItem.GetDefaultValue(propertyName);
		}

		#endregion //PropertyDefaultValues
	    
        #region Biml Emit
        
        /// <summary>
        /// Writes the current state of the AST node to Biml.
        /// </summary>
        /// <param name="builder">The builder.</param>
        /// <param name="indentCount">The number of indents.</param>
        /// <param name="includeDefaultNamespace">if set to <c>true</c> [include default namespace].</param>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetBimlFragment(CulturedStringBuilder builder, int indentCount, bool includeDefaultNamespace)
        {
            string elementName = GetSchemaLocalName();
            builder.Append(indentCount, "<{0}", elementName);
            GetBimlAttributeFragment(builder);

            if (includeDefaultNamespace)
            {
                builder.Append(" xmlns=\"http://schemas.ixvatro.com/Settings.xsd\"");
            }

            // An element with no child nodes is closed as a self-closing tag. Its children are
            // indented one level deeper than the element.
            if (!HasAnyBimlChildNodes())
            {
                builder.AppendLine(" />");
                return;
            }

            builder.AppendLine(">");
            GetBimlChildFragment(builder, indentCount + 1);
            builder.AppendLine(indentCount, "</{0}>", elementName);
        }
        
        /// <summary>
        /// Writes the Biml attributes for the object to the builder provided.
        /// </summary>
        /// <param name="builder">The builder.</param>
        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);

            // Name is always written. A null Name becomes an empty attribute value.
            builder.Append(" Name=\"{0}\"", UnencodedXml.EscapeXmlAttribute(Name==null?string.Empty:Name.ToString()));
            
            if (this.DisplayName != null)
            {
                builder.Append(" DisplayName=\"{0}\"", UnencodedXml.EscapeXmlAttribute(DisplayName==null?string.Empty:DisplayName.ToString()));
            }
            
            // HideInDocumentation is written only when the flag is false. The default, true,
            // produces no attribute.
            if (!this.IsDocumentationVisible)
            {
                builder.Append(" HideInDocumentation=\"{0}\"", IsDocumentationVisible.ToString().ToLowerInvariant());
            }
            
        }
        
        /// <summary>
        /// Writes the Biml child nodes for the object to the builder provided.
        /// </summary>
        /// <param name="builder">The builder.</param>
        /// <param name="indentCount">The number of indents.</param>
        /// <returns></returns>
        protected override bool GetBimlChildFragment(CulturedStringBuilder builder, int indentCount)
        {
            bool hadChildren = base.GetBimlChildFragment(builder, indentCount);

            hadChildren = true;
                
            // The Description element appears only for a non-null value, matching
            // HasAnyBimlChildNodes, so an element is opened only when there is a child to write.
            if (this.Description != null)
            {
                builder.AppendLine(indentCount, "<Description>{0}</Description>", UnencodedXml.EscapeXmlText(Description==null?string.Empty:Description.ToString()));
            }
            
            return hadChildren;
        }
        
        /// <summary>
        /// Indicates whether there are any Biml child nodes to be written.
        /// </summary>
        /// <returns>True if there are children.</returns>
        protected override bool HasAnyBimlChildNodes()
        {
            // This must stay in step with GetBimlChildFragment. Otherwise GetBimlFragment would
            // open an element that has nothing to write.
            return this.Description != null || base.HasAnyBimlChildNodes();
        }
        #endregion
		
        #region ExplicitPropertyChangedNotification
		/// <summary>
		/// Forces the property changed notification for a property with a custom status.
		/// </summary>
		/// <param name="propertyName">Name of the property.</param>
		void IFrameworkItem.ForceNotifyPropertyChanged(string propertyName)
		{
			// The explicit interface member only forwards to the base implementation.
			base.ForceNotifyPropertyChanged(propertyName);
		}
        #endregion
    }
}
