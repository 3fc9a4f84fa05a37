/*
 * Holds the current BimlFileManager and its RootItem, runs a background thread that revalidates
 * the model after changes, and turns model change events into incremental XML emission. Initialize
 * must run before any CreateNewBimlFileManager overload, because it creates the validation item
 * set those overloads clear and the stop event the worker waits on. Edits arrive through static
 * VulcanNotifyPropertyChanged events, are filtered, and become action objects handed to
 * XmlEmitter. A validation pass is requested by moving LastPropertyChangedEventTickCount past the
 * last pass time. Results are copied into ValidationItems on the parent thread's dispatcher.
 * BimlFileManagerLock guards replacing the manager, and the manager's IsInMerge flag suppresses
 * change tracking.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Reflection;
using System.Security.Permissions;
using System.Threading;
using System.Windows.Threading;
using System.Xml.Linq;
using System.Xml.Schema;
using Ixvatro.Flow.FlowFramework.Engine.Actions;
using Ixvatro.Flow.FlowFramework.Files;
using Ixvatro.Flow.FlowFramework.Markup;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Flow.FlowFramework.Validation;
using Ixvatro.Utility;
using Ixvatro.Utility.Collections;
using Ixvatro.Utility.Common;
using Ixvatro.Utility.ComponentModel;
using Ixvatro.Utility.LicenseKeys;
using Ixvatro.Utility.Xml;
using Ixvatro.Utility.Files;

namespace Ixvatro.Flow.FlowFramework.Engine
{
    public class AstEngine : VulcanNotifyPropertyChanged, IDisposable, Ixvatro.Utility.AppDomain.IShutdownForAppDomainUnload
    {
        private static IAstValidator _astValidator;
        /// <summary>
        /// Static, so one validator is shared by every engine; the setter also copies it into
        /// AstValidatorProvider so both places see the same instance.
        /// </summary>
        public static IAstValidator AstValidator
        {
            get { return _astValidator; }
            set
            {
                _astValidator = value;
                AstValidatorProvider.AstValidator = _astValidator;
            }
        }
        
        public event EventHandler<BimlFile> OpenLoadedFile;

        private string _defaultXmlNamespace;
        private string _addedXmlFilesPath;
        private string _compilationOutputPath;
        public XmlSchemaSet XmlSchemaSet { get; protected set; }
        private ObservableHashSet<ValidationItem> _validationItems;

        private SynchronizationValidationDelegate _validationDelegate;
        private Thread _validationThread;
        /// <summary>
        /// A validation pass runs only while the last pass tick count is lower than the last change
        /// tick count; after a pass the two become equal or the pass stamp becomes higher, so the
        /// worker stays idle until another change is recorded.
        /// </summary>
        private int _lastValidationPassTickCount;
        private int _lastPropertyChangedEventTickCount;
        private ManualResetEvent _stopValidationEvent;
        /// <summary>
        /// Held for the whole of each pass, including the dispatcher call that copies the results.
        /// </summary>
        private readonly object _validationPassLock = new object();

        /// <summary>
        /// True while the manager is merging; RegisterAst*PropertyChanged ignore every change made
        /// in that state.
        /// </summary>
        public bool IsAstMergeLocked
        {
            get { return BimlFileManager != null && BimlFileManager.IsInMerge; }
        }

        private string _engineStatusLabel;
        public System.Type RootItemType { get; private set; }
        public System.Type BaseItemType { get; private set; }
        public System.Xml.Schema.XmlSchema XmlSchema { get; set; }

        private BimlFileManager _bimlFileManager;

        public IRootItem RootItem
        {
            get
            {
                return BimlFileManager == null ? null : BimlFileManager.RootItem;
            }
        }

        public string EngineStatusLabel
        {
            get { return _engineStatusLabel; }
            set
            {
                // Unlike the other string setters below, which notify even when the value is
                // unchanged, this one notifies only on a real change.
                if (_engineStatusLabel != value)
                {
                    string oldValue = _engineStatusLabel;
                    _engineStatusLabel = value;
                    VulcanOnPropertyChanged("EngineStatusLabel", oldValue, _engineStatusLabel);
                }
            }
        }

        public string DefaultXmlNamespace
        {
            get { return _defaultXmlNamespace; }
            set
            {
                string oldValue = _defaultXmlNamespace;
                _defaultXmlNamespace = value;
                VulcanOnPropertyChanged("DefaultXmlNamespace", oldValue, _defaultXmlNamespace);
            }
        }

        public string AddedXmlFilesPath
        {
            get { return _addedXmlFilesPath; }
            set
            {
                string oldValue = _addedXmlFilesPath;
                _addedXmlFilesPath = value;
                VulcanOnPropertyChanged("AddedXmlFilesPath", oldValue, _addedXmlFilesPath);
            }
        }

        public string CompilationOutputPath
        {
            get { return _compilationOutputPath; }
            set
            {
                string oldValue = _compilationOutputPath;
                _compilationOutputPath = value;
                VulcanOnPropertyChanged("CompilationOutputPath", oldValue, _compilationOutputPath);
            }
        }

        /// <summary>
        /// Setting this to a value later than the last pass stamp, for example the current
        /// Environment.TickCount, makes the worker run ValidateAll within about a second.
        /// </summary>
        public int LastPropertyChangedEventTickCount
        {
            get { return _lastPropertyChangedEventTickCount; }
            set { _lastPropertyChangedEventTickCount = value; }
        }

        public ObservableHashSet<ValidationItem> ValidationItems
        {
            get { return _validationItems; }
        }

        /// <summary>
        /// Re-raises the manager's event with the engine as sender, so listeners never need a
        /// reference to the current manager.
        /// </summary>
        private void OnOpenLoadedFile(object sender, BimlFile bimlFile)
        {
            if (OpenLoadedFile != null) OpenLoadedFile(this, bimlFile);
        }
        
        public void CreateNewBimlFileManager(Thread parentThread, IEnumerable<BundleFile> bundleFiles, IEnumerable<BimlScriptPrecompiledAssemblyPackageFile> bspcapFiles, IEnumerable<BimlFile> includeFiles, IEnumerable<BimlFile> emitFiles, IEnumerable<BimlFile> templateFiles, IEnumerable<BimlFile> excludeFiles, IEnumerable<string> standardAssemblyReferences, IEnumerable<string> standardImports)
        {
            // Convenience overload that never creates a single emit file.
            this.CreateNewBimlFileManager(parentThread, bundleFiles, bspcapFiles, includeFiles, emitFiles, templateFiles, excludeFiles, false, standardAssemblyReferences, standardImports);
        }

        public void CreateNewBimlFileManager(Thread parentThread, IEnumerable<BundleFile> bundleFiles, IEnumerable<BimlScriptPrecompiledAssemblyPackageFile> bspcapFiles, IEnumerable<BimlFile> includeFiles, IEnumerable<BimlFile> emitFiles, IEnumerable<BimlFile> templateFiles, IEnumerable<BimlFile> excludeFiles, bool emitSingleFile, IEnumerable<string> standardAssemblyReferences, IEnumerable<string> standardImports)
        {
            // Runs outside the lock and needs Initialize to have created the set; the old
            // manager's validation results are discarded before the new manager exists.
            _validationItems.Clear();

            lock (this.BimlFileManagerLock)
            {
                if (_bimlFileManager != null)
                {
                    // Detach from the old manager so its file-loaded events stop reaching this
                    // engine's listeners.
                    _bimlFileManager.OpenLoadedFile -= OnOpenLoadedFile;
                }

                // Because the field is cleared directly, the property setter below sees null as
                // the old value, so the BimlFileManager and RootItem notifications report null
                // rather than the discarded manager.
                _bimlFileManager = null;

                this.BimlFileManager = new BimlFileManager(parentThread,
                                                            DefaultXmlNamespace,
                                                            AddedXmlFilesPath,
                                                            RootItemType,
                                                            bundleFiles,
                                                            bspcapFiles,
                                                            includeFiles,
                                                            emitFiles,
                                                            templateFiles,
                                                            excludeFiles,
                                                            standardAssemblyReferences,
                                                            standardImports) {EmitSingleFile = emitSingleFile};

                this.BimlFileManager.OpenLoadedFile += OnOpenLoadedFile;

                // With emitSingleFile and no files loaded, an empty Include file is created so the
                // root item has a file and XML mapping to emit into.
                if (emitSingleFile && this.BimlFileManager.BimlFiles.Count == 0)
                {
                    BimlFile singleFile = new BimlFile(XmlIRDocumentType.Include);
                    this.BimlFileManager.BimlFiles.Add(singleFile);

                    RootItem.BimlFile = singleFile;
                    RootItem.XmlMapping = new XmlMapping(singleFile.RootXElement, null, singleFile);
                }
            }
        }

        public void CreateNewBimlFileManager(Thread parentThread, IEnumerable<string> includePaths, IEnumerable<string> emitPaths, IEnumerable<string> excludePaths, IEnumerable<string> standardAssemblyReferences, IEnumerable<string> standardImports)
        {
            // Same as the full string overload with no template paths and emitSingleFile false.
            this.CreateNewBimlFileManager(parentThread, includePaths, emitPaths, null, excludePaths, standardAssemblyReferences, standardImports);
        }

        public void CreateNewBimlFileManager(Thread parentThread, IEnumerable<string> includePaths, IEnumerable<string> emitPaths, IEnumerable<string> templatePaths, IEnumerable<string> excludePaths, IEnumerable<string> standardAssemblyReferences, IEnumerable<string> standardImports)
        {
            this.CreateNewBimlFileManager(parentThread, includePaths, emitPaths, templatePaths, excludePaths, false, standardAssemblyReferences, standardImports);
        }

        public void CreateNewBimlFileManager(Thread parentThread, IEnumerable<string> includePaths, IEnumerable<string> emitPaths, bool emitSingleFile, IEnumerable<string> standardAssemblyReferences, IEnumerable<string> standardImports)
        {
            // Passes null for both template and exclude paths.
            this.CreateNewBimlFileManager(parentThread, includePaths, emitPaths, null, null, emitSingleFile, standardAssemblyReferences, standardImports);
        }

        public void CreateNewBimlFileManager(Thread parentThread, IEnumerable<string> includePaths, IEnumerable<string> emitPaths, IEnumerable<string> templatePaths, IEnumerable<string> excludePaths, bool emitSingleFile, IEnumerable<string> standardAssemblyReferences, IEnumerable<string> standardImports)
        {
            _validationItems.Clear();

            lock (this.BimlFileManagerLock)
            {
                if (_bimlFileManager != null)
                {
                    _bimlFileManager.OpenLoadedFile -= OnOpenLoadedFile;
                }

                _bimlFileManager = null;

                this.BimlFileManager = new BimlFileManager(parentThread,
                                                           DefaultXmlNamespace,
                                                           AddedXmlFilesPath,
                                                           RootItemType,
                                                           null,
                                                           null,
                                                           includePaths,
                                                           emitPaths,
                                                           templatePaths,
                                                           excludePaths,
                                                           standardAssemblyReferences,
                                                           standardImports) {EmitSingleFile = emitSingleFile};

                this.BimlFileManager.OpenLoadedFile += OnOpenLoadedFile;

                if (emitSingleFile && this.BimlFileManager.BimlFiles.Count == 0)
                {
                    // The new file takes the first include path, so in this case includePaths must
                    // be non-null and hold at least one entry, or ToList or the index throws.
                    BimlFile singleFile = new BimlFile(XmlIRDocumentType.Include, includePaths.ToList()[0]);
                    this.BimlFileManager.BimlFiles.Add(singleFile);

                    RootItem.BimlFile = singleFile;
                    RootItem.XmlMapping = new XmlMapping(singleFile.RootXElement, null, singleFile);
                }
            }
        }

        public BimlFileManager BimlFileManager
        {
            get { return _bimlFileManager; }
            private set
            {
                // Notifies only when the manager reference changes; RootItem is reported with it
                // because it is read through the manager.
                if (_bimlFileManager != value)
                {
                    BimlFileManager oldBimlFileManager = _bimlFileManager;
                    IRootItem oldRootItem = _bimlFileManager == null ? null : _bimlFileManager.RootItem;

                    _bimlFileManager = value;

                    VulcanOnPropertyChanged("BimlFileManager", oldBimlFileManager, _bimlFileManager);
                    VulcanOnPropertyChanged("RootItem", oldRootItem, (_bimlFileManager == null ? null : _bimlFileManager.RootItem));
                }
            }
        }

        /// <summary>
        /// Created in the constructor, so it exists before any overload can lock on it.
        /// </summary>
        public object BimlFileManagerLock { get; private set; }

        public bool IsUndoTrackingEnabled { get; set; }

        public bool IsValidatorCurrent
        {
            // Current only when no validation is running and no change has been recorded since the
            // last pass started.
            get { return !(AstValidator.IsRunning) && !(_lastValidationPassTickCount < _lastPropertyChangedEventTickCount); }
        }

        public event EventHandler XmlSchemaSetChanged;
        protected void OnXmlSchemaSetChanged()
        {
            if (XmlSchemaSetChanged != null) XmlSchemaSetChanged(this, new EventArgs());
        }

        public event EventHandler ValidationCompleted;
        protected void OnValidationCompleted()
        {
            if (ValidationCompleted != null) ValidationCompleted(this, new EventArgs());
        }

        private static bool IsUndoEligible(AstEngineAction action, object oldValue, object newValue)
        {
            // Example: old value null and new value an empty string count as no change, as do two
            // values that compare Equals, so neither is undo-eligible.
            if ((Utility.IsNullOrEmpty(oldValue) && Utility.IsNullOrEmpty(newValue))
                || (oldValue != null && oldValue.Equals(newValue)))
                return false;

            return IsUndoEligible(action);
        }

        /// <summary>
        /// Ineligible if unset after containing the item.
        /// Never undo/redo internal state.
        /// </summary>
        private static bool IsUndoEligible(AstEngineAction action)
        {
            // Only singleton actions are filtered; every collection action is eligible.
            AstEngineSingletonAction singletonAction = action as AstEngineSingletonAction;
            if (singletonAction != null)
            {
                // Parent links are internal state and are never undone.
                if (singletonAction.PropertyName.Equals("ParentAstNode")) return false;
                // A property that a derived node hides with a narrower type is named twice; either one carries the attribute.
                PropertyInfo piInfo = singletonAction.FrameworkItem.GetType().GetProperties().First(property => property.Name == singletonAction.PropertyName);
                // The attribute lookup includes inherited attributes; First throws if the item's
                // type has no public property with the recorded name.
                return CustomAttributeProvider.Global.GetAttribute<AstUndoIneligiblePropertyAttribute>(piInfo, true).Count == 0;
            }
            return true;
        }

        private void AstNode_AnySingletonPropertyChanged(object sender, VulcanPropertyChangedEventArgs e)
        {
            // Changes are tracked only for items bound to a file that supports incremental XML
            // emission and that have not opted out.
            IFrameworkItem frameworkItem = sender as IFrameworkItem;
            if (frameworkItem != null &&
                !frameworkItem.ForceDisableIncrementalChangeTracking &&
                frameworkItem.BimlFile != null &&
                frameworkItem.BimlFile.SupportIncrementalXmlEmission)
            {
                RegisterAstSingletonPropertyChanged(frameworkItem, e);
            }
        }

        private void AstNode_AnyCollectionPropertyChanged(object sender, VulcanCollectionPropertyChangedEventArgs e)
        {
            IFrameworkItem frameworkItem = sender as IFrameworkItem;
            if (frameworkItem != null &&
                !frameworkItem.ForceDisableIncrementalChangeTracking &&
                frameworkItem.BimlFile != null &&
                frameworkItem.BimlFile.SupportIncrementalXmlEmission)
            {
                RegisterAstCollectionPropertyChanged(frameworkItem, e);
            }
        }

        public AstEngine()
        {
            // Attaches the shared static validator, if one is already set, to the newest engine.
            if (AstValidator != null) AstValidator.AstEngine = this;
            IsUndoTrackingEnabled = true;
            BimlFileManagerLock = new object();
        }

        public void Initialize(Thread parentThread, string defaultXmlNamespace, IAstValidator astValidator, System.Type baseItemType, System.Type rootItemType)
        {
            RootItemType = rootItemType;
            BaseItemType = baseItemType;
            // Written to the field directly, so no DefaultXmlNamespace notification is raised
            // during setup.
            _defaultXmlNamespace = defaultXmlNamespace;

            // Created before InitializeValidator, which resets this event and starts a worker that
            // waits on it.
            _stopValidationEvent = new ManualResetEvent(false);
            _validationItems = new ObservableHashSet<ValidationItem>();
            _validationDelegate = new SynchronizationValidationDelegate(SynchronizeValidationLists);

            if (astValidator != null) InitializeValidator(parentThread, astValidator);

            // When the licensed feature manager disables incremental emission, no change handlers
            // are attached here, so model edits produce no emission or reference resolution.
            if (!LicensedFeatureManager.GetInstance().DisableIncrementalXmlEmission)
            {
                VulcanNotifyPropertyChanged.AnySingletonPropertyChanged += AstNode_AnySingletonPropertyChanged;
                VulcanNotifyPropertyChanged.AnyCollectionPropertyChanged += AstNode_AnyCollectionPropertyChanged;
            }

            // Sets a static mode that applies beyond this engine instance.
            SideEffectManager.SideEffectMode = AstSideEffectMode.ConsistencySideEffects;
            
        }

        public void RemoveValidatorAndEventHandlers()
        {
            // The events are static, so until they are removed they keep this engine reachable and
            // keep delivering every item's changes to it.
            VulcanNotifyPropertyChanged.AnySingletonPropertyChanged -= AstNode_AnySingletonPropertyChanged;
            VulcanNotifyPropertyChanged.AnyCollectionPropertyChanged -= AstNode_AnyCollectionPropertyChanged;

            lock (this.BimlFileManagerLock)
            {
                if (_bimlFileManager != null)
                {
                    _bimlFileManager.OpenLoadedFile -= OnOpenLoadedFile;
                }

                // The manager is dropped without notification, disposal or stopping its background
                // work; Shutdown is the path that disposes it.
                _bimlFileManager = null;
            }

            DestroyValidator();
        }

        public void AddValidatorAndEventHandlers()
        {
            // Subscribes regardless of the licensed feature setting checked in Initialize, and
            // repeated calls without a matching removal add duplicate handlers.
            VulcanNotifyPropertyChanged.AnySingletonPropertyChanged += AstNode_AnySingletonPropertyChanged;
            VulcanNotifyPropertyChanged.AnyCollectionPropertyChanged += AstNode_AnyCollectionPropertyChanged;

            // Relies on the static AstValidator still being set; the new worker treats the calling
            // thread as the one whose dispatcher receives results.
            AstValidator.AstEngine = this;
            InitializeValidator(Thread.CurrentThread, AstValidator);
        }

        private delegate void SynchronizationValidationDelegate();

        public void InitializeValidator(Thread parentThread, IAstValidator astValidator)
        {
            // Clears a stop request left by DestroyValidator so the new worker's loop can run.
            _stopValidationEvent.Reset();

            AstValidator = astValidator;

            // Both stamps are equal, so the first pass waits until a change is recorded.
            _lastPropertyChangedEventTickCount = Environment.TickCount;
            _lastValidationPassTickCount = Environment.TickCount;

            ParameterizedThreadStart validationJob = new ParameterizedThreadStart(ValidationWorkerThread);
            // Replacing _validationThread makes any earlier worker leave its loop after its next
            // wait; as a background thread it does not keep the process alive.
            _validationThread = new Thread(validationJob)
                                {
                                    IsBackground = true,
                                    Priority = ThreadPriority.BelowNormal
                                };

            _validationThread.Start(parentThread);
        }

        public void DestroyValidator()
        {
            // Workers notice the stop at their next wait; a pass already running completes first.
            _stopValidationEvent.Set();
            if (AstValidator != null) AstValidator.Cleanup();
        }
        
        public virtual void Shutdown()
        {
            try
            {
                // Each step swallows its own exceptions so a failure while stopping validation
                // does not prevent the manager from being shut down.
                if (_stopValidationEvent != null) _stopValidationEvent.Set();
            }
            catch (Exception)
            {
            }

            try
            {
                if (_bimlFileManager != null)
                {
                    // Background processing is terminated before the manager is disposed; the
                    // field still refers to the disposed manager afterwards.
                    _bimlFileManager.TerminateBackgroundProcessing();
                    _bimlFileManager.Dispose();
                }
            }
            catch (Exception)
            {
            }
        }

        private void ValidationWorkerThread(object mainThread)
        {
            try
            {
                // Polls once per second. The loop ends when the stop event is set or a newer
                // worker has replaced this one, and any exception thrown inside it ends the
                // worker thread. Passes of different workers never overlap.
                while (!_stopValidationEvent.WaitOne(1000, false) && _validationThread == Thread.CurrentThread)
                {
                    // The lock covers only the following if statement, so the wait between polls
                    // happens without holding it.
                    lock (_validationPassLock)
                    if (!AstValidator.IsSuspended && _lastValidationPassTickCount < _lastPropertyChangedEventTickCount)
                    {
                        // Stamped before ValidateAll, so an edit during the pass still triggers
                        // another one. Example: pass stamped 5000, edit recorded at 5200, next
                        // poll sees 5000 < 5200 and validates again.
                        _lastValidationPassTickCount = Environment.TickCount;
                        AstValidator.ValidateAll();

                        if (mainThread != null)
                        {
                            Dispatcher mainThreadDispatcher = Dispatcher.FromThread((Thread)mainThread);
                            // Invoke blocks the worker, still holding the pass lock, until the
                            // main thread has copied the results; if that thread has no
                            // dispatcher, the results are not copied for this pass.
                            if (mainThreadDispatcher != null) mainThreadDispatcher.Invoke(_validationDelegate, null);
                        }
                        else
                        {
                            // Without a main thread the lists are synchronized on the worker
                            // thread, so ValidationCompleted is raised there too.
                            SynchronizeValidationLists();
                        }
                    }
                }
            }
            catch (Exception)
            {

            }
        }

        private void SynchronizeValidationLists()
        {
            // Locks the validator's collection so it is not changed while being compared with
            // ValidationItems.
            lock (AstValidator.AllValidationItems)
            {
                if (AstValidator.AllValidationItems != null)
                {
                    // Sorting is switched off for the bulk update and the previous setting is
                    // restored afterwards.
                    bool oldLogicalDisplayFolderSortingValue = VulcanNotifyPropertyChanged.DisableLogicalDisplayFolderSorting;
                    VulcanNotifyPropertyChanged.DisableLogicalDisplayFolderSorting = true;

                    foreach (ValidationItem validationItem in AstValidator.AllValidationItems)
                    {
                        // Two-way diff. Example: validator holds {A, B} and ValidationItems holds
                        // {B, C}; A is added and counted, C is removed and uncounted, B is left
                        // alone.
                        if (!_validationItems.Contains(validationItem))
                        {
                            _validationItems.Add(validationItem);
                            ValidationItemAdded(validationItem);
                        }
                    }

                    // Iterates over a copy because items are removed from ValidationItems inside
                    // the loop.
                    foreach (ValidationItem validationItem in new List<ValidationItem>(_validationItems))
                    {
                        if (!AstValidator.AllValidationItems.Contains(validationItem))
                        {
                            _validationItems.Remove(validationItem);
                            ValidationItemRemoved(validationItem);
                        }
                    }
                    VulcanNotifyPropertyChanged.DisableLogicalDisplayFolderSorting = oldLogicalDisplayFolderSortingValue;
                }
            }

            // Raised after the lock is released, even when AllValidationItems is null.
            OnValidationCompleted();
        }

        private static void ValidationItemAdded(ValidationItem validationItem)
        {
            if (validationItem.InvalidItem != null)
            {
                // Each add here is paired with a decrement on removal, so per-property severity
                // counts on an item match its entries in ValidationItems.
                validationItem.InvalidItem.IncrementValidationSeverityCount(validationItem.PropertyName, validationItem.Severity);
            }
        }

        private static void ValidationItemRemoved(ValidationItem validationItem)
        {
            if (validationItem.InvalidItem != null)
            {
                validationItem.InvalidItem.DecrementValidationSeverityCount(validationItem.PropertyName, validationItem.Severity);
            }
        }

        private void RegisterAstSingletonPropertyChanged(IFrameworkItem frameworkItem, VulcanPropertyChangedEventArgs e)
        {
            // Changes made while merging, including those raised by reference resolution below,
            // are not tracked.
            if (BimlFileManager == null || BimlFileManager.IsInMerge) return;

            AstEngineSingletonAction singletonAction = new AstEngineSingletonAction(frameworkItem, e.PropertyName, e.OldValue, e.NewValue);

            // XML is emitted only when the old and new values are different object references.
            if (!ReferenceEquals(e.OldValue, e.NewValue))
            {
                XmlEmitter.IncrementalXmlEmitSingletonAction(singletonAction, this.BimlFileManager);
            }


            if (IsUndoTrackingEnabled && IsUndoEligible(singletonAction, e.OldValue, e.NewValue))
            {
            }

            // A newly assigned item may satisfy references that were unbound; IsInMerge is set
            // during resolution so property changes it causes return early above instead of
            // recursing.
            if (e.NewValue is IFrameworkItem && !VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
            {
                BimlFileManager.IsInMerge = true;
                BimlFileManager.UnboundReferences.ResolveAll(RootItem.SymbolTable, frameworkItem.BimlFile);
                BimlFileManager.IsInMerge = false;
            }
        }

        private void RegisterAstCollectionPropertyChanged(IFrameworkItem frameworkItem, VulcanCollectionPropertyChangedEventArgs e)
        {
            if (BimlFileManager == null || BimlFileManager.IsInMerge) return;

            ActionType action;
            // Reset maps to a clear; any other action throws NotSupportedException.
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    action = ActionType.CollectionAdd;
                    break;
                case NotifyCollectionChangedAction.Move:
                    action = ActionType.CollectionMove;
                    break;
                case NotifyCollectionChangedAction.Remove:
                    action = ActionType.CollectionRemove;
                    break;
                case NotifyCollectionChangedAction.Replace:
                    action = ActionType.CollectionReplace;
                    break;
                case NotifyCollectionChangedAction.Reset:
                    action = ActionType.CollectionClear;
                    break;
                default:
                    throw new NotSupportedException("Invalid Collection Action Type");
            }

            // The event's item lists are copied into collections owned by the action.
            Collection<object> oldItems = new Collection<object>();
            if (e.OldItems != null)
            {
                foreach (object oldItem in e.OldItems)
                {
                    oldItems.Add(oldItem);
                }
            }

            Collection<object> newItems = new Collection<object>();
            if (e.NewItems != null)
            {
                foreach (object newItem in e.NewItems)
                {
                    newItems.Add(newItem);

                    IFrameworkItem frameworkItemFromCollection = newItem as IFrameworkItem;

                    // Items added or replaced without a parent are adopted by the collection's
                    // owner; moved items and items that already have a parent keep their
                    // ParentItem.
                    if (frameworkItemFromCollection != null && frameworkItemFromCollection.ParentItem == null && (action == ActionType.CollectionAdd || action == ActionType.CollectionReplace))
                    {
                        frameworkItemFromCollection.ParentItem = frameworkItem;
                    }
                }
            }

            // The starting indices are passed through unchanged from the event.
            AstEngineCollectionAction collectionAction = new AstEngineCollectionAction(action, frameworkItem, e.PropertyName, oldItems, newItems, e.OldStartingIndex, e.NewStartingIndex);

            // Unlike singleton changes, collection changes are always emitted, with no reference
            // comparison.
            XmlEmitter.IncrementalXmlEmitCollectionAction(collectionAction, this.BimlFileManager);

            if (IsUndoTrackingEnabled && IsUndoEligible(collectionAction))
            {
            }
        }

        #region IDisposable Members

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Only the stop event is released here; the worker is stopped and the file manager
                // disposed by Shutdown.
                if (_stopValidationEvent != null) _stopValidationEvent.Close();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
