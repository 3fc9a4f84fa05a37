using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml.Linq;
using System.Xml;
using Ixvatro.Flow.FlowFramework.Engine.Actions;
using Ixvatro.Flow.FlowFramework.Engine.Binding;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Utility.ComponentModel;
using Ixvatro.Utility.Common;
using Ixvatro.Utility.Extensions;
using Ixvatro.Utility.Online;
using Ixvatro.Utility.Tuples;
using System.Collections;
using Ixvatro.Flow.FlowFramework.Engine;
using Ixvatro.Utility.Xml;
using Ixvatro.Flow.FlowFramework.Markup;

namespace Ixvatro.Flow.FlowFramework.Bundles
{
    /// <summary>
    /// Public is the first member and therefore the zero value. An absent attribute leaves the
    /// field at Public, which matches the schema default. The XML and JSON writers skip a value
    /// equal to default(BundleFileEntryVisibility), so reordering members would change which
    /// visibility is left out of the output.
    /// </summary>
    public enum BundleFileEntryVisibility
    {
        Public,
        Internal
    }
    /// <summary>
    /// Live is the zero value, which is what an entry without a BuildAction attribute holds, and
    /// what the writers omit. ParseAttribute also accepts numeric text, so renumbering members
    /// would change the meaning of input such as "1".
    /// </summary>
    public enum BundleFileEntryBuildAction
    {
        Live,
        Frozen,
        FrozenMatchParent,
        Inherit,
        /// <summary>
        /// The file is loaded with the Reference build action.
        /// </summary>
        Reference
    }
    /// <example>
    /// <Snippet>
    /// <![CDATA[<File FileEntryVisibility="Public" BuildAction="Live" IndirectBuildActionTarget="string" IsBuildActionEditable="True" LogicalDisplayFolder="string" IsExecutable="True" ExecutableOutputFileBaseName="string" ExecutableOutputFileExtension="string" />]]> 
    /// </Snippet>
    /// </example>
    public class BundleFileEntry : NamedBundleItem
    {
        
        #region Constructors ///////////////////////////////////////////////////
        //////////////////////////////////////////////////////////////////////////

        /// <summary>
        /// Constructor for BundleFileEntry.
        /// </summary>
        /// <param name="parentItem">The logical parent item related to this item.</param>
        public BundleFileEntry(IFrameworkItem parentItem) : base(parentItem)
        {
            // This sets the boolean fields to their schema defaults before any parsing or copying
            // touches the item.
            InitializeAstNode();
        }
        
        #endregion
        #region Properties 
        /// <summary>
        /// Each schema property below has a backing field and a flag recording whether the setter
        /// ever saw a real change. It also has a count of accepted assignments. For enum and bool
        /// properties, the flag alone decides whether the singleton XML emitter writes the
        /// attribute.
        /// </summary>
        private BundleFileEntryVisibility _fileEntryVisibility;
        private bool _isFileEntryVisibilityExplicitlySet=false;
        private int _countSetFileEntryVisibility;
        /// <summary>
        /// Property defined by the 'FileEntryVisibility' property of the schema type BundleFileEntry.
        /// Binding specifics:
        ///     Property name in XML : FileEntryVisibility
        ///     Property maps to an XML C# node: Attribute
        ///     Property role : Definition
        ///     Property cardinality: Zero or one
        ///     Default value: "Public"
        /// </summary>
        [AstXNameBinding("FileEntryVisibility", PropertyRole.Definition, SchemaType.Attribute, false)]
        public BundleFileEntryVisibility FileEntryVisibility
        {
            get
            {
                return _fileEntryVisibility;
            }
            set
            {
                // When the node is read-only and the global override is off, the assignment is
                // dropped silently: no exception, no count and no flag.
                if (VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || !IsAstNodeReadOnly)
                {
                    // The count goes up before the equality test, so assigning the current value
                    // still increments it.
                    _countSetFileEntryVisibility++;

                    // With the event infrastructure off, the value and the flag are still updated,
                    // but neither VulcanOnPropertyChanged nor the notification target hears of the
                    // change.
                    if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
                    {
                        if (this._fileEntryVisibility != value)
                        {
                            // Only a real change marks the value as explicitly set, and the
                            // singleton emitter checks that flag rather than the value. Example:
                            // on a new entry the field is already Public, so assigning Public
                            // leaves the flag false and nothing is written. Assigning Internal
                            // sets the flag, and the attribute is written from then on, even after
                            // a later reset to Public.
                            this._isFileEntryVisibilityExplicitlySet = true;
                        }
                        this._fileEntryVisibility = value;
                    }
                    else
                    {
                        if (this._fileEntryVisibility != value)
                        {
                            // The old value is captured and the field updated before raising the
                            // change. Handlers then see the new value on the item and get the
                            // previous one as an argument.
                            var old = this._fileEntryVisibility;
                            this._fileEntryVisibility = value;
                            this._isFileEntryVisibilityExplicitlySet = true;
                            VulcanOnPropertyChanged("FileEntryVisibility",old,this._fileEntryVisibility);
                            // The notification target is optional. Without one, only
                            // VulcanOnPropertyChanged is raised.
                            if(PropertyChangeNotificationTarget != null)
                            {
                                PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("FileEntryVisibility"));
                            }
                        }
                    }
                }
            }
        }
        private BundleFileEntryBuildAction _buildAction;
        private bool _isBuildActionExplicitlySet=false;
        private int _countSetBuildAction;
        /// <summary>
        /// Property defined by the 'BuildAction' property of the schema type BundleFileEntry.
        /// Binding specifics:
        ///     Property name in XML : BuildAction
        ///     Property maps to an XML C# node: Attribute
        ///     Property role : Definition
        ///     Property cardinality: Zero or one
        ///     Default value: "Live"
        /// </summary>
        [AstXNameBinding("BuildAction", PropertyRole.Definition, SchemaType.Attribute, false)]
        public BundleFileEntryBuildAction BuildAction
        {
            get
            {
                return _buildAction;
            }
            set
            {
                // This follows the same guard, count, flag and notification rules as
                // FileEntryVisibility.
                if (VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || !IsAstNodeReadOnly)
                {
                    _countSetBuildAction++;

                    if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
                    {
                        if (this._buildAction != value)
                        {
                            this._isBuildActionExplicitlySet = true;
                        }
                        this._buildAction = value;
                    }
                    else
                    {
                        if (this._buildAction != value)
                        {
                            var old = this._buildAction;
                            this._buildAction = value;
                            this._isBuildActionExplicitlySet = true;
                            VulcanOnPropertyChanged("BuildAction",old,this._buildAction);
                            if(PropertyChangeNotificationTarget != null)
                            {
                                PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("BuildAction"));
                            }
                        }
                    }
                }
            }
        }
        private BundleFileEntry _inheritBuildActionFrom;
        /// <summary>
        /// Property defined by the 'InheritBuildActionFrom' property of the schema type BundleFileEntry.
        /// Binding specifics:
        ///     Property name in XML : IndirectBuildActionTarget
        ///     Property maps to an XML C# node: Attribute
        ///     Property role : Reference
        ///     Property cardinality: Zero or one
        ///     Default value: null
        /// </summary>
        [AstXNameBinding("IndirectBuildActionTarget", PropertyRole.Reference, SchemaType.Attribute, false)]
        public BundleFileEntry InheritBuildActionFrom
        {
            get
            {
                return _inheritBuildActionFrom;
            }
            set
            {
                // This reference property has no explicit-set flag or count. Whether its attribute
                // is written depends only on whether the value is null.
                if (VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || !IsAstNodeReadOnly)
                {
                    
                
                if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
                {
                    // changed must be computed before the field is overwritten. The old target is
                    // told to drop its back-reference and the new one to record it, so each
                    // target's set of referrers stays in step with this field.
                    var changed = this._inheritBuildActionFrom != value;
                    if (changed && this._inheritBuildActionFrom != null)
                    {
                        // The old target is unreferenced before the field changes, while it is
                        // still reachable through the field.
                        this._inheritBuildActionFrom.Unreference(this, "InheritBuildActionFrom");
                    }
                    this._inheritBuildActionFrom = value;
                    if (changed && this._inheritBuildActionFrom != null)
                    {
                        this._inheritBuildActionFrom.Reference(this, "InheritBuildActionFrom");
                    }
                }
                else
                {
                    if (this._inheritBuildActionFrom != value)
                    {
                        if (this._inheritBuildActionFrom != null)
                        {
                            this._inheritBuildActionFrom.Unreference(this, "InheritBuildActionFrom");
                        }
                        // old is taken after Unreference but before the assignment, so the change
                        // event carries the previous target.
                        var old = this._inheritBuildActionFrom;
                        this._inheritBuildActionFrom = value;
                        if (this._inheritBuildActionFrom != null)
                        {
                            this._inheritBuildActionFrom.Reference(this, "InheritBuildActionFrom");
                        }
                        VulcanOnPropertyChanged("InheritBuildActionFrom",old,this._inheritBuildActionFrom);
                        if(PropertyChangeNotificationTarget != null)
                        {
                            PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("InheritBuildActionFrom"));
                        }
                    }
                }
                }
            }
        }
        private bool _isBuildActionEditable;
        private bool _isIsBuildActionEditableExplicitlySet=false;
        private int _countSetIsBuildActionEditable;
        /// <summary>
        /// Property defined by the 'IsBuildActionEditable' property of the schema type BundleFileEntry.
        /// Binding specifics:
        ///     Property name in XML : IsBuildActionEditable
        ///     Property maps to an XML C# node: Attribute
        ///     Property role : Definition
        ///     Property cardinality: Zero or one
        ///     Default value: false
        /// </summary>
        [AstXNameBinding("IsBuildActionEditable", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool IsBuildActionEditable
        {
            get
            {
                return _isBuildActionEditable;
            }
            set
            {
                if (VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || !IsAstNodeReadOnly)
                {
                    _countSetIsBuildActionEditable++;

                    if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
                    {
                        if (this._isBuildActionEditable != value)
                        {
                            this._isIsBuildActionEditableExplicitlySet = true;
                        }
                        this._isBuildActionEditable = value;
                    }
                    else
                    {
                        if (this._isBuildActionEditable != value)
                        {
                            var old = this._isBuildActionEditable;
                            this._isBuildActionEditable = value;
                            this._isIsBuildActionEditableExplicitlySet = true;
                            VulcanOnPropertyChanged("IsBuildActionEditable",old,this._isBuildActionEditable);
                            if(PropertyChangeNotificationTarget != null)
                            {
                                PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("IsBuildActionEditable"));
                            }
                        }
                    }
                }
            }
        }
        private string _logicalDisplayFolder;
        private bool _isLogicalDisplayFolderExplicitlySet=false;
        private int _countSetLogicalDisplayFolder;
        /// <summary>
        /// Property defined by the 'LogicalDisplayFolder' property of the schema type BundleFileEntry.
        /// Binding specifics:
        ///     Property name in XML : LogicalDisplayFolder
        ///     Property maps to an XML C# node: Attribute
        ///     Property role : Definition
        ///     Property cardinality: Zero or one
        ///     Default value: null
        /// </summary>
        [AstXNameBinding("LogicalDisplayFolder", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string LogicalDisplayFolder
        {
            get
            {
                return _logicalDisplayFolder;
            }
            set
            {
                if (VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || !IsAstNodeReadOnly)
                {
                    _countSetLogicalDisplayFolder++;

                    if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
                    {
                        if (this._logicalDisplayFolder != value)
                        {
                            this._isLogicalDisplayFolderExplicitlySet = true;
                        }
                        this._logicalDisplayFolder = value;
                    }
                    else
                    {
                        if (this._logicalDisplayFolder != value)
                        {
                            var old = this._logicalDisplayFolder;
                            this._logicalDisplayFolder = value;
                            this._isLogicalDisplayFolderExplicitlySet = true;
                            VulcanOnPropertyChanged("LogicalDisplayFolder",old,this._logicalDisplayFolder);
                            if(PropertyChangeNotificationTarget != null)
                            {
                                PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("LogicalDisplayFolder"));
                            }
                        }
                    }
                }
            }
        }
        private bool _isExecutable;
        private bool _isIsExecutableExplicitlySet=false;
        private int _countSetIsExecutable;
        /// <summary>
        /// Property defined by the 'IsExecutable' property of the schema type BundleFileEntry.
        /// Binding specifics:
        ///     Property name in XML : IsExecutable
        ///     Property maps to an XML C# node: Attribute
        ///     Property role : Definition
        ///     Property cardinality: Zero or one
        ///     Default value: false
        /// </summary>
        [AstXNameBinding("IsExecutable", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool IsExecutable
        {
            get
            {
                return _isExecutable;
            }
            set
            {
                if (VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || !IsAstNodeReadOnly)
                {
                    _countSetIsExecutable++;

                    if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
                    {
                        if (this._isExecutable != value)
                        {
                            this._isIsExecutableExplicitlySet = true;
                        }
                        this._isExecutable = value;
                    }
                    else
                    {
                        if (this._isExecutable != value)
                        {
                            var old = this._isExecutable;
                            this._isExecutable = value;
                            this._isIsExecutableExplicitlySet = true;
                            VulcanOnPropertyChanged("IsExecutable",old,this._isExecutable);
                            if(PropertyChangeNotificationTarget != null)
                            {
                                PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("IsExecutable"));
                            }
                        }
                    }
                }
            }
        }
        private string _executableOutputFileBaseName;
        private bool _isExecutableOutputFileBaseNameExplicitlySet=false;
        private int _countSetExecutableOutputFileBaseName;
        /// <summary>
        /// Property defined by the 'ExecutableOutputFileBaseName' property of the schema type BundleFileEntry.
        /// Binding specifics:
        ///     Property name in XML : ExecutableOutputFileBaseName
        ///     Property maps to an XML C# node: Attribute
        ///     Property role : Definition
        ///     Property cardinality: Zero or one
        ///     Default value: null
        /// </summary>
        [AstXNameBinding("ExecutableOutputFileBaseName", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string ExecutableOutputFileBaseName
        {
            get
            {
                return _executableOutputFileBaseName;
            }
            set
            {
                if (VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || !IsAstNodeReadOnly)
                {
                    _countSetExecutableOutputFileBaseName++;

                    if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
                    {
                        if (this._executableOutputFileBaseName != value)
                        {
                            this._isExecutableOutputFileBaseNameExplicitlySet = true;
                        }
                        this._executableOutputFileBaseName = value;
                    }
                    else
                    {
                        if (this._executableOutputFileBaseName != value)
                        {
                            var old = this._executableOutputFileBaseName;
                            this._executableOutputFileBaseName = value;
                            this._isExecutableOutputFileBaseNameExplicitlySet = true;
                            VulcanOnPropertyChanged("ExecutableOutputFileBaseName",old,this._executableOutputFileBaseName);
                            if(PropertyChangeNotificationTarget != null)
                            {
                                PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("ExecutableOutputFileBaseName"));
                            }
                        }
                    }
                }
            }
        }
        private string _executableOutputFileExtension;
        private bool _isExecutableOutputFileExtensionExplicitlySet=false;
        private int _countSetExecutableOutputFileExtension;
        /// <summary>
        /// Property defined by the 'ExecutableOutputFileExtension' property of the schema type BundleFileEntry.
        /// Binding specifics:
        ///     Property name in XML : ExecutableOutputFileExtension
        ///     Property maps to an XML C# node: Attribute
        ///     Property role : Definition
        ///     Property cardinality: Zero or one
        ///     Default value: null
        /// </summary>
        [AstXNameBinding("ExecutableOutputFileExtension", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string ExecutableOutputFileExtension
        {
            get
            {
                return _executableOutputFileExtension;
            }
            set
            {
                if (VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || !IsAstNodeReadOnly)
                {
                    _countSetExecutableOutputFileExtension++;

                    if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
                    {
                        if (this._executableOutputFileExtension != value)
                        {
                            this._isExecutableOutputFileExtensionExplicitlySet = true;
                        }
                        this._executableOutputFileExtension = value;
                    }
                    else
                    {
                        if (this._executableOutputFileExtension != value)
                        {
                            var old = this._executableOutputFileExtension;
                            this._executableOutputFileExtension = value;
                            this._isExecutableOutputFileExtensionExplicitlySet = true;
                            VulcanOnPropertyChanged("ExecutableOutputFileExtension",old,this._executableOutputFileExtension);
                            if(PropertyChangeNotificationTarget != null)
                            {
                                PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("ExecutableOutputFileExtension"));
                            }
                        }
                    }
                }
            }
        }



        /// <summary>
        /// Values come back boxed. Enum and bool properties never return null, and any name not
        /// listed here is passed to the base.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            if (propertyName == "FileEntryVisibility")
            {
                return this.FileEntryVisibility;
            }
            if (propertyName == "BuildAction")
            {
                return this.BuildAction;
            }
            if (propertyName == "InheritBuildActionFrom")
            {
                return this.InheritBuildActionFrom;
            }
            if (propertyName == "IsBuildActionEditable")
            {
                return this.IsBuildActionEditable;
            }
            if (propertyName == "LogicalDisplayFolder")
            {
                return this.LogicalDisplayFolder;
            }
            if (propertyName == "IsExecutable")
            {
                return this.IsExecutable;
            }
            if (propertyName == "ExecutableOutputFileBaseName")
            {
                return this.ExecutableOutputFileBaseName;
            }
            if (propertyName == "ExecutableOutputFileExtension")
            {
                return this.ExecutableOutputFileExtension;
            }
            return base.GetPropertyValue(propertyName);
        }
        #endregion
        #region Methods ////////////////////////////////////////////////////////
        //////////////////////////////////////////////////////////////////////////

        /// <summary>
        /// This method is invoked by the framework to initialize the state of this item.
        /// </summary>
        /// <param name="frameworkItem">The item that should be used as the base for copying values from.</param>
        /// <param name="unboundReferences">A list of bound references that need to be processed later.</param>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void CopyFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences)
        {
            // Values go through the public setters. A read-only target therefore ignores them, and
            // only values that differ from the target's current ones raise events and set explicit
            // flags. A source that is not a BundleFileEntry contributes only what the base copies.
            base.CopyFrom(frameworkItem, unboundReferences);
            var castedItem = frameworkItem as BundleFileEntry;

            if (castedItem != null)
            {
                FileEntryVisibility = castedItem.FileEntryVisibility;
                BuildAction = castedItem.BuildAction;
                // The same referenced entry is shared, not remapped. DuplicateInto is the path
                // that redirects references into a duplicated tree.
                InheritBuildActionFrom = castedItem.InheritBuildActionFrom;
                IsBuildActionEditable = castedItem.IsBuildActionEditable;
                LogicalDisplayFolder = castedItem.LogicalDisplayFolder;
                IsExecutable = castedItem.IsExecutable;
                ExecutableOutputFileBaseName = castedItem.ExecutableOutputFileBaseName;
                ExecutableOutputFileExtension = castedItem.ExecutableOutputFileExtension;
            }
        }

        /// <summary>
        /// This method is invoked by the framework to merge the state of this item with another one that has already been bound.
        /// </summary>
        /// <param name="frameworkItem">The item that should be used as the base for copying values from.</param>
        /// <param name="unboundReferences">A list of bound references that need to be processed later.</param>
        /// <param name="mergeBoundXObjects">If True XObjects will be merged, otherwise the existing XObjects will be cleared.</param>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            // These are the pending references queued for the source item, used below to decide
            // whether a null InheritBuildActionFrom on the source may clear this item's value.
            var bindingItems = unboundReferences[frameworkItem];

            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            var castedItem = frameworkItem as BundleFileEntry;

            if (castedItem != null)
            {
                // With no mapped element, only the values are merged. Otherwise each attribute
                // that exists is re-annotated to point at this item before its value is assigned.
                var xElement = this.XmlMapping.GetXObject() as XElement;
                var xObjectName = XName.Get("FileEntryVisibility");

                if(xElement != null)
                {
                    var foundXObject = xElement.Attribute(xObjectName);

                    if (foundXObject != null)
                    {
                        // Every framework-item annotation is removed first, so the attribute ends
                        // up with this item as its only owner.
                        foundXObject.RemoveAnnotations<IFrameworkItem>();
                        foundXObject.AddAnnotation(this);
                    }
                }

                FileEntryVisibility = castedItem.FileEntryVisibility;
                xObjectName = XName.Get("BuildAction");

                if(xElement != null)
                {
                    var foundXObject = xElement.Attribute(xObjectName);

                    if (foundXObject != null)
                    {
                        foundXObject.RemoveAnnotations<IFrameworkItem>();
                        foundXObject.AddAnnotation(this);
                    }
                }

                BuildAction = castedItem.BuildAction;

                if (castedItem.InheritBuildActionFrom == null)
                {
                    // A null reference on the source item does not always mean there is no
                    // reference. If a binding for InheritBuildActionFrom is still queued for the
                    // source, this item's current value is kept. It is cleared only when nothing
                    // is pending.
                    if (!bindingItems.Any(item => item.PropertyName == "InheritBuildActionFrom"))
                    {
                        InheritBuildActionFrom = null;
                    }
                }
                else
                {
                    InheritBuildActionFrom = castedItem.InheritBuildActionFrom;
                }
                xObjectName = XName.Get("IsBuildActionEditable");

                if(xElement != null)
                {
                    var foundXObject = xElement.Attribute(xObjectName);

                    if (foundXObject != null)
                    {
                        foundXObject.RemoveAnnotations<IFrameworkItem>();
                        foundXObject.AddAnnotation(this);
                    }
                }

                IsBuildActionEditable = castedItem.IsBuildActionEditable;
                xObjectName = XName.Get("LogicalDisplayFolder");

                if(xElement != null)
                {
                    var foundXObject = xElement.Attribute(xObjectName);

                    if (foundXObject != null)
                    {
                        foundXObject.RemoveAnnotations<IFrameworkItem>();
                        foundXObject.AddAnnotation(this);
                    }
                }

                LogicalDisplayFolder = castedItem.LogicalDisplayFolder;
                xObjectName = XName.Get("IsExecutable");

                if(xElement != null)
                {
                    var foundXObject = xElement.Attribute(xObjectName);

                    if (foundXObject != null)
                    {
                        foundXObject.RemoveAnnotations<IFrameworkItem>();
                        foundXObject.AddAnnotation(this);
                    }
                }

                IsExecutable = castedItem.IsExecutable;
                xObjectName = XName.Get("ExecutableOutputFileBaseName");

                if(xElement != null)
                {
                    var foundXObject = xElement.Attribute(xObjectName);

                    if (foundXObject != null)
                    {
                        foundXObject.RemoveAnnotations<IFrameworkItem>();
                        foundXObject.AddAnnotation(this);
                    }
                }

                ExecutableOutputFileBaseName = castedItem.ExecutableOutputFileBaseName;
                xObjectName = XName.Get("ExecutableOutputFileExtension");

                if(xElement != null)
                {
                    var foundXObject = xElement.Attribute(xObjectName);

                    if (foundXObject != null)
                    {
                        foundXObject.RemoveAnnotations<IFrameworkItem>();
                        foundXObject.AddAnnotation(this);
                    }
                }

                ExecutableOutputFileExtension = castedItem.ExecutableOutputFileExtension;
            }
        }
        /// <summary>
        /// This method is used by the framework when dynamically emitting XML to an Xml DOM from the current object. This method will emit
        /// all XML needed to reproduce all values that were set on this object.
        /// </summary>
        /// <param name="action">Further details that were known when the framework thought it was time to emit XML.</param>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForAction(AstEnginePropertyAction action)
        {
            // Nothing is emitted until the XML mapping is complete. The base handles its own
            // properties before these are checked.
            if (!XmlMapping.IsMappingComplete)
            {
                return;
            }
            base.EmitXmlForAction(action);

            // The property names are distinct, so at most one of these branches runs. A name owned
            // by the base falls through all of them.
            if (action.PropertyName == "FileEntryVisibility")
            {
                FileEntryVisibility_EmitSingletonXml();
            }
            if (action.PropertyName == "BuildAction")
            {
                BuildAction_EmitSingletonXml();
            }
            if (action.PropertyName == "InheritBuildActionFrom")
            {
                InheritBuildActionFrom_EmitSingletonXml();
            }
            if (action.PropertyName == "IsBuildActionEditable")
            {
                IsBuildActionEditable_EmitSingletonXml();
            }
            if (action.PropertyName == "LogicalDisplayFolder")
            {
                LogicalDisplayFolder_EmitSingletonXml();
            }
            if (action.PropertyName == "IsExecutable")
            {
                IsExecutable_EmitSingletonXml();
            }
            if (action.PropertyName == "ExecutableOutputFileBaseName")
            {
                ExecutableOutputFileBaseName_EmitSingletonXml();
            }
            if (action.PropertyName == "ExecutableOutputFileExtension")
            {
                ExecutableOutputFileExtension_EmitSingletonXml();
            }
        }

        /// <summary>
        /// Outputs Xml from another framework property of this item.
        /// </summary>
        /// <param name="propertyName">The name of the propery that we want to emit Xml for.</param>
        /// <param name="index">The member at the specified index, if it is a collection, we use -1 for the entire collection.</param>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            // index is only passed to the base; every property here is a singleton.
            if (!this.XmlMapping.IsMappingComplete)
            {
                return ;
            }
            base.EmitXmlForProperty(propertyName, index);
        
            if (propertyName == "FileEntryVisibility")
            {
                FileEntryVisibility_EmitSingletonXml();
            }
            if (propertyName == "BuildAction")
            {
                BuildAction_EmitSingletonXml();
            }
            if (propertyName == "InheritBuildActionFrom")
            {
                InheritBuildActionFrom_EmitSingletonXml();
            }
            if (propertyName == "IsBuildActionEditable")
            {
                IsBuildActionEditable_EmitSingletonXml();
            }
            if (propertyName == "LogicalDisplayFolder")
            {
                LogicalDisplayFolder_EmitSingletonXml();
            }
            if (propertyName == "IsExecutable")
            {
                IsExecutable_EmitSingletonXml();
            }
            if (propertyName == "ExecutableOutputFileBaseName")
            {
                ExecutableOutputFileBaseName_EmitSingletonXml();
            }
            if (propertyName == "ExecutableOutputFileExtension")
            {
                ExecutableOutputFileExtension_EmitSingletonXml();
            }
        }            
	    private void FileEntryVisibility_EmitSingletonXml()
		{
		    var xElement = XmlMapping.GetXObject() as XElement;
		    if(xElement != null)
		    {
		        var xObjectName = XName.Get("FileEntryVisibility");
			    
                // The enum and bool emitters only ever set the attribute and never remove it. They
                // write nothing until the setter has seen a real change.
                if (_isFileEntryVisibilityExplicitlySet)
                {
                    xElement.SetAttributeValue(xObjectName, FileEntryVisibility.ToString());
                }
			}  			
		}

	    private void BuildAction_EmitSingletonXml()
		{
		    var xElement = XmlMapping.GetXObject() as XElement;
		    if(xElement != null)
		    {
		        var xObjectName = XName.Get("BuildAction");
			    
                if (_isBuildActionExplicitlySet)
                {
                    xElement.SetAttributeValue(xObjectName, BuildAction.ToString());
                }
			}  			
		}

	    private void InheritBuildActionFrom_EmitSingletonXml()
		{
		    var xElement = XmlMapping.GetXObject() as XElement;
		    if(xElement != null)
		    {
                // The reference attribute follows the value alone. Null removes it; anything else
                // writes the target's ScopedName, which is the path BindReference later searches
                // for.
                if (InheritBuildActionFrom == null)
                {
                    var attribute = xElement.Attribute(XName.Get("IndirectBuildActionTarget"));
                    if (attribute != null)
                    {
                        attribute.Remove();
                    }
                }
                else
                {
                    var xObjectName = XName.Get("IndirectBuildActionTarget");
			        
                    xElement.SetAttributeValue(xObjectName, InheritBuildActionFrom == null ? string.Empty : InheritBuildActionFrom.ScopedName);
                }
			}  			
		}

	    private void IsBuildActionEditable_EmitSingletonXml()
		{
		    var xElement = XmlMapping.GetXObject() as XElement;
		    if(xElement != null)
		    {
		        var xObjectName = XName.Get("IsBuildActionEditable");
			    
                if (_isIsBuildActionEditableExplicitlySet)
                {
                    // Booleans are written as lowercase true or false, a form that bool.TryParse
                    // in ParseAttribute reads back.
                    xElement.SetAttributeValue(xObjectName, IsBuildActionEditable.ToString().ToLowerInvariant());
                }
			}  			
		}

	    private void LogicalDisplayFolder_EmitSingletonXml()
		{
		    var xElement = XmlMapping.GetXObject() as XElement;
		    if(xElement != null)
		    {
                // For string properties, null removes the attribute outright, while a non-null
                // value is written only after an explicit change. An empty string is not null, so
                // it is written as an empty attribute rather than removed.
                if (LogicalDisplayFolder == null)
                {
                    var attribute = xElement.Attribute(XName.Get("LogicalDisplayFolder"));
                    if (attribute != null)
                    {
                        attribute.Remove();
                    }
                }
                else
                {
                    var xObjectName = XName.Get("LogicalDisplayFolder");
			        
                    if (_isLogicalDisplayFolderExplicitlySet)
                    {
                        xElement.SetAttributeValue(xObjectName, LogicalDisplayFolder == null ? string.Empty : LogicalDisplayFolder.ToString());
                    }
                }
			}  			
		}

	    private void IsExecutable_EmitSingletonXml()
		{
		    var xElement = XmlMapping.GetXObject() as XElement;
		    if(xElement != null)
		    {
		        var xObjectName = XName.Get("IsExecutable");
			    
                if (_isIsExecutableExplicitlySet)
                {
                    xElement.SetAttributeValue(xObjectName, IsExecutable.ToString().ToLowerInvariant());
                }
			}  			
		}

	    private void ExecutableOutputFileBaseName_EmitSingletonXml()
		{
		    var xElement = XmlMapping.GetXObject() as XElement;
		    if(xElement != null)
		    {
                if (ExecutableOutputFileBaseName == null)
                {
                    var attribute = xElement.Attribute(XName.Get("ExecutableOutputFileBaseName"));
                    if (attribute != null)
                    {
                        attribute.Remove();
                    }
                }
                else
                {
                    var xObjectName = XName.Get("ExecutableOutputFileBaseName");
			        
                    if (_isExecutableOutputFileBaseNameExplicitlySet)
                    {
                        xElement.SetAttributeValue(xObjectName, ExecutableOutputFileBaseName == null ? string.Empty : ExecutableOutputFileBaseName.ToString());
                    }
                }
			}  			
		}

	    private void ExecutableOutputFileExtension_EmitSingletonXml()
		{
		    var xElement = XmlMapping.GetXObject() as XElement;
		    if(xElement != null)
		    {
                if (ExecutableOutputFileExtension == null)
                {
                    var attribute = xElement.Attribute(XName.Get("ExecutableOutputFileExtension"));
                    if (attribute != null)
                    {
                        attribute.Remove();
                    }
                }
                else
                {
                    var xObjectName = XName.Get("ExecutableOutputFileExtension");
			        
                    if (_isExecutableOutputFileExtensionExplicitlySet)
                    {
                        xElement.SetAttributeValue(xObjectName, ExecutableOutputFileExtension == null ? string.Empty : ExecutableOutputFileExtension.ToString());
                    }
                }
			}  			
		}


        private void InitializeAstNode()
        {
            // The fields are assigned directly, bypassing the setters, so the explicit-set flags
            // and counts stay at zero and no events fire during construction. The enum fields keep
            // their zero values, Public and Live.
            _isBuildActionEditable = false;
            _isExecutable = false;
        }
        private bool _isInBrokenLiveBimlScript;
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override bool IsInBrokenLiveBimlScript
        {
            get
            {
                return _isInBrokenLiveBimlScript;
            }
            set
            {
                // Unlike the schema properties, this setter is not gated by the read-only check,
                // and it has no explicit-set flag.
                if (_isInBrokenLiveBimlScript != value)
                {
                    var old = this._isInBrokenLiveBimlScript;
                    this._isInBrokenLiveBimlScript = value;
                    VulcanOnPropertyChanged("IsInBrokenLiveBimlScript",old,this._isInBrokenLiveBimlScript);
                    if (PropertyChangeNotificationTarget != null)
                    {
                        // The notification target is told that TemplateIcon16 changed, not this
                        // property, while VulcanOnPropertyChanged still receives this property's
                        // own name.
                        PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("TemplateIcon16"));
                    }
                }
            }
        }

        /// <summary>
        /// This returns the schema/Xml element name, depending on the trie the item can have different names and this allows for easy remaping.
        /// </summary>
        /// <returns></returns>
        public override string GetSchemaLocalName()
        {
            // A null PropertyName, as on an item not yet placed under a parent property, also maps
            // to File. Any other owning property defers to the base.
            if (this.XmlMapping.PropertyName == "Files" || this.XmlMapping.PropertyName == null)
            {
                return "File";
            }
            return base.GetSchemaLocalName();
        }
        /// <summary>
        /// Gets the binding boundaries related to this item and is part of the binding scope extension point.
        /// </summary>
        /// <returns>The relevant scope boundaries related to this item.</returns>
        public override IEnumerable<IScopeBoundary> BindingScopeBoundaries()
        {
            // Each call returns a new list holding only this item's ScopeBoundary.
            return new List<IScopeBoundary>() { ScopeBoundary };
        }

        /// <summary>
        /// This method will create a copy of the current framework using the existing parent.
        /// </summary>
        /// <returns>A duplicated item of same type with the existing parent</returns>
        public override IFrameworkItem Duplicate()
        {
            return Duplicate(ParentItem);
        }

        /// <summary>
        /// This method will create a copy of the current framework item with existing parent but by body references to original item tree.
        /// </summary>
        /// <param name="duplicateMapping">Current duplication context</param>
        /// <returns></returns>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem Duplicate(Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            return Duplicate(ParentItem, duplicateMapping);
        }

        /// <summary>
        /// This method will create a copy of the item and connect it to the provided parent, using default references as is.
        /// </summary>
        /// <param name="parentItem">The parent where the duplicated item should reside in.</param>
        /// <returns>The duplicated item.</returns>
        public override IFrameworkItem Duplicate(IFrameworkItem parentItem)
        {
            // This starts from an empty mapping, so only items added to it during this duplication
            // are redirected.
            return Duplicate(parentItem, new Dictionary<IFrameworkItem, IFrameworkItem>());
        }

        /// <summary>
        /// This method will create a copy of the item and connect it to the provided parent, also mapping references.
        /// </summary>
        /// <param name="parentItem">The parent where the duplicated item should reside in.</param>
        /// <param name="duplicateMapping">The mapping that matches references to objects in their original location to new ones in the duplicated area.</param>
        /// <returns>The duplicated item.</returns>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem Duplicate(IFrameworkItem parentItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            // GetSourceToDuplicateDefinitionMappings fills duplicateMapping, which must then hold
            // an entry for this item. The dictionary indexer below throws KeyNotFoundException if
            // it does not.
            SymbolTable.GetSourceToDuplicateDefinitionMappings(this, parentItem, duplicateMapping);
            DuplicateInto(duplicateMapping[this], duplicateMapping);
            return duplicateMapping[this];
        }

        /// <summary>
        /// This method will duplicate the item into the provided target item, this is called internally as the duplication occurs. Use the
        /// Duplicate() methods directly instead.
        /// </summary>
        /// <param name="targetItem">The new location generated for the duplicated item.</param>
        /// <param name="duplicateMapping">The contextual lookup for mapping instances in the original item's heirarchy to the corresponding one
        /// in the new heirarchy.</param>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            base.DuplicateInto(targetItem, duplicateMapping);
            // targetItem must be a BundleFileEntry or a subclass; null or any other type raises
            // ArgumentException.
            if (targetItem == null || !typeof(BundleFileEntry).IsAssignableFrom(targetItem.GetType()))
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }
            var item = (BundleFileEntry) targetItem;
            item.FileEntryVisibility = FileEntryVisibility;
            item.BuildAction = BuildAction;

            // When the referenced entry was itself copied in this duplication, the copy points at
            // that copy. Otherwise it keeps pointing at the original. Example: duplicating a root
            // that holds A and B, where B inherits from A, gives B' inheriting from A'.
            // Duplicating B alone gives B' inheriting from the original A.
            if (this.InheritBuildActionFrom == null)
            {
                item.InheritBuildActionFrom = null;
            }
            else if (duplicateMapping.ContainsKey(this.InheritBuildActionFrom))
            {
                // The mapped copy must itself be a BundleFileEntry, or this cast throws
                // InvalidCastException.
                item.InheritBuildActionFrom = (BundleFileEntry) duplicateMapping[this.InheritBuildActionFrom];
            }
            else
            {
                item.InheritBuildActionFrom = this.InheritBuildActionFrom;
            }
            item.IsBuildActionEditable = IsBuildActionEditable;
            item.LogicalDisplayFolder = LogicalDisplayFolder;
            item.IsExecutable = IsExecutable;
            item.ExecutableOutputFileBaseName = ExecutableOutputFileBaseName;
            item.ExecutableOutputFileExtension = ExecutableOutputFileExtension;
        }

        /// <summary>
        /// This method will duplicate the item and connect it to the provided parent. The new object is partially empty and the
        /// PreDuplicateInto/PostDuplicateInto mechanism should be used when needed to ensure all correct values are set.
        /// </summary>
        /// <param name="parentItem">The new parent of the duplicated item.</param>
        /// <returns>The duplicated item.</returns>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            // The husk keeps only the XML property and element names, so GetSchemaLocalName
            // resolves the same way for the copy. Every other value stays at its constructor
            // default until DuplicateInto fills it.
            return new BundleFileEntry(parentItem) { XmlMapping = {PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName} };
        }


        /// <summary>
        /// This is an extension point to expose the ability to generate JSON based output from the pipeline model.
        /// </summary>
        /// <param name="builder">The SpringString builder representing the output that will be returned.</param>
        /// <param name="overrideProperties">A list of properties that should be output rather than the stored values.</param>
        /// <param name="includeLeadingComma">True if the object should lead with a comma in the json.</param>
        /// <param name="includeGuid">True if the object should return the object's Guid as the id property.</param>
        /// <param name="includeScopedName">True if the object should return the object's ScopedName in the json.</param>
        /// <param name="camelCaseNames">True if the object's properties should be formatted with camel case rather than pascal.</param>
        /// <param name="includeObjectType">True if the object should return its typeName as part of the generated json.</param>
        /// <param name="includeDefaultValues">True if the object should return default values in the json.</param>
        /// <param name="includeNullValues">True if the object should return an empty value for null properties.</param>
        /// <param name="includeEmptyCollections">True if the object should return an empty collection as part of the json.</param>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            // JSON omission is also decided by value. Public and Live are skipped unless
            // includeDefaultValues is true, even when they were assigned deliberately.
            if (FileEntryVisibility != default(BundleFileEntryVisibility) || includeDefaultValues)
            {
                builder.AppendFormat("{0}\"{1}\": {2}", includeLeadingComma ? "," : string.Empty, camelCaseNames ? "fileEntryVisibility" : "FileEntryVisibility", "\"" + JsonExtensions.JsonEscape(FileEntryVisibility.ToString()) + "\"");
                // includeLeadingComma is passed by reference and set after every property written,
                // so both the next property and the caller know a separator is needed. Example: if
                // the base wrote nothing and BuildAction is Frozen, this appends "BuildAction":
                // "Frozen" with no comma, and the next property starts with one.
                includeLeadingComma = true;
            }

            if (BuildAction != default(BundleFileEntryBuildAction) || includeDefaultValues)
            {
                builder.AppendFormat("{0}\"{1}\": {2}", includeLeadingComma ? "," : string.Empty, camelCaseNames ? "buildAction" : "BuildAction", "\"" + JsonExtensions.JsonEscape(BuildAction.ToString()) + "\"");
                includeLeadingComma = true;
            }

            if (InheritBuildActionFrom == null)
            {
                if (includeNullValues)
                {
                    // With includeNullValues an unset reference is written as JSON null; otherwise
                    // it is left out.
                    builder.AppendFormat("{0}\"{1}\": null", includeLeadingComma ? "," : string.Empty, camelCaseNames ? "inheritBuildActionFrom" : "InheritBuildActionFrom");
                    includeLeadingComma = true;
                }
            }
            else
            {
                // In JSON the reference is written as the target's Guid, while the XML forms use
                // its ScopedName.
                builder.AppendFormat("{0}\"{1}\": \"{2}\"", includeLeadingComma ? "," : string.Empty, camelCaseNames ? "inheritBuildActionFrom" : "InheritBuildActionFrom", InheritBuildActionFrom.Guid);
                includeLeadingComma = true;
            }

            if (IsBuildActionEditable != default(bool) || includeDefaultValues)
            {
                // Booleans are written as bare JSON literals, true or false, without quotes.
                builder.AppendFormat("{0}\"{1}\": {2}", includeLeadingComma ? "," : string.Empty, camelCaseNames ? "isBuildActionEditable" : "IsBuildActionEditable", IsBuildActionEditable.ToString().ToLowerInvariant());
                includeLeadingComma = true;
            }
            // Strings are skipped when null unless includeNullValues is true, in which case a JSON
            // null is written. Non-null values are escaped and quoted.
            if (LogicalDisplayFolder != null || includeNullValues)
            {
                builder.AppendFormat("{0}\"{1}\": {2}", includeLeadingComma ? "," : string.Empty, camelCaseNames ? "logicalDisplayFolder" : "LogicalDisplayFolder", LogicalDisplayFolder == null ? "null" : "\"" + JsonExtensions.JsonEscape(LogicalDisplayFolder.ToString()) + "\"");
                includeLeadingComma = true;
            }

            if (IsExecutable != default(bool) || includeDefaultValues)
            {
                builder.AppendFormat("{0}\"{1}\": {2}", includeLeadingComma ? "," : string.Empty, camelCaseNames ? "isExecutable" : "IsExecutable", IsExecutable.ToString().ToLowerInvariant());
                includeLeadingComma = true;
            }
            if (ExecutableOutputFileBaseName != null || includeNullValues)
            {
                builder.AppendFormat("{0}\"{1}\": {2}", includeLeadingComma ? "," : string.Empty, camelCaseNames ? "executableOutputFileBaseName" : "ExecutableOutputFileBaseName", ExecutableOutputFileBaseName == null ? "null" : "\"" + JsonExtensions.JsonEscape(ExecutableOutputFileBaseName.ToString()) + "\"");
                includeLeadingComma = true;
            }
            if (ExecutableOutputFileExtension != null || includeNullValues)
            {
                builder.AppendFormat("{0}\"{1}\": {2}", includeLeadingComma ? "," : string.Empty, camelCaseNames ? "executableOutputFileExtension" : "ExecutableOutputFileExtension", ExecutableOutputFileExtension == null ? "null" : "\"" + JsonExtensions.JsonEscape(ExecutableOutputFileExtension.ToString()) + "\"");
                includeLeadingComma = true;
            }
        }
        /// <summary>
        /// This method is used when Xml is re-bound to the object model. Parent item is set to the captured parent item based on proper parsing
        /// contexts and the possible parents reported by this item. This returns a PropertyInfo object that is used by the framework to rehydrate the
        /// model with Xml.
        /// </summary>
        /// <param name="input">The remaining xml parse path after descending the framework item tree structure.</param>
        /// <returns>The Property relevant to the Xml being parsed.</returns>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static ICustomAttributeProvider GetReflectionInfoFromXmlParsePath(string input)
        {
            // Only single-segment paths are matched here. Anything containing a slash, or any name
            // not listed, goes to NamedBundleItem.
            if (input.IndexOf("/", StringComparison.Ordinal) < 0)
            {
                if (input == "FileEntryVisibility")
                {
                    return typeof (BundleFileEntry).GetProperty("FileEntryVisibility");
                }
                if (input == "BuildAction")
                {
                    return typeof (BundleFileEntry).GetProperty("BuildAction");
                }
                // This is the one attribute whose XML name differs from its property name.
                if (input == "IndirectBuildActionTarget")
                {
                    return typeof (BundleFileEntry).GetProperty("InheritBuildActionFrom");
                }
                if (input == "IsBuildActionEditable")
                {
                    return typeof (BundleFileEntry).GetProperty("IsBuildActionEditable");
                }
                if (input == "LogicalDisplayFolder")
                {
                    return typeof (BundleFileEntry).GetProperty("LogicalDisplayFolder");
                }
                if (input == "IsExecutable")
                {
                    return typeof (BundleFileEntry).GetProperty("IsExecutable");
                }
                if (input == "ExecutableOutputFileBaseName")
                {
                    return typeof (BundleFileEntry).GetProperty("ExecutableOutputFileBaseName");
                }
                if (input == "ExecutableOutputFileExtension")
                {
                    return typeof (BundleFileEntry).GetProperty("ExecutableOutputFileExtension");
                }
            }

            return NamedBundleItem.GetReflectionInfoFromXmlParsePath(input);
        }



        /// <summary>
        /// This method is used to provide information to the Xml parsing/rehydration methodology to determine cardinality of the current item.
        /// The cardinality of Xml parent is the inverse relationship to the possible parent properties we expose here.
        /// </summary>
        /// <returns>
        /// An IEnumerable that contains all of the possible parent properties that should be used as part of Xml parsing/rehydration.
        /// </returns>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static IEnumerable<PropertyInfo> GetPotentialParentProperties()
        {
            // BundleRoot.Files is the only parent property, which matches the Files case in
            // GetSchemaLocalName.
            return new List<PropertyInfo>() { typeof(BundleRoot).GetProperty("Files") };
        }
        /// <summary>
        /// Checks to see if the current instance of the FrameworkItem contains the same value as another instance of FrameworkItem.
        /// </summary>
        /// <param name="value">The object in which to compare against the current instance of the FrameworkItem</param>
        /// <returns></returns>
        public override bool StructureEquals(object value)
        {
            // Any value that is not a BundleFileEntry, including null, is unequal.
            var item = value as BundleFileEntry;
            if (item == null)
            {
                return false;
            }
            return StructureEquals(item);
        }

        private bool StructureEquals(BundleFileEntry value)
        {
            // The base comparison runs first, so any difference in inherited state returns false
            // before these properties are checked.
            if (!base.StructureEquals(value))
            {
                return false;
            }
            if (this.FileEntryVisibility != value.FileEntryVisibility)
            {
                return false;
            }
            if (this.BuildAction != value.BuildAction)
            {
                return false;
            }
            if (this.InheritBuildActionFrom != value.InheritBuildActionFrom)
            {
                return false;
            }
            if (this.IsBuildActionEditable != value.IsBuildActionEditable)
            {
                return false;
            }
            // String inequality here is ordinal and case-sensitive, so Tools and tools count as
            // different folders.
            if (this.LogicalDisplayFolder != value.LogicalDisplayFolder)
            {
                return false;
            }
            if (this.IsExecutable != value.IsExecutable)
            {
                return false;
            }
            if (this.ExecutableOutputFileBaseName != value.ExecutableOutputFileBaseName)
            {
                return false;
            }
            if (this.ExecutableOutputFileExtension != value.ExecutableOutputFileExtension)
            {
                return false;
            }

            return true;
        }
        #endregion
        #region Properties /////////////////////////////////////////////////////
        //////////////////////////////////////////////////////////////////////////

        /// <summary>
        /// Returns the static type of this item.
        /// </summary>
        public static string FriendlyTypeNameStatic
        {
            get
            {
                return "BundleFileEntry";
            }
        }

        /// <summary>
        /// Returns the object type of this item.
        /// </summary>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override string FriendlyTypeName
        {
            get { return FriendlyTypeNameStatic; }
        }
        #endregion
        #region Methods ////////////////////////////////////////////////////////
        //////////////////////////////////////////////////////////////////////////

        /// <summary>
        /// This returns all of the potential references based on property name, index and value as well as the list of items having these references.
        /// </summary>
        /// <returns>A collection of items with the references that we need to check in order to continue walking the defined model.</returns>
        public override IEnumerable<Ixvatro.Utility.Tuples.Tuple<IFrameworkItem, string, IReferenceableItem>> GetAllItemsReferencedByDefinedSuccessors()
        {
            var allReferencedByThis = new List<Ixvatro.Utility.Tuples.Tuple<IFrameworkItem, string, IReferenceableItem>>();
            
            allReferencedByThis.AddRange(base.GetAllItemsReferencedByDefinedSuccessors());

            // The reference is listed only while it is set, as a triple of this item, the property
            // name and the target.
            if (this.InheritBuildActionFrom != null)
            {
                allReferencedByThis.Add(new Ixvatro.Utility.Tuples.Tuple<IFrameworkItem, string, IReferenceableItem>(this, "InheritBuildActionFrom", InheritBuildActionFrom));
            }
            return allReferencedByThis;
        }
        /// <summary>
        /// This method is invoked by the framework to re-hydrate each attribute.
        /// </summary>
        /// <param name="attribute">The source attribute from the original Xml that is used to rehydrate this item.</param>
        /// <param name="context">The parsing context of the current Xml node (for instance we can't tell any difference between an attribute and
        /// simple child node without this information)</param>
        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            // Each recognised attribute returns once handled, so base.ParseAttribute only sees
            // names this class does not own.
            if (attribute.Name == (XName)"BuildAction")
            {
                try
                {
                    // Enum.Parse ignores case and also accepts numeric text, so "frozen" and "1"
                    // both read as Frozen. A value that fails to parse is swallowed and the
                    // property keeps its previous value. The attribute is still annotated as owned
                    // by this item.
                    var temp = (BundleFileEntryBuildAction)(Enum.Parse(typeof(BundleFileEntryBuildAction), attribute.Value, true));
                    BuildAction = temp;
                }
                catch (Exception)
                {
                    // do nothing, leave the prop alone
                }
                // Each handled value attribute gets two annotations, this item and the property
                // name, which tie the XML node back to the property that owns it.
                attribute.AddAnnotation(this);
                attribute.AddAnnotation("BuildAction");
                return;
            }

            if (attribute.Name == (XName)"ExecutableOutputFileBaseName")
            {
                // The value is taken verbatim. An empty attribute gives an empty string, not null,
                // and so counts as a change from the null default.
                this.ExecutableOutputFileBaseName = attribute.Value;
                attribute.AddAnnotation(this);
                attribute.AddAnnotation("ExecutableOutputFileBaseName");
                return;
            }

            if (attribute.Name == (XName)"ExecutableOutputFileExtension")
            {
                this.ExecutableOutputFileExtension = attribute.Value;
                attribute.AddAnnotation(this);
                attribute.AddAnnotation("ExecutableOutputFileExtension");
                return;
            }

            if (attribute.Name == (XName)"FileEntryVisibility")
            {
                try
                {
                // The same parsing rules as BuildAction apply: case is ignored, and a failed parse
                // leaves the current visibility in place.
                var temp = (BundleFileEntryVisibility)(Enum.Parse(typeof(BundleFileEntryVisibility), attribute.Value, true));
                FileEntryVisibility = temp;
                }
                catch (Exception)
                {
                    // do nothing, leave the prop alone
                }
                attribute.AddAnnotation(this);
                attribute.AddAnnotation("FileEntryVisibility");
                return;
            }

            if (attribute.Name == (XName)"IndirectBuildActionTarget")
            {
                // The reference is not resolved while parsing, since its target may come later in
                // the file. A BindingItem is queued on the context and later resolved through
                // BindReference. Unlike the value attributes, this attribute is not annotated
                // here.
                var item = new BindingItem("InheritBuildActionFrom", this.FriendlyTypeName, context.LanguageSettings.AddToHeadOfCollectionByDefault, context.DisableXObjectRebinding, attribute, this, context.BimlFile, 0);
                context.UnboundReferences.Add(item);
                return;
            }

            if (attribute.Name == (XName)"IsBuildActionEditable")
            {
                bool temp;
                // bool.TryParse accepts True or true in any case and ignores surrounding white
                // space. Anything else, such as yes or 1, leaves the property as it was.
                if (bool.TryParse(attribute.Value, out temp))
                {
                    // This goes through the setter, so parsing IsBuildActionEditable="false" on a
                    // new entry changes nothing and the explicit flag stays false.
                    IsBuildActionEditable = temp;
                }

                attribute.AddAnnotation(this);
                attribute.AddAnnotation("IsBuildActionEditable");
                return;
            }

            if (attribute.Name == (XName)"IsExecutable")
            {
                bool temp;
                if (bool.TryParse(attribute.Value, out temp))
                {
                    IsExecutable = temp;
                }
                attribute.AddAnnotation(this);
                attribute.AddAnnotation("IsExecutable");
                return;
            }

            if (attribute.Name == (XName)"LogicalDisplayFolder")
            {
                // This is assigned through the setter, so an attribute equal to the current value
                // does not mark the property explicit.
                this.LogicalDisplayFolder = attribute.Value;
                attribute.AddAnnotation(this);
                attribute.AddAnnotation("LogicalDisplayFolder");
                return;
            }

            base.ParseAttribute(attribute, context);
        }


        /// <summary>
        /// This method is invoked by the framework to try and bind a unbound named reference.
        /// </summary>
        /// <param name="symbolTable">The current frameworks symbol table used to find objects via a specified search path.</param>
        /// <param name="propertyName">The property that has a pending unbound reference.</param>
        /// <param name="addToHeadOfCollectionByDefault">If true the reference should use the collect location by default (beginning), otherwise it should be non-specific.</param>
        /// <param name="value">The actual search path used to find a valid reference.</param>
        /// <param name="index">For a collection the location within of the reference, otherwise -1.</param>
        /// <param name="disableXObjectRebinding">If true, the binding should not create new XObjects when emitting Xml.</param>
        /// <returns>True if the property was bound to a valid object, otherwise false.</returns>
        protected override bool BindReference(SymbolTable symbolTable, string propertyName, bool addToHeadOfCollectionByDefault, string value, int index, bool disableXObjectRebinding)
        {
            if (propertyName == "InheritBuildActionFrom")
            {
                // The search starts from this item and is limited to BundleFileEntry. A miss, or a
                // match of another type, falls through to the base, which then decides the result.
                var found = symbolTable.ScopedSearch(value, this, typeof(BundleFileEntry), false) as BundleFileEntry;

                if (found != null)
                {
                    this.InheritBuildActionFrom = found;
                    return true;
                }
            }

            return base.BindReference(symbolTable, propertyName, addToHeadOfCollectionByDefault, value, index, disableXObjectRebinding);
        }

        /// <summary>
        /// This method is invoked by the framework when binding to existing named references so that references can be stripped.
        /// </summary>
        /// <param name="propertyName">The property to remove an existing named reference from.</param>
        /// <param name="collectionIndex">If this is a collection the location within the collection, otherwise -1.</param>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void ForceNull(string propertyName, int collectionIndex)
        {
            // The reference is cleared through the setter, so the old target drops its
            // back-reference. The base still runs afterwards for the same name.
            if (propertyName == "InheritBuildActionFrom")
            {
                this.InheritBuildActionFrom = null;
            }
             
            base.ForceNull(propertyName, collectionIndex);
        }
        #endregion
        #region Default Values /////////////////////////////////////////////////
        //////////////////////////////////////////////////////////////////////////
        /// <summary>
        /// Gets the default value for the property FileEntryVisibility.
        /// </summary>
        public static BundleFileEntryVisibility FileEntryVisibilityDefaultValue
        {
            get
            {
                // This matches the enum's zero value, so an entry that never had the attribute
                // already holds it.
                return BundleFileEntryVisibility.Public;
            }
        }
        /// <summary>
        /// Gets the default value for the property BuildAction.
        /// </summary>
        public static BundleFileEntryBuildAction BuildActionDefaultValue
        {
            get
            {
                return BundleFileEntryBuildAction.Live;
            }
        }
        /// <summary>
        /// Gets the default value for the property IsBuildActionEditable.
        /// </summary>
        public static bool IsBuildActionEditableDefaultValue
        {
            get
            {
                return false;
            }
        }
        /// <summary>
        /// Gets the default value for the property LogicalDisplayFolder.
        /// </summary>
        public static string LogicalDisplayFolderDefaultValue
        {
            get
            {
                return null;
            }
        }
        /// <summary>
        /// Gets the default value for the property IsExecutable.
        /// </summary>
        public static bool IsExecutableDefaultValue
        {
            get
            {
                return false;
            }
        }
        /// <summary>
        /// Gets the default value for the property ExecutableOutputFileBaseName.
        /// </summary>
        public static string ExecutableOutputFileBaseNameDefaultValue
        {
            get
            {
                return null;
            }
        }
        /// <summary>
        /// Gets the default value for the property ExecutableOutputFileExtension.
        /// </summary>
        public static string ExecutableOutputFileExtensionDefaultValue
        {
            get
            {
                return null;
            }
        }
        /// <summary>
        /// Gets the default value for the property with the specified name.
        /// </summary>
        /// <param name="propertyName"></param>
        /// <returns></returns>
        public static object GetDefaultValue(string propertyName)
        {
            // InheritBuildActionFrom has no entry here and is resolved by NamedBundleItem.
            if (propertyName == "FileEntryVisibility")
            {
                return FileEntryVisibilityDefaultValue;
            }
            if (propertyName == "BuildAction")
            {
                return BuildActionDefaultValue;
            }
            if (propertyName == "IsBuildActionEditable")
            {
                return IsBuildActionEditableDefaultValue;
            }
            if (propertyName == "LogicalDisplayFolder")
            {
                return LogicalDisplayFolderDefaultValue;
            }
            if (propertyName == "IsExecutable")
            {
                return IsExecutableDefaultValue;
            }
            if (propertyName == "ExecutableOutputFileBaseName")
            {
                return ExecutableOutputFileBaseNameDefaultValue;
            }
            if (propertyName == "ExecutableOutputFileExtension")
            {
                return ExecutableOutputFileExtensionDefaultValue;
            }

            return NamedBundleItem.GetDefaultValue(propertyName);
        }
        /// <summary>
        /// Gets the default value from the property with the specified name, this is an overload with a generic parameter
        /// since schemas do not support nullable value types.
        /// </summary>
        /// <typeparam name="T">The type for this property.</typeparam>
        /// <param name="propertyName">The name of the property.</param>
        /// <returns></returns>
        public static T GetDefaultValue<T>(string propertyName)
        {
            // The boxed default is cast straight to T, so T must match the property's type. For
            // the string properties the null default casts to a null string. Asking for a
            // non-nullable value type for them throws NullReferenceException.
            return (T)BundleFileEntry.GetDefaultValue(propertyName);
        }

        #endregion
        #region Xml Gen ///////////////////////////////////////////////////////
        /// <summary>
        /// This is an extension method on top of the C# generated output within the attached original snippet. This method is the basic mechanism
        /// which is used to rehydrate the object model with Xml.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetBimlFragment(CulturedStringBuilder builder, int indentCount, bool includeDefaultNamespace)
        {
            // The element is written self-closing when there are no child nodes. Otherwise it gets
            // an open tag, children indented one level deeper, and a closing tag with the same
            // local name.
            string schemaLocalName = GetSchemaLocalName();
            builder.Append(indentCount, "<{0}", schemaLocalName);
            GetBimlAttributeFragment(builder);
            if (includeDefaultNamespace)
            {
                builder.Append(" xmlns=\"http://schemas.ixvatro.com/Settings.xsd\"");
            }

            if (!HasAnyBimlChildNodes())
            {
                builder.AppendLine(" />");
                return;
            }

            builder.AppendLine(">");
            GetBimlChildFragment(builder, indentCount + 1);
            builder.AppendLine(indentCount, "</{0}>", schemaLocalName);
        }

        /// <summary>
        /// This method is used to convert the C# representation of the item down to the XML representation.
        /// </summary>
        /// <param name="builder">Where the XML should be placed.</param>
        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            // Base attributes come first, then these in a fixed order.
            base.GetBimlAttributeFragment(builder);
            // This builder decides by value, not by the explicit-set flags. An enum or bool equal
            // to its zero value is omitted even if it was set on purpose. Reading such XML back
            // still gives the same value, because the fields start at those values.
            if (FileEntryVisibility != default(BundleFileEntryVisibility))
            {
                builder.Append(" FileEntryVisibility=\"{0}\"", UnencodedXml.EscapeXmlAttribute(FileEntryVisibility.ToString()));
            }

            if (BuildAction != default(BundleFileEntryBuildAction))
            {
                builder.Append(" BuildAction=\"{0}\"", UnencodedXml.EscapeXmlAttribute(BuildAction.ToString()));
            }

            if (InheritBuildActionFrom != null)
            {
                // ScopedName is what BindReference searches for when this XML is read back.
                builder.Append(" IndirectBuildActionTarget=\"{0}\"", UnencodedXml.EscapeXmlAttribute((InheritBuildActionFrom == null ? string.Empty : InheritBuildActionFrom.ScopedName)));
            }

            if (IsBuildActionEditable != default(bool))
            {
                builder.Append(" IsBuildActionEditable=\"{0}\"", UnencodedXml.EscapeXmlAttribute(IsBuildActionEditable.ToString().ToLowerInvariant()));
            }
            // Null strings are left out; empty strings are written as empty attributes.
            if (LogicalDisplayFolder != null)
            {
                builder.Append(" LogicalDisplayFolder=\"{0}\"", UnencodedXml.EscapeXmlAttribute((LogicalDisplayFolder == null ? string.Empty : LogicalDisplayFolder.ToString())));
            }

            if (IsExecutable != default(bool))
            {
                builder.Append(" IsExecutable=\"{0}\"", UnencodedXml.EscapeXmlAttribute(IsExecutable.ToString().ToLowerInvariant()));
            }
            if (ExecutableOutputFileBaseName != null)
            {
                builder.Append(" ExecutableOutputFileBaseName=\"{0}\"", UnencodedXml.EscapeXmlAttribute((ExecutableOutputFileBaseName == null ? string.Empty : ExecutableOutputFileBaseName.ToString())));
            }
            if (ExecutableOutputFileExtension != null)
            {
                builder.Append(" ExecutableOutputFileExtension=\"{0}\"", UnencodedXml.EscapeXmlAttribute((ExecutableOutputFileExtension == null ? string.Empty : ExecutableOutputFileExtension.ToString())));
            }
        }        
        #endregion
    }
}
