/*
 * Converts a Biml property expression into an SSIS PropertyExpression model object whose Name is
 * the target property and whose Value is the raw expression text. The first overload finds the
 * owning task by walking up from the expression node and delegates to the second. The second
 * overload checks the evaluated data type of the expression against the property's declared type.
 * A mismatch is reported as a warning, but the expression is still emitted unchanged.
 */
using Ixvatro.Biml.SsisEmitter.Model.ControlFlow;
using Ixvatro.Biml.SsisEmitter.Model.Interfaces.ControlFlow;
using Ixvatro.Biml.SsisEmitter.IR;
using Ixvatro.Biml.SsisEmitter.Model;
using Ixvatro.Flow.FlowFramework;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Languages.Biml.Task;
using Ixvatro.Utility;
using Ixvatro.Utility.Extensions;
using Ixvatro.Languages.Biml;

namespace Ixvatro.Biml.SsisEmitter.Translator
{
    #pragma warning disable 1591
    internal static class PropertyExpressionTranslator
    {
        public static PropertyExpression CreatePropertyExpression(IFrameworkItem parentItem, AstPropertyExpressionNode astPropertyExpressionNode, Context context)
        {
            return CreatePropertyExpression(parentItem, astPropertyExpressionNode, astPropertyExpressionNode.FirstParent<AstTaskNode>(), context);
        }

        public static PropertyExpression CreatePropertyExpression(IFrameworkItem parentItem, AstPropertyExpressionNode astPropertyExpressionNode, AstTaskNode astTaskNode, Context context)
        {
            // A typed Property takes precedence. Only when Property is null is ExternalProperty
            // used as the name, even if that value is itself null.
            string propertyName = astPropertyExpressionNode.Property != null ? astPropertyExpressionNode.Property.Name : astPropertyExpressionNode.ExternalProperty;

            // The expression is evaluated only to learn its result type; the emitted value is the
            // raw expression text, not this result. An expression SSIS evaluates only at run time
            // gives no result.
            Languages.SsisGrammar.EvaluationResult? evalResult = Utility.EvaluatePropertyExpression(astPropertyExpressionNode, astTaskNode, context);

            // The type check is skipped when evaluation gives no result, or when only an external
            // property name is given, because there is then no declared type to compare against.
            if (evalResult.HasValue && astPropertyExpressionNode.Property != null && astPropertyExpressionNode.Property.DataType != Utility.ConvertToTypeCode(evalResult.Value.SsisDataType))
            {
                // The task named in this warning is found by walking up from the expression node,
                // not taken from the astTaskNode argument.
                context.RunnableContext.ValidationReporter.Report(astPropertyExpressionNode, Severity.Warning, "The assigned expression for property {0} of task {1} does not evaluate to the proper data type ({2}). Please review the expression.",
                    astPropertyExpressionNode.Property.Name, astPropertyExpressionNode.FirstParent<AstTaskNode>().Name, astPropertyExpressionNode.Property.DataType);
            }

            PropertyExpression ssisPropertyExpression = new PropertyExpression(parentItem)
            {
                Name = propertyName,
                Value = astPropertyExpressionNode.Expression
            };

            return ssisPropertyExpression;
        }
    }
}
