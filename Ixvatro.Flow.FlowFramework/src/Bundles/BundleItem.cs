/*
 * Defines the abstract base for every node in a bundle tree. Each node keeps a parent link, an
 * owning BimlFile, a per-instance Guid and a scope boundary, and the ParentItem setter recomputes
 * that boundary from the new ancestors. Walks up the parent chain supply labels, depths, ancestor
 * tests, distances and typed lookups. Parsing runs attribute, self and child hooks in a fixed
 * order, and XML and JSON emission write the shared fragments while derived types supply the rest.
 * Validation counts per property and severity sit in a locked nested dictionary that feeds the
 * total counters and the IDataErrorInfo indexer, and the weak listener helpers register with the
 * event managers unless the global switch turns that off.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Collections.Specialized;
using System.Reflection;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Ixvatro.Flow.FlowFramework;
using Ixvatro.Flow.FlowFramework.Engine;
using Ixvatro.Flow.FlowFramework.Engine.Actions;
using Ixvatro.Flow.FlowFramework.Engine.Binding;
using Ixvatro.Flow.FlowFramework.EventManager;
using Ixvatro.Flow.FlowFramework.Files;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Flow.FlowFramework.Validation;
using Ixvatro.Utility.Collections;
using Ixvatro.Utility.ComponentModel;
using Ixvatro.Utility.Xml;
using Ixvatro.Utility.EventListener;
using Ixvatro.Utility.Common;
using Ixvatro.Utility.Files;
using Ixvatro.Flow.FlowFramework.Bundles;

using Ixvatro.Flow.FlowFramework.Markup;

namespace Ixvatro.Flow.FlowFramework.Bundles
{
    [AstDoNotEmitXmlSchemaType]
    public abstract class BundleItem : VulcanNotifyPropertyChanged, IBindableItem, IXObjectMappingProvider, IFrameworkItem, INotifyPropertyChanged, IValidationInfo, IDataErrorInfo, IVulcanCollectionParent, IVulcanNotifyPropertyChanged, IPropertyChangeNotificationTarget, IGetJsonProvider
    {
        /// <summary>
        /// Owning file. IsAstNodeReadOnly, FlowFile and the emit flag set during parsing all read
        /// it; it is null until inherited from the parent or assigned.
        /// </summary>
        private BimlFile _bimlFile;
        /// <summary>
        /// Backing field for ParentItem; every upward walk in this class follows this link until it
        /// reaches null.
        /// </summary>
        private IFrameworkItem _parentItem;
        /// <summary>
        /// Nearest ancestor implementing IScopeBoundary, refreshed by the ParentItem setter unless
        /// IsScopeImported is set.
        /// </summary>
        private IScopeBoundary _scopeBoundary;
        // For tracking changes for settings validation
        private Dictionary<string, Dictionary<Severity, int>> _errorDictionary;
        /// <summary>
        /// Running totals over all properties, kept in step with _errorDictionary by the increment
        /// and decrement methods through the ErrorCount, WarningCount and MessageCount setters.
        /// </summary>
        private int _errorCount;
        private int _warningCount;
        private int _messageCount;
        /// <summary>
        /// Each list keeps the exact WeakEventListener instances handed to an event manager, so the
        /// matching Remove method can pass the same instance back when it unregisters. Lists are
        /// created on first add.
        /// </summary>
        private List<WeakEventListener<IFlowFileChanged, EventArgs>> _parseableChangedListeners;
        private List<WeakEventListener<IFrameworkItem, VulcanPropertyChangedEventArgs>> _scopeBoundaryChangedListeners;
        private List<WeakEventListener<IFlowFileChanged, EventArgs>> _parsePendingChangedListeners;
        private List<WeakEventListener<IFlowFileChanged, EventArgs>> _fromTemplateChangedListeners;
        /// <summary>
        /// Created lazily by the ObjectTag getter, so it stays null on items that never use tags.
        /// </summary>
        private Dictionary<string, object> _objectTag;
        /// <summary>
        /// When true, changing ParentItem leaves ScopeBoundary untouched, so a boundary set by
        /// other means is kept.
        /// </summary>
        protected bool IsScopeImported;
        /// <summary>
        /// Single lock that serialises the validation dictionary updates and the indexer reads.
        /// </summary>
        private readonly object _errorDictionaryLockObject = new object();

        /// <summary>
        /// Order matters here. InitializeAstNode runs first so the Guid and UserDefinedItems exist
        /// before any change notification. XmlMapping is created next, and then assigning
        /// ParentItem raises its change and computes ScopeBoundary from the parent's ancestors.
        /// With a null parent, BimlFile stays null.
        /// </summary>
        protected BundleItem(IFrameworkItem parentItem) : base()
        {
            InitializeAstNode();

            // A fresh mapping for this item only; InstantiateForMerge may later clear its XPath
            // when the target file cannot emit XML incrementally.
            XmlMapping = new XmlMapping(this, null, -1);

            ParentItem = parentItem;

            if (parentItem != null)
            {
                // Inherits the parent's file through the setter, which raises a BimlFile change
                // only if the reference actually differs.
                BimlFile = parentItem.BimlFile;
            }
        }

        public void PreviewRebindReplacementToCollection(IEnumerable<IFrameworkItem> newItems)
        {
        }

        public void RebindReplacementToCollection(IEnumerable<IFrameworkItem> newItems)
        {
        }

        public void TransformerNotifyLocalMerging(bool addToHeadOfCollections, bool automaticallyCreatePaths)
        {
        }

        public void TransformerNotifyLocalMerged(string transformerPath, bool addToHeadOfCollections, bool automaticallyCreatePaths)
        {
        }
        public void EnsureUserDefinedItemsArePopulatedForDuplication(IFrameworkItem currentDefinedNode)
        {
        }
        public Guid Guid
        {
            get;
            private set;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public virtual object GetPropertyValue(string propertyName)
        {
            return null;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public void NotifySingletonPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public virtual void NotifyCollectionPropertyChanged(object sender, string propertyName, NotifyCollectionChangedEventArgs e)
        {
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public virtual void CopyFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences)
        {
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public virtual void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            // for all items that are still bound to the existing item in the list
            // being merged, we now want them bound to the location of the done
            // list merging, so we'll update them to point to the new parent item 
            // that should merge together with this one when the calling method
            // performs the merge on this item's collection.
            HashSet<BindingItem> referencedBindingItems = unboundReferences[frameworkItem];

            // Bound XObjects move from the incoming item onto this one only when the caller asks
            // for it. The reparenting of binding items below happens either way.
            if (mergeBoundXObjects)
            {
                Engine.Utility.MergeBoundXObjects(frameworkItem, this);
            }

            // Every binding item recorded against the incoming item now names this item as its
            // parent, so later binding resolves against the merged node.
            foreach (BindingItem bindingItem in referencedBindingItems)
            {
                bindingItem.ParentItem = this;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public virtual void EmitXmlForAction(AstEnginePropertyAction action)
        {
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public virtual void EmitXmlForProperty(string propertyName, int index)
        {
        }

        /// <summary>
        /// Runs once per construction, so every instance, duplicates included, gets its own Guid;
        /// GetJson emits that Guid when includeGuid is set.
        /// </summary>
        private void InitializeAstNode()
        {
            UserDefinedItems = new List<IFrameworkItem>();
            this.Guid = Guid.NewGuid();
        }

        /// <summary>
        /// Builds a node of the requested type with the given parent. The listed bundle types are
        /// matched by exact type equality and constructed directly, so a subclass of one of them is
        /// not caught by these branches and falls through to reflection. Reflection looks for a
        /// public constructor taking a single IFrameworkItem. If none exists the result is null,
        /// and a found constructor whose type does not derive from BundleItem fails at the cast.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static BundleItem Instantiate(Type type, IFrameworkItem parentItem)
        {           
            if (type == typeof(NamedBundleItem))
            {
                return new NamedBundleItem(parentItem);
            }
            else if (type == typeof(BundleBooleanSetting))
            {
                return new BundleBooleanSetting(parentItem);
            }
            else if (type == typeof(BundleInt32Setting))
            {
                return new BundleInt32Setting(parentItem);
            }
            else if (type == typeof(BundleInt64Setting))
            {
                return new BundleInt64Setting(parentItem);
            }
            else if (type == typeof(BundleStringSetting))
            {
                return new BundleStringSetting(parentItem);
            }
            else if (type == typeof(BundleSelectSetting))
            {
                return new BundleSelectSetting(parentItem);
            }
            else if (type == typeof(BundleExtensionPoint))
            {
                return new BundleExtensionPoint(parentItem);
            }
            else if (type == typeof(BundleExtensionPointParameter))
            {
                return new BundleExtensionPointParameter(parentItem);
            }
            else if (type == typeof(BundleFileEntry))
            {
                return new BundleFileEntry(parentItem);
            }
            else if (type == typeof(BundleRoot))
            {
                return new BundleRoot(parentItem);
            }
            else if (type == typeof(BundleSettingCategory))
            {
                return new BundleSettingCategory(parentItem);
            }
            else if (type == typeof(BundleExtensionPointCategory))
            {
                return new BundleExtensionPointCategory(parentItem);
            }
            else if (type == typeof(BundleExtensionPointOutput))
            {
                return new BundleExtensionPointOutput(parentItem);
            }
            else if (type == typeof(BundleSelectSettingDataBoundOptions))
            {
                return new BundleSelectSettingDataBoundOptions(parentItem);
            }
            else if (type == typeof(BundleSettingPermittedValue))
            {
                return new BundleSettingPermittedValue(parentItem);
            }
            else if (type == typeof(BundleSettingTrigger))
            {
                return new BundleSettingTrigger(parentItem);
            }
            else if (type == typeof(BundleSettingTriggerSetter))
            {
                return new BundleSettingTriggerSetter(parentItem);
            }
            else if (type == typeof(BundleExtensionPointNewFileTemplate))
            {
                return new BundleExtensionPointNewFileTemplate(parentItem);
            }

            // Fallback for types outside the list above; GetConstructor with a one-element type
            // array matches only a public instance constructor with exactly that parameter.
            ConstructorInfo ctor = type.GetConstructor(new Type[]
            {
                    typeof(IFrameworkItem)
            });

            if (ctor != null)
            {
                ConstructorInfo itemConstructor = ctor;
                object[] parameters = new object[]
                {
                        parentItem
                };

                return (BundleItem) itemConstructor.Invoke(parameters);
            }

            return null;
        }

        /// <summary>
        /// Creation path used when merging. It first builds the node with Instantiate, so a
        /// parent-inherited BimlFile is already set, and then lets the explicit bimlFile argument
        /// override it. A null from Instantiate is returned unchanged without touching any
        /// settings. Change tracking is configured before the file is assigned, so the BimlFile
        /// change raised here already honours that setting.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        protected static BundleItem InstantiateForMerge(Type type, IFrameworkItem parentItem, BimlFile bimlFile , bool forceDisableIncrementalChangeTracking)
        {
            BundleItem newItem = Instantiate(type, parentItem);

            if (newItem != null)
            {
                newItem.ForceDisableIncrementalChangeTracking = forceDisableIncrementalChangeTracking;

                if (bimlFile != null)
                {
                    if (!bimlFile.SupportIncrementalXmlEmission)
                    {
                        // A file that cannot emit incrementally gets no XPath on the new node, so
                        // no XML location is tied to it.
                        newItem.XmlMapping.XPath = null;
                    }

                    newItem.BimlFile = bimlFile;

                    if (newItem is IEmittableAstNode emittableNode)
                    {
                        // Source files mark emittable nodes for emission, while Include and
                        // Exclude files clear the flag. Any other document type throws, whereas
                        // UpdateEmittableNode also treats the value after Exclude as non-emitting.
                        switch (bimlFile.EmitType)
                        {
                            case XmlIRDocumentType.Source:
                                emittableNode.Emit = true;
                                break;
                            case XmlIRDocumentType.Include:
                                emittableNode.Emit = false;
                                break;
                            case XmlIRDocumentType.Exclude:
                                emittableNode.Emit = false;
                                break;
                            default:
                                throw new NotImplementedException(String.Format(CultureInfo.InvariantCulture, "Document Type {0} is not supported.", bimlFile.EmitType));
                        }
                    }
                }
            }

            return newItem;
        }

        

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public virtual void Validate(ValidationReporter validationReporter)
        {
        }

        /// <summary>
        /// Returns a new collection filled from UserDefinedItems, so callers can change it without
        /// altering the node's own list. AllDefinedSuccessors uses it as the child function of its
        /// breadth-first walk.
        /// </summary>
        public virtual VulcanCollection<IFrameworkItem> DefinedAstNodes()
        {
            VulcanCollection<IFrameworkItem> returnCollection = new VulcanCollection<IFrameworkItem>();

            foreach (IFrameworkItem t in UserDefinedItems)
            {
                returnCollection.Add(t);
            }

            return returnCollection;
        }

        public virtual string GetSchemaLocalName()
        {
            return "AstNode";
        }

        /// <summary>
        /// Always a one-element list holding the current ScopeBoundary, even when that boundary is
        /// null.
        /// </summary>
        public virtual IEnumerable<IScopeBoundary> BindingScopeBoundaries()
        {
            return new List<IScopeBoundary>
            {
                    this.ScopeBoundary
            };
        }

        /// <summary>
        /// Each Duplicate overload and DuplicateHusk throw here, so every concrete type that is
        /// ever duplicated has to override them.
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

        /// <summary>
        /// The target must be non-null and assignable to BundleItem, otherwise an ArgumentException
        /// is thrown. The only base-level effect on the target is clearing its BimlFile.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public virtual void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            if ((targetItem == null) || (!typeof(BundleItem).IsAssignableFrom(targetItem.GetType())))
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

        /// <summary>
        /// All five flags are false, so the overload below forces Guid and scoped name on. At this
        /// level the result is just the Guid pair with a PascalCase key and a leading space, for
        /// example ` "Guid": "…"`, with no braces.
        /// </summary>
        public string GetJson()
        {
            return GetJson(false,
                    false,
                    false,
                    false,
                    false);
        }

        /// <summary>
        /// Uses camelCase, leaves out Guid, scoped name and object type, and skips defaults, nulls
        /// and empty collections. Since the base GetJson writes only the type and Guid fields, this
        /// returns an empty string unless a derived type appends more.
        /// </summary>
        public string GetExternalJson()
        {
            StringBuilder jsonBuilder = new StringBuilder();

            bool includeLeadingComma = false;

            this.GetJson(builder: jsonBuilder,
                overrideProperties: null,
                includeLeadingComma: ref includeLeadingComma,
                includeGuid: false,
                includeScopedName: false,
                camelCaseNames: true,
                includeObjectType: false,
                includeDefaultValues: false,
                includeNullValues: false,
                includeEmptyCollections: false);

            return jsonBuilder.ToString();
        }

        /// <summary>
        /// Starts a new builder with the comma flag off, so the output holds only this item's
        /// fields.
        /// </summary>
        public string GetJson(bool camelCaseNames,
                bool includeObjectType,
                bool includeDefaultValues,
                bool includeNullValues,
                bool includeEmptyCollections)
        {
            StringBuilder jsonBuilder = new StringBuilder();

            bool includeLeadingComma = false;

            this.GetJson(builder: jsonBuilder,
                        includeLeadingComma: ref includeLeadingComma,
                        camelCaseNames: camelCaseNames,
                        includeObjectType: includeObjectType,
                        includeDefaultValues: includeDefaultValues,
                        includeNullValues: includeNullValues,
                        includeEmptyCollections: includeEmptyCollections);

            return jsonBuilder.ToString();
        }

        /// <summary>
        /// Always forces includeGuid and includeScopedName on. It returns the whole builder,
        /// including anything earlier callers appended, not only this item's part.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public string GetJson(StringBuilder builder,
                ref bool includeLeadingComma,
                bool camelCaseNames,
                bool includeObjectType,
                bool includeDefaultValues,
                bool includeNullValues,
                bool includeEmptyCollections)
        {
            bool includeGuid = true;

            bool includeScopedName = true;

            this.GetJson(builder: builder,
                    overrideProperties: null,
                    includeLeadingComma: ref includeLeadingComma,
                    includeGuid: includeGuid,
                    includeScopedName: includeScopedName,
                    camelCaseNames: camelCaseNames,
                    includeObjectType: includeObjectType,
                    includeDefaultValues: includeDefaultValues,
                    includeNullValues: includeNullValues,
                    includeEmptyCollections: includeEmptyCollections);

            return builder.ToString();
        }

        /// <summary>
        /// Emits the Json for this item. "includeLeadingComma" will be changed to be 
        /// true after json for this item has been emitted so that any subsequent builder
        /// use will emit the correct comma format.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public virtual void GetJson(StringBuilder builder,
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
            // The type name is written first and never gets a preceding comma. Setting the flag
            // afterwards makes every later field start with ", ".
            if (includeObjectType)
            {
                var key = camelCaseNames ? "bimlObjectType" : "BimlObjectType";

                builder.AppendFormat("\"{0}\": \"{1}\"",
                        key,
                        GetType().Name);

                includeLeadingComma = true;
            }

            // Example with includeObjectType and camelCaseNames on a BundleRoot:
            // `"bimlObjectType": "BundleRoot", "guid": "…"`. The comma comes from the flag set
            // just above, and this field sets it again for whatever follows.
            if (includeGuid)
            {
                var key = camelCaseNames ? "guid" : "Guid";

                builder.AppendFormat("{0} \"{1}\": \"{2}\"",
                        includeLeadingComma ? "," : string.Empty,
                        key,
                        Guid);

                includeLeadingComma = true;
            }
        }

        /// <summary>
        /// Returns null for every input; a null input throws at IndexOf before that.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static ICustomAttributeProvider GetReflectionInfoFromXmlParsePath(string input)
        {
            int index = input.IndexOf("/", StringComparison.Ordinal);

            return null;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static IEnumerable<PropertyInfo> GetPotentialParentProperties()
        {
            return new List<PropertyInfo>();
        }

        /// <summary>
        /// False for null or for anything that is not a BundleItem. Otherwise the private overload
        /// returns true, so at this level any two BundleItems compare structurally equal.
        /// </summary>
        public virtual bool StructureEquals(object value)
        {
            BundleItem newValue = value as BundleItem;

            if (newValue == null)
            {
                return false;
            }

            return StructureEquals(newValue);
        }

        private bool StructureEquals(BundleItem value)
        {
            return true;
        }

        /// <summary>
        /// Combines GetSchemaLocalName with a fixed schema namespace, so a derived type that
        /// overrides the local name changes the XName as well.
        /// </summary>
        public XName GetXObjectName()
        {
            return XName.Get(GetSchemaLocalName(), "http://schemas.ixvatro.com/biml.xsd");
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public event EventHandler<VulcanPropertyChangedEventArgs> ScopeBoundaryChanged;

        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public IPropertyChangeNotificationTarget PropertyChangeNotificationTarget { get; set; }

        /// <summary>
        /// An item is read-only only when it has a file that is not in-memory only and that file is
        /// unparseable, has a parse pending, or has a template. Items without a file, or in an
        /// in-memory file, stay editable.
        /// </summary>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override bool IsAstNodeReadOnly
        {
            get
            {
                return BimlFile != null && !BimlFile.IsInMemoryOnly && (!BimlFile.IsParseable || BimlFile.IsParsePending || BimlFile.HasTemplate);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public virtual void CustomValidate(ValidationReporter validationReporter)
        {
        }

        /// <summary>
        /// Never returns null; the dictionary is created on the first read.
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

        /// <summary>
        /// The setter compares references, so assigning an equal but distinct file still counts as
        /// a change and raises the notification.
        /// </summary>
        [Browsable(false)]
        public BimlFile BimlFile
        {
            get
            {
                return _bimlFile;
            }

            set
            {
                if (!ReferenceEquals(_bimlFile, value))
                {
                    BimlFile oldValue = _bimlFile;

                    _bimlFile = value;

                    VulcanOnPropertyChanged("BimlFile", oldValue, _bimlFile);
                }
            }
        }

        /// <summary>
        /// Walks upward from this item. At the first item with a non-empty ScopedName it returns
        /// that name plus whatever unnamed segments were collected below it. Example: an unnamed
        /// item whose parent has ScopedName "R.P" gives "R.P.&lt;Unnamed BundleItem&gt;". If no
        /// ancestor has a name, the label is the chain of unnamed segments from the root down.
        /// </summary>
        [Browsable(false)]
        public string ItemLabel
        {
            get
            {
                StringBuilder itemLabel = new StringBuilder();

                for (IFrameworkItem item = this; item != null; item = item.ParentItem)
                {
                    if ((item is IReferenceableItem referenceableItem) && !String.IsNullOrEmpty(referenceableItem.ScopedName))
                    {
                        if (itemLabel.Length > 0)
                        {
                            return referenceableItem.ScopedName + "." + itemLabel;
                        }
                        else
                        {
                            return referenceableItem.ScopedName;
                        }
                    }

                    // Each new segment is inserted at the front, so the dot goes in before it to
                    // separate it from the segments already collected below.
                    if (itemLabel.Length > 0)
                    {
                        itemLabel.Insert(0, '.');
                    }

                    itemLabel.Insert(0, String.Format(CultureInfo.InvariantCulture, "<Unnamed {0}>", item.FriendlyTypeName));
                }

                return itemLabel.ToString();
            }
        }

        [Browsable(false)]
        [AstUndoIneligibleProperty]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public XmlMapping XmlMapping
        {
            get;
            set;
        }

        /// <summary>
        /// Set the value of this property to true to disable both the update of this AstNode's XElement and raising property changed events.
        /// </summary>
        [Browsable(false)]
        [AstUndoIneligibleProperty]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public bool ForceDisableIncrementalChangeTracking
        {
            get;
            set;
        }

        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public IList<IFrameworkItem> UserDefinedItems
        {
            get;
            private set;
        }

        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public IXObjectMappingProvider ParentXObjectMappingProvider
        {
            get
            {
                return ParentItem;
            }
        }

        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public IFlowFile FlowFile
        {
            get
            {
                return BimlFile;
            }
        }

        [Browsable(false)]
        public IFrameworkItem ParentItem
        {
            get
            {
                return _parentItem;
            }

            // The ParentItem change is raised before ScopeBoundary is recomputed, so handlers of
            // that change still see the old boundary.
            set
            {
                if (!ReferenceEquals(_parentItem, value))
                {
                    IFrameworkItem oldValue = _parentItem;

                    _parentItem = value;

                    VulcanOnPropertyChanged("ParentItem", oldValue, _parentItem);

                    if (!IsScopeImported)
                    {
                        // The lookup starts at the new parent, so an item that is itself an
                        // IScopeBoundary never becomes its own boundary. A null parent yields a
                        // null boundary.
                        ScopeBoundary = this.FirstParent<IScopeBoundary>();
                    }
                }
            }
        }

        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public virtual IScopeBoundary ScopeBoundary
        {
            get
            {
                return _scopeBoundary;
            }

            // Fires the general property change first and then the dedicated ScopeBoundaryChanged
            // event, and only when the reference actually changes.
            protected set
            {
                if (!ReferenceEquals(_scopeBoundary, value))
                {
                    IScopeBoundary oldValue = _scopeBoundary;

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
            // Recomputed on every read. It starts with this item, so a node that implements
            // ISymbolTableProvider returns itself.
            get
            {
                return this.FirstThisOrParent<ISymbolTableProvider>();
            }
        }

        /// <summary>
        /// Skips this item and searches from the parent upward; returns null for a root.
        /// </summary>
        public TAstNode FirstParent<TAstNode>() where TAstNode : class
        {
            if (ParentItem != null)
            {
                return ParentItem.FirstThisOrParent<TAstNode>(null);
            }

            return null;
        }

        public TAstNode FirstParent<TAstNode>(Type attributeType) where TAstNode : class
        {
            if (ParentItem != null)
            {
                return ParentItem.FirstThisOrParent<TAstNode>(attributeType);
            }

            return null;
        }

        public TAstNode FirstThisOrParent<TAstNode>() where TAstNode : class
        {
            return this.FirstThisOrParent<TAstNode>(null);
        }

        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public int TreeDepth
        {
            // Counts this item and all its ancestors, so a root has depth 1 and its child depth 2.
            // The cost grows with the depth on every read.
            get
            {
                int i = 0;

                for (IFrameworkItem item = this; item != null; item = item.ParentItem)
                {
                    i++;
                }

                return i;
            }
        }

        /// <summary>
        /// The walk starts at this item, so an item counts as its own ancestor. A null argument
        /// never matches and gives false.
        /// </summary>
        public bool IsDirectAncestor(IFrameworkItem ancestor)
        {
            for (IFrameworkItem item = this; item != null; item = item.ParentItem)
            {
                if (ReferenceEquals(item, ancestor))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// First lifts the deeper item until both sit at the same depth, then steps both up
        /// together until they meet, counting only those paired steps. Example: root A with
        /// children B and D, and C under B. C.AncestorDistance(D) lifts C to B, then B and D differ
        /// once before both reach A, so the result is 1. If relative is an ancestor of this item
        /// the result is 0. Items in separate trees meet at null and return their shared depth. A
        /// null relative throws at relative.TreeDepth.
        /// </summary>
        public int AncestorDistance(IFrameworkItem relative)
        {
            int distance = 0;

            int depth1 = TreeDepth;
            int depth2 = relative.TreeDepth;

            IFrameworkItem item1 = this;
            IFrameworkItem item2 = relative;

            while (depth1 > depth2)
            {
                depth1--;
                item1 = item1.ParentItem;
            }

            while (depth2 > depth1)
            {
                depth2--;
                item2 = item2.ParentItem;
            }

            while (!ReferenceEquals(item1, item2))
            {
                distance++;

                item1 = item1.ParentItem;
                item2 = item2.ParentItem;
            }

            return distance;
        }

        /// <summary>
        /// Returns the nearest item, starting with this one, that casts to TAstNode and, when
        /// attributeType is given, also passes CommonUtility.HasProperty on its runtime type.
        /// Returns null if none does.
        /// </summary>
        public TAstNode FirstThisOrParent<TAstNode>(Type attributeType) where TAstNode : class
        {
            for (IFrameworkItem item = this; item != null; item = item.ParentItem)
            {
                TAstNode castNode = item as TAstNode;

                if (castNode != null)
                {
                    if (attributeType == null || CommonUtility.HasProperty(castNode.GetType(), attributeType))
                    {
                        return castNode;
                    }
                }
            }

            return null;
        }

        public IEnumerable<IFrameworkItem> AllDefinedSuccessors()
        {
            return AllDefinedSuccessors(includeCurrentNode: true);
        }

        /// <summary>
        /// A breadth-first walk using DefinedAstNodes as the child source, so only user-defined
        /// items are reached.
        /// </summary>
        public IEnumerable<IFrameworkItem> AllDefinedSuccessors(bool includeCurrentNode)
        {
            return new GraphEnumerable<IFrameworkItem, IFrameworkItem>(this, GraphSearchAlgorithm.BreadthFirst, t => t.DefinedAstNodes(), includeCurrentNode);
        }

        /// <summary>
        /// Emits from indent 0 without the default namespace attribute, through the same
        /// GetBimlFragment path that derived types extend.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public string EmitAllXml()
        {
            CulturedStringBuilder myXmlTemplate = new CulturedStringBuilder();
            GetBimlFragment(myXmlTemplate, 0, false);
            return myXmlTemplate.ToString();
        }

        protected void OnNotificationTargetPropertyChanged(string propertyName)
        {
            // Skipped when no target is attached; otherwise the target hears about the change as a
            // singleton property change.
            if (PropertyChangeNotificationTarget != null)
            {
                PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        protected void OnScopeBoundaryChanged(IScopeBoundary oldValue, IScopeBoundary newValue)
        {
            if (this.ScopeBoundaryChanged != null)
            {
                this.ScopeBoundaryChanged(this, new VulcanPropertyChangedEventArgs(nameof(ScopeBoundary), oldValue, newValue));
            }
        }

        /// <summary>
        /// Always false at this level, and the setter throws the assigned value away.
        /// </summary>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public virtual bool IsInBrokenLiveBimlScript
        {
            get
            {
                return false;
            }

            set
            {

            }
        }

        protected void AddParseableChangedEventListener(IFlowFileChanged source, EventHandler<EventArgs> handler)
        {
            // When the global switch disables change infrastructure, nothing is recorded, so a
            // later Remove also finds nothing. Adding the same source and handler twice creates
            // two separate listeners.
            if (!VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
            {
                if (_parseableChangedListeners == null)
                {
                    _parseableChangedListeners = new System.Collections.Generic.List<Ixvatro.Utility.EventListener.WeakEventListener<IFlowFileChanged, EventArgs>>();
                }

                // The listener is kept locally and also registered with the manager, and the same
                // instance must be used later for RemoveListener.
                Ixvatro.Utility.EventListener.WeakEventListener<IFlowFileChanged, EventArgs> listener = new Ixvatro.Utility.EventListener.WeakEventListener<IFlowFileChanged, EventArgs>(source, handler);

                _parseableChangedListeners.Add(listener);

                Ixvatro.Flow.FlowFramework.EventManager.ParseableChangedEventManager.AddListener(source, listener);
            }
        }

        protected void RemoveParseableChangedEventListener(IFlowFileChanged source, EventHandler<EventArgs> handler)
        {
            if (!VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
            {
                if (_parseableChangedListeners != null)
                {
                    // Matches on source reference and handler equality and takes the most recent
                    // entry, so each call removes one registration even if the pair was added
                    // several times.
                    var listenerEntry = _parseableChangedListeners.LastOrDefault(l => ReferenceEquals(l.Source, source) && l.Handler == handler);

                    if (listenerEntry != null)
                    {
                        _parseableChangedListeners.Remove(listenerEntry);

                        Ixvatro.Flow.FlowFramework.EventManager.ParseableChangedEventManager.RemoveListener(source, listenerEntry);
                    }
                }
            }
        }

        /// <summary>
        /// Same pattern as the parseable helpers, but for ScopeBoundaryChanged of another item
        /// through ScopeBoundaryChangedEventManager.
        /// </summary>
        protected void AddScopeBoundaryChangedEventListener(IFrameworkItem source, EventHandler<VulcanPropertyChangedEventArgs> handler)
        {
            if (!VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
            {
                if (_scopeBoundaryChangedListeners == null)
                {
                    _scopeBoundaryChangedListeners = new System.Collections.Generic.List<Ixvatro.Utility.EventListener.WeakEventListener<IFrameworkItem, VulcanPropertyChangedEventArgs>>();
                }

                Ixvatro.Utility.EventListener.WeakEventListener<IFrameworkItem, VulcanPropertyChangedEventArgs> listener = new Ixvatro.Utility.EventListener.WeakEventListener<IFrameworkItem, VulcanPropertyChangedEventArgs>(source, handler);

                _scopeBoundaryChangedListeners.Add(listener);

                Ixvatro.Flow.FlowFramework.EventManager.ScopeBoundaryChangedEventManager.AddListener(source, listener);
            }
        }

        protected void RemoveScopeBoundaryChangedEventListener(IFrameworkItem source, EventHandler<VulcanPropertyChangedEventArgs> handler)
        {
            if (!VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
            {
                if (_scopeBoundaryChangedListeners != null)
                {
                    var listenerEntry = _scopeBoundaryChangedListeners.LastOrDefault(l => ReferenceEquals(l.Source, source) && l.Handler == handler);

                    if (listenerEntry != null)
                    {
                        _scopeBoundaryChangedListeners.Remove(listenerEntry);

                        Ixvatro.Flow.FlowFramework.EventManager.ScopeBoundaryChangedEventManager.RemoveListener(source, listenerEntry);
                    }
                }
            }
        }

        /// <summary>
        /// Same pattern, tracking a file's parse-pending changes through
        /// ParsePendingChangedEventManager with its own list.
        /// </summary>
        protected void AddParsePendingChangedEventListener(IFlowFileChanged source, EventHandler<EventArgs> handler)
        {
            if (!VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
            {
                if (_parsePendingChangedListeners == null)
                {
                    _parsePendingChangedListeners = new System.Collections.Generic.List<Ixvatro.Utility.EventListener.WeakEventListener<IFlowFileChanged, EventArgs>>();
                }

                Ixvatro.Utility.EventListener.WeakEventListener<IFlowFileChanged, EventArgs> listener = new Ixvatro.Utility.EventListener.WeakEventListener<IFlowFileChanged, EventArgs>(source, handler);

                _parsePendingChangedListeners.Add(listener);

                Ixvatro.Flow.FlowFramework.EventManager.ParsePendingChangedEventManager.AddListener(source, listener);
            }
        }

        protected void RemoveParsePendingChangedEventListener(IFlowFileChanged source, EventHandler<EventArgs> handler)
        {
            if (!VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
            {
                if (_parsePendingChangedListeners != null)
                {
                    var listenerEntry = _parsePendingChangedListeners.LastOrDefault(l => ReferenceEquals(l.Source, source) && l.Handler == handler);

                    if (listenerEntry != null)
                    {
                        _parsePendingChangedListeners.Remove(listenerEntry);

                        Ixvatro.Flow.FlowFramework.EventManager.ParsePendingChangedEventManager.RemoveListener(source, listenerEntry);
                    }
                }
            }
        }

        /// <summary>
        /// Same pattern, tracking template changes on a file through
        /// FromTemplateChangedEventManager with its own list.
        /// </summary>
        protected void AddFromTemplateChangedEventListener(IFlowFileChanged source, EventHandler<EventArgs> handler)
        {
            if (!VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
            {
                if (_fromTemplateChangedListeners == null)
                {
                    _fromTemplateChangedListeners = new System.Collections.Generic.List<Ixvatro.Utility.EventListener.WeakEventListener<IFlowFileChanged, EventArgs>>();
                }

                Ixvatro.Utility.EventListener.WeakEventListener<IFlowFileChanged, EventArgs> listener = new Ixvatro.Utility.EventListener.WeakEventListener<IFlowFileChanged, EventArgs>(source, handler);

                _fromTemplateChangedListeners.Add(listener);

                Ixvatro.Flow.FlowFramework.EventManager.FromTemplateChangedEventManager.AddListener(source, listener);
            }
        }

        protected void RemoveFromTemplateChangedEventListener(IFlowFileChanged source, EventHandler<EventArgs> handler)
        {
            if (!VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
            {
                if (_fromTemplateChangedListeners != null)
                {
                    var listenerEntry = _fromTemplateChangedListeners.LastOrDefault(l => ReferenceEquals(l.Source, source) && l.Handler == handler);

                    if (listenerEntry != null)
                    {
                        _fromTemplateChangedListeners.Remove(listenerEntry);

                        Ixvatro.Flow.FlowFramework.EventManager.FromTemplateChangedEventManager.RemoveListener(source, listenerEntry);
                    }
                }
            }
        }

        /// <summary>
        /// Records one validation result for a property. Null or empty names are ignored. A first
        /// result for a property creates an entry with all three severities at zero. Both the
        /// per-property count and the matching total go up. Example: the first Error on "Name"
        /// moves its Error count from 0 to 1, ErrorCount rises by 1, and a "Name" change is raised.
        /// A second Error raises only the ErrorCount change.
        /// </summary>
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
                    Dictionary<Severity, int> temp = new Dictionary<Severity, int>
                    {
                            { Severity.Error, 0 },
                            { Severity.Warning, 0 },
                            { Severity.Message, 0 }
                    };

                    _errorDictionary.Add(propertyName, temp);
                }

                // Only the three seeded severities are counted; any other Severity value is
                // neither counted nor notified.
                if (_errorDictionary[propertyName].ContainsKey(severity))
                {
                    int oldvalue = _errorDictionary[propertyName][severity];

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

                    // Only the change from zero to one affects the indexer result. The change is
                    // raised with the current value as both old and new value, so bound views read
                    // the indexer again without the property value itself changing.
                    if (oldvalue == 0)
                    {
                        object propertyValue = GetPropertyValue(propertyName);
                        VulcanOnPropertyChanged(propertyName, propertyValue, propertyValue);

                        OnNotificationTargetPropertyChanged(propertyName);
                    }
                }
            }
        }

        /// <summary>
        /// Reverses one increment. Nothing happens unless the property already has an entry
        /// containing this severity, so a decrement before any increment is ignored.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public void DecrementValidationSeverityCount(string propertyName, Severity severity)
        {
            lock (_errorDictionaryLockObject)
            {
                if (_errorDictionary != null &&
                        !String.IsNullOrEmpty(propertyName) &&
                        _errorDictionary.ContainsKey(propertyName) &&
                        _errorDictionary[propertyName].ContainsKey(severity))
                {
                    int oldValue = _errorDictionary[propertyName][severity];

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

                    // A count falling from one to zero is the moment the indexer stops flagging
                    // this severity, so bound views are told to read it again.
                    if (oldValue == 1)
                    {
                        object propertyValue = GetPropertyValue(propertyName);
                        VulcanOnPropertyChanged(propertyName, propertyValue, propertyValue);

                        OnNotificationTargetPropertyChanged(propertyName);
                    }

                    // Runs inside the lock after every decrement, so the dictionary only holds
                    // entries with at least one nonzero count.
                    TryCleanupDictionary(propertyName);
                }
            }
        }

        /// <summary>
        /// Called only while the lock is held and the entry exists. It drops the property once all
        /// three counts are zero, and drops the whole dictionary once no property remains,
        /// restoring the empty state the indexer and increment expect.
        /// </summary>
        private void TryCleanupDictionary(string propertyName)
        {
            if (_errorDictionary[propertyName][Severity.Error] == 0 &&
                    _errorDictionary[propertyName][Severity.Warning] == 0 &&
                    _errorDictionary[propertyName][Severity.Message] == 0)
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

            // The new value is always stored. When ForceDisableIncrementalChangeTracking is set,
            // the change and the notification-target call are skipped, so listeners may hold a
            // stale count. WarningCount and MessageCount follow the same rule.
            protected set
            {
                if (_errorCount != value)
                {
                    int oldValue = _errorCount;
                    _errorCount = value;

                    if (!ForceDisableIncrementalChangeTracking)
                    {
                        VulcanOnPropertyChanged(nameof(ErrorCount), oldValue, _errorCount);

                        OnNotificationTargetPropertyChanged(nameof(ErrorCount));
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
                        VulcanOnPropertyChanged(nameof(WarningCount), oldValue, _warningCount);

                        OnNotificationTargetPropertyChanged(nameof(WarningCount));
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
                        VulcanOnPropertyChanged(nameof(MessageCount), oldValue, _messageCount);

                        OnNotificationTargetPropertyChanged(nameof(MessageCount));
                    }
                }
            }
        }

        /// <summary>
        /// Returns whether the property has a validation error or warning.
        /// Returns Error or Warning when the property has that level of validation information, otherwise an empty string.
        ///
        /// This is used to show that a UI is invalid and inform data-binding so that it can appopriately fail
        /// and show an error about the UI being invalid (usually shown via field being outlined red).
        /// </summary>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public string this[string propertyName]
        {
            // Error takes precedence over Warning. Message counts never flag a field. When
            // tracking is disabled, or nothing was ever counted, every property reads as valid.
            get
            {
                if (!ForceDisableIncrementalChangeTracking &&
                        !String.IsNullOrEmpty(propertyName))
                {
                    lock (_errorDictionaryLockObject)
                    {
                        // Reads under the same lock as the increment and decrement methods, so a
                        // half-updated entry is never seen.
                        if (_errorDictionary != null && _errorDictionary.ContainsKey(propertyName))
                        {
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

                return string.Empty;
            }
        }

        /// <summary>
        /// Returns why an error occurred. Always empty.
        ///
        /// This is used by IDataErrorInfo.
        /// </summary>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public string Error
        {
            get
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// The base name used in ItemLabel's "&lt;Unnamed …&gt;" segments unless a derived type
        /// overrides FriendlyTypeName.
        /// </summary>
        public static string FriendlyTypeNameStatic
        {
            get
            {
                return "BundleItem";
            }
        }

        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public virtual string FriendlyTypeName
        {
            get
            {
                return BundleItem.FriendlyTypeNameStatic;
            }
        }

        public virtual IEnumerable<Ixvatro.Utility.Tuples.Tuple<IFrameworkItem, string, IReferenceableItem>> GetAllItemsReferencedByDefinedSuccessors()
        {
            return new List<Ixvatro.Utility.Tuples.Tuple<IFrameworkItem, string, IReferenceableItem>>();
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal void Parse(XElement element, ParserContext context)
        {
            // Sets the emit flag from the current file before any hook runs, so the hooks already
            // see it.
            UpdateEmittableNode();

            // Implementation Note: Though the ordering seems weird, it's
            // critical that it remain the same. Effectively these are
            // the BimlStages, though it would be nice to have stronger
            // structure in the code to enforce these than needing to be
            // careful not to mess up the order. 

            // We need to determine what name/value mapping we're going to use
            // when processing the attributes, so this is not subclassed.
            ParseNameValueMapping(element);

            // Attributes go through ParseAttribute one by one in document order, after the
            // name/value mapping has been chosen.
            foreach (XAttribute attribute in element.Attributes())
            {
                ParseAttribute(attribute, context);
            }

            // ParseSelf runs after all attributes and before any child, so it can rely on
            // attribute values already being set.
            ParseSelf(element, context);

            // Only direct child elements are handed to ParseChild; any deeper parsing is left to
            // that hook.
            foreach (XElement child in element.Elements())
            {
                ParseChild(child, context);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public void ParseInto(ParserContext context)
        {
            // A context that belongs to another item is ignored silently instead of raising an
            // error.
            if (!ReferenceEquals(context.FrameworkItem, this))
            {
                return;
            }

            Parse(context.XElement, context);
        }

        /// <summary>
        /// BindReference: Given a property name in this class, try to find an
        /// item that matches the xValue value. If we want to add stuff to the
        /// head of the collection, we should do it here directly (obviously, we
        /// can't do list.Remove and list.Insert(0, item) or the first part will
        /// kill the IXObject. The way to avoid this is to remove the item from
        /// the collection, set the contents of the replace item, then add it to
        /// the head of the list.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public bool BindReference(SymbolTable symbolTable, BindingItem bindingItem)
        {
            // Unpacks the binding item's fields into the protected overload, which a derived type
            // overrides to do the actual binding.
            return BindReference(symbolTable, bindingItem.PropertyName, bindingItem.AddToHeadOfCollectionByDefault, bindingItem.XValue, bindingItem.CollectionIndex, bindingItem.DisableXObjectRebinding);
        }

        /// <summary>
        /// Updates the emittable element and determines if the object will be flagged for emit during file generation.
        /// </summary>
        private void UpdateEmittableNode()
        {
            // With no file nothing changes, and the emit flag keeps its earlier value.
            if (BimlFile != null)
            {
                IEmittableAstNode emittable = this as IEmittableAstNode;

                if (emittable != null)
                {
                    // Source sets emission on. Include, Exclude and the enum value after Exclude
                    // turn it off, and any other value throws.
                    switch (((IFrameworkItem) emittable).BimlFile.EmitType)
                    {
                        case XmlIRDocumentType.Source:
                            emittable.Emit = true;
                            break;
                        case XmlIRDocumentType.Include:
                        case XmlIRDocumentType.Exclude:
                        case XmlIRDocumentType.Exclude + 1:
                            emittable.Emit = false;
                            break;
                        default:
                            throw new NotImplementedException("Unknown Emit Type");
                    }
                }
            }
        }

        protected virtual void ParseAttribute(XAttribute attribute, ParserContext context)
        {
        }

        protected virtual void ParseSelf(XElement selfElement, ParserContext context)
        {
        }

        protected virtual void ParseChild(XElement child, ParserContext context)
        {
        }

        /// <summary>
        /// Implement this in the derived class and if want to bind properties
        /// that are based on attributes we need to crack the attributes names
        /// here via the AstNamedSchemaValue attribute. This should be used
        /// prior to ParseElement so that ParseElement can try to add all
        /// properties in XML final XML order.
        /// </summary>
        protected virtual void ParseNameValueMapping(XElement element)
        {
        }

        /// <summary>
        /// The base returns false, meaning no property of this name was bound.
        /// </summary>
        protected virtual bool BindReference(SymbolTable symbolTable, string propertyName, bool addToHeadOfCollectionByDefault, string value, int index, bool disableXObjectRebinding)
        {
            return false;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public virtual void ForceNull(string propertyName, int collectionIndex)
        {
        }

        /// <summary>
        /// Always null at this level.
        /// </summary>
        public static object GetDefaultValue(string propertyName)
        {
            return null;
        }

        public static T GetDefaultValue<T>(string propertyName)
        {
            // For a reference type T this returns null. For a non-nullable value type, unboxing
            // the null throws a NullReferenceException.
            return (T) GetDefaultValue(propertyName);
        }

        /// <summary>
        /// Writes the opening tag at the given indent, then the attributes from the hook, then the
        /// optional namespace attribute. With no child nodes it closes the tag inline, for example
        /// `&lt;AstNode /&gt;`; otherwise it writes the children one level deeper and then the
        /// closing tag at the original indent.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public virtual void GetBimlFragment(CulturedStringBuilder builder, int indentCount, bool includeDefaultNamespace)
        {
            string localName = this.GetSchemaLocalName();

            builder.Append(indentCount, "<{0}", localName);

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
            else
            {
                builder.AppendLine(">");
            }

            // The hook's return value is ignored here; HasAnyBimlChildNodes alone decides whether
            // a closing tag is written.
            GetBimlChildFragment(builder, indentCount + 1);

            builder.AppendLine(indentCount, "</{0}>", localName);
        }

        /// <summary>
        /// new it for attributes
        /// </summary>
        protected virtual void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
        }

        /// <summary>
        /// new it for child nodes that are Lists (like text of script tags)
        /// </summary>
        protected virtual bool GetBimlChildFragment(CulturedStringBuilder builder, int indentCount)
        {
            // The base writes nothing and returns false.
            return false;
        }

        /// <summary>
        /// Returns true if the token has legitimate child Biml Nodes.
        /// </summary>
        /// <returns>True if legitimate child Biml Nodes are detected</returns>
        protected virtual bool HasAnyBimlChildNodes()
        {
            // The base reports no children, so base-level output is always a self-closing element.
            return false;
        }

        void IFrameworkItem.ForceNotifyPropertyChanged(string propertyName)
        {
            // The explicit interface member just forwards to the inherited notifier, so callers
            // using IFrameworkItem get the same notification.
            base.ForceNotifyPropertyChanged(propertyName);
        }

    }
}
