/*
 * Provides the abstract base for items in a parent-linked tree: each item keeps its parent, the
 * file it belongs to and its nearest scope boundary, and offers walks up the chain (first matching
 * ancestor, depth, common-ancestor distance) and down through defined child items. Parsing runs in
 * a fixed order: emit flag, name/value mapping, attributes, the element itself, then child
 * elements, and derived types fill the empty hooks. Per-property validation counts are kept under
 * a lock in a nested dictionary; they feed the ErrorCount, WarningCount and MessageCount totals
 * and the string indexer used for data-error display. It also keeps weak-listener bookkeeping for
 * four change events, a factory that creates items from a type, and base JSON and XML-fragment
 * writers that subclasses extend.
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

using Ixvatro.Flow.FlowFramework.Engine;
using Ixvatro.Flow.FlowFramework.Engine.Binding;
using Ixvatro.Flow.FlowFramework.Engine.Actions;
using Ixvatro.Flow.FlowFramework.EventManager;
using Ixvatro.Flow.FlowFramework.Files;
using Ixvatro.Flow.FlowFramework.Markup;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Flow.FlowFramework.Validation;
using Ixvatro.Flow.FlowFramework.CoreModel.Framework;
using Ixvatro.Flow.FlowFramework.CoreModel.Workflow;
using Ixvatro.Utility.Collections;
using Ixvatro.Utility.ComponentModel;
using Ixvatro.Utility.Xml;
using Ixvatro.Utility.Common;
using Ixvatro.Utility.EventListener;
using Ixvatro.Utility.Files;

namespace Ixvatro.Flow.FlowFramework.CoreModel
{
    /// <summary>
    /// Most members here are virtual no-ops, return empty results or throw, so concrete derived
    /// types supply duplication, binding, emission and parsing detail. The constructor runs in a
    /// set order: identity and the user-defined list first, then the XML mapping, then the parent,
    /// whose setter also resolves the scope boundary, and finally the file inherited from the
    /// parent.
    /// </summary>
    [AstDoNotEmitXmlSchemaType]
    public abstract class ProjectBaseItem : VulcanNotifyPropertyChanged, IBindableItem, IXObjectMappingProvider, IFrameworkItem, INotifyPropertyChanged, IValidationInfo, IDataErrorInfo, IVulcanCollectionParent, IVulcanNotifyPropertyChanged, IPropertyChangeNotificationTarget, IGetJsonProvider
    {
        /// <summary>
        /// Backing field for BimlFile; taken from the parent at construction, replaced by
        /// InstantiateForMerge when it is given a file, and cleared on the target by DuplicateInto.
        /// </summary>
        private BimlFile _bimlFile;
        private IFrameworkItem _parentItem;
        /// <summary>
        /// Nearest IScopeBoundary above this item, recomputed whenever ParentItem changes unless
        /// IsScopeImported is set.
        /// </summary>
        private IScopeBoundary _scopeBoundary;

        /// <summary>
        /// Validation counts keyed by property name, then by severity. Created lazily on the first
        /// increment and set back to null once every entry has been removed, so null means no
        /// outstanding results. Read and written only under _errorDictionaryLockObject.
        /// </summary>
        private Dictionary<string, Dictionary<Severity, int>> _errorDictionary;
        /// <summary>
        /// Running totals across all properties, moved in step with the nested dictionary by
        /// IncrementValidationSeverityCount and DecrementValidationSeverityCount through the
        /// protected count setters.
        /// </summary>
        private int _errorCount;
        private int _warningCount;
        private int _messageCount;

        /// <summary>
        /// Each Add*EventListener helper stores the weak listener it creates in one of these lists
        /// so the matching Remove* call can find that exact instance to unregister; each list is
        /// created on first add.
        /// </summary>
        private List<WeakEventListener<IFlowFileChanged, EventArgs>> _parseableChangedListeners;
        private List<WeakEventListener<IFrameworkItem, VulcanPropertyChangedEventArgs>> _scopeBoundaryChangedListeners;
        private List<WeakEventListener<IFlowFileChanged, EventArgs>> _parsePendingChangedListeners;
        private List<WeakEventListener<IFlowFileChanged, EventArgs>> _fromTemplateChangedListeners;

        /// <summary>
        /// Backing store for ObjectTag; stays null until the property is first read.
        /// </summary>
        private Dictionary<string, object> _objectTag;

        /// <summary>
        /// Single lock shared by increment, decrement and the indexer, so the nested dictionary is
        /// never read while an entry is being added, removed or the whole map is nulled.
        /// </summary>
        private readonly object _errorDictionaryLockObject = new object();
        
        protected ProjectBaseItem(IFrameworkItem parentItem)
        {
            // Runs before the parent is assigned so Guid and UserDefinedItems already exist when
            // the ParentItem setter raises its change notification.
            InitializeAstNode();
            
            XmlMapping = new XmlMapping(this, null, -1);
            // Going through the setter rather than the field also fills ScopeBoundary from the new
            // ancestor chain and raises ScopeBoundaryChanged.
            ParentItem = parentItem;

            if (parentItem != null)
            {
                // Items share their parent's file; with no parent the file stays null, which keeps
                // IsAstNodeReadOnly false until a file is set.
                BimlFile = parentItem.BimlFile;
            }
        }
        /// <summary>
        /// Ensure that the XObjectReference format is satisfied for duplications of XObjectReferenced defined items.
        /// </summary>
        /// <remarks>This method should not be called outside of Duplicate framework.</remarks>
        public virtual void EnsureUserDefinedItemsArePopulatedForDuplication(IFrameworkItem currentDefinedNode)
        {
            return;
        }

        /// <summary>
        /// These rebind and merge notifications are empty here and take effect only where a derived
        /// type overrides them, so callers can invoke them on any item without checking its type.
        /// </summary>
        public virtual void PreviewRebindReplacementToCollection(IEnumerable<IFrameworkItem> newItems)
        {
            return;
        }

        public virtual void RebindReplacementToCollection(IEnumerable<IFrameworkItem> newItems)
        {
            return;
        }

        /// <remarks>Does not need to be implemented in most cases.</remarks>
        public virtual void TransformerNotifyLocalMerging(bool addToHeadOfCollections, bool automaticallyCreatePaths)
        {
            return;
        }
        
        public virtual void TransformerNotifyLocalMerged(string transformerPath, bool addToHeadOfCollections,
            bool automaticallyCreatePaths)
        {
            return;
        }

        /// <summary>
        /// Raised by OnScopeBoundaryChanged after the ScopeBoundary setter has stored the new value
        /// and raised the general property change, with the old and new boundaries in the
        /// arguments.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public event EventHandler<VulcanPropertyChangedEventArgs> ScopeBoundaryChanged;

        /// <summary>
        /// The guid that identifies all instances of an object across the framework.
        /// </summary>
        public Guid Guid { get; private set; }
        /// <summary>
        /// The target that is notified of property changes of this object.
        /// </summary>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public IPropertyChangeNotificationTarget PropertyChangeNotificationTarget { get; set; }

        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override bool IsAstNodeReadOnly
        {
            // Read-only requires a file that is not in-memory-only and that is either not
            // parseable, awaiting a parse, or built from a template. Example: an in-memory file is
            // always editable; a disk file with HasTemplate true is read-only even when it parses;
            // an item with no file is editable.
            get { return BimlFile != null && !BimlFile.IsInMemoryOnly && (!BimlFile.IsParseable || BimlFile.IsParsePending || BimlFile.HasTemplate); }
        }

        /// <summary>
        /// Empty extension point for additional checks reported through the given reporter; the
        /// base reports nothing.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public virtual void CustomValidate(ValidationReporter validationReporter)
        {
        }

        public Dictionary<string, object> ObjectTag
        {
            get
            {
                // Created on first read so callers never receive null; the getter takes no lock,
                // so concurrent first reads could each create a dictionary.
                if (this._objectTag == null)
                {
                    this._objectTag = new Dictionary<string, object>();
                }

                return this._objectTag;
            }
        }

        [Browsable(false)]
        public BimlFile BimlFile
        {
            get { return _bimlFile; }
            set
            {
                // Reference comparison: reassigning the same file is silent, and a real change
                // raises the notification with the old and new file.
                if (_bimlFile != value)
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
            // Walks upward from this item, prepending "<Unnamed Type>" for each level without a
            // scoped name, until an item with a non-empty ScopedName caps the label and ends the
            // walk. Example: named item P holding unnamed A holding unnamed B, read on B, gives
            // "P.<Unnamed A>.<Unnamed B>" using each item's FriendlyTypeName; with no named item
            // at all the label is only the chain of unnamed entries from the root down.
            get
            {
                var sb = new StringBuilder();
                IFrameworkItem item = this;

                while (item != null)
                {
                    var referenceable = item as IReferenceableItem;
                    if (referenceable != null && !String.IsNullOrEmpty(referenceable.ScopedName))
                    {
                        if (sb.Length > 0)
                        {
                            // A named item ends the walk; the unnamed segments gathered so far
                            // follow its name after a dot.
                            return referenceable.ScopedName + "." + sb;
                        }
                        return referenceable.ScopedName;
                    }
                    if (sb.Length > 0)
                    {
                        // The separator is inserted before each new segment only when one already
                        // exists, so the label never begins or ends with a dot.
                        sb.Insert(0, '.');
                    }
                    sb.Insert(0, string.Format(CultureInfo.InvariantCulture, @"<Unnamed {0}>", item.FriendlyTypeName));
                    item = item.ParentItem;
                }

                return sb.ToString();
            }
        }

        [Browsable(false)]
        [AstUndoIneligibleProperty]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public XmlMapping XmlMapping { get; set; }

        /// <summary>
        /// When true, the three count setters still store their new values but skip their change
        /// notifications, and the indexer reports no error or warning text.
        /// </summary>
        [Browsable(false)]
        [AstUndoIneligibleProperty]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public bool ForceDisableIncrementalChangeTracking { get; set; }

        /// <summary>
        /// Created empty at construction; DefinedAstNodes copies it as the base set of children
        /// walked by AllDefinedSuccessors.
        /// </summary>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public IList<IFrameworkItem> UserDefinedItems { get; private set; }

        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public IXObjectMappingProvider ParentXObjectMappingProvider
        {
            // Same object as ParentItem, seen through the mapping-provider interface.
            get { return ParentItem; }
        }

        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public IFlowFile FlowFile
        {
            get { return BimlFile; }
        }

        [Browsable(false)]
        public IFrameworkItem ParentItem
        {
            get { return _parentItem; }
            set
            {
                // Reparenting raises the change first, then looks for the boundary starting at the
                // new parent, never this item. When the scope is imported the existing boundary is
                // kept.
                if (_parentItem != value)
                {
                    IFrameworkItem oldValue = _parentItem;
                    _parentItem = value;
                    VulcanOnPropertyChanged("ParentItem", oldValue, _parentItem);

                    if (!IsScopeImported)
                    {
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
            protected set
            {
                // Protected so only the item or a subclass moves the boundary; on a real change
                // the generic property change fires before the dedicated ScopeBoundaryChanged
                // event.
                if (_scopeBoundary != value)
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
            // The search starts at this item, so an item that is itself a provider returns itself;
            // null when nothing in the chain implements the interface.
            get { return this.FirstThisOrParent<ISymbolTableProvider>(); }
        }
        
        /// <remarks>This first-returns even if parent's type is TAstNode</remarks>
        public TAstNode FirstParent<TAstNode>() where TAstNode : class
        {
            // Skips this item and starts at the parent; returns null when there is no parent, and
            // returns the parent itself when it already has the requested type.
            return ParentItem == null
                ? default(TAstNode)
                : ParentItem.FirstThisOrParent<TAstNode>(null);
        }

        public TAstNode FirstParent<TAstNode>(Type attributeType) where TAstNode : class
        {
            // Same as the parameterless form but also applies the attribute filter of
            // FirstThisOrParent to each candidate.
            return ParentItem == null
                ? default(TAstNode)
                : ParentItem.FirstThisOrParent<TAstNode>(attributeType);
        }

        public TAstNode FirstThisOrParent<TAstNode>() where TAstNode : class
        {
            return FirstThisOrParent<TAstNode>(null);
        }

        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public int TreeDepth
        {
            get
            {
                // Counts this item plus every ancestor, so a root has depth 1 and its child depth
                // 2; each read walks the whole chain.
                int depth = 0;
                for (var item = this as IFrameworkItem; item != null; item = item.ParentItem)
                {
                    depth++;
                }
                return depth;
            }
        }

        public bool IsDirectAncestor(IFrameworkItem ancestor)
        {
            // The walk starts at this item, so an item counts as its own ancestor and passing this
            // returns true. Passing null returns false, because the loop ends before item becomes
            // null.
            IFrameworkItem item = this;
            while (item != null)
            {
                if (item == ancestor)
                {
                    return true;
                }
                item = item.ParentItem;
            }
            return false;
        }

        public int AncestorDistance(IFrameworkItem relative)
        {
            // First lifts the deeper item until both sit at equal depth, then steps both upward
            // together until they meet; only the joint steps are counted. Example: this at depth
            // 5, relative at depth 3, and the common item at depth 1: this is lifted two levels,
            // two joint steps reach the common item, result 2. If one item is an ancestor of the
            // other the result is 0.
            int distance = 0;
            int depth = TreeDepth;
            int relativeDepth = relative.TreeDepth;
            IFrameworkItem item1 = this;
            IFrameworkItem item2 = relative;
            while (depth > relativeDepth)
            {
                depth--;
                item1 = item1.ParentItem;
            }
            while (relativeDepth > depth)
            {
                relativeDepth--;
                item2 = item2.ParentItem;
            }
            while (item1 != item2)
            {
                distance++;
                item1 = item1.ParentItem;
                item2 = item2.ParentItem;
            }
            return distance;
        }

        public TAstNode FirstThisOrParent<TAstNode>(Type attributeType) where TAstNode : class
        {
            // Returns the nearest item, starting with this one, that is a TAstNode and, when
            // attributeType is given, whose runtime type passes CommonUtility.HasProperty with it.
            // A matching type that fails that check is skipped and the walk continues; null when
            // nothing in the chain matches.
            IFrameworkItem item = this;

            while (item != null)
            {
                var foundNode = item as TAstNode;

                if (foundNode != null)
                {
                    if (attributeType == null || CommonUtility.HasProperty(foundNode.GetType(), attributeType))
                    {
                        return foundNode;
                    }
                }

                item = item.ParentItem;
            }

            return null;
        }

        public IEnumerable<IFrameworkItem> AllDefinedSuccessors()
        {
            return AllDefinedSuccessors(true);
        }

        public IEnumerable<IFrameworkItem> AllDefinedSuccessors(bool includeCurrentNode)
        {
            // Depth-first traversal that uses each item's DefinedAstNodes as its children;
            // includeCurrentNode decides whether this item itself is part of the sequence. The
            // parameterless overload includes it.
            return new GraphEnumerable<IFrameworkItem, IFrameworkItem>(this, GraphSearchAlgorithm.DepthFirst,
                item => item.DefinedAstNodes(), includeCurrentNode);
        }

        public virtual IEnumerable<Ixvatro.Utility.Tuples.Tuple<IFrameworkItem, string, IReferenceableItem>> GetAllItemsReferencedByDefinedSuccessors()
        {
            // The base returns a new empty list; overrides report each referenced item together
            // with the item that refers to it and a string.
            return new List<Ixvatro.Utility.Tuples.Tuple<IFrameworkItem, string, IReferenceableItem>>();
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public string EmitAllXml()
        {
            // Writes this item's fragment at indent 0 without the default namespace attribute and
            // returns the whole text.
            var builder = new CulturedStringBuilder();
            GetBimlFragment(builder, 0, false);
            return builder.ToString();
        }

        protected void OnNotificationTargetPropertyChanged(string propertyName)
        {
            // A single-property change is forwarded only when a notification target has been
            // assigned; with none, nothing is sent.
            if (PropertyChangeNotificationTarget != null)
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
            // Always false in the base, and the setter discards the value; only an override can
            // keep real state.
            get { return false; }
            set { /* do nothing */ }
        }

        protected void AddParseableChangedEventListener(IFlowFileChanged source, EventHandler<EventArgs> handler)
        {
            // Does nothing while DisableAllChangedEventInfrastructure is set. Otherwise the
            // handler is wrapped in a weak listener, recorded locally and registered with the
            // event manager for this source. Adding the same source and handler twice yields two
            // separate listeners.
            if (!DisableAllChangedEventInfrastructure)
            {
                if (_parseableChangedListeners == null)
                {
                    _parseableChangedListeners = new List<WeakEventListener<IFlowFileChanged, EventArgs>>();
                }
                var listener = new WeakEventListener<IFlowFileChanged, EventArgs>(source, handler);
                _parseableChangedListeners.Add(listener);
                ParseableChangedEventManager.AddListener(source, listener);
            }
        }

        protected void RemoveParseableChangedEventListener(IFlowFileChanged source, EventHandler<EventArgs> handler)
        {
            if (!DisableAllChangedEventInfrastructure && _parseableChangedListeners != null)
            {
                // Picks the most recently added listener whose source and handler match, so each
                // call undoes one Add; an unknown pair, or a list never created, is ignored.
                var listener = _parseableChangedListeners.LastOrDefault(
                    l => l.Source == source && l.Handler == handler);
                if (listener != null)
                {
                    _parseableChangedListeners.Remove(listener);
                    ParseableChangedEventManager.RemoveListener(source, listener);
                }
            }
        }

        protected void AddScopeBoundaryChangedEventListener(IFrameworkItem source, EventHandler<VulcanPropertyChangedEventArgs> handler)
        {
            // Same pattern as the parseable-changed pair, but for scope-boundary changes raised by
            // another framework item.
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
                var listener = _scopeBoundaryChangedListeners.LastOrDefault(
                    l => l.Source == source && l.Handler == handler);
                if (listener != null)
                {
                    _scopeBoundaryChangedListeners.Remove(listener);
                    ScopeBoundaryChangedEventManager.RemoveListener(source, listener);
                }
            }
        }

        protected void AddParsePendingChangedEventListener(IFlowFileChanged source, EventHandler<EventArgs> handler)
        {
            // Same pattern, tracking when the source's pending-parse state changes.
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
            if (!DisableAllChangedEventInfrastructure && _parsePendingChangedListeners != null)
            {
                var listener = _parsePendingChangedListeners.LastOrDefault(
                    l => l.Source == source && l.Handler == handler);
                if (listener != null)
                {
                    _parsePendingChangedListeners.Remove(listener);
                    ParsePendingChangedEventManager.RemoveListener(source, listener);
                }
            }
        }

        protected void AddFromTemplateChangedEventListener(IFlowFileChanged source, EventHandler<EventArgs> handler)
        {
            // Same pattern, tracking when the source's template state changes.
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
            if (!DisableAllChangedEventInfrastructure && _fromTemplateChangedListeners != null)
            {
                var listener = _fromTemplateChangedListeners.LastOrDefault(
                    l => l.Source == source && l.Handler == handler);
                if (listener != null)
                {
                    _fromTemplateChangedListeners.Remove(listener);
                    FromTemplateChangedEventManager.RemoveListener(source, listener);
                }
            }
        }

        /// <summary>
        /// When true, the ParentItem setter leaves ScopeBoundary unchanged, so the boundary no
        /// longer follows the parent chain.
        /// </summary>
        protected bool IsScopeImported;

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public void IncrementValidationSeverityCount(string propertyName, Severity severity)
        {
            // Null or empty property names are ignored before the lock is taken, so they never
            // enter the dictionary or the totals.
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
                    // A new entry seeds all three severities at zero; TryCleanupDictionary relies
                    // on all three keys existing.
                    var errorSeverityCountDictionary = new Dictionary<Severity, int>
                    {
                        { Severity.Error, 0 },
                        { Severity.Warning, 0 },
                        { Severity.Message, 0 }
                    };
                    _errorDictionary.Add(propertyName, errorSeverityCountDictionary);
                }
                // A severity not seeded into the entry is skipped, changing neither the entry nor
                // the totals.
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
                    // Only the step from 0 to 1 for that severity notifies about the property
                    // itself, passing its current value as both old and new. Example: two errors
                    // on one property notify for that property once, while ErrorCount goes 0, 1, 2
                    // and notifies both times.
                    if (oldCount == 0)
                    {
                        object currentValue = GetPropertyValue(propertyName);
                        VulcanOnPropertyChanged(propertyName, currentValue, currentValue);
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
                // Ignored unless the property already has an entry holding that severity, so a
                // decrement on an untracked property does nothing.
                if (_errorDictionary != null && !String.IsNullOrEmpty(propertyName) &&
                    _errorDictionary.ContainsKey(propertyName) && _errorDictionary[propertyName].ContainsKey(severity))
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
                    // The step from 1 to 0 is the mirror of the increment's 0-to-1 notice, so a
                    // bound view can clear the property's error state.
                    if (oldCount == 1)
                    {
                        object currentValue = GetPropertyValue(propertyName);
                        VulcanOnPropertyChanged(propertyName, currentValue, currentValue);
                        OnNotificationTargetPropertyChanged(propertyName);
                    }
                    // Runs while the lock is still held, so readers never see an entry that is
                    // half removed.
                    TryCleanupDictionary(propertyName);
                }
            }
        }

        private void TryCleanupDictionary(string propertyName)
        {
            // Drops the property's entry once all three counts are zero and nulls the map when it
            // becomes empty, matching the lazy creation on increment. Callers must hold the lock,
            // and the entry must exist.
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
            get { return _errorCount; }
            // Set only by this class and subclasses, chiefly the increment and decrement paths;
            // notifications are skipped while ForceDisableIncrementalChangeTracking is set, but
            // the stored value still changes.
            protected set
            {
                if (_errorCount != value)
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
            get { return _warningCount; }
            // Same rule as ErrorCount, applied to warnings.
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
            // Same rule as ErrorCount, applied to messages.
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
                // Per-property data-error lookup: returns the Severity name for Error when the
                // property has any errors, otherwise the name for Warning when it has warnings,
                // otherwise empty; messages never appear. Example: one error and three warnings
                // yields the Error name.
                if (!ForceDisableIncrementalChangeTracking && !string.IsNullOrEmpty(propertyName))
                {
                    lock (_errorDictionaryLockObject)
                    {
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
                return String.Empty;
            }
        }

        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public string Error
        {
            // The object-level error text is always empty; only per-property results are reported
            // through the indexer.
            get { return String.Empty; }
        }

        void IFrameworkItem.ForceNotifyPropertyChanged(string propertyName)
        {
            // Explicit interface member that exposes the base class notification through
            // IFrameworkItem.
            base.ForceNotifyPropertyChanged(propertyName);
        }

        /// <summary>
        /// Called post-parse to update property values.
        /// Part of setup of AstNodes read in from file
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal void Parse(XElement element, ParserContext context)
        {
            // The order is fixed: emit flag from the file, name/value mapping, every attribute,
            // the element itself, then every child element, so child hooks run after all
            // attributes have been applied.
            UpdateEmittableNode();

            ParseNameValueMapping(element);

            foreach (XAttribute attribute in element.Attributes())
            {
                ParseAttribute(attribute, context);
            }

            ParseSelf(element, context);

            foreach (var childElement in element.Elements())
            {
                ParseChild(childElement, context);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public void ParseInto(ParserContext context)
        {
            // Parses only when the context targets this very item; a mismatched context returns
            // silently without changing anything.
            if (context.FrameworkItem != this)
            {
                return;
            }

            Parse(context.XElement, context);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public bool BindReference(SymbolTable symbolTable, BindingItem bindingItem)
        {
            // Unpacks the binding item into the protected overload, which in the base always
            // returns false.
            return BindReference(symbolTable, bindingItem.PropertyName,
                bindingItem.AddToHeadOfCollectionByDefault, bindingItem.XValue,
                bindingItem.CollectionIndex, bindingItem.DisableXObjectRebinding);
        }

        private void UpdateEmittableNode()
        {
            // Only items implementing IEmittableAstNode are touched: a Source file marks them for
            // emission, Include and Exclude files do not, and any other emit type throws
            // NotImplementedException. With no file nothing changes.
            if (BimlFile != null)
            {
                var optimizedNode = this as IEmittableAstNode;
                if (optimizedNode != null)
                {
                    switch (optimizedNode.BimlFile.EmitType)
                    {
                        case XmlIRDocumentType.Source:
                            optimizedNode.Emit = true;
                            break;
                        case XmlIRDocumentType.Include:
                            optimizedNode.Emit = false;
                            break;
                        case XmlIRDocumentType.Exclude:
                            optimizedNode.Emit = false;
                            break;
                        default:
                            throw new NotImplementedException("Unknown Emit Type");
                    }
                }
            }
        }

        /// <summary>
        /// Empty parse hooks called by Parse in the order described there; derived types override
        /// the ones they need.
        /// </summary>
        protected virtual void ParseAttribute(XAttribute attribute, ParserContext context)
        {
        }

        protected virtual void ParseSelf(XElement selfElement, ParserContext context)
        {
        }

        protected virtual void ParseChild(XElement child, ParserContext context)
        {
            
        }

        protected virtual void ParseNameValueMapping(XElement element)
        {

        }

        /// <summary>
        /// Base binding reports false for every property and value.
        /// </summary>
        protected virtual bool BindReference(SymbolTable symbolTable, string propertyName,
            bool addToHeadOfCollectionByDefault, string value, int index, bool disableXObjectRebinding)
        {
            return false;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public virtual void ForceNull(string propertyName, int collectionIndex)
        {
            return;
        }

        /// <summary>
        /// The base default for every property is null; the generic form casts that null, so it
        /// yields null for reference or nullable types.
        /// </summary>
        public static object GetDefaultValue(string propertyName) { return null; }
        public static T GetDefaultValue<T>(string propertyName)
        {
            return (T)GetDefaultValue(propertyName);
        }

        /// <summary>
        /// Initializes AstNode-level information
        /// </summary>
        private void InitializeAstNode()
        {
            // Every new instance gets its own Guid and an empty user-defined list.
            UserDefinedItems = new List<IFrameworkItem>();
            Guid = Guid.NewGuid();
        }

        /// <summary>
        /// Creates an AstBase-derived object from a type.
        /// </summary>
        /// <remarks>Factory method used during Parsing.</remarks>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static ProjectBaseItem Instantiate(Type type, IFrameworkItem parentItem)
        {
            // A fixed set of core types is created directly; any other type falls back to
            // reflection on a public constructor taking exactly one IFrameworkItem. Returns null
            // when no such constructor exists, and the cast throws for a type that is not a
            // ProjectBaseItem.
            if (type == typeof(TransformerBimlScript))
            {
                return new TransformerBimlScript(parentItem);
            }

            if (type == typeof(FrameworkSettings))
            {
                return new FrameworkSettings(parentItem);
            }

            if (type == typeof(NamedCoreFrameworkItem))
            {
                return new NamedCoreFrameworkItem(parentItem);
            }

            if (type == typeof(PhaseWorkflow))
            {
                return new PhaseWorkflow(parentItem);
            }

            if (type == typeof(Phase))
            {
                return new Phase(parentItem);
            }

            if (type == typeof(PhaseParameter))
            {
                return new PhaseParameter(parentItem);
            }

            if (type == typeof(IRFlowVector))
            {
                return new IRFlowVector(parentItem);
            }

            if (type == typeof(PhaseWorkflowConfiguration))
            {
                return new PhaseWorkflowConfiguration(parentItem);
            }

            var parentItemCtor = type.GetConstructor(new[] { typeof(IFrameworkItem) });
            if (parentItemCtor != null)
            {
                object[] args = { parentItem };
                return (ProjectBaseItem)parentItemCtor.Invoke(args);
            }

            return null;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        protected static ProjectBaseItem InstantiateForMerge(Type type, IFrameworkItem parentItem, BimlFile bimlFile, bool forceDisableIncrementalChangeTracking)
        {
            // Creates the item through Instantiate, then applies the tracking switch, the file and
            // the emit flag in that order; a null result passes through unchanged.
            ProjectBaseItem ret = Instantiate(type, parentItem);

            if (ret != null)
            {
                ret.ForceDisableIncrementalChangeTracking = forceDisableIncrementalChangeTracking;

                if (bimlFile != null)
                {
                    // For a file without incremental XML emission the mapping's XPath is cleared.
                    if (!bimlFile.SupportIncrementalXmlEmission)
                        ret.XmlMapping.XPath = null;

                    // Replaces the file inherited from the parent in the constructor.
                    ret.BimlFile = bimlFile;

                    IEmittableAstNode fp = ret as IEmittableAstNode;

                    if (fp != null)
                    {
                        // Same Source, Include and Exclude rule as UpdateEmittableNode, but an
                        // unknown type names the document type in its exception message.
                        switch (bimlFile.EmitType)
                        {
                            case XmlIRDocumentType.Source:
                                fp.Emit = true;
                                break;
                            case XmlIRDocumentType.Include:
                                fp.Emit = false;
                                break;
                            case XmlIRDocumentType.Exclude:
                                fp.Emit = false;
                                break;
                            default:
                                throw new NotImplementedException(String.Format(CultureInfo.InvariantCulture, "Document Type {0} is not supported.", bimlFile.EmitType));
                        }
                    }
                }
            }

            return ret;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public virtual void Validate(ValidationReporter validationReporter)
        {
            // The base reports nothing; CustomValidate is a separate hook.
            return;
        }

        public virtual VulcanCollection<IFrameworkItem> DefinedAstNodes()
        {
            // Returns a new collection on every call holding the same item references as
            // UserDefinedItems, so adding or removing entries does not affect that list.
            var list = new VulcanCollection<IFrameworkItem>();

            foreach (var item in UserDefinedItems)
            {
                list.Add(item);
            }

            return list;
        }

        /// <summary>
        /// ASTNodes book the root node according by default to the representation from the root of the framework.
        /// Derived ASTNodes can update this to their primary rooting node tag.
        /// </summary>
        public virtual string GetSchemaLocalName()
        {
            // Used as the element name by GetBimlFragment and as the local part of GetXObjectName.
            return "AstNode";
        }

        public virtual IEnumerable<IScopeBoundary> BindingScopeBoundaries()
        {
            // The base scope list holds only the current boundary, which may be null.
            return new List<IScopeBoundary> { ScopeBoundary };
        }

        public virtual IFrameworkItem Duplicate()
        {
            // Every Duplicate overload throws in the base; a concrete derived type must override
            // the ones it supports.
            throw new NotSupportedException(
                "Cannot duplicate abstract IFrameworkElement class.  You are missing a Duplicate method on a non-abstract derived type.");
        }

        /// <summary>
        /// Duplicate method specialized for "copying imports", duplicateMapping can be preloaded to import objects as-is instead of duplicating them,
        /// and it is guaranteed to be filled with all the duplicates
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public virtual IFrameworkItem Duplicate(Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            throw new NotSupportedException(
                "Cannot duplicate abstract IFrameworkElement class.  You are missing a Duplicate method on a non-abstract derived type.");
        }
        
        public virtual IFrameworkItem Duplicate(IFrameworkItem parentItem)
        {
            throw new NotSupportedException(
                "Cannot duplicate abstract IFrameworkElement class.  You are missing a Duplicate method on a non-abstract derived type.");
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public virtual IFrameworkItem Duplicate(IFrameworkItem parentItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            throw new NotSupportedException(
                "Cannot duplicate abstract IFrameworkElement class.  You are missing a Duplicate method on a non-abstract derived type.");
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public virtual void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            // Rejects a null target or one that is not a ProjectBaseItem, then detaches the target
            // from its file; the base copies no other state.
            if (targetItem == null || !typeof(ProjectBaseItem).IsAssignableFrom(targetItem.GetType()))
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            targetItem.BimlFile = null;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public virtual IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            throw new NotSupportedException(
                "Cannot duplicate abstract IFrameworkElement class.  You are missing a Duplicate method on a non-abstract derived type.");
        }

        public string GetJson()
        {
            // All formatting flags off; through the next overloads the guid and scoped-name flags
            // are turned on.
            return GetJson(false, false, false, false, false);
        }

        public string GetExternalJson()
        {
            // Uses camel-case names with guid, scoped name, object type, defaults, nulls and empty
            // collections all switched off.
            var builder = new StringBuilder();
            var includeLeadingComma = false;

            // Needs to exclude bimlObjectType, identifier, and linkage for External Json.
            GetJson(builder, null, ref includeLeadingComma, false, false, true, false, false, false, false);
            return builder.ToString();
        }

        public string GetJson(bool camelCaseNames, bool includeObjectType, bool includeDefaultValues,
            bool includeNullValues, bool includeEmptyCollections)
        {
            var builder = new StringBuilder();
            var includeLeadingComma = false;

            GetJson(builder, ref includeLeadingComma, camelCaseNames, includeObjectType, 
                includeDefaultValues, includeNullValues, includeEmptyCollections);
            return builder.ToString();
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public string GetJson(StringBuilder builder, ref bool includeLeadingComma,
            bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, 
            bool includeEmptyCollections)
        {
            // Forces guid and scoped name on; the returned string is the whole builder, including
            // any text it already held.
            const bool includeGuid = true;
            const bool includeScopedName = true;

            GetJson(builder, null, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);

            return builder.ToString();
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public virtual void GetJson(StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma,
            bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, 
            bool includeEmptyCollections)
        {
            // Writes only name/value pairs with no enclosing braces. includeLeadingComma says
            // whether a comma must precede the next pair and is set true after each write so
            // overrides can append more. The base writes only the type name and Guid; the
            // remaining flags are left to overrides. Example: object type off and PascalCase give
            // a pair "Guid" with a leading space in place of a comma.
            if (includeObjectType)
            {
                var sObjectType = camelCaseNames ? "bimlObjectType" : "BimlObjectType";
                builder.AppendFormat("\"{0}\": \"{1}\"", sObjectType, this.GetType().Name);
                includeLeadingComma = true;
            }

            if (includeGuid)
            {
                var sGuid = camelCaseNames ? "guid" : "Guid";

                builder.AppendFormat("{0} \"{1}\": \"{2}\"",
                    includeLeadingComma ? "," : string.Empty, sGuid, Guid);
                includeLeadingComma = true;
            }
        }

        /// <summary>
        /// Method to return the maintained type information of the IRNode object represented by the
        /// specified XML parse path.
        /// </summary>
        /// <param name="input">XML parse path to the section in the XSD metamodel file containing
        /// the XML serialization information for an IRNode object.</param>
        /// <returns>An ICustomAttributeProvider object representing the type information for the
        /// IRNode object represented by the specified XML parse path.  A null value is returned if no
        /// reflection info can be located for the specified path.</returns>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static ICustomAttributeProvider GetReflectionInfoFromXmlParsePath(string input)
        {
            if (input.IndexOf(@"/", StringComparison.Ordinal) < 0)
            {
                return null;
            }

            return null;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static IEnumerable<PropertyInfo> GetPotentialParentProperties()
        {
            return new List<PropertyInfo>();
        }

        public virtual bool StructureEquals(object value)
        {
            // Null and non-ProjectBaseItem values give false; for any ProjectBaseItem the private
            // overload decides, and in the base it returns true.
            if (!(value is ProjectBaseItem))
            {
                return false;
            }

            var otherAstNode = value as ProjectBaseItem;
            return (otherAstNode != null && StructureEquals(otherAstNode));
        }

        private bool StructureEquals(ProjectBaseItem value)
        {
            return true;
        }

        public XName GetXObjectName()
        {
            // Qualifies the schema local name with a fixed namespace so the name matches elements
            // written by GetBimlFragment overrides.
            return XName.Get(GetSchemaLocalName(), "http://schemas.ixvatro.com/biml.xsd");
        }

        /// <summary>
        /// Base returns null; the increment and decrement paths pass its result as both old and new
        /// value of their property-change notice.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public virtual object GetPropertyValue(string propertyName) { return null; }

        // Protects against base classes not wrapping their PropertyChanged handler registration against getting
        // PropertyChanged events integrated into the XLink system.
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public void NotifySingletonPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            return;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public virtual void NotifyCollectionPropertyChanged(object sender, string propertyName, NotifyCollectionChangedEventArgs e) { return; }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public virtual void CopyFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences)
        {
            throw new NotImplementedException("The parent language is not interactive and consequently does not support object copying.");
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public virtual void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            throw new NotImplementedException("The parent language is not interactive and consequently does not support object merging.");
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public virtual void EmitXmlForAction(AstEnginePropertyAction action)
        {
            throw new NotImplementedException("The parent language is not interactive and consequently does not support incremental XML emission.");
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public virtual void EmitXmlForProperty(string propertyName, int index)
        {
            throw new NotImplementedException("The parent language is not interactive and consequently does not support incremental XML emission.");
        }

        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public virtual string FriendlyTypeName
        {
            // Read by ItemLabel for unnamed levels; the base returns the static name.
            get { return FriendlyTypeNameStatic; }
        }

        public static string FriendlyTypeNameStatic
        {
            get { return "ProjectBaseItem"; }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public virtual void GetBimlFragment(CulturedStringBuilder builder, int indentCount, bool includeDefaultNamespace)
        {
            // Writes an opening tag at the given indent, the attributes from the override, and the
            // optional namespace. It then either closes the tag itself when HasAnyBimlChildNodes
            // is false, or writes children one level deeper followed by a closing tag. Example: a
            // base item at indent 0 without namespace emits a self-closing AstNode element.
            var bimlElementName = GetSchemaLocalName();
            builder.Append(indentCount, @"<{0}", bimlElementName);

            GetBimlAttributeFragment(builder);

            if (includeDefaultNamespace)
            {
                builder.Append(@" xmlns=""http://schemas.ixvatro.com/FlowModel.xsd""");
            }

            if (!HasAnyBimlChildNodes())
            {
                builder.AppendLine(" />");
                return;
            }

            builder.AppendLine(">");

            GetBimlChildFragment(builder, indentCount + 1);

            builder.AppendLine(indentCount, "</{0}>", bimlElementName);
        }

        /// <summary>
        /// Empty; overrides append attributes directly after the element name, before the optional
        /// namespace.
        /// </summary>
        protected virtual void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            // Do nothing
        }

        /// <summary>
        /// Base writes nothing and returns false; GetBimlFragment calls it only after
        /// HasAnyBimlChildNodes returned true.
        /// </summary>
        protected virtual bool GetBimlChildFragment(CulturedStringBuilder builder, int indentCount)
        {
            return false;
        }

        /// <summary>
        /// Decides between a self-closing element and an open/close pair; the base has no children,
        /// so it returns false.
        /// </summary>
        protected virtual bool HasAnyBimlChildNodes()
        {
            return false;
        }
    }
}
