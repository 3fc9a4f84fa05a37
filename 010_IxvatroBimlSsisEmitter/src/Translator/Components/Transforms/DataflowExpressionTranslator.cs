using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Ixvatro.Biml.SsisEmitter.Model;
using Ixvatro.Biml.SsisEmitter.Model.Dataflow;
using Ixvatro.Flow.FlowFramework;
using Ixvatro.Flow.FlowFramework.Validation;
using Ixvatro.Languages.Biml.Platform;

namespace Ixvatro.Biml.SsisEmitter.Translator.Components.Transforms
{
    /// <summary>
    /// Turns a dataflow expression as Biml writes it (columns by name, [Name] or Name) into the
    /// form SSIS stores (columns by lineage: #{lineage} from 2012 on, #lineage before). Each
    /// column the expression reads becomes a read-only input column of the component.
    /// </summary>
    internal static class DataflowExpressionTranslator
    {
        public static string ToLineageExpression(string expression, Input input, Languages.Biml.AstNode node, string propertyName, IR.Context context)
        {
            if (string.IsNullOrEmpty(expression))
            {
                return string.Empty;
            }

            var columns = context.DataflowManager.GetAvailableOutputColumns(input).ToList();
            var builder = new StringBuilder();
            int index = 0;
            while (index < expression.Length)
            {
                char current = expression[index];
                if (current == '"')
                {
                    // String literals are copied as they are, escaped quotes included.
                    int end = index + 1;
                    while (end < expression.Length && expression[end] != '"')
                    {
                        end += expression[end] == '\\' ? 2 : 1;
                    }

                    end = Math.Min(end + 1, expression.Length);
                    builder.Append(expression, index, end - index);
                    index = end;
                }
                else if (current == '@')
                {
                    // Variables (@[User::Name] or @Name) are not columns.
                    int end = index + 1;
                    if (end < expression.Length && expression[end] == '[')
                    {
                        int close = expression.IndexOf(']', end);
                        end = close < 0 ? expression.Length : close + 1;
                    }
                    else
                    {
                        while (end < expression.Length && (char.IsLetterOrDigit(expression[end]) || expression[end] == '_' || expression[end] == ':'))
                        {
                            end++;
                        }
                    }

                    builder.Append(expression, index, end - index);
                    index = end;
                }
                else if (current == '[')
                {
                    int close = expression.IndexOf(']', index);
                    int end = close < 0 ? expression.Length : close + 1;
                    string name = expression.Substring(index + 1, Math.Max(0, end - index - 2));
                    OutputColumn column = FindColumn(columns, name);
                    if (column == null)
                    {
                        context.RunnableContext.ValidationReporter.Report(node, propertyName, Severity.Error, ValidationCode.BimlCompiler,
                            string.Format(CultureInfo.InvariantCulture, "The expression of {0} refers to column '{1}', which is not in the input of the component.", node is Languages.Biml.AstNamedNode namedNode ? namedNode.Name : node.GetType().Name, name),
                            "Correct the column name, or make the column available on the component's input path.");

                        // The package is not written with an expression that names no column.
                        throw new AlreadyReportedValidationException();
                    }
                    else
                    {
                        builder.Append(Reference(column, input, context));
                    }

                    index = end;
                }
                else if (char.IsLetter(current) || current == '_')
                {
                    int end = index;
                    while (end < expression.Length && (char.IsLetterOrDigit(expression[end]) || expression[end] == '_'))
                    {
                        end++;
                    }

                    // A name followed by "(" is a function; a name that is no column is left as it
                    // is (keywords such as NULL, TRUE, and cast type names).
                    string name = expression.Substring(index, end - index);
                    int next = end;
                    while (next < expression.Length && char.IsWhiteSpace(expression[next]))
                    {
                        next++;
                    }

                    OutputColumn column = next < expression.Length && expression[next] == '(' ? null : FindColumn(columns, name);
                    builder.Append(column == null ? name : Reference(column, input, context));
                    index = end;
                }
                else
                {
                    builder.Append(current);
                    index++;
                }
            }

            return builder.ToString();
        }

        private static OutputColumn FindColumn(IEnumerable<OutputColumn> columns, string name)
        {
            return columns.FirstOrDefault(item => string.Equals(item.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// The lineage reference of a column, which is added to the input (once) as read-only.
        /// </summary>
        private static string Reference(OutputColumn column, Input input, IR.Context context)
        {
            if (!input.inputColumns.Any(item => item.LineageId == column.LineageId))
            {
                input.inputColumns.Add(ComponentTranslator.CreateReadOnlyInputColumn(input, column.LineageId, context));
            }

            return context.SsisVersion >= SsisVersion.Ssis2012
                ? "#{" + column.LineageId + "}"
                : "#" + column.LineageId;
        }
    }
}
