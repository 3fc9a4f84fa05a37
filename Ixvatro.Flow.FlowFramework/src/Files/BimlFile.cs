/*
 * Represents one Biml file in a project and keeps three views of it in step: its raw text (held in
 * memory, read from disk, or taken from a fixed static text), a parsed XDocument, and settings
 * scanned from template directives such as tier, bundle extension and global include options.
 * Setting Text rescans the directives and, for text without templates, parses it again into the
 * XDocument; editing the cached XDocument writes its serialized form back into Text through the
 * Changed handler. Several guard flags keep these two directions from feeding each other and keep
 * internal loads from marking the file dirty. Flags chosen at construction decide whether text is
 * always read from disk and whether the XDocument is parsed again on every read instead of cached.
 * Property changes go through VulcanOnPropertyChanged, and separate events report changes to text,
 * parseability, pending parses and template status.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Security.Cryptography;
using System.Security.Permissions;
using System.Text;
using System.Text.RegularExpressions;


using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Flow.FlowFramework.Validation;
using Ixvatro.Utility.Extensions;
using Ixvatro.Utility.Files;
using Ixvatro.Utility.ComponentModel;
using Ixvatro.Utility.TextTemplating.Engine;

namespace Ixvatro.Flow.FlowFramework.Files {
    public class BimlFile : FileBase, IFlowFileChanged, IFlowFile, ITextFile {
        /// <summary>
        /// Directive scanners used by ComputeTemplateProperties: the outer patterns find a whole
        /// template, extension or global directive, and the attribute patterns then run only over
        /// that directive's text. Because .* is greedy and does not cross line ends, a directive
        /// match runs to the last #&gt; on its line. All patterns ignore case, so TIER="2" is read
        /// like tier="2".
        /// </summary>
        private static readonly Regex _templateRegex = new Regex(@"<#@\s*template\s(.*)#>", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        private static readonly Regex _templateTierRegex = new Regex(@"tier=""(-?\d+)""", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        /// <summary>
        /// Used only by GetMergeMode, which searches the whole text for it rather than a single
        /// directive.
        /// </summary>
        private static readonly Regex _templateMergeModeRegex = new Regex(@"mergemode=""(\w+)""", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        private static readonly Regex _extensionRegex = new Regex(@"<#@\s*extension\s(.*)#>", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        /// <summary>
        /// Requires a dotted name, so bundle="Core.bimlb" yields Core.bimlb, while bundle="Core"
        /// does not match and ExtendedBundleName is reset to null.
        /// </summary>
        private static readonly Regex _extensionBundleRegex = new Regex(@"bundle=""(\w+\.\w+)""", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        private static readonly Regex _extensionExtensionPointRegex = new Regex(@"extensionpoint=""([^""]*)""", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        private static readonly Regex _extensionTargetRegex = new Regex(@"target=""([^""]*)""", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        private static readonly Regex _globalRegex = new Regex(@"<#@\s*global\s(.*)#>", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        private static readonly Regex _globalLocationRegex = new Regex(@"location=""([^""]*)""", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        private static readonly Regex _globIncludeOrderRegex = new Regex(@"order=""([^""]*)""", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        private static readonly Regex _globalScopeRegex = new Regex(@"scope=""([^""]*)""", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        private static readonly Regex _globalActiveRegex = new Regex(@"active=""([^""]*)""", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        private static readonly Regex _globalApplyToCallBimlScriptRegex = new Regex(@"applytocallbimlscript=""([^""]*)""", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        /// <summary>
        /// Backing fields for the observable properties below; their setters compare, store, then
        /// raise VulcanOnPropertyChanged with the old and new values.
        /// </summary>
        private BuildAction _buildAction;
        private XmlIRDocumentType _emitType;
        private bool _dirty;
        private bool _documentLoadable;
        private bool _parseable;
        private bool _parsePending;

        /// <summary>
        /// Set while Text is rebuilt from the XDocument. The Text setter then reports the change as
        /// coming from the document, and AttemptLoadXDocumentFromText keeps the existing document
        /// instead of parsing it again.
        /// </summary>
        private bool _documentChanging;
        /// <summary>
        /// True while the Text setter runs or while sync is suspended. OnMasterXDocumentChanged
        /// ignores document edits while it is set, which breaks the loop from text to document and
        /// back to text.
        /// </summary>
        private bool _textChanging;

        private string _text;
        private XDocument _document;

        /// <summary>
        /// _hasTemplate is normally derived from whether the text contains &lt;#.
        /// _isHasTemplateCached lets the getter for files backed by disk read the file only once.
        /// </summary>
        private bool _hasTemplate;
        private bool _isHasTemplateCached;
        private string _staticText;
        private int _tier;
        private bool _hasBimlDocSchemaGraphExtension;
        private bool _hasTransformer;
        private bool _hasTransformerExtension;
        private bool _isBundleExtension;
        private string _extendedBundleName;
        private string _extendedBundleExtensionPoint;
        private string _extendedBundleExtensionTarget;
        private bool _isGlobalInclude;
        private GlobalIncludeLocation _globalIncludeLocation;
        private int _globalIncludeOrder;
        private GlobalIncludeScope _globalIncludeScope;
        private bool _globalIncludeActive;
        private bool _globalApplyToCallBimlScript;
        /// <summary>
        /// Guard flags. The first keeps the Text setter from parsing the supplied default document
        /// again during Load. The third keeps loading and unloading for editing from marking the
        /// file dirty or raising text events.
        /// </summary>
        private bool _isInConstructorXDocumentLoad;
        private bool _isInMemoryOnly;
        private bool _isInLoadForEditChange;

        /// <summary>
        /// Friendly name of the file type.
        /// </summary>
        public static string FriendlyTypeName {
            get {
                return "Biml File";
            }
        }

        /// <summary>
        /// Defaults to a document holding only an empty Biml root element in the Biml namespace.
        /// Load uses it when no file exists at the path.
        /// </summary>
        public BimlFile(XmlIRDocumentType type, string path, bool bimlFileMember) : this(type, path, bimlFileMember, new XDocument(new XElement(XName.Get("Biml", "http://schemas.ixvatro.com/biml.xsd")))) { }
        public BimlFile(XmlIRDocumentType type, string path, bool bimlFileMember, bool supportIncrementalXmlEmission, bool alwaysReadTextFromDisk, bool alwaysLoadXDocumentFromText) : this(type, path, bimlFileMember, new XDocument(new XElement(XName.Get("Biml", "http://schemas.ixvatro.com/biml.xsd"))), supportIncrementalXmlEmission, alwaysReadTextFromDisk, alwaysLoadXDocumentFromText) { }
        /// <summary>
        /// Caches the XDocument and keeps text in memory instead of reading it from disk on every
        /// access.
        /// </summary>
        public BimlFile(XmlIRDocumentType type, string path, bool bimlFileMember, XDocument document) : this(type, path, bimlFileMember, document, true, false, false) { }

        /// <summary>
        /// Every public overload ends here. The extension checks run on the path before any text is
        /// loaded, so IsTransformer is already correct when Load sets Text and the BuildAction
        /// rules consult it.
        /// </summary>
        BimlFile(XmlIRDocumentType type, string path, bool bimlFileMember, XDocument document, bool supportIncrementalXmlEmission, bool alwaysReadTextFromDisk, bool alwaysLoadXDocumentFromText) : base(path) {
            IsInXmlIR = bimlFileMember;
            SupportIncrementalXmlEmission = supportIncrementalXmlEmission;
            AlwaysReadTextFromDisk = alwaysReadTextFromDisk;
            AlwaysLoadXDocumentFromText = alwaysLoadXDocumentFromText;
            _emitType = type;
            FilePath = path;
            _tier = 0;
            _hasTransformer = false;
            // Example: a path ending in .BimlT counts as a transformer here because the comparison
            // ignores case. A null path has no extension and gives false.
            _hasTransformerExtension = string.Equals(Path.GetExtension(FilePath), ".bimlt", StringComparison.OrdinalIgnoreCase);
            _hasBimlDocSchemaGraphExtension = FilePath != null && FilePath.EndsWith(".schemagraph.bimldoc", StringComparison.OrdinalIgnoreCase);

            TemplateExpansionValidationReporter = new ValidationReporter();

            // In the mode that parses on every read, the supplied document is ignored and nothing
            // is read now; the file is only flagged loadable, and each read of XDocument parses
            // Text anew. Otherwise a document is required, either to be replaced by the file's
            // text or to serve as the content of a file that does not exist yet.
            if (!AlwaysLoadXDocumentFromText) {
                if (document != null) {
                    Load(document);
                } else {
                    throw new InvalidOperationException("Error: BimlFile: XDocument should not be null if cacheDocument is set to false.");
                }
            } else {                
                IsXDocumentLoadable = true;
            }
        }

        [EnvironmentPermission(SecurityAction.LinkDemand, Unrestricted = true)]
        public BimlFile(XmlIRDocumentType type, string path) : this(type, path, true) { }

        [EnvironmentPermission(SecurityAction.LinkDemand, Unrestricted = true)]
        public BimlFile(XmlIRDocumentType type) : this(type, null) { }

        /// <summary>
        /// Example trace: this chain ends with a Source file, a null path and the default document.
        /// File.Exists(null) is false, so Load keeps the default document and uses its serialized
        /// text.
        /// </summary>
        public BimlFile() : this(XmlIRDocumentType.Source) { }

        /// <summary>
        /// Hashes the UTF-8 bytes of Text, so the hash follows static text and edits held in memory
        /// rather than the bytes on disk. If reading or encoding Text throws, as it does for null
        /// text, the base class hash is used instead.
        /// </summary>
        protected override byte[] CalculateSha1Hash() {
            try {
                return SHA1.Create().ComputeHash(Encoding.UTF8.GetBytes(Text));
            } catch (Exception) {
                // NOP
            }
            return base.CalculateSha1Hash();
        }

        /// <summary>
        /// When set, the file is treated as part of that bundle: viewing its code is disabled, and
        /// LineCount counts from Text rather than from the path on disk.
        /// </summary>
        public BundleFile ParentBundleFile { get; set; }
        public Ixvatro.Utility.TextTemplating.TranslatedTextMappings SourceToTransformedMappings { get; set; }

        /// <summary>
        /// Counts lines from static text first, then from the file on disk, then from Text. The two
        /// counting methods differ at the end: static text of two lines that each end in a newline
        /// splits into three entries, the last one empty, while ReadLine over the same text counts
        /// two.
        /// </summary>
        public int LineCount { 
            get {
                if (HasStaticText) {
                    return StaticText.Split(new[] { Environment.NewLine }, StringSplitOptions.None).Length;
                }

                int count = 0;
                if (ParentBundleFile == null && File.Exists(FilePath)) {
                    using (StreamReader reader = File.OpenText(FilePath)) {
                        while (reader.ReadLine() != null) {
                            count++;
                        }
                    }
                } else {
                    using (StringReader reader = new StringReader(Text)) {
                        while (reader.ReadLine() != null) {
                            count++;
                        }
                    }
                }

                return count;
            }
        }

        /// <summary>
        /// For files backed by disk, the first read scans the whole file for &lt;# and caches the
        /// answer. Later reads, and reads for all other files, return the stored value, which the
        /// Text and StaticText setters update.
        /// </summary>
        public bool HasTemplate { 
            get {
                if (!IsInMemoryOnly && AlwaysReadTextFromDisk && !_isHasTemplateCached && !StringChecker.IsNullOrWhiteSpace(FilePath)) {
                    _isHasTemplateCached = true;          
                    _hasTemplate = File.ReadAllText(FilePath).Contains("<#");                    
                }
                return _hasTemplate;
            } 
            // Does not clear the disk cache flag, so a value set here is what later reads return.
            // FromTemplateChanged is raised before the property change notification.
            set {
                if (_hasTemplate != value) {
                    bool oldValue = _hasTemplate;
                    _hasTemplate = value;
                    OnFromTemplateChanged();
                    VulcanOnPropertyChanged("HasTemplate", oldValue, _hasTemplate);
                }
            } 
        }

        /// <summary>
        /// Recomputes the flags derived from the path and raises IsTransformer only if the combined
        /// value flipped. Example: renaming a.biml to a.bimlt while HasTransformer is false raises
        /// a change from false to true.
        /// </summary>
        public override void OnFilePathChanged() {
            bool wasTransformer = IsTransformer;
            _hasTransformerExtension = Path.GetExtension(FilePath) == ".bimlt";
            _hasBimlDocSchemaGraphExtension = FilePath != null && FilePath.EndsWith(".schemagraph.bimldoc", StringComparison.OrdinalIgnoreCase);
            if (wasTransformer != IsTransformer) {
                VulcanOnPropertyChanged("IsTransformer", wasTransformer, IsTransformer);
            }
            // Bundle extensions are pinned to StaticText again after every path change.
            if (_isBundleExtension)
            {
                BuildAction = BuildAction.StaticText;
            } 
            base.OnFilePathChanged();
        }

        /// <summary>
        /// IsTransformer also depends on the .bimlt extension. Toggling this property on a .bimlt
        /// file changes HasTransformer but raises no IsTransformer change.
        /// </summary>
        public bool HasTransformer {
            get {
                return _hasTransformer;
            }
            set {
                if (_hasTransformer != value) {
                        bool previousHasTransformerValue = _hasTransformer;
                    bool previousIsTransformerValue = IsTransformer;
                    _hasTransformer = value;
                    VulcanOnPropertyChanged("HasTransformer", previousHasTransformerValue, _hasTransformer);
                    if (previousIsTransformerValue != IsTransformer) {
                        VulcanOnPropertyChanged("IsTransformer", previousIsTransformerValue, IsTransformer);
                    }
                    if (_isBundleExtension) {
                        BuildAction = BuildAction.StaticText;
                    }                        
                }
            }
        }

        /// <summary>
        /// True only for *.schemagraph.bimldoc files that are neither transformers nor global
        /// includes.
        /// </summary>
        public bool IsBimlDocSchemaGraph {             
            get {
                return _hasBimlDocSchemaGraphExtension && !IsTransformer && !IsGlobalInclude;
            }
        }

        public bool IsTransformer {
            get {
                return _hasTransformerExtension || _hasTransformer;
            }
        }

        /// <summary>
        /// Usually set by ComputeTemplateProperties when an extension directive is found. Turning
        /// it on forces BuildAction to StaticText, which in turn sets EmitType to Template; turning
        /// it off leaves BuildAction as it was.
        /// </summary>
        public bool IsBundleExtension {
            get {
                return _isBundleExtension;
            }
            set {
                if (_isBundleExtension != value) {
                    bool oldValue = _isBundleExtension;
                    _isBundleExtension = value;
                    VulcanOnPropertyChanged("IsBundleExtension", oldValue, _isBundleExtension);
                    if (_isBundleExtension) {
                        BuildAction = BuildAction.StaticText;
                    }                        
                }
            }
        }

        public string ExtendedBundleName { 
            get {
                return _extendedBundleName;
            }
            set {
                if (_extendedBundleName != value) {
                    string oldValue = _extendedBundleName;
                    _extendedBundleName = value;
                    VulcanOnPropertyChanged("ExtendedBundleName", oldValue, _extendedBundleName);
                }
            }
        }

        public string ExtendedBundleExtensionPoint {
            get {
                return _extendedBundleExtensionPoint;
            }
            set {
                if (_extendedBundleExtensionPoint != value) {
                    string oldValue = _extendedBundleExtensionPoint;
                    _extendedBundleExtensionPoint = value;
                    VulcanOnPropertyChanged("ExtendedBundleExtensionPoint", oldValue, _extendedBundleExtensionPoint);
                }
            }
        }

        /// <summary>
        /// Kept in step by the ExtendedBundleExtensionTarget setter. It also has a public setter of
        /// its own, so it can change without the target string changing.
        /// </summary>
        public IList<string> ExtendedBundleExtensionTargetList { get;set; }

        public string ExtendedBundleExtensionTarget {
            get {
                return _extendedBundleExtensionTarget;
            }
            set {
                if (_extendedBundleExtensionTarget != value) {
                    string oldValue = _extendedBundleExtensionTarget;
                    _extendedBundleExtensionTarget = value;
                    IList<string> oldCollection = ExtendedBundleExtensionTargetList;
                    // Splits on semicolons and commas and drops empty pieces. Example: a;b,,c
                    // gives a, b and c. An empty string gives an empty list, and null gives a null
                    // list.
                    ExtendedBundleExtensionTargetList = _extendedBundleExtensionTarget == null ? null : new List<string>(_extendedBundleExtensionTarget.Split(new char[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries));
                    VulcanOnPropertyChanged("ExtendedBundleExtensionTarget", oldValue, _extendedBundleExtensionTarget);
                    VulcanOnPropertyChanged("ExtendedBundleExtensionTargetList", oldCollection, ExtendedBundleExtensionTargetList);
                }
            }
        }

        /// <summary>
        /// Turning this on forces BuildAction to StaticText, as for bundle extensions; turning it
        /// off leaves BuildAction unchanged.
        /// </summary>
        public bool IsGlobalInclude {
            get {
                return _isGlobalInclude;
            }
            set {
                if (_isGlobalInclude != value) {
                    bool oldValue = _isGlobalInclude;
                    _isGlobalInclude = value;
                    VulcanOnPropertyChanged("IsGlobalInclude", oldValue, _isGlobalInclude);
                    if (_isGlobalInclude) {
                        BuildAction = BuildAction.StaticText;
                    } 
                }
            }
        }

        /// <summary>
        /// The GlobalInclude settings are filled from the attributes of a global directive.
        /// ComputeTemplateProperties resets each missing one to its default: BeforeCallBimlScript
        /// location, order 1, Solution scope, active true, and applied to CallBimlScript true.
        /// </summary>
        public GlobalIncludeLocation GlobalIncludeLocation {
            get {
                return _globalIncludeLocation;
            }
            set {
                if (_globalIncludeLocation != value) {
                    GlobalIncludeLocation oldValue = _globalIncludeLocation;
                    _globalIncludeLocation = value;
                    VulcanOnPropertyChanged("GlobalIncludeLocation", oldValue, _globalIncludeLocation);
                }
            }
        }

        public int GlobalIncludeOrder {
            get {
                return _globalIncludeOrder;
            }
            set {
                if (_globalIncludeOrder != value) {
                    int oldValue = _globalIncludeOrder;
                    _globalIncludeOrder = value;
                    VulcanOnPropertyChanged("GlobalIncludeOrder", oldValue, _globalIncludeOrder);
                }
            }
        }

        public GlobalIncludeScope GlobalIncludeScope {
            get {
                return _globalIncludeScope;
            }
            set {
                if (_globalIncludeScope != value) {
                    GlobalIncludeScope oldValue = _globalIncludeScope;
                    _globalIncludeScope = value;
                    VulcanOnPropertyChanged("GlobalIncludeScope", oldValue, _globalIncludeScope);
                }
            }
        }

        public bool GlobalIncludeActive { 
            get {
                return _globalIncludeActive;
            }
            set {
                if (_globalIncludeActive != value) {
                    bool oldValue = _globalIncludeActive;
                    _globalIncludeActive = value;
                    VulcanOnPropertyChanged("GlobalIncludeActive", oldValue, _globalIncludeActive);
                }
            }
        }
        
        public bool GlobalApplyToCallBimlScript {
            get {
                return _globalApplyToCallBimlScript;
            }
            set {
                if (_globalApplyToCallBimlScript != value) {
                    bool oldValue = _globalApplyToCallBimlScript;
                    _globalApplyToCallBimlScript = value;
                    VulcanOnPropertyChanged("GlobalApplyToCallBimlScript", oldValue, _globalApplyToCallBimlScript);
                }
            }
        }
        /// <summary>
        /// Created once in the constructor. The setter is private, so every caller shares this one
        /// reporter for as long as the file exists.
        /// </summary>
        public ValidationReporter TemplateExpansionValidationReporter { get; private set; }

        /// <summary>
        /// Read from the tier attribute of a template directive: 0 for text without templates, 1
        /// for a template with no usable tier, and otherwise the parsed value, which may be
        /// negative.
        /// </summary>
        public int Tier {
            get {
                return _tier;
            }
            private set {
                if (_tier != value) {
                    _tier = value;
                }
            }
        }

        /// <summary>
        /// Only BuildAction is handled. A BuildAction value is assigned and returns true, although
        /// the setter may still refuse it. A string naming a member is parsed case-sensitively and
        /// assigned, but the method still returns false. Any other name or value returns false with
        /// no change.
        /// </summary>
        public bool SetProperty(string propertyName, object value) {
            if (propertyName == "BuildAction") {
                string valueString = value as string;
                if (value is BuildAction) {
                    BuildAction = (BuildAction)value;
                    return true;
                }
                if (valueString != null) {
                    BuildAction newBuildAction;
                    if (Enum.TryParse(valueString, out newBuildAction)) {
                        BuildAction = newBuildAction;
                    }
                }
            }
            return false;
        }

        public bool OpenAfterLoad { get; set; }
        /// <summary>
        /// Files inside a bundle cannot have their code viewed.
        /// </summary>
        public bool CanUserViewCode {
            get {
                return ParentBundleFile == null;
            }
        }

        public bool IsInBundle {
            get {
                return ParentBundleFile != null;
            }
        }

        /// <summary>
        /// True only for files in a bundle whose name is one of the two listed names; the names are
        /// compared exactly, including case.
        /// </summary>
        public bool IsInBimlFlex {
            get {
                return ParentBundleFile != null && (ParentBundleFile.Name == "BimlFlex.bimlb" || ParentBundleFile.Name == "BimlFlexDebug.bimlb");
            }
        }

        public BuildAction BuildAction {
            get {
                return _buildAction;
            }
            set {
                if (_buildAction != value) {
                    // Don't allow BuildAction to be taken away.
                    if ((IsBundleExtension || IsTransformer || IsGlobalInclude) && value == BuildAction.None) {
                        return;
                    }

                    BuildAction oldValue = _buildAction;
                    _buildAction = value;
                    VulcanOnPropertyChanged("BuildAction", oldValue, value);
                    // EmitType follows only two actions: None maps to Source and StaticText maps
                    // to Template. Other actions leave EmitType as it is. The BuildAction change
                    // has already been raised by this point.
                    switch (_buildAction) {
                        case BuildAction.None:
                            EmitType = XmlIRDocumentType.Source;
                            break;
                        case BuildAction.StaticText:
                            EmitType = XmlIRDocumentType.Template;
                            break;
                        default:
                            break;
                    }
                }
            }
        }

        public bool SupportIncrementalXmlEmission { get; private set; }

        /// <summary>
        /// When true, Text always reads the file from disk, the Text setter does nothing, and
        /// HasTemplate scans the file once.
        /// </summary>
        public bool AlwaysReadTextFromDisk { get; private set; }

        /// <summary>
        /// When true, no XDocument is cached: the XDocument setter does nothing, and each read
        /// parses Text into a new instance, so edits made to a returned document are not kept.
        /// </summary>
        public bool AlwaysLoadXDocumentFromText { get; private set; }

        public bool CachingDocument { get; private set; }

        /// <summary>
        /// False for bundle extensions, schema graphs, transformers, and files emitted as Exclude
        /// or Template. A BuildAction of StaticText therefore turns live updates off by way of
        /// EmitType.
        /// </summary>
        public bool TriggerLiveFileUpdates {
            get {
                return !IsBundleExtension && !IsBimlDocSchemaGraph && !IsTransformer && EmitType != XmlIRDocumentType.Exclude && EmitType != XmlIRDocumentType.Template;
            }
        }

        public XmlIRDocumentType EmitType {
            get {
                return _emitType;
            }
            set {
                if (_emitType != value) {
                    XmlIRDocumentType oldValue = _emitType;
                    _emitType = value;
                    VulcanOnPropertyChanged("EmitType", oldValue, value);
                }
            }
        }

        /// <summary>
        /// Any non-empty static text takes priority over both the in-memory text and the disk text
        /// in Text, LineCount and XDocument.
        /// </summary>
        public bool HasStaticText {
            get {
                return !string.IsNullOrEmpty(StaticText);
            }
        }

        public bool IsDirty {
            get {
                return _dirty;
            }
            set {
                if (_dirty != value) {
                    bool oldValue = _dirty;
                    _dirty = value;
                    VulcanOnPropertyChanged("IsDirty", oldValue, value);
                }
            }
        }

        /// <summary>
        /// Any change to this flag sets IsParseable to true, whichever way the flag changed.
        /// </summary>
        public bool IsInMemoryOnly {
            get {
                return _isInMemoryOnly;
            }
            set {
                if (!_isInMemoryOnly.Equals(value)) {
                    bool oldValue = _isInMemoryOnly;
                    _isInMemoryOnly = value;

                    VulcanOnPropertyChanged("IsInMemoryOnly", oldValue, _isInMemoryOnly);

                    IsParseable = true;
                }
            }
        }

        public bool IsInternalTextChange { get; set; }

        public bool IsInXmlIR { get; private set; }

        /// <summary>
        /// Raises the property change first and then ParseableChanged.
        /// </summary>
        public bool IsParseable {
            get {
                return _parseable;
            }
            set {
                if (!_parseable.Equals(value)) {
                    bool oldValue = _parseable;
                    _parseable = value;

                    VulcanOnPropertyChanged("IsParseable", oldValue, _parseable);
                    
                    OnParseableChanged();
                }
            }
        }

        /// <summary>
        /// Set by LoadForEditing and UnloadForEditing, and read when a pending parse finishes.
        /// </summary>
        public bool IsUnloadedForEditing { get; set; }

        public bool IsParsePending {
            get {
                return _parsePending;
            }
            set {
                if (!_parsePending.Equals(value)) {
                    bool oldValue = _parsePending;
                    _parsePending = value;

                    VulcanOnPropertyChanged("IsParsePending", oldValue, _parsePending);

                    OnParsePendingChanged();

                    // Once a pending parse finishes on a file that is unloaded for editing, the
                    // text and document it needed are dropped again, but only for plain disk
                    // files; static text, in-memory-only and template files keep theirs. The guard
                    // flag keeps this from marking the file dirty.
                    if (_parsePending == false && IsUnloadedForEditing && !HasStaticText && !IsInMemoryOnly && !HasTemplate) {
                        _isInLoadForEditChange = true;
                        XDocument = null;
                        Text = null;
                        _isInLoadForEditChange = false;
                    }

                }
            }
        }

        /// <summary>
        /// Setting it to false also makes the file unparseable. Setting it to true leaves
        /// IsParseable alone, except where the Text setter sets both.
        /// </summary>
        public bool IsXDocumentLoadable {
            get
            {
                return _documentLoadable;
            } 
            private set {
                if (!_documentLoadable.Equals(value)) {
                    bool oldValue = _documentLoadable;
                    _documentLoadable = value;

                    VulcanOnPropertyChanged("IsXDocumentLoadable", oldValue, _documentLoadable);

                    if (!_documentLoadable) {
                        IsParseable = false;
                    }
                }
            }
        }

        public XElement RootXElement { get; set; }

        public string StaticText {
            get {
                return _staticText;
            }
            set {
                if (_staticText != value) {
                    string oldValue = _staticText;
                    _staticText = value;

                    VulcanOnPropertyChanged("StaticText", oldValue, _staticText);

                    // HasTemplate must be set first because ComputeTemplateProperties scans only
                    // when it is true. Static text without templates is also tried as XML, which
                    // updates IsXDocumentLoadable.
                    HasTemplate = _staticText.Contains("<#");                      
                    ComputeTemplateProperties(_staticText);
                    if (!HasTemplate) {
                        AttemptLoadXDocumentFromText();
                    }
                }
            }
        }

        /// <summary>
        /// Picks its source in this order: non-empty static text, then the file on disk when
        /// AlwaysReadTextFromDisk is set, then the in-memory value, which is null while the file is
        /// unloaded for editing.
        /// </summary>
        public string Text {
            get {
                if (!HasStaticText) {
                    if (AlwaysReadTextFromDisk) {
                        return File.ReadAllText(FilePath);
                    }
                    return _text;
                }
                return StaticText;
            }
            set {
                // Writes are ignored for files backed by disk and while static text is present, so
                // Text keeps its value.
                if (!AlwaysReadTextFromDisk && !HasStaticText) {
                    _textChanging = true;
                    if (_text != value) {
                        // Changes made while loading or unloading for editing do not count as
                        // edits.
                        if (!_isInLoadForEditChange) {
                            IsDirty = true;
                        }
                        string oldValue = _text;
                        _text = value;
                        // The inherited hash is cleared because CalculateSha1Hash derives it from
                        // Text.
                        _sha1Hash = null;
                        // Setting null only clears the value: no template scan, no parse and no
                        // TextChanged event follow.
                        if (_text != null) {
                            // HasTemplate is set before ComputeTemplateProperties, which scans
                            // directives only when it is true. Template text is not valid XML, so
                            // it is marked loadable and parseable directly instead of being
                            // parsed.
                            HasTemplate = _text.Contains("<#");
                            ComputeTemplateProperties(_text);
                            if (HasTemplate) {
                                IsXDocumentLoadable = true; // Force the file to be loadable.
                                IsParseable = true;
                            } else if (!_isInConstructorXDocumentLoad && !AlwaysLoadXDocumentFromText) {
                                AttemptLoadXDocumentFromText();
                            }
                            if (!_isInLoadForEditChange) {
                                VulcanOnPropertyChanged("Text", oldValue, _text);
                                // Tells subscribers whether the change came from an XDocument edit
                                // or from direct text.
                                OnTextChanged(_documentChanging ? BimlFileTextChangedSource.XDocument : BimlFileTextChangedSource.RawText);
                            }
                        }
                    }
                }
                // Cleared on every exit, which also ends any suspension begun by
                // SuspendTextSyncFromXDocument.
                _textChanging = false;
            }
        }

        /// <summary>
        /// Reads the text from disk again for a plain file without templates, static text or
        /// in-memory-only status, and only when its Text is null. The guard flag keeps the file
        /// clean. A missing or unreadable file is ignored and leaves Text null; otherwise setting
        /// Text also parses the XDocument again.
        /// </summary>
        public void LoadForEditing() {
            _isInLoadForEditChange = true;
            IsUnloadedForEditing = false;
            if (!HasTemplate && !IsInMemoryOnly) {
                if (!HasStaticText) {
                    if (Text == null) {
                        try {
                            Text = File.ReadAllText(FilePath);
                        } catch (Exception) {
                            // NOP
                        }
                    }
                }
            }
            _isInLoadForEditChange = false;
        }

        /// <summary>
        /// Frees the in-memory text and document of a plain disk file; template, in-memory-only and
        /// static-text files keep their content. The guard flag keeps this from marking the file
        /// dirty.
        /// </summary>
        public void UnloadForEditing() {
            _isInLoadForEditChange = true;
            IsUnloadedForEditing = true;
            if (!HasTemplate && !IsInMemoryOnly) {
                if (!HasStaticText) {
                    XDocument = null;
                    Text = null;
                }
            }
            _isInLoadForEditChange = false;
        }

        /// <summary>
        /// In the mode that parses on every read, or while static text is present, each read parses
        /// Text into a fresh document, or returns null for template text; invalid XML makes
        /// XDocument.Parse throw to the caller. Otherwise the cached document is returned.
        /// </summary>
        public XDocument XDocument {
            get {
                if (AlwaysLoadXDocumentFromText || HasStaticText) {
                    if (HasTemplate) {
                        return null;
                    }
                    return XDocument.Parse(Text, LoadOptions.PreserveWhitespace | LoadOptions.SetLineInfo);
                } else {
                    return _document;
                }
            }

            set {
                // Moves the Changed subscription from the old document to the new one, so only the
                // current document writes back into Text. Ignored in the mode that parses on every
                // read.
                if (!AlwaysLoadXDocumentFromText && _document != value) {
                    XDocument oldValue = _document;
                    if (_document != null) {
                        _document.Changed -= OnMasterXDocumentChanged;
                    }
                    _document = value;
                    if (_document != null) {
                        _document.Changed += OnMasterXDocumentChanged;
                    }
                    VulcanOnPropertyChanged("XDocument", oldValue, _document);
                }
            }
        }


        /// <summary>
        /// While sync is suspended, edits to the XDocument are not copied into Text.
        /// </summary>
        public void SuspendTextSyncFromXDocument() {
            _textChanging = true;
        }

        /// <summary>
        /// Resumes sync and copies the current document into Text once, catching up on edits made
        /// while suspended. The handler ignores its null arguments.
        /// </summary>
        public void EnableTextSyncFromXDocument() {
            _textChanging = false;
            if (XDocument != null) {
                OnMasterXDocumentChanged(null, null);
            }
        }

        /// <summary>
        /// Parses Text into a new cached document and marks the file loadable; a parse failure
        /// marks it not loadable, and a change to not loadable also clears IsParseable. When the
        /// text came from the document itself, the existing document is kept so that the edited
        /// instance is not replaced.
        /// </summary>
        void AttemptLoadXDocumentFromText() {
            try {
                if (!_documentChanging || XDocument == null) {
                    XDocument = XDocument.Parse(Text, LoadOptions.PreserveWhitespace | LoadOptions.SetLineInfo);
                    IsXDocumentLoadable = true;
                } else {
                    IsXDocumentLoadable = true;
                }
            } catch {
                IsXDocumentLoadable = false;
            }
        }

        /// <summary>
        /// Scans the template, extension and global directives in text and updates the derived
        /// properties. The local flags record what was found, and everything not found is reset to
        /// its default at the end. Scanning runs only when HasTemplate is already true, so plain
        /// XML gets Tier 0 and no extension or global settings. Where an attribute repeats, the
        /// last match that parses wins.
        /// </summary>
        public void ComputeTemplateProperties(string text) {
            bool tierProcessed = false;
            bool isExtension = false, extensionProcessedBundle = false, extensionProcessedExtensionPoint = false, extensionProcessedTarget = false;
            bool isGlobal = false, globalProcessedLocation = false, globalProcessedOrder = false, globalProcessedScope = false, globalProcessedActive = false, globalProcessedApplyToCallBimlScript = false;
            if (text != null && HasTemplate) {
                foreach (Match match in _templateRegex.Matches(text)) {
                    if (match.Captures.Count > 0) {
                        foreach (Match tierMatch in _templateTierRegex.Matches(match.Captures[0].Value)) {
                            if (tierMatch.Groups.Count > 1) {
                                int tier;
                                // Example: a template directive with tier="20" gives Tier 20, and
                                // tier="-1" gives -1. A value too large for int fails TryParse and
                                // is skipped.
                                if (int.TryParse(tierMatch.Groups[1].Value, out tier)) {
                                    Tier = tier;
                                    tierProcessed = true;
                                }
                            }
                        }
                    }
                }

                foreach (Match match in _extensionRegex.Matches(text)) {
                    if (match.Captures.Count > 0) {
                        isExtension = true;
                        // Setting this forces BuildAction to StaticText.
                        IsBundleExtension = true;
                        foreach (Match extensionMatch in _extensionBundleRegex.Matches(match.Captures[0].Value)) {
                            if (extensionMatch.Groups.Count > 1) {
                                extensionProcessedBundle = true;
                                ExtendedBundleName = extensionMatch.Groups[1].Value;
                            }
                        }   
                        foreach (Match extensionMatch in _extensionExtensionPointRegex.Matches(match.Captures[0].Value)) {
                            if (extensionMatch.Groups.Count > 1) {
                                extensionProcessedExtensionPoint = true;
                                ExtendedBundleExtensionPoint = extensionMatch.Groups[1].Value;
                            }
                        }
                        foreach (Match extensionMatch in _extensionTargetRegex.Matches(match.Captures[0].Value)) {
                            if (extensionMatch.Groups.Count > 1) {
                                extensionProcessedTarget = true;
                                ExtendedBundleExtensionTarget = extensionMatch.Groups[1].Value;
                            }
                        }
                    }
                } 
                
                foreach (Match match in _globalRegex.Matches(text)) {
                    if (match.Captures.Count > 0) {
                        isGlobal = true;
                        // Setting this forces BuildAction to StaticText, and so EmitType to
                        // Template.
                        IsGlobalInclude = true;
                        foreach (Match globalMatch in _globalLocationRegex.Matches(match.Captures[0].Value)) {
                            if (globalMatch.Groups.Count > 1) {
                                try {
                                    GlobalIncludeLocation location;
                                    // Parsed ignoring case. An unknown name fails TryParse and is
                                    // skipped; if no match succeeds, the default location is
                                    // applied at the end.
                                    if (Enum.TryParse(globalMatch.Groups[1].Value.ToLowerInvariant(), true, out location)) {
                                        GlobalIncludeLocation = location;
                                        globalProcessedLocation = true;
                                    }
                                } catch (Exception) {
                                    // NOP
                                }
                            }
                        }

                        foreach (Match globIncludeMatch in _globIncludeOrderRegex.Matches(match.Captures[0].Value)) {
                            if (globIncludeMatch.Groups.Count > 1) {
                                try {
                                    int order;
                                    // Example: order="3" sets GlobalIncludeOrder to 3. order="x"
                                    // is skipped, and the default 1 applies unless another match
                                    // succeeds.
                                    if (int.TryParse(globIncludeMatch.Groups[1].Value.ToLowerInvariant(), out order)) {
                                        GlobalIncludeOrder = order;
                                        globalProcessedOrder = true;
                                    }
                                } catch (Exception) {
                                    // NOP
                                }
                            }
                        }
                        
                        foreach (Match globalMatch in _globalScopeRegex.Matches(match.Captures[0].Value)) {
                            if (globalMatch.Groups.Count > 1) {
                                try {
                                    GlobalIncludeScope scope;
                                    if (Enum.TryParse(globalMatch.Groups[1].Value.ToLowerInvariant(), true, out scope)) {
                                        GlobalIncludeScope = scope;
                                        globalProcessedScope = true;
                                    }
                                } catch (Exception) {
                                    // NOP
                                }
                            }
                        }

                        foreach (Match globalMatch in _globalActiveRegex.Matches(match.Captures[0].Value)) {
                            if (globalMatch.Groups.Count > 1) {
                                try {
                                    // The flag is set before parsing, so a value that bool.Parse
                                    // rejects, such as yes, is swallowed and keeps the previous
                                    // GlobalIncludeActive rather than the default true. Values
                                    // such as TRUE and false parse.
                                    globalProcessedActive = true;
                                    GlobalIncludeActive=bool.Parse(globalMatch.Groups[1].Value.ToLowerInvariant());                                    
                                } catch (Exception) {
                                    // NOP
                                }
                            }
                        }

                        foreach (Match globalMatch in _globalApplyToCallBimlScriptRegex.Matches(match.Captures[0].Value)) {
                            if (globalMatch.Groups.Count > 1) {
                                try {
                                    // Same order as for active: an unparsable value keeps the
                                    // previous setting instead of the default true.
                                    globalProcessedApplyToCallBimlScript = true;
                                    GlobalApplyToCallBimlScript = bool.Parse(globalMatch.Groups[1].Value.ToLowerInvariant());
                                } catch (Exception) {
                                    // NOP
                                }
                            }
                        }
                    }
                }

                // A template with no usable tier attribute gets tier 1.
                if (!tierProcessed) {
                    Tier = 1; // Default for NON-XML templates.
                    tierProcessed = true;
                }
            }

            // Reached with no tier only when text is null or HasTemplate is false, so those cases
            // get tier 0.
            if (!tierProcessed) {
                Tier = 0;
            } 
            // Resetting IsBundleExtension or IsGlobalInclude to false does not undo the StaticText
            // BuildAction they set earlier.
            if (!isExtension) {
                IsBundleExtension = false;
            } 
            if (!extensionProcessedBundle) {
                ExtendedBundleName = null;
            }
            if (!extensionProcessedExtensionPoint) {
                ExtendedBundleExtensionPoint = null;
            }
            if (!extensionProcessedTarget) {
                ExtendedBundleExtensionTarget = null;
            }
            if (!isGlobal) {
                IsGlobalInclude = false;
            }
            if (!globalProcessedLocation) {
                GlobalIncludeLocation = GlobalIncludeLocation.BeforeCallBimlScript;
            }
            if (!globalProcessedOrder) {
                GlobalIncludeOrder = 1;
            }
            if (!globalProcessedScope) {
                GlobalIncludeScope = GlobalIncludeScope.Solution;
            }
            if (!globalProcessedActive) {
                GlobalIncludeActive = true;
            }
            if (!globalProcessedApplyToCallBimlScript) {
                GlobalApplyToCallBimlScript = true;
            }
        }

        /// <summary>
        /// Copies only BuildAction from another Biml file, subject to the setter's rules, before
        /// the base metadata is copied.
        /// </summary>
        public override void CopyMetadata(ExplorerItem originalItem) {
            BimlFile originalBimlFile = originalItem as BimlFile;
            if (originalBimlFile != null) {
                BuildAction = originalBimlFile.BuildAction;
            }
            base.CopyMetadata(originalItem);
        }

        /// <summary>
        /// Searches the whole text for the first mergemode attribute and returns whatever
        /// EnumChecker.TryParse reports for it. With blank text or no attribute, mergeMode is Merge
        /// and the result is false. Only word characters are captured, so mergemode="a-b" does not
        /// match.
        /// </summary>
        public bool GetMergeMode(string text, out MergeMode mergeMode) {
            if (!string.IsNullOrWhiteSpace(text)) {
                foreach (Match match in _templateMergeModeRegex.Matches(text)) {
                    if (match.Groups.Count > 1) {
                        return EnumChecker.TryParse(match.Groups[1].Value, out mergeMode);
                    }
                }
            }
            mergeMode = MergeMode.Merge;
            return false;
        }

        /// <summary>
        /// When the file exists, its text replaces the supplied document and is parsed through the
        /// Text setter unless it is a template. Otherwise the supplied document is kept as it is
        /// and its serialized form becomes Text; the guard flag stops the Text setter from parsing
        /// it into another instance. Either way the file starts clean, since the Text setter marks
        /// it dirty.
        /// </summary>
        void Load(XDocument defaultXDocument) {
            if (File.Exists(FilePath)) {
                Text = File.ReadAllText(FilePath);
            } else {
                _isInConstructorXDocumentLoad = true;
                XDocument = defaultXDocument;
                Text = defaultXDocument.ToString(SaveOptions.OmitDuplicateNamespaces);
                _isInConstructorXDocumentLoad = false;
            }
            IsDirty = false;
        }

        /// <summary>
        /// Reads the text again only when the file exists, and clears the dirty flag; a missing
        /// file keeps the current text. The base reload runs in both cases.
        /// </summary>
        public override void Reload() {
            if (File.Exists(FilePath)) {
                Text = File.ReadAllText(FilePath);
                IsDirty = false;
            }
            base.Reload();
        }

        /// <summary>
        /// Writes Text as UTF-8 only when a file exists at the path. A failed write clears IsSaving
        /// and leaves IsDirty as it was. A path with no file is marked clean without writing, and
        /// an empty path changes nothing. Setting up the file watcher is tried every time.
        /// </summary>
        public void Save() {
            if (!System.String.IsNullOrEmpty(FilePath)) {
                if (File.Exists(FilePath)) {
                    try {

                        IsSaving = true;
                        File.WriteAllText(FilePath, Text, Encoding.UTF8);
                        IsDirty = false;
                    } catch (Exception) {
                        IsSaving = false;
                    }
                } else {
                    IsDirty = false;
                }
            }
            TryInitializeFileWatcher();
        }

        public override string ToString() {
            return Name;
        }

        /// <summary>
        /// Copies the edited document back into Text unless sync is suspended, a Text assignment is
        /// in progress, or the change infrastructure is disabled or in initial construction.
        /// _documentChanging marks the resulting text change as coming from the document and keeps
        /// the Text setter from parsing over it.
        /// </summary>
        void OnMasterXDocumentChanged(object sender, XObjectChangeEventArgs e) {
            if (!_textChanging && !VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure && !VulcanNotifyPropertyChanged.IsInitialConstruction) {
                _documentChanging = true;
                Text = XDocument.ToString(SaveOptions.OmitDuplicateNamespaces);
                _documentChanging = false;
            }
        }

        public event EventHandler<BimlFileTextChangedEventArgs> TextChanged;

        /// <summary>
        /// The event raisers run synchronously and do nothing when there are no subscribers.
        /// </summary>
        protected void OnTextChanged(BimlFileTextChangedSource bimlFileTextChangedSource) {
            if (TextChanged != null) {
                TextChanged(this, new BimlFileTextChangedEventArgs(bimlFileTextChangedSource));
            }
        }

        public event EventHandler<EventArgs> ParseableChanged;

        protected void OnParseableChanged() {
            if (ParseableChanged != null) {
                ParseableChanged(this, new EventArgs());
            }
        }

        public event EventHandler<EventArgs> ParsePendingChanged;

        protected void OnParsePendingChanged() {
            if (ParsePendingChanged != null) {
                ParsePendingChanged(this, new EventArgs());
            }
        }

        public event EventHandler<EventArgs> FromTemplateChanged;

        protected void OnFromTemplateChanged() {
            if (FromTemplateChanged != null) {
                FromTemplateChanged(this, new EventArgs());
            }
        }
    }
}
