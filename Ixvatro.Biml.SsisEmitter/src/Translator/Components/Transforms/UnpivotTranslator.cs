/*
 * Translates an unpivot node into an Unpivot dataflow component with one input, one output and
 * error handling. ProcessColumns first creates the pivot key output column, flagged PivotKey true,
 * then runs the node's column mappings over the upstream columns. Each kept mapping adds a
 * read-only input column whose DestinationColumn holds the lineage ID of the output column it
 * feeds, and whose PivotKeyValue holds the mapping's key value. Mappings that share a target name
 * share one output column, which folds several input columns into rows.
 */
using AstNode = Ixvatro.Languages.Biml.AstNode;
using System;
using System.Collections.Generic;
using System.Linq;
using Ixvatro.Biml.SsisEmitter.IR;
using Ixvatro.Biml.SsisEmitter.Model;
using Ixvatro.Biml.SsisEmitter.Model.Dataflow;
using Ixvatro.Biml.SsisEmitter.Translator.PlugIns;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Languages.Biml;
using Ixvatro.Languages.Biml.Transformation;
using Ixvatro.Utility.DataType;
using Ixvatro.Utility.Extensions;
using Ixvatro.Utility.Logging;

namespace Ixvatro.Biml.SsisEmitter.Translator.Components.Transforms
{
    internal static class UnpivotTranslator
    {
        /// <summary>
        /// Generic entry point found through the translator attribute; it returns null for any node
        /// that is not an unpivot node.
        /// </summary>
        [AstToSsisTranslator(typeof(AstUnpivotNode))]
        public static Model.AstNode Translate(AstNode node, IFrameworkItem parentItem, Context context)
        {
            AstUnpivotNode typedNode = node as AstUnpivotNode;
            return typedNode != null ? Translate(typedNode, parentItem, context) : null;
        }

        public static Component Translate(AstUnpivotNode node, IFrameworkItem parentItem, Context context)
        {
            LogEvent lg = null;
            try
            {
                lg = LoggingManager.TryDefaultLogStart(false, "Emit SSIS Component", "AstUnpivotNode", node.ScopedName);
                Component dtsTask = ComponentTranslator.CreateComponent(parentItem, node, "Unpivot", false, context);

                Input defaultInput = ComponentTranslator.TranslateInput(node.InputPath, (IFrameworkItem)dtsTask, string.Empty, context);
                dtsTask.inputs.Add(defaultInput);

                Output defaultOutput = ComponentTranslator.TranslateOutput(node.OutputPath, dtsTask, context);
                dtsTask.outputs.Add(defaultOutput);

                ProcessColumns(node, defaultInput, defaultOutput, context);

                ComponentTranslator.ProcessErrorHandling(node.ErrorHandling, dtsTask, context);
                return dtsTask;
            }
            finally
            {
                lg.LogEnd();
            }
        }

        private static void ProcessColumns(AstUnpivotNode node, Input input, Output output, Context context)
        {
            // The pivot key column type is derived from its database type, length, precision and
            // scale; a set SSIS type override replaces the derived type.
            SsisDataType pivotColumnKeyDataType = SsisDataTypeInformation.ConvertFromDbType(
                node.PivotKeyValueColumnDataType, node.PivotKeyValueColumnLength, 0, node.PivotKeyValueColumnPrecision,
                node.PivotKeyValueColumnScale, false, false).SsisDataType;

            if (node.PivotKeyValueColumnSsisDataTypeOverride != Ixvatro.Utility.DataType.SsisDataType.DT_EMPTY)
            {
                pivotColumnKeyDataType = node.PivotKeyValueColumnSsisDataTypeOverride;
            }

            OutputColumn pivotValue = ComponentTranslator.CreateOutputColumn(Utility.GetDataflowColumnOverrideNode(node, node.OutputPath, node.PivotKeyValueColumnName), output, 
                node.PivotKeyValueColumnName, node.PivotKeyValueColumnPrecision, node.PivotKeyValueColumnScale,
                node.PivotKeyValueColumnLength, pivotColumnKeyDataType, node.PivotKeyValueColumnCodePage, 0, string.Empty, 
                SsisRowDisposition.NotUsed, SsisRowDisposition.NotUsed, context);

            // The pivot key column is created first and is the only output column here with
            // PivotKey true.
            AddOutputColumnProperties(pivotValue, true, context);
            output.outputColumns.Add(pivotValue);

            var availableInputColumns = context.DataflowManager.GetAvailableOutputColumns(input);

            // AutoPassThrough selects ExplicitInclude, otherwise ExplicitCreate. The manager works
            // over the input, not the output.
            MappedColumnManager<AstUnpivotColumnNode> mcm = new MappedColumnManager<AstUnpivotColumnNode>(node, input, false, false, node.AutoPassThrough ? MappingMode.ExplicitInclude : MappingMode.ExplicitCreate, node.Columns, context);
            var mappingsToUse = mcm.ProcessMappedColumns(availableInputColumns, true, false);

            // Target names are compared with the manager's own comparer, so duplicates are
            // detected under the same rules it uses for matching names.
            var alreadyUsedTargets = new HashSet<string>(mcm.MappingComparer);

            foreach (var mapping in mappingsToUse)
            {
                string target = mapping.Target;
                // It is valid (but not very common) to be mapped multiple times.
                // Each processing a different value
                string pivotKeyValue = mapping.Mapping?.PivotKeyValue;
                int sortKeyPosition = mapping.Mapping?.SortKeyPosition ?? 0;

                // A repeat of a target is kept only when it carries a pivot key value. For
                // example, Q1 and Q2 both targeting "Sales" with keys "Q1" and "Q2" are both kept,
                // while a second keyless mapping to "Sales" is dropped.
                if (pivotKeyValue.IsNullOrWhiteSpace() && alreadyUsedTargets.Contains(target))
                {
                    continue;
                }
                alreadyUsedTargets.Add(target);

                // An existing output column with the target name is reused, including the pivot
                // key column; a reused column keeps the sort key position it was created with.
                OutputColumn outputColumn = output.outputColumns.FirstOrDefault(item => mcm.MappingComparer.Equals(item.Name, target))
                                             ?? CreateOutputColumn(output, mapping.Target, mapping.Column, context, sortKeyPosition);

                CreateInputColumn(input, mapping.Column.LineageId, outputColumn.LineageId, pivotKeyValue, context);
            }
        }

        private static OutputColumn CreateOutputColumn(Output output, string outputColumnName, OutputColumn availableColumn, Context context, int sortKeyPosition)
        {
            OutputColumn column = ComponentTranslator.CreateOutputColumnFromExisting(output, outputColumnName, availableColumn, context, sortKeyPosition, "0");
            AddOutputColumnProperties(column, false, context);
            output.outputColumns.Add(column);
            return column;
        }

        private static void CreateInputColumn(Input input, string incomingLineageId, string outputLineageId, string pivotKeyValue, Context context)
        {
            InputColumn column = ComponentTranslator.CreateReadOnlyInputColumn(input, incomingLineageId, context);
            AddInputColumnProperties(column, outputLineageId, pivotKeyValue, context);
            input.inputColumns.Add(column);
        }

        /// <summary>
        /// DestinationColumn links the input column to its output column by lineage ID.
        /// PivotKeyValue is null for keyless pass-through mappings.
        /// </summary>
        private static void AddInputColumnProperties(PipelinePropertyProvider columnBase, string outputLineageId, string pivotKeyValue, Context context)
        {
            ComponentTranslator.AddPropertyNode(columnBase, "DestinationColumn", TypeCode.Int32, false,
                            outputLineageId, "The lineage ID of the output column that will receive the value from this input column. Or -1 if column’s value is not used in output rows.",
                            containsId: true, context: context);

            ComponentTranslator.AddNullableProperty(columnBase, "PivotKeyValue", TypeCode.String, pivotKeyValue, 
                "Specifies the value written to the PivotKey column in the output row.", SsisCustomPropertyExpressionType.Notify, context);
        }

        /// <summary>
        /// Output columns created from mappings pass false; only the pivot key column passes true.
        /// </summary>
        private static void AddOutputColumnProperties(PipelinePropertyProvider columnBase, bool pivotKey, Context context)
        {
            ComponentTranslator.AddPropertyNode(columnBase, "PivotKey", TypeCode.Boolean, false, pivotKey, 
                "Indicates whether the value in the PivotKeyValue property is written to the column in the new row.", context: context);
        }
    }
}
