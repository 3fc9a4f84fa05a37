using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Microsoft.CSharp;
using Microsoft.VisualBasic;
using Ixvatro.Utility.TextTemplating.Engine;

namespace Ixvatro.Utility.TextTemplating
{
    /// <summary>
    /// The settings of one template: the generated class, its language and references, and the
    /// values the template, output, target, extension and include directives give. A value that
    /// was never set reads as its default and is not copied by MergeFrom, so settings collected
    /// by several directive processors can be merged in any order without resetting each other.
    /// </summary>
    public class TemplateSettings
    {
        private const string GeneratedNamespace = "Ixvatro.Utility.TextTemplating";

        private static readonly Dictionary<string, CodeDomProvider> _codeDomProviders = new Dictionary<string, CodeDomProvider>();

        private readonly HashSet<string> _assemblies;
        private readonly HashSet<string> _imports;
        private CodeGeneratorOptions _codeGeneratorOptions;

        private string _language;
        private string _inherits;
        private CultureInfo _culture;
        private bool? _debug;
        private Encoding _encoding;
        private string _extension;
        private string _defaultCompilerVersion;
        private TemplateIncludeGlobals? _includeGlobals;
        private MergeMode? _mergeMode;
        private int? _tier;
        private bool? _addToHeadOfCollections;
        private bool? _automaticallyCreatePaths;
        private string _designerBimlPath;
        private bool? _optionStrict;
        private bool? _optionExplicit;
        private string _targetTypeName;
        private string _targetXPath;
        private bool? _requiresExactTargetTypeMatch;
        private string _bundleName;
        private string _extensionPointName;
        private string _extensionTargetName;

        /// <summary>
        /// Each instance names its own class, so templates compiled into one assembly never
        /// clash.
        /// </summary>
        public TemplateSettings()
        {
            this._assemblies = new HashSet<string>();
            this._imports = new HashSet<string>();
            this.Namespace = GeneratedNamespace;
            this.Name = "GeneratedTextTransformation" + Guid.NewGuid().ToString("N");
        }

        public string Namespace { get; private set; }

        public string Name { get; private set; }

        public string TypeName
        {
            get
            {
                return this.Namespace + "." + this.Name;
            }
        }

        /// <summary>
        /// Assembly references, as names or paths. Duplicates are kept once.
        /// </summary>
        public ICollection<string> Assemblies
        {
            get
            {
                return this._assemblies;
            }
        }

        public ICollection<string> Imports
        {
            get
            {
                return this._imports;
            }
        }

        /// <summary>
        /// One of C#, VB, C#v2.0, VBv2.0, C#v3.5, VBv3.5, C#v4.0 or VBv4.0. Null means C#.
        /// </summary>
        public string Language
        {
            get { return this._language; }
            set { this._language = value; }
        }

        public string Inherits
        {
            get { return this._inherits; }
            set { this._inherits = value; }
        }

        /// <summary>
        /// The culture expressions are formatted with. The default is the invariant culture.
        /// </summary>
        public CultureInfo Culture
        {
            get { return this._culture ?? CultureInfo.InvariantCulture; }
            set { this._culture = value; }
        }

        public bool Debug
        {
            get { return this._debug ?? false; }
            set { this._debug = value; }
        }

        public Encoding Encoding
        {
            get { return this._encoding ?? Encoding.UTF8; }
            set { this._encoding = value; }
        }

        public string Extension
        {
            get { return this._extension; }
            set { this._extension = value; }
        }

        /// <summary>
        /// The compiler version used when Language names none, such as "v4.0".
        /// </summary>
        public string DefaultCompilerVersion
        {
            get { return this._defaultCompilerVersion; }
            set { this._defaultCompilerVersion = value; }
        }

        public TemplateIncludeGlobals IncludeGlobals
        {
            get { return this._includeGlobals ?? TemplateIncludeGlobals.NotSpecified; }
            set { this._includeGlobals = value; }
        }

        public MergeMode MergeMode
        {
            get { return this._mergeMode ?? MergeMode.RootAdd; }
            set { this._mergeMode = value; }
        }

        /// <summary>
        /// Templates run in ascending tier order. A template that names no tier is in tier 1.
        /// </summary>
        public int Tier
        {
            get { return this._tier ?? 1; }
            set { this._tier = value; }
        }

        public bool AddToHeadOfCollections
        {
            get { return this._addToHeadOfCollections ?? false; }
            set { this._addToHeadOfCollections = value; }
        }

        public bool AutomaticallyCreatePaths
        {
            get { return this._automaticallyCreatePaths ?? false; }
            set { this._automaticallyCreatePaths = value; }
        }

        public string DesignerBimlPath
        {
            get { return this._designerBimlPath; }
            set { this._designerBimlPath = value; }
        }

        public bool OptionStrict
        {
            get { return this._optionStrict ?? false; }
            set { this._optionStrict = value; }
        }

        public bool OptionExplicit
        {
            get { return this._optionExplicit ?? false; }
            set { this._optionExplicit = value; }
        }

        public string TargetTypeName
        {
            get { return this._targetTypeName; }
            set { this._targetTypeName = value; }
        }

        public string TargetXPath
        {
            get { return this._targetXPath; }
            set { this._targetXPath = value; }
        }

        public bool RequiresExactTargetTypeMatch
        {
            get { return this._requiresExactTargetTypeMatch ?? false; }
            set { this._requiresExactTargetTypeMatch = value; }
        }

        public string BundleName
        {
            get { return this._bundleName; }
            set { this._bundleName = value; }
        }

        public string ExtensionPointName
        {
            get { return this._extensionPointName; }
            set { this._extensionPointName = value; }
        }

        public string ExtensionTargetName
        {
            get { return this._extensionTargetName; }
            set { this._extensionTargetName = value; }
        }

        /// <summary>
        /// The provider for Language and the compiler version. Providers are shared, so settings
        /// with the same language and version return the same instance.
        /// </summary>
        public CodeDomProvider CodeDomProvider
        {
            get
            {
                string language = this.Language ?? "C#";
                bool isVisualBasic = language.StartsWith("VB", StringComparison.OrdinalIgnoreCase);
                string version = language.Substring(2);
                if (String.IsNullOrEmpty(version))
                {
                    version = this.DefaultCompilerVersion ?? "v4.0";
                }

                string key = (isVisualBasic ? "VB" : "C#") + version;
                lock (_codeDomProviders)
                {
                    CodeDomProvider provider;
                    if (!_codeDomProviders.TryGetValue(key, out provider))
                    {
                        var options = new Dictionary<string, string> { { "CompilerVersion", version } };
                        provider = isVisualBasic ? (CodeDomProvider)new VBCodeProvider(options) : new CSharpCodeProvider(options);
                        _codeDomProviders.Add(key, provider);
                    }

                    return provider;
                }
            }
        }

        public CodeGeneratorOptions CodeGeneratorOptions
        {
            get
            {
                return this._codeGeneratorOptions ?? (this._codeGeneratorOptions = new CodeGeneratorOptions());
            }
        }

        public void MergeFrom(TemplateSettings templateSettings)
        {
            this.MergeFrom(templateSettings, true);
        }

        /// <summary>
        /// Adds the other settings' assemblies and imports. With mergeValues, every value the
        /// other settings set also replaces this one; without it (as for included templates) only
        /// the references are taken.
        /// </summary>
        public void MergeFrom(TemplateSettings templateSettings, bool mergeValues)
        {
            this._assemblies.UnionWith(templateSettings._assemblies);
            this._imports.UnionWith(templateSettings._imports);

            if (!mergeValues)
            {
                return;
            }

            this._language = templateSettings._language ?? this._language;
            this._inherits = templateSettings._inherits ?? this._inherits;
            this._culture = templateSettings._culture ?? this._culture;
            this._debug = templateSettings._debug ?? this._debug;
            this._encoding = templateSettings._encoding ?? this._encoding;
            this._extension = templateSettings._extension ?? this._extension;
            this._defaultCompilerVersion = templateSettings._defaultCompilerVersion ?? this._defaultCompilerVersion;
            this._includeGlobals = templateSettings._includeGlobals ?? this._includeGlobals;
            this._mergeMode = templateSettings._mergeMode ?? this._mergeMode;
            this._tier = templateSettings._tier ?? this._tier;
            this._addToHeadOfCollections = templateSettings._addToHeadOfCollections ?? this._addToHeadOfCollections;
            this._automaticallyCreatePaths = templateSettings._automaticallyCreatePaths ?? this._automaticallyCreatePaths;
            this._designerBimlPath = templateSettings._designerBimlPath ?? this._designerBimlPath;
            this._optionStrict = templateSettings._optionStrict ?? this._optionStrict;
            this._optionExplicit = templateSettings._optionExplicit ?? this._optionExplicit;
            this._targetTypeName = templateSettings._targetTypeName ?? this._targetTypeName;
            this._targetXPath = templateSettings._targetXPath ?? this._targetXPath;
            this._requiresExactTargetTypeMatch = templateSettings._requiresExactTargetTypeMatch ?? this._requiresExactTargetTypeMatch;
            this._bundleName = templateSettings._bundleName ?? this._bundleName;
            this._extensionPointName = templateSettings._extensionPointName ?? this._extensionPointName;
            this._extensionTargetName = templateSettings._extensionTargetName ?? this._extensionTargetName;
        }
    }
}
