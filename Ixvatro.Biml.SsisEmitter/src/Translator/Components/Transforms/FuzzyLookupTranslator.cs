/*
 * Translates a Biml fuzzy lookup node into an SSIS FuzzyLookup component model. Translate creates
 * the component, writes its custom properties, attaches the OLE DB connection, builds one input
 * and one output, and hands them to ProcessInputsAndOutputs. The reference table's columns are
 * read once, through a SELECT * query over the resolved rowset. That single list feeds both the
 * escaped ReferenceMetadataXml property and the external columns that input mappings are matched
 * against. Column creation runs in a fixed order: the _Confidence and _Similarity columns first,
 * then input, pass-through and per-column similarity columns for each upstream column, and finally
 * the columns copied from the reference table.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Ixvatro.Biml.SsisEmitter.IR;
using Ixvatro.Biml.SsisEmitter.Model;
using Ixvatro.Biml.SsisEmitter.Model.Dataflow;
using Ixvatro.Biml.SsisEmitter.Translator.PlugIns;
using Ixvatro.Flow.FlowFramework;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Flow.FlowFramework.Validation;
using Ixvatro.Languages.Biml;
using Ixvatro.Languages.Biml.Connection;
using Ixvatro.Languages.Biml.Transformation;
using Ixvatro.Utility.DataType;
using Ixvatro.Utility.Extensions;
using Ixvatro.Utility.Logging;

namespace Ixvatro.Biml.SsisEmitter.Translator.Components.Transforms
{
    /// <summary>
    /// Class to translate AstFuzzyLookupNode to SSIS FuzzyLookup
    /// </summary>
    internal static class FuzzyLookupTranslator
    {
        /// <summary>
        /// Characters replaced by _xHHHH_ escapes in the escaped string properties: whitespace,
        /// quotes, separators and brackets. ReferenceMetadataXml uses this set plus '=', because
        /// its XML attributes contain equals signs.
        /// </summary>
        private const string SpecialCharacters = " \t\r\n,;\"'&/\\@!?()<>[]{}|#*^%";

        /// <summary>
        /// Entry point registered for AstFuzzyLookupNode. It narrows the general AST node to the
        /// fuzzy lookup type and returns null for any other node type, so callers must handle a
        /// null result.
        /// </summary>
        [AstToSsisTranslator(typeof(AstFuzzyLookupNode))]
        public static Model.AstNode Translate(Languages.Biml.AstNode node, IFrameworkItem parentItem, Context context)
        {
            if (node is AstFuzzyLookupNode astFuzzyLookupNode)
            {
                return Translate(astFuzzyLookupNode, parentItem, context);
            }
            return null;
        }

        /// <summary>
        /// Builds the full component in dependency order. Properties that need the resolved
        /// reference rowset and its column list are written only after ToComponentSource and
        /// GetExternalColumns have run. Inputs and outputs are added before ProcessInputsAndOutputs
        /// fills their columns, and error handling is processed last.
        /// </summary>
        public static Component Translate(AstFuzzyLookupNode node, IFrameworkItem parentItem, Context context)
        {
            LogEvent logEvent = null;
            try
            {
                // The log event is started first so that the finally block can close it whether
                // translation succeeds or throws.
                logEvent = LoggingManager.TryDefaultLogStart(false, "Emit SSIS Component", "AstFuzzyLookupNode", node.ScopedName);
                Component component = ComponentTranslator.CreateComponent(parentItem, node, "FuzzyLookup", usesDispositions: false, context);
                // A MaxMemoryUsage of 0 is turned into null, so an explicit 0 and an unset value
                // reach AddNullableProperty identically.
                int? maxMemoryUsage = node.MaxMemoryUsage;
                if (maxMemoryUsage == 0)
                {
                    maxMemoryUsage = null;
                }
                // Resolves the ReferenceTable into a component source whose OpenRowset text is
                // reused three times: in the metadata query, in the escaped ReferenceTableName
                // property, and indirectly through the external columns.
                ComponentInputConfiguration componentSource = TaskResourceTranslator.ToComponentSource(context, node.ReferenceTable, component);
                // Reference metadata comes from querying every column of the rowset over the
                // node's connection. For a rowset of [dbo].[Customers], the query text is "SELECT
                // * FROM [dbo].[Customers]".
                IList<ExternalColumnInfo> externalColumns = Utility.GetExternalColumns(null, node.Connection, string.Format(CultureInfo.InvariantCulture, "SELECT * FROM {0}", componentSource.OpenRowset), context);
                // The Biml match index option is mapped to its SSIS enum value through
                // EnumTranslator and stored as its integer value.
                ComponentTranslator.AddPropertyNode(component, "MatchIndexOptions", TypeCode.Int32, isArray: false, (int)EnumTranslator.Convert<FuzzyLookupTransformMatchIndexOption, SsisFuzzyLookupMatchIndexOption>(node.MatchIndexOptions), "Indicates whether to reuse an existing fuzzy-match index table or build a new one. The new index table can be temporary, persisted, or persisted and maintained.", "tcMatchIndexOptions", string.Empty, containsId: false, SsisCustomPropertyExpressionType.None, context);
                ComponentTranslator.AddNullableProperty(component, "MaxMemoryUsage", TypeCode.String, maxMemoryUsage, "Specifies the maximum amount of memory (MB) that this instance of the Fuzzy Lookup transformation can use.  If 0 is given, then the transform will dynamically adjust it's memory usage based upon it's requirements and available system memory.", SsisCustomPropertyExpressionType.Notify, context);
                // A blank or whitespace-only MatchIndexName is passed as null instead of being
                // encoded. Any other name is hex-escaped; for example, "my index" becomes
                // "my_x0020_index".
                ComponentTranslator.AddNullableProperty(component, "MatchIndexName", TypeCode.String, "escaped", node.MatchIndexName.IsNullOrWhiteSpace() ? null : EncodeSpecialCharactersAsHex(node.MatchIndexName, SpecialCharacters), "Specifies the name of the fuzzy-match index table to be reused or the table name in which a newly generated fuzzy-match index table will be written.", SsisCustomPropertyExpressionType.None, context);
                ComponentTranslator.AddNullableProperty(component, "ReferenceTableName", TypeCode.String, "escaped", EncodeSpecialCharactersAsHex(componentSource.OpenRowset, SpecialCharacters), "Specifies the name of the reference table or view against which to match incoming records.", SsisCustomPropertyExpressionType.None, context);
                // Boolean node settings are written as Int32 1 or 0 here and for
                // CopyReferenceTable, whereas Exhaustive and WarmCaches below are written as
                // Boolean values.
                ComponentTranslator.AddPropertyNode(component, "DropExistingMatchIndex", TypeCode.Int32, isArray: false, node.DropExistingIndex ? 1 : 0, "Indicates whether to drop an existing fuzzy-match index table if transformation is configured to generate a new table and a table with the same name already exists.", string.Empty, string.Empty, containsId: false, SsisCustomPropertyExpressionType.None, context);
                ComponentTranslator.AddPropertyNode(component, "CopyReferenceTable", TypeCode.Int32, isArray: false, node.CopyReferenceTable ? 1 : 0, "Whether a copy of the reference table should be made for fuzzy match index construction and subsequent matching.  It is strongly recommended that a copy always be made, otherwise unpredictable output may result if the contents of the reference table change during package execution (or between executions if reusing a fuzzy match index).  If this property is set to false, the reference table must additionally have a clustered index built upon an integer identity column.", string.Empty, string.Empty, containsId: false, SsisCustomPropertyExpressionType.None, context);
                ComponentTranslator.AddPropertyNode(component, "MaxOutputMatchesPerInput", TypeCode.UInt32, isArray: false, node.MaxOutputMatches, "Specifies the maximum number of fuzzy matches to return for an input record.", string.Empty, string.Empty, containsId: false, SsisCustomPropertyExpressionType.None, context);
                // MinSimilarity is held on the node as a percentage and written as a fraction. For
                // example, 80 becomes 80 / 100 = 0.8.
                ComponentTranslator.AddPropertyNode(component, "MinSimilarity", TypeCode.Single, isArray: false, Convert.ToSingle(node.MinSimilarity) / 100f, "Specifies the minimum similarity score required for the match results that the transformation returns.", string.Empty, string.Empty, containsId: false, SsisCustomPropertyExpressionType.None, context);
                // Delimiters are escaped with the same special character set, so a delimiter list
                // made of a space and a comma becomes "_x0020__x002C_".
                ComponentTranslator.AddNullableProperty(component, "Delimiters", TypeCode.String, "escaped", EncodeSpecialCharactersAsHex(node.Delimiters, SpecialCharacters), "Specifies the set of white-space and punctuation characters used to separate fuzzy match fields into the words used for matching and scoring a fuzzy lookup.", SsisCustomPropertyExpressionType.None, context);
                // The reference metadata XML is escaped with the extended set, which includes '='.
                // Every attribute assignment in the XML therefore appears as _x003D_ in the stored
                // property.
                ComponentTranslator.AddNullableProperty(component, "ReferenceMetadataXml", TypeCode.String, "escaped", EncodeSpecialCharactersAsHex(GetReferenceMetadata(externalColumns), " \t\r\n,;\"'&/\\@!?()<>[]{}|#*^%="), "Specifies the metadata of the reference table in XML format.", SsisCustomPropertyExpressionType.None, context);
                ComponentTranslator.AddPropertyNode(component, "Exhaustive", TypeCode.Boolean, isArray: false, node.Exhaustive, "If true, each input record will be directly compared against EVERY record in the reference table.  This may produce slightly better results, but will be extremely slow unless the number of records in the reference table is very small.  Note that the entire reference table will be loaded into main memory if this option is enabled.  This option is primarily intended for debugging purposes and should be used with care.", string.Empty, string.Empty, containsId: false, SsisCustomPropertyExpressionType.None, context);
                ComponentTranslator.AddPropertyNode(component, "WarmCaches", TypeCode.Boolean, isArray: false, node.WarmCaches, "If true, Fuzzy Lookup will partially load the error-tolerant index and the reference table into main memory before execution begins.  This can greatly enhance performance if many input rows are to be processed.", string.Empty, string.Empty, containsId: false, SsisCustomPropertyExpressionType.None, context);
                // A single connection serves both the reference table lookup and the match index
                // storage, and it is the same connection used for the metadata query above.
                component.connections.Add(ComponentTranslator.CreateConnection(node.Connection, "OleDbConnection", "Microsoft SQL Server connection and database in which the fuzzy lookup reference table is located and where the fuzzy match index table will be stored and accessed.", component, context));
                // Only the GenerateAndStore and GenerateAndStoreAndMaintain options set this flag.
                // Every other option leaves both the input and the output without side effects.
                bool hasSideEffects = false;
                switch (node.MatchIndexOptions)
                {
                    case FuzzyLookupTransformMatchIndexOption.GenerateAndStore:
                    case FuzzyLookupTransformMatchIndexOption.GenerateAndStoreAndMaintain:
                        hasSideEffects = true;
                        break;
                }
                // The input is created and attached before the output. ProcessInputsAndOutputs
                // needs both objects, and it later adds columns to them directly rather than
                // through the component.
                Input input = ComponentTranslator.TranslateInput(node.InputPath, component, string.Empty, context);
                input.HasSideEffects = hasSideEffects;
                component.inputs.Add(input);
                Output output = ComponentTranslator.TranslateOutput(node.OutputPath, component, context);
                output.HasSideEffects = hasSideEffects;
                component.outputs.Add(output);
                ProcessInputsAndOutputs(node, context, input, output, externalColumns);
                ComponentTranslator.ProcessErrorHandling(node.ErrorHandling, component, context);
                return component;
            }
            finally
            {
                // Closes the log event started at the top. This runs on the success path and the
                // exception path alike.
                logEvent.LogEnd();
            }
        }

        /// <summary>
        /// Builds a referenceMetadata element containing one referenceColumns element, which holds
        /// one referenceColumn per external column in the order supplied. The element is serialized
        /// without formatting. " /&gt;" is then collapsed to "/&gt;", so every element is written
        /// in the form &lt;x/&gt;, and a trailing CRLF is appended. With no external columns the
        /// result is "&lt;referenceMetadata&gt;&lt;referenceColumns/&gt;&lt;/referenceMetadata&gt;"
        /// followed by CRLF.
        /// </summary>
        private static IEnumerable<char> GetReferenceMetadata(IEnumerable<ExternalColumnInfo> externalColumns)
        {
            XElement referenceColumns = new XElement("referenceColumns");
            foreach (ExternalColumnInfo externalColumn in externalColumns)
            {
                referenceColumns.Add(CreateReferenceColumn(externalColumn.ExternalColumnNode, externalColumn.SsisDataType));
            }
            return new XElement("referenceMetadata", referenceColumns).ToString(SaveOptions.DisableFormatting).Replace(" />", "/>") + "\r\n";
        }

        /// <summary>
        /// Walks the characters one at a time. Any character found in specialCharacters is replaced
        /// by _x followed by its UTF-16 code as four uppercase hex digits and a closing underscore;
        /// all other characters are copied unchanged. For example, "a=b" with '=' in the set
        /// becomes "a_x003D_b". Empty input returns an empty string.
        /// </summary>
        private static string EncodeSpecialCharactersAsHex(IEnumerable<char> xmlString, string specialCharacters)
        {
            string encoded = string.Empty;
            foreach (char item in xmlString)
            {
                if (specialCharacters.IndexOf(item) > -1)
                {
                    int code = item;
                    encoded += string.Format(CultureInfo.InvariantCulture, "_x{0:X4}_", code);
                }
                else
                {
                    encoded += item;
                }
            }
            return encoded;
        }

        /// <summary>
        /// Each referenceColumn element records the column name, its SSIS data type, and the
        /// length, precision, scale and code page taken from the external column node. These are
        /// the attributes that GetReferenceMetadata serializes.
        /// </summary>
        private static XElement CreateReferenceColumn(AstDataflowExternalColumnNode externalColumnNode, SsisDataType dataType)
        {
            XElement referenceColumn = new XElement("referenceColumn");
            referenceColumn.Add(new XAttribute("name", externalColumnNode.Name));
            referenceColumn.Add(new XAttribute("dataType", dataType));
            referenceColumn.Add(new XAttribute("length", externalColumnNode.Length));
            referenceColumn.Add(new XAttribute("precision", externalColumnNode.Precision));
            referenceColumn.Add(new XAttribute("scale", externalColumnNode.Scale));
            referenceColumn.Add(new XAttribute("codePage", externalColumnNode.CodePage));
            return referenceColumn;
        }

        /// <summary>
        /// Column processing happens in three passes. First the two standard score columns are
        /// added. Then each available upstream column with a matching reference column gets an
        /// input column, plus an optional pass-through column and an optional similarity column.
        /// Finally each used output mapping adds a column copied from the reference table. The
        /// mapped column manager built here supplies both the per-column matching and the
        /// ExternalMetadataColumns lookup used in the last pass.
        /// </summary>
        private static void ProcessInputsAndOutputs(AstFuzzyLookupNode node, Context context, Input input, Output output, IEnumerable<ExternalColumnInfo> externalColumns)
        {
            AddStandardOutputColumns(node, context, output);
            MappedColumnManager<AstFuzzyLookupColumnMappingNode> mappedColumnManager = new MappedColumnManager<AstFuzzyLookupColumnMappingNode>(node, input, externalMetadataColumnNeeded: false, sortKeysSpecified: false, node.Inputs, context);
            // External columns are created from the reference table list before mappings are
            // processed, so ProcessMappedColumns can pair upstream columns with reference columns
            // by mapping.
            mappedColumnManager.CreateExternalColumns(context, externalColumns, false);
            foreach (ProcessedMapping<OutputColumn, AstFuzzyLookupColumnMappingNode> item in mappedColumnManager.ProcessMappedColumns<OutputColumn>(context.DataflowManager.GetAvailableOutputColumns(input), shouldHandleProperties: true, processOutputMappings: true))
            {
                // The sort key is taken from the mapping, or is 0 for unmapped columns. It is
                // reused for both the pass-through column and the similarity column.
                int sortKey = (item.Mapping == null) ? 0 : item.Mapping.SortKeyPosition;
                // Upstream columns that have no matching reference column get no input column and
                // no output columns.
                if (item.ExternalMetadataColumn == null)
                {
                    continue;
                }
                CreateInputColumn(input, item.Column.LineageId, item.ExternalMetadataColumn, item.Mapping, context);
                // An explicit mapping's PassThrough setting always wins. Unmapped columns follow
                // the node-level AutoPassThroughInputColumns setting.
                bool passThrough = ((item.Mapping == null) ? node.AutoPassThroughInputColumns : item.Mapping.PassThrough);
                if (passThrough)
                {
                    // Pass-through columns copy the upstream column's metadata and write
                    // ColumnType 0, with the upstream lineage ID as their source.
                    CreateOutputColumn(output, item.Column, item.Target, 0, sortKey, context);
                }
                // Only used mappings with MatchTypeExact false get a per-column similarity output.
                // Exact matches and unmapped columns get none.
                if (item.Mapping != null && !item.Mapping.MatchTypeExact && item.Mapping.IsUsed)
                {
                    // A fuzzy-matched column that is not passed through is reported as a warning.
                    // The similarity column is still emitted afterwards.
                    if (!passThrough)
                    {
                        context.RunnableContext.ValidationReporter.Report(item.Mapping, "PassThrough", Severity.Warning, ValidationCode.FuzzyLookupInvalidPassThrough, "PassThrough cannot be false for a column with MatchTypeExact=\"false\"", "Set PassThrough=\"true\" or MatchTypeExact=\"true\"");
                    }
                    // The similarity column name is derived from the mapping target; a target of
                    // "City" yields "_Similarity_City". It is typed DT_R4, carries ColumnType 3,
                    // and records the upstream column's lineage ID as its source.
                    string similarityColumnName = "_Similarity_" + item.Target;
                    OutputColumn outputColumn = ComponentTranslator.CreateOutputColumn(Utility.GetDataflowColumnOverrideNode(node, node.OutputPath, similarityColumnName), output, similarityColumnName, 0, 0, 0, SsisDataType.DT_R4, 0, sortKey, string.Empty, SsisRowDisposition.NotUsed, SsisRowDisposition.NotUsed, context);
                    outputColumn.Description = string.Format(CultureInfo.InvariantCulture, "Column-level similarity score for fuzzy join on column \"{0}\".", item.Target);
                    AddOutputColumnProperties(outputColumn, null, 3, item.Column.LineageId, context);
                    output.outputColumns.Add(outputColumn);
                }
            }
            // Output mappings not marked IsUsed are skipped. Each remaining mapping names a
            // reference column through SourceColumn, which is looked up in the manager's
            // ExternalMetadataColumns.
            foreach (AstDataflowColumnMappingNode outputMapping in node.Outputs.Where((AstDataflowColumnMappingNode item) => item.IsUsed))
            {
                if (!mappedColumnManager.ExternalMetadataColumns.TryGetValue(outputMapping.SourceColumn, out var externalMetadataColumn))
                {
                    // A SourceColumn missing from the reference table is reported as an error and
                    // produces no output column. Processing then continues with the next mapping.
                    context.RunnableContext.ValidationReporter.Report(outputMapping, "Column", Severity.Error, ValidationCode.InvalidMetadataColumn, $"The output column {outputMapping.TargetColumn} for the {node.Name} Fuzzy Lookup references external column {outputMapping.SourceColumn} that cannot be found in the reference table.", "Verify that the output mapping references a valid column in the reference table.");
                    continue;
                }
                // A reference-copy column takes its precision, scale, length, data type and code
                // page from the reference table column. Only its name and sort key come from the
                // mapping.
                OutputColumn referenceOutputColumn = ComponentTranslator.CreateOutputColumn(Utility.GetDataflowColumnOverrideNode(node, node.OutputPath, outputMapping.TargetColumn), output, outputMapping.TargetColumn, externalMetadataColumn.Precision, externalMetadataColumn.Scale, externalMetadataColumn.Length, externalMetadataColumn.SsisDataType, externalMetadataColumn.CodePage, outputMapping.SortKeyPosition, string.Empty, SsisRowDisposition.NotUsed, SsisRowDisposition.NotUsed, context);
                // Reference-copy columns write CopyFromReferenceColumn with the reference column
                // name, ColumnType 0, and no source lineage ID. This is the reverse of
                // pass-through columns, which carry a lineage ID but no reference column.
                AddOutputColumnProperties(referenceOutputColumn, externalMetadataColumn.Name, 0, null, context);
                output.outputColumns.Add(referenceOutputColumn);
            }
        }

        /// <summary>
        /// The two score columns are always added first, both as DT_R4 with sort key 0. _Confidence
        /// carries ColumnType 2 and _Similarity carries ColumnType 1. Either one can be adjusted
        /// through a dataflow column override on the output path.
        /// </summary>
        private static void AddStandardOutputColumns(AstFuzzyLookupNode node, Context context, Output output)
        {
            OutputColumn outputColumn = ComponentTranslator.CreateOutputColumn(Utility.GetDataflowColumnOverrideNode(node, node.OutputPath, "_Confidence"), output, "_Confidence", 0, 0, 0, SsisDataType.DT_R4, 0, 0, string.Empty, SsisRowDisposition.NotUsed, SsisRowDisposition.NotUsed, context);
            ComponentTranslator.AddPropertyNode(outputColumn, "ColumnType", TypeCode.Int32, isArray: false, 2, "Specifies whether the column is used to indicate confidence or similarity.", "tcColumnType", string.Empty, containsId: false, SsisCustomPropertyExpressionType.None, context);
            output.outputColumns.Add(outputColumn);
            OutputColumn outputColumn2 = ComponentTranslator.CreateOutputColumn(Utility.GetDataflowColumnOverrideNode(node, node.OutputPath, "_Similarity"), output, "_Similarity", 0, 0, 0, SsisDataType.DT_R4, 0, 0, string.Empty, SsisRowDisposition.NotUsed, SsisRowDisposition.NotUsed, context);
            ComponentTranslator.AddPropertyNode(outputColumn2, "ColumnType", TypeCode.Int32, isArray: false, 1, "Specifies whether the column is used to indicate confidence or similarity.", "tcColumnType", string.Empty, containsId: false, SsisCustomPropertyExpressionType.None, context);
            output.outputColumns.Add(outputColumn2);
        }

        private static void CreateOutputColumn(Output output, OutputColumn lineageColumn, string outputColumnName, int columnType, int sortKey, Context context)
        {
            // Copies type information from the existing upstream column instead of the reference
            // table, then attaches the fuzzy lookup column properties keyed to that column's
            // lineage ID.
            OutputColumn outputColumn = ComponentTranslator.CreateOutputColumnFromExisting(output, outputColumnName, lineageColumn, context, sortKey, "0", 0);
            AddOutputColumnProperties(outputColumn, null, columnType, lineageColumn.LineageId, context);
            output.outputColumns.Add(outputColumn);
        }

        /// <summary>
        /// Defaults apply to unmapped columns: JoinType 2, MinSimilarity 0, comparison flags 1,
        /// extended flags 0, and no reference column. A mapping overrides these values. An exact
        /// match gives JoinType 1 and MinSimilarity 0; a fuzzy match gives JoinType 2 and the
        /// mapping's percentage divided by 100, so 75 becomes 0.75.
        /// </summary>
        private static void CreateInputColumn(Input input, string incomingLineageId, ExternalMetadataColumn externalMetadataColumn, AstFuzzyLookupColumnMappingNode columnNode, Context context)
        {
            int joinType = 2;
            float minSimilarity = 0f;
            int comparisonFlags = 1;
            int extendedComparisonFlags = 0;
            string referenceColumnName = string.Empty;
            bool isUsed = true;
            if (columnNode != null)
            {
                joinType = ((!columnNode.MatchTypeExact) ? 2 : 1);
                minSimilarity = (columnNode.MatchTypeExact ? 0f : (Convert.ToSingle(columnNode.MinSimilarity) / 100f));
                comparisonFlags = (int)CombineFlagCollection(columnNode.ComparisonFlags);
                extendedComparisonFlags = (int)CombineExtendedFlagCollection(columnNode.ExtendedComparisonFlags);
                referenceColumnName = externalMetadataColumn.Name;
                isUsed = columnNode.IsUsed;
            }
            // The input column is created read-only and is bound to the upstream column through
            // its lineage ID.
            InputColumn inputColumn = ComponentTranslator.CreateReadOnlyInputColumn(input, incomingLineageId, context);
            // JoinToReferenceColumn is null when the mapping is unused or when no reference name
            // was set. This always happens for unmapped columns, because their name stays empty.
            ComponentTranslator.AddNullableProperty(inputColumn, "JoinToReferenceColumn", TypeCode.String, "escaped", (!isUsed || referenceColumnName.IsNullOrWhiteSpace()) ? null : referenceColumnName, "Name of the reference table column with which the input column should be matched.", SsisCustomPropertyExpressionType.None, context);
            ComponentTranslator.AddPropertyNode(inputColumn, "JoinType", TypeCode.Int32, isArray: false, joinType, "Specifies whether the match is a fuzzy or an exact match.", "tcJoinType", string.Empty, containsId: false, SsisCustomPropertyExpressionType.None, context);
            ComponentTranslator.AddPropertyNode(inputColumn, "MinSimilarity", TypeCode.Single, isArray: false, minSimilarity, "Specifies the minimum textual similarity required between input and fuzzy matched records on values in this particular join column.  Must be a floating point value between 0.0 and 1.0.", string.Empty, string.Empty, containsId: false, SsisCustomPropertyExpressionType.None, context);
            ComponentTranslator.AddPropertyNode(inputColumn, "FuzzyComparisonFlags", TypeCode.UInt32, isArray: false, comparisonFlags, "Specifies the comparison options for character data. The options are those supported by the FoldString function.", "tcComparisonFlags", string.Empty, containsId: false, SsisCustomPropertyExpressionType.None, context);
            ComponentTranslator.AddPropertyNode(inputColumn, "FuzzyComparisonFlagsEx", TypeCode.UInt32, isArray: false, extendedComparisonFlags, "Flags to FoldString that should be used when comparing whether two strings are equivalent.", "tcComparisonFlagsEx", string.Empty, containsId: false, SsisCustomPropertyExpressionType.None, context);
            input.inputColumns.Add(inputColumn);
        }

        /// <summary>
        /// Starts from NoMapping and ORs in the SSIS equivalent of each Biml flag. An empty
        /// collection therefore yields NoMapping alone.
        /// </summary>
        private static SsisFuzzyLookupTransformExtendedComparisonOptions CombineExtendedFlagCollection(IEnumerable<FuzzyLookupTransformExtendedComparisonOptions> extendedComparisonFlags)
        {
            return extendedComparisonFlags.Aggregate(SsisFuzzyLookupTransformExtendedComparisonOptions.NoMapping, (SsisFuzzyLookupTransformExtendedComparisonOptions current, FuzzyLookupTransformExtendedComparisonOptions comparisonFlag) => current | EnumTranslator.Convert<FuzzyLookupTransformExtendedComparisonOptions, SsisFuzzyLookupTransformExtendedComparisonOptions>(comparisonFlag));
        }

        /// <summary>
        /// Writes the three per-output-column properties shared by the pass-through, similarity and
        /// reference-copy columns. A blank referenceColumn is stored as null, and lineageId is
        /// written as an ID-bearing Int32 property.
        /// </summary>
        private static void AddOutputColumnProperties(PipelinePropertyProvider columnBase, string referenceColumn, int columnType, string lineageId, Context context)
        {
            ComponentTranslator.AddNullableProperty(columnBase, "CopyFromReferenceColumn", TypeCode.String, "escaped", referenceColumn.IsNullOrWhiteSpace() ? null : referenceColumn, "Specifies the reference table column that is copied to the output for each match result.", SsisCustomPropertyExpressionType.None, context);
            ComponentTranslator.AddPropertyNode(columnBase, "SourceInputColumnLineageID", TypeCode.Int32, isArray: false, lineageId, "Specifies the lineage identifier of the input column from which to copy to this output column for each match.", string.Empty, string.Empty, containsId: true, SsisCustomPropertyExpressionType.None, context);
            ComponentTranslator.AddPropertyNode(columnBase, "ColumnType", TypeCode.Int32, isArray: false, columnType, "Specifies whether the column is used to indicate confidence or similarity.", "tcColumnType", string.Empty, containsId: false, SsisCustomPropertyExpressionType.None, context);
        }

        /// <summary>
        /// ORs all flags together starting from zero. When the result is zero, either because the
        /// collection is empty or because every flag is zero, NoMapping is set so that a non-empty
        /// flag value is always written.
        /// </summary>
        private static ComparisonFlags CombineFlagCollection(IEnumerable<ComparisonFlags> comparisonFlags)
        {
            ComparisonFlags combinedFlags = comparisonFlags.Aggregate((ComparisonFlags)0, (ComparisonFlags current, ComparisonFlags comparisonFlag) => current | comparisonFlag);
            if (combinedFlags == (ComparisonFlags)0)
            {
                combinedFlags |= ComparisonFlags.NoMapping;
            }
            return combinedFlags;
        }
    }
}
