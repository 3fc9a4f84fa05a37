/*
 * Translates a Biml conditional split node into an SSIS component. The single input is built
 * first. Each condition path then becomes an output whose expression DataflowExpressionTranslator
 * rewrites into lineage form, adding every column it reads to that input as read-only. Condition
 * outputs are added in declaration order, so each one's EvaluationOrder equals its position among
 * them. The default output follows, then the error output, and error handling is applied last,
 * once every output is attached.
 */
using System;
using Ixvatro.Biml.SsisEmitter.IR;
using Ixvatro.Biml.SsisEmitter.Model;
using Ixvatro.Biml.SsisEmitter.Model.Dataflow;
using Ixvatro.Biml.SsisEmitter.Translator.PlugIns;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Languages.Biml.Transformation;
using Ixvatro.Utility.Logging;

namespace Ixvatro.Biml.SsisEmitter.Translator.Components.Transforms
{
    /// <summary>
    /// Builds a Conditional Split component: one synchronous output per condition, in the order
    /// the conditions are evaluated, then the default output and the error output.
    /// </summary>
    internal static class ConditionalSplitTranslator
    {
        /// <summary>
        /// Entry point registered for AstConditionalSplitNode; any other node type yields null
        /// instead of an exception.
        /// </summary>
        [AstToSsisTranslator(typeof(AstConditionalSplitNode))]
        public static Model.AstNode Translate(Languages.Biml.AstNode node, IFrameworkItem parentItem, Context context)
        {
            var conditionalSplitNode = node as AstConditionalSplitNode;
            return conditionalSplitNode != null ? Translate(conditionalSplitNode, parentItem, context) : null;
        }

        public static Component Translate(AstConditionalSplitNode node, IFrameworkItem parentItem, Context context)
        {
            using (LoggingManager.TryDefaultLogStart(false, "Emit SSIS Component", "AstConditionalSplitNode", node.ScopedName))
            {
                var component = ComponentTranslator.CreateComponent(parentItem, node, "ConditionalSplit", context);

                // The input must exist before the outputs, because each output is synchronous to
                // it and expression translation resolves columns against it.
                var input = ComponentTranslator.TranslateInput(node.InputPath, component, string.Empty, context);
                input.HasSideEffects = false;
                component.inputs.Add(input);

                // Zero-based counter, used and then incremented, so the first path gets 0, the
                // second 1 and the third 2.
                int evaluationOrder = 0;
                foreach (AstConditionalSplitOutputPathNode outputPath in node.OutputPaths)
                {
                    var output = ComponentTranslator.TranslateOutput(outputPath, component, context, false, 1, input);
                    output.ErrorOrTruncationOperation = "Computation";
                    // A row whose condition fails to evaluate or truncates fails the whole
                    // component.
                    output.ErrorRowDisposition = SsisRowDisposition.FailComponent;
                    output.TruncationRowDisposition = SsisRowDisposition.FailComponent;

                    // Translated before any property is added, so a syntax error or an unknown
                    // column is reported and aborts before this output reaches the component.
                    string expression = DataflowExpressionTranslator.ToLineageExpression(outputPath.Expression, input, outputPath, "Expression", context);
                    ComponentTranslator.AddPropertyNode(output, "EvaluationOrder", TypeCode.Int32, false, evaluationOrder++, "Specifies the zero-based order in which the condition is evaluated.", context: context);
                    // The expression as written in Biml; null is stored as an empty string.
                    ComponentTranslator.AddPropertyNode(output, "FriendlyExpression", TypeCode.String, false, outputPath.Expression ?? string.Empty, "Specifies the friendly version of the expression. This expression version uses column names.", string.Empty, string.Empty, false, SsisCustomPropertyExpressionType.Notify, context);
                    // The expression holds its lineage references itself, so the value is not
                    // escaped as one id.
                    ComponentTranslator.AddPropertyNode(output, "Expression", TypeCode.String, false, expression, "Specifies the expression. This expression version uses lineage identifiers instead of column names.", string.Empty, string.Empty, true, SsisCustomPropertyExpressionType.None, false, false, context);

                    component.outputs.Add(output);
                }

                // Added after every condition output; only this output carries IsDefaultOut set to
                // true.
                var defaultOutput = ComponentTranslator.TranslateOutput(node.DefaultOutputPath, component, context, false, 1, input);
                ComponentTranslator.AddPropertyNode(defaultOutput, "IsDefaultOut", TypeCode.Boolean, false, true, "Specifies whether the output is the default output.", context: context);
                component.outputs.Add(defaultOutput);

                // The true argument marks this as the error output, which then receives the
                // default error columns.
                var errorOutput = ComponentTranslator.TranslateOutput(node.ErrorPath, component, context, true, 1, input);
                ComponentTranslator.AddDefaultErrorOutputColumns(node, node.ErrorPath, errorOutput, context);
                component.outputs.Add(errorOutput);

                // Runs last, once all three kinds of outputs are attached to the component.
                ComponentTranslator.ProcessErrorHandling(node.ErrorHandling, component, context);

                return component;
            }
        }
    }
}
