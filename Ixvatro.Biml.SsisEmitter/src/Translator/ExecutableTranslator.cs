using System.Linq;
using Ixvatro.Biml.SsisEmitter.IR;
using Ixvatro.Biml.SsisEmitter.Model.ControlFlow;
using Ixvatro.Biml.SsisEmitter.Model.Interfaces;
using Ixvatro.Biml.SsisEmitter.Model.Interfaces.ControlFlow;
using Ixvatro.Biml.SsisEmitter.Translator.Components;
using Ixvatro.Biml.SsisEmitter.Translator.Containers;
using Ixvatro.Flow.FlowFramework;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Flow.FlowFramework.Validation;
using Ixvatro.Languages.Biml;
using Ixvatro.Languages.Biml.LogProvider;
using Ixvatro.Languages.Biml.Platform;
using Ixvatro.Languages.Biml.Task;
using Ixvatro.Utility.Collections;
using Ixvatro.Utility.Extensions;
using AstNode = Ixvatro.Languages.Biml.AstNode;

namespace Ixvatro.Biml.SsisEmitter.Translator
{
    /// <summary>
    /// Shared part of every executable translation: the task itself (its creation name and contact
    /// come from the version resources, keyed by the node's type name) and what every executable
    /// carries (identity, task settings, variables, logging options, property expressions, event
    /// handlers and, for containers, the tasks inside).
    /// </summary>
    internal static class ExecutableTranslator
    {
        /// <summary>
        /// Creates the task executable for a task node. The creation name is the version resource
        /// named after the node's type (for example AstExecuteSqlTaskNode) and the contact the one
        /// with "TaskContact" appended.
        /// </summary>
        public static IExecutable TranslateTaskNode(AstTaskNode node, IFrameworkItem parentItem, Context context)
        {
            string typeName = node.GetType().Name;
            return TranslateTaskNode(node, context.VersionResource.GetString(typeName), context.VersionResource.GetString(typeName + "TaskContact"), parentItem, context);
        }

        /// <summary>
        /// Creates the task executable with the given creation name, which is also its executable
        /// type, and task contact. A missing creation name is only a warning.
        /// </summary>
        public static IExecutable TranslateTaskNode(AstTaskNode node, string creationName, string taskContact, IFrameworkItem parentItem, Context context)
        {
            IExecutable executable = Executable.CreateExecutable(parentItem, context);

            if (creationName.IsNullOrWhiteSpace())
            {
                context.RunnableContext.ValidationReporter.Report(node, Severity.Warning, "The task type {0} could not be found in the resource file when looking up the ID.", (object)node.GetType().Name);
            }

            executable.ExecutableType = creationName;
            ProcessExecutable(executable, node, context);

            executable.Properties.Add(Utility.CreateProperty(context, executable, "CreationName", creationName));
            if (taskContact != null)
            {
                executable.Properties.Add(Utility.CreateProperty(context, executable, "TaskContact", taskContact));
            }

            return executable;
        }

        public static IExecutable ProcessExecutable(IExecutable executable, AstNode node, Context context)
        {
            return ProcessExecutable(executable, node, context, null);
        }

        /// <summary>
        /// Adds what every executable carries, in this order: identity (ObjectName, DTSID,
        /// Description and, from 2012 on, refId), the task settings, variables, logging options,
        /// property expressions, event handlers and finally the tasks and precedence constraints of
        /// a container. designerContainer, when given, receives copies of the lowered tasks.
        /// </summary>
        public static IExecutable ProcessExecutable(IExecutable executable, AstNode node, Context context, Container designerContainer)
        {
            var taskNode = node as AstTaskNode;

            string objectName = node is AstTaskEventHandlerNode eventHandlerNode
                ? EnumTranslator.ConvertToString(eventHandlerNode.EventType)
                : (node as AstNamedNode)?.Name;

            executable.Properties.Add(Utility.CreateProperty(context, executable, "ObjectName", objectName));
            executable.Properties.Add(Utility.CreateProperty(context, executable, "DTSID", Utility.CreateSsisFormattedGuid()));
            executable.Properties.Add(Utility.CreateProperty(context, executable, "Description", node.CombineAnnotations(AnnotationType.Description) ?? string.Empty));

            // From 2012 on executables are referenced by their path, for example Package\Load\Copy.
            if (context.SsisVersion >= ModelIteration.Denali)
            {
                executable.Properties.Add(Utility.CreateProperty(context, executable, "refId", executable.RefId));
            }

            if (taskNode != null)
            {
                executable.Properties.Add(Utility.CreateProperty(context, executable, "Disabled", taskNode.Disabled));
                executable.Properties.Add(Utility.CreateProperty(context, executable, "DelayValidation", taskNode.DelayValidation));
                executable.Properties.Add(Utility.CreateProperty(context, executable, "DisableEventHandlers", taskNode.DisableEventHandlers));
                executable.Properties.Add(Utility.CreateProperty(context, executable, "FailPackageOnFailure", taskNode.FailPackageOnFailure));
                executable.Properties.Add(Utility.CreateProperty(context, executable, "FailParentOnFailure", taskNode.FailParentOnFailure));
                executable.Properties.Add(Utility.CreateProperty(context, executable, "MaxErrorCount", taskNode.MaximumErrorCount));

                // The Biml enumerations carry the SSIS numbers (ForceExecutionResult None is -1,
                // TransactionOption Required is 2, IsolationLevel Serializable is 1048576).
                executable.Properties.Add(Utility.CreateProperty(context, executable, "ForceExecutionResult", (int)taskNode.ForceExecutionResult));
                executable.Properties.Add(Utility.CreateProperty(context, executable, "TransactionOption", (int)taskNode.TransactionOption));
                executable.Properties.Add(Utility.CreateProperty(context, executable, "ISOLevel", (int)taskNode.IsolationLevel));

                // Variables declared in the System namespace are emitted only when they differ from
                // their defaults (see VariableTranslator.ProcessCollection).
                var userVariables = new VulcanCollection<AstVariableNode>();
                var systemVariables = new VulcanCollection<AstVariableNode>();
                foreach (AstVariableNode variableNode in taskNode.Variables)
                {
                    (variableNode.IsSystemVariable ? systemVariables : userVariables).Add(variableNode);
                }

                foreach (IVariable variable in VariableTranslator.ProcessCollection(userVariables, systemVariables, executable, context))
                {
                    executable.Variables.Add((Variable)variable);
                }

                // The package defines the log providers; its tasks select them by name (see
                // LoggingOptionsTranslator), so they are added before any logging options.
                if (executable is IPackage package)
                {
                    foreach (AstLogProviderBaseNode providerNode in taskNode.LogProviders)
                    {
                        LogProvider logProvider = LogProvider.CreateLogProvider(executable, context);
                        logProvider.Properties.Add(Utility.CreateProperty(context, logProvider, "ObjectName", providerNode.Name));
                        logProvider.Properties.Add(Utility.CreateProperty(context, logProvider, "DTSID", Utility.CreateSsisFormattedGuid()));
                        logProvider.Properties.Add(Utility.CreateProperty(context, logProvider, "CreationName", context.VersionResource.GetString(providerNode.GetType().Name)));
                        logProvider.Properties.Add(Utility.CreateProperty(context, logProvider, "ConfigString", providerNode.Connection?.Name ?? string.Empty));
                        logProvider.Properties.Add(Utility.CreateProperty(context, logProvider, "Description", providerNode.CombineAnnotations(AnnotationType.Description) ?? string.Empty));
                        package.LogProviders.Add(logProvider);
                    }
                }

                executable.LoggingOptions = LoggingOptionsTranslator.TranslateTaskNode(taskNode, executable, context);

                foreach (AstPropertyExpressionNode expressionNode in taskNode.Expressions)
                {
                    executable.Expressions.Add(PropertyExpressionTranslator.CreatePropertyExpression(executable, expressionNode, taskNode, context));
                }

                foreach (AstTaskEventHandlerNode eventNode in taskNode.Events)
                {
                    executable.EventHandlers.Add(EventHandlerTranslator.ToSsisModel(eventNode, executable, context));
                }
            }

            if (node is AstContainerTaskBaseNode containerNode && executable is IContainer container)
            {
                ContainerTranslator.ToSsisModel(container, containerNode, context, designerContainer);

                // In Linear mode each task runs after the one before it succeeds; a task that
                // names its own inputs keeps only those. Tasks left out for want of a translator
                // are passed over, so the chain joins the tasks on either side.
                if (containerNode.ConstraintMode == ContainerConstraintMode.Linear)
                {
                    AstTaskNode previous = null;
                    foreach (AstTaskNode task in containerNode.Tasks)
                    {
                        if (string.IsNullOrEmpty(container.GetExecutableId(task.SsisSafeName)))
                        {
                            continue;
                        }

                        if (previous != null && (task.PrecedenceConstraints == null || task.PrecedenceConstraints.Inputs.Count == 0))
                        {
                            var constraintsNode = new AstTaskflowPrecedenceConstraintsNode(task);
                            var inputNode = new AstTaskflowInputPathNode(constraintsNode) { OutputPath = previous.OutputPath };
                            container.PrecedenceConstraints.Add(PrecedenceConstraintTranslator.ToSsisModel(constraintsNode, inputNode, container, context) as PrecedenceConstraint);
                        }

                        previous = task;
                    }
                }
            }

            return executable;
        }
    }
}
