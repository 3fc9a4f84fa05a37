/*
 * Models one bundle extension point: two flags, a type, display settings, an icon path, a new-file
 * template text, and two child collections of parameters and outputs. Values arrive by parsing XML
 * attributes and child elements, or by copying, merging or duplicating another instance. Every
 * scalar setter follows one pattern: a read-only guard, change detection, change events, and an
 * explicit-set flag. Edits made after the item is mapped to XML are patched into its XML element
 * one property at a time, and those XML patches write a scalar only if its explicit-set flag is
 * on. GetBimlFragment and GetJson render the whole item from current values, and
 * GetBimlFileTemplate builds a text-template header from the parameters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Ixvatro.Flow.FlowFramework.Markup;
using Ixvatro.Flow.FlowFramework.Model;
using System.ComponentModel;
using Ixvatro.Utility.Online;
using Ixvatro.Flow.FlowFramework.Engine;
using Ixvatro.Flow.FlowFramework.Engine.Actions;
using Ixvatro.Flow.FlowFramework.Engine.Binding;
using Ixvatro.Utility.Common;
using System.Globalization;
using Ixvatro.Utility.Collections;
using Ixvatro.Flow.FlowFramework.Files;
using Ixvatro.Utility.Files;
using Ixvatro.Utility.Xml;
using Ixvatro.Utility.ComponentModel;
using Ixvatro.Utility.Tuples;

namespace Ixvatro.Flow.FlowFramework.Bundles
{
    /// <summary>
    /// An extension point inside a bundle. It holds scalar settings plus Parameters and Outputs
    /// collections, and keeps its mapped XML element in step with edits to those values.
    /// </summary>
    public class BundleExtensionPoint: NamedBundleItem
    {
        /// <summary>
        /// The parent is handed to the base class. Fields are then set to their defaults, so both
        /// collections exist before any parsing, copying or merging reaches them.
        /// </summary>
        public BundleExtensionPoint(IFrameworkItem parentItem) : base(parentItem) 
        {
            // Writes the backing fields directly rather than using the setters. As a result no
            // change events fire and no explicit-set flags are turned on for the initial defaults.
            this.InitializeAstNode();
        }

        /// <summary>
        /// Used in this class only by GetBimlFileTemplate, to supply the bundle name. When it is
        /// null, the bundle attribute in the template is left empty.
        /// </summary>
        public BundleFile BundleFile { get; set; }

        /// <summary>
        /// Builds the starting text for a new file that targets this extension point. The text is
        /// one extension directive, one property directive per parameter in collection order, a
        /// blank line, and then the trimmed NewFileTemplate if it has any non-whitespace content.
        /// </summary>
        public string GetBimlFileTemplate()
        {
            StringBuilder builder = new StringBuilder();
            // For example, with a bundle file named B and this item named E, this writes an
            // extension directive whose bundle is B, whose extensionpoint is E and whose target is
            // empty. Invariant culture keeps the output the same on every machine.
            builder.AppendLine(string.Format(CultureInfo.InvariantCulture, "<#@ extension bundle=\"{0}\" extensionpoint=\"{1}\" target=\"\" #>", BundleFile == null ? string.Empty : BundleFile.Name, Name));

            // One property directive per parameter, using that parameter's Name and Type. For
            // parameters p1 of type String and p2 of type Int32, two directive lines follow in
            // that order.
            foreach (var parameter in Parameters)
            {
                builder.AppendLine(string.Format(CultureInfo.InvariantCulture, "<#@ property name=\"{0}\" type=\"{1}\" #>", parameter.Name, parameter.Type));
            }
            // This blank line always separates the directives from the template body, even when
            // there are no parameters and no template.
            builder.AppendLine();

            // Only leading and trailing whitespace is trimmed from the template. A null, empty or
            // whitespace-only template adds nothing after the blank line.
            if (!string.IsNullOrWhiteSpace(this.NewFileTemplate))
            {
                builder.Append(this.NewFileTemplate.Trim());
                builder.AppendLine();
            }

            return builder.ToString();
        }

        /// <summary>
        /// Indicates if many installations of this component can exist together or only a single one
        /// </summary>
        [AstXNameBinding("PermitMultiple", Markup.PropertyRole.Definition, Markup.SchemaType.Attribute, false)]
        public bool PermitMultiple 
        {
            get
            {
                return _permitMultiple;
            }
            // Setter pattern shared by every scalar property. First the read-only guard. Then the
            // call is counted. Then, if change infrastructure is globally off, the value is stored
            // with no events. Otherwise the value is stored, and events raised, only when it
            // differs from the current one.
            set
            {
                // A read-only node silently ignores the assignment unless the global override is
                // on. Neither the counter nor the explicit-set flag moves in that case.
                if((VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems == false && this.IsAstNodeReadOnly == true))
                    return;

                // The counter goes up for every call that gets past the read-only guard, including
                // calls that assign the value already held.
                _countSetPermitMultiple++;

                // Fast path used while change infrastructure is disabled. The value is stored, but
                // neither VulcanOnPropertyChanged nor the notification target is called.
                if(VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure == true)
                {
                    // Assigning the value already held does not mark the property explicit. For
                    // example, setting false on a fresh item leaves the flag off, because false is
                    // already the stored value.
                    if(_permitMultiple != value)
                          _isPermitMultipleExplicitlySet = true;

                    _permitMultiple = value;
                    
                    return;
                }
                
                // With events enabled, assigning an equal value is a no-op: nothing is stored,
                // flagged or raised.
                if(_permitMultiple != value)
                {
                    var oldValue = _permitMultiple;
                    _permitMultiple = value;
                    _isPermitMultipleExplicitlySet = true;

                    // The field is updated before the event is raised, so handlers that read
                    // PermitMultiple see the new value. The old value is passed along with it.
                    base.VulcanOnPropertyChanged("PermitMultiple", oldValue, _permitMultiple);
                    // The notification target is optional. When it is null, only the base change
                    // event is raised.
                    if(PropertyChangeNotificationTarget != null)
                        PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("PermitMultiple"));
                }
            }
        }
        /// <summary>
        /// Starts as false, set by InitializeAstNode.
        /// </summary>
        private bool _permitMultiple;
        /// <summary>
        /// Turns true the first time a different value is assigned, and is never reset in this
        /// class. PermitMultiple_EmitSingletonXml writes the attribute only when this flag is true.
        /// </summary>
        private bool _isPermitMultipleExplicitlySet;
        /// <summary>
        /// Number of setter calls that got past the read-only guard.
        /// </summary>
        private int _countSetPermitMultiple;
        /// <summary>
        /// Gets or sets the Type.
        /// </summary>
        [AstXNameBinding("Type", Markup.PropertyRole.Definition, Markup.SchemaType.Attribute, false)]
        public BundleExtensionPointType Type 
        {
            get
            {
                return _type;
            }
            // Same guarded, change-detecting pattern as PermitMultiple. Enum values are compared
            // with !=, so assigning the current member is a no-op.
            set
            {
                if((VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems == false && this.IsAstNodeReadOnly == true))
                    return;

                _countSetType++;

                if(VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure == true)
                {
                    if(_type != value)
                          _isTypeExplicitlySet = true;

                    _type = value;
                    
                    return;
                }
                
                if(_type != value)
                {
                    var oldValue = _type;
                    _type = value;
                    _isTypeExplicitlySet = true;

                    base.VulcanOnPropertyChanged("Type", oldValue, _type);
                    if(PropertyChangeNotificationTarget != null)
                        PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("Type"));
                }
            }
        }
        /// <summary>
        /// Not set by InitializeAstNode, so it starts at the enum's zero value. The explicit-set
        /// flag and setter counter beside it follow the PermitMultiple pattern.
        /// </summary>
        private BundleExtensionPointType _type;
        private bool _isTypeExplicitlySet;
        private int _countSetType;
        /// <summary>
        /// Gets the Parameters.
        /// </summary>
        [AstXNameBinding("Parameter", Markup.PropertyRole.Definition, Markup.SchemaType.Child, true)]
        public VulcanCollection<BundleExtensionPointParameter> Parameters
        {
            get
            {
                // There is no setter. The collection instance created in InitializeAstNode is kept
                // for the item's whole life, and only its contents change.
                return _parameters;
            }
        }
        /// <summary>
        /// Created with this item as ParentItem and Parameters as its PropertyName.
        /// </summary>
        private VulcanCollection<BundleExtensionPointParameter> _parameters;
        /// <summary>
        /// Gets or sets the LogicalDisplayFolder.
        /// </summary>
        [AstXNameBinding("LogicalDisplayFolder", Markup.PropertyRole.Definition, Markup.SchemaType.Attribute, false)]
        public string LogicalDisplayFolder 
        {
            get
            {
                return _logicalDisplayFolder;
            }
            // Same setter pattern. Strings are compared by value, so assigning an equal string
            // held in a different instance changes nothing. Null is accepted, and
            // LogicalDisplayFolder_EmitSingletonXml turns null into removal of the attribute.
            set
            {
                if((VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems == false && this.IsAstNodeReadOnly == true))
                    return;

                _countSetLogicalDisplayFolder++;

                if(VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure == true)
                {
                    if(_logicalDisplayFolder != value)
                          _isLogicalDisplayFolderExplicitlySet = true;

                    _logicalDisplayFolder = value;
                    
                    return;
                }
                
                if(_logicalDisplayFolder != value)
                {
                    var oldValue = _logicalDisplayFolder;
                    _logicalDisplayFolder = value;
                    _isLogicalDisplayFolderExplicitlySet = true;

                    base.VulcanOnPropertyChanged("LogicalDisplayFolder", oldValue, _logicalDisplayFolder);
                    if(PropertyChangeNotificationTarget != null)
                        PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("LogicalDisplayFolder"));
                }
            }
        }
        /// <summary>
        /// Starts as null. The explicit-set flag and counter beside it follow the shared setter
        /// pattern.
        /// </summary>
        private string _logicalDisplayFolder;
        private bool _isLogicalDisplayFolderExplicitlySet;
        private int _countSetLogicalDisplayFolder;
        /// <summary>
        /// Gets or sets the DisplayCreationButton.
        /// </summary>
        [AstXNameBinding("DisplayCreationButton", Markup.PropertyRole.Definition, Markup.SchemaType.Attribute, false)]
        public bool DisplayCreationButton 
        {
            get
            {
                return _displayCreationButton;
            }
            // Same setter pattern. The field starts true, so assigning true to a fresh item leaves
            // the explicit-set flag off and the attribute is not emitted.
            set
            {
                if((VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems == false && this.IsAstNodeReadOnly == true))
                    return;

                _countSetDisplayCreationButton++;

                if(VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure == true)
                {
                    if(_displayCreationButton != value)
                          _isDisplayCreationButtonExplicitlySet = true;

                    _displayCreationButton = value;
                    
                    return;
                }
                
                if(_displayCreationButton != value)
                {
                    var oldValue = _displayCreationButton;
                    _displayCreationButton = value;
                    _isDisplayCreationButtonExplicitlySet = true;

                    base.VulcanOnPropertyChanged("DisplayCreationButton", oldValue, _displayCreationButton);
                    if(PropertyChangeNotificationTarget != null)
                        PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("DisplayCreationButton"));
                }
            }
        }
        /// <summary>
        /// Starts as true, set by InitializeAstNode.
        /// </summary>
        private bool _displayCreationButton;
        private bool _isDisplayCreationButtonExplicitlySet;
        private int _countSetDisplayCreationButton;
        /// <summary>
        /// Gets or sets the NewFileTemplate.
        /// </summary>
        [AstXNameBinding("NewFileTemplate", Markup.PropertyRole.Definition, Markup.SchemaType.Child, false)]
        public string NewFileTemplate 
        {
            get
            {
                return _newFileTemplate;
            }
            // Same setter pattern. The value is stored in a child element, not an attribute, and
            // null is used to mean that element should be removed.
            set
            {
                if((VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems == false && this.IsAstNodeReadOnly == true))
                    return;

                _countSetNewFileTemplate++;

                if(VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure == true)
                {
                    if(_newFileTemplate != value)
                          _isNewFileTemplateExplicitlySet = true;

                    _newFileTemplate = value;
                    
                    return;
                }
                
                if(_newFileTemplate != value)
                {
                    var oldValue = _newFileTemplate;
                    _newFileTemplate = value;
                    _isNewFileTemplateExplicitlySet = true;

                    base.VulcanOnPropertyChanged("NewFileTemplate", oldValue, _newFileTemplate);
                    if(PropertyChangeNotificationTarget != null)
                        PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("NewFileTemplate"));
                }
            }
        }
        /// <summary>
        /// Starts as null, because InitializeAstNode does not set it.
        /// </summary>
        private string _newFileTemplate;
        private bool _isNewFileTemplateExplicitlySet;
        private int _countSetNewFileTemplate;
        /// <summary>
        /// Gets or sets the IconPath16.
        /// </summary>
        [AstXNameBinding("IconPath16", Markup.PropertyRole.Definition, Markup.SchemaType.Attribute, false)]
        public string IconPath16 
        {
            get
            {
                return _iconPath16;
            }
            // Same setter pattern as LogicalDisplayFolder, and null likewise leads to removal of
            // the attribute.
            set
            {
                if((VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems == false && this.IsAstNodeReadOnly == true))
                    return;

                _countSetIconPath16++;

                if(VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure == true)
                {
                    if(_iconPath16 != value)
                          _isIconPath16ExplicitlySet = true;

                    _iconPath16 = value;
                    
                    return;
                }
                
                if(_iconPath16 != value)
                {
                    var oldValue = _iconPath16;
                    _iconPath16 = value;
                    _isIconPath16ExplicitlySet = true;

                    base.VulcanOnPropertyChanged("IconPath16", oldValue, _iconPath16);
                    if(PropertyChangeNotificationTarget != null)
                        PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("IconPath16"));
                }
            }
        }
        /// <summary>
        /// Starts as null.
        /// </summary>
        private string _iconPath16;
        private bool _isIconPath16ExplicitlySet;
        private int _countSetIconPath16;
        /// <summary>
        /// Gets the Outputs.
        /// </summary>
        [AstXNameBinding("Output", Markup.PropertyRole.Definition, Markup.SchemaType.Child, true)]
        public VulcanCollection<BundleExtensionPointOutput> Outputs
        {
            get
            {
                return _outputs;
            }
        }
        /// <summary>
        /// Created with this item as ParentItem and Outputs as its PropertyName.
        /// </summary>
        private VulcanCollection<BundleExtensionPointOutput> _outputs;
        /// <summary>
        /// Overridden. Gets named property value.
        /// </summary>
        /// <param name="propertyName">Property name.</param>
        /// <returns>Property value.</returns>
        [EditorBrowsable(EditorBrowsableState.Advanced)]

        public override object GetPropertyValue(string propertyName)
        {
            // Looks up a property by its exact, case-sensitive name and returns it as object, so
            // bool and enum values come back boxed. Any name not matched here is passed to the
            // base class.
            if(propertyName == "PermitMultiple")
                return this.PermitMultiple;

            if(propertyName == "Type")
                return this.Type;

            if(propertyName == "Parameters")
                return this.Parameters;

            if(propertyName == "LogicalDisplayFolder")
                return this.LogicalDisplayFolder;

            if(propertyName == "DisplayCreationButton")
                return this.DisplayCreationButton;

            if(propertyName == "NewFileTemplate")
                return this.NewFileTemplate;

            if(propertyName == "IconPath16")
                return this.IconPath16;

            if(propertyName == "Outputs")
                return this.Outputs;

            // Every name not handled above, including inherited properties, is resolved here.
            return base.GetPropertyValue(propertyName);
        }

        /// <summary>
        /// Notifies framework item that a compound flow item collection property has changed. Should notify parent(s) as well.
        /// </summary>
        /// <param name="sender">original collection containing the change.</param>
        /// <param name="propertyName">Property name.</param>
        /// <param name="e">Event arguments.</param>
        [EditorBrowsable(EditorBrowsableState.Advanced)]

        public override void NotifyCollectionPropertyChanged(object sender, string propertyName, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {

            // Routes the notification to the handler for the named collection. The base is then
            // called for every property name, whether or not it matched here.
            if(propertyName == "Parameters")
                this._parameters_CollectionChanged(sender, e);

            if(propertyName == "Outputs")
                this._outputs_CollectionChanged(sender, e);


            // Runs after the per-collection handler, so symbols have already been defined or
            // undefined by the time the base is notified.
            base.NotifyCollectionPropertyChanged(sender, propertyName, e);
        }

        /// <summary>
        /// Keeps the symbol table in step with Parameters and then re-raises the change. For a
        /// Replace, both branches run in order: the old items are undefined before the new ones are
        /// defined.
        /// </summary>
        private void _parameters_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Removed or replaced items are undefined. The cast to IReferenceableItem throws if an
            // item does not implement it.
            if(e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove || e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Replace)
            {
                foreach(var item in e.OldItems)
                {
                    ((IReferenceableItem)item).Undefine();
                }
            }

            // Added or replacing items are tagged with the Parameters property name before
            // DefineSymbol runs.
            if(e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add || e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Replace)
            {
                foreach(IReferenceableItem item in e.NewItems)
                {
                    // Set before DefineSymbol, so the symbol is defined while the item already
                    // knows which collection it belongs to.
                    item.XmlMapping.PropertyName = "Parameters";
                    item.DefineSymbol();
                }
            }

            // After the symbol work, the change is raised on the base and, if one is set, on the
            // notification target.
            base.VulcanOnCollectionPropertyChanged("Parameters", e);
            if(PropertyChangeNotificationTarget != null)
                PropertyChangeNotificationTarget.NotifyCollectionPropertyChanged(this, "Parameters", e);
        }
        /// <summary>
        /// Same as the Parameters handler, but the items are tagged with the Outputs property name.
        /// </summary>
        private void _outputs_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if(e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove || e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Replace)
            {
                foreach(var item in e.OldItems)
                {
                    ((IReferenceableItem)item).Undefine();
                }
            }

            if(e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add || e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Replace)
            {
                foreach(IReferenceableItem item in e.NewItems)
                {
                    item.XmlMapping.PropertyName = "Outputs";
                    item.DefineSymbol();
                }
            }

            base.VulcanOnCollectionPropertyChanged("Outputs", e);
            if(PropertyChangeNotificationTarget != null)
                PropertyChangeNotificationTarget.NotifyCollectionPropertyChanged(this, "Outputs", e);
        }


        /// <summary>
        /// Copies contents from another framework item of the same type.
        /// </summary>
        /// <param name="frameworkItem">The item from which to copy.</param>
        /// <param name="unboundReferences">Unbound framework item references with scope information.</param>
        [EditorBrowsable(EditorBrowsableState.Advanced)]

        public override void CopyFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences)
        {
            // The base copies its part first. A source of another type copies only the base part,
            // because the type test below yields null.
            base.CopyFrom(frameworkItem, unboundReferences);

            var sourceItem = frameworkItem as BundleExtensionPoint;

            if(sourceItem != null)
            {
                this.PermitMultiple = sourceItem.PermitMultiple;
                this.Type = sourceItem.Type;
                
                // The same child objects are re-parented to this item and added to its collection;
                // no new children are created. Each Add goes through the collection's change
                // handling.
                foreach(var item in sourceItem.Parameters)
                {
                    item.ParentItem = this;
                    this.Parameters.Add(item);
                }
                
                // Scalars are assigned through their setters, so the read-only guard, change
                // events and explicit-set flags all apply.
                this.LogicalDisplayFolder = sourceItem.LogicalDisplayFolder;
                this.DisplayCreationButton = sourceItem.DisplayCreationButton;
                this.NewFileTemplate = sourceItem.NewFileTemplate;
                this.IconPath16 = sourceItem.IconPath16;

                foreach(var item in sourceItem.Outputs)
                {
                    item.ParentItem = this;
                    this.Outputs.Add(item);
                }
            }
        }

        /// <summary>
        /// Merges contents from another framework item of the same type.
        /// </summary>
        /// <param name="frameworkItem">The item into which to merge.</param>
        /// <param name="unboundReferences">Unbound framework item references with scope information.</param>
        /// <param name="mergeBoundXObjects">Indicates if bound XObjects should be merged or replaced.</param>
        [EditorBrowsable(EditorBrowsableState.Advanced)]

        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            // Merges the base part, then the scalars in declaration order, then each collection.
            // Before each scalar is assigned, the matching XML node on this item's element is
            // re-annotated so it points to this item.
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);

            var sourceItem = frameworkItem as BundleExtensionPoint;

            if(sourceItem != null)
            {
                // This item's own mapped element. When it is null, the annotation steps are
                // skipped but the values are still merged.
                var element = this.XmlMapping.GetXObject() as System.Xml.Linq.XElement;
                System.Xml.Linq.XName xname;
                
                xname = System.Xml.Linq.XName.Get("PermitMultiple");

                if(element != null)
                {
                    // Clears the framework-item annotations on the attribute and attaches this
                    // item, so the existing attribute now resolves to this item and not to
                    // whatever item annotated it before.
                    var attribute = element.Attribute(xname);
                    if(attribute != null)
                    {
                        attribute.RemoveAnnotations(typeof(IFrameworkItem));
                        attribute.AddAnnotation(this);
                    }
                }
                
                // Assigned through the setter, so an equal value raises no event and leaves the
                // explicit-set flag unchanged.
                this.PermitMultiple = sourceItem.PermitMultiple;
                
                xname = System.Xml.Linq.XName.Get("Type");

                if(element != null)
                {
                    var attribute = element.Attribute(xname);
                    if(attribute != null)
                    {
                        attribute.RemoveAnnotations(typeof(IFrameworkItem));
                        attribute.AddAnnotation(this);
                    }
                }
                
                this.Type = sourceItem.Type;
                
                // Reconciles this item's Parameters with the source's list by position and Name.
                // Items are reused where possible, not replaced wholesale.
                this.Parameters_MergeCollectionProperty(sourceItem.Parameters, unboundReferences, mergeBoundXObjects);
                
                xname = System.Xml.Linq.XName.Get("LogicalDisplayFolder");

                if(element != null)
                {
                    var attribute = element.Attribute(xname);
                    if(attribute != null)
                    {
                        attribute.RemoveAnnotations(typeof(IFrameworkItem));
                        attribute.AddAnnotation(this);
                    }
                }
                
                this.LogicalDisplayFolder = sourceItem.LogicalDisplayFolder;
                
                xname = System.Xml.Linq.XName.Get("DisplayCreationButton");

                if(element != null)
                {
                    var attribute = element.Attribute(xname);
                    if(attribute != null)
                    {
                        attribute.RemoveAnnotations(typeof(IFrameworkItem));
                        attribute.AddAnnotation(this);
                    }
                }
                
                this.DisplayCreationButton = sourceItem.DisplayCreationButton;
                
                // NewFileTemplate is a child element in the settings namespace, not an attribute,
                // so the element is looked up with the namespace and re-annotated.
                xname = System.Xml.Linq.XName.Get("NewFileTemplate", "http://schemas.ixvatro.com/Settings.xsd");
                if(element != null)
                {
                    var childElement = element.Element(xname);
                    if(childElement != null)
                    {
                        childElement.RemoveAnnotations(typeof(IFrameworkItem));
                        childElement.AddAnnotation(this);
                    }
                }
        
                this.NewFileTemplate = sourceItem.NewFileTemplate;
                
                xname = System.Xml.Linq.XName.Get("IconPath16");

                if(element != null)
                {
                    var attribute = element.Attribute(xname);
                    if(attribute != null)
                    {
                        attribute.RemoveAnnotations(typeof(IFrameworkItem));
                        attribute.AddAnnotation(this);
                    }
                }
                
                this.IconPath16 = sourceItem.IconPath16;
                
                // Outputs are reconciled last, in the same way as Parameters.
                this.Outputs_MergeCollectionProperty(sourceItem.Outputs, unboundReferences, mergeBoundXObjects);
            }
        }

        /// <summary>
        /// Makes Parameters match sourceList item for item. Before each position is merged, the
        /// algorithm inserts or removes target items until the count difference is used up and the
        /// Names line up.
        /// </summary>
        private void Parameters_MergeCollectionProperty(VulcanCollection<BundleExtensionPointParameter> sourceList, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            // A positive value is how many items must be inserted, a negative value how many must
            // be removed. For example, a source of 3 and a target of 2 gives 1.
            int numModifications = sourceList.Count - Parameters.Count;
            
            int i = 0;
            foreach(var sourceItem in sourceList)
            {
                // Add/Remove items as necessary
                if(numModifications != 0)
                {
                    // Acts only while a count difference remains and the position is past the end
                    // or holds a different Name. Example: source A,B,C and target A,C. At i=1, B
                    // does not match C, so a new item is inserted at 1 and the difference drops to
                    // 0.
                    if(i >= Parameters.Count || Parameters[i].Name != sourceItem.Name)
                    {
                         // A new instance of the source item's exact runtime type is inserted at i
                         // and then merged below. Once the difference reaches zero, no more
                         // inserts happen.
                         if(numModifications > 0)
                         {
                             // Add object in place
                             Parameters.Insert(i, (BundleExtensionPointParameter)BundleItem.InstantiateForMerge(sourceItem.GetType(), this, null, this.ForceDisableIncrementalChangeTracking));
                             numModifications--;
                         }
                         else
                         {
                             // Remove next item if key does not match, or always remove if 
                             //	differences in counts indicates so
                             while(numModifications < 0 && (i >= Parameters.Count || Parameters[i].Name != sourceItem.Name))
                             {
                                 // Each pass drops the target item at i until the Name matches or
                                 // the difference reaches zero. Example: source A,C and target
                                 // A,B,C. At i=1, B is removed and C moves to index 1.
                                 Parameters.RemoveAt(i);
                                 numModifications++;
                             }
                         }
                    }
                }
            
                // The item is merged in place only when the runtime types match exactly. A
                // subclass and its base type do not count as a match.
                if(Parameters[i].GetType() == sourceItem.GetType())
                {
                    Parameters[i].MergeFrom(sourceItem, unboundReferences, mergeBoundXObjects);
                }
                else
                {
                    // On a type mismatch, the item at i is swapped for a fresh instance of the
                    // source's type, which is then merged from the source.
                    Parameters.RemoveAt(i);
                    Parameters.Insert(i, (BundleExtensionPointParameter)BundleItem.InstantiateForMerge(sourceItem.GetType(), this, null, this.ForceDisableIncrementalChangeTracking));

                    Parameters[i].MergeFrom(sourceItem, unboundReferences, mergeBoundXObjects);
                    
                    // If the merged item has taken the source's Name, its references are
                    // redirected to sourceItem.
                    if(Parameters[i].Name == sourceItem.Name)
                    {
                        // The loop runs over a snapshot, so any change RedirectReference makes to
                        // References does not disturb it.
                        foreach(var reference in new List<FrameworkItemReference>(Parameters[i].References))
                        {
                            reference.RedirectReference(sourceItem);
                        }
                    }
                }
            
                // i advances once per source item, so when the loop ends it equals the source
                // count.
                i++;
            }
            
            // Remove any unmatched items at the end
            while(numModifications < 0)
            {
                // Leftover target items sit at the tail. For example, a source of A and a target
                // of A,B ends the loop with i=1 and a difference of -1, so B at index 1 is
                // removed.
                Parameters.RemoveAt(i);
                numModifications++;
            }
        }
        /// <summary>
        /// Same reconciliation as Parameters_MergeCollectionProperty, applied to Outputs and keyed
        /// by Name.
        /// </summary>
        private void Outputs_MergeCollectionProperty(VulcanCollection<BundleExtensionPointOutput> sourceList, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            int numModifications = sourceList.Count - Outputs.Count;
            
            int i = 0;
            foreach(var sourceItem in sourceList)
            {
                // Add/Remove items as necessary
                if(numModifications != 0)
                {
                    if(i >= Outputs.Count || Outputs[i].Name != sourceItem.Name)
                    {
                         if(numModifications > 0)
                         {
                             // Add object in place
                             Outputs.Insert(i, (BundleExtensionPointOutput)BundleItem.InstantiateForMerge(sourceItem.GetType(), this, null, this.ForceDisableIncrementalChangeTracking));
                             numModifications--;
                         }
                         else
                         {
                             // Remove next item if key does not match, or always remove if 
                             //	differences in counts indicates so
                             while(numModifications < 0 && (i >= Outputs.Count || Outputs[i].Name != sourceItem.Name))
                             {
                                 Outputs.RemoveAt(i);
                                 numModifications++;
                             }
                         }
                    }
                }
            
                if(Outputs[i].GetType() == sourceItem.GetType())
                {
                    Outputs[i].MergeFrom(sourceItem, unboundReferences, mergeBoundXObjects);
                }
                else
                {
                    Outputs.RemoveAt(i);
                    Outputs.Insert(i, (BundleExtensionPointOutput)BundleItem.InstantiateForMerge(sourceItem.GetType(), this, null, this.ForceDisableIncrementalChangeTracking));

                    Outputs[i].MergeFrom(sourceItem, unboundReferences, mergeBoundXObjects);
                    
                    if(Outputs[i].Name == sourceItem.Name)
                    {
                        foreach(var reference in new List<FrameworkItemReference>(Outputs[i].References))
                        {
                            reference.RedirectReference(sourceItem);
                        }
                    }
                }
            
                i++;
            }
            
            // Remove any unmatched items at the end
            while(numModifications < 0)
            {
                Outputs.RemoveAt(i);
                numModifications++;
            }
        }
        /// <summary>
        /// Emits the Xml for a specific property action.
        /// </summary>
        /// <param name="action">Property action to process.</param>
        [EditorBrowsable(EditorBrowsableState.Advanced)]

        public override void EmitXmlForAction(AstEnginePropertyAction action)
        {
            // Nothing is patched until the XML mapping is complete. Before that, actions are
            // dropped entirely, including the base's part.
            if(this.XmlMapping.IsMappingComplete)
            {
                // The base handles its own properties first. This class then patches the property
                // the action names, if it is one declared here.
                base.EmitXmlForAction(action);
                
                if(action.PropertyName == "PermitMultiple")
                    this.PermitMultiple_EmitSingletonXml();
                    
                if(action.PropertyName == "Type")
                    this.Type_EmitSingletonXml();
                    
                // Collection properties need the action as an AstEngineCollectionAction. The cast
                // throws if some other action type arrives for Parameters or Outputs.
                if(action.PropertyName == "Parameters")
                    this.Parameters_EmitCollectionXml((AstEngineCollectionAction)action);
                    
                if(action.PropertyName == "LogicalDisplayFolder")
                    this.LogicalDisplayFolder_EmitSingletonXml();
                    
                if(action.PropertyName == "DisplayCreationButton")
                    this.DisplayCreationButton_EmitSingletonXml();
                    
                if(action.PropertyName == "NewFileTemplate")
                    this.NewFileTemplate_EmitSingletonXml();
                    
                if(action.PropertyName == "IconPath16")
                    this.IconPath16_EmitSingletonXml();
                    
                if(action.PropertyName == "Outputs")
                    this.Outputs_EmitCollectionXml((AstEngineCollectionAction)action);
            }
        }

        /// <summary>
        /// Emits the Xml for a specific property action.
        /// </summary>
        /// <param name="propertyName">The name of the property whose action should be processed.</param>
        /// <param name="index">Item index if the property is a collection.</param>
        [EditorBrowsable(EditorBrowsableState.Advanced)]

        public override void EmitXmlForProperty(string propertyName, int index)
        {
            // Re-emits one property after the mapping is complete. Scalars are rewritten, and for
            // a collection the element at the given index is replaced.
            if(this.XmlMapping.IsMappingComplete)
            {
                base.EmitXmlForProperty(propertyName, index);
                
                if(propertyName == "PermitMultiple")
                    this.PermitMultiple_EmitSingletonXml();
                    
                if(propertyName == "Type")
                    this.Type_EmitSingletonXml();
                    
                // For collections, index selects the XML element whose content is replaced with
                // the item's current XML.
                if(propertyName == "Parameters")
                    this.Parameters_EmitCollectionReplaceXml(index);
                    
                if(propertyName == "LogicalDisplayFolder")
                    this.LogicalDisplayFolder_EmitSingletonXml();
                    
                if(propertyName == "DisplayCreationButton")
                    this.DisplayCreationButton_EmitSingletonXml();
                    
                if(propertyName == "NewFileTemplate")
                    this.NewFileTemplate_EmitSingletonXml();
                    
                if(propertyName == "IconPath16")
                    this.IconPath16_EmitSingletonXml();
                    
                if(propertyName == "Outputs")
                    this.Outputs_EmitCollectionReplaceXml(index);
            }
        }

        /// <summary>
        /// Writes the attribute only when the value was explicitly set, and never removes it. For
        /// example, a value changed from false to true is written as true in lowercase.
        /// </summary>
        private void PermitMultiple_EmitSingletonXml()
        {
            var element = this.XmlMapping.GetXObject() as System.Xml.Linq.XElement;
            if(element != null)
            {
                var xname = System.Xml.Linq.XName.Get("PermitMultiple");

                // An item that has only its default value gets no attribute, so XML loaded without
                // the attribute keeps its original form.
                if(_isPermitMultipleExplicitlySet)
                {
                    // bool.ToString gives True or False, so ToLowerInvariant is applied to produce
                    // true or false.
                    element.SetAttributeValue(xname, this.PermitMultiple.ToString().ToLowerInvariant());
                }
            }
        }
            
        private void Type_EmitSingletonXml()
        {
            var element = this.XmlMapping.GetXObject() as System.Xml.Linq.XElement;
            if(element != null)
            {
                var xname = System.Xml.Linq.XName.Get("Type");

                if(_isTypeExplicitlySet)
                {
                    // The enum member name is written as produced by ToString.
                    element.SetAttributeValue(xname, this.Type.ToString());
                }
            }
        }
            
        /// <summary>
        /// Turns a collection action into an XML edit. Exactly one branch runs per action type, and
        /// unknown action types do nothing.
        /// </summary>
        private void Parameters_EmitCollectionXml(AstEngineCollectionAction action)
        {
            if(action.ActionType == ActionType.CollectionAdd)
            {
                // Adds are handled in one batch, so the wrapper element is found or created once
                // before the new items are written.
                this.Parameters_EmitCollectionAddWithWrapperXml(action.NewStartingIndex, action.NewItems.Count);
                return;
            }

            if(action.ActionType == ActionType.CollectionRemove)
            {
                // One removal call per removed item, each given its offset within the action's old
                // items.
                for(int i = 0; i < action.OldItems.Count; i++)
                {
                    this.Parameters_EmitCollectionRemoveXml(i, action);
                }

                // If empty list, remove xml completely (including comments, if any)
                if(this.Parameters.Count == 0)
                {
                    // Once the collection is empty, the wrapper element may be removed, subject to
                    // the comment check in RemoveCollectionXmlElement.
                    this.RemoveCollectionXmlElement("Parameters");
                }

                return;
            }

            if(action.ActionType == ActionType.CollectionClear)
            {
                // A clear drops the whole wrapper element at once rather than removing items one
                // by one.
                this.Parameters_EmitCollectionClearXml();
                return;
            }
            
            if(action.ActionType == ActionType.CollectionMove)
            {
                // The old and new indexes come straight from the action.
                this.Parameters_EmitCollectionMoveXml(action.OldStartingIndex, action.NewStartingIndex);
                return;
            }
            
            if(action.ActionType == ActionType.CollectionReplace)
            {
                // A replace rewrites only the XML at the new starting index.
                this.Parameters_EmitCollectionReplaceXml(action.NewStartingIndex);
                return;
            }
        }
            
        /// <summary>
        /// Writes the XML for the parameter at index into listElement, next to the element the
        /// helper returns for that index, or at the end if there is none.
        /// </summary>
        private void Parameters_EmitCollectionAddXml(int index, System.Xml.Linq.XElement listElement)
        {
            // The existing element used as the insertion anchor. When it is null, the new element
            // is appended at the end of the list.
            var xobject = XmlEmitter.GetTargetCollectionXElement(listElement, index, false);
        
            var item = (BundleExtensionPointParameter)this.Parameters[index];
            // Previously hardcoded value "Parameter"
            var xname = System.Xml.Linq.XName.Get("Parameter", "http://schemas.ixvatro.com/Settings.xsd");
        
            // The new element takes the anchor's indentation. Without an anchor it is indented one
            // level deeper than the list element, and without either it uses zero.
            int indentCount = 0;
            if(xobject != null)
            {
                indentCount = XmlEmitter.GetLeftIndexCount(xobject);
            }
            else if (listElement != null)
            {
                // One level deeper than the wrapper element, so the item lines up as its child.
                indentCount = XmlEmitter.GetLeftIndexCount(listElement) + 1;
            }

            // The parent is set before rendering, so the item's markup is produced in this item's
            // context.
            item.ParentItem = this; 
            var builder = new CulturedStringBuilder();
            // Rendered with the namespace included, so the fragment parses as standalone XML.
            // Whitespace is preserved so the rendered indentation survives.
            item.GetBimlFragment(builder, indentCount, true);
            var xml = System.Xml.Linq.XElement.Parse(builder.ToString(), System.Xml.Linq.LoadOptions.PreserveWhitespace);
            
            // Appending at the end means writing the indentation, the element, and then a newline
            // plus one level less indentation, so the closing tag of the list stays aligned.
            if( xobject == null && listElement != null)
            {
                // Add object to end
                listElement.Add(new System.Xml.Linq.XText(CulturedStringBuilder.GetIndent(indentCount, listElement.Value)), xml, new System.Xml.Linq.XText(System.Environment.NewLine + CulturedStringBuilder.GetIndent(indentCount - 1)));
            }
            else if(xobject != null)
            {
                // At index 0 the new element goes before the anchor and is followed by a newline.
                if(index == 0)
                {
                    xobject.AddBeforeSelf(new System.Xml.Linq.XText(CulturedStringBuilder.GetIndent(indentCount)), xml, new System.Xml.Linq.XText(System.Environment.NewLine));
                }
                else
                {
                    // At any other index the new element goes after the anchor, with a newline and
                    // indentation in front of it.
                    xobject.AddAfterSelf(new System.Xml.Linq.XText(System.Environment.NewLine + CulturedStringBuilder.GetIndent(indentCount)), xml);
                }
            }

            // Set after the XML is in place, tagging the item as a member of Parameters.
            item.XmlMapping.PropertyName = "Parameters";
        }
        
        /// <summary>
        /// Gets the Parameters wrapper element through XmlEmitter, passing the current and added
        /// counts, and then writes each new item in ascending index order.
        /// </summary>
        private void Parameters_EmitCollectionAddWithWrapperXml(int startingIndex, int count)
        {
            // All new items share this one listElement. Each following call adds one item at
            // startingIndex + i.
            var listElement = XmlEmitter.GetListElement(this.XmlMapping, this.BimlFile, "Parameters", "http://schemas.ixvatro.com/Settings.xsd", this.Parameters.Count, count);
            for(int i = 0; i < count; i++)
            {
                this.Parameters_EmitCollectionAddXml(startingIndex + i, listElement);
            }
        }
        
        /// <summary>
        /// Removes one parameter's XML element from the wrapper, together with the whitespace-only
        /// text nodes directly before it, so no blank line is left behind.
        /// </summary>
        private void Parameters_EmitCollectionRemoveXml(int index, AstEngineCollectionAction action)
        {
            if(this.XmlMapping != null && this.BimlFile != null)
            {
                var element = this.XmlMapping.GetXObject() as System.Xml.Linq.XElement;
                if(element != null)
                {
                    var sub = element.Element(System.Xml.Linq.XName.Get("Parameters", "http://schemas.ixvatro.com/Settings.xsd"));
                    if(sub != null)
                    {
                        var target = XmlEmitter.GetTargetCollectionXElement(sub, action.OldStartingIndex + index, true);
                        if(target != null) 
                        {
                            // XmlComment support, remove all whitespace between next valid nodes
                            var whitespace = target.PreviousNode as System.Xml.Linq.XText;
                            // Walks backward over consecutive whitespace-only text nodes. It stops
                            // at any text with content or at any non-text node, such as a comment,
                            // so comments are kept.
                            while(whitespace != null && whitespace.ToString().Trim().Length == 0)
                            {
                                var previousWhitespace = whitespace.PreviousNode as System.Xml.Linq.XText;
                                whitespace.Remove();
                                whitespace = previousWhitespace;
                            }

                            // The element itself is removed only after its leading whitespace has
                            // gone.
                            target.Remove();
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Removes the whole Parameters wrapper element, with all its children and comments. This
        /// runs only when both XmlMapping and BimlFile are present.
        /// </summary>
        private void Parameters_EmitCollectionClearXml()
        {
            if(this.XmlMapping != null && this.BimlFile != null)
            {
                var element = this.XmlMapping.GetXObject() as System.Xml.Linq.XElement;
                if(element != null)
                {
                    var sub = element.Element(System.Xml.Linq.XName.Get("Parameters", "http://schemas.ixvatro.com/Settings.xsd"));
                    if(sub != null)
                    {
                        sub.Remove();
                    }
                }
            }
        }
        
        /// <summary>
        /// Moves one existing element within the wrapper. The element is detached first, so the
        /// later lookup uses positions in the list that remains.
        /// </summary>
        private void Parameters_EmitCollectionMoveXml(int oldIndex, int newIndex)
        {
            if(this.XmlMapping != null && this.BimlFile != null)
            {
                var element = this.XmlMapping.GetXObject() as System.Xml.Linq.XElement;
                if(element != null)
                {
                    var sub = element.Element(System.Xml.Linq.XName.Get("Parameters", "http://schemas.ixvatro.com/Settings.xsd"));
                    if(sub != null)
                    {
                        // With one item or fewer, or an unchanged index, there is nothing to move.
                        if(this.Parameters.Count > 1 && oldIndex != newIndex)
                        {
                            var target = XmlEmitter.GetTargetCollectionXElement(sub, oldIndex, true);
                            // After detaching, the remaining elements shift down. Example: a,b,c
                            // moving 0→2 leaves b,c.
                            target.Remove();
                            
                            // If the new position is the last one, the element is placed after the
                            // current last element. In the example above, it goes after c (index
                            // 1), giving b,c,a. Otherwise it goes before the element now at
                            // newIndex, so moving 2→0 gives c,a,b.
                            if(newIndex == this.Parameters.Count - 1)
                            {
                                XmlEmitter.GetTargetCollectionXElement(sub, newIndex - 1, true).AddAfterSelf(target);
                            }
                            else
                            {
                                XmlEmitter.GetTargetCollectionXElement(sub, newIndex, true).AddBeforeSelf(target);
                            }
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Replaces the element at index with the XML the item is already mapped to, renamed to the
        /// Parameter element name.
        /// </summary>
        private void Parameters_EmitCollectionReplaceXml(int index)
        {
            if(this.XmlMapping != null && this.BimlFile != null)
            {
                var element = this.XmlMapping.GetXObject() as System.Xml.Linq.XElement;
                if(element != null)
                {
                    var sub = element.Element(System.Xml.Linq.XName.Get("Parameters", "http://schemas.ixvatro.com/Settings.xsd"));
                    if(sub != null)
                    {
                        var target = XmlEmitter.GetTargetCollectionXElement(sub, index, true);
                        var item = (BundleExtensionPointParameter)this.Parameters[index];
                        var xname = System.Xml.Linq.XName.Get("Parameter", "http://schemas.ixvatro.com/Settings.xsd");

                        item.ParentItem = this;
                        // Uses the item's own XObject under the collection's element name, rather
                        // than rendering new markup.
                        var xobject = XmlEmitter.ChangeXObjectName(item.XmlMapping.GetXObject(), xname);
                        item.XmlMapping.PropertyName = "Parameters";
                        // The old element is replaced in place, so the positions of its siblings
                        // do not change.
                        target.ReplaceWith(xobject);
                    }
                }
            }
        }
            
        /// <summary>
        /// Null removes the attribute. A non-null value is written only once the property has been
        /// explicitly set.
        /// </summary>
        private void LogicalDisplayFolder_EmitSingletonXml()
        {
            var element = this.XmlMapping.GetXObject() as System.Xml.Linq.XElement;
            if(element != null)
            {
                 // Null means the attribute should not exist. If there is no attribute, nothing
                 // happens.
                 if(this.LogicalDisplayFolder == null)
                 {
                    var attribute = element.Attribute(System.Xml.Linq.XName.Get("LogicalDisplayFolder"));
                    if(attribute != null)
                    {
                        attribute.Remove();
                        return;
                    }
                }
                else
                {
                    var xname = System.Xml.Linq.XName.Get("LogicalDisplayFolder");

                    // A non-null value that was never explicitly set leaves the element untouched.
                    if(_isLogicalDisplayFolderExplicitlySet)
                    {
                        element.SetAttributeValue(xname, this.LogicalDisplayFolder == null ? String.Empty : this.LogicalDisplayFolder.ToString());
                    }
                }
            }
        }
            
        /// <summary>
        /// Same as PermitMultiple_EmitSingletonXml: written in lowercase, and only when explicitly
        /// set.
        /// </summary>
        private void DisplayCreationButton_EmitSingletonXml()
        {
            var element = this.XmlMapping.GetXObject() as System.Xml.Linq.XElement;
            if(element != null)
            {
                var xname = System.Xml.Linq.XName.Get("DisplayCreationButton");

                if(_isDisplayCreationButtonExplicitlySet)
                {
                    element.SetAttributeValue(xname, this.DisplayCreationButton.ToString().ToLowerInvariant());
                }
            }
        }
            
        /// <summary>
        /// Keeps the NewFileTemplate child element in step with the property. Null removes the
        /// element and its leading text nodes. An explicitly set value creates the element if
        /// needed and then sets its text.
        /// </summary>
        private void NewFileTemplate_EmitSingletonXml()
        {
            var element = this.XmlMapping.GetXObject() as System.Xml.Linq.XElement;
            if(element != null)
            {
                var xname = System.Xml.Linq.XName.Get("NewFileTemplate", "http://schemas.ixvatro.com/Settings.xsd");
                // The null branch runs whatever the explicit-set flag says.
                if(this.NewFileTemplate == null)
                {
                    var oldXObject = element.Element(xname);
                    if(oldXObject != null)
                    {
                        // Remove leading whitespace nodes
                        var leadingNode = oldXObject.PreviousNode as System.Xml.Linq.XText;
                        // Every consecutive text node directly before the element is removed,
                        // whether or not it holds only whitespace.
                        while(leadingNode != null)
                        {
                            var nextNode = leadingNode.PreviousNode as System.Xml.Linq.XText;
                            leadingNode.Remove();
                            leadingNode = nextNode;
                        }

                        // Remove the element
                        oldXObject.Remove();
                        
                        // If this element now has no child elements,
                        // and no value, remove the node completely.
                        if(!element.HasElements && string.IsNullOrWhiteSpace(element.Value))
                        {
                            // When only whitespace text remains and there are no child elements,
                            // every remaining child node of this item's element is cleared.
                            element.RemoveNodes();
                        }
                    }
                }
                else if(_isNewFileTemplateExplicitlySet)
                {
                    // The existing wrapper is reused, so updating the value keeps its position and
                    // surrounding whitespace.
                    var wrapperXElement = element.Element(xname);
                    if(wrapperXElement == null)
                    {
                        wrapperXElement = new System.Xml.Linq.XElement(xname);
                        var useTabIndenting = XmlEmitter.UsesTabSpacing(element);
                        // If the element already has content, a single tab goes before the new
                        // child. Otherwise padding one level deeper is used, matching the file's
                        // tab or space style.
                        System.Xml.Linq.XText leftElementIndent = element.Nodes().Count() > 0 ? new System.Xml.Linq.XText("\t") : XmlEmitter.GetLeftPadding(element, 1, true, useTabIndenting);
                        System.Xml.Linq.XText rightElementIndent = XmlEmitter.GetLeftPadding(element, 0, true, useTabIndenting);
                        // If either padding cannot be produced, the child is added with no
                        // surrounding whitespace.
                        if(leftElementIndent != null && rightElementIndent != null)
                        {
                            element.Add(leftElementIndent, wrapperXElement, rightElementIndent);
                        }
                        else
                        {
                            element.Add(wrapperXElement);
                        }
                    }
                    // Setting Value replaces the child's content with one text node, and LINQ to
                    // XML escapes the special characters when it writes it.
                    wrapperXElement.Value = this.NewFileTemplate == null ? String.Empty : this.NewFileTemplate.ToString();
                }
            }
        }
            
        /// <summary>
        /// Same logic as LogicalDisplayFolder_EmitSingletonXml, applied to the IconPath16
        /// attribute.
        /// </summary>
        private void IconPath16_EmitSingletonXml()
        {
            var element = this.XmlMapping.GetXObject() as System.Xml.Linq.XElement;
            if(element != null)
            {
                 if(this.IconPath16 == null)
                 {
                    var attribute = element.Attribute(System.Xml.Linq.XName.Get("IconPath16"));
                    if(attribute != null)
                    {
                        attribute.Remove();
                        return;
                    }
                }
                else
                {
                    var xname = System.Xml.Linq.XName.Get("IconPath16");

                    if(_isIconPath16ExplicitlySet)
                    {
                        element.SetAttributeValue(xname, this.IconPath16 == null ? String.Empty : this.IconPath16.ToString());
                    }
                }
            }
        }
            
        /// <summary>
        /// Same dispatch as Parameters_EmitCollectionXml, for the Outputs wrapper element.
        /// </summary>
        private void Outputs_EmitCollectionXml(AstEngineCollectionAction action)
        {
            if(action.ActionType == ActionType.CollectionAdd)
            {
                this.Outputs_EmitCollectionAddWithWrapperXml(action.NewStartingIndex, action.NewItems.Count);
                return;
            }

            if(action.ActionType == ActionType.CollectionRemove)
            {
                for(int i = 0; i < action.OldItems.Count; i++)
                {
                    this.Outputs_EmitCollectionRemoveXml(i, action);
                }

                // If empty list, remove xml completely (including comments, if any)
                if(this.Outputs.Count == 0)
                {
                    this.RemoveCollectionXmlElement("Outputs");
                }

                return;
            }

            if(action.ActionType == ActionType.CollectionClear)
            {
                this.Outputs_EmitCollectionClearXml();
                return;
            }
            
            if(action.ActionType == ActionType.CollectionMove)
            {
                this.Outputs_EmitCollectionMoveXml(action.OldStartingIndex, action.NewStartingIndex);
                return;
            }
            
            if(action.ActionType == ActionType.CollectionReplace)
            {
                this.Outputs_EmitCollectionReplaceXml(action.NewStartingIndex);
                return;
            }
        }
            
        /// <summary>
        /// Same as Parameters_EmitCollectionAddXml: output items are anchored, indented and tagged
        /// as members of Outputs.
        /// </summary>
        private void Outputs_EmitCollectionAddXml(int index, System.Xml.Linq.XElement listElement)
        {
            var xobject = XmlEmitter.GetTargetCollectionXElement(listElement, index, false);
        
            var item = (BundleExtensionPointOutput)this.Outputs[index];
            // Previously hardcoded value "Output"
            var xname = System.Xml.Linq.XName.Get("Output", "http://schemas.ixvatro.com/Settings.xsd");
        
            int indentCount = 0;
            if(xobject != null)
            {
                indentCount = XmlEmitter.GetLeftIndexCount(xobject);
            }
            else if (listElement != null)
            {
                indentCount = XmlEmitter.GetLeftIndexCount(listElement) + 1;
            }

            item.ParentItem = this; 
            var builder = new CulturedStringBuilder();
            item.GetBimlFragment(builder, indentCount, true);
            var xml = System.Xml.Linq.XElement.Parse(builder.ToString(), System.Xml.Linq.LoadOptions.PreserveWhitespace);
            
            if( xobject == null && listElement != null)
            {
                // Add object to end
                listElement.Add(new System.Xml.Linq.XText(CulturedStringBuilder.GetIndent(indentCount, listElement.Value)), xml, new System.Xml.Linq.XText(System.Environment.NewLine + CulturedStringBuilder.GetIndent(indentCount - 1)));
            }
            else if(xobject != null)
            {
                if(index == 0)
                {
                    xobject.AddBeforeSelf(new System.Xml.Linq.XText(CulturedStringBuilder.GetIndent(indentCount)), xml, new System.Xml.Linq.XText(System.Environment.NewLine));
                }
                else
                {
                    xobject.AddAfterSelf(new System.Xml.Linq.XText(System.Environment.NewLine + CulturedStringBuilder.GetIndent(indentCount)), xml);
                }
            }

            item.XmlMapping.PropertyName = "Outputs";
        }
        
        /// <summary>
        /// Gets the Outputs wrapper element once and writes each new output in index order.
        /// </summary>
        private void Outputs_EmitCollectionAddWithWrapperXml(int startingIndex, int count)
        {
            var listElement = XmlEmitter.GetListElement(this.XmlMapping, this.BimlFile, "Outputs", "http://schemas.ixvatro.com/Settings.xsd", this.Outputs.Count, count);
            for(int i = 0; i < count; i++)
            {
                this.Outputs_EmitCollectionAddXml(startingIndex + i, listElement);
            }
        }
        
        /// <summary>
        /// Same as the parameter removal: leading whitespace-only text nodes are dropped, then the
        /// element, and comments are kept.
        /// </summary>
        private void Outputs_EmitCollectionRemoveXml(int index, AstEngineCollectionAction action)
        {
            if(this.XmlMapping != null && this.BimlFile != null)
            {
                var element = this.XmlMapping.GetXObject() as System.Xml.Linq.XElement;
                if(element != null)
                {
                    var sub = element.Element(System.Xml.Linq.XName.Get("Outputs", "http://schemas.ixvatro.com/Settings.xsd"));
                    if(sub != null)
                    {
                        var target = XmlEmitter.GetTargetCollectionXElement(sub, action.OldStartingIndex + index, true);
                        if(target != null) 
                        {
                            // XmlComment support, remove all whitespace between next valid nodes
                            var whitespace = target.PreviousNode as System.Xml.Linq.XText;
                            while(whitespace != null && whitespace.ToString().Trim().Length == 0)
                            {
                                var previousWhitespace = whitespace.PreviousNode as System.Xml.Linq.XText;
                                whitespace.Remove();
                                whitespace = previousWhitespace;
                            }

                            target.Remove();
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Removes the whole Outputs wrapper element.
        /// </summary>
        private void Outputs_EmitCollectionClearXml()
        {
            if(this.XmlMapping != null && this.BimlFile != null)
            {
                var element = this.XmlMapping.GetXObject() as System.Xml.Linq.XElement;
                if(element != null)
                {
                    var sub = element.Element(System.Xml.Linq.XName.Get("Outputs", "http://schemas.ixvatro.com/Settings.xsd"));
                    if(sub != null)
                    {
                        sub.Remove();
                    }
                }
            }
        }
        
        /// <summary>
        /// Same detach-and-reinsert logic as Parameters_EmitCollectionMoveXml, using the Outputs
        /// count.
        /// </summary>
        private void Outputs_EmitCollectionMoveXml(int oldIndex, int newIndex)
        {
            if(this.XmlMapping != null && this.BimlFile != null)
            {
                var element = this.XmlMapping.GetXObject() as System.Xml.Linq.XElement;
                if(element != null)
                {
                    var sub = element.Element(System.Xml.Linq.XName.Get("Outputs", "http://schemas.ixvatro.com/Settings.xsd"));
                    if(sub != null)
                    {
                        if(this.Outputs.Count > 1 && oldIndex != newIndex)
                        {
                            var target = XmlEmitter.GetTargetCollectionXElement(sub, oldIndex, true);
                            target.Remove();
                            
                            if(newIndex == this.Outputs.Count - 1)
                            {
                                XmlEmitter.GetTargetCollectionXElement(sub, newIndex - 1, true).AddAfterSelf(target);
                            }
                            else
                            {
                                XmlEmitter.GetTargetCollectionXElement(sub, newIndex, true).AddBeforeSelf(target);
                            }
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Same as the parameter replace, using the Output element name.
        /// </summary>
        private void Outputs_EmitCollectionReplaceXml(int index)
        {
            if(this.XmlMapping != null && this.BimlFile != null)
            {
                var element = this.XmlMapping.GetXObject() as System.Xml.Linq.XElement;
                if(element != null)
                {
                    var sub = element.Element(System.Xml.Linq.XName.Get("Outputs", "http://schemas.ixvatro.com/Settings.xsd"));
                    if(sub != null)
                    {
                        var target = XmlEmitter.GetTargetCollectionXElement(sub, index, true);
                        var item = (BundleExtensionPointOutput)this.Outputs[index];
                        var xname = System.Xml.Linq.XName.Get("Output", "http://schemas.ixvatro.com/Settings.xsd");

                        item.ParentItem = this;
                        var xobject = XmlEmitter.ChangeXObjectName(item.XmlMapping.GetXObject(), xname);
                        item.XmlMapping.PropertyName = "Outputs";
                        target.ReplaceWith(xobject);
                    }
                }
            }
        }
            
        
        /// <summary>
        /// Removes a collection's wrapper element once the collection is empty, unless the wrapper
        /// holds XML comments. It then empties this item's element when only whitespace is left.
        /// </summary>
        private void RemoveCollectionXmlElement(string propertyName)
        {
            if(this.XmlMapping != null && this.BimlFile != null)
            {
                var element = this.XmlMapping.GetXObject() as System.Xml.Linq.XElement;
                if(element != null)
                {
                    var collectionXObject = element.Element(System.Xml.Linq.XName.Get(propertyName, "http://schemas.ixvatro.com/Settings.xsd"));
                    if(collectionXObject != null)
                    {
                        // Only remove if values are empty
                        if(!collectionXObject.Nodes().OfType<System.Xml.Linq.XComment>().Any())
                        {
                        // Every consecutive text node directly before the wrapper is removed along
                        // with it.
                        var leadingNode = collectionXObject.PreviousNode as System.Xml.Linq.XText;
                        while(leadingNode != null)
                        {
                            var nextNode = leadingNode.PreviousNode as System.Xml.Linq.XText;
                            leadingNode.Remove();
                            leadingNode = nextNode;
                        }
                        collectionXObject.Remove();
                        }
                    }

                    // If this element now has no child elements (i.e. <Columns>),
                    // and no value, remove the node completely.
                    if(!element.HasElements && !element.Nodes().OfType<System.Xml.Linq.XComment>().Any() && string.IsNullOrWhiteSpace(element.Value))
                    {
                        // This runs even when the wrapper was kept or not found, but only if the
                        // element has no child elements, no comments and no non-whitespace text.
                        element.RemoveNodes();
                    }
                }
            }
        }
        
        /// <summary>
        /// Sets the declared defaults: PermitMultiple false and DisplayCreationButton true. It also
        /// creates both collections bound to this item. Type, LogicalDisplayFolder, NewFileTemplate
        /// and IconPath16 keep their field defaults.
        /// </summary>
        private void InitializeAstNode()
        {
            // These defaults match PermitMultipleDefaultValue and
            // DisplayCreationButtonDefaultValue. GetJson and the markup rendering compare against
            // them to decide what to omit.
            _permitMultiple = false;
            // The collection knows its parent and property name, which it uses to tell this item
            // which property changed.
            _parameters = new VulcanCollection<BundleExtensionPointParameter>() {ParentItem = this, PropertyName = "Parameters"};
            _displayCreationButton = true;
            _outputs = new VulcanCollection<BundleExtensionPointOutput>() {ParentItem = this, PropertyName = "Outputs"};
        }
        
        /// <summary>
        /// Gets the Ast nodes associated with this language construct.
        /// </summary>
        /// <returns>Associated framework item Ast nodes.</returns>
        public override VulcanCollection<IFrameworkItem> DefinedAstNodes()
        {
            // A new collection with the base's nodes first, then every parameter, then every
            // output, in collection order.
            VulcanCollection<IFrameworkItem> definedAstNodes = new VulcanCollection<IFrameworkItem>();
            definedAstNodes.AddRange(base.DefinedAstNodes());

            if(this._parameters != null)
            {
                foreach(BundleExtensionPointParameter item in this._parameters)
                {
                    definedAstNodes.Add(item);
                }
            }
            if(this._outputs != null)
            {
                foreach(BundleExtensionPointOutput item in this._outputs)
                {
                    definedAstNodes.Add(item);
                }
            }
            return definedAstNodes;
        }

        /// <summary>
        /// Gets the local name to be used in Xml or Biml output.
        /// </summary>
        /// <returns>Schema local name.</returns>
        public override string GetSchemaLocalName()
        {
            // Under an ExtensionPoints collection the element is named ExtensionPoint; anywhere
            // else the base decides the name.
            if(this.XmlMapping.PropertyName == "ExtensionPoints")
                return "ExtensionPoint";
            
            return base.GetSchemaLocalName();
        }

        /// <summary>
        /// Gets the scope boundaries to be used for framework item reference binding.
        /// </summary>
        /// <returns>List of appropriate scope boundaries.</returns>
        public override IEnumerable<IScopeBoundary> BindingScopeBoundaries()
        {
            // References are bound within this item's own scope boundary only.
            return new List<IScopeBoundary>{this.ScopeBoundary};
        }
        
        /// <summary>
        /// Creates a duplicate framework item. Use for data flow type scenarios.
        /// </summary>
        /// <returns>Duplicate framework item.</returns>
        public override IFrameworkItem Duplicate()
        {
            // Uses the current parent as the context for naming uniqueness.
            return Duplicate(this.ParentItem);
        }
        /// <summary>
        /// Internal use only. Creates a duplicate framework item with an existing duplication map.
        /// </summary>
        /// <param name="duplicateMapping">Existing source to duplicate mapping.</param>
        /// <returns>Duplicate framework item.</returns>
        [EditorBrowsable(EditorBrowsableState.Advanced)]

        public override IFrameworkItem Duplicate(Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            // Reuses the caller's mapping, so items already mapped elsewhere keep their
            // duplicates.
            return Duplicate(this.ParentItem, duplicateMapping);
        }
        /// <summary>
        /// Creates a duplicate framework item to be attached to the specified framework item.
        /// </summary>
        /// <param name="parentItem">Framework item to be parent of the duplicate. This value should not be null when calling from a code-behind.</param>
        /// <returns>Duplicate framework item.</returns>
        public override IFrameworkItem Duplicate(IFrameworkItem parentItem)
        {
            // Starts with an empty mapping, which the symbol table then fills for this item and
            // its subtree.
            return Duplicate(parentItem, new Dictionary<IFrameworkItem, IFrameworkItem>());
        }



        /// <summary>
        /// Internal use only. Creates a duplicate framework item with an existing duplication map with the specified parent. The parent is used primarily for naming uniqueness context.
        /// </summary>
        /// <param name="parentItem">Framework item to be parent of the duplicate. The parent will not be populated with the duplicate, but will be used as the naming uniqueness context.</param>
        /// <param name="duplicateMapping">Existing source to duplicate mapping.</param>
        /// <returns>Duplicate framework item.</returns>
        [EditorBrowsable(EditorBrowsableState.Advanced)]

        public override IFrameworkItem Duplicate(IFrameworkItem parentItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {            
            // Obtain mapping of all source to duplicate definition references
            SymbolTable.GetSourceToDuplicateDefinitionMappings(this, parentItem, duplicateMapping);

            // Populate duplicate with duplicate references
            this.DuplicateInto(duplicateMapping[this], duplicateMapping);
            
            // First the symbol table fills duplicateMapping with a duplicate for every definition,
            // and DuplicateInto then fills them in. The duplicate of this item is returned.
            return duplicateMapping[this];
        }

        /// <summary>
        /// Internal use only. Duplicates all attributes and children from the provided framework item to the current one.
        /// </summary>
        /// <param name="targetItem">The item to contain the duplicate contents.</param>
        /// <param name="duplicateMapping">Existing source to duplicate mapping.</param>
        [EditorBrowsable(EditorBrowsableState.Advanced)]

        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            // The base part is copied first. The type check comes after it, so the base has
            // already run when the exception below is thrown.
            base.DuplicateInto(targetItem, duplicateMapping);
            
            // A null target, or one that is not a BundleExtensionPoint or a subclass, throws
            // ArgumentException.
            if(targetItem == null || !typeof(BundleExtensionPoint).IsAssignableFrom(targetItem.GetType()))
                throw new System.ArgumentException("Provided target node is not of the correct type.");

            var writeableTarget = (BundleExtensionPoint)targetItem;
            // Scalars are assigned through the target's setters, so the read-only guard and change
            // handling apply to the duplicate.
            writeableTarget.PermitMultiple = this.PermitMultiple;
            writeableTarget.Type = this.Type;

            foreach(var item in this.Parameters)
            {
                // The duplicate child must already be in the mapping, or the dictionary indexer
                // throws. It is added to the target's collection before its own contents are
                // filled in.
                var itemTarget = duplicateMapping[item];
                writeableTarget.Parameters.Add((BundleExtensionPointParameter)itemTarget);
                item.DuplicateInto(itemTarget, duplicateMapping);
            }
            writeableTarget.LogicalDisplayFolder = this.LogicalDisplayFolder;
            writeableTarget.DisplayCreationButton = this.DisplayCreationButton;
            writeableTarget.NewFileTemplate = this.NewFileTemplate;
            writeableTarget.IconPath16 = this.IconPath16;

            foreach(var item in this.Outputs)
            {
                var itemTarget = duplicateMapping[item];
                writeableTarget.Outputs.Add((BundleExtensionPointOutput)itemTarget);
                item.DuplicateInto(itemTarget, duplicateMapping);
            }
        }

        /// <summary>
        /// Internal use only. Creates a duplicate of the framework item with no children or properties, but with the same XML mapping and location.
        /// </summary>
        /// <param name="parentItem">Framework item to be parent of the duplicate. The parent will not be populated with the duplicate, but will be used as the naming uniqueness context.</param>
        /// <returns>Empty duplicate framework item.</returns>
        [EditorBrowsable(EditorBrowsableState.Advanced)]

        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            // The new instance has only its constructor defaults plus the source's PropertyName
            // and XmlElementName. No values or children are copied.
            var copy = new BundleExtensionPoint(parentItem);
            copy.XmlMapping.PropertyName = this.XmlMapping.PropertyName;
            copy.XmlMapping.XmlElementName = this.XmlMapping.XmlElementName;
            return copy;
        }

        /// <summary>
        /// Internal use only. Processes JSON generation by a JSON engine.
        /// </summary>
        /// <param name="builder">The string builder to which the JSON should be appended.</param>
        /// <param name="includeLeadingComma">Leading comma on Json content.</param>
        /// <param name="includeGuid">Include Guid in Json content.</param>
        /// <param name="includeScopedName">Include ScopedName in Json content.</param>
        /// <param name="camelCaseNames">Use camelCase for names.</param>
        /// <param name="includeObjectType">Include FrameworkItem type in output.</param>
        /// <param name="includeDefaultValues">Include properties set to their default values.</param>
        /// <param name="includeNullValues">Include properties set to null values.</param>
        /// <param name="includeEmptyCollections">Include collections with no items.</param>
        [EditorBrowsable(EditorBrowsableState.Advanced)]

        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            // Appends properties after the base's. A property is written only if it differs from
            // its default (or includeDefaultValues is set), is non-null (or includeNullValues is
            // set), or is a non-empty collection (or includeEmptyCollections is set).
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            
            // PermitMultiple
            if (PermitMultiple != false || includeDefaultValues)
            {
                // Either a non-default value or we should include it anyway
                builder.AppendFormat("{0}\"{1}\": {2}", includeLeadingComma ? "," : String.Empty, camelCaseNames ? "permitMultiple" : "PermitMultiple", this.PermitMultiple.ToString().ToLowerInvariant() );
                // After anything is written, the next property is preceded by a comma. For
                // example, if PermitMultiple is the first thing written, it needs no comma, and
                // Type after it gets one.
                includeLeadingComma = true;
            }
                
            // Type
            if (Type != BundleExtensionPointType.BimlScript || includeDefaultValues)
            {
                // Either a non-default value or we should include it anyway
                builder.AppendFormat("{0}\"{1}\": {2}", includeLeadingComma ? "," : String.Empty, camelCaseNames ? "type" : "Type", "\"" + this.Type.ToString().JsonEscape() + "\"");
                // The enum name is escaped and quoted. BimlScript is omitted because it is the
                // default.
                includeLeadingComma = true;
            }
                
            // Parameters
            if (includeEmptyCollections || this.Parameters.Count > 0)
            {
                // The array is opened here and its items are written by JsonEmitter.
                builder.AppendFormat("{0}\"{1}\": [", includeLeadingComma ? "," : String.Empty, camelCaseNames ? "parameters" : "Parameters");
                builder.AppendLine();
                includeLeadingComma = true;
                // The false argument means no leading comma before the first element of the array.
                JsonEmitter.ProcessJsonPropertyList(builder, false, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, this.Parameters);
                builder.AppendLine("]");
            }
            
            // LogicalDisplayFolder
            if (LogicalDisplayFolder != null || includeNullValues)
            {
                // Either a non-null value or we should include it anyway
                builder.AppendFormat("{0}\"{1}\": {2}", includeLeadingComma ? "," : String.Empty, camelCaseNames ? "logicalDisplayFolder" : "LogicalDisplayFolder", this.LogicalDisplayFolder == null ? "null" : "\"" + this.LogicalDisplayFolder.ToString().JsonEscape() + "\"");
                // Null is written as the JSON literal null when includeNullValues is set.
                // Otherwise the escaped string is written in quotes.
                includeLeadingComma = true;
            }
                
            // DisplayCreationButton
            if (DisplayCreationButton != true || includeDefaultValues)
            {
                // Either a non-default value or we should include it anyway
                builder.AppendFormat("{0}\"{1}\": {2}", includeLeadingComma ? "," : String.Empty, camelCaseNames ? "displayCreationButton" : "DisplayCreationButton", this.DisplayCreationButton.ToString().ToLowerInvariant() );
                includeLeadingComma = true;
            }
                
            // NewFileTemplate
            if (NewFileTemplate != null || includeNullValues)
            {
                // Either a non-null value or we should include it anyway
                builder.AppendFormat("{0}\"{1}\": {2}", includeLeadingComma ? "," : String.Empty, camelCaseNames ? "newFileTemplate" : "NewFileTemplate", this.NewFileTemplate == null ? "null" : "\"" + this.NewFileTemplate.ToString().JsonEscape() + "\"");
                includeLeadingComma = true;
            }
            
            // IconPath16
            if (IconPath16 != null || includeNullValues)
            {
                // Either a non-null value or we should include it anyway
                builder.AppendFormat("{0}\"{1}\": {2}", includeLeadingComma ? "," : String.Empty, camelCaseNames ? "iconPath16" : "IconPath16", this.IconPath16 == null ? "null" : "\"" + this.IconPath16.ToString().JsonEscape() + "\"");
                includeLeadingComma = true;
            }
                
            // Outputs
            if (includeEmptyCollections || this.Outputs.Count > 0)
            {
                builder.AppendFormat("{0}\"{1}\": [", includeLeadingComma ? "," : String.Empty, camelCaseNames ? "outputs" : "Outputs");
                builder.AppendLine();
                includeLeadingComma = true;
                JsonEmitter.ProcessJsonPropertyList(builder, false, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, this.Outputs);
                builder.AppendLine("]");
            }
        }

        /// <summary>
        /// Given the input property Xml parse path, returns a representative reflection object.
        /// </summary>
        /// <param name="input">xmlParsePath to find in type.</param>
        /// <returns>Reflection object describing the Xml parse path location.</returns>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static System.Reflection.ICustomAttributeProvider GetReflectionInfoFromXmlParsePath(string input)
        {
            // The path is split at the first slash. A path with no slash names a property of this
            // type. For example, Parameters/Parameter/Name reaches Parameters, then Parameter,
            // then hands Name to BundleExtensionPointParameter.
            int separator = input.IndexOf("/", System.StringComparison.Ordinal);
            if (separator < 0)
            {
                if (input == "PermitMultiple") { return typeof(BundleExtensionPoint).GetProperty("PermitMultiple"); }
                if (input == "Type") { return typeof(BundleExtensionPoint).GetProperty("Type"); }
                if (input == "Parameters") { return typeof(BundleExtensionPoint).GetProperty("Parameters"); }
                if (input == "LogicalDisplayFolder") { return typeof(BundleExtensionPoint).GetProperty("LogicalDisplayFolder"); }
                if (input == "DisplayCreationButton") { return typeof(BundleExtensionPoint).GetProperty("DisplayCreationButton"); }
                if (input == "NewFileTemplate") { return typeof(BundleExtensionPoint).GetProperty("NewFileTemplate"); }
                if (input == "IconPath16") { return typeof(BundleExtensionPoint).GetProperty("IconPath16"); }
                if (input == "Outputs") { return typeof(BundleExtensionPoint).GetProperty("Outputs"); }
            }
            else
            {
                // Everything before the first slash is a property element, and the rest is the
                // path within it.
                string element  = input.Substring(0, separator);
                string suffix = input.Substring(separator + 1);
                
                if (element == "Parameters")
                {
                    int subSeparator = suffix.IndexOf("/", System.StringComparison.Ordinal);
                    if (subSeparator < 0)
                    {
                        if (suffix == "Parameter") { return typeof(BundleExtensionPointParameter); }
                    }
                    else
                    {
                        element  = suffix.Substring(0, subSeparator);
                        suffix = suffix.Substring(subSeparator + 1);
                        // A deeper path is resolved by the child type. Parameters/Parameter on its
                        // own, with no further segment, returns the child type itself.
                        if (element == "Parameter") { return BundleExtensionPointParameter.GetReflectionInfoFromXmlParsePath(suffix); }
                    }
                }

                if (element == "Outputs")
                {
                    int subSeparator = suffix.IndexOf("/", System.StringComparison.Ordinal);
                    if (subSeparator < 0)
                    {
                        if (suffix == "Output") { return typeof(BundleExtensionPointOutput); }
                    }
                    else
                    {
                        element  = suffix.Substring(0, subSeparator);
                        suffix = suffix.Substring(subSeparator + 1);
                        if (element == "Output") { return BundleExtensionPointOutput.GetReflectionInfoFromXmlParsePath(suffix); }
                    }
                }
            }            

            // Any path not matched here is passed whole to the base type.
            return NamedBundleItem.GetReflectionInfoFromXmlParsePath(input);
        }

        /// <summary>
        /// Returns the properties representing the potential direct parent objects for this type. Used by documentation engine.
        /// </summary>
        /// <returns>Parent properties.</returns>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static IEnumerable<System.Reflection.PropertyInfo> GetPotentialParentProperties()
        {
            // The only parent property listed is ExtensionPoints on BundleExtensionPointCategory.
            return new List<System.Reflection.PropertyInfo>
            {
                typeof(BundleExtensionPointCategory).GetProperty("ExtensionPoints"),
            };
        }

        /// <summary>
        /// Compares me against another object and returns true if they're structurally the same (e.g. for unit tests).
        /// </summary>
        /// <param name="value">Object against which to compare.</param>
        /// <returns>True if the item is equal, false otherwise.</returns>
        public override bool StructureEquals(object value)
        {
            // A null value, or one of another type, gives false.
            var other = value as BundleExtensionPoint;
            return other != null && this.StructureEquals(other);
        }

        private bool StructureEquals(BundleExtensionPoint value)
        {
            // Compares the base part, then each scalar, then the collections, and returns false at
            // the first difference.
            if(!base.StructureEquals(value))
                return false;

            if(this.PermitMultiple != value.PermitMultiple)
                return false;

            if(this.Type != value.Type)
                return false;

            if(this.Parameters.Count != value.Parameters.Count)
                return false;
            for (int i = 0; i < this.Parameters.Count; i++)
            {
                // Items that are the same object are equal. Otherwise this side's item must be
                // non-null and structurally equal to the other's, so a null here fails unless both
                // are the same reference.
                if(! object.ReferenceEquals(this.Parameters[i], value.Parameters[i]))
                {
                    if(!(this.Parameters[i] != null && this.Parameters[i].StructureEquals(value.Parameters[i])))
                        return false;
                }
            }

            // Strings are compared by value, and two nulls count as equal.
            if(this.LogicalDisplayFolder != value.LogicalDisplayFolder)
                return false;

            if(this.DisplayCreationButton != value.DisplayCreationButton)
                return false;

            if(this.NewFileTemplate != value.NewFileTemplate)
                return false;

            if(this.IconPath16 != value.IconPath16)
                return false;

            if(this.Outputs.Count != value.Outputs.Count)
                return false;
            for (int i = 0; i < this.Outputs.Count; i++)
            {
                if(! object.ReferenceEquals(this.Outputs[i], value.Outputs[i]))
                {
                    if(!(this.Outputs[i] != null && this.Outputs[i].StructureEquals(value.Outputs[i])))
                        return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Gets the FriendlyTypeName for the type of framework item.
        /// </summary>

        public static string FriendlyTypeNameStatic { get { return "BundleExtensionPoint"; } }
        
        /// <summary>
        /// Gets the FriendlyTypeName for the type of framework item.
        /// </summary>
        
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override string FriendlyTypeName { get { return BundleExtensionPoint.FriendlyTypeNameStatic; } }
        
        /// <summary>
        /// Gets all BundleItems referenced by defined successors.
        /// </summary>
        /// <returns>Collection of Tuples containing source item, successor property location, and referenced item.</returns>
        public override IEnumerable<Ixvatro.Utility.Tuples.Tuple<IFrameworkItem, string, IReferenceableItem>> GetAllItemsReferencedByDefinedSuccessors()
        {
            // Collects the base's tuples first, then those of every parameter, then those of every
            // output, in collection order.
            var refs = new List<Ixvatro.Utility.Tuples.Tuple<IFrameworkItem, string, IReferenceableItem>>();

            refs.AddRange(base.GetAllItemsReferencedByDefinedSuccessors());

            foreach(var item in this.Parameters)
            {
                refs.AddRange(item.GetAllItemsReferencedByDefinedSuccessors());
            }

            foreach(var item in this.Outputs)
            {
                refs.AddRange(item.GetAllItemsReferencedByDefinedSuccessors());
            }

            return refs;
        }

        /// <summary>
        /// Creates the standard framework item and binds numeric property members accordingly.
        /// </summary>
        /// <param name="attribute">The property attribute to parse values from.</param>
        /// <param name="context">Contextual information during the parse operation.</param>
        protected override void ParseAttribute(System.Xml.Linq.XAttribute attribute, ParserContext context)
        {
            // Each recognized attribute is parsed, assigned through the setter, and annotated with
            // this item and the property name, and then parsing returns. Unrecognized attributes
            // go to the base.
            if(attribute.Name == "DisplayCreationButton")
            {
                bool bDisplayCreationButton;
            
                // TryParse accepts true or false in any letter case. Any other text leaves
                // DisplayCreationButton unchanged, but the attribute is still annotated.
                if(Boolean.TryParse(attribute.Value, out bDisplayCreationButton))
                {
                    this.DisplayCreationButton = bDisplayCreationButton;
                }

                // Annotating with the item and the property name ties this XML attribute back to
                // the property for later edits.
                attribute.AddAnnotation(this);
                attribute.AddAnnotation("DisplayCreationButton");
                return;
            }
            if(attribute.Name == "IconPath16")
            {
                this.IconPath16 = attribute.Value;

                attribute.AddAnnotation(this);
                attribute.AddAnnotation("IconPath16");
                return;
            }
            if(attribute.Name == "LogicalDisplayFolder")
            {
                this.LogicalDisplayFolder = attribute.Value;

                attribute.AddAnnotation(this);
                attribute.AddAnnotation("LogicalDisplayFolder");
                return;
            }
            if(attribute.Name == "PermitMultiple")
            {
                bool bPermitMultiple;
            
                if(Boolean.TryParse(attribute.Value, out bPermitMultiple))
                {
                    this.PermitMultiple = bPermitMultiple;
                }

                attribute.AddAnnotation(this);
                attribute.AddAnnotation("PermitMultiple");
                return;
            }
            if(attribute.Name == "Type")
            {
                // Enum.Parse ignores case here. A failed parse is swallowed, so Type keeps its
                // value and the attribute is still annotated below.
                try 
                {
                    var src = (BundleExtensionPointType)Enum.Parse(typeof(BundleExtensionPointType), attribute.Value, true);
                    this.Type = src;
                }
                catch(Exception)
                {
                }            

                attribute.AddAnnotation(this);
                attribute.AddAnnotation("Type");
                return;
            }

            // Attributes not claimed above, such as those of the base class, are handled by the
            // base.
            base.ParseAttribute(attribute, context);
        }

        /// <summary>
        /// Creates the FrameworkItem and processes children stemming from the appropriate XML element.
        /// </summary>
        /// <param name="child">The XML element from which to parse.</param>
        /// <param name="context">Contextual information during the parse operation.</param>
        protected override void ParseChild(System.Xml.Linq.XElement child, ParserContext context)
        {
            // Child names are matched in the language's default XML namespace. NewFileTemplate
            // takes the element's full text and annotates the element with this item.
            if(child.Name == System.Xml.Linq.XName.Get("NewFileTemplate", context.LanguageSettings.DefaultXmlNamespace))
            {
                this.NewFileTemplate = child.Value;
                
                child.AddAnnotation(this);
                child.AddAnnotation("NewFileTemplate");
                return;
            }
            if(child.Name == System.Xml.Linq.XName.Get("Outputs", context.LanguageSettings.DefaultXmlNamespace))
            {
                // Only Output elements are read; any other element inside Outputs is skipped. i
                // counts only matched elements, so it gives each output's position among them.
                int i = 0;
                foreach(var element in child.Elements())
                {
                    if(element.Name == System.Xml.Linq.XName.Get("Output", context.LanguageSettings.DefaultXmlNamespace))
                    {
                        var childItem = new BundleExtensionPointOutput(this);
                        childItem.BimlFile = context.BimlFile;
                        // Records the item's index and property name in its XML mapping, and its
                        // file, before parsing, so the item is mapped while its own parse runs.
                        childItem.XmlMapping.Index = i++;
                        childItem.XmlMapping.PropertyName = "Outputs";
                        childItem.XmlMapping.FlowFile = context.BimlFile;
                        childItem.ForceDisableIncrementalChangeTracking = context.LanguageSettings.ForceDisableIncrementalChangeTracking;
                        
                        var subContext = context.CreateSubContext(element, childItem);
                        // The child parses its own attributes and children from a sub-context
                        // rooted at its element.
                        childItem.ParseInto(subContext);
                        
                        // Added only after it is fully parsed. The Add goes through the
                        // collection's change handling.
                        this.Outputs.Add(childItem);
                    }
                }
            }
            else if(child.Name == System.Xml.Linq.XName.Get("Parameters", context.LanguageSettings.DefaultXmlNamespace))
            {
                int i = 0;
                foreach(var element in child.Elements())
                {
                    if(element.Name == System.Xml.Linq.XName.Get("Parameter", context.LanguageSettings.DefaultXmlNamespace))
                    {
                        var childItem = new BundleExtensionPointParameter(this);
                        childItem.BimlFile = context.BimlFile;
                        childItem.XmlMapping.Index = i++;
                        childItem.XmlMapping.PropertyName = "Parameters";
                        childItem.XmlMapping.FlowFile = context.BimlFile;
                        childItem.ForceDisableIncrementalChangeTracking = context.LanguageSettings.ForceDisableIncrementalChangeTracking;
                        
                        var subContext = context.CreateSubContext(element, childItem);
                        childItem.ParseInto(subContext);
                        
                        this.Parameters.Add(childItem);
                    }
                }
            }
            else 
            {
                // Child elements other than NewFileTemplate, Outputs and Parameters go to the
                // base.
                base.ParseChild(child, context);
            }
        }

        /// <summary>
        /// Returns the default value of the PermitMultiple property, declared
        /// in the language specification documentation.
        /// </summary>
        public static bool PermitMultipleDefaultValue
        {
            get
            {
                // The value InitializeAstNode gives the field, and the one GetJson and
                // GetBimlAttributeFragment treat as the default to omit.
                return false;
            }
        }
        /// <summary>
        /// Returns the default value of the Type property, declared
        /// in the language specification documentation.
        /// </summary>
        public static BundleExtensionPointType TypeDefaultValue
        {
            get
            {
                return BundleExtensionPointType.BimlScript;
            }
        }
        /// <summary>
        /// Returns the default value of the LogicalDisplayFolder property, declared
        /// in the language specification documentation.
        /// </summary>
        public static string LogicalDisplayFolderDefaultValue
        {
            get
            {
                return null;
            }
        }
        /// <summary>
        /// Returns the default value of the DisplayCreationButton property, declared
        /// in the language specification documentation.
        /// </summary>
        public static bool DisplayCreationButtonDefaultValue
        {
            get
            {
                return true;
            }
        }
        /// <summary>
        /// Returns the default value of the NewFileTemplate property, declared
        /// in the language specification documentation.
        /// </summary>
        public static string NewFileTemplateDefaultValue
        {
            get
            {
                return null;
            }
        }
        /// <summary>
        /// Returns the default value of the IconPath16 property, declared
        /// in the language specification documentation.
        /// </summary>
        public static string IconPath16DefaultValue
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the default value for the indicated Biml property as described
        /// in the language specification documentation.
        /// </summary>
        public static object GetDefaultValue(string propertyName)
        {
            // Exact, case-sensitive names. Anything else, including Parameters and Outputs, falls
            // back to NamedBundleItem. The generic overload casts this boxed result, so asking for
            // the wrong T throws InvalidCastException.
            if (propertyName == "PermitMultiple") return BundleExtensionPoint.PermitMultipleDefaultValue;
            if (propertyName == "Type") return BundleExtensionPoint.TypeDefaultValue;
            if (propertyName == "LogicalDisplayFolder") return BundleExtensionPoint.LogicalDisplayFolderDefaultValue;
            if (propertyName == "DisplayCreationButton") return BundleExtensionPoint.DisplayCreationButtonDefaultValue;
            if (propertyName == "NewFileTemplate") return BundleExtensionPoint.NewFileTemplateDefaultValue;
            if (propertyName == "IconPath16") return BundleExtensionPoint.IconPath16DefaultValue;            return NamedBundleItem.GetDefaultValue(propertyName);
        }

        /// <summary>
        /// Returns the default value for the indicated Biml property as described
        /// in the language specification documentation.
        /// </summary>
        public static T GetDefaultValue<T>(string propertyName)
        {            return (T)GetDefaultValue(propertyName);
        }

        /// <summary>
        /// Internal use only. Writes Biml code to represent the framework item to a <see cref="Ixvatro.Utility.Common.CulturedStringBuilder"/>.
        /// </summary>
        /// <param name="builder">The <see cref="Ixvatro.Utility.Common.CulturedStringBuilder"/> that accumulates output from the code-gen.</param>
        /// <param name="indentCount">The number of lines to indent the code to support readability for the developer (does not affect universal readability).</param>
        /// <param name="includeDefaultNamespace">Indicates whether or not to include the default settings namespace (used when embedding Biml xml within other Xml sources).</param>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetBimlFragment(CulturedStringBuilder builder, int indentCount, bool includeDefaultNamespace)
        {
            string nodeName = this.GetSchemaLocalName();

            // Opens the element under the name GetSchemaLocalName gives, which is ExtensionPoint
            // inside an ExtensionPoints collection.
            builder.Append(indentCount, "<{0}", new object[] { nodeName });

            this.GetBimlAttributeFragment(builder);

            // Set for fragments parsed on their own, such as new collection items; nested children
            // are rendered without it.
            if(includeDefaultNamespace)
                builder.Append(" xmlns=\"http://schemas.ixvatro.com/Settings.xsd\"");

            // With no child content the element is written self-closing. Otherwise the children go
            // one level deeper, followed by a closing tag at this item's indentation.
            if(!HasAnyBimlChildNodes())
            {
                builder.AppendLine(" />");
            }
            else
            {
                builder.AppendLine(">");
                this.GetBimlChildFragment(builder, indentCount + 1);
                builder.AppendLine(indentCount, "</{0}>", new object[] { nodeName });
            }
        }

        /// <summary>
        /// Writes the attribute portion of the Biml code-gen fragment.
        /// </summary>
        /// <param name="builder">The <see cref="CulturedStringBuilder"/> that accumulates output from the code-gen.</param>
        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            // Writes only values that differ from the defaults, after the base's attributes. This
            // decision compares values, not the explicit-set flags. Example: PermitMultiple true
            // and DisplayCreationButton false give PermitMultiple="true"
            // DisplayCreationButton="false".
            base.GetBimlAttributeFragment(builder);
            
            // Permit multiple
            if(this.PermitMultiple)
            {
                // Only true is written, in lowercase.
                builder.Append(" PermitMultiple=\"{0}\"", new object[] { this.PermitMultiple.ToString().ToLowerInvariant() });
            }
            
            // Type
            if(Type != BundleExtensionPointType.BimlScript)
            {
                // The enum name is escaped for use as an attribute value.
                builder.Append(" Type=\"{0}\"", new object[] { UnencodedXml.EscapeXmlAttribute(this.Type.ToString()) });
            }
            
            // Logical display folder
            if(this.LogicalDisplayFolder != null)
            {
                builder.Append(" LogicalDisplayFolder=\"{0}\"", new object[] { UnencodedXml.EscapeXmlAttribute((this.LogicalDisplayFolder == null ? String.Empty : this.LogicalDisplayFolder.ToString())) });
            }
            
            // Display creation button
            if(this.DisplayCreationButton != true)
            {
                builder.Append(" DisplayCreationButton=\"{0}\"", new object[] { this.DisplayCreationButton.ToString().ToLowerInvariant() });
            }
                
            // Icon path 16
            if(this.IconPath16 != null)
            {
                builder.Append(" IconPath16=\"{0}\"", new object[] { UnencodedXml.EscapeXmlAttribute((this.IconPath16 == null ? String.Empty : this.IconPath16.ToString())) });
            }
        }
        
        /// <summary>
        /// Writes the element portion of the Biml code-gen fragment.
        /// </summary>
        /// <param name="builder">The <see cref="CulturedStringBuilder"/> that accumulates output from the code-gen.</param>
        /// <param name="indentCount">The number of lines to indent the code to support readability for the developer (does not affect universal readability).</param>
        protected override bool GetBimlChildFragment(CulturedStringBuilder builder, int indentCount)
        {
            // Starts from whatever the base wrote. The Parameters wrapper comes first, then
            // Outputs, then NewFileTemplate.
            var foundChildren = base.GetBimlChildFragment(builder, indentCount);
            
            // Parameters
            if(this.Parameters.Count > 0)
            {
                foundChildren = true;
                // The wrapper is written only when the collection has items. Each item is written
                // one level deeper without the namespace.
                builder.AppendLine(indentCount, "<Parameters>");
                // The loop has no braces, so its body is the single GetBimlFragment call that
                // follows it.
                foreach(var item in this.Parameters)
            
                    item.GetBimlFragment(builder, indentCount + 1, false);
                builder.AppendLine(indentCount, "</Parameters>");
            }
            
            // Outputs
            if(this.Outputs.Count > 0)
            {
                foundChildren = true;
                builder.AppendLine(indentCount, "<Outputs>");
                foreach(var item in this.Outputs)
            
                    item.GetBimlFragment(builder, indentCount + 1, false);
                builder.AppendLine(indentCount, "</Outputs>");
            }
            
            // NewFileTemplate
            foundChildren = true;
            // A null template writes no element. The text is XML-escaped and kept on one line with
            // its tags.
            if(this.NewFileTemplate != null)
            {
                builder.AppendLine(indentCount, "<NewFileTemplate>{0}</NewFileTemplate>", new object[] {UnencodedXml.EscapeXmlText((this.NewFileTemplate == null ? String.Empty : this.NewFileTemplate.ToString())) });
            }
            
            return foundChildren;
        }
        
        /// <summary>
        /// Determines if the current framework item has any child items.
        /// </summary>
        /// <returns>True if the framework item has children, false otherwise.</returns>
        protected override bool HasAnyBimlChildNodes()
        {
            // True when there is any parameter, any output, a non-null template, or child content
            // from the base. GetBimlFragment uses it to decide between a self-closing tag and an
            // open and close pair.
            return
                
                this.Parameters.Count > 0 ||
                
                this.Outputs.Count > 0 ||
            
                this.NewFileTemplate != null   ||
                base.HasAnyBimlChildNodes();
        }
    }
}
