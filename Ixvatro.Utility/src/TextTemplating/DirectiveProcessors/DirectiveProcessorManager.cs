using System;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Text;
using Ixvatro.Utility.TextTemplating.Engine;
using Parsed = Ixvatro.Utility.TextTemplating.Engine.Parsed;

namespace Ixvatro.Utility.TextTemplating.DirectiveProcessors
{
    /// <summary>
    /// This is the directive processor manager.
    /// </summary>
    public class DirectiveProcessorManager
    {
        #region Fields
        /// <summary>
        /// This is the referenced files.
        /// </summary>
        private List<string> _referencedFiles;

        /// <summary>
        /// This is the referenced dot net code files.
        /// </summary>
        private List<string> _referencedDotNetCodeFiles;

        /// <summary>
        /// This is the directive processors.
        /// </summary>
        private readonly Dictionary<Type, DirectiveProcessor> _directiveProcessors;
        #endregion Fields
        
        /// <summary>
        /// Gets or sets the host.
        /// </summary>
        public ITextTemplatingEngineHost Host { get; private set; }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="DirectiveProcessorManager" /> class.
        /// </summary>
        /// <param name="host">This is the host.</param>
        public DirectiveProcessorManager(ITextTemplatingEngineHost host)
        {
            _referencedFiles = new List<string>();
            _referencedDotNetCodeFiles = new List<string>();
            _directiveProcessors = new Dictionary<Type, DirectiveProcessor>();
            Host = host;
        }
        #region Public Methods
        
        /// <summary>
        /// This is the process custom directives method.
        /// </summary>
        /// <param name="parsedTemplate">This is the parsed template.</param>
        /// <param name="settings">This is the settings parameter.</param>
        /// <param name="lightMode">This is the light mode.</param>
        /// <returns>This is the return value.</returns>
        public IEnumerable<DirectiveProcessor> ProcessCustomDirectives(Parsed.ParsedTemplate parsedTemplate, TemplateSettings settings, bool lightMode)
        {
            // The order of the steps below matters. It runs includeglobals, then the top globals,
            // then template directives, then the bottom globals, then a first settings merge, then
            // all other directives, then a final merge. Non-template processors such as the
            // property processor read Host.TemplateSettings.Language while processing, so the
            // template settings must reach the host before those processors run.
            bool success = true;
            List<Parsed.Directive> templateDirectives = new List<Parsed.Directive>();
            List<Parsed.Directive> nonTemplateDirectives = new List<Parsed.Directive>();
            List<Parsed.Directive> deferredTemplateDirectives = new List<Parsed.Directive>();

            // Check to see if there are instructions about globals in the header
            foreach (Parsed.Directive directive in parsedTemplate.Directives)
            {
                TemplateIncludeGlobals? incudesGlobalsSetting = TemplateDirectiveProcessor.ExtractIncludeGlobalsSetting(directive);
                if (incudesGlobalsSetting.HasValue)
                {
                    // The last template directive with a parsable includeglobals value wins. It is
                    // written to the host before any processor is created.
                    Host.TemplateSettings.IncludeGlobals = incudesGlobalsSetting.Value;
                }
            }

            // Include any host-level globals at the top
            foreach (Parsed.Directive directive in Host.GlobalIncludesTop)
            {
                // Top globals are initialized and processed one at a time, ahead of every template
                // directive. A null list is passed for template directives, so a global include
                // must not resolve to TemplateDirectiveProcessor.
                success = success && InitializeDirective(directive, lightMode, null, deferredTemplateDirectives);
                if (success)
                {
                    ProcessDirective(directive);
                }
            }

            // Initialize everything
            foreach (Parsed.Directive directive in parsedTemplate.Directives)
            {
                // Because of the short-circuit &&, once one directive fails no later directive is
                // initialized or sorted into the lists.
                success = success && InitializeDirective(directive, lightMode, templateDirectives, nonTemplateDirectives);
            }
            
            // Perform template directory mapping first
            foreach (Parsed.Directive directive in templateDirectives)
            {
                ProcessDirective(directive);
            }

            // Include any host-level globals at the bottom
            foreach (Parsed.Directive directive in Host.GlobalIncludesBottom)
            {
                success = success && InitializeDirective(directive, lightMode, null, deferredTemplateDirectives);
                if (success)
                {
                    ProcessDirective(directive);
                }
            }

            // On failure the processors are returned without any settings merge and without
            // FinishProcessingRun.
            if (!success)
            {
                // Error occurred the output is invalid
                return this._directiveProcessors.Values;
            }

            // now finish the template directive processor so that automation settings can take precedence
            Host.TemplateSettings.MergeFrom(GetTemplateSettingsFromDirectiveProcessors());

            // Perform remaining (non-template) directive mapping now
            foreach (Parsed.Directive directive in nonTemplateDirectives)
            {
                ProcessDirective(directive);
            }

            // Make a final call to MergeFrom now that everyone has had a chance to make their settings known
            // template settings go last so that they take precedence over any others
            Host.TemplateSettings.MergeFrom(GetTemplateSettingsFromDirectiveProcessors());

            // If we need to generate code to set up the dynamic objects, do that now
            if (this.Host.ShouldAddDynamicObjectCodeFiles)
            {
                // This runs after the final merge, so it sees the language chosen by the template
                // directive.
                this.Host.AddDynamicObjectCodeFiles(this.Host.TemplateSettings.Language);
            }

            foreach (DirectiveProcessor directiveProcessor in this._directiveProcessors.Values)
            {
                // This is called once per processor type, not once per directive.
                directiveProcessor.FinishProcessingRun();
            }

            return this._directiveProcessors.Values;
        }
        
        /// <summary>
        /// This is the initialize directive method.
        /// </summary>
        /// <param name="directive">This is the directive parameter.</param>
        /// <param name="lightMode">This is the light mode.</param>
        /// <param name="templateDirectives">This is the template directives.</param>
        /// <param name="otherDirectives">This is the other directives.</param>
        /// <returns>This is the return value.</returns>
        private bool InitializeDirective(Parsed.Directive directive, bool lightMode, List<Parsed.Directive> templateDirectives, List<Parsed.Directive> otherDirectives)
        {
            // Processors are keyed by type, so all directives that resolve to one type share one
            // instance. Initialize and StartProcessingRun run only for the first of them, and
            // lightMode is applied only then.
            Type directiveProcessorType = Host.ResolveDirectiveProcessor(directive.Name);

            if (directiveProcessorType == null)
            {
                Host.LogError(new CompilerError { ErrorText = "Could not resolve directive processor type '" + directive.Name + "'" });
                return false;
            }

            if (!_directiveProcessors.ContainsKey(directiveProcessorType))
            {
                DirectiveProcessor directiveProcessor = (DirectiveProcessor)Activator.CreateInstance(directiveProcessorType);
                _directiveProcessors.Add(directiveProcessorType, directiveProcessor);

                directiveProcessor.LightMode = lightMode;
                directiveProcessor.Initialize(Host);
                directiveProcessor.StartProcessingRun();
            }

            // Sorting directives into the two lists lets template directives run before all
            // others, wherever they appear in the template.
            if (directiveProcessorType == typeof(TemplateDirectiveProcessor))
            {
                templateDirectives.Add(directive);
            }
            else
            {
                otherDirectives.Add(directive);
            }

            return true;
        }

        /// <summary>
        /// This is the process directive method.
        /// </summary>
        /// <param name="directive">This is the directive parameter.</param>
        private void ProcessDirective(Parsed.Directive directive)
        {
            Type directiveProcessorType = Host.ResolveDirectiveProcessor(directive.Name);
            // The indexer throws KeyNotFoundException when no processor of this type was created,
            // so each directive must pass through InitializeDirective first.
            DirectiveProcessor directiveProcessor = _directiveProcessors[directiveProcessorType];

            if (directiveProcessor.IsDirectiveSupported(directive.Name))
            {
                directiveProcessor.ProcessDirective(directive);
                // Referenced files pile up with duplicates kept; only .NET code files are
                // de-duplicated below. For example, two directives that both name "a.cs" list it
                // twice here but once in the code-file list.
                IEnumerable<string> referencedFiles = directiveProcessor.GetReferencedFilesForProcessingRun(directive);
                if (referencedFiles != null)
                {
                    _referencedFiles.AddRange(referencedFiles);
                }

                IEnumerable<string> referencedDotNetCodeFiles = directiveProcessor.GetReferencedDotNetCodeFilesForProcessingRun(directive);

                if (referencedDotNetCodeFiles != null)
                {
                    foreach (string referencedDotNetCodeFile in referencedDotNetCodeFiles)
                    {
                        // do not add the dotnet code file reference if it already exists
                        if (!_referencedDotNetCodeFiles.Contains(referencedDotNetCodeFile))
                        {
                            // Null entries are never stored.
                            if (referencedDotNetCodeFile != null)
                            {
                                this._referencedDotNetCodeFiles.Add(referencedDotNetCodeFile);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// This is the get inline code statement collection method.
        /// </summary>
        /// <param name="directive">This is the directive parameter.</param>
        /// <param name="lineCount">This is the line count.</param>
        /// <returns>This is the return value.</returns>
        public CodeStatementCollection GetInlineCodeStatementCollection(Parsed.Directive directive, out int lineCount)
        {
            Type directiveProcessorType = Host.ResolveDirectiveProcessor(directive.Name);
            // A directive whose processor was never created adds nothing and reports a line count
            // of 0.
            if (_directiveProcessors.ContainsKey(directiveProcessorType))
            {
                return _directiveProcessors[directiveProcessorType].GetInlineCodeStatementCollectionForDirective(directive, out lineCount);
            }

            lineCount = 0;
            return new CodeStatementCollection();
        }

        /// <summary>
        /// This is the get class code type member collection method.
        /// </summary>
        /// <param name="directive">This is the directive parameter.</param>
        /// <param name="lineCount">This is the line count.</param>
        /// <returns>This is the return value.</returns>
        public CodeTypeMemberCollection GetClassCodeTypeMemberCollection(Parsed.Directive directive, out int lineCount)
        {
            Type directiveProcessorType = Host.ResolveDirectiveProcessor(directive.Name);
            if (_directiveProcessors.ContainsKey(directiveProcessorType))
            {
                return _directiveProcessors[directiveProcessorType].GetClassCodeTypeMemberCollectionForDirective(directive, out lineCount);
            }

            lineCount = 0;
            return new CodeTypeMemberCollection();
        }

        /// <summary>
        /// This is the get template settings from directive processors method.
        /// </summary>
        /// <returns>This is the return value.</returns>
        public TemplateSettings GetTemplateSettingsFromDirectiveProcessors()
        {
            TemplateSettings ret = new TemplateSettings();
            foreach (DirectiveProcessor directiveProcessor in _directiveProcessors.Values)
            {
                ret.MergeFrom(directiveProcessor.GetTemplateSettingsForProcessingRun());
            }

            return ret;
        }

        /// <summary>
        /// This is the get pre initialization code from directive processors method.
        /// </summary>
        /// <returns>This is the return value.</returns>
        public string GetPreInitializationCodeFromDirectiveProcessors()
        {
            // AppendLine ends each processor's code with a newline, so every processor adds at
            // least one line, even when it returns an empty string.
            StringBuilder builder = new StringBuilder();
            foreach (DirectiveProcessor directiveProcessor in _directiveProcessors.Values)
            {
                builder.AppendLine(directiveProcessor.GetPreInitializationCodeForProcessingRun());
            }

            return builder.ToString();
        }

        /// <summary>
        /// This is the get post initialization code from directive processors method.
        /// </summary>
        /// <returns>This is the return value.</returns>
        public string GetPostInitializationCodeFromDirectiveProcessors()
        {
            StringBuilder builder = new StringBuilder();
            foreach (DirectiveProcessor directiveProcessor in _directiveProcessors.Values)
            {
                builder.AppendLine(directiveProcessor.GetPostInitializationCodeForProcessingRun());
            }

            return builder.ToString();
        }

        /// <summary>
        /// This is the get class code type member collection from directive processors method.
        /// </summary>
        /// <returns>This is the return value.</returns>
        public CodeTypeMemberCollection GetClassCodeTypeMemberCollectionFromDirectiveProcessors()
        {
            CodeTypeMemberCollection ret = new CodeTypeMemberCollection();
            foreach (DirectiveProcessor directiveProcessor in _directiveProcessors.Values)
            {
                ret.AddRange(directiveProcessor.GetClassCodeTypeMemberCollectionForProcessingRun());
            }

            return ret;
        }

        /// <summary>
        /// This is the get referenced files from directive processors method.
        /// </summary>
        /// <returns>This is the return value.</returns>
        public IEnumerable<string> GetReferencedFilesFromDirectiveProcessors()
        {
            // This returns the live list, not a copy, so changes made by the caller show up here.
            return _referencedFiles;
        }

        /// <summary>
        /// This is the get referenced dot net code files method.
        /// </summary>
        /// <returns>This is the return value.</returns>
        public List<string> GetReferencedDotNetCodeFiles()
        {
            return this._referencedDotNetCodeFiles;
        }
        #endregion Public Methods
    }
}
