/*
 * Translates a fuzzy grouping node into a FuzzyGrouping dataflow component with component-level
 * properties, one OLE DB connection, one input, one output and error handling.
 * ProcessInputsAndOutputs first adds the fixed key-in, key-out and score output columns, then
 * walks each available upstream column through the mapped column manager. Each kept column gets a
 * read-only input column and a pass-through output column. Exact or fuzzy mappings also add a
 * clean column, and fuzzy ones a per-column similarity column. Every output column carries a
 * ColumnType code and an InputId holding the upstream lineage ID, or "-1" for the fixed columns;
 * currency and floating point columns are dropped with a warning.
 */
using AstNode = Ixvatro.Languages.Biml.AstNode;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Ixvatro.Biml.SsisEmitter.IR;
using Ixvatro.Biml.SsisEmitter.Model;
using Ixvatro.Biml.SsisEmitter.Model.Dataflow;
using Ixvatro.Biml.SsisEmitter.Translator.PlugIns;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Flow.FlowFramework.Validation;
using Ixvatro.Languages.Biml;
using Ixvatro.Languages.Biml.Transformation;
using Ixvatro.Utility.DataType;
using Ixvatro.Utility.Extensions;
using Ixvatro.Utility.Logging;
using Ixvatro.Flow.FlowFramework;

namespace Ixvatro.Biml.SsisEmitter.Translator.Components.Transforms
{
    internal static class FuzzyGroupingTranslator
    {
        /// <summary>
        /// Generic entry point found through the translator attribute; it hands off to the typed
        /// overload, or returns null when the node is not a fuzzy grouping node.
        /// </summary>
        [AstToSsisTranslator(typeof(AstFuzzyGroupingNode))]
        public static Model.AstNode Translate(AstNode node, IFrameworkItem parentItem, Context context)
        {
            AstFuzzyGroupingNode typedNode = node as AstFuzzyGroupingNode;
            return typedNode != null ? Translate(typedNode, parentItem, context) : null;
        }

        /// <summary>
        /// Builds the component, then adds properties, the connection, the input and the output,
        /// and fills their columns before error handling is applied to the finished component.
        /// </summary>
        public static Component Translate(AstFuzzyGroupingNode node, IFrameworkItem parentItem, Context context)
        {
            LogEvent lg = null;
            try
            {
                lg = LoggingManager.TryDefaultLogStart(false, "Emit SSIS Component", "AstFuzzyGroupingNode", node.ScopedName);
                Component dtsTask = ComponentTranslator.CreateComponent(parentItem, node, "FuzzyGrouping", false, context);

                // A MaxMemoryUsage of 0 becomes null, so AddNullableProperty gets no value; any
                // other value, such as 512, is passed unchanged.
                int? maxMemoryUsage = node.MaxMemoryUsage != 0 ? node.MaxMemoryUsage : default(int?);

                // The node holds the threshold as a percentage, so a MinSimilarity of 80 is
                // written as 0.8.
                ComponentTranslator.AddPropertyNode(dtsTask, "MinSimilarity", TypeCode.Single,
                    false, Convert.ToSingle(node.MinSimilarity) / Convert.ToSingle(100),
                    "Specifies the minimum similarity threshold, expressed as a value between 0 and 1.", context: context);
                ComponentTranslator.AddPropertyNode(dtsTask, "Delimiters", TypeCode.String,
                    false, node.Delimiters,
                    "Specifies the white-space and punctuation characters used to separate strings into multiple words.", context: context);
                ComponentTranslator.AddNullableProperty(dtsTask, "MaxMemoryUsage", TypeCode.String, maxMemoryUsage,
                    "Specifies the maximum amount of memory (MB) that transform should use.  A value of 0 will enable dynamic memory usage based upon requirements and available system memory.",
                    SsisCustomPropertyExpressionType.Notify, context);
                ComponentTranslator.AddPropertyNode(dtsTask, "Exhaustive", TypeCode.Boolean, false, node.Exhaustive,
                    "If true, each input record will be directly compared against EVERY other input record.  This may produce slightly better results, but will be extremely slow unless the number of input records is very small.  This option is primarily intended for debugging purposes and should be used with care.", context: context);

                // The component carries a single connection, registered under the name
                // "OleDbConnection".
                dtsTask.connections.Add(ComponentTranslator.CreateConnection(node.Connection, "OleDbConnection", string.Empty, dtsTask, context));

                Input defaultInput = ComponentTranslator.TranslateInput(node.InputPath, dtsTask, string.Empty, context);
                // The input is marked as having no side effects.
                defaultInput.HasSideEffects = false;
                dtsTask.inputs.Add(defaultInput);

                Output defaultOutput = ComponentTranslator.TranslateOutput(node.OutputPath, dtsTask, context);
                dtsTask.outputs.Add(defaultOutput);

                // The input and output are passed in directly, because column creation fills both
                // of them together.
                ProcessInputsAndOutputs(node, context, defaultInput, defaultOutput);

                ComponentTranslator.ProcessErrorHandling(node.ErrorHandling, dtsTask, context);
                return dtsTask;
            }
            finally
            {
                lg.LogEnd();
            }
        }

        /// <summary>
        /// For every available upstream column, adds matching input and output columns; mapped
        /// columns also get the extra clean and similarity output columns.
        /// </summary>
        private static void ProcessInputsAndOutputs(AstFuzzyGroupingNode node, Context context, Input input,
            Output output)
        {
            // The fixed columns are added before any per-column ones, so they lead the output
            // column list.
            AddStandardOutputColumns(context, node, output);

            // The manager is built over the output and the node's mappings; each result pairs an
            // upstream column with a target name and its mapping, which may be null.
            MappedColumnManager<AstFuzzyGroupingColumnMappingNode> mcm = new MappedColumnManager<AstFuzzyGroupingColumnMappingNode>(node, output, false, false, node.Columns, context);

            var availableColumns = context.DataflowManager.GetAvailableOutputColumns(input);

            foreach (var mapping in mcm.ProcessMappedColumns(availableColumns))
            {
                var column = mapping.Column;
                var target = mapping.Target;
                var mappedColumn = mapping.Mapping;
                // Unmapped columns get sort key position 0.
                int sortKeyPosition = mappedColumn?.SortKeyPosition ?? 0;

                /* If it is a Money, Single, or Double column throw a warning and continue */
                if (column.SsisDataType == SsisDataType.DT_CY ||
                    column.SsisDataType == SsisDataType.DT_R4 ||
                    column.SsisDataType == SsisDataType.DT_R8)
                {
                    context.RunnableContext.ValidationReporter.Report(node, "Columns", Severity.Warning,
                        ValidationCode.FuzzyGroupingTransformDataTypeOmitted, string.Format(CultureInfo.InvariantCulture,
                        "The {0} Fuzzy Grouping transformation does not support the data type ({1}) of input column {2}. It will not be included in the output.",
                        node.Name, column.SsisDataType, column.Name),
                        "To avoid this warning, create a mapping for the column with the IsUsed property set to false. This will tell the compiler to ignore the column, and suppress this warning.");
                    // A skipped column gets neither an input column nor an output column.
                    continue;
                }

                // A PassThrough mapping is cleared so it is handled like an unmapped column:
                // ToBeCleaned stays false and no clean or similarity column is added, though its
                // target name and sort key are still used.
                if(mappedColumn != null && mappedColumn.MatchType == FuzzyGroupingMatchType.PassThrough)
                {
                    mappedColumn = null;
                }

                CreateInputColumn(input, column.LineageId, mappedColumn, context);
                CreateOutputColumn(output, column, target, sortKeyPosition, context);

                if (mappedColumn != null)
                {
                    // With no alias, a target of "City" yields a clean column named "City_clean".
                    string outputAlias = mappedColumn.GroupOutputAlias.IsNullOrWhiteSpace() ? target + "_clean" : mappedColumn.GroupOutputAlias;

                    // The clean column copies the upstream column's type, gets ColumnType 6 and
                    // takes its InputId from the upstream lineage ID.
                    OutputColumn clean = ComponentTranslator.CreateOutputColumnFromExisting(output, outputAlias, column, context, sortKeyPosition, "0");
                    AddOutputColumnProperties(clean, 6, column.LineageId, context);
                    output.outputColumns.Add(clean);

                    if (mappedColumn.MatchType == FuzzyGroupingMatchType.FuzzyMatch)
                    {
                        // With no alias, a target of "City" yields "_Similarity_City", a DT_R4
                        // column with ColumnType 4.
                        string outputAliasS = mappedColumn.SimilarityOutputAlias.IsNullOrWhiteSpace() ? "_Similarity_" + target : mappedColumn.SimilarityOutputAlias;

                        OutputColumn similarity = ComponentTranslator.CreateOutputColumn(
                            Utility.GetDataflowColumnOverrideNode(node, node.OutputPath, outputAliasS),
                            output, outputAliasS,
                            0, 0, 0, SsisDataType.DT_R4, 0, sortKeyPosition, string.Empty,
                            SsisRowDisposition.NotUsed, SsisRowDisposition.NotUsed, context);

                        similarity.Description = string.Format(CultureInfo.InvariantCulture,
                            "Column-level similarity score for fuzzy join on column \"{0}\".", target);

                        AddOutputColumnProperties(similarity, 4, column.LineageId, context);
                        output.outputColumns.Add(similarity);
                    }
                }
            }
        }

        /// <summary>
        /// Adds the three fixed columns: key-in and key-out as DT_I4 with ColumnType 1 and 2, and
        /// the score as DT_R4 with ColumnType 3. All use InputId "-1" because none is tied to an
        /// upstream column.
        /// </summary>
        private static void AddStandardOutputColumns(Context context, AstFuzzyGroupingNode node, Output output)
        {
            OutputColumn keyin = ComponentTranslator.CreateOutputColumn(
                Utility.GetDataflowColumnOverrideNode(node, node.OutputPath, node.InputKeyColumnName),
                output, node.InputKeyColumnName,
                0, 0, 0, SsisDataType.DT_I4, 0, 0, string.Empty, 
                SsisRowDisposition.NotUsed, SsisRowDisposition.NotUsed, context);
            AddOutputColumnProperties(keyin, 1, "-1", context);
            output.outputColumns.Add(keyin);

            OutputColumn keyout = ComponentTranslator.CreateOutputColumn(
                Utility.GetDataflowColumnOverrideNode(node, node.OutputPath, node.OutputKeyColumnName),
                output, node.OutputKeyColumnName,
                0, 0, 0, SsisDataType.DT_I4, 0, 0, string.Empty,
                SsisRowDisposition.NotUsed, SsisRowDisposition.NotUsed, context);
            AddOutputColumnProperties(keyout, 2, "-1", context);
            output.outputColumns.Add(keyout);

            OutputColumn similarityScore = ComponentTranslator.CreateOutputColumn(
                Utility.GetDataflowColumnOverrideNode(node, node.OutputPath, node.SimilarityScoreColumnName),
                output, node.SimilarityScoreColumnName,
                0, 0, 0, SsisDataType.DT_R4, 0, 0, string.Empty,
                SsisRowDisposition.NotUsed, SsisRowDisposition.NotUsed, context);
            AddOutputColumnProperties(similarityScore, 3, "-1", context);
            output.outputColumns.Add(similarityScore);
        }

        /// <summary>
        /// Pass-through output column: a copy of the upstream column under the target name, with
        /// ColumnType 5 and InputId set to the upstream lineage ID.
        /// </summary>
        private static void CreateOutputColumn(Output output, OutputColumn lineageColumn, string outputColumnName, int sortKey, Context context)
        {
            OutputColumn column = ComponentTranslator.CreateOutputColumnFromExisting(output, outputColumnName, lineageColumn, context, sortKey, "0");
            AddOutputColumnProperties(column, 5, lineageColumn.LineageId, context);
            output.outputColumns.Add(column);
        }

        /// <summary>
        /// The defaults below apply to unmapped and pass-through columns: not cleaned, fuzzy,
        /// numerals Neither, similarity 0 and IgnoreCase only.
        /// </summary>
        private static void CreateInputColumn(Input input, string incomingLineageId, AstFuzzyGroupingColumnMappingNode columnNode, Context context)
        {
            bool toBeCleaned = false;
            int exactFuzzy = (int)DataflowEnums.FuzzyGroupingTransformMatchType.FuzzyMatch;
            FuzzyGroupingTransformNumeralOption numerals = FuzzyGroupingTransformNumeralOption.Neither;
            float minSimilarity = 0f;
            int fuzzyComparisonFlags = (int)ComparisonFlags.IgnoreCase;

            if (columnNode != null)
            {
                toBeCleaned = true;
                // Only ExactMatch selects the exact join type; every other match type that reaches
                // here is written as fuzzy.
                exactFuzzy = columnNode.MatchType ==  FuzzyGroupingMatchType.ExactMatch
                    ? (int) DataflowEnums.FuzzyGroupingTransformMatchType.ExactMatch
                    : (int) DataflowEnums.FuzzyGroupingTransformMatchType.FuzzyMatch;
                // Exact matches force numerals to IgnoreAll and similarity to 0, ignoring the
                // mapping's own values; fuzzy ones scale MinSimilarity, so 75 becomes 0.75.
                numerals = columnNode.MatchType == FuzzyGroupingMatchType.ExactMatch
                    ? FuzzyGroupingTransformNumeralOption.IgnoreAll
                    : columnNode.Numerals;
                minSimilarity = columnNode.MatchType == FuzzyGroupingMatchType.ExactMatch
                    ? 0
                    : Convert.ToSingle(columnNode.MinSimilarity)/100f;
                // A mapping with no comparison flags gets the four-flag default from
                // CombineFlagCollection, not the IgnoreCase-only default used for unmapped
                // columns.
                fuzzyComparisonFlags = (int)CombineFlagCollection(columnNode.ComparisonFlags);
            }

            InputColumn column = ComponentTranslator.CreateReadOnlyInputColumn(input, incomingLineageId, context);

            ComponentTranslator.AddPropertyNode(column, "ToBeCleaned", TypeCode.Boolean, false, toBeCleaned,
                "Indicates whether to use the column to determine if two records are similar.", context: context);
            ComponentTranslator.AddPropertyNode(column, "ExactFuzzy", TypeCode.Int32, false, exactFuzzy,
                "Specifies whether rows must be exact matches or fuzzy matches to be considered duplicates.", "tcJoinType", context: context);
            // The numeral option is converted from the node's enum to the SSIS enum before it is
            // cast to an integer.
            ComponentTranslator.AddPropertyNode(column, "LeadingTrailingNumeralsSignificant", TypeCode.Int32, false, (int)EnumTranslator.Convert<FuzzyGroupingTransformNumeralOption, SsisFuzzyGroupingNumeral>(numerals),
                "Specifies the hint that causes similar rows that contain differing leading or trailing numeric values be less likely to be considered duplicates.", "tcNumeralsSignificant", context: context);
            ComponentTranslator.AddPropertyNode(column, "MinSimilarity", TypeCode.Single, false, minSimilarity,
                "Specifies the minimum similarity threshold, expressed as a value between 0 and 1.", context: context);
            ComponentTranslator.AddPropertyNode(column, "FuzzyComparisonFlags", TypeCode.Int32, false,
                (int)fuzzyComparisonFlags,
                "Specifies how string data in a column is compared.", "tcComparisonFlags", context: context);

            input.inputColumns.Add(column);
        }

        /// <summary>
        /// Writes the two properties every output column carries here: its ColumnType code and the
        /// lineage ID in InputId, which is "-1" for the fixed columns.
        /// </summary>
        private static void AddOutputColumnProperties(PipelinePropertyProvider columnBase, int columnType, string lineageId, Context context)
        {
            ComponentTranslator.AddPropertyNode(columnBase, "ColumnType", TypeCode.Int32, false, columnType,
                "Specifies the column type. The valid values are KeyIn, KeyOut, Score, Input, and Clean.", "tcColumnType", context: context);
            ComponentTranslator.AddPropertyNode(columnBase, "InputId", TypeCode.Int32, false, lineageId,
                "Specifies the ID of the input column. The value must be a positive integer.", 
                containsId: true, context: context);
        }

        /// <summary>
        /// Combines all flags with a bitwise OR, so [IgnoreCase, IgnoreWidth] yields exactly those
        /// two flags. An empty collection, or one whose flags OR to zero, falls back to IgnoreCase,
        /// IgnoreKanaType, IgnoreNonSpace and IgnoreWidth.
        /// </summary>
        private static ComparisonFlags CombineFlagCollection(IEnumerable<ComparisonFlags> comparisonFlags)
        {
            ComparisonFlags combined = comparisonFlags.Aggregate(default(ComparisonFlags), (current, comparisonFlag) => current | comparisonFlag);
            if (combined == 0)
            {
                combined |= ComparisonFlags.IgnoreCase;
                combined |= ComparisonFlags.IgnoreKanaType;
                combined |= ComparisonFlags.IgnoreNonSpace;
                combined |= ComparisonFlags.IgnoreWidth;
            }
            return combined;
        }
    }
}
