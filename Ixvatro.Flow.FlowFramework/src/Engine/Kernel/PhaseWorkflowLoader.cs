using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Ixvatro.Flow.FlowFramework.CoreModel.Workflow;
using Ixvatro.Flow.FlowFramework.Engine.Binding;
using Ixvatro.Flow.FlowFramework.Properties;
using Ixvatro.Flow.FlowFramework.Validation;

namespace Ixvatro.Flow.FlowFramework.Engine.Kernel
{
    /// <summary>
    /// Reads a phase workflow file (FlowModel.xsd) and builds the runnable workflows it defines,
    /// with their phases created through the phase plug-in loader.
    /// </summary>
    public class PhaseWorkflowLoader
    {
        private const string PhaseWorkflowNamespace = "http://schemas.ixvatro.com/FlowModel.xsd";

        /// <summary>
        /// Builds the workflow the file names as its default.
        /// </summary>
        public PhaseWorkflowLoader(string workflowPath, RunnableContext runnableContext)
            : this(workflowPath, null, runnableContext)
        {
        }

        /// <summary>
        /// Builds only the named workflow, or the file's default one when the name is null or empty
        /// (every workflow when the file names no default, which is reported).
        /// </summary>
        public PhaseWorkflowLoader(string workflowPath, string workflowName, RunnableContext runnableContext)
        {
            PhaseWorkflowsByName = new Dictionary<string, PhaseWorkflow>();

            var unboundReferences = new UnboundReferences();
            var configuration = (PhaseWorkflowConfiguration)AstParser.Parse(null, File.ReadAllText(workflowPath), PhaseWorkflowNamespace, typeof(PhaseWorkflowConfiguration), unboundReferences, true, null, runnableContext.ValidationReporter);
            unboundReferences.ResolveAll(configuration.SymbolTable);
            UnboundReferencesValidator.Validate(runnableContext.ValidationReporter, unboundReferences);

            if (configuration.DefaultPhaseWorkflow != null)
            {
                DefaultWorkflowName = configuration.DefaultPhaseWorkflow.Name;
            }
            else if (string.IsNullOrEmpty(workflowName))
            {
                runnableContext.ValidationReporter.Report(Severity.Error, Resources.ErrorInvalidWorkflowDefaultName);
            }

            workflowName = string.IsNullOrEmpty(workflowName) ? DefaultWorkflowName : workflowName;

            var phasePluginLoader = new PhasePluginLoader(runnableContext);
            foreach (CoreModel.Workflow.PhaseWorkflow workflowModel in configuration.PhaseWorkflows)
            {
                if (!string.IsNullOrEmpty(workflowName) && workflowModel.Name != workflowName)
                {
                    continue;
                }

                if (PhaseWorkflowsByName.ContainsKey(workflowModel.Name))
                {
                    runnableContext.ValidationReporter.Report(Severity.Error, string.Format(CultureInfo.CurrentCulture, Resources.ErrorAttemptedWorkflowDuplicatename, workflowModel.Name));
                    continue;
                }

                PhaseWorkflowsByName.Add(workflowModel.Name, new PhaseWorkflow(workflowModel, phasePluginLoader, runnableContext));
            }
        }

        public Dictionary<string, PhaseWorkflow> PhaseWorkflowsByName { get; private set; }

        /// <summary>
        /// The workflow the file names as its default, or null when it names none.
        /// </summary>
        public string DefaultWorkflowName { get; private set; }
    }
}
