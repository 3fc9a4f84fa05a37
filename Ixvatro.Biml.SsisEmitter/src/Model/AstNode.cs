using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Ixvatro.Biml.SsisEmitter.Model.ControlFlow;
using Ixvatro.Biml.SsisEmitter.Model.Dataflow;
using Ixvatro.Biml.SsisEmitter.Model.Interfaces;
using Ixvatro.Flow.FlowFramework;
using Ixvatro.Flow.FlowFramework.Engine;
using Ixvatro.Flow.FlowFramework.Engine.Actions;
using Ixvatro.Flow.FlowFramework.Engine.Binding;
using Ixvatro.Flow.FlowFramework.EventManager;
using Ixvatro.Flow.FlowFramework.Files;
using Ixvatro.Flow.FlowFramework.Markup;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Flow.FlowFramework.Validation;
using Ixvatro.Utility;
using Ixvatro.Utility.Collections;
using Ixvatro.Utility.ComponentModel;
using Ixvatro.Utility.ComponentModel.BuildServices;
using Ixvatro.Utility.Files;
using Ixvatro.Utility.Tuples;
using Ixvatro.Utility.Xml;
using Ixvatro.Utility.Common;
using Ixvatro.Utility.EventListener;

namespace Ixvatro.Biml.SsisEmitter.Model
{
    /// <summary>
    /// AstNode is the base class for all elements in the Biml language.
    /// </summary>
    [AstDoNotEmitXmlSchemaType]
    public abstract class AstNode : VulcanNotifyPropertyChanged, IBindableItem, IXObjectMappingProvider, IFrameworkItem, IValidationInfo, IAstNode, IVulcanCollectionParent
    {
        private BimlFile _bimlFile;
        private IFrameworkItem _parentItem;
        private IScopeBoundary _scopeBoundary;
        /// <summary>
        /// Property name mapped to issue counts by severity. It is null whenever no property has an
        /// outstanding issue.
        /// </summary>
        private Dictionary<string, Dictionary<Severity, int>> _errorDictionary;
        private int _errorCount;
        private int _warningCount;
        private int _messageCount;
        /// <summary>
        /// Each listener list stays null until its first add, so nodes that never subscribe carry
        /// no list.
        /// </summary>
        private List<WeakEventListener<IFlowFileChanged, EventArgs>> _parseableChangedListeners;
        private List<WeakEventListener<IFrameworkItem, VulcanPropertyChangedEventArgs>> _scopeBoundaryChangedListeners;
        private List<WeakEventListener<IFlowFileChanged, EventArgs>> _parsePendingChangedListeners;
        private List<WeakEventListener<IFlowFileChanged, EventArgs>> _fromTemplateChangedListeners;
        private Dictionary<string, object> _objectTag;
        /// <summary>
        /// When set, changing ParentItem leaves ScopeBoundary as it is instead of recomputing it
        /// from the new ancestors.
        /// </summary>
        protected bool IsScopeImported;

        /// <summary>
        /// Every node gets a fresh Guid and an empty user-defined item list, then its XML mapping,
        /// and only then its parent.
        /// </summary>
        protected AstNode(IFrameworkItem parentItem)
        {
            InitializeAstNode();

            XmlMapping = new XmlMapping(this, null, -1);

            ParentItem = parentItem;

            // The file is inherited from the parent only here. Re-parenting later does not update
            // BimlFile.
            if (parentItem != null) BimlFile = parentItem.BimlFile;
        }

        /// <summary>
        /// Ensure that the critical properties have been created for user defined items prior to 
        /// a node copy.
        /// </summary>
        /// <param name="currentDefinedNode">Node that is in scope of the copy/duplication.</param>
        public virtual void EnsureUserDefinedItemsArePopulatedForDuplication(IFrameworkItem currentDefinedNode)
        { }

        /// <summary>
        /// Indicates that a rebind is about to replace a variable property with a collection property
        /// </summary>
        public virtual void PreviewRebindReplacementToCollection(IEnumerable<IFrameworkItem> newItems)
        { }

        /// <summary>
        /// Indicates that a rebind replaced a variable property with a collection property
        /// </summary>
        public virtual void RebindReplacementToCollection(IEnumerable<IFrameworkItem> newItems)
        { }

        /// <summary>
        /// Indicates that a local merge operation is about to start and can
        /// be used to disable any logic that should not be triggered during
        /// the merge operation.
        /// </summary>
        public virtual void TransformerNotifyLocalMerging(bool addToHeadOfCollections, bool automaticallyCreatePaths) { }

        /// <summary>
        /// Indicates that a local merge operation is complete and can
        /// be used to reenable any logic that should not be triggered during
        /// the merge operation.
        /// </summary>
        public virtual void TransformerNotifyLocalMerged(string transformerPath, bool addToHeadOfCollections, bool automaticallyCreatePaths) { }

        /// <summary>
        /// Gets/sets a guid assigned to each item at creation.
        /// </summary>
        public Guid Guid { get; private set; }

        /// <summary>
        /// Gets the current value of a property by name.
        /// </summary>
        /// <param name="propertyName">The name of the property to search for.</param>
        /// <returns>The current value of the named property.  Collection 
        /// properties will return null, you must access them directly.  To 
        /// obtain information about a property you must look on the type that 
        /// corresponds to the AstNode that this method is called on.</returns>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public virtual object GetPropertyValue(string propertyName) { return null; }

        /// <summary>
        /// Propagate a property change to Singleton properties.
        /// </summary>        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public void NotifySingletonPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Notify when a collection property has changed.  This method can be overridden if this node wants to take complex
        /// action in response to a collection change event.
        /// </summary>        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public virtual void NotifyCollectionPropertyChanged(object sender, string propertyName, NotifyCollectionChangedEventArgs e) { }

        /// <summary>
        /// AstNode supports an incremental XML generation method which does not require an XML file to be 
        /// regenerated from scratch.  In that case, you must be able to copy one node and its children
        /// into another.  This function will copy all AST data structures and the XML from one node to
        /// another.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public virtual void CopyFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences) { throw new NotImplementedException("The parent language is not interactive and consequently does not support object copying."); }

        /// <summary>
        /// AstNode supports an incremental XML generation method which does not require an XML file to be 
        /// regenerated from scratch.  In that case, you must be able to merge a node and its children
        /// into another.  This function will merge all AST data structures and XML from one node to
        /// another.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public virtual void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects) { throw new NotImplementedException("The parent language is not interactive and consequently does not support object merging."); }

        /// <summary>
        /// AstNode supports an incremental XML generation method which does not require an XML file to be regenerated
        /// from scratch.  In that case, you must be able to regenerate the XML for a single property on a node.
        /// This function, when called on the property owner, will allow the property to regenerate the node specified
        /// by the action.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public virtual void EmitXmlForAction(AstEnginePropertyAction action) { throw new NotImplementedException("The parent language is not interactive and consequently does not support incremental XML emission."); }

        /// <summary>
        /// AstNode supports an incremental XML generation method which does not require an XML file to be regenerated
        /// from scratch.  In that case, you must be able to regenerate the XML for a single property on a node.
        /// This function, when called on the property owner, will regenerate the node and its entire XML tree appending and replacing
        /// the XML already existing in the tree.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public virtual void EmitXmlForProperty(string propertyName, int index) { throw new NotImplementedException("The parent language is not interactive and consequently does not support incremental XML emission."); }

        private void InitializeAstNode()
        {
            UserDefinedItems = new List<IFrameworkItem>();
            // Each instance gets its own Guid at construction, so a duplicate built through a
            // constructor never shares its source's Guid.
            Guid = Guid.NewGuid();
        }

        /// <summary>
        /// Construct an AstNode without exposing one to the Biml author.
        /// </summary>
        /// <param name="type">The type of AstNode to construct</param>
        /// <param name="parentItem">The parent item of the new AstNode.</param>
        /// <returns>An instance of a new AstNode</returns>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static AstNode Instantiate(Type type, IFrameworkItem parentItem)
        {
            // These are exact type comparisons, so a class derived from one of the listed types
            // does not match here and falls through to the reflection path below.
            if (type == typeof(PipelineProperty)) return new PipelineProperty(parentItem);
            if (type == typeof(Connection)) return new Connection(parentItem);
            if (type == typeof(Pipeline)) return new Pipeline(parentItem);
            if (type == typeof(Path)) return new Path(parentItem);
            if (type == typeof(Dataflow.Component)) return new Dataflow.Component(parentItem);
            if (type == typeof(Output)) return new Output(parentItem);
            if (type == typeof(Input)) return new Input(parentItem);
            if (type == typeof(ExternalMetadataColumn)) return new ExternalMetadataColumn(parentItem);
            if (type == typeof(OutputColumn)) return new OutputColumn(parentItem);
            if (type == typeof(InputColumn)) return new InputColumn(parentItem);
            if (type == typeof(DtsProperty)) return new DtsProperty(parentItem);
            if (type == typeof(VariableValue)) return new VariableValue(parentItem);
            if (type == typeof(ParameterValue)) return new ParameterValue(parentItem);
            if (type == typeof(ExecutableReference)) return new ExecutableReference(parentItem);
            if (type == typeof(SelectedLogProvider)) return new SelectedLogProvider(parentItem);
            if (type == typeof(ExternalMetadataColumns)) return new ExternalMetadataColumns(parentItem);
            if (type == typeof(PropertyExpression)) return new PropertyExpression(parentItem);
            if (type == typeof(Executable2008)) return new Executable2008(parentItem);
            if (type == typeof(Container2008)) return new Container2008(parentItem);
            if (type == typeof(Package2008)) return new Package2008(parentItem);
            if (type == typeof(EventHandler2008)) return new EventHandler2008(parentItem);
            if (type == typeof(Executable2012)) return new Executable2012(parentItem);
            if (type == typeof(Container2012)) return new Container2012(parentItem);
            if (type == typeof(Package2012)) return new Package2012(parentItem);
            if (type == typeof(EventHandler2012)) return new EventHandler2012(parentItem);
            if (type == typeof(Configuration2008)) return new Configuration2008(parentItem);
            if (type == typeof(Configuration2012)) return new Configuration2012(parentItem);
            if (type == typeof(LogProvider2008)) return new LogProvider2008(parentItem);
            if (type == typeof(LogProvider2012)) return new LogProvider2012(parentItem);
            if (type == typeof(ConnectionManager2012)) return new ConnectionManager2012(parentItem);
            if (type == typeof(ConnectionManager2008)) return new ConnectionManager2008(parentItem);
            if (type == typeof(LoggingOptions2008)) return new LoggingOptions2008(parentItem);
            if (type == typeof(LoggingOptions2012)) return new LoggingOptions2012(parentItem);
            if (type == typeof(PrecedenceConstraint2008)) return new PrecedenceConstraint2008(parentItem);
            if (type == typeof(PrecedenceConstraint2012)) return new PrecedenceConstraint2012(parentItem);
            if (type == typeof(Variable2008)) return new Variable2008(parentItem);
            if (type == typeof(Variable2012)) return new Variable2012(parentItem);
            if (type == typeof(ForEachVariableMapping2008)) return new ForEachVariableMapping2008(parentItem);
            if (type == typeof(ForEachVariableMapping2012)) return new ForEachVariableMapping2012(parentItem);
            if (type == typeof(PackageVariable2008)) return new PackageVariable2008(parentItem);
            if (type == typeof(PackageVariable2012)) return new PackageVariable2012(parentItem);
            if (type == typeof(PackageParameter)) return new PackageParameter(parentItem);
            // Fallback for every other type: it needs a public constructor taking a single
            // IFrameworkItem. Without one the method returns null. The cast throws
            // InvalidCastException when the type is not an AstNode.
            ConstructorInfo constructor = type.GetConstructor(new Type[] { typeof(IFrameworkItem) });
            if (constructor != null)
            {
                return (AstNode)constructor.Invoke(new object[] { parentItem });
            }

            return null;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        protected static AstNode InstantiateForMerge(Type type, IFrameworkItem parentItem, BimlFile bimlFile, bool forceDisableIncrementalChangeTracking)
        {
            AstNode newItem = AstNode.Instantiate(type, parentItem);

            if (newItem != null)
            {
                // The tracking flag is set before the file is attached, so it is already in effect
                // when the BimlFile change is announced.
                newItem.ForceDisableIncrementalChangeTracking = forceDisableIncrementalChangeTracking;

                if (bimlFile != null)
                {
                    // For files without incremental XML emission the XPath is cleared, so the new
                    // node carries no location in the existing XML.
                    if (!bimlFile.SupportIncrementalXmlEmission)
                    {
                        newItem.XmlMapping.XPath = null;
                    }

                    newItem.BimlFile = bimlFile;

                    if (newItem is IEmittableAstNode emittableItem)
                    {
                        // Only Model, Diagram, Xaml and Configuration are accepted here. Any other
                        // EmitType throws, even though the node has already been constructed.
                        switch (bimlFile.EmitType)
                        {
                            case XmlIRDocumentType.Model:
                                emittableItem.Emit = true;
                                break;
                            case XmlIRDocumentType.Diagram:
                                emittableItem.Emit = false;
                                break;
                            case XmlIRDocumentType.Xaml:
                            case XmlIRDocumentType.Configuration:
                                emittableItem.Emit = false;
                                break;
                            default:
                                throw new NotImplementedException(string.Format(System.Globalization.CultureInfo.InvariantCulture, "Document Type {0} is not supported.", bimlFile.EmitType));
                        }
                    }
                }
            }

            return newItem;

        }

        /// <summary>
        /// Perform a validation check for any compile time errors.  By default this method will check all compile time constaints on AstNodes,
        /// and all RequiredNode attributes on their properties.  This virtual method can be overridden by a derived class to provide
        /// custom validation.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public virtual void Validate(ValidationReporter validationReporter) { }

        public virtual VulcanCollection<IFrameworkItem> DefinedAstNodes()
        {
            // This is a fresh collection, so adding to or removing from it leaves UserDefinedItems
            // unchanged. The base type reports only user-defined items.
            var returnCollection = new VulcanCollection<IFrameworkItem>();

            foreach (IFrameworkItem item in UserDefinedItems)
            {
                returnCollection.Add(item);
            }

            return returnCollection;
        }

        /// <summary>
        /// Return the short local name of the node for Xml emission.  Pieces of AstNodes may have names
        /// like "Variable.Expression", in which case the local name emited at the time is "Expression".
        /// This method returns "Expression" in that case.
        /// </summary>
        public virtual string GetSchemaLocalName()
        {
            // Any node mapped from the "EventHandlers" property emits this prefixed name, whatever
            // its own type.
            if (this.XmlMapping.PropertyName == "EventHandlers") return "DTS:EventHandler";
            return "AstNode";
        }

        /// <summary>
        /// This method returns a list of all scope boundaries for which this node can be bound
        /// reference.  Normally a node will simply return its containing scope boundary.  Some nodes, 
        /// however, may return multiple scopes.  For example, a node that can be bound to references 
        /// outside its scope boundary.
        /// </summary>
        public virtual IEnumerable<IScopeBoundary> BindingScopeBoundaries()
        {
            // The single entry is null for a node with no scope boundary; the list itself is never
            // empty.
            return new List<IScopeBoundary>() { ScopeBoundary };
        }

        /// <summary>
        /// Creates a pure copy of the node, which needs to be inserted into the tree.
        /// Generate new GUIDs so as not to collide with the item to be copied.
        /// </summary>
        /// <returns>A copy of the supplied attribute; no Parent pointer is set, however.</returns>
        public virtual IFrameworkItem Duplicate()
        {
            throw new NotSupportedException("Cannot duplicate abstract IFrameworkElement class.  You are missing a Duplicate method on a non-abstract derived type.");
        }

        /// <summary>
        /// Used internally by parse/bind/replicate to duplicate nodes.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public virtual IFrameworkItem Duplicate(Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            throw new NotSupportedException("Cannot duplicate abstract IFrameworkElement class.  You are missing a Duplicate method on a non-abstract derived type.");
        }

        /// <summary>
        /// Creates a pure copy of the node, which needs to be inserted into the tree.
        /// Generate new GUIDs so as not to collide with the item to be copied.  This does
        /// not copy referenceable scope nodes.  Instead, the new node will have a parent
        /// that is the scope node of the node to be copied.  The new node then needs
        /// to be inserted into the tree before any of its internal nodes can be bound.
        /// </summary>
        /// <returns>A copy of the supplied attribute; no Parent pointer is set, however.</returns>
        public virtual IFrameworkItem Duplicate(IFrameworkItem parentItem)
        {
            throw new NotSupportedException("Cannot duplicate abstract IFrameworkElement class.  You are missing a Duplicate method on a non-abstract derived type.");
        }

        /// <summary>
        /// Used internally by parse/bind/replicate to duplicate nodes, and ensures appropriate
        /// behavior when duplicating nodes whose parent is a ScopeNode.  This does not copy
        /// referenceable scope nodes.  Instead, the new node will have a parent that is the
        /// scope node of the node to be copied.  The new node then needs to be inserted into
        /// the tree before any of its internal nodes can be bound.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public virtual IFrameworkItem Duplicate(IFrameworkItem parentItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            throw new NotSupportedException("Cannot duplicate abstract IFrameworkElement class.  You are missing a Duplicate method on a non-abstract derived type.");
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public virtual void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            // A null target or one that is not an AstNode is rejected with ArgumentException
            // before anything is touched.
            if (targetItem == null || !typeof(AstNode).IsAssignableFrom(targetItem.GetType()))
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            // The copy is detached from any file. The caller must attach it, usually by inserting
            // it into the tree.
            targetItem.BimlFile = null;
        }

        /// <summary>
        /// Used internally by parse/bind/replicate to duplicate nodes.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public virtual IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            throw new NotSupportedException("Cannot duplicate abstract IFrameworkElement class.  You are missing a Duplicate method on a non-abstract derived type.");
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static ICustomAttributeProvider GetReflectionInfoFromXmlParsePath(string input)
        {
            input.IndexOf("/", StringComparison.Ordinal);

            return null;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static IEnumerable<PropertyInfo> GetPotentialParentProperties()
        {
            List<PropertyInfo> returnvalue = new List<PropertyInfo>();

            return returnvalue;
        }

        /// <summary>
        /// Returns whether two AstNodes have the exact same structure (including AstProperties and GetBimlFragment).
        /// This does not take into account any userDefinedAttributes or NameValueMappings that are not directly related to the exposed structure of this node.
        /// GetStaticHashCode must also be implemented on all AstNodes (done purposefully here to avoid a auto-generated version of this that might not work well in practice).
        /// </summary>
        /// <returns>Whether the two nodes are identical.</returns>
        public virtual bool StructureEquals(object value)
        {
            // Null and non-AstNode values always compare unequal.
            return (value is AstNode ? StructureEquals(value as AstNode) : false);
        }

        private bool StructureEquals(AstNode value)
        {
            return true;
        }

        /// <summary>
        /// Return the XName for this implementation of IXObjectMappingProvider
        /// </summary>
        /// <returns></returns>
        public System.Xml.Linq.XName GetXObjectName()
        {
            // The XName combines the schema local name with this fixed namespace, so overriding
            // GetSchemaLocalName changes the name here as well.
            return System.Xml.Linq.XName.Get(this.GetSchemaLocalName(), "http://schemas.ixvatro.com/biml.xsd");
        }

        /// <summary>
        /// Indicates that the ScopeBoundary property for this node has been changed.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public event EventHandler<VulcanPropertyChangedEventArgs> ScopeBoundaryChanged;

        /// <summary>
        /// Provides a chance for Biml framework to allow the property value to transform in a custom manner before it's set
        /// </summary>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public IPropertyChangeNotificationTarget PropertyChangeNotificationTarget { get; set; }

        /// <summary>
        /// Returns if whether this node is currently read-only
        /// </summary>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override bool IsAstNodeReadOnly
        {
            get
            {
                // Read-only applies only to a node attached to a file that is not in-memory-only,
                // and only when that file cannot be parsed, has a parse pending, or comes from a
                // template. A node with no file is never read-only.
                return BimlFile != null && !BimlFile.IsInMemoryOnly && (!BimlFile.IsParseable || BimlFile.IsParsePending || BimlFile.HasTemplate);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public virtual void CustomValidate(ValidationReporter validationReporter)
        {

        }

        public Dictionary<string, object> ObjectTag
        {
            // Created on first access, so reading ObjectTag on a node that never used it allocates
            // an empty dictionary.
            get { return _objectTag ?? (_objectTag = new Dictionary<string, object>()); }
        }

        [Browsable(false)]
        public BimlFile BimlFile
        {
            get { return _bimlFile; }
            set
            {
                // The change notification is raised only when a different instance is assigned;
                // assigning the same file again is silent.
                if (!ReferenceEquals(_bimlFile, value))
                {
                    BimlFile oldValue = _bimlFile;
                    _bimlFile = value;
                    VulcanOnPropertyChanged("BimlFile", oldValue, _bimlFile);
                }
            }
        }

        [Browsable(false)]
        public string ItemLabel
        {
            get
            {
                StringBuilder itemLabel = new StringBuilder();

                // Walks upward and stops at the first ancestor, or this node, that has a non-empty
                // ScopedName. Unnamed nodes on the way become placeholders. An unnamed node whose
                // unnamed parent sits under a node scoped "Pkg" gives "Pkg.<Unnamed Node>.<Unnamed
                // Node>". If no node in the chain has a name, the label holds placeholders only.
                for (IFrameworkItem node = this; node != null; node = node.ParentItem)
                {
                    IReferenceableItem item = node as IReferenceableItem;

                    if (item != null && !string.IsNullOrEmpty(item.ScopedName))
                    {
                        if (itemLabel.Length > 0) return item.ScopedName + "." + itemLabel;
                        return item.ScopedName;
                    }
                    // Each step prepends, so the result reads from the outermost node down to this
                    // one.
                    if (itemLabel.Length > 0) itemLabel.Insert(0, '.');
                    itemLabel.Insert(0, string.Format(System.Globalization.CultureInfo.InvariantCulture, "<Unnamed {0}>", node.FriendlyTypeName));
                }
                return itemLabel.ToString();
            }
        }

        [Browsable(false)]
        [AstUndoIneligibleProperty]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public XmlMapping XmlMapping { get; set; }
        [Browsable(false)]
        [AstUndoIneligibleProperty]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public bool ForceDisableIncrementalChangeTracking { get; set; }

        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public IList<IFrameworkItem> UserDefinedItems { get; private set; }

        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public IXObjectMappingProvider ParentXObjectMappingProvider
        {
            get { return ParentItem; }
        }

        /// <summary>
        /// Required by IXObjectMappingProvider
        /// </summary>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public IFlowFile FlowFile
        {
            get
            {
                return this.BimlFile;
            }
        }

        /// <summary>
        /// Returns the direct parent of this node.
        /// </summary>
        [Browsable(false)]
        public IFrameworkItem ParentItem
        {
            get { return _parentItem; }
            set
            {
                if (!ReferenceEquals(_parentItem, value))
                {
                    IFrameworkItem oldValue = _parentItem;
                    _parentItem = value;
                    VulcanOnPropertyChanged("ParentItem", oldValue, _parentItem);

                    // Re-parenting recomputes the scope boundary from the new ancestors unless the
                    // scope was imported. The search starts at the parent, so a node that is
                    // itself a scope boundary still gets its enclosing one.
                    if (!this.IsScopeImported)
                    {
                        ScopeBoundary = FirstParent<IScopeBoundary>();
                    }
                }
            }
        }

        /// <summary>
        /// Returns the first parent scope boundary of this node, or null if none exist.
        /// </summary>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public virtual IScopeBoundary ScopeBoundary
        {
            get { return _scopeBoundary; }
            protected set
            {
                if (!ReferenceEquals(_scopeBoundary, value))
                {
                    IScopeBoundary oldValue = _scopeBoundary;
                    _scopeBoundary = value;
                    VulcanOnPropertyChanged("ScopeBoundary", oldValue, _scopeBoundary);
                    // ScopeBoundary raises the general property-changed notification first and
                    // then the dedicated ScopeBoundaryChanged event, both with the same old and
                    // new values.
                    OnScopeBoundaryChanged(oldValue, _scopeBoundary);
                }
            }
        }

        /// <summary>
        /// Get the symbol table provider for this Biml node
        /// </summary>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public ISymbolTableProvider SymbolTableProvider
        {
            get { return this.FirstThisOrParent<ISymbolTableProvider>(); }
        }


        /// <summary>
        /// Returns the first AstNode of type 'AstNode' found walking up the ParentItem links from this node.
        /// </summary>
        public TAstNode FirstParent<TAstNode>() where TAstNode : class
        {
            // The search starts at the parent, so this node is never returned even when it matches
            // TAstNode. Use FirstThisOrParent to include it.
            if (ParentItem == null) return null;
            
            return ParentItem.FirstThisOrParent<TAstNode>(null);
        }

        /// <summary>
        /// Returns the first AstNode of type 'AstNode' found walking up the ParentItem links from this node
        /// </summary>
        public TAstNode FirstParent<TAstNode>(Type attributeType) where TAstNode : class
        {
            if (ParentItem == null) return null;

            return ParentItem.FirstThisOrParent<TAstNode>(attributeType);
        }

        /// <summary>
        /// Returns the first AstNode of type 'AstNode' found walking up the ParentItem links from this node.
        /// </summary>
        public TAstNode FirstThisOrParent<TAstNode>() where TAstNode : class
        {
            return FirstThisOrParent<TAstNode>(null);
        }

        /// <summary>
        /// Return the node depth of this node.
        /// </summary>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public int TreeDepth
        {
            get
            {
                int depth = 0;
                // The count includes this node, so a node with no parent has depth 1 and its child
                // has depth 2.
                for (IFrameworkItem node = this; node != null; node = node.ParentItem)
                    depth++;
                return depth;
            }
        }

        /// <summary>
        /// Determines a node's direct ancestor.
        /// </summary>
        /// <param name="ancestor">The could-be ancestor.</param>
        /// <returns>True if it is the direct ancestor.</returns>
        public bool IsDirectAncestor(IFrameworkItem ancestor)
        {
            // The walk starts at this node, so a node counts as its own ancestor and the method
            // returns true when ancestor is this.
            for (IFrameworkItem node = this; node != null; node = node.ParentItem)
            {
                if (node == ancestor) return true;
            }
            return false;
        }

        /// <summary>
        /// Determines the distance from this node to ancestor.
        /// </summary>
        /// <param name="relative">The could-be ancestor.</param>
        /// <returns>The number of parent traversal required to reach the ancestor.</returns>
        public int AncestorDistance(IFrameworkItem relative)
        {
            int distance = 0;
            // If relative is null this throws; both depths are read before any climbing.
            int depthSelf = this.TreeDepth;
            int depthRelative = relative.TreeDepth;
            IFrameworkItem nodeSelf = this;
            IFrameworkItem nodeRelative = relative;

            //Get node depths equal to each other
            while (depthSelf > depthRelative)
            {
                depthSelf--;
                nodeSelf = nodeSelf.ParentItem;
            }

            while (depthRelative > depthSelf)
            {
                depthRelative--;
                nodeRelative = nodeRelative.ParentItem;
            }

            //Iterate both nodes up the ancestor chain until equal
            while (nodeSelf != nodeRelative)
            {
                distance++;
                nodeSelf = nodeSelf.ParentItem;
                nodeRelative = nodeRelative.ParentItem;
            }

            return distance;

        }

        /// <summary>
        /// Find the first AstNode of a specified type, including the current node and searching
        /// up the ParentItem links from this node.
        /// </summary>
        public TAstNode FirstThisOrParent<TAstNode>(Type attributeType) where TAstNode : class
        {
            for (IFrameworkItem node = this; node != null; node = node.ParentItem)
            {
                TAstNode matchNode = node as TAstNode;

                // With a null attributeType, the first node of type TAstNode wins. Otherwise a
                // node of that type that fails the HasProperty check is passed over and the search
                // goes on upward.
                if (matchNode != null && (attributeType == null ||
                    CommonUtility.HasProperty(matchNode.GetType(), attributeType))) return matchNode;
            }
            return null;
        }

        /// <summary>
        /// Walks through all defined sucessors of this node, and recursvely. 
        /// </summary>
        /// <returns>All nodes defined through successors relationships.</returns>
        public IEnumerable<IFrameworkItem> AllDefinedSuccessors()
        {
            return AllDefinedSuccessors(true);
        }

        /// <summary>
        /// Walks through all defined sucessors of this node, and recursvely. 
        /// </summary>
        /// <param name="includeCurrentNode">Whether to include the current node.</param>
        /// <returns>All nodes defined through successors relationships.</returns>
        public IEnumerable<IFrameworkItem> AllDefinedSuccessors(bool includeCurrentNode)
        {
            // Depth-first walk that reaches further nodes only through each item's
            // DefinedAstNodes, so nodes not reported there are never visited.
            return new GraphEnumerable<IFrameworkItem, IFrameworkItem>(this, GraphSearchAlgorithm.DepthFirst, delegate (IFrameworkItem item) { return item.DefinedAstNodes(); }, includeCurrentNode);
        }

        /// <summary>
        /// Returns a full fragment of BIML, including all children.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public string EmitAllXml()
        {
            var builder = new CulturedStringBuilder();
            // The fragment starts at indent 0 and carries no default namespace attribute.
            GetBimlFragment(builder, 0, false);

            return builder.ToString();
        }


        protected void OnNotificationTargetPropertyChanged(string propertyName)
        {
            // Nothing is forwarded when no notification target has been assigned.
            if (PropertyChangeNotificationTarget != null) PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        protected void OnScopeBoundaryChanged(IScopeBoundary oldValue, IScopeBoundary newValue)
        {
            // The event is raised on this node with the property name "ScopeBoundary" and the
            // previous and new boundary.
            if (ScopeBoundaryChanged != null) ScopeBoundaryChanged(this, new VulcanPropertyChangedEventArgs("ScopeBoundary", oldValue, newValue));
        }

        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public virtual bool IsInBrokenLiveBimlScript
        {
            get
            {
                // The base node is never reported as broken, and assignments are ignored.
                return false;
            }
            set
            {
                //do nothing
            }
        }

        protected void AddParseableChangedEventListener(IFlowFileChanged source, EventHandler<EventArgs> handler)
        {
            if (!DisableAllChangedEventInfrastructure)
            {
                if (_parseableChangedListeners == null)
                {
                    _parseableChangedListeners = new List<WeakEventListener<IFlowFileChanged, EventArgs>>();
                }

                // The wrapper is kept in this node's list as well as in the manager. Removal has
                // to hand the manager the same instance that was registered, and the list is where
                // it is found by source and handler.
                var listener = new WeakEventListener<IFlowFileChanged, EventArgs>(source, handler);

                _parseableChangedListeners.Add(listener);

                // When DisableAllChangedEventInfrastructure is set, nothing is registered and the
                // matching Remove call is also a no-op.
                ParseableChangedEventManager.AddListener(source, listener);
            }
        }

        protected void RemoveParseableChangedEventListener(IFlowFileChanged source, EventHandler<EventArgs> handler)
        {
            if (!DisableAllChangedEventInfrastructure && _parseableChangedListeners != null)
            {
                // Adding the same source and handler twice registers two listeners. Each remove
                // takes out only the most recently added one, so the calls must be paired. Handler
                // equality compares both the target and the method of the delegates.
                WeakEventListener<IFlowFileChanged, EventArgs> listener = _parseableChangedListeners.LastOrDefault(l => l.Source == source && l.Handler == handler);

                if (listener != null)
                {
                    _parseableChangedListeners.Remove(listener);
                    ParseableChangedEventManager.RemoveListener(source, listener);
                }
            }
        }

        protected void AddScopeBoundaryChangedEventListener(IFrameworkItem source, EventHandler<VulcanPropertyChangedEventArgs> handler)
        {
            if (!DisableAllChangedEventInfrastructure)
            {
                if (_scopeBoundaryChangedListeners == null)
                {
                    _scopeBoundaryChangedListeners = new List<WeakEventListener<IFrameworkItem, VulcanPropertyChangedEventArgs>>();
                }

                var listener = new WeakEventListener<IFrameworkItem, VulcanPropertyChangedEventArgs>(source, handler);

                _scopeBoundaryChangedListeners.Add(listener);

                ScopeBoundaryChangedEventManager.AddListener(source, listener);
            }
        }

        protected void RemoveScopeBoundaryChangedEventListener(IFrameworkItem source, EventHandler<VulcanPropertyChangedEventArgs> handler)
        {
            if (!DisableAllChangedEventInfrastructure && _scopeBoundaryChangedListeners != null)
            {
                // Same rule as the other listener lists: one registration is removed per call,
                // newest first. An unmatched pair does nothing.
                WeakEventListener<IFrameworkItem, VulcanPropertyChangedEventArgs> listener = _scopeBoundaryChangedListeners.LastOrDefault(l => l.Source == source && l.Handler == handler);

                if (listener != null)
                {
                    _scopeBoundaryChangedListeners.Remove(listener);
                    ScopeBoundaryChangedEventManager.RemoveListener(source, listener);
                }
            }
        }

        protected void AddParsePendingChangedEventListener(IFlowFileChanged source, EventHandler<EventArgs> handler)
        {
            if (!DisableAllChangedEventInfrastructure)
            {
                if (_parsePendingChangedListeners == null)
                {
                    _parsePendingChangedListeners = new List<WeakEventListener<IFlowFileChanged, EventArgs>>();
                }

                var listener = new WeakEventListener<IFlowFileChanged, EventArgs>(source, handler);

                _parsePendingChangedListeners.Add(listener);

                ParsePendingChangedEventManager.AddListener(source, listener);
            }
        }

        protected void RemoveParsePendingChangedEventListener(IFlowFileChanged source, EventHandler<EventArgs> handler)
        {
            if (!DisableAllChangedEventInfrastructure)
            {
                if (_parsePendingChangedListeners != null)
                {
                    // A remove with no matching earlier add leaves both the list and the manager
                    // untouched.
                    WeakEventListener<IFlowFileChanged, EventArgs> listener = _parsePendingChangedListeners.LastOrDefault(l => l.Source == source && l.Handler == handler);

                    if (listener != null)
                    {
                        _parsePendingChangedListeners.Remove(listener);
                        ParsePendingChangedEventManager.RemoveListener(source, listener);
                    }
                }
            }
        }

        protected void AddFromTemplateChangedEventListener(IFlowFileChanged source, EventHandler<EventArgs> handler)
        {
            if (!DisableAllChangedEventInfrastructure)
            {
                if (_fromTemplateChangedListeners == null)
                {
                    _fromTemplateChangedListeners = new List<WeakEventListener<IFlowFileChanged, EventArgs>>();
                }

                var listener = new WeakEventListener<IFlowFileChanged, EventArgs>(source, handler);

                _fromTemplateChangedListeners.Add(listener);

                FromTemplateChangedEventManager.AddListener(source, listener);
            }
        }

        protected void RemoveFromTemplateChangedEventListener(IFlowFileChanged source, EventHandler<EventArgs> handler)
        {
            if (!DisableAllChangedEventInfrastructure)
            {
                if (_fromTemplateChangedListeners != null)
                {
                    // Only a listener registered through this node's add method can be found and
                    // removed here.
                    WeakEventListener<IFlowFileChanged, EventArgs> listener = _fromTemplateChangedListeners.LastOrDefault(l => l.Source == source && l.Handler == handler);

                    if (listener != null)
                    {
                        _fromTemplateChangedListeners.Remove(listener);
                        FromTemplateChangedEventManager.RemoveListener(source, listener);
                    }
                }
            }
        }

        private readonly object _errorDictionaryLockObject = new object();

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public void IncrementValidationSeverityCount(string propertyName, Severity severity)
        {
            // A null or empty property name is ignored, so these issues are never counted against
            // the node.
            if (string.IsNullOrEmpty(propertyName)) return;

            lock (_errorDictionaryLockObject)
            {
                if (_errorDictionary == null) _errorDictionary = new Dictionary<string, Dictionary<Severity, int>>();

                if (!_errorDictionary.ContainsKey(propertyName))
                {
                    // Seeding all three severities means an entry always holds exactly these keys.
                    // Any other Severity value then fails the ContainsKey check below and is not
                    // counted.
                    var severities = new Dictionary<Severity, int>() { { Severity.Error, 0 }, { Severity.Warning, 0 }, { Severity.Message, 0 } };
                    _errorDictionary.Add(propertyName, severities);
                }


                // A severity outside Error, Warning and Message changes nothing: no per-property
                // count, no node total, no notification.
                if (_errorDictionary[propertyName].ContainsKey(severity))
                {
                    int i = _errorDictionary[propertyName][severity];
                    _errorDictionary[propertyName][severity]++;
                    switch (severity)
                    {

                        case Severity.Error:
                            ErrorCount++;
                            break;
                        case Severity.Warning:
                            WarningCount++;
                            break;
                        case Severity.Message:
                            MessageCount++;
                            break;
                    }

                    // The notification fires only when this severity goes from 0 to 1 on the
                    // property. Old and new values are the same object, so the property itself has
                    // not changed; bound views are made to query the indexer again and pick up the
                    // new error state. Three errors reported in a row on "Name" raise one
                    // notification, not three.
                    if (i == 0)
                    {
                        object value = this.GetPropertyValue(propertyName);
                        VulcanOnPropertyChanged(propertyName, value, value);
                        OnNotificationTargetPropertyChanged(propertyName);
                    }
                }
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public void DecrementValidationSeverityCount(string propertyName, Severity severity)
        {
            lock (_errorDictionaryLockObject)
            {
                if (_errorDictionary != null && !string.IsNullOrEmpty(propertyName))
                {
                    if (_errorDictionary.ContainsKey(propertyName) && _errorDictionary[propertyName].ContainsKey(severity))
                    {
                        int i = _errorDictionary[propertyName][severity];
                        _errorDictionary[propertyName][severity]--;
                        switch (severity)
                        {

                            case Severity.Error:
                                ErrorCount--;
                                break;
                            case Severity.Warning:
                                WarningCount--;
                                break;
                            case Severity.Message:
                                MessageCount--;
                                break;
                        }

                        // Here i is the count before the decrement, so i == 1 means this severity
                        // has just dropped to zero. That is the only point where the indexer's
                        // answer can change on the way down, so the change is re-announced only
                        // here.
                        if (i == 1)
                        {
                            object value = GetPropertyValue(propertyName);
                            VulcanOnPropertyChanged(propertyName, value, value);
                            OnNotificationTargetPropertyChanged(propertyName);
                        }
                        // This runs after every decrement, so a property whose error, warning and
                        // message counts are all zero never stays in the dictionary.
                        TryCleanupDictionary(propertyName);
                    }
                }
            }
        }

        private void TryCleanupDictionary(string propertyName)
        {
            // All three keys can be read without a lookup check because every entry is created
            // with Error, Warning and Message seeded to zero.
            if (_errorDictionary[propertyName][Severity.Error] == 0 && _errorDictionary[propertyName][Severity.Warning] == 0 &&
                _errorDictionary[propertyName][Severity.Message] == 0)
            {
                _errorDictionary.Remove(propertyName);

                if (_errorDictionary.Count == 0)
                {
                    // When the last property leaves, the dictionary goes back to null. The
                    // increment path re-creates it, and the indexer and the decrement path both
                    // treat null as "no issues".
                    _errorDictionary = null;
                }
            }
        }

        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public int ErrorCount
        {
            get { return _errorCount; }
            protected set
            {
                if (_errorCount != value)
                {
                    int oldValue = _errorCount;
                    _errorCount = value;

                    // The count is stored even when tracking is disabled; only the change
                    // notifications are suppressed. A later read still returns the true total.
                    if (!ForceDisableIncrementalChangeTracking)
                    {
                        VulcanOnPropertyChanged("ErrorCount", oldValue, _errorCount);
                        OnNotificationTargetPropertyChanged("ErrorCount");
                    }
                }
            }
        }

        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public int WarningCount
        {
            get { return _warningCount; }
            protected set
            {
                if (_warningCount != value)
                {
                    int oldValue = _warningCount;
                    _warningCount = value;

                    if (!ForceDisableIncrementalChangeTracking)
                    {
                        VulcanOnPropertyChanged("WarningCount", oldValue, _warningCount);
                        OnNotificationTargetPropertyChanged("WarningCount");
                    }

                }
            }
        }

        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public int MessageCount
        {
            get { return _messageCount; }
            protected set
            {
                if (_messageCount != value)
                {
                    int oldValue = _messageCount;
                    _messageCount = value;

                    if (!ForceDisableIncrementalChangeTracking)
                    {
                        VulcanOnPropertyChanged("MessageCount", oldValue, _messageCount);
                        OnNotificationTargetPropertyChanged("MessageCount");
                    }

                }
            }
        }

        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public string this[string propertyName]
        {
            get
            {
                // When incremental tracking is disabled, every property reads as issue-free,
                // whatever the counts hold.
                if (ForceDisableIncrementalChangeTracking) return String.Empty;
                if (string.IsNullOrEmpty(propertyName)) return String.Empty;

                lock (_errorDictionaryLockObject)
                {
                    if (_errorDictionary != null && _errorDictionary.ContainsKey(propertyName))
                    {
                        // Error outranks Warning. A property with 1 error and 4 warnings
                        // reports "Error". Messages are counted but never reported here, so a
                        // property with only messages reports an empty string.
                        if (_errorDictionary[propertyName][Severity.Error] > 0) return  Enum.GetName(typeof(Severity), Severity.Error);
                        if (_errorDictionary[propertyName][Severity.Warning] > 0) return Enum.GetName(typeof(Severity), Severity.Warning);
                    }
                }
                return string.Empty;
            }
        }

        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public string Error
        {
            // The node-level error text is always empty. Issues are reported only per property
            // through the indexer.
            get { return string.Empty;}
        }

        /// <summary>
        /// Return the friendly type name of this AstNode type.
        /// </summary>
        public static string FriendlyTypeNameStatic
        {
            get { return "Node"; }
        }

        /// <summary>
        /// Return the friendly type name of the current AstNode.
        /// </summary>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public virtual string FriendlyTypeName
        {
            get { return AstNode.FriendlyTypeNameStatic; }
        }

        /// <summary>
        /// This method returns all root-level references for an AstNode.  For example, a Connection points
        /// to a ConnectionManager.  By using this method, you can discover all referenced ConnectionManagers
        /// and update them automatically if the naming conventions change.
        /// </summary>
        /// <returns>The collections of references in this node and its children.</returns>
        public virtual IEnumerable<Ixvatro.Utility.Tuples.Tuple<IFrameworkItem, string, IReferenceableItem>> GetAllItemsReferencedByDefinedSuccessors()
        {
            return new List<Ixvatro.Utility.Tuples.Tuple<IFrameworkItem, string, IReferenceableItem>>();
        }

        /// <summary>
        /// Parse the XElement representing this node into the node itself.  Child nodes of this node are created and
        /// parented appropriately. Attributes are iterated upon first so that any defaults can be set prior to processing
        /// within a node.
        /// 
        /// Subclasses should not override this method.  Instead, use ParseAttribute, ParseSelf, and ParseChild.
        /// </summary>
        /// <param name="element">The XML element that represents this node.</param>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal void Parse(XElement element, ParserContext context)
        {
            // The Emit flag is settled from the file type before any parse hook runs, so
            // attribute, self and child handlers all see its final value.
            UpdateEmittableNode();

            ParseNameValueMapping(element);

            // All attributes are handled before ParseSelf and before any child, so values and
            // defaults set from attributes are in place when the element as a whole and its
            // children are processed.
            foreach (XAttribute attribute in element.Attributes())
            {
                ParseAttribute(attribute, context);
            }

            ParseSelf(element, context);

            foreach (XElement child in element.Elements())
            {
                ParseChild(child, context);
            }
        }

        /// <summary>
        /// Parse the element based on the native AstNode and allow it to indicate how to bind itself.
        /// </summary>
        /// <param name="context">ParserContext, containing the element to parse, and an opportunity to add new nodes to the file.</param>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public void ParseInto(ParserContext context)
        {
            // A context that belongs to another item is ignored without error, and nothing is
            // parsed.
            if (context.FrameworkItem != this) return;
            Parse(context.XElement, context);
        }

        /// <summary>
        /// Drive the default binding behavior for a node and its XObjects.
        /// </summary>
        /// <returns>True if successful</returns>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public bool BindReference(SymbolTable symbolTable, BindingItem bindingItem)
        {
            // The binding item is taken apart into its property name, head-of-collection flag,
            // value, index and rebinding flag for the protected overload.
            return BindReference(symbolTable, bindingItem.PropertyName, bindingItem.AddToHeadOfCollectionByDefault,
                bindingItem.XValue, bindingItem.CollectionIndex, bindingItem.DisableXObjectRebinding);
        }

        private void UpdateEmittableNode()
        {
            // A node with no file keeps whatever Emit value it already has.
            if (BimlFile != null)
            {
                if (this is IEmittableAstNode node)
                {
                    var emittableItem = BimlFile.EmitType;
                    switch (emittableItem)
                    {
                        case XmlIRDocumentType.Model:
                            node.Emit = true;
                            break;
                        case XmlIRDocumentType.Diagram:
                        case XmlIRDocumentType.Xaml:
                        // Every non-model document type yields a node that is not emitted. Unknown
                        // values throw, which stops the parse that called this.
                        case XmlIRDocumentType.Configuration:
                            node.Emit = false;
                            break;
                        default:
                            throw new NotImplementedException("Unknown Emit Type");
                    }
                }
            }
        }

        /// <summary>
        /// Parse the specifc xml element attribute for this AstNode.
        /// </summary>
        protected virtual void ParseAttribute(XAttribute attribute, ParserContext context) { }
        /// <summary>
        /// Parse the current xml element after all attributes have been processed.
        /// </summary>
        protected virtual void ParseSelf(XElement selfElement, ParserContext context) { }
        /// <summary>
        /// Parse all child nodes of the current xml element.
        /// </summary>
        protected virtual void ParseChild(XElement child, ParserContext context) { }
        /// <summary>
        /// Perform the parse actions for a Name Value Mapping for this AstNode.
        /// </summary>
        protected virtual void ParseNameValueMapping(XElement element) { }

        /// <summary>
        /// Binds XObjects to ClrObjects. Returns false if the binding failed,
        /// but does not trigger event.  Binder will perform event trigger.
        /// </summary>
        /// <returns>False if binding failed.</returns>
        protected virtual bool BindReference(SymbolTable symbolTable, string propertyName, bool addToHeadOfCollectionByDefault, string value, int index, bool disableXObjectRebinding)
        {
            // The base node binds nothing and reports failure. Raising any event for that failure
            // is left to the binder.
            return false;
        }

        /// <summary>
        /// This method is used by the collection merging logic in AstNodeProperty to indicate when a merge will not remove
        /// the element from its parent collection and should be removed
        /// </summary>
        /// <param name="propertyName">Name of propery to remove from</param>
        /// <param name="collectionIndex">Index of child propertyCollection to remove</param>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public virtual void ForceNull(string propertyName, int collectionIndex) { return; }

        /// <summary>
        /// This method is used by Undo/redo to get the default value of a property and should not used outside of that context
        /// 
        /// </summary>
        public static object GetDefaultValue(string propertyName)
        {
            return null;
        }

        /// <summary>
        /// This method is used by Undo/redo to get the default value of a property and should not used outside of that context
        /// 
        /// </summary>
        public static T GetDefaultValue<T>(string propertyName)
        {
            // The base lookup yields null, which becomes null for reference and nullable types.
            // For a non-nullable value type, unboxing null throws NullReferenceException.
            return (T)GetDefaultValue(propertyName);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public virtual void GetBimlFragment(CulturedStringBuilder builder, int indentCount, bool includeDefaultNamespace)
        {
            string localName = GetSchemaLocalName();
            
            // The element is emitted self-closing when HasAnyBimlChildNodes is false. In that case
            // GetBimlChildFragment is never called, so derived types must keep the two overrides
            // consistent.
            builder.Append(indentCount, "<{0}", localName);
            
            GetBimlAttributeFragment(builder);

            // The namespace attribute is written after all other attributes and only when
            // requested. EmitAllXml never requests it.
            if (includeDefaultNamespace) builder.Append(" xmlns=\"http://schemas.ixvatro.com/SsisEmitter.xsd\"");

            if (!HasAnyBimlChildNodes())
            {
                builder.AppendLine(" />");
                return;
            }
            
            builder.AppendLine(">");
            // Children are written one indent level deeper, and the closing tag goes back to this
            // node's level.
            GetBimlChildFragment(builder, indentCount + 1);
            builder.AppendLine(indentCount, "</{0}>", localName);
        }

        protected virtual void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            
        }

        protected virtual bool GetBimlChildFragment(CulturedStringBuilder builder, int indentCount)
        {
            return false;
        }

        protected virtual bool HasAnyBimlChildNodes()
        {
            return false;
        }

        /// <summary>
        /// The interface member forwards to the inherited notification method, so both routes raise
        /// the same event.
        /// </summary>
        void IFrameworkItem.ForceNotifyPropertyChanged(string propertyName)
        {
            this.ForceNotifyPropertyChanged(propertyName);
        }
    }
}
