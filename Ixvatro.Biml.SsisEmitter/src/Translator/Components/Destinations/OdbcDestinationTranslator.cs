using System;
using System.Globalization;
using System.Linq;
using System.Text;
using Ixvatro.Biml.SsisEmitter.IR;
using Ixvatro.Biml.SsisEmitter.Model;
using Ixvatro.Biml.SsisEmitter.Model.Dataflow;
using Ixvatro.Biml.SsisEmitter.Translator.PlugIns;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Languages.Biml;
using Ixvatro.Languages.Biml.Platform;
using Ixvatro.Languages.Biml.Transformation;
using Ixvatro.Languages.Biml.Transformation.Destination;
using Ixvatro.Utility;
using Ixvatro.Utility.DataType;
using Ixvatro.Utility.Logging;

namespace Ixvatro.Biml.SsisEmitter.Translator.Components.Destinations
{
    /// <summary>
    /// Emits the SSIS ODBC destination component, with its properties, connection, input and error
    /// output, from an AstOdbcDestinationNode. It holds no state, so every call works only from the
    /// node and the context.
    /// </summary>
    internal static class OdbcDestinationTranslator
    {
        /// <summary>
        /// The attribute registers this overload for AstOdbcDestinationNode. Any other node type
        /// gets null, so the caller must treat null as "not handled here".
        /// </summary>
        [AstToSsisTranslator(typeof (AstOdbcDestinationNode))]
        public static Model.AstNode Translate(Languages.Biml.AstNode node, IFrameworkItem parentItem, Context context)
        {
            if (node is AstOdbcDestinationNode node1)
                return Translate(node1, parentItem, context);

            return null;
        }

        /// <summary>
        /// The order matters: the component is created, then its properties and connection are
        /// added, then columns are mapped on the input, and only then are the input and error
        /// output attached and error handling applied.
        /// </summary>
        public static Component Translate(AstOdbcDestinationNode node, IFrameworkItem parentItem, Context context)
        {
            // The logging scope wraps the whole emission and is disposed even when a step throws.
            using (LoggingManager.TryDefaultLogStart(false, "Emit SSIS Component", new[]
            {
                "AstOdbcDestinationNode",
                node.ScopedName
            }))
            {

                var component = ComponentTranslator.CreateComponent(parentItem, node, "OdbcDestination", context);

                // A DefaultCodePage of 0 means unset and falls back to the machine's ANSI code
                // page. For example, 0 becomes Encoding.Default.CodePage, while 65001 stays 65001.
                var currentDefaultCodePage = node.DefaultCodePage == 0 ? Encoding.Default.CodePage : node.DefaultCodePage;

                // 1 means batch insert and 0 means row by row.
                var batchMode = node.UseBatch ? 1 : 0;
                // AsWChar maps to 0 and every other enum value maps to 1. BindCharColumnsAs below
                // uses the same rule.
                var bindNumericAs = node.BindNumericAs == OdbcNumericMapping.AsWChar ? 0 : 1;
                var bindCharColumnsAsMode = node.BindCharColumnAs == OdbcCharColumnMapping.AsWChar ? 0 : 1;

                var destination = TaskResourceTranslator.ToComponentSource(context, node.Destination, node.UseBatch, false, component);

                ComponentTranslator.AddPropertyNode(component, "InsertMethod", TypeCode.Int32, false, batchMode, "The method used for inserting data. Possible values are 'Batch' or 'Row by row'.", "InsertMethod", string.Empty, false, SsisCustomPropertyExpressionType.Notify, context);
                ComponentTranslator.AddPropertyNode(component, "BindCharColumnsAs", TypeCode.Int32, false, bindCharColumnsAsMode, "Determines how the component would bind columns of (multi)-byte string types (i.e., SQL_CHAR, SQL_VARCHAR, SQL_LONGVARCHAR). The options are: Unicode (SQL_C_WCHAR) and ANSI (SQL_C_CHAR).", "BindCharColumnsAs", string.Empty, false, SsisCustomPropertyExpressionType.Notify, context);
                ComponentTranslator.AddPropertyNode(component, "BindNumericAs", TypeCode.Int32, false, bindNumericAs,"The ODBC C data type for binding numeric data.", "BindNumericAs", string.Empty, false, SsisCustomPropertyExpressionType.Notify, context);
                // Bracket quoting becomes double-quote quoting. For example, [dbo].[Orders] is
                // written as "dbo"."Orders".
                ComponentTranslator.AddPropertyNode(component, "TableName", TypeCode.String, false, destination.OpenRowset.Replace("[", "\"").Replace("]", "\""), "Destination table", string.Empty, string.Empty, false, SsisCustomPropertyExpressionType.Notify, context);
                ComponentTranslator.AddPropertyNode(component, "BatchSize", TypeCode.Int32, false, node.BatchSize, "Specify the number of rows fetched per batch.", string.Empty, string.Empty, false, SsisCustomPropertyExpressionType.Notify, context);
                ComponentTranslator.AddPropertyNode(component, "TransactionSize", TypeCode.Int32, false, node.TransactionSize, "The number of rows inserted under the same transaction.", string.Empty, string.Empty, false, SsisCustomPropertyExpressionType.Notify, context);
                ComponentTranslator.AddPropertyNode(component, "LobChunkSize", TypeCode.Int32, false, node.LobChunkSize, "Determines the chunk size allocation for LOB columns", string.Empty, string.Empty, false, SsisCustomPropertyExpressionType.Notify, context);
                ComponentTranslator.AddPropertyNode(component, "StatementTimeout", TypeCode.Int32, false, node.Timeout, "The number of seconds to wait for an SQL statement to execute before returning to the application.", string.Empty, string.Empty, false, SsisCustomPropertyExpressionType.Notify, context);
                ComponentTranslator.AddPropertyNode(component, "DefaultCodePage", TypeCode.Int32, false, currentDefaultCodePage, "The code page to use when code page information is unavailable from the data source.", string.Empty, string.Empty, false, SsisCustomPropertyExpressionType.Notify, context);

                component.connections.Add(ComponentTranslator.CreateConnection(node.Connection, "ODBCConnection", "The ODBC runtime connection", component, context));

                // Create inputs/outputs, hook up lineage
                var input = ComponentTranslator.TranslateInput(node.InputPath, component, "Insert", context);
                // bool.ToString() yields "True", which is the string form this model expects.
                input.ExternalMetadataColumns.IsUsed = true.ToString();
                // Errors and truncations fail the component by default. ProcessErrorHandling runs
                // last, after these defaults are in place.
                input.ErrorRowDisposition = SsisRowDisposition.FailComponent;
                input.TruncationRowDisposition = SsisRowDisposition.FailComponent;

                var errorOutput = ComponentTranslator.TranslateOutput(node.ErrorOutput, component, context, true);

                ProcessInputsAndOutputs(node, context, component, destination, input);

                ComponentTranslator.AddDefaultErrorOutputColumns(node, node.ErrorOutput, errorOutput, context);

                component.inputs.Add(input);
                component.outputs.Add(errorOutput);

                ComponentTranslator.ProcessErrorHandling(node.ErrorHandling, component, context);

                return component;

            }
        }

        /// <summary>
        /// Only Str and Text columns keep a code page. Every other type has its code page forced to
        /// 0 during mapping.
        /// </summary>
        private static bool SupportsCodePage(SsisDataType ssisDataType)
        {
            return ssisDataType == SsisDataType.Str || ssisDataType == SsisDataType.Text;
        }

        /// <summary>
        /// Builds the external columns from the resolved SQL and maps pipeline columns onto them.
        /// ToDictionary throws if two external columns share a name.
        /// </summary>
        private static void ProcessInputsAndOutputs(AstOdbcDestinationNode node, Context context, Component component, ComponentInputConfiguration destination, Input input)
        {
            // Step 1: Create a dictionary of all the external columns on layout and 
            // index to make life easier down the line:
            var externalMetadataColumns = Utility.GetExternalColumns(component, node.Connection, destination.ResolvedSql, null, context).ToDictionary(s => s.ExternalColumnNode.Name);

            // Step 2: Load all the available columns on pipeline for this input 
            var availableOutputColumns = context.DataflowManager.GetAvailableOutputColumns(input);

            // Step 2: Create a helper to deal with the Biml Columns
            var columnHelper = new MappedColumnManager<AstDataflowColumnMappingNode>(node, input, false, false, node.Columns, context);

            // Step 3: Ensure all external columns have corresponding pipeline columns. Generally
            // we do this up front for sources and transforms, but because destinations don't have 
            // an output on which we can put the external columns we do this automatically here.
            columnHelper.CreateExternalColumns(context, externalMetadataColumns.Values);

            // Step 3: Process all the Biml columns/mappings (same for all components)
            foreach (var processedMapping in columnHelper.ProcessMappedColumns(availableOutputColumns))
            {
                // Do some special handling for string columns
                if (processedMapping.ExternalMetadataColumn != null)
                {
                    var currentDefaultCodePage = 0;

                    if (SupportsCodePage(processedMapping.ExternalMetadataColumn.SsisDataType))
                    {
                        // A code page of 0 or less is replaced with the node's DefaultCodePage,
                        // or the machine's ANSI code page when that is unset, as for the component. For
                        // example, 0 with a node value of 1252 becomes 1252, and 936 stays 936.
                        currentDefaultCodePage = processedMapping.ExternalMetadataColumn.CodePage <= 0
                            ? (node.DefaultCodePage == 0 ? Encoding.Default.CodePage : node.DefaultCodePage)
                            : processedMapping.ExternalMetadataColumn.CodePage;

                        processedMapping.ExternalMetadataColumn.CodePage = currentDefaultCodePage;
                    }
                    else
                    {
                        // When the column type carries no code page, the external metadata column's
                        // code page is set to zero.
                        processedMapping.ExternalMetadataColumn.CodePage = 0;
                    }

                    // Read-only external columns get no input column. The name lookup throws if a
                    // mapped external column is missing from the dictionary. From Ssis2012
                    // on, the column is referenced by RefId; before that, by its numeric ID
                    // formatted with the invariant culture.
                    if (!externalMetadataColumns[processedMapping.ExternalMetadataColumn.Name].ColumnTypeSpecification.IsReadOnly)
                    input.inputColumns.Add(ComponentTranslator.CreateReadOnlyInputColumn(input, string.Empty, processedMapping.Column.LineageId, context.SsisVersion >= SsisVersion.Ssis2012 ? processedMapping.ExternalMetadataColumn.RefId:processedMapping.ExternalMetadataColumn.ID.ToString(CultureInfo.InvariantCulture), context));
                }
            }
        }
    }
}
