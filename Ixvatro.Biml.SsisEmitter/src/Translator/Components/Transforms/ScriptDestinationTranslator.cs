/*
 * Builds the SSIS script component for a script-component destination node. The plug-in entry
 * point checks the node type and rejects SSIS 2005 targets, then hands off to the typed Translate
 * overload. That overload creates the component, turns off dispositions, and fills connections,
 * input and output buffers, and properties from the node's materialized script project before
 * applying error handling.
 */
using Ixvatro.Biml.SsisEmitter.IR;
using Ixvatro.Biml.SsisEmitter.Model;
using Ixvatro.Biml.SsisEmitter.Model.Dataflow;
using Ixvatro.Biml.SsisEmitter.Translator.PlugIns;
using Ixvatro.Flow.FlowFramework;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Flow.FlowFramework.Validation;
using Ixvatro.Languages.Biml.Platform;
using Ixvatro.Languages.Biml.Transformation.Destination;
using Ixvatro.Utility.Logging;

namespace Ixvatro.Biml.SsisEmitter.Translator.Components.Transforms
{
    /// <summary>
    /// Translates an AstScriptComponentDestinationNode into its SSIS object model
    /// </summary>
    internal static class ScriptDestinationTranslator
    {
        #region Plugin Methods
        [AstToSsisTranslator(typeof(AstScriptComponentDestinationNode))]
        public static Ixvatro.Biml.SsisEmitter.Model.AstNode Translate(Ixvatro.Languages.Biml.AstNode node, IFrameworkItem parentItem, Context context)
        {
            // Nodes of any other type return null.
            if (!(node is AstScriptComponentDestinationNode astNode))
                return null;

            if(context.SsisVersion == SsisVersion.SQL2005)
            {
                // SSIS 2005 targets are reported as a validation error on the node, and
                // translation stops with an AlreadyReportedValidationException.
                context.RunnableContext.ValidationReporter.Report(node, 
                    Severity.Error, 
                    "Node {0}: Script Components are not presently supported for SSIS 2005 targets.", 
                    astNode.Name);
                throw new AlreadyReportedValidationException();
            }

            // Overload resolution picks the typed Translate below, since astNode has the
            // destination node type.
            return Translate(astNode, parentItem, context);
        }
        #endregion
        #region Public Methods
        /// <summary>
        /// Translates an AstScriptComponentDestinationNode into its SSIS object model
        /// </summary>
        /// <returns>Destination component for the AstScriptComponentDestinationNode.</returns>
        public static Component Translate(AstScriptComponentDestinationNode node, IFrameworkItem parentItem, Context context)
        {
            LogEvent logEvent = null;
            try
            {
                logEvent = LoggingManager.TryDefaultLogStart(false,
                    "Emit SSIS Component", new[] { "AstScriptComponentDestinationNode", node.ScopedName });
                Component component = ComponentTranslator.CreateComponent(parentItem, node, "ScriptComponent", context);
                // Force dispositions to  blank. If the author needs to set a new value they can still set a custom property in the script
                component.UsesDispositions = false;

                // The buffer steps run in order: ProcessScriptInputBuffer returns the buffer that
                // ProcessScriptOutputBuffers needs, so the output buffers must be processed after
                // it.
                var project = node.MaterializedScriptProject;
                ScriptComponentUtility.ProcessScriptConnections(project, component, context);
                var outputBuffer = ScriptComponentUtility.ProcessScriptInputBuffer(node, project, component, context);
                ScriptComponentUtility.ProcessScriptOutputBuffers(node, project, component, outputBuffer, context);
                ScriptComponentUtility.ProcessScriptProperties(node, node.ProjectCoreName, project, component, context);

                // Error handling is applied last, after connections, buffers and properties are on
                // the component.
                ComponentTranslator.ProcessErrorHandling(node.ErrorHandling, component, context);

                return component;
            }
            finally
            {
                logEvent.LogEnd();
            }
        }
        #endregion
    }
}
