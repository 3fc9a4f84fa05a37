/*
 * Runs, on an AST-form IR, every framework transformer that loaded plugin assemblies declare
 * through an attribute. The constructor resolves the language assembly and root item type once and
 * splits the semicolon-separated reference and import lists. Execute then walks each plugin
 * assembly, reads each attribute's embedded resource text and parses it into framework settings.
 * It hands those settings, together with the stored configuration, to
 * FrameworkTransformerPhase.ApplyTransformerFramework. The same AST object goes to each of those
 * calls in turn and is returned at the end.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Ixvatro.Flow.FlowFramework.CoreModel.Framework;
using Ixvatro.Flow.FlowFramework.Engine;
using Ixvatro.Flow.FlowFramework.Engine.IR;
using Ixvatro.Flow.FlowFramework.Engine.Kernel;
using static Ixvatro.Flow.FlowFramework.Engine.Utility;
using Ixvatro.Flow.FlowFramework.Markup;
using Ixvatro.Utility.Common;
using Ixvatro.Utility.Files;
using Ixvatro.Utility.Validation;

namespace Ixvatro.Flow.FlowFramework.Phases
{
    [PhaseFriendlyName("PluginFrameworkTransformerPhase")]
    public class PluginFrameworkTransformerPhase : BasicPhase
    {
        /// <summary>
        /// Passed through to every transformer call; constructors that do not take it set it to
        /// false.
        /// </summary>
        private readonly bool _forceDisableIncrementalChangeTracking;
        /// <summary>
        /// Set at the start of each Execute call and reused by every transformer applied in that
        /// run; being instance state, it keeps the last AST seen.
        /// </summary>
        private AstIR _astIr;
        private readonly string _defaultXmlNamespace;
        private readonly Assembly _languageAssembly;
        private readonly Type _rootItemType;
        private readonly IEnumerable<string> _standardAssemblyReferences;
        private readonly IEnumerable<string> _standardImports;

        #region Constructors

        /// <summary>
        /// The three shorter constructors all chain into the last one, filling in a null condition,
        /// false for the change-tracking flag, or both.
        /// </summary>
        public PluginFrameworkTransformerPhase(string workflowUniqueName, RunnableContext runnableContext, string defaultXmlNamespace
            , string languageAssemblyName, string rootItemTypeName, string standardAssemblyReferences
            , string standardImports)
            : this(workflowUniqueName, runnableContext, defaultXmlNamespace, languageAssemblyName, rootItemTypeName, standardAssemblyReferences, standardImports, null) { }

        public PluginFrameworkTransformerPhase(string workflowUniqueName, RunnableContext runnableContext, string defaultXmlNamespace
            , string languageAssemblyName, string rootItemTypeName, string standardAssemblyReferences
            , string standardImports, string condition) :
            this(workflowUniqueName, runnableContext, defaultXmlNamespace, languageAssemblyName, rootItemTypeName, standardAssemblyReferences, standardImports, false, condition)
        { }

        public PluginFrameworkTransformerPhase(string workflowUniqueName, RunnableContext runnableContext, string defaultXmlNamespace
            , string languageAssemblyName, string rootItemTypeName, string standardAssemblyReferenceString
            , string standardImportString, bool forceDisableIncrementalChangeTracking)
            : this(workflowUniqueName, runnableContext, defaultXmlNamespace, languageAssemblyName, rootItemTypeName, standardAssemblyReferenceString, standardImportString, forceDisableIncrementalChangeTracking, null) { }

        public PluginFrameworkTransformerPhase(string workflowUniqueName, RunnableContext runnableContext, string defaultXmlNamespace
            , string languageAssemblyName, string rootItemTypeName, string standardAssemblyReferenceString
            , string standardImportString, bool forceDisableIncrementalChangeTracking, string condition) : base(workflowUniqueName, runnableContext, condition)
        {
            _forceDisableIncrementalChangeTracking = forceDisableIncrementalChangeTracking;
            _defaultXmlNamespace = defaultXmlNamespace;

            // Any problem is reported through the run's validation reporter; the null check below
            // covers the case where no assembly comes back.
            _languageAssembly = PathResolver.GetAssembly(WorkflowUniqueName, Assembly.GetExecutingAssembly(),
                languageAssemblyName, null, RunnableContext.ValidationReporter);

            // Without a language assembly the root item type stays null, and that null is what
            // each transformer call then receives.
            if (_languageAssembly != null)
                _rootItemType = PathResolver.LoadType(WorkflowUniqueName, _languageAssembly, rootItemTypeName, reporter: RunnableContext.ValidationReporter);

            // The literal text "null", not a null reference, means no list and leaves the field
            // null; otherwise empty segments are dropped, so "A.dll;;B.dll;" yields the two
            // entries A.dll and B.dll.
            if (standardAssemblyReferenceString != "null")
                _standardAssemblyReferences = standardAssemblyReferenceString.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);

            if (standardImportString != "null")
                _standardImports = standardImportString.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
        }

        #endregion Constructors

        public override Type InputIRType => typeof(AstIR);
        public override string Name => "PluginFrameworkTransformerPhase";

        public override IIR Execute(IIR predecessorIR)
        {
            if (!EvaluateCondition(predecessorIR) || IsPhaseDisabled(predecessorIR.CompilerSettings))
                return predecessorIR;

            // Only an AstIR is transformed; any other IR type falls through and is returned as
            // received.
            if (predecessorIR is AstIR ir)
            {
                _astIr = ir;

                foreach (Assembly assembly in ModelPluginLoader.PluginAssemblies)
                {
                    // An assembly may carry several transformer attributes, each applied
                    // separately in the order they are enumerated; assemblies with none contribute
                    // nothing.
                    IEnumerable<Attribute> plugins = CustomAttributeProvider.Global.GetAttribute<FlowLanguageExtensionFrameworkTransformerAttribute>(assembly, false);

                    foreach (FlowLanguageExtensionFrameworkTransformerAttribute attribute in plugins)
                    {
                        Assembly pluginAssembly = assembly;
                        string resourceStream = PathResolver.GetResourceText(WorkflowUniqueName, pluginAssembly, attribute.ResourceName, reporter: RunnableContext.ValidationReporter);

                        // Each attribute's resource is parsed on its own, so one plugin's
                        // settings, root item name and target item name never carry over to the
                        // next.
                        FrameworkSettings settings = FrameworkSettingsEngine.ParseFrameworkSettings(resourceStream, RunnableContext.ValidationReporter);

                        // The two null arguments and the settings' root and target item names are
                        // passed by position, so their order must match the callee's parameter
                        // list.
                        FrameworkTransformerPhase.ApplyTransformerFramework(
                              WorkflowUniqueName
                            , _astIr
                            , _defaultXmlNamespace
                            , settings
                            , null
                            , null
                            , pluginAssembly
                            , _rootItemType
                            , RunnableContext
                            , _standardAssemblyReferences
                            , _standardImports
                            , settings.RootItemName
                            , settings.TargetItemName
                            , _forceDisableIncrementalChangeTracking);
                    }
                }

                return _astIr;
            }

            return predecessorIR;
        }
    }
}
