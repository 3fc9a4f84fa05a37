/*
 * Builds an SSIS Derived Column component from a Biml node. The input, output and error output are
 * created before the columns are processed. For each derived column the expression is translated
 * first, which also adds the columns it reads to the input as read-only. The column then either
 * switches an upstream input column to read-write or becomes a new output column, and both
 * expression forms are attached to it as properties. The input and outputs are attached to the
 * component only after every column is processed, and error handling is applied last.
 */
using System;
using System.Linq;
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
    /// Builds a Derived Column component: one synchronous output and an error output. A column
    /// that replaces an input column turns that input column read-write; any other column is a new
    /// output column. Each carries its expression in lineage form and as written.
    /// </summary>
    internal static class DerivedColumnsTranslator
    {
        /// <summary>
        /// Entry point registered for AstDerivedColumnsNode; any other node type yields null.
        /// </summary>
        [AstToSsisTranslator(typeof(AstDerivedColumnsNode))]
        public static Model.AstNode Translate(Languages.Biml.AstNode node, IFrameworkItem parentItem, Context context)
        {
            var derivedColumnsNode = node as AstDerivedColumnsNode;
            return derivedColumnsNode != null ? Translate(derivedColumnsNode, parentItem, context) : null;
        }

        public static Component Translate(AstDerivedColumnsNode node, IFrameworkItem parentItem, Context context)
        {
            using (LoggingManager.TryDefaultLogStart(false, "Emit SSIS Component", "AstDerivedColumnsNode", node.ScopedName))
            {
                var component = ComponentTranslator.CreateComponent(parentItem, node, "DerivedColumn", context);

                var input = ComponentTranslator.TranslateInput(node.InputPath, component, string.Empty, context);
                input.HasSideEffects = false;

                // Both outputs exist before the loop, because new derived columns are added to the
                // synchronous output as they are processed.
                var output = ComponentTranslator.TranslateOutput(node.OutputPath, component, context, false, 1, input);
                var errorOutput = ComponentTranslator.TranslateOutput(node.ErrorPath, component, context, true, 1, input);

                foreach (AstDerivedColumnNode columnNode in node.Columns)
                {
                    // The translation runs before ReplaceInputColumn. An expression such as Price
                    // * 2 that replaces Price first adds Price as read-only, and
                    // ReplaceInputColumn then finds it by lineage and upgrades it instead of
                    // adding a duplicate.
                    string expression = DataflowExpressionTranslator.ToLineageExpression(columnNode.Expression, input, columnNode, "Expression", context);
                    PipelinePropertyProvider column = columnNode.ReplaceExisting
                        ? ReplaceInputColumn(columnNode, input, context)
                        : CreateOutputColumn(columnNode, output, context);

                    // Null only when a replaced column is not upstream; that error is already
                    // reported, so this column gets no properties and the loop continues.
                    if (column == null)
                    {
                        continue;
                    }

                    // The expression holds its lineage references itself, so the value is not escaped as one id.
                    ComponentTranslator.AddPropertyNode(column, "Expression", TypeCode.String, false, expression, "Derived Column Expression", string.Empty, string.Empty, true, SsisCustomPropertyExpressionType.None, false, false, context);
                    ComponentTranslator.AddPropertyNode(column, "FriendlyExpression", TypeCode.String, false, columnNode.Expression ?? string.Empty, "Derived Column Friendly Expression", string.Empty, string.Empty, false, SsisCustomPropertyExpressionType.Notify, context);
                }

                // Error columns are added after the loop, once the input and output columns are in
                // place.
                ComponentTranslator.AddDefaultErrorOutputColumns(node, node.ErrorPath, errorOutput, context);

                // Attached in this order: input, regular output, then error output.
                component.inputs.Add(input);
                component.outputs.Add(output);
                component.outputs.Add(errorOutput);

                ComponentTranslator.ProcessErrorHandling(node.ErrorHandling, component, context);

                return component;
            }
        }

        /// <summary>
        /// The data type, length, code page, precision and scale come from the Biml column,
        /// converted into SSIS type information; errors and truncation fail the component.
        /// </summary>
        private static OutputColumn CreateOutputColumn(AstDerivedColumnNode columnNode, Output output, Context context)
        {
            var typeInformation = SsisDataTypeInformation.ConvertFromDbType(columnNode.DataType, columnNode.Length, columnNode.CodePage, columnNode.Precision, columnNode.Scale);
            var outputColumn = ComponentTranslator.CreateOutputColumn(null, output, columnNode.Name, typeInformation.Precision, typeInformation.Scale, typeInformation.Length,
                typeInformation.SsisDataType, typeInformation.CodePage, 0, "Computation", SsisRowDisposition.FailComponent, SsisRowDisposition.FailComponent, context);
            // The new column is appended to the synchronous output, so later components can read
            // it by name.
            output.outputColumns.Add(outputColumn);
            return outputColumn;
        }

        /// <summary>
        /// The input column named like the derived column, made read-write; null (reported) when
        /// the input has no such column.
        /// </summary>
        private static InputColumn ReplaceInputColumn(AstDerivedColumnNode columnNode, Input input, Context context)
        {
            // Matched by name ignoring case against the upstream columns; the first match wins.
            var lineageColumn = context.DataflowManager.GetAvailableOutputColumns(input)
                .FirstOrDefault(item => string.Equals(item.Name, columnNode.Name, StringComparison.OrdinalIgnoreCase));
            if (lineageColumn == null)
            {
                // Reported against the derived column's Name property, naming its parent
                // transformation.
                context.RunnableContext.ValidationReporter.Report(columnNode, "Name", Flow.FlowFramework.Severity.Error, Flow.FlowFramework.Validation.ValidationCode.BimlCompiler,
                    string.Format(System.Globalization.CultureInfo.InvariantCulture, Properties.Resources.ErrorSourceColumnNotFound, columnNode.Name, ((AstDerivedColumnsNode)columnNode.ParentItem).Name, typeof(AstDerivedColumnsNode)),
                    Properties.Resources.ErrorSourceColumnNotFoundRecommendation);
                return null;
            }

            // The input column may already exist, because the expression pass adds columns read by
            // this or earlier derived columns.
            var inputColumn = input.inputColumns.FirstOrDefault(item => item.LineageId == lineageColumn.LineageId);
            if (inputColumn == null)
            {
                // A new column is created read-write with the same failure dispositions as an
                // upgraded one.
                inputColumn = ComponentTranslator.CreateReadWriteInputColumn(input, lineageColumn.LineageId, "Computation", SsisRowDisposition.FailComponent, SsisRowDisposition.FailComponent, context);
                input.inputColumns.Add(inputColumn);
            }
            else
            {
                // Upgrading the existing column instead of adding a second one keeps a single
                // input column per lineage id.
                inputColumn.UsageType = SsisUsageType.readWrite;
                inputColumn.ErrorOrTruncationOperation = "Computation";
                inputColumn.ErrorRowDisposition = SsisRowDisposition.FailComponent;
                inputColumn.TruncationRowDisposition = SsisRowDisposition.FailComponent;
            }

            return inputColumn;
        }
    }
}
