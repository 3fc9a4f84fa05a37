/*
 * Keeps a project's Biml files, bundles and precompiled packages in step with one shared root
 * item, which is the merged model built from those files. Adding or removing items in the
 * observable collections runs AddToProject or RemoveFromProject. These keep two structures: a
 * per-file incremental parser context holding referenced and referencing file paths, and an index
 * of files by tier. Edits, saves and refreshes put files into a tiered parse queue, and a
 * low-priority thread drains it lowest tier first. It parses or expands each file and merges the
 * result into RootItem on the parent thread's dispatcher. Template files are never merged; their
 * directives are scanned to register transformer target types, extension points and global include
 * settings.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Threading;
using System.Xml.Linq;
using System.Xml.Schema;
using Ixvatro.Flow.FlowFramework.BimlScriptPrecompiledAssemblyPackages;
using Ixvatro.Flow.FlowFramework.Bundles;
using Ixvatro.Flow.FlowFramework.Engine.Binding;
using Ixvatro.Flow.FlowFramework.Files;
using Ixvatro.Flow.FlowFramework.Lowering;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Flow.FlowFramework.Utility;
using Ixvatro.Flow.FlowFramework.Validation;
using Ixvatro.Utility;
using Ixvatro.Utility.Collections;
using Ixvatro.Utility.Common;
using Ixvatro.Utility.ComponentModel;
using Ixvatro.Utility.Files;
using Ixvatro.Utility.LicenseKeys;
using Ixvatro.Utility.Logging;
using Ixvatro.Utility.TextTemplating;
using Ixvatro.Utility.TextTemplating.Engine;
using Ixvatro.Utility.TextTemplating.Engine.Parsed;
using Ixvatro.Utility.TextTemplating.Hosts;
using Ixvatro.Utility.Validation;
using Ixvatro.Utility.Xml;

namespace Ixvatro.Flow.FlowFramework.Engine
{
  /// <summary>
  /// Derives from MarshalByRefObject, so a host can use one instance across application domain
  /// boundaries through a proxy instead of a copy.
  /// </summary>
  public class BimlFileManager : MarshalByRefObject, IDisposable, IIsInMergeChanged
  {
    /// <summary>
    /// Raised by AddToProject after a file marked OpenAfterLoad has been parsed and merged
    /// synchronously. It is not raised for files added while a constructor is running.
    /// </summary>
    public event EventHandler<BimlFile> OpenLoadedFile;
    /// <summary>
    /// Raised with null arguments on every set of IsInMerge, including sets that leave the value
    /// unchanged.
    /// </summary>
    public event EventHandler<EventArgs> IsInMergeChanged;
    /// <summary>
    /// Raised with null arguments only when IsProcessing actually changes value, so listeners see
    /// one event at the start and one at the end of each processing run.
    /// </summary>
    public event EventHandler<EventArgs> IsProcessingChanged;

    /// <summary>
    /// Shared setup for all public constructors. The collection-changed handlers are attached here,
    /// before any file is added, so every later Add or Remove goes through ProcessBimlFileChanges.
    /// _constructing stays true for the whole body, so AddToProject only registers files and does
    /// not parse or queue them. A null parentThread means the calling thread. That thread is handed
    /// to the background worker and its dispatcher receives all background merges.
    /// </summary>
    protected BimlFileManager(Thread parentThread, string defaultXmlNamespace, 
      string addedXmlFilesPath, Type rootItemType, 
      IEnumerable<string> standardAssemblyReferences, IEnumerable<string> standardImports)
    {
      // With this true, flat (non-script) files from a bundle are marked as cached the first time
      // the background parser meets them, instead of being parsed.
      this.CacheFlatBimlFilesInBundle = true;
      this._parentThread = parentThread ?? Thread.CurrentThread;
      this._constructing = true;
      VulcanNotifyPropertyChanged.IsInitialConstruction = true;

      this.DefaultXmlNamespace = defaultXmlNamespace;
      this._addedXmlFilesPath = addedXmlFilesPath;
      this.RootItemType = rootItemType;
      // Created by reflection, so RootItemType must have a public constructor taking a single
      // IFrameworkItem; null is passed as the parent.
      this.RootItem = this.CreateNewRootNode();
      this._standardAssemblyReferences = standardAssemblyReferences;
      this._standardImports = standardImports;

      this.UnboundReferences = new UnboundReferences();
      this.LanguageSettings = new LanguageSettings(this.DefaultXmlNamespace, this.RootItemType);
      // Background parses build a throwaway root and merge it afterwards, so incremental change
      // tracking is forced off for them.
      this.BackgroundLanguageSettings = new LanguageSettings(this.DefaultXmlNamespace, this.RootItemType)
      {
        ForceDisableIncrementalChangeTracking = true
      };
      // Maps a target type to every registered transformer for it, each stored as (target type,
      // merge mode, documentation text, defining file).
      this._typeToTransformerMapping = new Dictionary<Type, List<Tuple<Type, string, string, BimlFile>>>();
      // Keyed by bundle name and extension point name joined with a backslash, the same key format
      // GetExtensions uses to look them up.
      this._extensionPointToExtensionMapping = new Dictionary<string, List<BimlFile>>();
      // Expansion results for files that belong to a bundle. A flat bundle file is stored with a
      // null value, only to record that it has been seen.
      this._cachedBimlFilesFromBundle = new Dictionary<BimlFile, TemplatingResults>();

      this.BimlFiles = new VulcanCollection<BimlFile>();
      this.BimlFiles.CollectionChanged += BimlFiles_CollectionChanged;

      this.BundleFiles = new VulcanCollection<BundleFile>();
      this.BundleFiles.CollectionChanged += BundleFiles_CollectionChanged;

      this.BimlScriptPrecompiledAssemblyPackages = new VulcanCollection<BspcapRoot>();
      this.BimlScriptPrecompiledAssemblyPackages.CollectionChanged += BimlScriptPrecompiledAssemblyPackages_CollectionChanged;

      this.LiveBimlFilesWithScriptErrors = new VulcanCollection<BimlFile>();
      // Creates the parser contexts, tier index and queue that AddToProject writes to, and starts
      // the worker thread. No file may be added to BimlFiles before this call.
      this.InitializeBackground();

      VulcanNotifyPropertyChanged.IsInitialConstruction = false;
      this._constructing = false;
    }

    public VulcanCollection<Ixvatro.Flow.FlowFramework.Files.BimlFile> BimlFiles { get; private set; }

    public VulcanCollection<BundleFile> BundleFiles { get; private set; }

    public VulcanCollection<BspcapRoot> BimlScriptPrecompiledAssemblyPackages { get; private set; }

    public VulcanCollection<Ixvatro.Flow.FlowFramework.Files.BimlFile> LiveBimlFilesWithScriptErrors { get; private set; }

    public bool CacheFlatBimlFilesInBundle { get; set; }

    /// <summary>
    /// Controls which queued tiers GetBimlFileFromParserQueue hands out. While suspended, only
    /// tiers at or below zero and manually refreshed work are processed. Suspending is refused
    /// while anything is queued. On resume, every known tier above the lowest queued tier is queued
    /// in full. Example: tiers 0 to 3 exist and only tier 1 is queued, so resuming queues all files
    /// of tiers 2 and 3.
    /// </summary>
    public bool IsBackgroundProcessingSuspended
    {
      get
      {
        return this._isBackgroundProcessingSuspended;
      }

      set
      {
        if (this._isBackgroundProcessingSuspended != value)
        {
          this._isBackgroundProcessingSuspended = value;
          // When suspending, we need to ensure the background processing is complete
          if (value)
          {
            // The flag is written first and reverted before throwing, so a refused suspension
            // leaves the property false.
            if (this._tieredParseQueue.Count > 0)
            {
              this._isBackgroundProcessingSuspended = false;
              throw new InvalidOperationException("Cannot suspend live BimlScript background processing ");
            }
          }
          else
          {
            lock (this._parserQueueLock)
            {
              if (this._tieredParseQueue.Count > 0)
              {
                // SortedList keeps keys in ascending order, so First() is the lowest queued tier.
                int currentlyKnownLowestTier = this._tieredParseQueue.Keys.First();
                foreach (var tieredBimlFile in this._tieredBimlFiles)
                {
                  if (tieredBimlFile.Key > currentlyKnownLowestTier)
                  {
                    this.Enqueue(tieredBimlFile.Key, tieredBimlFile.Value);
                  }
                }
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// int.MaxValue means no cancellation is pending. ParseBimlFile merges only when this value is
    /// greater than the file's tier, so a request at tier t stops in-flight merges of files at tier
    /// t and above.
    /// </summary>
    private int _pendingMergeCancellationRequestedAtTier = int.MaxValue;
    private readonly object _pendingMergeCancellationLockObject = new object();

    /// <summary>
    /// Called when a change lands at a tier lower than anything already queued, so a merge running
    /// at that tier or above is dropped before it reaches RootItem.
    /// </summary>
    private void CancelPendingMerge(int tier)
    {
      lock (this._pendingMergeCancellationLockObject)
      {
        this._pendingMergeCancellationRequestedAtTier = tier;
      }
    }

    /// <summary>
    /// Called each time a file is taken from the queue and whenever HasBimlFilesToParse finds no
    /// work, so a request only affects the file being processed when it arrived.
    /// </summary>
    private void ResetPendingMergeCancellationRequest()
    {
      lock (this._pendingMergeCancellationLockObject)
      {
        this._pendingMergeCancellationRequestedAtTier = int.MaxValue;
      }
    }

    /// <summary>
    /// Read by ParseBimlFile, which may run on the worker thread while the UI side writes the
    /// value, hence the lock.
    /// </summary>
    public int PendingMergeCancellationRequestedAtTier
    {
      get
      {
        lock (this._pendingMergeCancellationLockObject)
        {
          return this._pendingMergeCancellationRequestedAtTier;
        }
      }
    }

    /// <summary>
    /// Each read builds a new collection of the paths of files whose emit type is Include, in
    /// BimlFiles order. Changing the returned collection does not change the project.
    /// </summary>
    public Collection<string> IncludeFileNames
    {
      get
      {
        Collection<string> collection = new Collection<string>();

        if (this.BimlFiles != null)
        {
          foreach (BimlFile bimlFile in this.BimlFiles.Where(file => file.EmitType == XmlIRDocumentType.Include))
          {
            collection.Add(bimlFile.FilePath);
          }
        }

        return collection;
      }
    }

    /// <summary>
    /// Same as IncludeFileNames, but for files whose emit type is Source.
    /// </summary>
    public Collection<string> EmitFileNames
    {
      get
      {
        Collection<string> collection = new Collection<string>();

        if (this.BimlFiles != null)
        {
          foreach (BimlFile bimlFile in this.BimlFiles.Where(file => file.EmitType == XmlIRDocumentType.Source))
          {
            collection.Add(bimlFile.FilePath);
          }
        }

        return collection;
      }
    }

    /// <summary>
    /// Same as IncludeFileNames, but for files whose emit type is Template.
    /// </summary>
    public Collection<string> TemplateFileNames
    {
      get
      {
        Collection<string> collection = new Collection<string>();

        if (this.BimlFiles != null)
        {
          foreach (BimlFile bimlFile in this.BimlFiles.Where(file => file.EmitType == XmlIRDocumentType.Template))
          {
            collection.Add(bimlFile.FilePath);
          }
        }

        return collection;
      }
    }

    /// <summary>
    /// Same as IncludeFileNames, but for files whose emit type is Exclude.
    /// </summary>
    public Collection<string> ExcludeFileNames
    {
      get
      {
        Collection<string> collection = new Collection<string>();

        if (this.BimlFiles != null)
        {
          foreach (BimlFile bimlFile in this.BimlFiles.Where(file => file.EmitType == XmlIRDocumentType.Exclude))
          {
            collection.Add(bimlFile.FilePath);
          }
        }

        return collection;
      }
    }

    /// <summary>
    /// Builds a project from path lists. The base constructor has already cleared the construction
    /// flags, so they are raised again here. Because _constructing is true, each added file only
    /// gets a context and a tier entry and is not queued. Files are added in this order: includes,
    /// emits, excludes, bundle contents, then precompiled packages.
    /// </summary>
    public BimlFileManager(Thread parentThread, string defaultXmlNamespace, string addedXmlFilesPath, Type rootItemType, IEnumerable<string> bundlePaths, IEnumerable<string> bspcapFilePaths, IEnumerable<string> includePaths, IEnumerable<string> emitPaths, IEnumerable<string> excludePaths, IEnumerable<string> standardAssemblyReferences, IEnumerable<string> standardImports)
      : this(parentThread, defaultXmlNamespace, addedXmlFilesPath, rootItemType, standardAssemblyReferences, standardImports)
    {
      this._constructing = true;
      VulcanNotifyPropertyChanged.IsInitialConstruction = true;

      foreach (string includeFile in Utility.FileListFromInputPaths(includePaths))
      {
        this.BimlFiles.Add(new BimlFile(XmlIRDocumentType.Include, includeFile));
      }

      foreach (string emitFile in Utility.FileListFromInputPaths(emitPaths))
      {
        this.BimlFiles.Add(new BimlFile(XmlIRDocumentType.Source, emitFile));
      }

      if (excludePaths != null)
      {
        foreach (string excludePath in Utility.FileListFromInputPaths(excludePaths))
        {
          this.BimlFiles.Add(new BimlFile(XmlIRDocumentType.Exclude, excludePath));
        }
      }

      if (bundlePaths != null)
      {
        foreach (string bundlePath in Utility.FileListFromInputPaths(bundlePaths))
        {
          this.BundleFiles.Add(new BundleFile(bundlePath));
        }
      }

      if (bspcapFilePaths != null)
      {
        foreach (string bspcapFilepath in Utility.FileListFromInputPaths(bspcapFilePaths))
        {
          this.BimlScriptPrecompiledAssemblyPackages.Add(new BimlScriptPrecompiledAssemblyPackageFile(bspcapFilepath).BspcapRoot);
        }
      }

      // When this licensed option is on, all files are parsed and expanded in one synchronous
      // pass. When it is off, files stay unparsed until something queues them.
      if (LicensedFeatureManager.GetInstance().EnableFullBuildOnProjectOpen)
      {
        this.ConstructionEmit(this.BimlFiles);
      }

      VulcanNotifyPropertyChanged.IsInitialConstruction = false;
      this._constructing = false;
      // Stamps the validator's engine with the current tick count, as this class does after every
      // model change. The stamp is skipped when no validator or engine is present.
      if (AstEngine.AstValidator != null && AstEngine.AstValidator.AstEngine != null)
      {
        AstEngine.AstValidator.AstEngine.LastPropertyChangedEventTickCount =
          Environment.TickCount;
      }
    }

    /// <summary>
    /// Chains to the path-based constructor, so any ConstructionEmit pass has already run before
    /// template files are added here. Each template is added, then scanned for its directives with
    /// a null thread, so its flags are set directly on this thread. A template whose scan throws
    /// stays in BimlFiles with whatever flags the scan had set.
    /// </summary>
    public BimlFileManager(Thread parentThread, string defaultXmlNamespace, string addedXmlFilesPath, Type rootItemType, IEnumerable<string> bundlePaths, IEnumerable<string> bspcapFilePaths, IEnumerable<string> includePaths, IEnumerable<string> emitPaths, IEnumerable<string> templatePaths, IEnumerable<string> excludePaths, IEnumerable<string> standardAssemblyReferences, IEnumerable<string> standardImports)
      : this(parentThread, defaultXmlNamespace, addedXmlFilesPath, rootItemType, bundlePaths, bspcapFilePaths, includePaths, emitPaths, excludePaths, standardAssemblyReferences, standardImports)
    {
      this._constructing = true;
      VulcanNotifyPropertyChanged.IsInitialConstruction = true;

      if (templatePaths != null)
      {
        foreach (string templateFile in Utility.FileListFromInputPaths(templatePaths))
        {
          BimlFile bimlFile = new BimlFile(XmlIRDocumentType.Template, templateFile);
          this.BimlFiles.Add(bimlFile);
          try
          {
            this.UpdateTemplateIncrementalParserContext(bimlFile, null);
          }
          catch (Exception)
          { }
        }
      }

      VulcanNotifyPropertyChanged.IsInitialConstruction = false;
      this._constructing = false;
    }

    /// <summary>
    /// Builds a project from ready-made file objects. Unlike the path-based overload, templates are
    /// added and scanned first, so their target, extension and global directives are registered
    /// before ConstructionEmit runs over all files.
    /// </summary>
    public BimlFileManager(Thread parentThread, string defaultXmlNamespace, string addedXmlFilesPath, Type rootItemType, IEnumerable<BundleFile> bundleFiles, IEnumerable<BimlScriptPrecompiledAssemblyPackageFile> bspcapFiles, IEnumerable<BimlFile> includeFiles, IEnumerable<BimlFile> emitPaths, IEnumerable<BimlFile> templateFiles, IEnumerable<BimlFile> excludePaths, IEnumerable<string> standardAssemblyReferences, IEnumerable<string> standardImports)
      : this(parentThread, defaultXmlNamespace, addedXmlFilesPath, rootItemType, standardAssemblyReferences, standardImports)
    {
      this._constructing = true;
      VulcanNotifyPropertyChanged.IsInitialConstruction = true;

      if (templateFiles != null)
      {
        foreach (BimlFile templateFile in templateFiles)
        {
          this.BimlFiles.Add(templateFile);
          try
          {
            this.UpdateTemplateIncrementalParserContext(templateFile, null);
          }
          catch (Exception)
          { }
        }
      }

      foreach (BimlFile includeFile in includeFiles)
      {
        this.BimlFiles.Add(includeFile);
      }

      foreach (BimlFile emitFile in emitPaths)
      {
        this.BimlFiles.Add(emitFile);
      }

      if (excludePaths != null)
      {
        foreach (BimlFile excludePath in excludePaths)
        {
          this.BimlFiles.Add(excludePath);
        }
      }

      if (bundleFiles != null)
      {
        foreach (BundleFile bundlePath in bundleFiles)
        {
          this.BundleFiles.Add(bundlePath);
        }
      }

      if (bspcapFiles != null)
      {
        foreach (BimlScriptPrecompiledAssemblyPackageFile bspcapFile in bspcapFiles)
        {
          this.BimlScriptPrecompiledAssemblyPackages.Add(bspcapFile.BspcapRoot);
        }
      }

      if (LicensedFeatureManager.GetInstance().EnableFullBuildOnProjectOpen)
      {
        this.ConstructionEmit(this.BimlFiles);
      }

      VulcanNotifyPropertyChanged.IsInitialConstruction = false;
      this._constructing = false;
      if (AstEngine.AstValidator != null && AstEngine.AstValidator.AstEngine != null)
      {
        AstEngine.AstValidator.AstEngine.LastPropertyChangedEventTickCount =
          Environment.TickCount;
      }
    }

    /// <summary>
    /// Files are indexed under their Tier at the time of the call. If Tier changes later,
    /// ChangeBimlFileTier moves the entry. Adding the same file twice has no effect because each
    /// tier holds a HashSet.
    /// </summary>
    private void AddToTieredBimlFiles(BimlFile bimlFile)
    {
      int tier = bimlFile.Tier;
      if (!this._tieredBimlFiles.ContainsKey(tier))
      {
        this._tieredBimlFiles.Add(tier, new HashSet<BimlFile>());
      }

      this._tieredBimlFiles[tier].Add(bimlFile);
    }

    /// <summary>
    /// Every tier is searched, because the file's current Tier may differ from the tier it was
    /// filed under. The ToList snapshot allows emptied tiers to be removed during the loop.
    /// </summary>
    private void RemoveFromTieredBimlFiles(BimlFile bimlFile)
    {
      foreach (var pair in this._tieredBimlFiles.ToList())
      {
        if (pair.Value.Contains(bimlFile))
        {
          pair.Value.Remove(bimlFile);
          if (pair.Value.Count == 0)
          {
            this._tieredBimlFiles.Remove(pair.Key);
          }
        }
      }
    }

    /// <summary>
    /// One synchronous build used at construction. Flat files are parsed straight into RootItem
    /// with side effects off. Files with scripts are left to Transformer.ApplyAllTemplates, which
    /// expands them against the built model. The static notification flags are saved here and
    /// restored at the end.
    /// </summary>
    private void ConstructionEmit(IEnumerable<BimlFile> newFiles)
    {
      bool disableLogicalDisplayFolderSorting = VulcanNotifyPropertyChanged.DisableLogicalDisplayFolderSorting;
      VulcanNotifyPropertyChanged.DisableLogicalDisplayFolderSorting = true;
      bool overrideReadOnlyFrameworkItems = VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems;
      VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems = true;
      this.IsInMerge = true;

      // Heuristic for level that starts at number of files to parse (with double the weight for non-template files), and decrements with each parsed file
      int bimlFileParsingLevel = (2 * newFiles.Count()) - newFiles.Count(item => !item.HasTemplate) - 1;
      // Template files get no context or tier entry here. Every other file gets a fresh context
      // and is filed by tier whether or not it is parsed in this loop.
      foreach (BimlFile bimlFile in newFiles.Where(i => i.EmitType != XmlIRDocumentType.Template))
      {
        this._bimlFileIncrementalParserContexts[bimlFile] = new BimlFileIncrementalParserContext(bimlFile);
        this.AddToTieredBimlFiles(bimlFile);
        if (!bimlFile.HasTemplate)
        {
          try
          {
            // The count shown in the status label comes from the heuristic above. Example: 10
            // files, 4 of them flat, gives 2*10-4-1 = 15. It counts down once per flat file
            // parsed, ending at 11.
            RegisterBimlFileEvent(BimlFileEventType.StartCompile, bimlFile, null, bimlFileParsingLevel, false, "items");
            SideEffectManager.SideEffectMode = AstSideEffectMode.NoSideEffects;
            AstParser.ParseDocument(bimlFile, this.RootItem, this.UnboundReferences, this.LanguageSettings);
            bimlFile.UnloadForEditing();
            SideEffectManager.SideEffectMode = AstSideEffectMode.ConsistencySideEffects;
          }
          catch (Exception)
          {
            // A parse failure only marks this file unparseable; the loop goes on with the
            // remaining files.
            bimlFile.IsParseable = false;
          }
          finally
          {
            RegisterBimlFileEvent(BimlFileEventType.EndCompile, bimlFile, null, bimlFileParsingLevel, false, "items");
          }

          bimlFileParsingLevel--;
        }
      }

      // References are resolved before and after dynamic object generation. References that could
      // not bind at first get a second chance against the symbol table once generated objects
      // exist.
      this.UnboundReferences.ResolveAll(this.RootItem.SymbolTable);
      Transformer.GenerateDynamicObjects(this.RootItemType, this.RootItem);
      this.UnboundReferences.ResolveAll(this.RootItem.SymbolTable);

      var xmlSchemaSet = AstEngine.AstValidator != null && AstEngine.AstValidator.AstEngine != null ? AstEngine.AstValidator.AstEngine.XmlSchemaSet : null;
      // Only the first precompiled package, if any, is passed to template application here.
      // Background parsing instead tries every package in turn.
      Transformer.ApplyAllTemplates(this.BimlScriptPrecompiledAssemblyPackages.FirstOrDefault(), true, newFiles, this.RootItemType,
        this.RootItem, this._standardAssemblyReferences, this._standardImports, new ValidationReporter(), this.DefaultXmlNamespace, this.UnboundReferences, 
        this._bimlFileIncrementalParserContexts, xmlSchemaSet,
        this, this._cachedBimlFilesFromBundle);
      // Source files whose expansion reported .NET compiler errors are listed as broken live
      // scripts, and their root items are flagged.
      foreach (BimlFile bimlFile in newFiles.Where(i => i.EmitType == XmlIRDocumentType.Source && i.TemplateExpansionValidationReporter != null && i.TemplateExpansionValidationReporter.HasDotNetCompilerErrors))
      {
        this.AddBrokenLiveBimlScriptFile(bimlFile);
      }

      // A final resolve after templates have added their items, so references to those items bind
      // before the merge flag is cleared.
      this.UnboundReferences.ResolveAll(this.RootItem.SymbolTable);

      this.IsInMerge = false;
      VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems = overrideReadOnlyFrameworkItems;
      VulcanNotifyPropertyChanged.DisableLogicalDisplayFolderSorting = disableLogicalDisplayFolderSorting;
    }

    /// <summary>
    /// Each Add raises its own collection-changed event, so every file goes through AddToProject
    /// one at a time. Only the validator tick-count stamp happens once for the whole batch.
    /// </summary>
    public void BulkImport(IEnumerable<BimlFile> newFiles)
    {
      foreach (BimlFile newFile in newFiles)
      {
        this.BimlFiles.Add(newFile);
      }

      if (AstEngine.AstValidator != null && AstEngine.AstValidator.AstEngine != null)
      {
        AstEngine.AstValidator.AstEngine.LastPropertyChangedEventTickCount = Environment.TickCount;
      }
    }

    /// <summary>
    /// Only signals the worker to stop. The thread notices within its one-second wait and exits its
    /// loop.
    /// </summary>
    public void TerminateBackgroundProcessing()
    {
      this.DestroyParser();
    }

    public static IFrameworkItem GetAstNodeAtBimlFileLocation(BimlFile bimlFile, int line, int offset)
    {
      return null;
    }

    /// <summary>
    /// Only flat files that are in XmlIR and loadable, and are neither Exclude nor Template, are
    /// queued on a text edit. Files with scripts are queued when they are saved, through
    /// NewBimlFile_SingletonPropertyChanged.
    /// </summary>
    private void NewBimlFile_TextChanged(object sender, BimlFileTextChangedEventArgs e)
    {
      var sourceBimlFile = sender as BimlFile;
      if (sourceBimlFile != null && sourceBimlFile.IsInXmlIR && sourceBimlFile.IsXDocumentLoadable
          && sourceBimlFile.EmitType != XmlIRDocumentType.Exclude && !sourceBimlFile.HasTemplate
          && sourceBimlFile.EmitType != XmlIRDocumentType.Template)
      {
        this.AddBimlFileToParserQueue(sourceBimlFile, e.BimlFileTextChangedSource);
      }
    }

    private void BimlFiles_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
      // Converts the event's untyped lists to BimlFile sequences, or null when the event carries
      // no old or new items. A Replace therefore runs both removal and addition.
      this.ProcessBimlFileChanges(e.OldItems == null ? null : e.OldItems.Cast<BimlFile>(), e.NewItems == null ? null : e.NewItems.Cast<BimlFile>());
    }

    /// <summary>
    /// Removing a bundle removes its Biml files from BimlFiles, which runs RemoveFromProject for
    /// each, and drops their cached results and the bundle's packages. Adding a bundle adds its
    /// packages before its files, so the packages are already in
    /// BimlScriptPrecompiledAssemblyPackages when AddToProject queues those files.
    /// </summary>
    private void BundleFiles_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
      if (e.OldItems != null)
      {
        foreach (BundleFile bundleFile in e.OldItems)
        {
          foreach (BimlFile bimlFile in bundleFile.AllBimlFiles)
          {
            this._cachedBimlFilesFromBundle.Remove(bimlFile);
            this.BimlFiles.Remove(bimlFile);
          }

          foreach (var bspcapFile in bundleFile.BimlScriptPrecompiledAssemblyPackageFiles)
          {
            this.BimlScriptPrecompiledAssemblyPackages.Remove(bspcapFile.BspcapRoot);
          }
        }
      }

      if (e.NewItems != null)
      {
        foreach (BundleFile bundleFile in e.NewItems)
        {
          foreach (var bspcapFile in bundleFile.BimlScriptPrecompiledAssemblyPackageFiles)
          {
            this.BimlScriptPrecompiledAssemblyPackages.Add(bspcapFile.BspcapRoot);
          }

          this.BimlFiles.AddRange(bundleFile.AllBimlFiles);
        }
      }
    }

    private void BimlScriptPrecompiledAssemblyPackages_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
    }

    /// <summary>
    /// All removals run as one merge with read-only items unlocked, followed by a single ResolveAll
    /// against the symbol table. Additions are then handled one file at a time by AddToProject.
    /// </summary>
    private void ProcessBimlFileChanges(IEnumerable<BimlFile> oldBimlFiles, IEnumerable<BimlFile> newBimlFiles)
    {
      if (oldBimlFiles != null)
      {
        bool old = VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems;
        VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems = true;
        this.IsInMerge = true;
        foreach (BimlFile oldBimlFile in oldBimlFiles)
        {
          this.RemoveFromProject(oldBimlFile);
        }

        this.UnboundReferences.ResolveAll(this.RootItem.SymbolTable);
        this.IsInMerge = false;
        VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems = old;
      }

      if (newBimlFiles != null)
      {
        foreach (BimlFile newBimlFile in newBimlFiles)
        {
          this.AddToProject(newBimlFile);
        }
      }

      if (oldBimlFiles != null || newBimlFiles != null)
      {
        if (AstEngine.AstValidator != null && AstEngine.AstValidator.AstEngine != null)
        {
          AstEngine.AstValidator.AstEngine.LastPropertyChangedEventTickCount = Environment.TickCount;
        }
      }
    }

    /// <summary>
    /// Clears the broken-script flag on the root items from this file, but only if the file was
    /// actually listed, so calling it for a file that is not broken changes nothing.
    /// </summary>
    private void RemoveBrokenLiveBimlScriptFile(BimlFile bimlFile)
    {
      if (this.LiveBimlFilesWithScriptErrors.Remove(bimlFile))
      {
        foreach (IFrameworkItem kvp in this.RootItem.Items.Where(i => i.BimlFile == bimlFile))
        {
          kvp.IsInBrokenLiveBimlScript = false;
        }
      }
    }

    /// <summary>
    /// A null thread means the caller already runs where the file may be changed, so the flag is
    /// set directly. Otherwise the set is run synchronously through Invoke on that thread's
    /// dispatcher. If the thread has no dispatcher, nothing is set.
    /// </summary>
    private void ThreadSafeSetHasTransformer(Thread mainThread, BimlFile bimlFile, bool hasTransformer)
    {
      if (mainThread == null)
      {
        bimlFile.HasTransformer = hasTransformer;
      }
      else
      {
        Dispatcher dispatcher = Dispatcher.FromThread(mainThread);
        if (dispatcher != null)
        {
          dispatcher.Invoke(new ThreadStart(() =>
          {
            bimlFile.HasTransformer = hasTransformer;
          }));
        }
      }
    }

    /// <summary>
    /// Same marshalling as ThreadSafeSetHasTransformer, but sets all four bundle-extension
    /// properties together, so listeners on the owning thread never see a half-updated set.
    /// </summary>
    private void ThreadSafeSetHasExtension(Thread mainThread, BimlFile bimlFile, bool isBundleExtension, string extendedBundleName, string extendedBundleExtensionPoint, string extendedBundleExtensionTarget)
    {
      if (mainThread == null)
      {
        bimlFile.IsBundleExtension = isBundleExtension;
        bimlFile.ExtendedBundleName = extendedBundleName;
        bimlFile.ExtendedBundleExtensionPoint = extendedBundleExtensionPoint;
        bimlFile.ExtendedBundleExtensionTarget = extendedBundleExtensionTarget;
      }
      else
      {
        Dispatcher dispatcher = Dispatcher.FromThread(mainThread);
        if (dispatcher != null)
        {
          dispatcher.Invoke(new ThreadStart(() =>
          {
            bimlFile.IsBundleExtension = isBundleExtension;
            bimlFile.ExtendedBundleName = extendedBundleName;
            bimlFile.ExtendedBundleExtensionPoint = extendedBundleExtensionPoint;
            bimlFile.ExtendedBundleExtensionTarget = extendedBundleExtensionTarget;
          }));
        }
      }
    }

    /// <summary>
    /// Same marshalling as ThreadSafeSetHasTransformer, applied to the six global include settings
    /// as one unit on the owning thread.
    /// </summary>
    private void ThreadSafeSetIsGlobalInclude(Thread mainThread, BimlFile bimlFile, bool isGlobalInclude, Ixvatro.Utility.TextTemplating.Engine.GlobalIncludeLocation globalIncludeLocation, int globalIncludeOrder, Ixvatro.Utility.TextTemplating.Engine.GlobalIncludeScope globalIncludeScope, bool globalIncludeActive, bool globalApplyToCallBimlScript)
    {
      if (mainThread == null)
      {
        bimlFile.IsGlobalInclude = isGlobalInclude;
        bimlFile.GlobalIncludeLocation = globalIncludeLocation;
        bimlFile.GlobalIncludeOrder = globalIncludeOrder;
        bimlFile.GlobalIncludeScope = globalIncludeScope;
        bimlFile.GlobalIncludeActive = globalIncludeActive;
        bimlFile.GlobalApplyToCallBimlScript = globalApplyToCallBimlScript;
      }
      else
      {
        Dispatcher dispatcher = Dispatcher.FromThread(mainThread);
        if (dispatcher != null)
        {
          dispatcher.Invoke(new ThreadStart(() =>
          {
            bimlFile.IsGlobalInclude = isGlobalInclude;
            bimlFile.GlobalIncludeLocation = globalIncludeLocation;
            bimlFile.GlobalIncludeOrder = globalIncludeOrder;
            bimlFile.GlobalIncludeScope = globalIncludeScope;
            bimlFile.GlobalIncludeActive = globalIncludeActive;
            bimlFile.GlobalApplyToCallBimlScript = globalApplyToCallBimlScript;
          }));
        }
      }
    }

    /// <summary>
    /// Unlike the setters above, a null thread, or a thread without a dispatcher, leaves
    /// LiveBimlFilesWithScriptErrors unchanged. The list is only changed on the dispatcher's
    /// thread.
    /// </summary>
    private void ThreadSafeAddBrokenLiveBimlScriptFile(Thread mainThread, BimlFile bimlFile)
    {
      Dispatcher dispatcher = mainThread == null ? null : Dispatcher.FromThread(mainThread);
      if (dispatcher != null)
      {
        dispatcher.Invoke(new ThreadStart(() => this.AddBrokenLiveBimlScriptFile(bimlFile)));
      }
    }

    /// <summary>
    /// Mirrors ThreadSafeAddBrokenLiveBimlScriptFile: nothing happens unless the thread has a
    /// dispatcher to run the removal on.
    /// </summary>
    private void ThreadSafeRemoveBrokenLiveBimlScriptFile(Thread mainThread, BimlFile bimlFile)
    {
      Dispatcher dispatcher = mainThread == null ? null : Dispatcher.FromThread(mainThread);
      if (dispatcher != null)
      {
        dispatcher.Invoke(new ThreadStart(() => this.RemoveBrokenLiveBimlScriptFile(bimlFile)));
      }
    }

    /// <summary>
    /// Does nothing if the file is already listed. Otherwise it lists the file and flags every root
    /// item the file produced, so repeated compiler errors do not add duplicates.
    /// </summary>
    private void AddBrokenLiveBimlScriptFile(BimlFile bimlFile)
    {
      if (!this.LiveBimlFilesWithScriptErrors.Contains(bimlFile))
      {
        this.LiveBimlFilesWithScriptErrors.Add(bimlFile);
        foreach (IFrameworkItem kvp in this.RootItem.Items.Where(i => i.BimlFile == bimlFile))
        {
          kvp.IsInBrokenLiveBimlScript = true;
        }
      }
    }

    /// <summary>
    /// Any earlier mapping for this file is removed first, so each file appears in at most one
    /// transformer list. A type name that does not resolve in the root item type's assembly leaves
    /// the file with no mapping.
    /// </summary>
    private void AddTransformerBimlScriptTargetTypeMapping(Thread mainThread, BimlFile bimlFile, string targetTypeName, string mergeMode, string documentation)
    {
      this.RemoveTransformerBimlScriptTargetTypeMapping(mainThread, bimlFile, false);
      if (targetTypeName != null)
      {
        Type targetType = BulkTransformer.GetTargetType(this.RootItemType.Assembly, targetTypeName);
        if (targetType != null)
        {
          if (!this._typeToTransformerMapping.ContainsKey(targetType))
          {
            this._typeToTransformerMapping.Add(targetType, new List<Tuple<Type, string, string, BimlFile>>());
          }

          this._typeToTransformerMapping[targetType].Add(Tuple.Create(targetType, mergeMode, documentation, bimlFile));
        }
      }
    }

    /// <summary>
    /// As with transformers, an earlier mapping for the file is dropped first. Nothing is
    /// registered unless both the bundle name and the extension point name are present.
    /// </summary>
    private void AddExtensionMapping(Thread mainThread, BimlFile bimlFile, string bundleName, string extensionPointName)
    {
      this.RemoveExtensionMapping(mainThread, bimlFile, false);

      if (bundleName != null && extensionPointName != null)
      {
        string key = bundleName + "\\" + extensionPointName;
        if (!this._extensionPointToExtensionMapping.ContainsKey(key))
        {
          this._extensionPointToExtensionMapping.Add(key, new List<BimlFile>());
        }

        this._extensionPointToExtensionMapping[key].Add(bimlFile);
      }
    }

    /// <summary>
    /// Because AddTransformerBimlScriptTargetTypeMapping keeps each file in one list at most, at
    /// most one type key can become empty here. That key is removed after the loop, because the
    /// dictionary cannot be changed while it is being enumerated.
    /// </summary>
    private void RemoveTransformerBimlScriptTargetTypeMapping(Thread mainThread, BimlFile bimlFile, bool setIsTransformer)
    {
      if (setIsTransformer)
      {
        this.ThreadSafeSetHasTransformer(mainThread, bimlFile, false);
      }

      Type removeType = null;
      foreach (var pair in this._typeToTransformerMapping)
      {
        var item = pair.Value.FirstOrDefault(i => i.Item4 == bimlFile);
        if (item != null)
        {
          pair.Value.Remove(item);
          if (pair.Value.Count == 0)
          {
            removeType = pair.Key;
          }
        }
      }

      if (removeType != null)
      {
        this._typeToTransformerMapping.Remove(removeType);
      }
    }

    /// <summary>
    /// Same pattern as RemoveTransformerBimlScriptTargetTypeMapping, applied to the extension-point
    /// lists. With setIsExtension, the file's extension properties are also reset to false and
    /// null.
    /// </summary>
    private void RemoveExtensionMapping(Thread mainThread, BimlFile bimlFile, bool setIsExtension)
    {
      if (setIsExtension)
      {
        this.ThreadSafeSetHasExtension(mainThread, bimlFile, false, null, null, null);
      }

      string removeKey = null;
      foreach (var pair in this._extensionPointToExtensionMapping)
      {
        var item = pair.Value.FirstOrDefault(i => i == bimlFile);
        if (item != null)
        {
          pair.Value.Remove(item);
          if (pair.Value.Count == 0)
          {
            removeKey = pair.Key;
          }
        }
      }

      if (removeKey != null)
      {
        this._extensionPointToExtensionMapping.Remove(removeKey);
      }
    }

    /// <summary>
    /// Uses reflection to build a fresh root of RootItemType with a null parent. Background parses
    /// use this for their throwaway roots.
    /// </summary>
    private IRootItem CreateNewRootNode()
    {
      ConstructorInfo cinfo = this.RootItemType.GetConstructor(new Type[] { typeof(IFrameworkItem) });
      return (IRootItem)cinfo.Invoke(new IFrameworkItem[] { null });
    }

    /// <summary>
    /// The tier-filtered type comes from the root item itself and must have a constructor taking
    /// the IRootItem it wraps.
    /// </summary>
    private static ITierFilteredRootItem CreateNewTierFilteredRootItem(IRootItem rootItem)
    {
      ConstructorInfo cinfo = rootItem.TierFilteredRootItemType.GetConstructor(new Type[] { typeof(IRootItem) });
      return (ITierFilteredRootItem)cinfo.Invoke(new IRootItem[] { rootItem });
    }

    /// <summary>
    /// Replaces any earlier context for the file. Existing contexts that already list the file's
    /// path as referenced are recorded as its referencers, which restores back-links when a path is
    /// added again. During construction only this bookkeeping and the event subscriptions happen.
    /// Later, AddRootNodeBimlFile files and OpenAfterLoad files are parsed and merged at once;
    /// every other file goes to the background queue as raw text.
    /// </summary>
    private void AddToProject(BimlFile newBimlFile)
    {
      this._bimlFileIncrementalParserContexts[newBimlFile] = new BimlFileIncrementalParserContext(newBimlFile);
      foreach (BimlFileIncrementalParserContext context in this._bimlFileIncrementalParserContexts.Select(pair => pair.Value).Where(item => item.ReferencedBimlFiles.Contains(newBimlFile.FilePath)))
      {
        this._bimlFileIncrementalParserContexts[newBimlFile].ReferencingBimlFiles.Add(context.BimlFile.FilePath);  
      }

      this.AddToTieredBimlFiles(newBimlFile);

      newBimlFile.TextChanged += this.NewBimlFile_TextChanged;
      newBimlFile.SingletonPropertyChanged += this.NewBimlFile_SingletonPropertyChanged;
      if (newBimlFile.IsInXmlIR && !this._constructing)
      {
        if (newBimlFile.IsXDocumentLoadable || this._isInAddRootNodeBimlFile)
        {
          if (this._isInAddRootNodeBimlFile)
          {
            bool old = VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems;
            VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems = true;
            this.IsInMerge = true;
            // A null thread and isAsync false make ParseBimlFile merge straight into RootItem on
            // this thread, even when the file is not XDocument-loadable.
            this.ParseBimlFile(null, newBimlFile, false);
            newBimlFile.UnloadForEditing();
            this.IsInMerge = false;            
            VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems = old;
          }
          else
          {
            if (newBimlFile.OpenAfterLoad)
            {
              bool old = VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems;
              VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems = true;
              this.IsInMerge = true;
              this.ParseBimlFile(null, newBimlFile, false);
              newBimlFile.UnloadForEditing();
              // Queued with the XDocument source after the synchronous merge. The file is not
              // parsed again; its queued referencing files and any lower tiers are reprocessed,
              // and its resolved references are scrubbed.
              this.AddBimlFileToParserQueue(newBimlFile, BimlFileTextChangedSource.XDocument);
              this.IsInMerge = false;
              VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems = old;
              if (this.OpenLoadedFile != null)
              {
                this.OpenLoadedFile(this, newBimlFile);
              }
            }
            else
            {
              this.AddBimlFileToParserQueue(newBimlFile, BimlFileTextChangedSource.RawText);
            }
          }
        }
        else
        {
          this.AddBimlFileToParserQueue(newBimlFile, BimlFileTextChangedSource.RawText);
        }
      }
    }

    /// <summary>
    /// The order matters. Incoming references are rebound while the file's items are still in
    /// RootItem, then those items are removed. The file is queued while its context still exists,
    /// because AddBimlFileToParserQueueNoLock ignores files without a context; that queuing
    /// re-enqueues the files that referenced it. Only then are the tier entry, the back-links in
    /// referencing contexts, the context itself and the transformer and extension mappings dropped.
    /// </summary>
    private void RemoveFromProject(BimlFile oldBimlFile)
    {
      this.RemoveBrokenLiveBimlScriptFile(oldBimlFile);
      oldBimlFile.SingletonPropertyChanged -= this.NewBimlFile_SingletonPropertyChanged;
      oldBimlFile.TextChanged -= this.NewBimlFile_TextChanged;

      foreach (IFrameworkItem i in this.RootItem.Items.Where(item => item.BimlFile == oldBimlFile))
      {
        Transformer.RebindIncomingReferences(i, this.UnboundReferences, null);
      }

      foreach (IFrameworkItem i in this.RootItem.Items.ToList())
      {
        if (i.BimlFile == oldBimlFile)
        {
          this.RootItem.RemoveRootNode(i);
        }
      }

      // Uses the XDocument source, so only dependent files are reparsed; there is nothing of this
      // file left to merge.
      this.AddBimlFileToParserQueue(oldBimlFile, BimlFileTextChangedSource.XDocument);

      this.RemoveFromTieredBimlFiles(oldBimlFile);
      if (this._bimlFileIncrementalParserContexts.ContainsKey(oldBimlFile))
      {
        foreach (var referencingFilePath in this._bimlFileIncrementalParserContexts[oldBimlFile].ReferencingBimlFiles)
        {
          var referencingBimlFile = this.BimlFiles.FirstOrDefault(file => file.FilePath == referencingFilePath);
          if (referencingBimlFile != null && this._bimlFileIncrementalParserContexts.ContainsKey(referencingBimlFile))
          {
            this._bimlFileIncrementalParserContexts[referencingBimlFile].ReferencedBimlFiles.Remove(oldBimlFile.FilePath);
          }
        }

        this._bimlFileIncrementalParserContexts.Remove(oldBimlFile);
      }

      // A null thread makes both removals reset the file's flags directly on the calling thread.
      this.RemoveExtensionMapping(null, oldBimlFile, true);
      this.RemoveTransformerBimlScriptTargetTypeMapping(null, oldBimlFile, true);
    }

    /// <summary>
    /// Reacts to two properties. When IsDirty becomes false, that is a save, and a script or
    /// Template file that is loadable and not excluded is queued as raw text. When EmitType changes
    /// to Template or Exclude, the file's items leave the model and it is queued so its directives
    /// are scanned. When EmitType changes from Template or Exclude to another value, the file is
    /// queued normally.
    /// </summary>
    private void NewBimlFile_SingletonPropertyChanged(object sender, VulcanPropertyChangedEventArgs e)
    {
      if (e.PropertyName == "IsDirty")
      {
        var bimlFile = sender as BimlFile;
        if (bimlFile != null && !bimlFile.IsDirty && (bimlFile.EmitType != XmlIRDocumentType.Exclude) && (bimlFile.HasTemplate || bimlFile.EmitType == XmlIRDocumentType.Template) && bimlFile.IsInXmlIR && bimlFile.IsXDocumentLoadable)
        {
          this.AddBimlFileToParserQueue(bimlFile, BimlFileTextChangedSource.RawText);
        }
      }
      else if (e.PropertyName == "EmitType")
      {
        var bimlFile = sender as BimlFile;
        if (bimlFile != null)
        {
          if (bimlFile.EmitType == XmlIRDocumentType.Template || bimlFile.EmitType == XmlIRDocumentType.Exclude)
          {
            this.RemoveBrokenLiveBimlScriptFile(bimlFile);
            List<IFrameworkItem> itemsInBimlFile = this.RootItem.Items.ToList();
            this.IsInMerge = true;
            foreach (IFrameworkItem astItem in itemsInBimlFile)
            {
              if (astItem.BimlFile == bimlFile)
              {
                this.RootItem.RemoveRootNode(astItem);
              }
            }

            BimlFileIncrementalParserContext oldContext;
            if (this._bimlFileIncrementalParserContexts.TryGetValue(bimlFile, out oldContext))
            {
              // Goes straight to AddSourceBimlFileToParserQueue, skipping the
              // TriggerLiveFileUpdates check in AddBimlFileToParserQueueNoLock, so ParseBimlFile
              // reaches its template branch and rescans the file's directives.
              this.AddSourceBimlFileToParserQueue(bimlFile, BimlFileTextChangedSource.RawText, oldContext);
            }

            this.IsInMerge = false;
          }
          else if (e.OldValue.Equals(XmlIRDocumentType.Template) || e.OldValue.Equals(XmlIRDocumentType.Exclude))
          {
            this.AddBimlFileToParserQueue(bimlFile, BimlFileTextChangedSource.RawText);
          }

          if (AstEngine.AstValidator != null && AstEngine.AstValidator.AstEngine != null)
          {
            AstEngine.AstValidator.AstEngine.LastPropertyChangedEventTickCount = Environment.TickCount;
          }
        }
      }
    }

    /// <summary>
    /// Gives a node created in the model a backing file. Inside a StartChangeNodeType block, the
    /// node is appended to the existing document of that block's file. Otherwise a new file is
    /// written under GetFolderName. Name clashes are resolved by counting up, for example Foo.biml,
    /// then Foo.1.biml, then Foo.2.biml. Returns null when the node has no XmlMapping.
    /// _isInAddRootNodeBimlFile makes AddToProject parse the new file synchronously.
    /// </summary>
    public BimlFile AddRootNodeBimlFile(IReferenceableItem astNamedNode)
    {
      if (astNamedNode.XmlMapping != null)
      {
        this._isInAddRootNodeBimlFile = true;

        string rootCollectionName = RootItem.GetRootCollectionName(astNamedNode);
        if (this.IsInChangeNodeType)
        {
          this.ConstructRootListXElement(this._changingNodeBimlFile.XDocument.Root, rootCollectionName, astNamedNode);
        }
        else
        {
          XDocument xDocument = this.ConstructRootXDocument(rootCollectionName, astNamedNode);          
          string folderName = this.GetFolderName(astNamedNode);
          System.IO.Directory.CreateDirectory(folderName);
          string fileName = Utility.ScrubFileName(string.IsNullOrEmpty(astNamedNode.ScopedName) ? astNamedNode.FriendlyTypeName : astNamedNode.ScopedName);

          string newFilePath = System.IO.Path.Combine(folderName, string.Format(CultureInfo.InvariantCulture, "{0}.biml", fileName));
          int i = 0;
          while (System.IO.File.Exists(newFilePath))
          {
            newFilePath = System.IO.Path.Combine(folderName, string.Format(CultureInfo.InvariantCulture, "{0}.{1}.biml", fileName, ++i));
          }

          BimlFile bimlFile = new BimlFile(XmlIRDocumentType.Source, newFilePath, true, xDocument);
          bimlFile.IsParseable = true;
          // An empty file is created and closed on disk before Save writes the document to it.
          System.IO.File.CreateText(newFilePath).Close();
          bimlFile.Save();
          this.BimlFiles.Add(bimlFile);
          // Runs after BimlFiles.Add, so every node defined under the new node is pointed at the
          // new file once AddToProject has merged it.
          foreach (IFrameworkItem c in astNamedNode.AllDefinedSuccessors())
          {
            c.BimlFile = bimlFile;
          }

          // Queued with the XDocument source: the model already matches the new document, so only
          // references are scrubbed and referencing files are requeued.
          this.AddBimlFileToParserQueue(astNamedNode.BimlFile, BimlFileTextChangedSource.XDocument);
        }

        this._isInAddRootNodeBimlFile = false;
        // In the change-node-type path no file is created here, so the node's existing BimlFile is
        // returned.
        return astNamedNode.BimlFile;
      }

      return null;
    }

    /// <summary>
    /// Builds the document as text, with the root element in the default namespace, the collection
    /// element at indent 1 and the node's fragment at indent 2, and then parses that text.
    /// </summary>
    private XDocument ConstructRootXDocument(string rootCollectionName, IReferenceableItem astNamedNode)
    {
      CulturedStringBuilder builder = new CulturedStringBuilder();
      builder.AppendLine(0, "<Biml xmlns=\"{0}\">", this.DefaultXmlNamespace);
      builder.AppendLine(1, "<{0}>", rootCollectionName);
      astNamedNode.GetBimlFragment(builder, 2, false);
      builder.AppendLine(1, "</{0}>", rootCollectionName);
      builder.AppendLine(0, "</Biml>");
      return XDocument.Parse(builder.ToString());
    }

    /// <summary>
    /// Appends a new collection element to an existing root, then parses the node's fragment and
    /// places it inside that element. Whitespace nodes are added around each insertion only when
    /// GetLeftPadding returns both an inner and an outer padding. Otherwise the element is added
    /// without padding.
    /// </summary>
    private void ConstructRootListXElement(XElement rootElement, string rootCollectionName, IReferenceableItem astNamedNode)
    {
      XElement listElement = new XElement(XName.Get(rootCollectionName, this.DefaultXmlNamespace));
      XText leftPadding1 = XmlEmitter.GetLeftPadding(rootElement, 1, true);
      XText leftPadding2 = XmlEmitter.GetLeftPadding(rootElement, 0, true);
      if (leftPadding1 != null && leftPadding2 != null)
      {
        rootElement.Add((object)leftPadding1, listElement, leftPadding2);
      }
      else
      {
        rootElement.Add(listElement);
      }

      CulturedStringBuilder builder = new CulturedStringBuilder();
      astNamedNode.GetBimlFragment(builder, 2, true);
      XElement astElement = XElement.Parse(builder.ToString());
      XText leftPadding = XmlEmitter.GetLeftPadding(listElement, 1, true);
      XText rightPadding = XmlEmitter.GetLeftPadding(listElement, 0, true);
      if (leftPadding != null && rightPadding != null)
      {
        listElement.Add(leftPadding, astElement, rightPadding);
      }
      else
      {
        listElement.Add(astElement);
      }
    }

    /// <summary>
    /// Only Source files that are in XmlIR and loadable are requeued. Any other file is ignored.
    /// </summary>
    public void SoftRefresh(BimlFile bimlFile)
    {
      if (bimlFile != null && bimlFile.IsInXmlIR && bimlFile.IsXDocumentLoadable && bimlFile.EmitType == XmlIRDocumentType.Source)
      {
        this.AddBimlFileToParserQueue(bimlFile, BimlFileTextChangedSource.RawText);
      }
    }

    /// <summary>
    /// Queues every file of the lowest known tier as raw text. Through
    /// AddSourceBimlFileToParserQueue this also queues all higher tiers up to the lowest already
    /// queued. _isInRefreshAll stops re-entry, which happens when a bundle extension file reaches
    /// RefreshAll again through AddBimlFileToParserQueueNoLock on the same thread. Setting
    /// _manualRefreshTier to Int32.MinValue means that, while suspended, every queued tier counts
    /// as above the manual tier and is handed out.
    /// </summary>
    public void RefreshAll()
    {
      lock (this._parserQueueLock)
      {
        if (!this._isInRefreshAll && this._tieredBimlFiles.Keys.Count > 0)
        {
          this._isInRefreshAll = true;
          int currentlyKnownLowestTier = this._tieredBimlFiles.Keys.Min();
          foreach (BimlFile bimlFileFromLowestTier in this._tieredBimlFiles[currentlyKnownLowestTier])
          {
            this.AddBimlFileToParserQueueNoLock(bimlFileFromLowestTier, BimlFileTextChangedSource.RawText);
          }

          this._hasManuallyRefreshedFiles = true;
          this._manualRefreshTier = Int32.MinValue;
          this._isInRefreshAll = false;
        }
      }
    }

    /// <summary>
    /// Only Live files can be refreshed. The manual set keeps just the files of the lowest tier
    /// refreshed so far. Example: with tier 3 holding {A}, refreshing B at tier 1 makes the tier 1
    /// and the set {B}. Then C at tier 1 gives {B, C}. D at tier 2 is queued but not added to the
    /// set; while suspended it is handed out later because tier 2 is above the manual tier.
    /// </summary>
    public void Refresh(BimlFile bimlFile)
    {
      if (bimlFile != null && bimlFile.BuildAction == BuildAction.Live)
      {
        lock (this._parserQueueLock)
        {
          this.AddBimlFileToParserQueueNoLock(bimlFile, BimlFileTextChangedSource.RawText);
          this._hasManuallyRefreshedFiles = true;
          if (this._manualRefreshTier > bimlFile.Tier)
          {
            this._manualRefreshTier = bimlFile.Tier;
            this._manuallyRefreshedBimlFiles.RemoveWhere(i => i.Tier > bimlFile.Tier);
            this._manuallyRefreshedBimlFiles.Add(bimlFile);
          }
          else if (this._manualRefreshTier == bimlFile.Tier)
          {
            this._manuallyRefreshedBimlFiles.Add(bimlFile);
          }
        }
      }
    }

    public void AddBimlFileToParserQueue(BimlFile bimlFile, BimlFileTextChangedSource bimlFileTextChangedSource)
    {
      lock (this._parserQueueLock)
      {
        this.AddBimlFileToParserQueueNoLock(bimlFile, bimlFileTextChangedSource);
      }
    }

    /// <summary>
    /// The caller must hold _parserQueueLock. Files without a context are not in the project and
    /// are ignored. Live-update files requeue themselves and their referencers. A bundle extension
    /// file triggers a full refresh, but only when not suspended and its bundle is loaded. Any
    /// other file only requeues the files that reference it.
    /// </summary>
    public void AddBimlFileToParserQueueNoLock(BimlFile bimlFile, BimlFileTextChangedSource bimlFileTextChangedSource)
    {
      BimlFileIncrementalParserContext oldContext = null;
      if (this._bimlFileIncrementalParserContexts.ContainsKey(bimlFile))
      {
        oldContext = this._bimlFileIncrementalParserContexts[bimlFile];
      }

      if (oldContext == null)
      {
        return;
      }

      if (bimlFile.TriggerLiveFileUpdates)
      {
        this.AddSourceBimlFileToParserQueue(bimlFile, bimlFileTextChangedSource, oldContext);
      }
      else if (bimlFile.IsBundleExtension)
      {
        if (!this.IsBackgroundProcessingSuspended && 
            this.BundleFiles.FirstOrDefault(i => i.Name == bimlFile.ExtendedBundleName) != null)
        {
          this.RefreshAll();
        }
      }
      else
      {
        this.EnqueueReferencingBimlFiles(oldContext);
      }
    }

    /// <summary>
    /// Works out the lowest tier the change affects: the lowest of the file's old tier, its new
    /// tier and its referencers' tiers. That tier is compared with the lowest tier already queued,
    /// which is Int32.MaxValue when the queue is empty. Raw-text changes enqueue the file;
    /// XDocument changes only scrub its resolved references, since the model already holds them.
    /// When a lower tier is already queued, the file is neither enqueued nor scrubbed here.
    /// </summary>
    private void AddSourceBimlFileToParserQueue(BimlFile bimlFile, BimlFileTextChangedSource bimlFileTextChangedSource, BimlFileIncrementalParserContext oldContext)
    {
      int lowest;
      if (oldContext != null)
      {
        lowest = this.ChangeBimlFileTier(bimlFile, oldContext);
        lowest = Math.Min(lowest, this.EnqueueReferencingBimlFiles(oldContext));
      }
      else
      {
        lowest = bimlFile.Tier;
      }

      int currentlyKnownLowestTier = Int32.MaxValue;
      if (this._tieredParseQueue.Count > 0)
      {
        currentlyKnownLowestTier = this._tieredParseQueue.Keys.First();
      }

      if (currentlyKnownLowestTier >= lowest)
      {
        // A new lowest tier: in-flight merges at or above it are cancelled. Every known tier above
        // it, up to and including the previously lowest queued tier, is queued in full. Example:
        // tiers 0 to 4 exist, the queue is empty and a tier 2 file changes as raw text. Merges
        // from tier 2 up are cancelled, the file is queued at 2, and tiers 3 and 4 are queued in
        // full.
        if (currentlyKnownLowestTier > lowest)
        {
          this.CancelPendingMerge(lowest);

          if (bimlFileTextChangedSource == BimlFileTextChangedSource.RawText)
          {
            this.Enqueue(lowest, bimlFile);
          }
          else
          {
            this.UnboundReferences.ScrubResolved(bimlFile);

            if (AstEngine.AstValidator != null && AstEngine.AstValidator.AstEngine != null)
            {
              AstEngine.AstValidator.AstEngine.LastPropertyChangedEventTickCount = Environment.TickCount;
            }
          }

          foreach (var tieredBimlFile in this._tieredBimlFiles)
          {
            if (tieredBimlFile.Key > lowest && tieredBimlFile.Key <= currentlyKnownLowestTier)
            {
              this.Enqueue(tieredBimlFile.Key, tieredBimlFile.Value);
            }
          }
        }
        else
        {
          // The change lands exactly on the lowest queued tier, so the higher tiers are not queued
          // again here.
          if (bimlFileTextChangedSource == BimlFileTextChangedSource.RawText)
          {
            this.Enqueue(lowest, bimlFile);
          }
          else
          {
            this.UnboundReferences.ScrubResolved(bimlFile);

            if (AstEngine.AstValidator != null && AstEngine.AstValidator.AstEngine != null)
            {
              AstEngine.AstValidator.AstEngine.LastPropertyChangedEventTickCount = Environment.TickCount;
            }
          }
        }
      }
    }

    /// <summary>
    /// Enqueues all referencing files for reprocessing as well as all intersecting tiers
    /// </summary>
    /// <param name="oldContext"></param>
    /// <returns>The lowest tier of the referencing/enqueued files</returns>
    private int EnqueueReferencingBimlFiles(BimlFileIncrementalParserContext oldContext)
    {
      // Walks referencers depth-first with a stack, following referencers of referencers.
      // addedFilePaths stops cycles from looping. Only Include and Source files are queued, but
      // the walk continues through other files, so a file reached only through a template is still
      // found. Returns Int32.MaxValue when no file is queued. Every referencing file found in
      // BimlFiles must have a context, because the lookup below uses the indexer.
      int lowest = Int32.MaxValue;
      HashSet<string> addedFilePaths = new HashSet<string>();
      Stack<string> stack = new Stack<string>(oldContext.ReferencingBimlFiles);
      while (stack.Count > 0)
      {
        string referencingBimlFilePath = stack.Pop();
        addedFilePaths.Add(referencingBimlFilePath);

        BimlFile referencingBimlFile = this.BimlFiles.FirstOrDefault(bimlFile => bimlFile.FilePath == referencingBimlFilePath);

        if (referencingBimlFile != null)
        {
          if (referencingBimlFile.EmitType == XmlIRDocumentType.Include || referencingBimlFile.EmitType == XmlIRDocumentType.Source)
          {
            int tier = referencingBimlFile.Tier;
            this.Enqueue(tier, referencingBimlFile);

            lowest = Math.Min(lowest, tier);
          }

          // Transitive closure - need to enumerate all referencingfiles
          foreach (var path in this._bimlFileIncrementalParserContexts[referencingBimlFile].ReferencingBimlFiles)
          {
            if (!addedFilePaths.Contains(path))
            {
              stack.Push(path);
            }
          }
        }
      }

      return lowest;
    }

    /// <summary>
    /// Moves the file to its new tier when its Tier differs from the one recorded in its context,
    /// and then records the new tier. The lower of the two tiers is returned so that reprocessing
    /// starts low enough to cover both. Example: old 3, new 1 gives 1.
    /// </summary>
    private int ChangeBimlFileTier(BimlFile bimlFile, BimlFileIncrementalParserContext oldContext)
    {
      int oldTier = oldContext.Tier;
      int newTier = bimlFile.Tier;
      if (oldTier != newTier)
      {
        if (this._tieredBimlFiles.ContainsKey(oldTier))
        {
          HashSet<BimlFile> set = this._tieredBimlFiles[oldTier];
          set.Remove(bimlFile);
          if (set.Count == 0)
          {
            this._tieredBimlFiles.Remove(oldTier);
          }
        }

        if (!this._tieredBimlFiles.ContainsKey(newTier))
        {
          this._tieredBimlFiles.Add(newTier, new HashSet<BimlFile>());
        }

        this._tieredBimlFiles[newTier].Add(bimlFile);
      }

      oldContext.Tier = newTier;
      return Math.Min(oldTier, newTier);
    }

    /// <summary>
    /// Marks the file pending so ParseBimlFile parses it even if it was unloaded for editing. Any
    /// enqueue above tier zero sets a flag that makes ProcessParserQueue resolve all unbound
    /// references once the queue drains.
    /// </summary>
    private void Enqueue(int bimlFileTier, BimlFile bimlFile)
    {
      bimlFile.IsParsePending = true;
      if (!this._tieredParseQueue.ContainsKey(bimlFileTier))
      {
        this._tieredParseQueue.Add(bimlFileTier, new HashSet<BimlFile>());
      }

      this._tieredParseQueue[bimlFileTier].Add(bimlFile);
      if (bimlFileTier > 0)
      {
        this._greaterThanZeroTierUpdated |= true;
      }
    }

    /// <summary>
    /// When the tier is new, the queue gets a copy of the given set, so later removals from the
    /// queue do not touch the tier index it was taken from. Every file in the resulting tier set,
    /// including files already queued there, is marked pending.
    /// </summary>
    private void Enqueue(int bimlFileTier, IEnumerable<BimlFile> bimlFiles)
    {
      foreach (BimlFile bimlFile in bimlFiles)
      {
        bimlFile.IsParsePending = true;
      }

      if (this._tieredParseQueue.ContainsKey(bimlFileTier))
      {
        this._tieredParseQueue[bimlFileTier].UnionWith(bimlFiles);
      }
      else
      {
        this._tieredParseQueue.Add(bimlFileTier, new HashSet<BimlFile>(bimlFiles));
      }

      foreach (BimlFile bimlFile in this._tieredParseQueue[bimlFileTier])
      {
        bimlFile.IsParsePending = true;
      }

      if (bimlFileTier > 0)
      {
        this._greaterThanZeroTierUpdated |= true;
      }
    }

    /// <summary>
    /// Each take clears any merge cancellation, so a cancellation only applies to the file that was
    /// in progress when it was requested. When not suspended, the lowest tier is served and any
    /// manual refresh state is cleared. When suspended, tiers at or below zero are served first,
    /// then manually refreshed files, then any queued tier above the manual tier. When none of
    /// these remain, the manual state is cleared and null is returned.
    /// </summary>
    public BimlFile GetBimlFileFromParserQueue()
    {
      lock (this._parserQueueLock)
      {
        this.ResetPendingMergeCancellationRequest();
        if (this._tieredParseQueue.Count > 0)
        {
          KeyValuePair<int, HashSet<BimlFile>> lowestTier = this._tieredParseQueue.First();

          if (!this.IsBackgroundProcessingSuspended)
          {
            this._hasManuallyRefreshedFiles = false;
            this._manualRefreshTier = Int32.MaxValue;
            this._manuallyRefreshedBimlFiles.Clear();
            return this.GetFirstFileFromTier(lowestTier);
          }

          if (lowestTier.Key <= 0)
          {
            return this.GetFirstFileFromTier(lowestTier);
          }
        }

        if (this.IsBackgroundProcessingSuspended && this._hasManuallyRefreshedFiles)
        {
          BimlFile manuallyRefreshedBimlFile = this._manuallyRefreshedBimlFiles.FirstOrDefault();
          if (manuallyRefreshedBimlFile != null)
          {
            this._manuallyRefreshedBimlFiles.Remove(manuallyRefreshedBimlFile);
            int tier = manuallyRefreshedBimlFile.Tier;
            HashSet<BimlFile> set;
            if (this._tieredParseQueue.TryGetValue(tier, out set))
            {
              // The manually refreshed file is also removed from its tier in the queue, so it is
              // not parsed a second time when that tier is served.
              set.Remove(manuallyRefreshedBimlFile);
              if (set.Count == 0)
              {
                this._tieredParseQueue.Remove(tier);
              }
            }

            return manuallyRefreshedBimlFile;
          }

          foreach (var kvp in this._tieredParseQueue)
          {
            if (kvp.Key > this._manualRefreshTier)
            {
              return this.GetFirstFileFromTier(kvp);
            }
          }

          this._hasManuallyRefreshedFiles = false;
          this._manualRefreshTier = Int32.MaxValue;
          this._manuallyRefreshedBimlFiles.Clear();
        }

        return null;
      }
    }

    /// <summary>
    /// Which file comes out of a tier is not fixed, because the tier is a HashSet. Removing a tier
    /// once it is empty keeps the invariant that every queued tier holds at least one file, which
    /// the First() calls elsewhere rely on.
    /// </summary>
    private BimlFile GetFirstFileFromTier(KeyValuePair<int, HashSet<BimlFile>> currentTier)
    {
      BimlFile foundFile = currentTier.Value.FirstOrDefault();
      this._manuallyRefreshedBimlFiles.Remove(foundFile);
      currentTier.Value.Remove(foundFile);
      if (currentTier.Value.Count == 0)
      {
        this._tieredParseQueue.Remove(currentTier.Key);
      }

      return foundFile;
    }

    /// <summary>
    /// The number of queued files across all tiers, shown in the status label as the count of files
    /// in queue.
    /// </summary>
    private int BimlFilesToParseCount
    {
      get
      {
        lock (this._parserQueueLock)
        {
          return this._tieredParseQueue.Values.Sum(collection => collection.Count);
        }
      }
    }

    /// <summary>
    /// Follows the same rules as GetBimlFileFromParserQueue, so the processing loop stops when
    /// nothing it may take is queued. Finding no work also clears any merge cancellation. While
    /// suspended with manual refresh state set, this can report work even though the next take
    /// returns null; that take then clears the state.
    /// </summary>
    public bool HasBimlFilesToParse
    {
      get
      {
        lock (this._parserQueueLock)
        {
          bool hasWork;
          if (this.IsBackgroundProcessingSuspended)
          {
            hasWork = this._hasManuallyRefreshedFiles || (this._tieredParseQueue.Count > 0 && this._tieredParseQueue.First().Key <= 0);
          }
          else
          {
            hasWork = this._tieredParseQueue.Count > 0;
          }

          if (!hasWork)
          {
            this.ResetPendingMergeCancellationRequest();
          }

          return hasWork;
        }
      }
    }

    public bool IsProcessing
    {
      get
      {
        return this._isProcessing;
      }

      set
      {
        if (this._isProcessing != value)
        {
          this._isProcessing = value;

          if (this.IsProcessingChanged != null)
          {
            this.IsProcessingChanged(this, null);
          }
        }
      }
    }

    public void Dispose()
    {
      this.Dispose(true);
      GC.SuppressFinalize(this);
    }

    /// <summary>
    /// The worker is a background thread, so it does not keep the process alive. It runs at the
    /// lowest priority and receives the parent thread as its main thread, so every merge it
    /// performs is sent to that thread's dispatcher.
    /// </summary>
    private void InitializeBackground()
    {
      this._manuallyRefreshedBimlFiles = new HashSet<BimlFile>();
      this._tieredParseQueue = new SortedList<int, HashSet<BimlFile>>();
      this._tieredBimlFiles = new SortedList<int, HashSet<BimlFile>>();
      this._bimlFileIncrementalParserContexts = new Dictionary<BimlFile, BimlFileIncrementalParserContext>();

      this._parserQueueLock = new object();
      this._synchronizationAstDelegate = this.SynchronizeAst;
      this._stopParserEvent = new ManualResetEvent(false);

      ParameterizedThreadStart threadStart = this.ParserWorkerThread;
      this._parserThread = new Thread(threadStart);
      this._parserThread.IsBackground = true;
      this._parserThread.Priority = ThreadPriority.Lowest;
      this._parserThread.Start(this._parentThread);
    }

    protected void DestroyParser()
    {
      if (this._stopParserEvent != null)
      {
        this._stopParserEvent.Set();
      }
    }

    /// <summary>
    /// Polls once a second until the stop event is set. Setting Suspend skips processing without
    /// ending the thread.
    /// </summary>
    private void ParserWorkerThread(object mainThread)
    {
      while (!this._stopParserEvent.WaitOne(1000, false))
      {
        if (!this.Suspend)
        {
          this.ProcessParserQueue(mainThread);
        }
      }
    }

    /// <summary>
    /// Stops the worker from processing at all. IsBackgroundProcessingSuspended only narrows which
    /// tiers are handed out.
    /// </summary>
    public bool Suspend { get; set; }

    /// <summary>
    /// Drains the queue on the calling thread with no main thread, so parses run with isAsync false
    /// and merge directly into RootItem.
    /// </summary>
    public void ProcessParserQueue()
    {
      this.ProcessParserQueue(null);
    }

    /// <summary>
    /// The tier of the first file taken in the most recent processing run.
    /// </summary>
    public int LowestTierInCurrentProcessingRun { get; private set; }

    /// <summary>
    /// Drains the queue one file at a time while the validator is suspended. A parse that throws is
    /// logged as a fatal error for that file and the loop goes on. After the queue drains, if any
    /// tier above zero was enqueued and unbound references remain, they are all resolved once. That
    /// happens on the main thread's dispatcher when there is one, or directly otherwise.
    /// </summary>
    private void ProcessParserQueue(object mainThread)
    {
      bool isFirstInRun = true;

      while (this.HasBimlFilesToParse)
      {
        AstEngine.AstValidator.IsSuspended = true; 
        this.IsProcessing = true;

        BimlFile bimlFile = this.GetBimlFileFromParserQueue();
        if (bimlFile != null)
        {
          if (isFirstInRun)
          {
            this.LowestTierInCurrentProcessingRun = bimlFile.Tier;
          }

          isFirstInRun = false;
          // The static read-only override is restored in finally, so a throwing parse does not
          // leave framework items writable.
          bool old = VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems;
          try
          {
            VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems = true;
            this.ParseBimlFile((Thread)mainThread, bimlFile, mainThread != null);
          }
          catch (Exception)
          {
            this.RegisterBimlFileEvent(BimlFileEventType.FatalError, bimlFile);
          }
          finally
          {
            VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems = old;
          }
        }

        if (AstEngine.AstValidator != null && AstEngine.AstValidator.AstEngine != null)
        {
          AstEngine.AstValidator.AstEngine.LastPropertyChangedEventTickCount = Environment.TickCount;
        }
      }

      if (this._greaterThanZeroTierUpdated && this.RootItem != null && this.UnboundReferences.Count > 0)
      {
        if (mainThread != null)
        {
          Dispatcher dispatcher = Dispatcher.FromThread((Thread)mainThread);
          if (dispatcher != null)
          {
            dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => this.UnboundReferences.ResolveAll(this.RootItem.SymbolTable)));
          }
        }
        else
        {
          this.UnboundReferences.ResolveAll(this.RootItem.SymbolTable);
        }

        this._greaterThanZeroTierUpdated = false;
      }

      AstEngine.AstValidator.IsSuspended = false; 
      this.IsProcessing = false;
    }

    /// <summary>
    /// Background variant: the count is the number of queued files, labelled as files in queue.
    /// </summary>
    public void RegisterBimlFileEvent(BimlFileEventType bimlFileEventType, BimlFile bimlFile)
    {
      RegisterBimlFileEvent(bimlFileEventType, bimlFile, null, this.BimlFilesToParseCount, true, "files");
    }

    /// <summary>
    /// Start events log a start entry and set a status label; end events log the matching end entry
    /// and set the label back to Ready. Example: queueCount 3, itemsLabel "files", isBackground
    /// true and a start-compile event for a file named A give "(3 files in queue)  Background
    /// Parsing A...". A file with no name shows "Biml file" without the ellipsis. A count of zero
    /// or less drops the bracket.
    /// </summary>
    public static void RegisterBimlFileEvent(BimlFileEventType bimlFileEventType, BimlFile bimlFile, IFrameworkItem frameworkItem, int queueCount, bool isBackground, string itemsLabel)
    {
      if (AstEngine.AstValidator != null && AstEngine.AstValidator.AstEngine != null)
      {
        string queueStatus = isBackground ? "in queue" : "remaining";
        string queueCountString = queueCount > 0 ? string.Format(CultureInfo.InvariantCulture, "({0} {1} {2})  ", queueCount, itemsLabel, queueStatus) : string.Empty;

        if (bimlFileEventType == BimlFileEventType.StartBimlScriptExpansion)
        {
          LoggingManager.TryDefaultLogStart(true, "Expansion", bimlFile.FilePath);
          AstEngine.AstValidator.AstEngine.EngineStatusLabel = queueCountString + "Expanding " + (string.IsNullOrEmpty(bimlFile.Name) ? "Biml file" : bimlFile.Name + "...");
        }
        else if (bimlFileEventType == BimlFileEventType.StartCompile)
        {
          LoggingManager.TryDefaultLogStart(true, "Compile", bimlFile.FilePath);
          string backgroundPart = isBackground ? "Background " : string.Empty;
          AstEngine.AstValidator.AstEngine.EngineStatusLabel = queueCountString + backgroundPart + "Parsing " + (string.IsNullOrEmpty(bimlFile.Name) ? "Biml file" : bimlFile.Name + "...");
        }
        else if (bimlFileEventType == BimlFileEventType.StartMerge)
        {
          LoggingManager.TryDefaultLogStart(true, "Merge", bimlFile.FilePath);
          AstEngine.AstValidator.AstEngine.EngineStatusLabel = queueCountString + "Merging " + (string.IsNullOrEmpty(bimlFile.Name) ? "Biml file" : bimlFile.Name) + ". BimlStudio may become temporarily unresponsive..." + queueCountString;
        }
        else if (bimlFileEventType == BimlFileEventType.StartProjectUpdate)
        {
          LoggingManager.TryDefaultLogStart(true, "Project Update");
          AstEngine.AstValidator.AstEngine.EngineStatusLabel = "Updating Project...";
        }
        else if (bimlFileEventType == BimlFileEventType.StartDynamicObjectGeneration)
        {
          if (frameworkItem == null || string.IsNullOrEmpty(frameworkItem.ItemLabel))
          {
            LoggingManager.TryDefaultLogStart(true, "Dynamic Object Generation");
            AstEngine.AstValidator.AstEngine.EngineStatusLabel = "Generating Dynamic Objects...";
          }
          else
          {
            LoggingManager.TryDefaultLogStart(true, "Dynamic Object Generation", frameworkItem.ItemLabel);
            AstEngine.AstValidator.AstEngine.EngineStatusLabel = "Generating Dynamic Objects for " + frameworkItem.ItemLabel + "...";
          }
        }
        else
        {
          switch (bimlFileEventType)
          {
            case BimlFileEventType.EndBimlScriptExpansion:
              LoggingManager.TryDefaultLogEnd("Expansion", bimlFile.FilePath);
              break;
            case BimlFileEventType.EndCompile:
              LoggingManager.TryDefaultLogEnd("Compile", bimlFile.FilePath);
              break;
            case BimlFileEventType.EndDynamicObjectGeneration:
              if (frameworkItem == null || string.IsNullOrEmpty(frameworkItem.ItemLabel))
              {
                LoggingManager.TryDefaultLogEnd("Dynamic Object Generation");
              }
              else
              {
                LoggingManager.TryDefaultLogEnd("Dynamic Object Generation", frameworkItem.ItemLabel);
              }

              break;
            case BimlFileEventType.EndMerge:
              LoggingManager.TryDefaultLogEnd("Merge", bimlFile.FilePath);
              break;
            case BimlFileEventType.EndProjectUpdate:
              LoggingManager.TryDefaultLogEnd("Project Update");
              break;
            case BimlFileEventType.FatalError:
              LoggingManager.TryDefaultLog("Fatal Error", bimlFile == null ? string.Empty : "\t" + bimlFile.FilePath);
              break;
          }     

          // Every event not handled above, including FatalError and types the switch does not
          // list, ends by setting the label to Ready.
          AstEngine.AstValidator.AstEngine.EngineStatusLabel = "Ready";
        }

        try
        {
          // A frame pushed until the Render-priority operation has run does this where Invoke on
          // the thread's own dispatcher would wait for itself (Mono).
          var frame = new DispatcherFrame();
          Dispatcher.CurrentDispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render, new Action(() => frame.Continue = false));
          Dispatcher.PushFrame(frame);
        }
        catch (Exception)
        { }
      }
    }

    /// <summary>
    /// Takes one of three paths. Template and Exclude files are only rescanned for directives.
    /// Files with scripts are expanded against a tier-filtered view of the model, reported, merged
    /// unless cancelled or unchanged, and then trigger a dynamic-object rebuild. Flat files are
    /// parsed into a throwaway root and merged. Bundle files already in the cache are skipped
    /// entirely. IsParsePending is cleared at the end of every path that returns normally.
    /// </summary>
    private void ParseBimlFile(Thread mainThread, BimlFile bimlFile, bool isAsync)
    {
      if (bimlFile.EmitType == XmlIRDocumentType.Template || bimlFile.EmitType == XmlIRDocumentType.Exclude)
      {
        this.UpdateTemplateIncrementalParserContext(bimlFile, mainThread);
      }
      else
      {
        DynamicObjectManager manager = DynamicObjectManager.GetInstance(this.RootItemType.Assembly);
        manager.RebuildDynamicObjects();

        bimlFile.TemplateExpansionValidationReporter.Reset();
        var unboundReferences = new UnboundReferences();
        if (bimlFile.HasTemplate)
        {
          bool isResultGuaranteedUnchanged = false;
          IRootItem sourceRootItem = null;
          try
          {
            this.RegisterBimlFileEvent(BimlFileEventType.StartCompile, bimlFile);
            // The script expands against a tier-filtered view of RootItem whose Tier is set to the
            // file's own tier, not against RootItem itself.
            var tierRootItem = CreateNewTierFilteredRootItem(this.RootItem);
            tierRootItem.Tier = bimlFile.Tier;
            sourceRootItem = this.ParseBimlFileWithTier(bimlFile, tierRootItem, unboundReferences, out isResultGuaranteedUnchanged);
            bimlFile.IsParseable = true;
          }
          catch (ScriptSyntaxErrorException se)
          {
            // Syntax errors are reported at the location the exception carries, and the file is
            // marked unparseable.
            bimlFile.TemplateExpansionValidationReporter.Report(Path.GetFileName(se.FilePath), se.FilePath, se.Line, se.Column, Severity.Error, se, se.Message, string.Empty);
            bimlFile.IsParseable = false;
          }
          catch (Exception ce)
          {
            // Any other exception is located through its innermost stack frame. When that frame
            // has no file information, the file's own path and name are used, and the line and
            // column come out as zero.
            var frame = new StackTrace(ce, true).GetFrame(0);
            var filePath = frame.GetFileName() ?? bimlFile.FilePath;
            string file = filePath != null ? System.IO.Path.GetFileName(filePath) ?? bimlFile.Name : bimlFile.Name;
            bimlFile.TemplateExpansionValidationReporter.Report(file, filePath,
              frame.GetFileLineNumber(), frame.GetFileColumnNumber(), 
              Severity.Error, ce, "BimlScript code produced an exception: " + ce.Message + Environment.NewLine + ScriptBuilder.GetTemplateAdjustedStackTrace(ce),
              string.Empty);
            bimlFile.IsParseable = false;
          }
          finally
          {
            this.RegisterBimlFileEvent(BimlFileEventType.EndCompile, bimlFile);              
            if (bimlFile.TemplateExpansionValidationReporter != null && bimlFile.TemplateExpansionValidationReporter.HasDotNetCompilerErrors)
            {
              this.ThreadSafeAddBrokenLiveBimlScriptFile(mainThread, bimlFile);
            }
            else
            {
              this.ThreadSafeRemoveBrokenLiveBimlScriptFile(mainThread, bimlFile);
            }
          }

          // A merge needs three things: no cancellation at or below the file's tier, a root
          // produced by the expansion, and a result that is not known to be unchanged. Example: a
          // tier 2 file with a cancellation requested at tier 1 skips the merge, because 1 is not
          // greater than 2.
          if (this.PendingMergeCancellationRequestedAtTier > bimlFile.Tier && sourceRootItem != null && !isResultGuaranteedUnchanged)
          {
            this.RegisterBimlFileEvent(BimlFileEventType.StartMerge, bimlFile);
            this.SynchronizeAst(mainThread, bimlFile, sourceRootItem, unboundReferences, isAsync);
            this.RegisterBimlFileEvent(BimlFileEventType.EndMerge, bimlFile);
          }        
        
          this.RegisterBimlFileEvent(BimlFileEventType.StartDynamicObjectGeneration, bimlFile);
          foreach (IDynamicObjectProvider dynamicObjectProvider in this.RootItem.Items.Where(i => i.BimlFile == bimlFile).OfType<IDynamicObjectProvider>())
          {
            manager.RegisterChange(dynamicObjectProvider);
          }

          manager.RebuildDynamicObjects();
          this.RegisterBimlFileEvent(BimlFileEventType.EndDynamicObjectGeneration, bimlFile);
        }
        else if (!bimlFile.IsInBundle || !this._cachedBimlFilesFromBundle.ContainsKey(bimlFile))
        {
          // Parsed only when it is pending or still loaded for editing. With caching on, a bundle
          // file is only recorded with a null result the first time and is skipped after that.
          if (bimlFile.IsParsePending || !bimlFile.IsUnloadedForEditing)
          {
            if (bimlFile.IsInBundle && this.CacheFlatBimlFilesInBundle)
            {
              this._cachedBimlFilesFromBundle[bimlFile] = null;
            }
            else
            {
              IRootItem sourceRootItem = this.CreateNewRootNode();
              try
              {
                this.RegisterBimlFileEvent(BimlFileEventType.StartCompile, bimlFile);
                SideEffectManager.SideEffectMode = AstSideEffectMode.NoSideEffects;
                sourceRootItem.ForceDisableIncrementalChangeTracking = true;
                AstParser.ParseDocument(bimlFile, sourceRootItem, unboundReferences, this.BackgroundLanguageSettings);
                sourceRootItem.BimlFile = bimlFile;
                SideEffectManager.SideEffectMode = AstSideEffectMode.ConsistencySideEffects;

              }
              catch (Exception)
              {
                bimlFile.IsParseable = false;
              }
              finally
              {
                SideEffectManager.SideEffectMode = AstSideEffectMode.ConsistencySideEffects;
                this.RegisterBimlFileEvent(BimlFileEventType.EndCompile, bimlFile);
                this.ThreadSafeRemoveBrokenLiveBimlScriptFile(mainThread, bimlFile);
              }

              // Synchronous calls always merge, even after a failed parse. Background calls merge
              // only a parseable result with no cancellation at or below the file's tier.
              if (!isAsync || (this.PendingMergeCancellationRequestedAtTier > bimlFile.Tier && bimlFile.IsParseable))
              {
                this.RegisterBimlFileEvent(BimlFileEventType.StartMerge, bimlFile);
                this.SynchronizeAst(mainThread, bimlFile, sourceRootItem, unboundReferences, isAsync);
                this.RegisterBimlFileEvent(BimlFileEventType.EndMerge, bimlFile);
              }

              if (this.RootItem.Items != null)
              {
                this.RegisterBimlFileEvent(BimlFileEventType.StartDynamicObjectGeneration, bimlFile);
                foreach (IDynamicObjectProvider dynamicObjectProvider in this.RootItem.Items.Where(i => i.BimlFile == bimlFile).OfType<IDynamicObjectProvider>())
                {
                  manager.RegisterChange(dynamicObjectProvider);
                }

                manager.RebuildDynamicObjects();
                this.RegisterBimlFileEvent(BimlFileEventType.EndDynamicObjectGeneration, bimlFile);
              }
            }
          }
        }
      }

      bimlFile.IsParsePending = false;
    }

    /// <summary>
    /// Parses the template text without running it. The referenced file names update the context
    /// links, and the target, extension and global directives are scanned. A file without a script
    /// has all three settings reset to their defaults.
    /// </summary>
    private void UpdateTemplateIncrementalParserContext(BimlFile bimlFile, Thread mainThread)
    {
      if (bimlFile.HasTemplate)
      {
        var templateHost = new LoweringTemplateHost(false, true, this.RootItemType, this.RootItemType,
          bimlFile.TemplateExpansionValidationReporter, bimlFile.ParentBundleFile, null, this.BimlFiles, false);
        ParsedTemplate parsedTemplate = templateHost.ParseTemplate(bimlFile.Text);
        Transformer.UpdateIncrementalParserContext(this.BimlFiles, bimlFile, parsedTemplate.GetReferencedFileNames(), this._bimlFileIncrementalParserContexts);
        this.CheckForTargetDirective(bimlFile, mainThread, parsedTemplate, templateHost);
        this.CheckForExtensionDirective(bimlFile, mainThread, parsedTemplate, templateHost);
        this.CheckForGlobalDirective(bimlFile, mainThread, parsedTemplate, templateHost);
      }
      else
      {
        this.ThreadSafeSetHasTransformer(mainThread, bimlFile, false);
        this.ThreadSafeSetHasExtension(mainThread, bimlFile, false, null, null, null);
        // These defaults match those CheckForGlobalDirective uses when a global directive has no
        // attributes.
        this.ThreadSafeSetIsGlobalInclude(mainThread, bimlFile, false, GlobalIncludeLocation.PreIncludes, 1, GlobalIncludeScope.All, true, true);
      }
    }

    /// <summary>
    /// Uses the first directive named target, compared case-sensitively. Documentation is the text
    /// of every annotation directive whose annotationtype is "documentation" in any case, one line
    /// each. The merge mode comes from the target directive, else from the template directive, else
    /// RootAdd. If the type attribute is missing or does not resolve, the file is still flagged as
    /// a transformer.
    /// </summary>
    private void CheckForTargetDirective(BimlFile bimlFile, Thread mainThread, ParsedTemplate parsedTemplate, LoweringTemplateHost templateGenerator)
    {
      Directive directive = parsedTemplate.Directives.FirstOrDefault(item => item.Name == "target");
      if (directive != null)
      {
        this.ThreadSafeSetHasTransformer(mainThread, bimlFile, true);

        if (directive.Attributes.ContainsKey("type"))
        {
          string targetTypeName = templateGenerator.ResolveFriendlyTypeName(directive.Attributes["type"]);
          if (targetTypeName != null)
          {
            StringBuilder documentation = new StringBuilder();
            foreach (Directive annotation in parsedTemplate.Directives.Where(item => item.Name == "annotation"))
            {
              if (annotation.Attributes.ContainsKey("text"))
              {
                if (annotation.Attributes.ContainsKey("annotationtype") && "documentation".Equals(annotation.Attributes["annotationtype"], StringComparison.OrdinalIgnoreCase))
                {
                  documentation.AppendLine(annotation.Attributes["text"]);
                }
              }
            }

            string mergeMode = "RootAdd";
            Directive templateDir = parsedTemplate.Directives.FirstOrDefault(item => item.Name == "template");
            if (directive.Attributes.ContainsKey("mergemode"))
            {
              mergeMode = directive.Attributes["mergemode"];
            }
            else if (templateDir != null && templateDir.Attributes.ContainsKey("mergemode"))
            {
              mergeMode = templateDir.Attributes["mergemode"];
            }
            
            this.AddTransformerBimlScriptTargetTypeMapping(mainThread, bimlFile, targetTypeName, mergeMode, documentation.ToString());
          }
        }
      }
      else
      {
        this.ThreadSafeSetHasTransformer(mainThread, bimlFile, false);
      }
    }

    /// <summary>
    /// Registers a mapping only when both the bundle and extensionpoint attributes are present;
    /// target is optional. A file with an extension directive is flagged as an extension even when
    /// those attributes are missing, and then its names are null.
    /// </summary>
    private void CheckForExtensionDirective(BimlFile bimlFile, Thread mainThread, ParsedTemplate parsedTemplate, LoweringTemplateHost templateGenerator)
    {
      Directive extensionDirective = parsedTemplate.Directives.FirstOrDefault(item => item.Name == "extension");
      if (extensionDirective != null)
      {
        string extendedBundleName = null;
        string extendedBundleExtensionPoint = null;
        string extendedBundleExtensionTarget = null;
        if (extensionDirective.Attributes.ContainsKey("bundle") && extensionDirective.Attributes.ContainsKey("extensionpoint"))
        {
          extendedBundleName = extensionDirective.Attributes["bundle"];
          extendedBundleExtensionPoint = extensionDirective.Attributes["extensionpoint"];
          if (extensionDirective.Attributes.ContainsKey("target"))
          {
            extendedBundleExtensionTarget = extensionDirective.Attributes["target"];
          }

          if (extendedBundleName != null && extendedBundleExtensionPoint != null)
          {
            this.AddExtensionMapping(mainThread, bimlFile, extendedBundleName, extendedBundleExtensionPoint);
          }
        }

        this.ThreadSafeSetHasExtension(mainThread, bimlFile, true, extendedBundleName, extendedBundleExtensionPoint, extendedBundleExtensionTarget);
      }
      else
      {
        this.ThreadSafeSetHasExtension(mainThread, bimlFile, false, null, null, null);
      }
    }

    /// <summary>
    /// Each attribute is optional, and enum names are matched ignoring case. An attribute that
    /// fails to parse sets its value to the type's default (the enum's zero value, 0 or false)
    /// instead of keeping the default assigned above, because the TryParse methods write their out
    /// value on failure.
    /// </summary>
    private void CheckForGlobalDirective(BimlFile bimlFile, Thread mainThread, ParsedTemplate parsedTemplate, LoweringTemplateHost templateGenerator)
    {
      Directive globalDirective = parsedTemplate.Directives.FirstOrDefault(item => item.Name == "global");
      if (globalDirective != null)
      {
        GlobalIncludeLocation globalIncludeLocation = GlobalIncludeLocation.PreIncludes;
        int globalIncludeOrder = 1;
        GlobalIncludeScope globalIncludeScope = GlobalIncludeScope.All;
        bool globalIncludeActive = true;
        bool globalApplyToCallBimlScript = true;

        string locationVal;
        if (globalDirective.Attributes.TryGetValue("location", out locationVal))
        {
          Enum.TryParse(locationVal, true, out globalIncludeLocation); 
        }

        string orderVal;
        if (globalDirective.Attributes.TryGetValue("order", out orderVal))
        {
          Int32.TryParse(orderVal, out globalIncludeOrder);
        }

        string scopeVal;
        if (globalDirective.Attributes.TryGetValue("scope", out scopeVal))
        {
          Enum.TryParse(scopeVal, true, out globalIncludeScope);
        }

        string activeVal;
        if (globalDirective.Attributes.TryGetValue("active", out activeVal))
        {
          Boolean.TryParse(activeVal, out globalIncludeActive);
        }

        string applytocallbimlscriptVal;
        if (globalDirective.Attributes.TryGetValue("applytocallbimlscript", out applytocallbimlscriptVal))
        {
          Boolean.TryParse(applytocallbimlscriptVal, out globalApplyToCallBimlScript);
        }

        this.ThreadSafeSetIsGlobalInclude(mainThread, bimlFile, true, globalIncludeLocation, globalIncludeOrder, globalIncludeScope, globalIncludeActive, globalApplyToCallBimlScript);
      }
      else
      {
        this.ThreadSafeSetIsGlobalInclude(mainThread, bimlFile, false, GlobalIncludeLocation.PreIncludes, 1, GlobalIncludeScope.All, true, true);
      }
    }

    /// <summary>
    /// Tries each precompiled package in collection order, with a host built for that package, and
    /// returns the first non-null result.
    /// </summary>
    private bool TryGetPrecompiledBimlFile(ITierFilteredRootItem tierFilteredRootItem, BimlFile bimlFile, out TemplatingResults templatingResults)
    {
      foreach (BspcapRoot bspcapRootRoot in this.BimlScriptPrecompiledAssemblyPackages)
      {
        LoweringTemplateHost templateHost = Transformer.GetLoweringTemplateHost(false, true, this.BimlFiles, bimlFile.ParentBundleFile,
          bspcapRootRoot, tierFilteredRootItem, tierFilteredRootItem,
          tierFilteredRootItem.GetType(), bimlFile.TemplateExpansionValidationReporter,
          this._standardAssemblyReferences, this._standardImports, null);
        templatingResults = bspcapRootRoot.GetTemplatingResults(templateHost, bimlFile, true);
        if (templatingResults != null)
        {
          return true;
        }
      }

      templatingResults = null;
      return false;
    }

    /// <summary>
    /// Results come from a precompiled package first, then from the bundle cache, and otherwise
    /// from expanding the file's text, which is cached when the file belongs to a bundle. Expansion
    /// errors return null. A result flagged as guaranteed unchanged also returns null, but sets
    /// isResultGuaranteedUnchanged so the caller skips the merge.
    /// </summary>
    private IRootItem ParseBimlFileWithTier(BimlFile bimlFile, ITierFilteredRootItem tierFilteredRootItem, UnboundReferences unboundReferences, out bool isResultGuaranteedUnchanged)
    {
      isResultGuaranteedUnchanged = false;
      TemplatingResults templatingResults;
      if (!this.TryGetPrecompiledBimlFile(tierFilteredRootItem, bimlFile, out templatingResults))
      {
        if (!bimlFile.IsInBundle || !this._cachedBimlFilesFromBundle.TryGetValue(bimlFile, out templatingResults))
        {
          bimlFile.TemplateExpansionValidationReporter.Reset();
          templatingResults = Transformer.GetExpandedTemplate(
            this.BimlFiles,
            bimlFile.ParentBundleFile,
            null,
            bimlFile.TemplateExpansionValidationReporter,
            bimlFile.Text,
            bimlFile.FilePath,
            tierFilteredRootItem,
            tierFilteredRootItem,
            this._standardAssemblyReferences,
            this._standardImports,
            null);
          bimlFile.TemplateExpansionValidationReporter.Report(bimlFile, templatingResults.Errors);

          if (bimlFile.IsInBundle)
          {
            this._cachedBimlFilesFromBundle[bimlFile] = templatingResults;
          }
        }
      }

      if (!templatingResults.Errors.HasErrors)
      {
        Transformer.UpdateIncrementalParserContext(this.BimlFiles, bimlFile, templatingResults.ReferencingFileNames, this._bimlFileIncrementalParserContexts);

        TranslatedTextMappings textMappings;
        // Running the compiled template produces the expanded text and the mappings from source
        // positions to expanded positions, which are stored on the file.
        string expandedTemplate = templatingResults.CompiledTemplate.Run(out textMappings);
        bimlFile.SourceToTransformedMappings = textMappings;
        isResultGuaranteedUnchanged = templatingResults.IsResultGuaranteedUnchanged;
        if (!templatingResults.IsResultGuaranteedUnchanged)
        {
          var xmlSchemaSet = AstEngine.AstValidator != null && AstEngine.AstValidator.AstEngine != null ? AstEngine.AstValidator.AstEngine.XmlSchemaSet : null;
          // The expanded text is parsed into a new root, and its unbound references are collected
          // into the caller's collection for the merge.
          return Transformer.ParseRoot(bimlFile, expandedTemplate, this.DefaultXmlNamespace, this.RootItemType, unboundReferences, true, xmlSchemaSet, bimlFile.TemplateExpansionValidationReporter);
        }
      }

      return null;
    }

    /// <summary>
    /// Async merges run through Invoke on the main thread's dispatcher, which blocks the worker
    /// until the merge has finished. If the main thread has no dispatcher, no merge happens.
    /// </summary>
    private void SynchronizeAst(Thread mainThread, BimlFile bimlFile, IFrameworkItem source, UnboundReferences sourceUnboundReferences, bool isAsync)
    {
      if (isAsync)
      {
        Dispatcher dispatcher = Dispatcher.FromThread(mainThread);
        if (dispatcher != null)
        {
          dispatcher.Invoke(this._synchronizationAstDelegate, bimlFile, source, sourceUnboundReferences);
        }
      }
      else
      {
        this.SynchronizeAst(bimlFile, source, sourceUnboundReferences);
      }
    }

    /// <summary>
    /// The previous IsInMerge value is restored rather than set to false, so a merge nested in
    /// AddToProject's own merge leaves the outer state intact.
    /// </summary>
    private void SynchronizeAst(BimlFile bimlFile, IFrameworkItem source, UnboundReferences sourceUnboundReferences)
    {
      bool old = VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems;
      VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems = true;
      bool oldIsInMerge = this.IsInMerge;
      this.IsInMerge = true;
      MergeWithBinding(bimlFile, source, RootItem, sourceUnboundReferences, UnboundReferences);
      this.IsInMerge = oldIsInMerge;
      VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems = old;
    }

    /// <summary>
    /// Merges the parsed tree into the target first, then merges the bindings, so references can
    /// resolve against the updated symbol table.
    /// </summary>
    public static void MergeWithBinding(BimlFile bimlFile, IFrameworkItem source, IFrameworkItem target, UnboundReferences sourceUnboundReferences, UnboundReferences targetUnboundReferences)
    {
      target.MergeFrom(source, sourceUnboundReferences, true);
      MergeBindings(bimlFile, target.SymbolTableProvider.SymbolTable, sourceUnboundReferences, targetUnboundReferences, true);
    }

    /// <summary>
    /// With a file, that file's unbound references in the target are replaced wholesale by the
    /// source references. Without one, the source references are added to the target. Everything is
    /// then resolved. With forceNull, ForceNull is called on every binding still in the target,
    /// iterating over a snapshot.
    /// </summary>
    public static void MergeBindings(BimlFile bimlFile, SymbolTable symbolTable, UnboundReferences sourceUnboundReferences, UnboundReferences targetUnboundReferences, bool forceNull)
    {
      if (bimlFile != null)
      {
        targetUnboundReferences[bimlFile] = sourceUnboundReferences;
      }
      else
      {
        foreach (BindingItem reference in sourceUnboundReferences)
        {
          targetUnboundReferences.Add(reference);
        }
      }

      targetUnboundReferences.ResolveAll(symbolTable);

      if (forceNull)
      {
        foreach (BindingItem br in targetUnboundReferences.ToList())
        {
          br.ForceNull();
        }
      }
    }

    /// <summary>
    /// Combines the added-files path with the root collection name of the node, one folder per
    /// collection.
    /// </summary>
    public string GetFolderName(IFrameworkItem astNode)
    {
      return System.IO.Path.Combine(this._addedXmlFilesPath, RootItem.GetRootCollectionName(astNode));
    }

    /// <summary>
    /// Signals the worker to stop. The event is closed only if the thread has already ended;
    /// otherwise it stays open for the worker's next wait.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
      if (disposing && this._stopParserEvent != null)
      {
        this._stopParserEvent.Set();
        if (!this._parserThread.IsAlive)
        {
          this._stopParserEvent.Close();
          this._stopParserEvent = null;
        }
      }
    }

    public bool IsInChangeNodeType
    {
      get
      {
        return this._changingNodeBimlFile != null;
      }
    }

    /// <summary>
    /// Must be followed by EndChangeNodeType before it is called again; a nested call throws. While
    /// the block is open, AddRootNodeBimlFile appends nodes to this file's document instead of
    /// creating files.
    /// </summary>
    internal void StartChangeNodeType(BimlFile bimlFile)
    {
      if (this._changingNodeBimlFile != null)
      {
        throw new InvalidOperationException("Already inside a StartChangeNodeType block.  Calls to this method must be followed by a call to EndChangeNodeType prior to subsequent calls.");
      }

      this._changingNodeBimlFile = bimlFile;
    }

    internal void EndChangeNodeType()
    {
      this._changingNodeBimlFile = null;
    }

    /// <summary>
    /// Matches on IsAssignableFrom, so transformers registered for a base type or interface of
    /// targetType are returned too. Each call returns a new list.
    /// </summary>
    public IEnumerable<Tuple<Type, string, string, BimlFile>> GetTransformers(Type targetType)
    {
      List<Tuple<Type, string, string, BimlFile>> transformers = new List<Tuple<Type, string, string, BimlFile>>();
      foreach (var mapping in this._typeToTransformerMapping.Where(item => item.Key.IsAssignableFrom(targetType)))
      {
        transformers.AddRange(mapping.Value);
      }

      return transformers;
    }

    /// <summary>
    /// Returns an empty list when the extension point has no bundle file or no extension is
    /// registered under the bundle and point names.
    /// </summary>
    public IEnumerable<BimlFile> GetExtensions(BundleExtensionPoint bundleExtensionPoint)
    {
      List<BimlFile> extensions = new List<BimlFile>();
      if (bundleExtensionPoint.BundleFile != null)
      {
        string key = bundleExtensionPoint.BundleFile.Name + "\\" + bundleExtensionPoint.Name;
        if (this._extensionPointToExtensionMapping.ContainsKey(key))
        {
          extensions.AddRange(this._extensionPointToExtensionMapping[key]);
        }
      }

      return extensions;
    }

    /// <summary>
    /// The thread whose dispatcher receives background merges and flag updates.
    /// </summary>
    Thread _parentThread;
    /// <summary>
    /// Guards the parse queue, the tier index and the manual refresh state. The refresh methods
    /// take it before calling the NoLock variant.
    /// </summary>
    object _parserQueueLock;
    /// <summary>
    /// Every non-template project file filed by tier. This set is never emptied by parsing; the
    /// queue is.
    /// </summary>
    SortedList<int, HashSet<BimlFile>> _tieredBimlFiles;
    /// <summary>
    /// Files waiting to be parsed, grouped by tier with keys in ascending order. Empty tiers are
    /// removed, so First() is always the lowest pending tier.
    /// </summary>
    SortedList<int, HashSet<BimlFile>> _tieredParseQueue;
    bool _hasManuallyRefreshedFiles;
    HashSet<BimlFile> _manuallyRefreshedBimlFiles;
    /// <summary>
    /// The lowest tier refreshed manually while suspended. Int32.MinValue after RefreshAll means
    /// every tier counts, and Int32.MaxValue means none is recorded.
    /// </summary>
    int _manualRefreshTier;
    /// <summary>
    /// Holds each file's incremental parser context, including its recorded tier and the paths it
    /// references and is referenced by. Both the queue logic and RemoveFromProject depend on these
    /// links.
    /// </summary>
    Dictionary<BimlFile, BimlFileIncrementalParserContext> _bimlFileIncrementalParserContexts;
    Thread _parserThread;
    ManualResetEvent _stopParserEvent;
    bool _isInAddRootNodeBimlFile;
    private delegate void SynchronizationAstDelegate(BimlFile bimlFile, IFrameworkItem source, UnboundReferences unboundReferences);
    SynchronizationAstDelegate _synchronizationAstDelegate;
    private readonly IEnumerable<string> _standardAssemblyReferences;
    private readonly IEnumerable<string> _standardImports;
    readonly Dictionary<Type, List<Tuple<Type, string, string, BimlFile>>> _typeToTransformerMapping;
    readonly Dictionary<string, List<BimlFile>> _extensionPointToExtensionMapping;
    Dictionary<BimlFile, TemplatingResults> _cachedBimlFilesFromBundle;
    bool _isInMerge;
    bool _isBackgroundProcessingSuspended;
    readonly string _addedXmlFilesPath;
    bool _constructing;
    bool _isInRefreshAll;
    bool _isProcessing;
    /// <summary>
    /// Set when anything above tier zero is queued. It makes ProcessParserQueue run a final
    /// ResolveAll after the queue drains.
    /// </summary>
    bool _greaterThanZeroTierUpdated;
    BimlFile _changingNodeBimlFile;

    /// <summary>
    /// Every set raises IsInMergeChanged, even when the value does not change.
    /// </summary>
    public bool IsInMerge
    {
      get { return this._isInMerge; }
      set
      {
        this._isInMerge = value;
        if (this.IsInMergeChanged != null)
        {
          this.IsInMergeChanged(this, null);
        }
      }
    }

    public bool EmitSingleFile { get; set; }

    public string DefaultXmlNamespace { get; private set; }

    public IRootItem RootItem { get; private set; }

    public Type RootItemType { get; private set; }

    public UnboundReferences UnboundReferences { get; private set; }

    public LanguageSettings LanguageSettings
    {
      get;
      private set;
    }

    public LanguageSettings BackgroundLanguageSettings
    {
      get;
      private set;
    }

    /// <summary>
    /// A live file is added as Source with BuildAction Live; any other file is added as Exclude
    /// with BuildAction Preprocess. Text is set before Add, so AddToProject queues the file with
    /// its contents already in place.
    /// </summary>
    public void AddBimlFile(string filePath, string contents, bool isLive)
    {
      var newFile = new BimlFile(isLive ? XmlIRDocumentType.Source : XmlIRDocumentType.Exclude, filePath);
      newFile.BuildAction = isLive ? BuildAction.Live : BuildAction.Preprocess;
      newFile.Text = contents;
      this.BimlFiles.Add(newFile);
    }

    /// <summary>
    /// Paths are matched with plain string equality, which is case-sensitive, and only the first
    /// match is removed.
    /// </summary>
    public void RemoveBimlFile(string filePath)
    {
      BimlFile file = this.BimlFiles.FirstOrDefault(i => i.FilePath == filePath);
      if (file != null)
      {
        this.BimlFiles.Remove(file);
      }
    }

    /// <summary>
    /// A missing file is added as Source with the given text. For an existing file, the text is
    /// replaced and IsDirty is cleared; NewBimlFile_SingletonPropertyChanged listens for that
    /// IsDirty change to requeue files with scripts and Template files.
    /// </summary>
    public void AddOrUpdateBimlFile(string filePath, string contents)
    {
      BimlFile file = this.BimlFiles.FirstOrDefault(i => i.FilePath == filePath);

      if (file == null)
      {
        var newFile = new BimlFile(XmlIRDocumentType.Source, filePath);
        newFile.Text = contents;
        this.BimlFiles.Add(newFile);
      }
      else
      {
        file.Text = contents;
        file.IsDirty = false;
      }
    }

    public void UpdateBimlFile(string filePath, string contents)
    {
      BimlFile file = this.BimlFiles.FirstOrDefault(i => i.FilePath == filePath);

      if (file != null)
      {
        file.Text = contents;
        file.IsDirty = false;
      }
    }

    /// <summary>
    /// Looks the file up by exact path and hands it to SoftRefresh, which requeues only Source
    /// files.
    /// </summary>
    public void SoftReloadBimlFile(string filePath)
    {
      BimlFile file = this.BimlFiles.FirstOrDefault(i => i.FilePath == filePath);
      if (file != null)
      {
        this.SoftRefresh(file);
      }
    }

    /// <summary>
    /// Only the file object's FilePath changes here.
    /// </summary>
    public void UpdateBimlFileName(string filePath, string newFilePath)
    {
      BimlFile file = this.BimlFiles.FirstOrDefault(i => i.FilePath == filePath);

      if (file != null)
      {
        file.FilePath = newFilePath;
      }
    }

    /// <summary>
    /// Only the exact string "Live" selects Live and Source. Any other value selects Preprocess and
    /// Exclude. The EmitType change reaches NewBimlFile_SingletonPropertyChanged, which removes the
    /// file's items from the model or queues it again.
    /// </summary>
    public void UpdateBimlFileBuildAction(string filePath, string buildAction)
    {
      BimlFile file = this.BimlFiles.FirstOrDefault(i => i.FilePath == filePath);

      if (file != null)
      {
        file.BuildAction = buildAction == "Live" ? BuildAction.Live : BuildAction.Preprocess;
        file.EmitType = buildAction == "Live" ? XmlIRDocumentType.Source : XmlIRDocumentType.Exclude;
      }
    }
  }
}
