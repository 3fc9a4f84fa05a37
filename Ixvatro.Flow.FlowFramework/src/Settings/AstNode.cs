/*
 * Provides the abstract base for nodes in the settings tree. Each node holds a parent link, the
 * file it came from, a fresh Guid and the nearest enclosing scope boundary. Derived types supply
 * parsing, binding, XML and JSON output by overriding virtual hooks that do nothing here. Setting
 * ParentItem looks up ScopeBoundary again from the ancestors, which raises a property-changed
 * notification and then the ScopeBoundaryChanged event. Validation results are counted per
 * property and per severity under a lock, and those counts drive ErrorCount, WarningCount,
 * MessageCount and the string indexer. Tree queries such as ItemLabel, TreeDepth and
 * AncestorDistance all walk the ParentItem chain upward.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml.Linq;
using Ixvatro.Flow.FlowFramework.Files;
using Ixvatro.Flow.FlowFramework.Markup;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Flow.FlowFramework.Settings;
using Ixvatro.Flow.FlowFramework.Validation;
using Ixvatro.Utility.Collections;
using Ixvatro.Utility.Common;
using Ixvatro.Utility.ComponentModel;
using Ixvatro.Utility.EventListener;
using Ixvatro.Utility.Files;
using Ixvatro.Utility.Xml;

namespace Ixvatro.Flow.FlowFramework.Settings
{

    /// <summary>
    /// Abstract base whose virtual members mostly return null, false or empty results, or do
    /// nothing. Concrete node types override the parse, bind, emit, JSON and duplicate members to
    /// give them behaviour.
    /// </summary>
    [AstDoNotEmitXmlSchemaType]
    public abstract class AstNode : VulcanNotifyPropertyChanged, IBindableItem, IXObjectMappingProvider, IFrameworkItem, IValidationInfo, IVulcanCollectionParent, IGetJsonProvider
    {
        /// <summary>
        /// Backing field for BimlFile. Writes go through the property so that listeners are
        /// notified of the change.
        /// </summary>
        private BimlFile _bimlFile;
        /// <summary>
        /// Backing field for ParentItem. Assigning the property also recomputes _scopeBoundary
        /// unless IsScopeImported is set.
        /// </summary>
        private IFrameworkItem _parentItem;
        private IScopeBoundary _scopeBoundary;
        /// <summary>
        /// Maps a property name to counts for Error, Warning and Message. It is created lazily on
        /// the first increment and set back to null once the last entry is removed, so null means
        /// no counts are recorded. Every access is under _errorDictionaryLockObject.
        /// </summary>
        private Dictionary<string, Dictionary<Severity, int>> _errorDictionary;
        /// <summary>
        /// Running totals across all properties, changed in step with each increment or decrement
        /// of _errorDictionary.
        /// </summary>
        private int _errorCount;
        private int _warningCount;
        private int _messageCount;
        /// <summary>
        /// Each listener list is created on first registration and keeps the exact listener objects
        /// handed to the event managers, so that the matching Remove method can find the same
        /// instance and unregister it.
        /// </summary>
        private List<WeakEventListener<IFlowFileChanged, EventArgs>> _parseableChangedListeners;
        private List<WeakEventListener<IFrameworkItem, VulcanPropertyChangedEventArgs>> _scopeBoundaryChangedListeners;
        private List<WeakEventListener<IFlowFileChanged, EventArgs>> _parsePendingChangedListeners;
        private List<WeakEventListener<IFlowFileChanged, EventArgs>> _fromTemplateChangedListeners;
        /// <summary>
        /// Created on first read of ObjectTag. Until then it stays null, so nodes that never use
        /// tags carry no dictionary.
        /// </summary>
        private Dictionary<string, object> _objectTag;
        /// <summary>
        /// When true, the ParentItem setter leaves ScopeBoundary unchanged instead of looking it up
        /// from the new ancestors.
        /// </summary>
        protected bool IsScopeImported = false;
        /// <summary>
        /// Guards _errorDictionary and the counter updates made alongside it, in both the increment
        /// and decrement paths and in the indexer.
        /// </summary>
        private readonly object _errorDictionaryLockObject = new object();

        /// <summary>
        /// InitializeAstNode runs first, so Guid and UserDefinedItems exist before anything else
        /// touches the node. The file is copied from the parent only here, so a node built with a
        /// null parent has no BimlFile until one is assigned.
        /// </summary>
        protected AstNode(IFrameworkItem parentItem)
        {
            InitializeAstNode();

            // Each node gets its own XmlMapping bound to itself. InstantiateForMerge may later
            // clear its XPath.
            this.XmlMapping = new XmlMapping(this, null, -1);

            // Assigning through the setter, rather than the field, means the scope boundary is
            // already resolved from the parent's chain when construction ends.
            this.ParentItem = parentItem;

            if (parentItem != null)
            {
                this.BimlFile = parentItem.BimlFile;
            }
        }

        /// <summary>
        /// Empty extension points for duplication, collection rebinding and transformer merging.
        /// The base does nothing, so only overriding types react to these calls.
        /// </summary>
        public virtual void EnsureUserDefinedItemsArePopulatedForDuplication(IFrameworkItem currentDefinedNode)
        {
            // Intentionally left blank
        }

        public virtual void PreviewRebindReplacementToCollection(IEnumerable<IFrameworkItem> newItems)
        {
            // Intentionally left blank
        }

        public virtual void RebindReplacementToCollection(IEnumerable<IFrameworkItem> newItems)
        {
            // Intentionally left blank
        }

        public virtual void TransformerNotifyLocalMerging(bool addToHeadOfCollections, bool automaticallyCreatePaths)
        {
            // Intentionally left blank
        }

        public virtual void TransformerNotifyLocalMerged(string transformerPath, bool addToHeadOfCollections, bool automaticallyCreatePaths)
        {
            // Intentionally left blank
        }

        /// <summary>
        /// Assigned once per instance in InitializeAstNode, so every constructed node gets a new
        /// value. It is written to JSON whenever includeGuid is true.
        /// </summary>
        public Guid Guid { get; private set; }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public virtual object GetPropertyValue(string propertyName)
        {
            return null;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public void NotifySingletonPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Intentionally left blank
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public virtual void NotifyCollectionPropertyChanged(object sender, string propertyName, NotifyCollectionChangedEventArgs e)
        {
            // Intentionally left blank
        }
	
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public virtual void CopyFrom(IFrameworkItem frameworkItem, Engine.Binding.UnboundReferences unboundReferences)
        {
            // Intentionally left blank.  This is only overridden if a copy operation is required.
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public virtual void MergeFrom(IFrameworkItem frameworkItem, Engine.Binding.UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            // The binding items recorded for the source item are moved onto this node, so
            // references still waiting to be bound resolve against the merge target instead of the
            // source.
            HashSet<Engine.Binding.BindingItem> bindingItems = unboundReferences[frameworkItem];
            if(mergeBoundXObjects)
            {
                // Bound XObjects are merged only when requested, and always before the binding
                // items are reparented.
                Engine.Utility.MergeBoundXObjects(frameworkItem, this);
            }
            foreach (Engine.Binding.BindingItem item in bindingItems)
            {
                item.ParentItem = this;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public virtual void EmitXmlForAction(Engine.Actions.AstEnginePropertyAction action)
        {
            // Intentionally left blank.  Custom nodes can provide this functionality.
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public virtual void EmitXmlForProperty(String propertyName, int index)
        {
            // Intentionally left blank.  Custom nodes can provide this functionality.
        }

        private void InitializeAstNode()
        {
            UserDefinedItems = new List<IFrameworkItem>();
            Guid = System.Guid.NewGuid();
        }

        /// <summary>
        /// Builds a node of the given type under parentItem. Five known setting types are
        /// constructed directly. Any other type is created through reflection, and null is returned
        /// when no suitable constructor exists.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static AstNode Instantiate(Type type, IFrameworkItem parentItem)
        {
            if (type == typeof(BooleanSetting))
            {
                return new BooleanSetting(parentItem);
            }
            else if (type == typeof(Int32Setting))
            {
                return new Int32Setting(parentItem);
            }
            else if (type == typeof(Int64Setting))
            {
                return new Int64Setting(parentItem);
            }
            else if (type == typeof(StringSetting))
            {
                return new StringSetting(parentItem);
            }
            else if (type == typeof(Configuration))
            {
                return new Configuration(parentItem);
            }

            // Only a public instance constructor whose single parameter accepts IFrameworkItem is
            // found. The result is cast to AstNode, so the type must derive from AstNode.
            ConstructorInfo constructorInfo = type.GetConstructor(new[] { typeof(IFrameworkItem) });

            if (constructorInfo != null)
            {
                return (AstNode)constructorInfo.Invoke(new[] { parentItem });
            }

            return null;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        protected static AstNode InstantiateForMerge(Type type, IFrameworkItem parentItem, BimlFile bimlFile, bool forceDisableIncrementalChangeTracking)
        {
            AstNode item = AstNode.Instantiate(type, parentItem);

            if (item == null)
            {
                return null;  // We don't have a type mapping for the shortened name
            }

            // Set before the file is assigned. While true, the count setters raise no
            // notifications and the indexer returns an empty string.
            item.ForceDisableIncrementalChangeTracking = forceDisableIncrementalChangeTracking;
            
            // With a null bimlFile the node keeps whatever file the constructor copied from
            // parentItem, and its Emit value is left untouched.
            if (bimlFile != null)
            {
                if (!bimlFile.SupportIncrementalXmlEmission)
                {
                    // A file without incremental XML emission support leaves the node with no
                    // XPath in its mapping.
                    item.XmlMapping.XPath = null;
                }

                item.BimlFile = bimlFile;

                IEmittableAstNode emittable = item as IEmittableAstNode;
                if (emittable != null)
                {
                    // Source files mark the node for emission, while Include and Exclude files do
                    // not. Any other EmitType value throws, so adding a document type requires a
                    // case here and in UpdateEmittableNode.
                    switch (bimlFile.EmitType)
                    {
                        case XmlIRDocumentType.Source:
                            emittable.Emit = true;
                            break;
                        case XmlIRDocumentType.Include:
                            emittable.Emit = false;
                            break;
                        case XmlIRDocumentType.Exclude:
                            emittable.Emit = false;
                            break;
                        default:
                            throw new System.NotImplementedException(String.Format(CultureInfo.InvariantCulture, "Document Type {0} is not supported.", bimlFile.EmitType));
                    }
                }
            }

            return item;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public virtual void Validate(ValidationReporter validationReporter)
        {
            // Intentionally left blank
        }

        /// <summary>
        /// Returns a new collection filled from UserDefinedItems, so a caller can change it without
        /// affecting the node. AllDefinedSuccessors uses this method to find children, so overrides
        /// decide what the tree traversal visits.
        /// </summary>
        public virtual VulcanCollection<IFrameworkItem> DefinedAstNodes()
        {
            var list = new VulcanCollection<IFrameworkItem>();

            foreach (IFrameworkItem item in UserDefinedItems)
            {
                list.Add(item);
            }
            return list;
        }

        public virtual string GetSchemaLocalName()
        {
            return "AstNode";
        }

        /// <summary>
        /// Always a one-element list holding the current ScopeBoundary, which is null when no
        /// ancestor is an IScopeBoundary.
        /// </summary>
        public virtual IEnumerable<IScopeBoundary> BindingScopeBoundaries()
        {
            return new List<IScopeBoundary> { ScopeBoundary };
        }

        /// <summary>
        /// Every Duplicate overload and DuplicateHusk throw in the base, so each concrete node type
        /// has to override the ones its callers use.
        /// </summary>
        public virtual IFrameworkItem Duplicate()
        {
            throw new NotSupportedException("Cannot duplicate abstract IFrameworkElement class.  You are missing a Duplicate method on a non-abstract derived type.");
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public virtual IFrameworkItem Duplicate(Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            throw new NotSupportedException("Cannot duplicate abstract IFrameworkElement class.  You are missing a Duplicate method on a non-abstract derived type.");
        }

        public virtual IFrameworkItem Duplicate(IFrameworkItem parentItem)
        {
            throw new NotSupportedException("Cannot duplicate abstract IFrameworkElement class.  You are missing a Duplicate method on a non-abstract derived type.");
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public virtual IFrameworkItem Duplicate(IFrameworkItem parentItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            throw new NotSupportedException("Cannot duplicate abstract IFrameworkElement class.  You are missing a Duplicate method on a non-abstract derived type.");
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public virtual void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            // The target must be a non-null AstNode. After the check, the target's BimlFile is
            // cleared so the copy starts out attached to no file.
            if (targetItem == null || !typeof(AstNode).IsAssignableFrom(targetItem.GetType()))
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }
            targetItem.BimlFile = null;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public virtual IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            throw new NotSupportedException("Cannot duplicate abstract IFrameworkElement class.  You are missing a Duplicate method on a non-abstract derived type.");
        }

        public string GetJson()
        {
            // Although every option passed is false, this goes through the overload that turns on
            // includeGuid and includeScopedName. The base output is therefore the Guid field,
            // written as a leading space followed by "Guid": "<value>".
            return GetJson(false, false, false, false, false);
        }

        /// <summary>
        /// External form: camel-case names, and no Guid, scoped name, type, defaults, nulls or empty
        /// collections.
        /// </summary>
        public string GetExternalJson()
        {
            StringBuilder builder = new StringBuilder();
            bool includeLeadingComma = false;
            // With includeGuid and includeObjectType both false, the base implementation appends
            // nothing, so the result is empty unless an override writes fields.
            GetJson(builder, null, ref includeLeadingComma, false, false, true, false, false, false, false);

            return builder.ToString();
        }

        public string GetJson(bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            StringBuilder builder = new StringBuilder();
            bool includeLeadingComma = false;
            GetJson(builder, ref includeLeadingComma, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            return builder.ToString();
        }

        /// <summary>
        /// Returns everything in the builder, not just what this call appended. includeLeadingComma
        /// is passed by reference so that a caller writing several objects' fields into one builder
        /// gets the separating commas right.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public string GetJson(StringBuilder builder, ref bool includeLeadingComma, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            bool includeGuid = true;
            bool includeScopedName = true;
            GetJson(builder, null, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            return builder.ToString();
        }

        /// <summary>
        /// Writes name/value pairs without enclosing braces and sets includeLeadingComma after each
        /// one. For example, with includeObjectType, includeGuid and camelCaseNames all true, it
        /// writes "bimlObjectType": "StringSetting", "guid": "&lt;value&gt;". The remaining
        /// parameters are left for overrides to honour.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public virtual void GetJson(StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            if (includeObjectType)
            {
                string bimlObjectType = camelCaseNames ? "bimlObjectType" : "BimlObjectType";
                builder.AppendFormat("\"{0}\": \"{1}\"", bimlObjectType, GetType().Name);
                includeLeadingComma = true;
            }

            if (includeGuid)
            {

                string idTag = camelCaseNames ? "guid" : "Guid";
                builder.AppendFormat("{0} \"{1}\": \"{2}\"", includeLeadingComma ? "," : string.Empty, idTag, Guid);
                includeLeadingComma = true;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static ICustomAttributeProvider GetReflectionInfoFromXmlParsePath(string input)
        {
            int parseDelimiter = input.IndexOf("/", StringComparison.Ordinal);

            return null;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static IEnumerable<PropertyInfo> GetPotentialParentProperties()
        {
            var list = new List<PropertyInfo>();

            return list;
        }

        /// <summary>
        /// Gives false for null or for any value that is not an AstNode. At this level any two
        /// AstNode instances compare equal.
        /// </summary>
        public virtual bool StructureEquals(object value)
        {
            var astNode = value as AstNode;

            return astNode != null && StructureEquals(astNode);
        }

        private bool StructureEquals(AstNode value)
        {
            return true;
        }

        /// <summary>
        /// The element name comes from GetSchemaLocalName, so overriding that one method changes
        /// both the XName and the emitted XML tag.
        /// </summary>
        public XName GetXObjectName()
        {
            return XName.Get(this.GetSchemaLocalName(), "http://schemas.ixvatro.com/biml.xsd");
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public event EventHandler<VulcanPropertyChangedEventArgs> ScopeBoundaryChanged;

        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public IPropertyChangeNotificationTarget PropertyChangeNotificationTarget { get; set; }

        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override bool IsAstNodeReadOnly
        {
            get
            {
                // A node is read-only only when it belongs to a file that is not in-memory only,
                // and that file is either not parseable, has a parse pending, or has a template. A
                // node with no file, or in an in-memory file, is never read-only.
                return BimlFile != null && !BimlFile.IsInMemoryOnly && (!BimlFile.IsParseable || BimlFile.IsParsePending || BimlFile.HasTemplate);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public virtual void CustomValidate(ValidationReporter validationReporter)
        {
            // Intentionally left blank
        }

        /// <summary>
        /// Created on first read and kept for the life of the node. Entries are never cleared by
        /// the node itself.
        /// </summary>
        public Dictionary<string, object> ObjectTag
        {
            get
            {
                if (_objectTag == null)
                {
                    _objectTag = new Dictionary<string, object>();
                }

                return _objectTag;
            }
        }

        [Browsable(false)]
        public BimlFile BimlFile
        {
            get { return _bimlFile; }
            // Raises the change notification, with both the old and new file, only when the
            // assigned value differs from the stored one.
            set
            {
                if (_bimlFile != value)
                {
                    var oldValue = _bimlFile;
                    _bimlFile = value;

                    VulcanOnPropertyChanged("BimlFile", oldValue, _bimlFile);
                }
            }
        }

        /// <summary>
        /// Builds a dotted label by walking up from this node. Unnamed nodes add "&lt;Unnamed
        /// FriendlyTypeName&gt;" segments, and the walk stops at the first node with a non-empty
        /// ScopedName, which becomes the prefix. For example, unnamed A under unnamed B under a
        /// node named Root gives "Root.&lt;Unnamed B&gt;.&lt;Unnamed A&gt;".
        /// </summary>
        [Browsable(false)]
        public string ItemLabel
        {
            get
            {
                var repoPath = new System.Text.StringBuilder();

                for (var item = this as IFrameworkItem;
                     item != null;
                     item = item.ParentItem)
                {
                    var item1 = item as IReferenceableItem;

                    if (item1 != null && !String.IsNullOrEmpty(item1.ScopedName))
                    {
                        if (repoPath.Length > 0)
                        {
                            // Only a named ancestor joins its name to the collected unnamed
                            // segments. If this node itself is named, the label is just its
                            // ScopedName.
                            return item1.ScopedName + "." + repoPath;
                        }

                        return item1.ScopedName;
                    }

                    if (repoPath.Length > 0)
                    {
                        repoPath.Insert(0, '.');
                    }

                    repoPath.Insert(0, string.Format(CultureInfo.InvariantCulture,"<Unnamed {0}>", item.FriendlyTypeName));
                }

                // Reached only when no node in the chain has a ScopedName, so the label is made
                // entirely of unnamed segments.
                return repoPath.ToString();
            }
        }

        [Browsable(false)]
        [AstUndoIneligibleProperty]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public XmlMapping XmlMapping { get; set; }

        /// <summary>
        /// When true, the count setters still store new values but raise no notifications, and the
        /// indexer reports nothing.
        /// </summary>
        [Browsable(false)]
        [AstUndoIneligibleProperty]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public bool ForceDisableIncrementalChangeTracking {get; set; }

        /// <summary>
        /// Starts as an empty list in InitializeAstNode. The base DefinedAstNodes copies its
        /// contents.
        /// </summary>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public IList<IFrameworkItem> UserDefinedItems {get; private set; }

        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public IXObjectMappingProvider ParentXObjectMappingProvider
        {
            get { return ParentItem; }
        }

        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public IFlowFile FlowFile
        {
            get { return this.BimlFile; }
        }

        [Browsable(false)]
        public IFrameworkItem ParentItem
        {
            get { return _parentItem; }
            // Changing the parent does not change BimlFile. Only the constructor copies the file
            // from the parent.
            set
            {
                if (_parentItem != value)
                {
                    var oldValue = _parentItem;
                    _parentItem = value;

                    VulcanOnPropertyChanged("ParentItem", oldValue, _parentItem);

                    if (!IsScopeImported)
                    {
                        // The search starts at the parent, not at this node, so a node that is
                        // itself an IScopeBoundary still gets its nearest ancestor boundary.
                        ScopeBoundary = this.FirstParent<IScopeBoundary>();
                    }
                }
            }
        }

        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public virtual IScopeBoundary ScopeBoundary
        {
            get { return _scopeBoundary; }
            // Raises the generic property-changed notification first, then the
            // ScopeBoundaryChanged event, and only when the value actually changes.
            protected set
            {
                if (_scopeBoundary != value)
                {
                    var oldValue = _scopeBoundary;
                    _scopeBoundary = value;

                    VulcanOnPropertyChanged("ScopeBoundary", oldValue, _scopeBoundary);

                    OnScopeBoundaryChanged(oldValue, _scopeBoundary);
                }
            }
        }

        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public ISymbolTableProvider SymbolTableProvider
        {
            // Unlike ScopeBoundary, this search includes the node itself, so a node that provides
            // a symbol table returns itself.
            get { return this.FirstThisOrParent<ISymbolTableProvider>(); }
        }

        /// <summary>
        /// Starts the search at the parent and gives null for a root node.
        /// </summary>
        public TAstNode FirstParent<TAstNode>() where TAstNode : class
        {
            return ParentItem?.FirstThisOrParent<TAstNode>(null);
        }

        public TAstNode FirstParent<TAstNode>(Type attributeType) where TAstNode : class
        {
            return ParentItem?.FirstThisOrParent<TAstNode>(attributeType);
        }

        public TAstNode FirstThisOrParent<TAstNode>() where TAstNode : class
        {
            return this.FirstThisOrParent<TAstNode>(null);
        }

        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public int TreeDepth
        {
            // Counts this node as well, so a root has depth 1 and its child has depth 2.
            get
            {
                int depth = 0;

                for (var item = this as IFrameworkItem; item != null; item = item.ParentItem)
                {
                    depth++;
                }

                return depth;
            }
        }

        /// <summary>
        /// Compares by reference and includes the node itself, so a node counts as its own
        /// ancestor. A null ancestor gives false, because the loop stops before comparing against
        /// null.
        /// </summary>
        public bool IsDirectAncestor(IFrameworkItem ancestor)
        {
            for (var item = this as IFrameworkItem; item != null; item = item.ParentItem)
            {
                if (item == ancestor)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Lifts the deeper node until both are at the same depth, then steps both up together
        /// until they meet. The depth difference is not counted. For example, siblings under one
        /// parent give 1, and a node compared with its own grandparent gives 0. relative must not
        /// be null.
        /// </summary>
        public int AncestorDistance(IFrameworkItem relative)
        {
            int distance = 0;

            int thisDepth = this.TreeDepth;
            int relativeDepth = relative.TreeDepth;

            IFrameworkItem thisItem = this;
            IFrameworkItem relativeItem = relative;
            while (thisDepth > relativeDepth)
            {
                thisDepth--;
                thisItem = thisItem.ParentItem;
            }
            while (relativeDepth > thisDepth)
            {
                relativeDepth--;
                relativeItem = relativeItem.ParentItem;
            }

            // If the two nodes share no ancestor, both reach null together and the result equals
            // the common depth.
            while (thisItem != relativeItem)
            {
                distance++;
                thisItem = thisItem.ParentItem;
                relativeItem = relativeItem.ParentItem;
            }

            return distance;
        }

        /// <summary>
        /// Walks from this node upward and returns the first match of the requested type. When
        /// attributeType is given, a match must also pass CommonUtility.HasProperty for its runtime
        /// type, otherwise the search goes on to the next ancestor.
        /// </summary>
        public TAstNode FirstThisOrParent<TAstNode>(Type attributeType) where TAstNode : class
        {
            for (var item = this as IFrameworkItem; item != null; item = item.ParentItem)
            {
                var node = item as TAstNode;
                if (node != null)
                {
                    if(attributeType == null || CommonUtility.HasProperty(node.GetType(), attributeType))
                    {
                        return node;
                    }
                }
            }

            return null;
        }

        public IEnumerable<IFrameworkItem> AllDefinedSuccessors()
        {
            return this.AllDefinedSuccessors(true);
        }

        public IEnumerable<IFrameworkItem> AllDefinedSuccessors(bool includeCurrentNode)
        {
            // Visits children in depth-first preorder using each item's DefinedAstNodes.
            // includeCurrentNode decides whether this node itself is produced.
            return new GraphEnumerable<IFrameworkItem, IFrameworkItem>(this, GraphSearchAlgorithm.DepthFirstPreorder, delegate(IFrameworkItem item){ return item.DefinedAstNodes(); }, includeCurrentNode);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public string EmitAllXml()
        {
            var builder = new CulturedStringBuilder();

            // Starts at indent 0 without the default namespace attribute.
            GetBimlFragment(builder, 0, false);

            return builder.ToString();
        }
      
        protected void OnNotificationTargetPropertyChanged(string propertyName) 
        {
            // Notifications are forwarded only when a target is set, and they carry this node as
            // the sender.
            if(PropertyChangeNotificationTarget != null)
            {
                PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        protected void OnScopeBoundaryChanged(IScopeBoundary oldValue, IScopeBoundary newValue)
        {
            if (ScopeBoundaryChanged != null)
            {
                ScopeBoundaryChanged(this, new VulcanPropertyChangedEventArgs("ScopeBoundary", oldValue, newValue));
            }
        }

        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public virtual bool IsInBrokenLiveBimlScript
        {
            // The base always reports false and discards any value assigned.
            get { return false; }
            set { }
        }

        /// <summary>
        /// Registers a weak listener with the shared event manager and keeps it in the local list.
        /// While DisableAllChangedEventInfrastructure is true nothing is registered. Registering
        /// the same source and handler twice adds two listeners.
        /// </summary>
        protected void AddParseableChangedEventListener(IFlowFileChanged source, EventHandler<EventArgs> handler)
        {
            if (!DisableAllChangedEventInfrastructure)
            {
                if (_parseableChangedListeners == null)
                {
                    _parseableChangedListeners = new List<WeakEventListener<IFlowFileChanged, EventArgs>>();
                }

                var listener = new WeakEventListener<IFlowFileChanged, EventArgs>(source, handler);
                _parseableChangedListeners.Add(listener);
                EventManager.ParseableChangedEventManager.AddListener(source, listener);
            }
        }

        protected void RemoveParseableChangedEventListener(IFlowFileChanged source, EventHandler<EventArgs> handler)
        {
            if (!DisableAllChangedEventInfrastructure && _parseableChangedListeners != null)
            {
                // Matches by source and handler and removes the most recently added match, so each
                // call undoes one registration.
                var eventListener = _parseableChangedListeners.LastOrDefault(l => l.Source == source && l.Handler == handler);

                if (eventListener != null)
                {
                    _parseableChangedListeners.Remove(eventListener);
                    EventManager.ParseableChangedEventManager.RemoveListener(source, eventListener);
                }
            }
        }

        /// <summary>
        /// Same register-and-remember pattern as the parseable listeners, but for
        /// ScopeBoundaryChanged raised by another framework item.
        /// </summary>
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
                EventManager.ScopeBoundaryChangedEventManager.AddListener(source, listener);
            }
        }

        protected void RemoveScopeBoundaryChangedEventListener(IFrameworkItem source, EventHandler<VulcanPropertyChangedEventArgs> handler)
        {
            if (!DisableAllChangedEventInfrastructure && _scopeBoundaryChangedListeners != null)
            {
                var eventListener = _scopeBoundaryChangedListeners.LastOrDefault(l => l.Source == source && l.Handler == handler);

                if (eventListener != null)
                {
                    _scopeBoundaryChangedListeners.Remove(eventListener);
                    EventManager.ScopeBoundaryChangedEventManager.RemoveListener(source, eventListener);
                }
            }
        }

        /// <summary>
        /// Same pattern for the parse-pending change of a flow file.
        /// </summary>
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
                EventManager.ParsePendingChangedEventManager.AddListener(source, listener);
            }
        }

        protected void RemoveParsePendingChangedEventListener(IFlowFileChanged source, EventHandler<EventArgs> handler)
        {
            if (!DisableAllChangedEventInfrastructure && _parsePendingChangedListeners != null)
            {
                var eventListener = _parsePendingChangedListeners.LastOrDefault(l => l.Source == source && l.Handler == handler);

                if (eventListener != null)
                {
                    _parsePendingChangedListeners.Remove(eventListener);
                    EventManager.ParsePendingChangedEventManager.RemoveListener(source, eventListener);
                }
            }
        }

        /// <summary>
        /// Same pattern for the from-template change of a flow file.
        /// </summary>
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
                EventManager.FromTemplateChangedEventManager.AddListener(source, listener);
            }
        }

        protected void RemoveFromTemplateChangedEventListener(IFlowFileChanged source, EventHandler<EventArgs> handler)
        {
            if (!DisableAllChangedEventInfrastructure && _fromTemplateChangedListeners != null)
            {
                var eventListener = _fromTemplateChangedListeners.LastOrDefault(l => l.Source == source && l.Handler == handler);

                if (eventListener != null)
                {
                    _fromTemplateChangedListeners.Remove(eventListener);
                    EventManager.FromTemplateChangedEventManager.RemoveListener(source, eventListener);
                }
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public void IncrementValidationSeverityCount(string propertyName, Severity severity)
        {
            if (String.IsNullOrEmpty(propertyName))
            {
                return;
            }

            lock (_errorDictionaryLockObject)
            {
                if (_errorDictionary == null)
                {
                    _errorDictionary = new Dictionary<string, Dictionary<Severity, int>>();
                }

                if (!_errorDictionary.ContainsKey(propertyName))
                {
                    var errorCount = new Dictionary<Severity, int>
                    {
                        {Severity.Error, 0},
                        {Severity.Warning, 0},
                        {Severity.Message, 0}
                    };

                    _errorDictionary.Add(propertyName, errorCount);
                }

                // A severity other than Error, Warning or Message finds no key here, so it is
                // ignored completely and no total changes.
                if (_errorDictionary[propertyName].ContainsKey(severity))
                {
                    int oldCount = _errorDictionary[propertyName][severity];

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

                    // Notifies only when this severity goes from 0 to 1 for the property. The
                    // value passed is unchanged; the notification only tells listeners to read the
                    // property's state again. Notifications are raised while the lock is held.
                    if (oldCount == 0)
                    {
                        var value = GetPropertyValue(propertyName);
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
                if (!(_errorDictionary == null 
                    || String.IsNullOrEmpty(propertyName)
                    || !_errorDictionary.ContainsKey(propertyName)
                    || !_errorDictionary[propertyName].ContainsKey(severity)))
                {
                    int oldCount = _errorDictionary[propertyName][severity];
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
                    // Mirrors the increment path: notifies when this severity's count for the
                    // property drops from 1 to 0.
                    if (oldCount == 1)
                    {
                        var value = GetPropertyValue(propertyName);
                        VulcanOnPropertyChanged(propertyName, value, value);
                        OnNotificationTargetPropertyChanged(propertyName);
                    }

                    // Called while the lock is still held, so the cleanup sees the same state as
                    // the decrement.
                    TryCleanupDictionary(propertyName);
                }
            }
        }

        /// <summary>
        /// Removes a property whose three counts are all zero, and drops the whole dictionary when
        /// no property remains. It relies on every entry holding all three severity keys, which the
        /// increment path guarantees.
        /// </summary>
        private void TryCleanupDictionary(string propertyName)
        {
            if ((_errorDictionary[propertyName][Severity.Error] == 0)
                && (_errorDictionary[propertyName][Severity.Warning] == 0)
                && (_errorDictionary[propertyName][Severity.Message] == 0))
            {
                _errorDictionary.Remove(propertyName);

                if (_errorDictionary.Count == 0)
                {
                    _errorDictionary = null;
                }
            }
        }

        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public int ErrorCount
        {
            get
            {
                return _errorCount;
            }
            // Only the validation counters and derived types can set this. When incremental change
            // tracking is disabled, the new value is stored but no notification is raised.
            protected set
            {
                if(_errorCount != value)
                {
                    int oldValue = _errorCount;
                    _errorCount = value;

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
            get
            {
                return _warningCount;
            }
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
            get
            {
                return _messageCount;
            }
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
            // The result is "Error" if any error is counted,
            // otherwise "Warning" if any warning is. Messages alone, disabled change tracking or
            // an empty name give an empty string.
            get
            {
                if (!ForceDisableIncrementalChangeTracking
                    && !String.IsNullOrEmpty(propertyName))
                {
                    // Read under the same lock the counters use, so the reported severity matches
                    // the counts at that moment.
                    lock (_errorDictionaryLockObject)
                    {
                        if (_errorDictionary != null && _errorDictionary.ContainsKey(propertyName))
                        {
                            // Ensure that if there are any errors, even zero other Severity, we return that value.
                            if (_errorDictionary[propertyName][Severity.Error] > 0)
                            {
                                return Enum.GetName(typeof(Severity), Severity.Error);
                            }
                            if (_errorDictionary[propertyName][Severity.Warning] > 0)
                            {
                                return Enum.GetName(typeof(Severity), Severity.Warning);
                            }
                        }
                    }
                }

                return String.Empty;
            }
        }

        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public string Error
        {
            // Always empty. Per-property validation state is exposed through the string indexer
            // instead.
            get
            {
                return string.Empty;
            }
        }


        /// <summary>
        /// A constant. ItemLabel uses it, through FriendlyTypeName, to name unnamed base nodes.
        /// </summary>
        public static string FriendlyTypeNameStatic
        {
            get { return "AstNode"; }
        }
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public virtual string FriendlyTypeName
        {
            get { return FriendlyTypeNameStatic; }
        }

        /// <summary>
        /// The base reports no referenced items. Derived types add their references in overrides.
        /// </summary>
        public virtual IEnumerable<Ixvatro.Utility.Tuples.Tuple<IFrameworkItem, string, IReferenceableItem>> GetAllItemsReferencedByDefinedSuccessors()
        {
            var referencedItems = new List<Ixvatro.Utility.Tuples.Tuple<IFrameworkItem, string, IReferenceableItem>>();

            return referencedItems;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal void Parse(XElement element, Engine.ParserContext context)
        {
            UpdateEmittableNode();
            ParseNameValueMapping(element);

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

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public void ParseInto(Ixvatro.Flow.FlowFramework.Engine.ParserContext context)
        {
            // Returns silently when the context was built for another item, so nothing is parsed
            // into the wrong node.
            if (context.FrameworkItem != this)
            {
                return;
            }

            Parse(context.XElement, context);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public bool BindReference(Engine.Binding.SymbolTable symbolTable, Engine.Binding.BindingItem bindingItem)
        {
            // Unpacks the binding item into the virtual overload. In the base that overload
            // returns false, meaning nothing was bound.
            return BindReference(symbolTable, bindingItem.PropertyName, bindingItem.AddToHeadOfCollectionByDefault, bindingItem.XValue, bindingItem.CollectionIndex, bindingItem.DisableXObjectRebinding);
        }

        /// <summary>
        /// Sets Emit from the file's EmitType, in the same way as InstantiateForMerge, but reads
        /// the file through the emittable interface. It does nothing without a file or when the
        /// node is not an IEmittableAstNode.
        /// </summary>
        private void UpdateEmittableNode()
        {
            if(BimlFile != null)
            {
                IEmittableAstNode emittable = this as IEmittableAstNode;

                if (emittable != null)
                {
                    switch (emittable.BimlFile.EmitType)
                    {
                        case XmlIRDocumentType.Source:
                            {
                                emittable.Emit = true;
                                return;
                            }
                        case XmlIRDocumentType.Include:
                        case XmlIRDocumentType.Exclude:
                            {
                                emittable.Emit = false;
                                return;
                            }
                        default:
                            {
                                // Any document type other than Source, Include or Exclude stops
                                // the parse with an exception.
                                throw new NotImplementedException("Unknown Emit Type");
                            }
                    }
                }
            }
        }

        protected virtual void ParseAttribute(XAttribute attribute, Engine.ParserContext context)
        {
            // custom logic added by sub classes is placed here
        }

        protected virtual void ParseSelf(XElement selfElement, Engine.ParserContext context)
        {
            // custom logic added by sub classes is placed here
        }

        protected virtual void ParseChild(XElement child, Engine.ParserContext context)
        {
            // custom logic added by sub classes is placed here
        }

        protected virtual void ParseNameValueMapping(XElement element)
        {
            // custom logic added by sub classes is placed here
        }

        protected virtual bool BindReference(Engine.Binding.SymbolTable symbolTable, string propertyName, bool addToHeadOfCollectionByDefault, string value, int index, bool disableXObjectRebinding)
        {
            // custom logic added by sub classes is placed here

            return false;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public virtual void ForceNull(string propertyName, int collectionIndex)
        {
            // Intentionally left blank.  This will be overridden if ForceNullable attributes are in use.
        }

        /// <summary>
        /// The base has no defaults and returns null for every name.
        /// </summary>
        public static object GetDefaultValue(string propertyName)
        {
            return null;
        }

        public static T GetDefaultValue<T>(string propertyName) 
        {
            // For a non-nullable value type T, unboxing the null result throws, so this overload
            // is only usable with reference or nullable types at this level.
            return (T)GetDefaultValue(propertyName);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public virtual void GetBimlFragment(CulturedStringBuilder builder, int indentCount, bool includeDefaultNamespace)
        {
            string elementName = this.GetSchemaLocalName();

            builder.Append(indentCount, "<{0}", elementName);

            GetBimlAttributeFragment(builder);

            if (includeDefaultNamespace)
            {
                builder.Append(" xmlns=\"http://schemas.ixvatro.com/Settings.xsd\"");
            }

            // HasAnyBimlChildNodes and GetBimlChildFragment must agree with each other. This
            // method ignores the result of GetBimlChildFragment, so a true answer with no children
            // written still yields an open and a close tag.
            if (!HasAnyBimlChildNodes())
            {
                builder.AppendLine(" />");
            }
            else
            {
                builder.AppendLine(">");

                GetBimlChildFragment(builder, indentCount + 1);

                builder.AppendLine(indentCount, "</{0}>", elementName);
            }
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
        /// The interface call is forwarded to the inherited ForceNotifyPropertyChanged on this
        /// node.
        /// </summary>
        void IFrameworkItem.ForceNotifyPropertyChanged(string propertyName)
        {
            this.ForceNotifyPropertyChanged(propertyName);
        }
    }
}
