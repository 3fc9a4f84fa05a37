/*
 * Translates a Biml script component transformation node into an SSIS ScriptComponent. The untyped
 * entry point returns null for other node types, and for SSIS 2005 targets it reports an error and
 * throws. The typed overload creates the component and passes it through ScriptComponentUtility
 * steps for connections, the input buffer, output buffers and properties. Error handling is
 * applied last.
 */
using Ixvatro.Biml.SsisEmitter.Model;
using Ixvatro.Biml.SsisEmitter.Model.Dataflow;
using Ixvatro.Biml.SsisEmitter.Translator.PlugIns;
using Ixvatro.Flow.FlowFramework;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Flow.FlowFramework.Validation;
using Ixvatro.Languages.Biml;
using Ixvatro.Languages.Biml.Platform;
using Ixvatro.Languages.Biml.Transformation;
namespace Ixvatro.Biml.SsisEmitter.Translator.Components.Transforms;

internal static class ScriptTransformationTranslator
{
    [AstToSsisTranslator(typeof(AstScriptComponentTransformationNode))]
    public static Model.AstNode Translate(Ixvatro.Languages.Biml.AstNode node, IFrameworkItem parentItem, SsisEmitter.IR.Context context)
    {
        if (node is not AstScriptComponentTransformationNode scriptNode)
        {
            return null;
        }
        
        if (context.SsisVersion == SsisVersion.Ssis2005)
        {
            context.RunnableContext.ValidationReporter.Report(node, Severity.Error, "Node {0}: Script Components are not presently supported for SSIS 2005 targets.", scriptNode.Name);
            // Throwing after the report stops this translation instead of returning null.
            throw new AlreadyReportedValidationException();
        }

        return Translate(scriptNode, parentItem, context);
    }

    public static Component Translate(AstScriptComponentTransformationNode node, IFrameworkItem parentItem, SsisEmitter.IR.Context context)
    {
        using var eventlog = Ixvatro.Utility.Logging.LoggingManager.TryDefaultLogStart(false, "Emit SSIS Component", "AstScriptComponentTransformationNode", node.ScopedName);

        var component = ComponentTranslator.CreateComponent(parentItem, node, "ScriptComponent", context);

        component.UsesDispositions = false;

        // The materialized script project is read once and shared by all four processing steps.
        var scriptProject = node.MaterializedScriptProject;

        ScriptComponentUtility.ProcessScriptConnections(scriptProject, component, context);

        var inputPath = ScriptComponentUtility.ProcessScriptInputBuffer(node, scriptProject, component, context);

        // Output buffers receive the input produced by the previous step, so the input buffer must
        // be processed first.
        ScriptComponentUtility.ProcessScriptOutputBuffers(node, scriptProject, component, inputPath, context);

        ScriptComponentUtility.ProcessScriptProperties(node, node.ProjectCoreName, scriptProject, component, context);

        ComponentTranslator.ProcessErrorHandling(node.ErrorHandling, component, context);

        return component;
    }
}
