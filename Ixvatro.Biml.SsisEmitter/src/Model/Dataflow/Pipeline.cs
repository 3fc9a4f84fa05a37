/*
 * Models one data flow pipeline as a node in a parsed tree. It holds scalar engine settings, two
 * owned child collections of components and paths, and its own symbol table. Parsing reads XML
 * attributes and child elements into these members through change-tracking setters. Validate
 * reports temp-storage paths that no setter call ever supplied. The emitter writes the node back
 * out as markup and leaves out numeric attributes that match registered defaults. Duplication,
 * structural comparison, property lookup, default lookup and reflection lookup each walk the same
 * members, so a new property has to be added to every one of those methods to be handled alike.
 */
#pragma warning disable 1591

namespace Ixvatro.Biml.SsisEmitter.Model.Dataflow
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Xml.Linq;
    
    using Ixvatro.Biml.SsisEmitter.IR;
    using Ixvatro.Flow.FlowFramework.Engine;
    using Ixvatro.Flow.FlowFramework.Engine.Actions;
    using Ixvatro.Flow.FlowFramework.Engine.Binding;
    using Ixvatro.Flow.FlowFramework.Markup;
    using Ixvatro.Flow.FlowFramework.Model;
    using Ixvatro.Flow.FlowFramework.Validation;
    using Ixvatro.Languages.Biml.Platform;
    using Ixvatro.Utility;
    using Ixvatro.Utility.Collections;
    using Ixvatro.Utility.ComponentModel;
    using Ixvatro.Utility.Common;
    using Ixvatro.Utility.Exceptions;
    using Ixvatro.Utility.Files;
    using Ixvatro.Utility.Xml;
    using Ixvatro.Utility.Tuples;
    using Ixvatro.Flow.FlowFramework;
    
    using UnencodedXml = Ixvatro.Utility.Xml.UnencodedXml;
    
    /// <summary>Represents a single Data Flow pipeline.</summary>
    public class Pipeline  : NamedItem, ISsisReferenceItem, IRootItem, ISymbolTableProvider, IFrameworkItem, INotifyPropertyChanged, IXObjectMappingProvider, IValidationInfo, IDataErrorInfo
    {
        #region Constructors

        #region Primary constructors

        /// <summary>
        /// Builds the symbol table and collections first. Emit defaults are registered only when
        /// the context targets Ssis2012 or later. For an earlier target nothing is added to
        /// DefaultValues here, and GetBimlAttributeFragment then writes the numeric and
        /// optimized-mode attributes whenever the dictionary is empty.
        /// </summary>
        public Pipeline(
            IFrameworkItem parentItem,
            Context context) : base (parentItem,
                context)
        {
            // Has to run before PopulateDefaultValues and before any parsing. The collection
            // accessors return the fields created there, and those fields are null until then.
            InitializeAstNode();
            if (context.SsisVersion >= SsisVersion.Ssis2012)
                PopulateDefaultValues(SsisVersion.Ssis2012);
        }

        /// <summary>
        /// Used where no context is at hand, for example by DuplicateHusk. It always registers the
        /// Ssis2012 defaults, whatever version the source node was built for.
        /// </summary>
        public Pipeline(
            IFrameworkItem parentItem) : base (parentItem)
        {
            // Same order as the other constructor: fields and collections first, then the emit
            // defaults.
            InitializeAstNode();
            PopulateDefaultValues(SsisVersion.Ssis2012);
        }

        #endregion

        #endregion

        #region Accessors





        /// <summary>
        /// Returns the first component whose Name equals the argument under exact, case-sensitive
        /// string equality, in collection order. When two components share a name, only the earlier
        /// one is reachable here. Null is returned when nothing matches.
        /// </summary>
        public Component GetComponent(string name)
        {
            return this.components.FirstOrDefault(item => item.Name == name);
        }

        #endregion

        #region Properties

        #region Public Properties





        /// <summary><p class="Summary">Property for SymbolTable in Pipeline.</p></summary>
        public SymbolTable SymbolTable { get; private set; }

        /// <summary><p class="Summary">Property for Items in Pipeline.</p></summary>
        public VulcanCollection<IFrameworkItem> Items { get; private set; }

        /// <summary><p class="Summary">This contains the configuration options for the model.</p></summary>
        public IBuildSettings BuildSettings { get; set; }

        #endregion

        #region Protected Properties


        /// <summary><p class="Summary">Registers the default values that are omitted when the pipeline is emitted.</p></summary>
        protected void PopulateDefaultValues(SsisVersion ssisVersion)
        {
            // These strings are read only by GetBimlAttributeFragment. An attribute is left out
            // when its value equals the registered string, or when it equals the literal initial
            // value checked there. With the value at 10000, the second test alone suppresses the
            // attribute even though the registered string is "0".
            DefaultValues.Add("DefaultBufferMaxRows", "0");
            DefaultValues.Add("DefaultBufferSize", "0");
            // Matches the literal 10 tested for engineThreads in the emitter, so a value of 10 is
            // suppressed by either test.
            DefaultValues.Add("EngineThreads", "10");
            // The false default is stored in whatever string form the shared ConvertValue helper
            // produces for this version. The optimized-mode emit check compares that exact string
            // with bool.ToString() output.
            DefaultValues.Add("RunInOptimizedMode", Ixvatro.Biml.SsisEmitter.Utility.ConvertValue(false, ssisVersion));
            // Name and Description are entered through the indexer rather than Add. No method in
            // this class reads these two keys.
            DefaultValues["Name"] = "pipelineXml";
            DefaultValues["Description"] = "pipelineXml";
        }


        #endregion

        #region Explicit Interface Properties


        /// <summary>
        /// Borrows its identity from the parent instead of holding one of its own.
        /// </summary>
        public virtual string RefId
        {
            get
            {
                var reference = ParentItem as ISsisReferenceItem;
                // Formatting with "{0}" yields the parent's RefId text, and a null RefId formats
                // as an empty string. A parent that is not an ISsisReferenceItem, or no parent at
                // all, also gives an empty string.
                if (reference != null) return string.Format(CultureInfo.CurrentCulture, "{0}", reference.RefId);

                return string.Empty;
            }
        }


        #endregion
        #endregion

        #region Fields




        /// <summary>
        /// Starts at 10000 through InitializeAstNode, which writes the field directly so that no
        /// event fires and the set counter stays at zero.
        /// </summary>
        private int _defaultBufferMaxRows;
        
        /// <summary>
        /// Ties the property to the XML attribute spelled "defaultBufferMaxRows". ParseAttribute
        /// and the emitter use that same spelling.
        /// </summary>
        [AstXNameBinding("defaultBufferMaxRows", PropertyRole.Standard, SchemaType.Xsd, false)]
        public int DefaultBufferMaxRows
        {
            get
            {
                return _defaultBufferMaxRows;
            }

            set
            {
                // Assignments are dropped without an error while the node is read-only, unless the
                // global override flag is on. A dropped assignment raises no event and leaves the
                // set counter unchanged.
                if ((VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || !IsAstNodeReadOnly))
                {
                    // Rises on every accepted assignment, even one that leaves the value as it
                    // was. For the two temp-path properties, Validate uses these counters to
                    // decide whether a value was supplied.
                    _countSetDefaultBufferMaxRows++;

                    // Performance hack for batch loading.
                    if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
                    {
                        // In batch mode the explicit-set flag still records a real change, but no
                        // change event is raised and no notification target is told. Listeners
                        // therefore miss values assigned while the infrastructure is disabled.
                        if (_defaultBufferMaxRows.Equals(value) == false) _isDefaultBufferMaxRowsExplicitlySet = true;
                        _defaultBufferMaxRows = value;
                        return;
                    }


                    // Events fire only on a real change, so assigning 5000 twice raises at most
                    // one event. The old value is captured before the field is overwritten, so the
                    // event carries both values.
                    if (!_defaultBufferMaxRows.Equals(value))
                    {
                        var oldValue = _defaultBufferMaxRows;
                        _defaultBufferMaxRows = value;
                        _isDefaultBufferMaxRowsExplicitlySet = true;
                        this.VulcanOnPropertyChanged("DefaultBufferMaxRows", oldValue, _defaultBufferMaxRows);

                        // An attached notification target is told after the node's own change
                        // event has been raised.
                        if (PropertyChangeNotificationTarget != null) PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("DefaultBufferMaxRows"));

                    } // end if (!_defaultBufferMaxRows.Equals(value))
                }
            } // end set
        }


        private bool _isDefaultBufferMaxRowsExplicitlySet;
        private int _countSetDefaultBufferMaxRows;

        /// <summary>
        /// Starts at 10. Its setter follows the same read-only gate, counter, batch and change-only
        /// rules as DefaultBufferMaxRows.
        /// </summary>
        private int _engineThreads;
        
        [AstXNameBinding("engineThreads", PropertyRole.Standard, SchemaType.Xsd, false)]
        public int EngineThreads
        {
            get
            {
                return _engineThreads;
            }

            set
            {
                // Same gate as the other setters. The override flag is global, so turning it on
                // lets writes through on every read-only node at once.
                if ((VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || !IsAstNodeReadOnly))
                {
                    _countSetEngineThreads++;

                    // Performance hack for batch loading.
                    if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
                    {
                        if (_engineThreads.Equals(value) == false) _isEngineThreadsExplicitlySet = true;
                        _engineThreads = value;
                        return;
                    }


                    if (!_engineThreads.Equals(value))
                    {
                        var oldValue = _engineThreads;
                        _engineThreads = value;
                        _isEngineThreadsExplicitlySet = true;
                        // The property name passed here must match the C# name that
                        // GetPropertyValue recognizes, so that listeners can read the new value
                        // back by the same key.
                        this.VulcanOnPropertyChanged("EngineThreads", oldValue, _engineThreads);

                        if (PropertyChangeNotificationTarget != null) PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("EngineThreads"));

                    } // end if (!_engineThreads.Equals(value))
                }
            } // end set
        }


        private bool _isEngineThreadsExplicitlySet;
        private int _countSetEngineThreads;

        /// <summary>
        /// Starts at 10485760, which is also the literal the emitter tests before writing
        /// defaultBufferSize.
        /// </summary>
        private int _defaultBufferSize;
        
        [AstXNameBinding("defaultBufferSize", PropertyRole.Standard, SchemaType.Xsd, false)]
        public int DefaultBufferSize
        {
            get
            {
                return _defaultBufferSize;
            }

            set
            {
                if ((VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || !IsAstNodeReadOnly))
                {
                    // Counted like the other setters, although Validate reads only the two
                    // temp-path counters.
                    _countSetDefaultBufferSize++;

                    // Performance hack for batch loading.
                    if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
                    {
                        if (_defaultBufferSize.Equals(value) == false) _isDefaultBufferSizeExplicitlySet = true;
                        _defaultBufferSize = value;
                        return;
                    }


                    if (!_defaultBufferSize.Equals(value))
                    {
                        var oldValue = _defaultBufferSize;
                        _defaultBufferSize = value;
                        _isDefaultBufferSizeExplicitlySet = true;
                        this.VulcanOnPropertyChanged("DefaultBufferSize", oldValue, _defaultBufferSize);

                        if (PropertyChangeNotificationTarget != null) PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("DefaultBufferSize"));

                    } // end if (!_defaultBufferSize.Equals(value))
                }
            } // end set
        }


        private bool _isDefaultBufferSizeExplicitlySet;
        private int _countSetDefaultBufferSize;

        /// <summary>
        /// Null until an assignment arrives, and no initial value is written in InitializeAstNode.
        /// Validate reports the path as missing unless some accepted assignment happens.
        /// </summary>
        private string _blobTempStoragePath;
        /// <summary>
        /// Records whether a normal-mode assignment has happened. The first such assignment then
        /// raises an event even when it assigns the value already held, such as null onto the
        /// initial null.
        /// </summary>
        private bool __isNotFirstSet__blobTempStoragePath;
        
        [AstXNameBinding("BLOBTempStoragePath", PropertyRole.Standard, SchemaType.Xsd, false)]
        public string BlobTempStoragePath
        {
            get
            {
                return _blobTempStoragePath;
            }

            set
            {
                if ((VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || !IsAstNodeReadOnly))
                {
                    _countSetBlobTempStoragePath++;

                    // Performance hack for batch loading.
                    if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
                    {
                        // Unlike the value-type setters, batch mode here sets neither the
                        // first-set flag nor an explicit-set flag. A later normal-mode assignment
                        // of the same text therefore still counts as the first one and raises an
                        // event.
                        _blobTempStoragePath = value;
                        return;
                    }


                    // Strings compare by value with ==. Once the first-set flag is on, assigning
                    // equal text in a different string instance raises nothing.
                    if ((_blobTempStoragePath != value || !__isNotFirstSet__blobTempStoragePath))
                    {
                        __isNotFirstSet__blobTempStoragePath = true;
                        var oldValue = _blobTempStoragePath;
                        _blobTempStoragePath = value;
                        this.VulcanOnPropertyChanged("BlobTempStoragePath", oldValue, _blobTempStoragePath);

                        if (PropertyChangeNotificationTarget != null) PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("BlobTempStoragePath"));

                    } // end if ((_blobTempStoragePath != value ...
                }
            } // end set
        }


        /// <summary>
        /// Read by Validate. While it is still zero, the path is reported as a missing required
        /// property, although an accepted assignment of null or of an empty string would have
        /// counted.
        /// </summary>
        private int _countSetBlobTempStoragePath;

        /// <summary>
        /// Handled exactly like the BLOB path: it starts null, is required by Validate, and is
        /// always written by the emitter.
        /// </summary>
        private string _bufferTempStoragePath;
        private bool __isNotFirstSet__bufferTempStoragePath;
        
        [AstXNameBinding("bufferTempStoragePath", PropertyRole.Standard, SchemaType.Xsd, false)]
        public string BufferTempStoragePath
        {
            get
            {
                return _bufferTempStoragePath;
            }

            set
            {
                if ((VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || !IsAstNodeReadOnly))
                {
                    _countSetBufferTempStoragePath++;

                    // Performance hack for batch loading.
                    if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
                    {
                        _bufferTempStoragePath = value;
                        return;
                    }


                    // The first normal-mode assignment always passes this test because of the
                    // first-set flag, even null onto null.
                    if ((_bufferTempStoragePath != value || !__isNotFirstSet__bufferTempStoragePath))
                    {
                        __isNotFirstSet__bufferTempStoragePath = true;
                        var oldValue = _bufferTempStoragePath;
                        _bufferTempStoragePath = value;
                        this.VulcanOnPropertyChanged("BufferTempStoragePath", oldValue, _bufferTempStoragePath);

                        if (PropertyChangeNotificationTarget != null) PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("BufferTempStoragePath"));

                    } // end if ((_bufferTempStoragePath != value ...
                }
            } // end set
        }


        /// <summary>
        /// Validate's second check reads this counter in the same way as the BLOB path counter.
        /// </summary>
        private int _countSetBufferTempStoragePath;

        /// <summary>
        /// Starts true through InitializeAstNode, while the Ssis2012 emit default registered for it
        /// is the converted form of false.
        /// </summary>
        private bool _runInOptimizedMode;
        
        [AstXNameBinding("runInOptimizedMode", PropertyRole.Standard, SchemaType.Xsd, false)]
        public bool RunInOptimizedMode
        {
            get
            {
                return _runInOptimizedMode;
            }

            set
            {
                // Follows the same gate as the numeric setters, so a read-only duplicate keeps its
                // initial true when DuplicateInto copies false.
                if ((VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || !IsAstNodeReadOnly))
                {
                    _countSetRunInOptimizedMode++;

                    // Performance hack for batch loading.
                    if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
                    {
                        if (_runInOptimizedMode.Equals(value) == false) _isRunInOptimizedModeExplicitlySet = true;
                        _runInOptimizedMode = value;
                        return;
                    }


                    if (!_runInOptimizedMode.Equals(value))
                    {
                        var oldValue = _runInOptimizedMode;
                        _runInOptimizedMode = value;
                        _isRunInOptimizedModeExplicitlySet = true;
                        this.VulcanOnPropertyChanged("RunInOptimizedMode", oldValue, _runInOptimizedMode);

                        if (PropertyChangeNotificationTarget != null) PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("RunInOptimizedMode"));

                    } // end if (!_runInOptimizedMode.Equals(value))
                }
            } // end set
        }


        private bool _isRunInOptimizedModeExplicitlySet;
        private int _countSetRunInOptimizedMode;

        /// <summary>
        /// Created once in InitializeAstNode with this node as parent and the property name
        /// "components". The property has no setter, so the list instance is never replaced and
        /// only its contents change.
        /// </summary>
        private VulcanCollection<Component> _components;
        
        [AstXNameBinding("component", PropertyRole.Standard, SchemaType.Linq, true)]
        public VulcanCollection<Component> components
        {
            get
            {
                return _components;
            }
        }


        /// <summary>
        /// Same arrangement as the component list, keyed by the name "paths", which the collection
        /// handler and the root-collection methods also use.
        /// </summary>
        private VulcanCollection<Path> _paths;
        
        [AstXNameBinding("path", PropertyRole.Standard, SchemaType.Linq, true)]
        public VulcanCollection<Path> paths
        {
            get
            {
                return _paths;
            }
        }


        /// <summary>
        /// Left at the field default 0 because InitializeAstNode does not touch it. The emitter
        /// writes version only when the value is nonzero.
        /// </summary>
        private int _version;
        
        [AstXNameBinding("version", PropertyRole.Standard, SchemaType.Xsd, false)]
        public int Version
        {
            get
            {
                return _version;
            }

            set
            {
                if ((VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || !IsAstNodeReadOnly))
                {
                    _countSetVersion++;

                    // Performance hack for batch loading.
                    if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
                    {
                        // In batch mode a change from 0 still marks the value as explicitly set,
                        // but no event reports it.
                        if (_version.Equals(value) == false) _isVersionExplicitlySet = true;
                        _version = value;
                        return;
                    }


                    if (!_version.Equals(value))
                    {
                        var oldValue = _version;
                        _version = value;
                        _isVersionExplicitlySet = true;
                        this.VulcanOnPropertyChanged("Version", oldValue, _version);

                        if (PropertyChangeNotificationTarget != null) PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("Version"));

                    } // end if (!_version.Equals(value))
                }
            } // end set
        }


        private bool _isVersionExplicitlySet;
        private int _countSetVersion;

        /// <summary>
        /// Written explicitly as false at initialization. It is emitted only when true, since false
        /// matches both this start value and AutoAdjustBufferSizeDefaultValue.
        /// </summary>
        private bool _autoAdjustBufferSize;
        
        [AstXNameBinding("autoAdjustBufferSize", PropertyRole.Standard, SchemaType.Xsd, false)]
        public bool AutoAdjustBufferSize
        {
            get
            {
                return _autoAdjustBufferSize;
            }

            set
            {
                if ((VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || !IsAstNodeReadOnly))
                {
                    _countSetAutoAdjustBufferSize++;

                    // Performance hack for batch loading.
                    if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
                    {
                        if (_autoAdjustBufferSize.Equals(value) == false) _isAutoAdjustBufferSizeExplicitlySet = true;
                        _autoAdjustBufferSize = value;
                        return;
                    }


                    if (!_autoAdjustBufferSize.Equals(value))
                    {
                        var oldValue = _autoAdjustBufferSize;
                        _autoAdjustBufferSize = value;
                        _isAutoAdjustBufferSizeExplicitlySet = true;
                        this.VulcanOnPropertyChanged("AutoAdjustBufferSize", oldValue, _autoAdjustBufferSize);

                        if (PropertyChangeNotificationTarget != null) PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("AutoAdjustBufferSize"));

                    } // end if (!_autoAdjustBufferSize.Equals(value))
                }
            } // end set
        }


        private bool _isAutoAdjustBufferSizeExplicitlySet;
        private int _countSetAutoAdjustBufferSize;

        #endregion

        #region Methods

        #region AST

        #region Public

        /// <summary>
        /// Resolves a property by its exact, case-sensitive C# name. Other names, including XML
        /// spellings such as "engineThreads", fall through to the base lookup. Value types come
        /// back boxed.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            if (propertyName == "DefaultBufferMaxRows") return DefaultBufferMaxRows;
            if (propertyName == "EngineThreads") return EngineThreads;
            if (propertyName == "DefaultBufferSize") return DefaultBufferSize;
            if (propertyName == "BlobTempStoragePath") return BlobTempStoragePath;
            if (propertyName == "BufferTempStoragePath") return BufferTempStoragePath;
            if (propertyName == "RunInOptimizedMode") return RunInOptimizedMode;
            // Returns the live collection rather than a snapshot, so a caller that changes it
            // changes this node.
            if (propertyName == "components") return components;
            if (propertyName == "paths") return paths;
            if (propertyName == "Version") return Version;
            if (propertyName == "AutoAdjustBufferSize") return AutoAdjustBufferSize;
            return base.GetPropertyValue(propertyName);
        }

        /// <summary>
        /// Routes change events for the two owned collections to their handlers, which raise this
        /// node's own collection event and notify the target. The base is called afterwards for
        /// every property name, including these two.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void NotifyCollectionPropertyChanged(object sender, string propertyName, NotifyCollectionChangedEventArgs e)
        {
            if (propertyName == "components")
            {
                _components_CollectionChanged(sender, e);
            }
            if (propertyName == "paths")
            {
                _paths_CollectionChanged(sender, e);
            }
            base.NotifyCollectionPropertyChanged(sender, propertyName, e);
        }

        /// <summary>
        /// Keeps symbol definitions in step with membership. Removed or replaced items are
        /// undefined first; added or replacing items then get their XML property name set and are
        /// defined. A Reset or Move action takes neither branch, so symbols are neither defined nor
        /// undefined for it.
        /// </summary>
        private void _components_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Remove || e.Action == NotifyCollectionChangedAction.Replace)
            {
                // Each old item is cast to IReferenceableItem in the loop, so a collection member
                // that does not implement it makes the cast throw.
                foreach (IReferenceableItem item in e.OldItems)
                {
                    item.Undefine();
                }
            }

            if (e.Action == NotifyCollectionChangedAction.Add || e.Action == NotifyCollectionChangedAction.Replace)
            {
                foreach (IReferenceableItem item in e.NewItems)
                {
                    // Records which collection the item belongs to, the same value ParseChild sets
                    // on parsed components, so items added in code carry the same mapping as
                    // parsed ones.
                    item.XmlMapping.PropertyName = "components";
                    item.DefineSymbol();
                }
            }

            // Raised for every action, including the ones neither branch handled, and the
            // notification target follows.
            VulcanOnCollectionPropertyChanged("components", e);
            if (PropertyChangeNotificationTarget != null) PropertyChangeNotificationTarget.NotifyCollectionPropertyChanged(this, "components", e);
        }

        /// <summary>
        /// Mirrors the component handler for the paths collection, with "paths" as the mapping
        /// property name and event key.
        /// </summary>
        private void _paths_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Remove || e.Action == NotifyCollectionChangedAction.Replace)
            {
                foreach (IReferenceableItem item in e.OldItems)
                {
                    item.Undefine();
                }
            }

            if (e.Action == NotifyCollectionChangedAction.Add || e.Action == NotifyCollectionChangedAction.Replace)
            {
                foreach (IReferenceableItem item in e.NewItems)
                {
                    item.XmlMapping.PropertyName = "paths";
                    item.DefineSymbol();
                }
            }

            VulcanOnCollectionPropertyChanged("paths", e);
            if (PropertyChangeNotificationTarget != null) PropertyChangeNotificationTarget.NotifyCollectionPropertyChanged(this, "paths", e);
        }

        /// <summary>
        /// Always throws NotImplementedException, as do MergeFrom and the two incremental emit
        /// methods below. In this class, Duplicate and GetBimlFragment are the methods that do copy
        /// and emit the node.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void CopyFrom(
            IFrameworkItem frameworkItem,
            UnboundReferences unboundReferences)
        {
            throw new NotImplementedException("The parent language is not interactive and consequently does not support object copying.");
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(
            IFrameworkItem frameworkItem,
            UnboundReferences unboundReferences,
            bool mergeBoundXObjects)
        {
            throw new NotImplementedException("The parent language is not interactive and consequently does not support object merging.");
        }

        /// <summary>
        /// Emitting XML for a single action throws. Whole-node output goes through GetBimlFragment
        /// instead.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForAction(AstEnginePropertyAction action)
        {
            throw new NotImplementedException("The parent language is not interactive and consequently does not support incremental XML emission.");
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            throw new NotImplementedException("The parent language is not interactive and consequently does not support incremental XML emission.");
        }

        /// <summary><p class="Summary">Creates the symbol table and collections and populates all properties with their default values.</p></summary>
        private void InitializeAstNode()
        {
            // Creates a symbol table bound to this node, so each constructed Pipeline has its own
            // table.
            this.SymbolTable = new SymbolTable(this);
            // Fields are written directly rather than through the setters. Building a node
            // therefore raises no events and leaves every set counter at zero. These values must
            // stay equal to the static DefaultValue properties near the parser, or GetDefaultValue
            // will disagree with a freshly built node.
            this._defaultBufferMaxRows = 10000;
            this._engineThreads = 10;
            this._defaultBufferSize = 10485760;
            this._runInOptimizedMode = true;
            // Each collection is given this node as parent and the same property name the change
            // handler and GetRootCollectionName use.
            this._components = new VulcanCollection<Component>() { ParentItem = this, PropertyName = "components" };
            this._paths = new VulcanCollection<Path>() { ParentItem = this, PropertyName = "paths" };
            this._autoAdjustBufferSize = false;
        }

        /// <summary>
        /// Runs the base checks first and then adds errors for the two temp-storage paths.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void Validate(ValidationReporter validationReporter)
        {
            base.Validate(validationReporter);
            // A count below 1 means no setter call was ever accepted, which happens when the XML
            // had no BLOBTempStoragePath attribute. An attribute with an empty value still counts,
            // because ParseAttribute assigns the text as it reads it.
            if (_countSetBlobTempStoragePath < 1) validationReporter.Report(this, "BlobTempStoragePath", Severity.Error, ValidationCode.RequiredPropertyNotSupplied, "Required property 'BlobTempStoragePath' was not supplied for '" + this.ItemLabel + "'.", "Supply a value for 'BlobTempStoragePath'.");
            if (_countSetBufferTempStoragePath < 1) validationReporter.Report(this, "BufferTempStoragePath", Severity.Error, ValidationCode.RequiredPropertyNotSupplied, "Required property 'BufferTempStoragePath' was not supplied for '" + this.ItemLabel + "'.", "Supply a value for 'BufferTempStoragePath'.");
        }

        #endregion

        #endregion

        #region Interface Methods

        #region AST Methods

        #region Public




        /// <summary>
        /// Builds a new list on each call: the base's nodes first, then every component and then
        /// every path, in collection order. The null checks guard against a call made before the
        /// collections exist.
        /// </summary>
        public override VulcanCollection<IFrameworkItem> DefinedAstNodes()
        {
            VulcanCollection<IFrameworkItem> nodes = new VulcanCollection<IFrameworkItem>();
            nodes.AddRange(base.DefinedAstNodes()); // base state
            if (this._components != null)

                foreach (Component value in this._components)
                {
                    nodes.Add(value);
                }

            if (this._paths != null)

                foreach (Path value in this._paths)
                {
                    nodes.Add(value);
                }


            return nodes;
        }

        /// <summary><p class="Summary">Gets the schema element name that this node corresponds to in its schema namespace (i.e. 'element').</p></summary>
        /// <returns>A string representing the name.</returns>
        public override string GetSchemaLocalName()
        {
            // Return the default name for the schema
            if (ParentItem == null || XmlMapping.PropertyName == null) return "pipeline";

            // Fall back to the one in the XML mapping
            return base.GetSchemaLocalName();
        }

        /// <summary><p class="Summary">Gets the scope boundaries contributed by this node.</p></summary>
        public override IEnumerable<IScopeBoundary> BindingScopeBoundaries()
        {
            // Wraps the inherited ScopeBoundary in a new one-item list, so this node contributes
            // exactly one boundary.
            return new List<IScopeBoundary>() { this.ScopeBoundary };
        }

        /// <summary><p class="Summary">Duplicate this Pipeline item.</p></summary>
        /// <returns>The duplicated item.</returns>
        public override IFrameworkItem Duplicate()
        {
            // All four Duplicate overloads end in the two-argument form. This one keeps the
            // current parent.
            return Duplicate(ParentItem);
        }

        /// <summary><p class="Summary">Duplicate this Pipeline item.</p></summary>
        /// <returns>The duplicated item.</returns>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem Duplicate(Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            // Keeps the current parent but lets the caller share a mapping across several
            // duplications.
            return Duplicate(ParentItem, duplicateMapping);
        }

        /// <summary><p class="Summary">Duplicate this Pipeline item.</p></summary>
        /// <returns>The duplicated item.</returns>
        public override IFrameworkItem Duplicate(IFrameworkItem parentItem)
        {
            // Starts an empty mapping. The symbol table fills it before any copying happens.
            return Duplicate(parentItem, new Dictionary<IFrameworkItem, IFrameworkItem>());
        }

        /// <summary><p class="Summary">Duplicate this Pipeline item.</p></summary>
        /// <returns>The duplicated item.</returns>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem Duplicate(IFrameworkItem parentItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            // get the duplicate mappings first
            SymbolTable.GetSourceToDuplicateDefinitionMappings(this, parentItem, duplicateMapping);
            // GetSourceToDuplicateDefinitionMappings must leave entries for this node and for
            // every child that DuplicateInto looks up. A missing key makes the dictionary indexer
            // throw KeyNotFoundException.
            DuplicateInto(duplicateMapping[this], duplicateMapping);
            return duplicateMapping[this];
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            // Copies the inherited state before this class adds its own.
            base.DuplicateInto(targetItem, duplicateMapping);


            // Accepts a Pipeline or any subclass of it. Null or any other type throws
            // ArgumentException.
            if (targetItem == null || !typeof (Pipeline).IsAssignableFrom(targetItem.GetType()))
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            var duplicate = (Pipeline)targetItem;

            // Scalars go through the target's setters, so the copy raises change events and bumps
            // the set counters, and even a null temp path copied this way then counts as supplied
            // for Validate. Nothing is stored if the target is read-only and the override flag is
            // off.
            duplicate.DefaultBufferMaxRows = DefaultBufferMaxRows;
            duplicate.EngineThreads = EngineThreads;
            duplicate.DefaultBufferSize = DefaultBufferSize;
            duplicate.BlobTempStoragePath = BlobTempStoragePath;
            duplicate.BufferTempStoragePath = BufferTempStoragePath;
            duplicate.RunInOptimizedMode = RunInOptimizedMode;
            // Each child's duplicate is taken from the mapping, added to the target list, and only
            // then filled by the child's own DuplicateInto. Children therefore keep their source
            // order.
            foreach (Component value in components)
            {
                var duplicateValue = duplicateMapping[value];
                duplicate.components.Add((Component)duplicateValue);
                value.DuplicateInto(duplicateValue, duplicateMapping);
            }

            foreach (Path value in paths)
            {
                var duplicateValue = duplicateMapping[value];
                duplicate.paths.Add((Path)duplicateValue);
                value.DuplicateInto(duplicateValue, duplicateMapping);
            }

            // Copied after the collections, in the same order the fields are declared.
            duplicate.Version = Version;
            duplicate.AutoAdjustBufferSize = AutoAdjustBufferSize;
        }

        /// <summary>
        /// Creates an empty Pipeline under the given parent and copies only the mapping's property
        /// name and element name; DuplicateInto fills the contents later. Because it uses the
        /// constructor without a context, the husk always registers the Ssis2012 defaults.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            var husk = new Pipeline(parentItem);
            husk.XmlMapping.PropertyName = XmlMapping.PropertyName;
            husk.XmlMapping.XmlElementName = XmlMapping.XmlElementName;
            return husk;
        }

        #endregion

        #endregion


        #region Base Type Members

        /// <summary>
        /// Maps a slash-separated parse path to a type or property for reflection. Paths below a
        /// component or path are handed to that type's own lookup, and unknown segments go to
        /// NamedItem.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static ICustomAttributeProvider GetReflectionInfoFromXmlParsePath(string input)
        {
            // Only paths rooted at "Biml" are handled. "Biml" alone maps to this type, anything
            // not starting with "Biml/" gives null, and a null input throws from StartsWith.
            if (input.StartsWith("Biml/", StringComparison.Ordinal))
            {
                input = input.Substring(5);
            }
            else if (input == "Biml")
            {
                return typeof(Pipeline);
            }
            else
            {
                return null;
            }

            // With no further slash, the remaining segment names a property of this class by its
            // C# name. An unknown single segment falls through to NamedItem with the prefix
            // already removed, so "Biml/Name" is resolved there as "Name".
            var slashIndex = input.IndexOf("/", StringComparison.Ordinal);
            if (slashIndex < 0)
            {
                if (input == "DefaultBufferMaxRows") return typeof(Pipeline).GetProperty("DefaultBufferMaxRows");
                if (input == "EngineThreads") return typeof(Pipeline).GetProperty("EngineThreads");
                if (input == "DefaultBufferSize") return typeof(Pipeline).GetProperty("DefaultBufferSize");
                if (input == "BlobTempStoragePath") return typeof(Pipeline).GetProperty("BlobTempStoragePath");
                if (input == "BufferTempStoragePath") return typeof(Pipeline).GetProperty("BufferTempStoragePath");
                if (input == "RunInOptimizedMode") return typeof(Pipeline).GetProperty("RunInOptimizedMode");
                if (input == "components") return typeof(Pipeline).GetProperty("components");
                if (input == "paths") return typeof(Pipeline).GetProperty("paths");
                if (input == "Version") return typeof(Pipeline).GetProperty("Version");
                if (input == "AutoAdjustBufferSize") return typeof(Pipeline).GetProperty("AutoAdjustBufferSize");
            }
            else
            {
                // For example, "Biml/components/component/Name" first splits into name
                // "components" and trimmed "component/Name". It then splits into name "component"
                // and trimmed "Name", which goes to Component's own lookup.
                // "Biml/components/component" stops one step earlier and returns
                // typeof(Component).
                var name = input.Substring(0, slashIndex);
                var trimmed = input.Substring(slashIndex + 1);
                if (name == "components")
                {
                    slashIndex = trimmed.IndexOf("/", StringComparison.Ordinal);

                    if (slashIndex < 0)
                    {
                        if (trimmed == "component")
                            return typeof(Component);
                    }
                    else
                    {
                        name = trimmed.Substring(0, slashIndex);
                        trimmed = trimmed.Substring(slashIndex + 1);

                        if (name == "component")
                            return Component.GetReflectionInfoFromXmlParsePath(trimmed);
                    }
                }
                if (name == "paths")
                {
                    slashIndex = trimmed.IndexOf("/", StringComparison.Ordinal);

                    if (slashIndex < 0)
                    {
                        if (trimmed == "path")
                            return typeof(Path);
                    }
                    else
                    {
                        name = trimmed.Substring(0, slashIndex);
                        trimmed = trimmed.Substring(slashIndex + 1);

                        if (name == "path")
                            return Path.GetReflectionInfoFromXmlParsePath(trimmed);
                    }
                }
            }

            // Anything unmatched, including deeper paths under unknown names, is resolved by
            // NamedItem using the input without the "Biml/" prefix.
            return NamedItem.GetReflectionInfoFromXmlParsePath(input);
        }

        /// <summary>
        /// Returns a new empty list, so no property is reported as a potential parent of this type.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static IEnumerable<PropertyInfo> GetPotentialParentProperties()
        {
            return new List<PropertyInfo>();
        }

        /// <summary>
        /// Structural rather than reference equality. Another Pipeline matches when the base state,
        /// every scalar and both child lists agree in order. Null and non-Pipeline values give
        /// false.
        /// </summary>
        public override bool StructureEquals(object value)
        {
            var node = value as Pipeline;
            return node != null && StructureEquals(node);
        }

        private bool StructureEquals(Pipeline value)
        {
            if (!base.StructureEquals(value)) return false;
            if (!DefaultBufferMaxRows.Equals(value.DefaultBufferMaxRows)) return false;
            if (!EngineThreads.Equals(value.EngineThreads)) return false;
            if (!DefaultBufferSize.Equals(value.DefaultBufferSize)) return false;
            if (this.BlobTempStoragePath != value.BlobTempStoragePath) return false;
            if (this.BufferTempStoragePath != value.BufferTempStoragePath) return false;
            if (!RunInOptimizedMode.Equals(value.RunInOptimizedMode)) return false;
            // Children are compared by position, so the same components in a different order make
            // the nodes unequal. Identical references at a position skip the deeper comparison.
            if (components.Count != value.components.Count) return false;
            for (int i = 0; i < components.Count; i++)
            {
                if (!ReferenceEquals(components[i], value.components[i]))
                {
                    // Where the references differ, a null entry on this side counts as unequal.
                    // Otherwise the child's own StructureEquals decides.
                    if (components[i] == null || !components[i].StructureEquals(value.components[i])) return false;
                }
            }
            if (paths.Count != value.paths.Count) return false;
            for (int i = 0; i < paths.Count; i++)
            {
                if (!ReferenceEquals(paths[i], value.paths[i]))
                {
                    if (paths[i] == null || !paths[i].StructureEquals(value.paths[i])) return false;
                }
            }
            // Version and AutoAdjustBufferSize are checked last, following the declaration order
            // used throughout the class.
            if (!Version.Equals(value.Version)) return false;
            if (!AutoAdjustBufferSize.Equals(value.AutoAdjustBufferSize)) return false;
            return true;
        }

        /// <summary>
        /// Hides the base's static member with new. Code reading it through the NamedItem type gets
        /// the base's value, not "Pipeline".
        /// </summary>
        public static new string FriendlyTypeNameStatic { get { return "Pipeline"; } }

        /// <summary>
        /// The instance override returns the static name, so it reports "Pipeline" even when
        /// reached through a base-typed reference.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced), Browsable(false)]
        public override string FriendlyTypeName { get { return FriendlyTypeNameStatic; } }

        #endregion

        #endregion

        #endregion

        /// <summary>
        /// Collects references from the base, then from each component, then from each path, into a
        /// new list. Only direct children are asked; what each child includes from its own
        /// descendants is left to that child's method.
        /// </summary>
        public override IEnumerable<Ixvatro.Utility.Tuples.Tuple<IFrameworkItem, string, IReferenceableItem>> GetAllItemsReferencedByDefinedSuccessors()
        {
            var result = new List<Ixvatro.Utility.Tuples.Tuple<IFrameworkItem, string, IReferenceableItem>>();
            result.AddRange(base.GetAllItemsReferencedByDefinedSuccessors());
            foreach (Component item in components)
            {
                result.AddRange(item.GetAllItemsReferencedByDefinedSuccessors());
            }
            foreach (Path item in paths)
            {
                result.AddRange(item.GetAllItemsReferencedByDefinedSuccessors());
            }
            return result;
        }


        /// <summary>
        /// Returns null, so this root declares no tier-filtered item type.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public Type TierFilteredRootItemType
        {
            get { return null; }
        }

        /// <summary>
        /// Dispatches by runtime type into the matching collection, testing for a component first.
        /// An item of any other type is ignored without error, and so is null, since both casts
        /// yield null.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public void AddRootNode(IFrameworkItem frameworkItem)
        {
            var component = frameworkItem as Component;
            if (component != null)
            {
                this.components.Add(component);
                return;
            }

            var path = frameworkItem as Path;
            if (path != null)
            {
                this.paths.Add(path);
                return;
            }
        }

        /// <summary>
        /// Returns the collection's own Remove result. Null and items of any other type give false
        /// without touching either list.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public bool RemoveRootNode(IFrameworkItem frameworkItem)
        {
            var component = frameworkItem as Component;
            if (component != null)
            {
                return components.Remove(component);
            }

            var path = frameworkItem as Path;
            if (path != null)
            {
                return paths.Remove(path);
            }

            return false;
        }

        /// <summary>
        /// Compares by reference against the two owned list instances, so a separate collection
        /// with the same contents gives false.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public bool IsRootCollection(object collection)
        {
            return collection == this.components
                || collection == this.paths;
        }

        /// <summary>
        /// Accepts subclasses of Component or Path, whereas GetRootCollectionName(Type) matches
        /// only the exact types. A subclass type passes here but yields null there.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static bool IsRootCollectionObjectType(Type type)
        {
            return typeof (Component).IsAssignableFrom(type)
                || typeof (Path).IsAssignableFrom(type);
        }

        /// <summary>
        /// True exactly when GetRootCollectionName finds a name, so it accepts the same types that
        /// method does.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public bool IsRootCollectionObject(IFrameworkItem frameworkItem)
        {
            return this.GetRootCollectionName(frameworkItem) != null;
        }

        /// <summary>
        /// Uses is checks, so subclasses map to their base type's collection name. Null and
        /// unrelated items return null.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public string GetRootCollectionName(IFrameworkItem frameworkItem)
        {
            if (frameworkItem is Component)
            {
                return "components";
            }
            if (frameworkItem is Path)
            {
                return "paths";
            }
            return null;
        }

        /// <summary>
        /// Exact type equality only. Unlike the item overload, a subclass of Component gives null
        /// here.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public string GetRootCollectionName(Type type)
        {
            if (type == typeof (Component))
            {
                return "components";
            }
            if (type == typeof (Path))
            {
                return "paths";
            }
            return null;
        }

        /// <summary>
        /// Both names must match exactly: ("paths", "path") gives Path, while ("paths",
        /// "component") or an unknown collection gives null.
        /// </summary>
        public Type GetRootItemType(string collectionName, string elementName)
        {
            switch (collectionName)
            {
                case "components":
                    if (elementName == "component") return typeof (Component);
                    break;
                case "paths":
                    if (elementName == "path") return typeof (Path);
                    break;
            }
            return null;
        }

        /// <summary>
        /// Fixed name, also returned by GetSchemaLocalName when the node has no parent mapping.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public string RootItemXsdName
        {
            get { return "pipeline"; }
        }

        /// <summary>
        /// Looks up the key case-sensitively and returns the mapped full type name, or the input
        /// unchanged when there is no entry. "Path" resolves to the Dataflow Path name, while "Foo"
        /// comes back as "Foo". A null argument throws from TryGetValue.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static string ResolveFriendlyTypeName(string friendlyTypeName)
        {
            string realTypeName;
            if (_friendlyTypeNameMapping.TryGetValue(friendlyTypeName, out realTypeName)) return realTypeName;
            return friendlyTypeName;
        }

        /// <summary>
        /// Returns the shared static dictionary itself, not a copy. A caller that adds or removes
        /// entries changes what ResolveFriendlyTypeName returns for every caller.
        /// </summary>
        public static Dictionary<string, string> GetFriendlyTypeNames()
        {
            return _friendlyTypeNameMapping;
        }

        /// <summary>Friendly type name to real type name mapping.  This mapping includes all types, so callers should
        /// filter them appropriately to achieve their own name resolution objectives.</summary>
        private static Dictionary<string, string> _friendlyTypeNameMapping = new Dictionary<string, string>
        {
            { "Node", "Ixvatro.Biml.SsisEmitter.Model.AstNode" },
            { "NamedItem", "Ixvatro.Biml.SsisEmitter.Model.NamedItem" },
            { "PipelineProperty", "Ixvatro.Biml.SsisEmitter.Model.Dataflow.PipelineProperty" },
            { "Connection", "Ixvatro.Biml.SsisEmitter.Model.Dataflow.Connection" },
            { "Pipeline", "Ixvatro.Biml.SsisEmitter.Model.Dataflow.Pipeline" },
            { "Path", "Ixvatro.Biml.SsisEmitter.Model.Dataflow.Path" },
            { "PipelinePropertyProvider", "Ixvatro.Biml.SsisEmitter.Model.Dataflow.PipelinePropertyProvider" },
            { "Component", "Ixvatro.Biml.SsisEmitter.Model.Dataflow.Component" },
            { "InputOutputBase", "Ixvatro.Biml.SsisEmitter.Model.Dataflow.InputOutputBase" },
            { "Output", "Ixvatro.Biml.SsisEmitter.Model.Dataflow.Output" },
            { "Input", "Ixvatro.Biml.SsisEmitter.Model.Dataflow.Input" },
            { "ColumnBase", "Ixvatro.Biml.SsisEmitter.Model.Dataflow.ColumnBase" },
            { "ExternalMetadataColumn", "Ixvatro.Biml.SsisEmitter.Model.Dataflow.ExternalMetadataColumn" },
            { "InputOutputColumnBase", "Ixvatro.Biml.SsisEmitter.Model.Dataflow.InputOutputColumnBase" },
            { "OutputColumn", "Ixvatro.Biml.SsisEmitter.Model.Dataflow.OutputColumn" },
            { "InputColumn", "Ixvatro.Biml.SsisEmitter.Model.Dataflow.InputColumn" },
            { "DtsProperty", "Ixvatro.Biml.SsisEmitter.Model.ControlFlow.DtsProperty" },
            { "VariableValue", "Ixvatro.Biml.SsisEmitter.Model.ControlFlow.VariableValue" },
            { "ParameterValue", "Ixvatro.Biml.SsisEmitter.Model.ControlFlow.ParameterValue" },
            { "ExecutableReference", "Ixvatro.Biml.SsisEmitter.Model.ControlFlow.ExecutableReference" },
            { "SelectedLogProvider", "Ixvatro.Biml.SsisEmitter.Model.ControlFlow.SelectedLogProvider" },
            { "ExternalMetadataColumns", "Ixvatro.Biml.SsisEmitter.Model.Dataflow.ExternalMetadataColumns" },
            { "PropertyExpression", "Ixvatro.Biml.SsisEmitter.Model.ControlFlow.PropertyExpression" },
            { "PropertyProvider", "Ixvatro.Biml.SsisEmitter.Model.ControlFlow.PropertyProvider" },
            { "Executable", "Ixvatro.Biml.SsisEmitter.Model.ControlFlow.Executable" },
            { "Container", "Ixvatro.Biml.SsisEmitter.Model.ControlFlow.Container" },
            { "Package", "Ixvatro.Biml.SsisEmitter.Model.Package" },
            { "EventHandler", "Ixvatro.Biml.SsisEmitter.Model.ControlFlow.EventHandler" },
            { "Executable2008", "Ixvatro.Biml.SsisEmitter.Model.ControlFlow.Executable2008" },
            { "Container2008", "Ixvatro.Biml.SsisEmitter.Model.ControlFlow.Container2008" },
            { "Package2008", "Ixvatro.Biml.SsisEmitter.Model.Package2008" },
            { "EventHandler2008", "Ixvatro.Biml.SsisEmitter.Model.ControlFlow.EventHandler2008" },
            { "Executable2012", "Ixvatro.Biml.SsisEmitter.Model.ControlFlow.Executable2012" },
            { "Container2012", "Ixvatro.Biml.SsisEmitter.Model.ControlFlow.Container2012" },
            { "Package2012", "Ixvatro.Biml.SsisEmitter.Model.Package2012" },
            { "EventHandler2012", "Ixvatro.Biml.SsisEmitter.Model.ControlFlow.EventHandler2012" },
            { "Configuration", "Ixvatro.Biml.SsisEmitter.Model.ControlFlow.Configuration" },
            { "Configuration2008", "Ixvatro.Biml.SsisEmitter.Model.ControlFlow.Configuration2008" },
            { "Configuration2012", "Ixvatro.Biml.SsisEmitter.Model.ControlFlow.Configuration2012" },
            { "ControlFlowBase", "Ixvatro.Biml.SsisEmitter.Model.ControlFlow.ControlFlowBase" },
            { "LogProvider", "Ixvatro.Biml.SsisEmitter.Model.ControlFlow.LogProvider" },
            { "LogProvider2008", "Ixvatro.Biml.SsisEmitter.Model.ControlFlow.LogProvider2008" },
            { "LogProvider2012", "Ixvatro.Biml.SsisEmitter.Model.ControlFlow.LogProvider2012" },
            { "ConnectionManager", "Ixvatro.Biml.SsisEmitter.Model.ControlFlow.ConnectionManager" },
            { "ConnectionManager2012", "Ixvatro.Biml.SsisEmitter.Model.ControlFlow.ConnectionManager2012" },
            { "ConnectionManager2008", "Ixvatro.Biml.SsisEmitter.Model.ControlFlow.ConnectionManager2008" },
            { "LoggingOptions", "Ixvatro.Biml.SsisEmitter.Model.ControlFlow.LoggingOptions" },
            { "LoggingOptions2008", "Ixvatro.Biml.SsisEmitter.Model.ControlFlow.LoggingOptions2008" },
            { "LoggingOptions2012", "Ixvatro.Biml.SsisEmitter.Model.ControlFlow.LoggingOptions2012" },
            { "PrecedenceConstraint", "Ixvatro.Biml.SsisEmitter.Model.ControlFlow.PrecedenceConstraint" },
            { "PrecedenceConstraint2008", "Ixvatro.Biml.SsisEmitter.Model.ControlFlow.PrecedenceConstraint2008" },
            { "PrecedenceConstraint2012", "Ixvatro.Biml.SsisEmitter.Model.ControlFlow.PrecedenceConstraint2012" },
            { "Variable", "Ixvatro.Biml.SsisEmitter.Model.ControlFlow.Variable" },
            { "Variable2008", "Ixvatro.Biml.SsisEmitter.Model.ControlFlow.Variable2008" },
            { "Variable2012", "Ixvatro.Biml.SsisEmitter.Model.ControlFlow.Variable2012" },
            { "ForEachVariableMapping", "Ixvatro.Biml.SsisEmitter.Model.ControlFlow.ForEachVariableMapping" },
            { "ForEachVariableMapping2008", "Ixvatro.Biml.SsisEmitter.Model.ControlFlow.ForEachVariableMapping2008" },
            { "ForEachVariableMapping2012", "Ixvatro.Biml.SsisEmitter.Model.ControlFlow.ForEachVariableMapping2012" },
            { "Package Variable", "Ixvatro.Biml.SsisEmitter.Model.ControlFlow.PackageVariable" },
            { "PackageVariable2008", "Ixvatro.Biml.SsisEmitter.Model.ControlFlow.PackageVariable2008" },
            { "PackageVariable2012", "Ixvatro.Biml.SsisEmitter.Model.ControlFlow.PackageVariable2012" },
            { "Package Parameter", "Ixvatro.Biml.SsisEmitter.Model.ControlFlow.PackageParameter" },
        };


        #region Parser

        /// <summary>
        /// Acts only when the context was created for this node; for any other target it returns
        /// without reading anything. It then passes the context's element to the inherited
        /// two-argument Parse.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public void Parse(ParserContext context)
        {
            if (context.FrameworkItem != this) return;

            Parse(context.XElement, context);
        }


        /// <summary>
        /// Matches attributes by unqualified name, case-sensitively, so "BLOBTempStoragePath" must
        /// keep its exact capitalization. Each recognized attribute is annotated with this node and
        /// the C# property name whether or not its value parsed. Unrecognized names go to the base.
        /// </summary>
        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            if (attribute.Name == XName.Get("autoAdjustBufferSize"))
            {
                bool value;
                // bool.TryParse accepts "true" or "false" in any letter case. A value such as "1"
                // fails and leaves the current value in place without any error.
                if (bool.TryParse(attribute.Value, out value)) AutoAdjustBufferSize = value;
                attribute.AddAnnotation(this);
                attribute.AddAnnotation("AutoAdjustBufferSize");
            }
            else if (attribute.Name == XName.Get("BLOBTempStoragePath"))
            {
                
                    // The text is assigned as it was read, so an empty attribute still sets the
                    // property and bumps the counter Validate checks.
                    BlobTempStoragePath = attribute.Value;
                attribute.AddAnnotation(this);
                attribute.AddAnnotation("BlobTempStoragePath");
            }
            else if (attribute.Name == XName.Get("bufferTempStoragePath"))
            {
                
                    BufferTempStoragePath = attribute.Value;
                attribute.AddAnnotation(this);
                attribute.AddAnnotation("BufferTempStoragePath");
            }
            else if (attribute.Name == XName.Get("defaultBufferMaxRows"))
            {
                Int32 value;
                // A value that is not a valid Int32, such as "abc" or a number beyond Int32 range,
                // is skipped, and the initial 10000 stays.
                if (Int32.TryParse(attribute.Value, out value)) DefaultBufferMaxRows = value;
                attribute.AddAnnotation(this);
                attribute.AddAnnotation("DefaultBufferMaxRows");
            }
            else if (attribute.Name == XName.Get("defaultBufferSize"))
            {
                Int32 value;
                // Same rule as the other integers: a failed parse keeps 10485760 but still
                // annotates the attribute.
                if (Int32.TryParse(attribute.Value, out value)) DefaultBufferSize = value;
                attribute.AddAnnotation(this);
                attribute.AddAnnotation("DefaultBufferSize");
            }
            else if (attribute.Name == XName.Get("engineThreads"))
            {
                Int32 value;
                if (Int32.TryParse(attribute.Value, out value)) EngineThreads = value;
                attribute.AddAnnotation(this);
                attribute.AddAnnotation("EngineThreads");
            }
            else if (attribute.Name == XName.Get("runInOptimizedMode"))
            {
                bool value;
                if (bool.TryParse(attribute.Value, out value)) RunInOptimizedMode = value;
                attribute.AddAnnotation(this);
                attribute.AddAnnotation("RunInOptimizedMode");
            }
            else if (attribute.Name == XName.Get("version"))
            {
                Int32 value;
                // Parsed like the other integers. A parsed 0 equals the field default, so the
                // setter raises no event for it.
                if (Int32.TryParse(attribute.Value, out value)) Version = value;
                attribute.AddAnnotation(this);
                attribute.AddAnnotation("Version");
            }
            else
            {
                base.ParseAttribute(attribute, context);
            }
        }

        protected override void ParseChild(XElement child, ParserContext context)
        {
            // Child element names are compared in the language's default XML namespace. Here only
            // the components wrapper is matched, and only its component elements are read.
            if (child.Name == XName.Get("components", context.LanguageSettings.DefaultXmlNamespace))
            {
                var childCount = 0;
                // Elements other than component inside the wrapper are skipped and not counted, so
                // Index is the position among component elements only. Two components separated by
                // an unknown element get indexes 0 and 1.
                foreach (var element in child.Elements())
                {
                    if (element.Name == XName.Get("component", context.LanguageSettings.DefaultXmlNamespace))
                    {
                        // The item is created with this node as parent and fully parsed through
                        // its sub-context before it is added to the list. Anything reacting to the
                        // addition therefore sees the parsed item.
                        var item = new Component(this);
                        item.BimlFile = context.BimlFile;
                        item.XmlMapping.Index = childCount++;
                        item.XmlMapping.PropertyName = "components";
                        item.XmlMapping.FlowFile = context.BimlFile;
                        // Copies the language setting, so each child follows the same
                        // change-tracking choice as the parse that created it.
                        item.ForceDisableIncrementalChangeTracking = context.LanguageSettings.ForceDisableIncrementalChangeTracking;
                        var subContext = context.CreateSubContext(element, item);
                        item.ParseInto(subContext);
                        components.Add(item);
                    }
                }
            }
            else if (child.Name == XName.Get("paths", context.LanguageSettings.DefaultXmlNamespace))
            {
                // Same scheme for the paths wrapper: only path elements are read, and they are
                // indexed among themselves.
                var childCount = 0;
                foreach (var element in child.Elements())
                {
                    if (element.Name == XName.Get("path", context.LanguageSettings.DefaultXmlNamespace))
                    {
                        var item = new Path(this);
                        item.BimlFile = context.BimlFile;
                        item.XmlMapping.Index = childCount++;
                        item.XmlMapping.PropertyName = "paths";
                        item.XmlMapping.FlowFile = context.BimlFile;
                        item.ForceDisableIncrementalChangeTracking = context.LanguageSettings.ForceDisableIncrementalChangeTracking;
                        var subContext = context.CreateSubContext(element, item);
                        item.ParseInto(subContext);
                        paths.Add(item);
                    }
                }
            }
            else
                base.ParseChild(child, context);
        }

        /// <summary>
        /// These values must stay equal to what InitializeAstNode writes, because they are what
        /// GetDefaultValue reports. The emit check does not read them; it uses the DefaultValues
        /// strings and its own literal numbers instead.
        /// </summary>
        public static int DefaultBufferMaxRowsDefaultValue { get { return 10000; } } 
        public static int EngineThreadsDefaultValue { get { return 10; } } 
        public static int DefaultBufferSizeDefaultValue { get { return 10485760; } } 
        public static string BlobTempStoragePathDefaultValue { get { return null; } } 
        public static string BufferTempStoragePathDefaultValue { get { return null; } } 
        public static bool RunInOptimizedModeDefaultValue { get { return true; } } 
        /// <summary>
        /// 0 is also the value the emitter treats as absent for version.
        /// </summary>
        public static int VersionDefaultValue { get { return 0; } } 
        public static bool AutoAdjustBufferSizeDefaultValue { get { return false; } } 

        /// <summary>
        /// Returns boxed values by C# property name and passes other names to NamedItem. The two
        /// collections have no entry here, so "components" is passed on as well.
        /// </summary>
        public static object GetDefaultValue(string propertyName)
        {
            if (propertyName == "DefaultBufferMaxRows") return DefaultBufferMaxRowsDefaultValue;
            if (propertyName == "EngineThreads") return EngineThreadsDefaultValue;
            if (propertyName == "DefaultBufferSize") return DefaultBufferSizeDefaultValue;
            if (propertyName == "BlobTempStoragePath") return BlobTempStoragePathDefaultValue;
            if (propertyName == "BufferTempStoragePath") return BufferTempStoragePathDefaultValue;
            if (propertyName == "RunInOptimizedMode") return RunInOptimizedModeDefaultValue;
            if (propertyName == "Version") return VersionDefaultValue;
            if (propertyName == "AutoAdjustBufferSize") return AutoAdjustBufferSizeDefaultValue;
            return NamedItem.GetDefaultValue(propertyName);
        }

        /// <summary>
        /// Unboxes with a direct cast, so T must be the exact type.
        /// GetDefaultValue&lt;int&gt;("EngineThreads") gives 10, while
        /// GetDefaultValue&lt;long&gt;("EngineThreads") throws InvalidCastException. The string
        /// paths default to null, which casts to any reference type.
        /// </summary>
        public static T GetDefaultValue<T>(string propertyName)
        {
            return (T)Pipeline.GetDefaultValue(propertyName);
        }
        #endregion


        #region Emitter

        /// <summary>
        /// Writes the opening tag and its attributes. It then either closes the tag as an empty
        /// element, or writes the children one indent deeper followed by a matching end tag. A
        /// pipeline with no components, paths or base children comes out as a single self-closing
        /// tag.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetBimlFragment(CulturedStringBuilder builder, int indentCount, bool includeDefaultNamespace)
        {
            // Taken from GetSchemaLocalName, so a pipeline held under a parent property may use a
            // name other than "pipeline". The end tag reuses the same name.
            var localName = GetSchemaLocalName();
            builder.Append(indentCount, @"<{0}", localName);
            GetBimlAttributeFragment(builder);
            // The namespace declaration is added only when the caller asks for it.
            if (includeDefaultNamespace) builder.Append(" xmlns=\"http://schemas.ixvatro.com/SsisEmitter.xsd\"");

            // Must agree with what GetBimlChildFragment writes. A false result while children
            // exist would drop them, and a true result with none would produce an empty open and
            // close pair.
            if (!HasAnyBimlChildNodes())
            {
                builder.AppendLine(" />");
                return;
            }

            builder.AppendLine(">");

            GetBimlChildFragment(builder, indentCount + 1);

            builder.AppendLine(indentCount, @"</{0}>", localName);
        }

        /// <summary>
        /// Base attributes come first, then this class's attributes in a fixed order. Numeric
        /// values are written in invariant culture and XML-escaped.
        /// </summary>
        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);

            string defaultValue;
            // Written when no defaults are registered or the key is absent. Otherwise it is
            // written only when the value differs from the registered string and also from 10000.
            // With the Ssis2012 entry "0", 5000 is written, 10000 is not, and 0 is not because it
            // equals "0".
            if (DefaultValues == null || !DefaultValues.Any() || !DefaultValues.TryGetValue("DefaultBufferMaxRows", out defaultValue) ||
                (defaultValue != DefaultBufferMaxRows.ToString() && DefaultBufferMaxRows != 10000)) builder.Append(" defaultBufferMaxRows=\"{0}\"", UnencodedXml.EscapeXmlAttribute(DefaultBufferMaxRows.ToString( CultureInfo.InvariantCulture)));
            // Same rule with the registered "10" and the literal 10, so only a value other than 10
            // is written.
            if (DefaultValues == null || !DefaultValues.Any() || !DefaultValues.TryGetValue("EngineThreads", out defaultValue) ||
                (defaultValue != EngineThreads.ToString() && EngineThreads != 10)) builder.Append(" engineThreads=\"{0}\"", UnencodedXml.EscapeXmlAttribute(EngineThreads.ToString( CultureInfo.InvariantCulture)));
            // Same rule with the registered "0" and the literal 10485760, so neither 0 nor
            // 10485760 is written.
            if (DefaultValues == null || !DefaultValues.Any() || !DefaultValues.TryGetValue("DefaultBufferSize", out defaultValue) ||
                (defaultValue != DefaultBufferSize.ToString() && DefaultBufferSize != 10485760)) builder.Append(" defaultBufferSize=\"{0}\"", UnencodedXml.EscapeXmlAttribute(DefaultBufferSize.ToString( CultureInfo.InvariantCulture)));
            // Both temp-storage paths are always written, and null comes out as an empty attribute
            // value.
            builder.Append(" BLOBTempStoragePath=\"{0}\"", UnencodedXml.EscapeXmlAttribute(BlobTempStoragePath == null ? string.Empty : BlobTempStoragePath.ToString()));
            builder.Append(" bufferTempStoragePath=\"{0}\"", UnencodedXml.EscapeXmlAttribute(BufferTempStoragePath == null ? string.Empty : BufferTempStoragePath.ToString()));
            // Compared with bool.ToString(), which gives "True" or "False". While defaults exist,
            // true is never written, and false is written only when the registered string differs
            // from "False". Without registered defaults the value is always written, in lower
            // case.
            if (DefaultValues == null || !DefaultValues.Any() || !DefaultValues.TryGetValue("RunInOptimizedMode", out defaultValue) ||
                (defaultValue != RunInOptimizedMode.ToString() && !RunInOptimizedMode)) builder.Append(" runInOptimizedMode=\"{0}\"", RunInOptimizedMode.ToString().ToLowerInvariant());
            // Version is written only when nonzero, and autoAdjustBufferSize only when true.
            if (Version != 0) builder.Append(" version=\"{0}\"", UnencodedXml.EscapeXmlAttribute(Version.ToString( CultureInfo.InvariantCulture)));
            if (AutoAdjustBufferSize) builder.Append(" autoAdjustBufferSize=\"{0}\"", AutoAdjustBufferSize.ToString().ToLowerInvariant());
        }

        /// <summary>
        /// Writes base children first, then a components wrapper and a paths wrapper, each only
        /// when its list is nonempty, with items one level deeper. The result is true if anything
        /// was written, either by the base or here.
        /// </summary>
        protected override bool GetBimlChildFragment(CulturedStringBuilder builder, int indentCount)
        {
            var hasChild = base.GetBimlChildFragment(builder, indentCount);

            if (components.Count > 0)
            {
                hasChild = true;
                builder.AppendLine(indentCount, @"<components>");
                foreach (var item in components)
                {
                    // Each child is emitted without the namespace declaration, which appears only
                    // on an element whose caller asked for it.
                    item.GetBimlFragment(builder, indentCount + 1, false);
                }
                builder.AppendLine(indentCount, @"</components>");
            }
            if (paths.Count > 0)
            {
                hasChild = true;
                builder.AppendLine(indentCount, @"<paths>");
                foreach (var item in paths)
                {
                    item.GetBimlFragment(builder, indentCount + 1, false);
                }
                builder.AppendLine(indentCount, @"</paths>");
            }
            return hasChild;
        }

        /// <summary>
        /// Lists the same conditions as GetBimlChildFragment, so that GetBimlFragment's
        /// empty-element choice matches what would be written.
        /// </summary>
        protected override bool HasAnyBimlChildNodes()
        {
            return components.Count > 0
                || paths.Count > 0
                || base.HasAnyBimlChildNodes();
        }

        #endregion

        /// <summary>
        /// Explicit interface implementation that forwards to the inherited
        /// ForceNotifyPropertyChanged, so the call is reachable through an IFrameworkItem
        /// reference.
        /// </summary>
        void IFrameworkItem.ForceNotifyPropertyChanged(string propertyName)
        {
            base.ForceNotifyPropertyChanged(propertyName);
        }
    }

}

#pragma warning restore 1591
