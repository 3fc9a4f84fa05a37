/*
 * Handles include directives by loading template text from a file, on disk or inside the caller's
 * bundle, or from an assembly resource. The text is preprocessed in a nested DefaultTemplateHost
 * and the pieces that host produces are kept. ValidateAndProcessAttributes resolves and reads the
 * content. ProcessDirective runs the nested host, stores its inline statements and class members
 * keyed by directive, appends its pre- and post-initialization code, merges its settings and keeps
 * its referenced code file names. The engine pulls these back later through the per-directive and
 * per-run overrides. The caller's host must be a DefaultTemplateHost because both methods cast it,
 * and StartProcessingRun must come before ProcessDirective so that the dictionaries, builders and
 * validator exist.
 */
using System;
using System.CodeDom;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using Ixvatro.Utility.Extensions;
using Ixvatro.Utility.Files;
using Ixvatro.Utility.TextTemplating.Engine;
using Ixvatro.Utility.TextTemplating.Engine.Parsed;
using Ixvatro.Utility.TextTemplating.Hosts;
using Ixvatro.Utility.Validation;

namespace Ixvatro.Utility.TextTemplating.DirectiveProcessors
{
    public class IncludeDirectiveProcessor : DirectiveProcessor
    {
        #region Directive Arguments

        public const string DirectiveName = "include";

        public const string FileNameArgumentName = "file";

        public const string AssemblyArgumentName = "assembly";

        public const string ResourceArgumentName = "resource";

        public const string BundleArgumentName = "bundle";

        #endregion Directive Arguments

        private DirectiveProcessorValidator _directiveProcessorValidator;
        private ITextTemplatingEngineHost _host;
        /// <summary>
        /// These are keyed by directive so that the per-directive getters can return each included
        /// file's code for the directive that pulled it in.
        /// </summary>
        private Dictionary<Directive, CodeStatementCollection> _inlineCodeByDirective;
        private Dictionary<Directive, int> _inlineCodeLineCountByDirective;
        private Dictionary<Directive, CodeTypeMemberCollection> _classCodeTypeMemberByDirective;
        private Dictionary<Directive, int> _classCodeTypeMemberLineCountByDirective;
        /// <summary>
        /// These builders accumulate across every include directive in the run, in the order the
        /// directives are processed.
        /// </summary>
        private StringBuilder _postInitializationCode;
        private StringBuilder _preInitializationCode;
        private TemplateSettings _templateSettings;
        /// <summary>
        /// Each successful include replaces this value, so it holds the names from the most recent
        /// one. It stays null until the first include succeeds.
        /// </summary>
        private IEnumerable<string> _referencedDotNetCodeFiles;

        public override void Initialize(ITextTemplatingEngineHost host)
        {
            _host = host;
        }

        public override void StartProcessingRun()
        {
            base.StartProcessingRun();

            _inlineCodeByDirective = new Dictionary<Directive, CodeStatementCollection>();
            _inlineCodeLineCountByDirective = new Dictionary<Directive, int>();
            _classCodeTypeMemberByDirective = new Dictionary<Directive, CodeTypeMemberCollection>();
            _classCodeTypeMemberLineCountByDirective = new Dictionary<Directive, int>();
            _postInitializationCode = new StringBuilder();
            _preInitializationCode = new StringBuilder();
            _templateSettings = new TemplateSettings();
            _directiveProcessorValidator = new DirectiveProcessorValidator(_host, typeof(ParameterizedTemplateHost))
            {
                MultipleAllowed = true
            };
            // All four arguments are optional, so the validator alone does not enforce the rule
            // "either file, or assembly and resource together". ValidateAndProcessAttributes
            // checks that rule instead.
            _directiveProcessorValidator.OptionalArgumentNames.Add(FileNameArgumentName);
            _directiveProcessorValidator.OptionalArgumentNames.Add(AssemblyArgumentName);
            _directiveProcessorValidator.OptionalArgumentNames.Add(ResourceArgumentName);
            _directiveProcessorValidator.OptionalArgumentNames.Add(BundleArgumentName);
        }

        public override TemplateSettings GetTemplateSettingsForProcessingRun()
        {
            var templateSettings = base.GetTemplateSettingsForProcessingRun();
            templateSettings.MergeFrom(_templateSettings, false);

            return templateSettings;
        }

        /// <summary>
        /// Starts from the base statements and line count, then appends the included statements.
        /// The count is replaced only when ProcessDirective stored one for this directive;
        /// otherwise the base count is kept.
        /// </summary>
        public override CodeStatementCollection GetInlineCodeStatementCollectionForDirective(Directive directive, out int lineCount)
        {
            var statements = base.GetInlineCodeStatementCollectionForDirective(directive, out lineCount);

            if (_inlineCodeByDirective.ContainsKey(directive))
            {
                statements.AddRange(_inlineCodeByDirective[directive]);
            }

            if (_inlineCodeLineCountByDirective.ContainsKey(directive))
            {
                lineCount = _inlineCodeLineCountByDirective[directive];
            }

            return statements;
        }

        /// <summary>
        /// The included members are appended to the base ones. The line count is forced to 0 only
        /// when the directive has an entry in the line-count dictionary; otherwise the base value
        /// stays.
        /// </summary>
        public override CodeTypeMemberCollection GetClassCodeTypeMemberCollectionForDirective(Directive directive, out int lineCount)
        {
            var statements = base.GetClassCodeTypeMemberCollectionForDirective(directive, out lineCount);

            if (_classCodeTypeMemberByDirective.ContainsKey(directive))
            {
                statements.AddRange(_classCodeTypeMemberByDirective[directive]);
            }

            if (_classCodeTypeMemberLineCountByDirective.ContainsKey(directive))
            {
                lineCount = 0;
            }

            return statements;
        }

        /// <summary>
        /// The result is the base code, then every included file's pre-initialization code in
        /// processing order, then the newline from AppendLine, which is added even when nothing was
        /// included.
        /// </summary>
        public override string GetPreInitializationCodeForProcessingRun()
        {
            var code = new StringBuilder(base.GetPreInitializationCodeForProcessingRun());
            code.AppendLine(_preInitializationCode.ToString());

            return code.ToString();
        }

        public override string GetPostInitializationCodeForProcessingRun()
        {
            var code = new StringBuilder(base.GetPostInitializationCodeForProcessingRun());
            code.AppendLine(_postInitializationCode.ToString());

            return code.ToString();
        }

        /// <summary>
        /// The directive argument is ignored, so every directive gets the same collection. That is
        /// the one stored by the last successful include, or null if there was none.
        /// </summary>
        public override IEnumerable<string> GetReferencedDotNetCodeFilesForProcessingRun(Directive directive)
        {
            return _referencedDotNetCodeFiles;
        }

        /// <summary>
        /// This override only forwards to the base class. Included class members reach the engine
        /// per directive, through GetClassCodeTypeMemberCollectionForDirective.
        /// </summary>
        public override CodeTypeMemberCollection GetClassCodeTypeMemberCollectionForProcessingRun()
        {
            return base.GetClassCodeTypeMemberCollectionForProcessingRun();
        }

        public override bool IsDirectiveSupported(string directiveName)
        {
            return string.Compare(directiveName, DirectiveName, StringComparison.OrdinalIgnoreCase) == 0;
        }

        public override void ProcessDirective(Directive directive)
        {
            // Content stays null when nothing was loaded. In that case no nested host is created.
            if (IsDirectiveSupported(directive.Name) && ValidateAndProcessAttributes(directive.Attributes, out var path, out var content) &&
                content != null)
            {
                // This is a direct cast, so a host of any other type throws an
                // InvalidCastException here.
                var callerHost = (DefaultTemplateHost)_host;
                // A separate host is created for each include so that the included template's
                // results stay apart from the caller's. The only thing it inherits is the parent
                // bundle file.
                var host = new DefaultTemplateHost();
                host.ParentBundleFile = callerHost.ParentBundleFile;

                try
                {
                    // The path from ValidateAndProcessAttributes is resolved against the bundle
                    // before it becomes TemplateFile and is passed to PreprocessTemplate. That
                    // path is still null for assembly-resource includes.
                    path = PathResolver.GetBundleResolvedPath(host.ParentBundleFile, path);
                    host.TemplateFile = path;

                    var preprocessResults = host.PreprocessTemplate(content, path, LightMode);
                    _inlineCodeByDirective[directive] = host.GetInlineCodeStatementCollection();

                    // Seed the counts from the pre-processed template.
                    _inlineCodeLineCountByDirective[directive] = preprocessResults.InlineCountLineCount;
                    _classCodeTypeMemberByDirective[directive] = host.GetClassCodeTypeMemberCollection();
                    // AppendLine ends each included block with a newline, so the code from
                    // consecutive includes does not run together.
                    _postInitializationCode.AppendLine(host.GetPostInitializationCode());
                    _preInitializationCode.AppendLine(host.GetPreInitializationCode());
                    _templateSettings.MergeFrom(host.TemplateSettings);

                    _referencedDotNetCodeFiles = host.ReferencedDotNetCodeFileNames;
                }
                catch (IOException ex)
                {
                    // Only IOException is caught here, and its text follows the path on a new
                    // line. Any other exception propagates after the finally block runs.
                    _directiveProcessorValidator.LogError("Could not read included file '{0}':{1}{2}", path, Environment.NewLine,
                        ex);
                }
                finally
                {
                    // Runs even when preprocessing threw, so errors the nested host recorded
                    // inside the included file are always copied into the caller's host.
                    _host.LogErrors(host.TemplatingResults.Errors);
                }
            }
        }

        /// <summary>
        /// Returns the file attribute exactly as written, not the resolved path, as a one-element
        /// set. Returns null for assembly and resource includes or for a blank file attribute.
        /// </summary>
        public override IEnumerable<string> GetReferencedFilesForProcessingRun(Directive directive)
        {
            if (directive.Attributes.ContainsKey(FileNameArgumentName) && 
                !directive.Attributes[FileNameArgumentName].IsNullOrWhiteSpace())
            {
                return new HashSet<string>
                {
                    directive.Attributes[FileNameArgumentName]
                };
            }

            return null;
        }

        private bool ValidateAndProcessAttributes(IDictionary<string, string> arguments, out string path, out string content)
        {
            // The validation result is captured here but acted on only at the end. When
            // ValidateAttributes fails, the branches below still resolve and load content and
            // still log their own errors, and the method then returns false, so ProcessDirective
            // does nothing with the loaded content.
            var provideCodeSnippet = !_directiveProcessorValidator.ValidateAttributes(DirectiveName, arguments);
            path = null;
            content = null;

            if (arguments.ContainsKey(FileNameArgumentName))
            {
                // A file together with both assembly and resource is rejected. A file with only
                // one of assembly or resource falls through to the file handling, and the extra
                // attribute is not read.
                if (arguments.ContainsKey(AssemblyArgumentName) && arguments.ContainsKey(ResourceArgumentName))
                {
                    _directiveProcessorValidator.LogError(
                        "Include directive must have either 'file' attribute or both the 'assembly' and 'resource' attributes.");
                    return false;
                }

                // The file path alone names the file, a bundle file through its bundle path
                // prefix; a bundle argument beside it is not read, so it is rejected below.
                if (!arguments.ContainsKey(BundleArgumentName))
                {
                    var file = arguments[FileNameArgumentName];
                    var callerHost = (DefaultTemplateHost)_host;
                    // The lookup is given the caller's template directory, this executing assembly
                    // and the parent bundle file. A null or empty result is treated as unresolved.
                    path = PathResolver.GetAmbiguousFilePath("Include Directive Processor", callerHost.TemplateDirectory,
                        Assembly.GetExecutingAssembly(), callerHost.ParentBundleFile, file, _directiveProcessorValidator);

                    if (string.IsNullOrEmpty(path))
                    {
                        _directiveProcessorValidator.LogError("Could not resolve include file '{0}'.", file);
                        return false;
                    }

                    try
                    {
                        // If GetBundleFile returns an entry, that entry's text is used; otherwise
                        // the file is read from disk with File.ReadAllText.
                        var bundleFile = PathResolver.GetBundleFile(callerHost.ParentBundleFile, path);

                        content = bundleFile == null ? File.ReadAllText(path) : bundleFile.Text;
                    }
                    catch (Exception)
                    {
                        // Any exception from the bundle lookup or the disk read is reported with
                        // the same "Could not resolve" message, and the method returns false.
                        _directiveProcessorValidator.LogError("Could not resolve include file '{0}'.", file);
                        return false;
                    }
                }
                else
                {
                    _directiveProcessorValidator.LogError(
                        "Include directive cannot combine the 'file' attribute with the 'bundle' attribute.");
                    return false;
                }
            }
            else if (arguments.ContainsKey(AssemblyArgumentName) && arguments.ContainsKey(ResourceArgumentName))
            {
                if (arguments.ContainsKey(FileNameArgumentName))
                {
                    _directiveProcessorValidator.LogError(
                        "Include directive must have either 'file' attribute or both the 'assembly' and 'resource' attributes.");
                    return false;
                }

                // This branch is reached only when there is no file attribute and both assembly
                // and resource are present.
                var assemblyName = arguments[AssemblyArgumentName];
                var resourceName = arguments[ResourceArgumentName];
                var callerHost = (DefaultTemplateHost)_host;
                // The assembly name is resolved relative to this executing assembly and the
                // caller's template directory. A null result ends the include with an error.
                var assembly = PathResolver.GetAssembly("Include Directive Processor", Assembly.GetExecutingAssembly(),
                    assemblyName, callerHost.TemplateDirectory, null, false);

                if (assembly == null)
                {
                    _directiveProcessorValidator.LogError("Could not resolve include assembly '{0}'.", assemblyName);
                    return false;
                }

                try
                {
                    content = PathResolver.GetResourceText("Include Directive Processor", assembly, resourceName, null);

                    // An empty resource text counts as a failure in the same way as null, so an
                    // empty resource cannot be included.
                    if (string.IsNullOrEmpty(content))
                    {
                        _directiveProcessorValidator.LogError("Could not resolve resource path '{0}' in assembly '{1}'.",
                            resourceName, assemblyName);
                        return false;
                    }
                }
                catch (Exception)
                {
                    _directiveProcessorValidator.LogError("Could not resolve resource path '{0}' in assembly '{1}'.",
                        resourceName, assemblyName);
                    return false;
                }
            }
            else
            {
                // A bundle argument on its own, only one of assembly or resource, or no arguments
                // at all all end up here.
                _directiveProcessorValidator.LogError(
                    "Include directive must have either 'file' attribute or both the 'assembly' and 'resource' attributes.");
                return false;
            }

            // Returns true only when validation passed and content was loaded. For example, a
            // valid file attribute pointing to a readable file yields true with both path and
            // content set.
            return !provideCodeSnippet;
        }
    }
}
