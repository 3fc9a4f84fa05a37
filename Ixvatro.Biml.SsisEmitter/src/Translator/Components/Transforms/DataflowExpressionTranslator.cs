/*
 * Converts a Biml dataflow expression into the lineage form stored for a component input. It
 * builds an evaluation context from the output columns available upstream of the input. It then
 * parses the identifiers the expression uses, checks that each names an available column, and adds
 * each such column as a read-only input column. Finally it rewrites the text with lineage
 * references. A syntax error or an unknown column is reported to the validation reporter and then
 * raised as AlreadyReportedValidationException.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Ixvatro.Biml.SsisEmitter.Model;
using Ixvatro.Biml.SsisEmitter.Model.Dataflow;
using Ixvatro.Flow.FlowFramework;
using Ixvatro.Flow.FlowFramework.Validation;
using Ixvatro.Languages.Biml.Platform;
using Ixvatro.Languages.SsisGrammar;

namespace Ixvatro.Biml.SsisEmitter.Translator.Components.Transforms
{
    /// <summary>
    /// Turns a dataflow expression as Biml writes it (columns by name, [Name] or Name) into the
    /// form SSIS stores (columns by lineage: #{lineage} from 2012 on, #lineage before). Each
    /// column the expression reads becomes a read-only input column of the component.
    /// </summary>
    internal static class DataflowExpressionTranslator
    {
        /// <summary>
        /// Returns the expression text with names replaced by lineage references, and adds to the
        /// input every column the expression reads.
        /// </summary>
        public static string ToLineageExpression(string expression, Input input, Languages.Biml.AstNode node, string propertyName, IR.Context context)
        {
            // A null or empty expression gives an empty string and adds no input columns.
            if (string.IsNullOrEmpty(expression))
            {
                return string.Empty;
            }

            // Materialized once, because it is read both to fill the context and by FindColumn for
            // every identifier.
            var columns = context.DataflowManager.GetAvailableOutputColumns(input).ToList();
            var evaluationContext = new EvaluationContext();
            foreach (OutputColumn column in columns)
            {
                string qualifiedName = SsisColumn.CreateQualifiedName(string.Empty, column.Name);
                // Upstream columns that share a qualified name are registered only once: if two
                // are named Amount with lineage 12 and 40, only lineage 12 enters the context.
                if (!evaluationContext.Columns.ContainsKey(qualifiedName))
                {
                    evaluationContext.Columns.Add(qualifiedName, new SsisColumn(column.Name, column.LineageId, new EvaluationResult()));
                }
            }

            var parsedExpression = new Expression(expression);
            IEnumerable<SsisColumn> identifiers;
            try
            {
                // Parsing can throw ExpressionSyntaxException, which is reported against the
                // node's property and rethrown as already reported.
                identifiers = parsedExpression.ParseIdentifiers();
            }
            catch (ExpressionSyntaxException e)
            {
                context.RunnableContext.ValidationReporter.Report(node, propertyName, Severity.Error, ValidationCode.BimlCompiler, Utility.GetExpressionErrorMessage(e), "Correct the syntax of the expression.");
                throw new AlreadyReportedValidationException(e);
            }

            foreach (SsisColumn identifier in identifiers)
            {
                // An identifier must be in the context by qualified name, and is then resolved
                // against the column list by name, ignoring case.
                OutputColumn column = evaluationContext.Columns.ContainsKey(identifier.QualifiedName) ? FindColumn(columns, identifier.Name) : null;
                if (column == null)
                {
                    context.RunnableContext.ValidationReporter.Report(node, propertyName, Severity.Error, ValidationCode.BimlCompiler,
                        string.Format(CultureInfo.InvariantCulture, "The expression of {0} refers to column '{1}', which is not in the input of the component.", node is Languages.Biml.AstNamedNode namedNode ? namedNode.Name : node.GetType().Name, identifier.Name),
                        "Correct the column name, or make the column available on the component's input path.");

                    // The package is not written with an expression that names no column.
                    throw new AlreadyReportedValidationException();
                }

                // Each referenced column ends up on the input as read-only, whether it appears
                // once or several times.
                AddReadOnlyInputColumn(column, input, context);
            }

            // Columns become #{lineage} from 2012 on, #lineage before.
            return parsedExpression.ParseExpressionWithReplacedIdentifiers(evaluationContext, context.SsisVersion >= SsisVersion.Ssis2012);
        }

        /// <summary>
        /// Returns the first column whose name matches ignoring case, so among duplicates the
        /// earliest one wins, as it does when the context is built.
        /// </summary>
        private static OutputColumn FindColumn(IEnumerable<OutputColumn> columns, string name)
        {
            return columns.FirstOrDefault(item => string.Equals(item.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Adds a column the expression reads to the input (once) as read-only.
        /// </summary>
        private static void AddReadOnlyInputColumn(OutputColumn column, Input input, IR.Context context)
        {
            // Deduplicated by lineage id, so several expressions that read the same column on one
            // input produce a single input column.
            if (!input.inputColumns.Any(item => item.LineageId == column.LineageId))
            {
                input.inputColumns.Add(ComponentTranslator.CreateReadOnlyInputColumn(input, column.LineageId, context));
            }
        }
    }
}
