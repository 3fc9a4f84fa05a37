/*
 * Loads a framework settings script and applies the transformer BimlScripts it lists to the AST
 * root of an incoming AstIR. Every public constructor chains to the private one, which resolves
 * the language assembly, root item type, assembly references and imports. Each public constructor
 * then loads the settings from a bundle, a resource assembly or a file path. When command-line
 * override is enabled, Execute may reload the settings from the compiler settings before calling
 * ApplyTransformerFramework. That method registers each script, precompiles them and then applies
 * the templates. All of this happens while the static read-only override flag is switched on, and
 * the flag's earlier value is restored afterwards.
 */
using System;
using System.IO;
using System.Reflection;
using System.Collections.Generic;
using System.Linq;
using Ixvatro.Flow.FlowFramework.CoreModel.Framework;
using Ixvatro.Flow.FlowFramework.Engine.IR;
using Ixvatro.Flow.FlowFramework.Engine.Kernel;
using Ixvatro.Flow.FlowFramework.Engine;
using Ixvatro.Flow.FlowFramework.Files;
using Ixvatro.Flow.FlowFramework.Properties;
using Ixvatro.Flow.FlowFramework.Validation;
using Ixvatro.Utility.Files;
using Ixvatro.Utility.Validation;
using Ixvatro.Utility.ComponentModel;
using Ixvatro.Utility.Extensions;

namespace Ixvatro.Flow.FlowFramework.Phases
{
    /// <summary>
    /// A phase that applies the framework transformer BimlScripts to the AST.
    /// </summary>
    [PhaseFriendlyName("FrameworkTransformerPhase")]
    public class FrameworkTransformerPhase : BasicPhase
    {
        /// <summary>
        /// Set only when settings come from a resource assembly. Loading from a bundle does not
        /// clear it, so a value from an earlier load stays in place.
        /// </summary>
        private Assembly _frameworkSettingsResourceAssembly = null;
        private FrameworkSettings _frameworkSettingsConfiguration ;
        private readonly bool _forceDisableIncrementalChangeTracking;
        private AstIR _astIr;
        private readonly string _defaultXmlNamespace;
        private readonly Assembly _languageAssembly;
        private readonly Type _rootItemType;
        private readonly bool _enableCommandLineOverride;
        /// <summary>
        /// Holds a path relative to the bundle after a bundle load, or a directory after the
        /// file-path fallback. The file-path constructor never sets it, so in that case it stays
        /// null.
        /// </summary>
        private string _frameworkSettingsFilePath;
        private readonly IEnumerable<string> _standardAssemblyReferences;
        private readonly IEnumerable<string> _standardImports;
        /// <summary>
        /// Set only by a bundle load. A later non-bundle load does not reset it, so
        /// ApplyTransformerFramework still receives the old bundle.
        /// </summary>
        private BundleFile _parentBundleFile;

        /// <summary>
        /// Loads the settings with required set to false. A missing bundle, assembly or resource
        /// therefore reports nothing and still produces a parsed configuration. Execute may replace
        /// that configuration later from the command line.
        /// </summary>
        public FrameworkTransformerPhase(string workflowUniqueName, RunnableContext runnableContext, string defaultXmlNamespace, string languageAssemblyName, string rootItemTypeName, bool enableCommandLineOverride, string frameworkSettingsBundle,
            string frameworkSettingsResourceAssembly, string frameworkSettingsPath, string standardAssemblyReferences, string standardImports)
            : this(workflowUniqueName, runnableContext, defaultXmlNamespace, languageAssemblyName, rootItemTypeName, standardAssemblyReferences, standardImports)
        {
            _enableCommandLineOverride = enableCommandLineOverride;

            _forceDisableIncrementalChangeTracking = false;

            InitializeFrameworkSettings(frameworkSettingsBundle, frameworkSettingsResourceAssembly, frameworkSettingsPath, false);
        }

        /// <summary>
        /// Unlike the bundle path, the assembly and resource loads here report their failures
        /// through the ValidationReporter.
        /// </summary>
        public FrameworkTransformerPhase(string workflowUniqueName, RunnableContext runnableContext, string defaultXmlNamespace, string languageAssemblyName, string rootItemTypeName, 
            string frameworkSettingsResourceAssembly, string frameworkSettingsResourcePath,
            string standardAssemblyReferences, string standardImports, bool forceDisableIncrementalChangeTracking)
            : this(workflowUniqueName, runnableContext, defaultXmlNamespace, languageAssemblyName, rootItemTypeName, standardAssemblyReferences, standardImports)
        {
            _frameworkSettingsResourceAssembly = PathResolver.GetAssembly(WorkflowUniqueName, Assembly.GetExecutingAssembly(), frameworkSettingsResourceAssembly, null, RunnableContext.ValidationReporter);
            var templateSettingScript = PathResolver.GetResourceText(WorkflowUniqueName, _frameworkSettingsResourceAssembly, frameworkSettingsResourcePath, RunnableContext.ValidationReporter);
            _frameworkSettingsConfiguration = FrameworkSettingsEngine.ParseFrameworkSettings(templateSettingScript, RunnableContext.ValidationReporter);

            _forceDisableIncrementalChangeTracking = forceDisableIncrementalChangeTracking;
        }

        /// <summary>
        /// Reads the settings file through the ambiguous-path lookup, which can resolve it relative
        /// to the executing assembly, and reports failures.
        /// </summary>
        public FrameworkTransformerPhase(string workflowUniqueName, RunnableContext runnableContext, string defaultXmlNamespace, string languageAssemblyName, string rootItemTypeName,
            string frameworkSettingsFilePath,
            string standardAssemblyReferences, string standardImports, bool forceDisableIncrementalChangeTracking)
            : this(workflowUniqueName, runnableContext, defaultXmlNamespace, languageAssemblyName, rootItemTypeName, standardAssemblyReferences, standardImports)
        {
            var templateSettingScript = PathResolver.GetAmbiguousFilePathText(WorkflowUniqueName, null, System.Reflection.Assembly.GetExecutingAssembly(),
                                    null, frameworkSettingsFilePath, RunnableContext.ValidationReporter);
            _frameworkSettingsConfiguration = FrameworkSettingsEngine.ParseFrameworkSettings(templateSettingScript, RunnableContext.ValidationReporter);

            _forceDisableIncrementalChangeTracking = forceDisableIncrementalChangeTracking;
        }

        public FrameworkTransformerPhase(string workflowUniqueName, RunnableContext runnableContext, string defaultXmlNamespace, string languageAssemblyName, string rootItemTypeName, 
            string frameworkSettingsResourceAssembly, string frameworkSettingsResourcePath, string standardAssemblyReferences, string standardImports)
            : this(workflowUniqueName, runnableContext, defaultXmlNamespace, languageAssemblyName, rootItemTypeName, frameworkSettingsResourceAssembly, frameworkSettingsResourcePath, standardAssemblyReferences, standardImports, false)
        {
        }

        public FrameworkTransformerPhase(string workflowUniqueName, RunnableContext runnableContext, string defaultXmlNamespace, string languageAssemblyName, string rootItemTypeName,
            string frameworkSettingsFilePath, string standardAssemblyReferences, string standardImports)
            : this(workflowUniqueName, runnableContext, defaultXmlNamespace, languageAssemblyName, rootItemTypeName, frameworkSettingsFilePath, standardAssemblyReferences, standardImports, false)
        {
        }

        /// <summary>
        /// Tries the sources in order: the bundle when bundlePath is not blank, otherwise the
        /// resource assembly, and then a plain file path if the resource text is blank. The
        /// required flag decides both whether the lower-level loads report problems and whether an
        /// empty result is reported as an error.
        /// </summary>
        private void InitializeFrameworkSettings(string bundlePath, string resourceAssembly, string templateSettingsPath, bool required)
        {
            // A null reporter keeps the bundle and assembly loads quiet, so optional settings that
            // are missing cause no errors.
            var reporter = required ? RunnableContext.ValidationReporter : null;
            string frameworkSettingsScript = null;

            if (!bundlePath.IsNullOrWhiteSpace())
            {
                _parentBundleFile = new BundleFile(bundlePath, reporter);

                // Builds the full path to match against the bundle's framework files. For example,
                // "C:\b" combined with "cfg\s.xml" gives "C:\b\cfg\s.xml". If nothing matches
                // exactly, the script stays null.
                var fullTemplateSettingsPath = Path.Combine(bundlePath, templateSettingsPath);
                var templateSettingsFile = _parentBundleFile.FrameworkFiles.FirstOrDefault(i => i.FilePath == fullTemplateSettingsPath);

                if (templateSettingsFile != null)
                {
                    frameworkSettingsScript = templateSettingsFile.StaticText;
                    _frameworkSettingsFilePath = templateSettingsPath;
                }
            }
            else
            {
                if (!resourceAssembly.IsNullOrWhiteSpace())
                {
                    _frameworkSettingsResourceAssembly = PathResolver.GetAssembly(WorkflowUniqueName, Assembly.GetExecutingAssembly(), resourceAssembly, null, reporter);
                }

                if (!templateSettingsPath.IsNullOrWhiteSpace())
                {
                    if (_frameworkSettingsResourceAssembly != null)
                    {
                        // The lookup passes a null reporter, so a missing resource is not reported
                        // and the code falls through to the file lookup below.
                        frameworkSettingsScript = PathResolver.GetResourceText(WorkflowUniqueName, _frameworkSettingsResourceAssembly, templateSettingsPath, null);
                    }

                    // This also covers the case where no resource assembly is loaded. For
                    // "cfg\s.xml" the stored path becomes "cfg". That directory is stored even
                    // when the file lookup also returns nothing.
                    if (frameworkSettingsScript.IsNullOrWhiteSpace())
                    {
                        frameworkSettingsScript = PathResolver.GetAmbiguousFilePathText(WorkflowUniqueName, null, Assembly.GetExecutingAssembly(), null, templateSettingsPath, null);
                        _frameworkSettingsFilePath = Path.GetDirectoryName(templateSettingsPath);
                    }
                }
            }

            // Only command-line reloads pass required as true. In the message, {0} is the settings
            // path, {1} a newline, {2} the assembly and {3} the bundle.
            if (required && frameworkSettingsScript.IsNullOrWhiteSpace())
            {
                RunnableContext.ValidationReporter.Report(WorkflowUniqueName, Severity.Error, "Could not load Transformation Script Settings:{1}TransformationScriptSettingsPath:{0}{1}TransformationScriptResourceAssembly:{2}{1}TransformationScriptBundle:{3}", templateSettingsPath, Environment.NewLine, resourceAssembly, bundlePath);
            }

            // Parsing runs even when no script was found, and the result always replaces any
            // earlier configuration.
            _frameworkSettingsConfiguration = FrameworkSettingsEngine.ParseFrameworkSettings(frameworkSettingsScript, RunnableContext.ValidationReporter);
        }

        /// <summary>
        /// Every public constructor ends up here, so the phase condition is always the fixed string
        /// "!ImportSsis" and never a value from the caller.
        /// </summary>
        private FrameworkTransformerPhase(string workflowUniqueName, RunnableContext runnableContext, string defaultXmlNamespace,
            string languageAssemblyName, string rootItemTypeName, string standardAssemblyReferenceString, string standardImportString)
            : base(workflowUniqueName, runnableContext, "!ImportSsis")
        {
            _defaultXmlNamespace = defaultXmlNamespace;
                
            _languageAssembly = PathResolver.GetAssembly(WorkflowUniqueName, Assembly.GetExecutingAssembly(), languageAssemblyName, null, RunnableContext.ValidationReporter);

            if (_languageAssembly != null)
            {
                // If the language assembly fails to load, the root item type stays null.
                _rootItemType = PathResolver.LoadType(WorkflowUniqueName, _languageAssembly, rootItemTypeName, RunnableContext.ValidationReporter);
            }

            // The literal text "null" means no list. Otherwise empty entries are dropped, so
            // "A;;B;" gives ["A", "B"].
            if (standardAssemblyReferenceString != "null")
            {
                _standardAssemblyReferences = standardAssemblyReferenceString.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            }

            if (standardImportString != "null")
            {
                _standardImports = standardImportString.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            }
        }

        public override Type InputIRType => typeof(AstIR);

        public override string Name => "FrameworkTransformerPhase";

        /// <summary>
        /// Returns its input unchanged when the condition is false, the phase is disabled or the
        /// input is not an AstIR. Otherwise it transforms the AstIR in place and returns the same
        /// instance.
        /// </summary>
        public override IIR Execute(IIR predecessorIR)
        {
            if (!EvaluateCondition(predecessorIR) || IsPhaseDisabled(predecessorIR.CompilerSettings))
            {
                return predecessorIR;
            }

            var astIr = predecessorIR as AstIR;

            if (astIr != null)
            {
                _astIr = astIr;

                // The override happens only if at least one of the three compiler settings is a
                // non-blank string. A value that is not a string is treated as null. Because
                // required is true here, load failures are reported.
                if (_enableCommandLineOverride)
                {
                    // Override settings from Framework API command line
                    object templateSettings;
                    _astIr.CompilerSettings.TryGetValue("TransformationScriptSettings", out templateSettings);
                    object transformationScriptResourceAssembly;
                    _astIr.CompilerSettings.TryGetValue("TransformationScriptResourceAssembly", out transformationScriptResourceAssembly);
                    object bundlePath;
                    _astIr.CompilerSettings.TryGetValue("TransformationScriptBundle", out bundlePath);

                    var settings = templateSettings as string;
                    var assembly = transformationScriptResourceAssembly as string;
                    var bundle = bundlePath as string;

                    if (!settings.IsNullOrWhiteSpace() || !assembly.IsNullOrWhiteSpace() || !bundle.IsNullOrWhiteSpace())
                    {
                        InitializeFrameworkSettings(bundle, assembly, settings, true);
                    }
                }

                // This reads RootItemName and TargetItemName from the current configuration, so a
                // configuration must already exist by this point.
                ApplyTransformerFramework(WorkflowUniqueName, _astIr, _defaultXmlNamespace, _frameworkSettingsConfiguration,
                    _frameworkSettingsFilePath, _parentBundleFile, _frameworkSettingsResourceAssembly, _rootItemType, 
                    RunnableContext, _standardAssemblyReferences, _standardImports, 
                    _frameworkSettingsConfiguration.RootItemName, _frameworkSettingsConfiguration.TargetItemName,
                    _forceDisableIncrementalChangeTracking);
                return _astIr;
            }

            return predecessorIR;
        }

        /// <summary>
        /// Takes all of its state as parameters, so it can run without a phase instance. The order
        /// matters: every script is registered before PreCompile, and PreCompile runs before
        /// ApplyTemplates.
        /// </summary>
        internal static void ApplyTransformerFramework(string workflowUniqueName, AstIR astIr, string defaultXmlNamespace, 
            FrameworkSettings frameworkSettingsConfiguration, string frameworkSettingsFilePath, BundleFile parentBundleFile, 
            Assembly frameworkSettingsResourceAssembly, Type rootItemType, RunnableContext runnableContext, 
            IEnumerable<string> standardAssemblyReferences, IEnumerable<string> standardImports, string rootItemName, string targetItemName,
            bool forceDisableIncrementalChangeTracking)
        {
            var bulkTransformer = new BulkTransformer(
                rootItemType,
                runnableContext,
                astIr.CompilerSettings,
                standardAssemblyReferences,
                standardImports,
                rootItemName, 
                targetItemName);

            // Inside a bundle, the stored relative path is joined to the bundle's FilePath and cut
            // down to its directory. For example, "C:\b" and "cfg\s.xml" give "C:\b\cfg". Outside
            // a bundle, the stored value is used as it is.
            string effectiveFrameworkSettingsPath = frameworkSettingsFilePath;
            if (parentBundleFile != null && frameworkSettingsFilePath != null)
            {
                effectiveFrameworkSettingsPath = Path.GetDirectoryName(Path.Combine(parentBundleFile.FilePath, frameworkSettingsFilePath));
            }

            // The settings resource assembly is passed in two argument positions. The language
            // assembly is taken from the root item type.
            var pathResolver = new PathResolver(workflowUniqueName, frameworkSettingsResourceAssembly, rootItemType.Assembly, frameworkSettingsResourceAssembly,
                            parentBundleFile, effectiveFrameworkSettingsPath, runnableContext.ValidationReporter);

            foreach (var script in frameworkSettingsConfiguration.TransformerBimlScripts)
            {
                bulkTransformer.RegisterScript(pathResolver, script);
            }

            // Compiles all registered scripts together, once, before any template is applied.
            bulkTransformer.PreCompile(runnableContext.ValidationReporter);

            // The override flag is static and shared, so its previous value is saved here and
            // restored in the finally block even if ApplyTemplates throws.
            bool wasItemsOverridden = VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems;
            VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems = true;

            try
            {
                FrameworkSettingsEngine.ApplyTemplates(pathResolver, frameworkSettingsConfiguration, astIr.RootItem, bulkTransformer, runnableContext.ValidationReporter,
                    defaultXmlNamespace, rootItemType, forceDisableIncrementalChangeTracking, astIr.UnboundReferences);
            }
            catch (AlreadyReportedValidationException)
            {
                // Errors that were already reported become a generic exception with a fixed
                // message and no inner exception. Any other exception passes through unchanged.
                throw new Exception("Framework Transformer experienced a fatal error.");
            }
            finally
            {
                VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems = wasItemsOverridden;
            }
        }
    }
}
