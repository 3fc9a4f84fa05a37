/*
 * Gives BimlScript text a C# parse: the script is converted into template class code, that code is
 * loaded into a shared code document, and a C# parser's results are returned together with an XML
 * parse of the original text. One static instance is created through GetInstance, and its
 * constructor registers a project assembly with the given syntax language and fills it with
 * dynamic object code files. Each Parse call converts the text through GetUpdatedSnapshot. It then
 * reconciles the project assembly's references and source files with what the conversion reported,
 * and only then runs the C# parse. Template settings from the last conversion are kept in a field
 * and steer the target type of the next one.
 */
using ActiproSoftware.Text;
using ActiproSoftware.Text.Implementation;
using ActiproSoftware.Text.Languages.CSharp.Implementation;
using ActiproSoftware.Text.Languages.DotNet;
using ActiproSoftware.Text.Languages.DotNet.Implementation;
using ActiproSoftware.Text.Languages.DotNet.Reflection;
using ActiproSoftware.Text.Languages.DotNet.Reflection.Implementation;
using ActiproSoftware.Text.Lexing;
using ActiproSoftware.Text.Parsing;
using ActiproSoftware.Text.Parsing.Implementation;
using ActiproSoftware.Text.Parsing.LLParser.Implementation;
using ActiproSoftware.Text.Utility;
using Ixvatro.Flow.FlowFramework.BimlScriptPrecompiledAssemblyPackages;
using Ixvatro.Flow.FlowFramework.Engine;
using Ixvatro.Flow.FlowFramework.Files;
using Ixvatro.Utility.ComponentModel;
using Ixvatro.Utility.TextTemplating;
using Ixvatro.Utility.TextTemplating.Engine;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Ixvatro.Utility.Files;
using Ixvatro.Utility.Validation;

namespace Ixvatro.Windows.Controls.AstFramework.SyntaxEditor
{
    // BimlScriptParser is actually a singleton since it doesn't seem to be designed to
    // support multiple instances with a shared DotNetSyntaxLanguage derived instance.
    public class BimlScriptParser : ActiproSoftware.Text.Parsing.IParser, ActiproSoftware.Text.Utility.IKeyedObject, IRootItemUpdateable
    {
        /// <summary>
        /// Key prefix for source files queued from dynamic language object code;
        /// SyncReferencedDotNetCodeFiles never removes keys with this prefix, and
        /// UpdateDynamicLanguageObjectsAssembly removes and re-adds only these.
        /// </summary>
        public const string DynamicLanguageObjectCodeFileNamePrefix = "b88f0949d34a48538c1629f8fc875a4e";

        /// <summary>
        /// Every snapshot returned by GetUpdatedSnapshot comes from this one document, and its
        /// FileName is the base directory used when resolving template assembly paths.
        /// </summary>
        private readonly CodeDocument _codeDocument;
        private readonly DotNetParserBase _dotNetParser;
        private readonly DotNetSyntaxLanguageBase _dotNetSyntaxLanguage;
        public DotNetSyntaxLanguageBase DotNetSyntaxLanguage { get { return _dotNetSyntaxLanguage; } }
        /// <summary>
        /// Holds the assembly references and source files the C# language resolves types against;
        /// the constructor registers it as the language's IProjectAssembly service.
        /// </summary>
        private readonly ProjectAssembly _projectAssembly;

        private IIntellipromptEnhancer _intellipromptEnhancer;
        /// <summary>
        /// Settings from the most recent conversion; GetTemplateClassCode reads the target type
        /// name from here, so each conversion depends on the result of the one before.
        /// </summary>
        private TemplateSettings _templateSettings;

        /// <summary>
        /// Volatile so that the unlocked null check in GetInstance reads the instance as published
        /// by the locked assignment.
        /// </summary>
        private static volatile BimlScriptParser _bimlScriptParser;
        private static object _syncRoot = new object();

        /// <summary>
        /// Parse holds this lock and then calls GetUpdatedSnapshot, which takes
        /// _updateSnapshotLock, so the two are entered in that order along that path.
        /// </summary>
        private readonly object _parseLock = new object();
        private readonly object _updateSnapshotLock = new object();
        /// <summary>
        /// Starts at DateTime.MinValue, so the first update in the constructor loads the code files
        /// for any later build time.
        /// </summary>
        private DateTime _lastDynamicLanguageObjectsAssemblyDateTime;

        /// <summary>
        /// Double-checked locking: only the call that creates the instance uses its arguments, and
        /// later calls return the existing instance without applying the new ones.
        /// </summary>
        public static BimlScriptParser GetInstance(DotNetSyntaxLanguageBase dotNetSyntaxLanguage, IIntellipromptEnhancer intellipromptEnhancer)
        {
            if (_bimlScriptParser == null)
            {
                lock (_syncRoot)
                {
                    if (_bimlScriptParser == null)
                    {
                        _bimlScriptParser = new BimlScriptParser(dotNetSyntaxLanguage, intellipromptEnhancer);
                    }
                }
            }

            return _bimlScriptParser;
        }

        /// <summary>
        /// Returns null until the overload with arguments has created the instance.
        /// </summary>
        public static BimlScriptParser GetInstance()
        {
            return _bimlScriptParser;
        }

        private BimlScriptParser(DotNetSyntaxLanguageBase dotNetSyntaxLanguage, IIntellipromptEnhancer intellipromptEnhancer)
        {
            // Must come before UpdateDynamicLanguageObjectsAssembly below, which reads
            // _intellipromptEnhancer.DynamicObjectManager; this also subscribes to its change
            // event.
            UpdateRootItem(intellipromptEnhancer);

            _dotNetParser = new CSharpParser();
            _projectAssembly = new CSharpProjectAssembly("bimlScriptProjectAssembly");
            _dotNetSyntaxLanguage = dotNetSyntaxLanguage;

            _dotNetSyntaxLanguage.RegisterService<IProjectAssembly>(_projectAssembly);
            // The mscorlib reference added here is excluded from removal in
            // SyncDotNetProjectAssemblyReferences.
            _projectAssembly.AssemblyReferences.AddMsCorLib();

            _codeDocument = new CodeDocument
            {
                Language = _dotNetSyntaxLanguage
            };

            // Publishes the instance before the dynamic code files are loaded, so GetInstance()
            // without arguments returns it from this point on.
            _bimlScriptParser = this;

            UpdateDynamicLanguageObjectsAssembly();
        }

        public string Key
        {
            get { return "BimlScriptParser"; }
        }

        public string GetTemplateClassCode(IEnumerable<BimlFile> bimlFiles, BundleFile parentBundleFile,
            BspcapRoot bspcapRoot, string templateCode, string templateFileName, out TemplateSettings templateSettings,
            out TranslatedTextMappings translatedTextMappings, out IEnumerable<string> referencedDotNetCodeFileNames)
        {
            // Before any conversion has stored settings, a null target type name is passed. When a
            // target type resolves, null is passed in place of the root item as the first root
            // argument; otherwise the root item is passed.
            var targetType = BulkTransformer.GetTargetType(_intellipromptEnhancer.LanguageAssembly, _templateSettings == null ? null : _templateSettings.TargetTypeName);
            return Transformer.GetTemplateClassCode(bimlFiles, parentBundleFile, bspcapRoot, templateCode, templateFileName, targetType == null ? _intellipromptEnhancer.RootItem : null, targetType, _intellipromptEnhancer.RootItem,
                _intellipromptEnhancer.DefaultAssemblyReferences, _intellipromptEnhancer.DefaultImports, null, out templateSettings, out translatedTextMappings, out referencedDotNetCodeFileNames);
        }

        /// <summary>
        /// Serialized by _updateSnapshotLock because every call rewrites the shared code document
        /// and the _templateSettings field.
        /// </summary>
        public ITextSnapshot GetUpdatedSnapshot(IEnumerable<BimlFile> bimlFiles, BundleFile parentBundleFile,
            BspcapRoot bspcapRoot, string bimlScript, string filePath, out TemplateSettings templateSettings,
            out TranslatedTextMappings translatedTextMappings, out IEnumerable<string> referencedDotNetCodeFileNames)
        {
            lock (_updateSnapshotLock)
            {
                string templateClassCode = null;

                // Outputs start as null so that a conversion that throws still leaves them
                // assigned.
                templateSettings = null;
                translatedTextMappings = null;
                referencedDotNetCodeFileNames = null;

                try
                {
                    templateClassCode = GetTemplateClassCode(bimlFiles, parentBundleFile, bspcapRoot, bimlScript, filePath, out _templateSettings, out translatedTextMappings,
                        out referencedDotNetCodeFileNames);

                    // Copied only after the conversion returns, so a throwing conversion leaves
                    // the caller's templateSettings null.
                    templateSettings = _templateSettings;
                }

                catch (Exception)
                {
                }

                // Just for display - even a failed parse attempt (e.g. (Target Type) exception in code "behind" can be displayed onscreen).
                _codeDocument.SetText(templateClassCode);
                _codeDocument.FileName = filePath;

                // Points existing .NET parse data at the document's new snapshot.
                if (_codeDocument.ParseData is DotNetParseData parseData)
                {
                    parseData.Snapshot = _codeDocument.CurrentSnapshot;
                }

                return _codeDocument.CurrentSnapshot;
            }
        }

        public IParseData Parse(IParseRequest request)
        {
            lock (_parseLock)
            {
                var bimlScriptParseData = new BimlScriptParseData();

                // With no stored settings, the conversion runs twice. The first pass uses a null
                // target type name and stores the settings it finds; the second pass converts
                // again with that target type.
                var hackForTemplateSettings = _templateSettings == null;
                bimlScriptParseData.Snapshot = GetUpdatedSnapshot(null, null, null, request.Snapshot.Text,
                    request.Snapshot.Document.FileName, out var templateSettings, out var translatedTextMappings,
                    out var referencedDotNetCodeFileNames);
                if (hackForTemplateSettings)
                {
                    bimlScriptParseData.Snapshot = GetUpdatedSnapshot(null, null, null, request.Snapshot.Text,
                        request.Snapshot.Document.FileName, out templateSettings, out translatedTextMappings,
                        out referencedDotNetCodeFileNames);
                }
                bimlScriptParseData.TemplateSettings = templateSettings;
                bimlScriptParseData.TranslatedTextMappings = translatedTextMappings;

                // Uses the field rather than the local copy; both hold the same value after a
                // conversion that returned normally.
                SyncDotNetProjectAssemblyReferences(_templateSettings);
                SyncReferencedDotNetCodeFiles(referencedDotNetCodeFileNames);

                // The C# parse is skipped when the generated code is empty or whitespace; the
                // result then keeps the conversion snapshot and has no Ast or Errors.
                if (!string.IsNullOrWhiteSpace(_codeDocument.CurrentSnapshot.Text))
                {
                    var esParseRequest = new ParseRequest("csharpCodeDocument",
                        new StringTextBufferReader(_codeDocument.CurrentSnapshot.Text), _dotNetParser, _codeDocument)
                    {
                        Snapshot = _codeDocument.CurrentSnapshot
                    };

                    if (_dotNetParser.Parse(esParseRequest) is IDotNetParseData dotNetParseData)
                    {
                        bimlScriptParseData.Ast = dotNetParseData.Ast;
                        bimlScriptParseData.PreprocessorDirectives = dotNetParseData.PreprocessorDirectives;
                        bimlScriptParseData.Errors = dotNetParseData.Errors;
                        // Replaces the conversion snapshot with the one the C# parser worked on.
                        bimlScriptParseData.Snapshot = dotNetParseData.Snapshot;
                    }
                }

                // The XML parse of the original request runs whatever the C# outcome was, using
                // the lexer the request's language provides.
                var lexer = request.Language.GetService<ILexer>();
                var bimlScriptXmlParser = new BimlScriptXmlParser(lexer);
                bimlScriptParseData.BimlParseData = bimlScriptXmlParser.Parse(request);

                return bimlScriptParseData;
            }
        }

        [SuppressMessage("Ixvatro.General", "VTC0002:VariableNamesShouldUseCamelCase", Justification = "Legacy")]
        private void SyncDotNetProjectAssemblyReferences(TemplateSettings templateSettings)
        {
            try
            {
                if (templateSettings != null)
                {
                    var assemblies = new List<Assembly>();

                    foreach (var sourceAssembly in templateSettings.Assemblies)
                    {
                        var assemblySource = PathResolver.GetAssembly("Default Template Host", Assembly.GetExecutingAssembly(), sourceAssembly, Path.GetDirectoryName(_codeDocument.FileName), null, false);

                        if (assemblySource != null)
                        {
                            assemblies.Add(assemblySource);
                        }
                    }

                    SyncDotNetProjectAssemblyReferences(assemblies);
                }
            }
            catch
            {
                return;
            }
        }

        /// <summary>
        /// Removes non-mscorlib references whose full name is not a prefix of any resolved
        /// assembly's full name. The add pass then runs only when the number of resolved assemblies
        /// differs from the reference count taken before removal.
        /// </summary>
        private void SyncDotNetProjectAssemblyReferences(IList<Assembly> assemblies)
        {
            // Copied into a list so the loop below can remove from the live collection while
            // iterating.
            var bimlScriptAssemblyReferences = new List<IProjectAssemblyReference>(_projectAssembly.AssemblyReferences.Where(item => !item.AssemblyName.FullName.StartsWith("mscorlib,", StringComparison.Ordinal)));

            foreach (var assemblyReference in bimlScriptAssemblyReferences)
            {
                if (!assemblies.Any(item => item.FullName.StartsWith(assemblyReference.AssemblyName.FullName, StringComparison.Ordinal)))
                {
                    _projectAssembly.AssemblyReferences.Remove(assemblyReference);
                }
            }

            if (assemblies.Count != bimlScriptAssemblyReferences.Count)
            {
                foreach (Assembly assembly in assemblies)
                {
                    if (!_projectAssembly.AssemblyReferences.Any(item => assembly.FullName.StartsWith(item.AssemblyName.FullName, StringComparison.Ordinal)))
                    {
                        _projectAssembly.AssemblyReferences.Add(assembly);
                    }
                }
            }
        }

        /// <summary>
        /// Keeps source files whose key parses as a GUID or starts with the reserved prefix. Any
        /// other file is removed unless its key is in the referenced list, and a null list removes
        /// all of them. Each non-null referenced name is then queued again.
        /// </summary>
        private void SyncReferencedDotNetCodeFiles(IEnumerable<string> referencedDotNetCodeFileNames)
        {
            var referencedDotNetCodeFileNamesString = referencedDotNetCodeFileNames?.ToList();

            // Walks backwards so that RemoveAt does not shift indices that are still to be
            // visited.
            for (var sourceFileIndex = _projectAssembly.SourceFiles.Count - 1; sourceFileIndex >= 0; sourceFileIndex--)
            {
                try
                {
                    var sourceFileKey = _projectAssembly.SourceFiles[sourceFileIndex].Key;

                    if (!Guid.TryParse(sourceFileKey, out var queuedFileGuid) &&
                        !sourceFileKey.StartsWith(DynamicLanguageObjectCodeFileNamePrefix, StringComparison.Ordinal))
                    {
                        if (referencedDotNetCodeFileNamesString == null ||
                            !referencedDotNetCodeFileNamesString.Contains(sourceFileKey))
                        {
                            _projectAssembly.SourceFiles.RemoveAt(sourceFileIndex);
                        }
                    }
                }
                catch
                {
                }
            }

            if (referencedDotNetCodeFileNames != null)
            {
                // Uses the list copy so the incoming sequence is enumerated only once.
                foreach (var referencedDotNetCodeFileName in referencedDotNetCodeFileNamesString)
                {
                    if (referencedDotNetCodeFileName != null)
                    {
                        _projectAssembly.SourceFiles.QueueFile(_dotNetSyntaxLanguage, referencedDotNetCodeFileName);
                    }
                }
            }
        }

        /// <summary>
        /// Moves the change-event subscription from the old enhancer to the new one; passing the
        /// same instance changes nothing, which avoids a double subscription.
        /// </summary>
        public void UpdateRootItem(IIntellipromptEnhancer intellipromptEnhancer)
        {
            if (!ReferenceEquals(_intellipromptEnhancer, intellipromptEnhancer))
            {
                if (_intellipromptEnhancer != null)
                {
                    _intellipromptEnhancer.DynamicObjectManager.DynamicLanguageObjectsAssemblyChanged -= OnDynamicLanguageObjectsAssemblyChanged;
                }

                _intellipromptEnhancer = intellipromptEnhancer;
                _intellipromptEnhancer.DynamicObjectManager.DynamicLanguageObjectsAssemblyChanged += OnDynamicLanguageObjectsAssemblyChanged;
            }
        }

        private void OnDynamicLanguageObjectsAssemblyChanged(object sender, VulcanPropertyChangedEventArgs vulcanPropertyChangedEventArgs)
        {
            UpdateDynamicLanguageObjectsAssembly();
        }

        /// <summary>
        /// Acts only when the build time is later than the last one seen. It removes every prefixed
        /// source file, walking backwards, then queues each non-null code text under a fresh key
        /// and records the time.
        /// </summary>
        private void UpdateDynamicLanguageObjectsAssembly()
        {
            var dynamicLanguageObjectsAssemblyBuildDateTime = _intellipromptEnhancer.DynamicObjectManager.DynamicLanguageObjectsAssemblyBuildDateTime;

            if (dynamicLanguageObjectsAssemblyBuildDateTime > _lastDynamicLanguageObjectsAssemblyDateTime)
            {
                for (var sourceFileIndex = _projectAssembly.SourceFiles.Count - 1; sourceFileIndex >= 0; sourceFileIndex--)
                {
                    if (_projectAssembly.SourceFiles[sourceFileIndex].Key.StartsWith(DynamicLanguageObjectCodeFileNamePrefix, StringComparison.Ordinal))
                    {
                        _projectAssembly.SourceFiles.RemoveAt(sourceFileIndex);
                    }
                }

                var dynamicLanguageObjectCodeFiles = _intellipromptEnhancer.DynamicObjectManager.GetDynamicLanguageObjectCodeFiles("cs");

                if (dynamicLanguageObjectCodeFiles != null)
                {
                    foreach (var dynamicLanguageObjectCodeFileText in dynamicLanguageObjectCodeFiles)
                    {
                        if (dynamicLanguageObjectCodeFileText != null)
                        {
                            // The key is the prefix, an underscore, and a new GUID in "N" format
                            // (32 hex digits with no hyphens), so each queued file's key is unique
                            // and carries the prefix.
                            _projectAssembly.SourceFiles.QueueCode(_dotNetSyntaxLanguage, string.Format(CultureInfo.InvariantCulture, "{0}_{1}", DynamicLanguageObjectCodeFileNamePrefix, Guid.NewGuid().ToString("N")), dynamicLanguageObjectCodeFileText);
                        }
                    }
                }

                // Recorded after queuing, so later change events with the same build time leave
                // the files as they are.
                _lastDynamicLanguageObjectsAssemblyDateTime = dynamicLanguageObjectsAssemblyBuildDateTime;
            }
        }
    }
}
