/*
 * Turns a Teradata destination node from the Biml tree into an SSIS dataflow component. The
 * loosely typed Translate entry is the one tagged for the translator lookup; it hands matching
 * nodes to the typed overload. That overload checks the license and creates the component. It then
 * adds the custom properties and the Teradata connection, and builds the "Insert" input and an
 * error output. ProcessInputsAndOutputs must run after the input and error output exist and before
 * they are attached. It loads the external columns from the destination's resolved SQL, creates
 * matching external metadata columns, and binds each mapped pipeline column to one by lineage ID.
 */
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
using Ixvatro.Languages.Biml.Connection;
using Ixvatro.Languages.Biml.Transformation;
using Ixvatro.Languages.Biml.Transformation.Destination;
using Ixvatro.Utility;
using Ixvatro.Utility.DataType;
using Ixvatro.Utility.Logging;
using Ixvatro.Utility.LicenseKeys;

namespace Ixvatro.Biml.SsisEmitter.Translator.Components.Destinations
{
    internal static class TeradataDestinationTranslator
    {
        /// <summary>
        /// The attribute ties this method to AstTeradataDestinationNode, so other nodes should not
        /// be routed here.
        /// </summary>
        [AstToSsisTranslator(typeof (AstTeradataDestinationNode))]
        public static Model.AstNode Translate(Languages.Biml.AstNode node, IFrameworkItem parentItem, Context context)
        {
            // The pattern match both tests and casts; a node of any other type falls through to
            // the null return.
            if (node is AstTeradataDestinationNode node1)
                return Translate(node1, parentItem, context);

            return null;
        }

        /// <summary>
        /// The whole translation runs inside one log scope, which is labelled with the node type
        /// and the node's scoped name.
        /// </summary>
        public static Component Translate(AstTeradataDestinationNode node, IFrameworkItem parentItem, Context context)
        {
            using (LoggingManager.TryDefaultLogStart(false, "Emit SSIS Component", new[]
            {
                "AstTeradataDestinationNode",
                node.ScopedName
            }))
            {
                // check license key
                LicensedFeatureManager licenseManager = LicensedFeatureManager.GetInstance();
                // The license check comes before CreateComponent, so an unlicensed run throws
                // without building any part of the component.
                if (!licenseManager.EnableThirdPartySsisTasksAndComponents)
                {
                    throw new UnlicensedFeatureAccessException("TeradataDestination", "Use CustomComponent syntax or acquire an upgraded license key.");
                }

                var component = ComponentTranslator.CreateComponent(parentItem, node, "TeradataDestination", context);

                // A DefaultCodePage of 0 is taken to mean "unset" and is replaced with the code
                // page of Encoding.Default. Any other value is passed through, so 1252 stays 1252.
                var currentDefaultCodePage = node.DefaultCodePage == 0 ? Encoding.Default.CodePage : node.DefaultCodePage;

                // The FastLoad flag is passed to the resource translation and also written as a
                // property just below, so both see the same value. The TableName property takes
                // the returned OpenRowset.
                var destination = TaskResourceTranslator.ToComponentSource(context, node.Destination, node.UseFastLoadIfAvailable, false, component);                
                // Unlike most properties here, FastLoad is added with expression type None rather
                // than Notify.
                ComponentTranslator.AddPropertyNode(component, "FastLoad", TypeCode.Boolean, false, node.UseFastLoadIfAvailable, "Apply conventional bulk load.", string.Empty, string.Empty, false, SsisCustomPropertyExpressionType.None, context);
                ComponentTranslator.AddPropertyNode(component, "TableName", TypeCode.String, false, destination.OpenRowset, "Destination table", string.Empty, string.Empty, false, SsisCustomPropertyExpressionType.Notify, context);
                ComponentTranslator.AddPropertyNode(component, "BlockSize", TypeCode.Int32, false, node.BlockSize, "Data transfer block size.", string.Empty, string.Empty, false, SsisCustomPropertyExpressionType.Notify, context);
                ComponentTranslator.AddPropertyNode(component, "DataEncryption", TypeCode.Boolean, false, node.UseDataEncryption, "SQL requests, responses and data encryption.", string.Empty, string.Empty, false, SsisCustomPropertyExpressionType.Notify, context);
                ComponentTranslator.AddPropertyNode(component, "MinSessions", TypeCode.Int32, false, node.MinimumSessionCount, "Minimum number of sessions required.", string.Empty, string.Empty, false, SsisCustomPropertyExpressionType.Notify, context);
                ComponentTranslator.AddPropertyNode(component, "MaxSessions", TypeCode.Int32, false, node.MaximumSessionCount, "Maximum number of sessions to log on.", string.Empty, string.Empty, false, SsisCustomPropertyExpressionType.Notify, context);
                ComponentTranslator.AddPropertyNode(component, "TenacityHours", TypeCode.Int32, false, node.MinimumSessionCount, "The number of hours to continue trying to log on when the maximum number of load jobs is already running on the Teradata Database.", string.Empty, string.Empty, false, SsisCustomPropertyExpressionType.Notify, context);
                ComponentTranslator.AddPropertyNode(component, "TenacitySleep", TypeCode.Int32, false, node.MinimumSessionCount, "The number of minutes to pause before retrying to log on when the maximum number of load jobs is already running on the Teradata Database.", string.Empty, string.Empty, false, SsisCustomPropertyExpressionType.Notify, context);
                // ErrorTableName, DetailedTracingFile and QueryBandSessionInfo turn null into an
                // empty string, so the property always holds a string value.
                ComponentTranslator.AddPropertyNode(component, "ErrorTableName", TypeCode.String, false, node.ErrorTable ?? string.Empty, "A specifier used for naming error and log tables.", string.Empty, string.Empty, false, SsisCustomPropertyExpressionType.Notify, context);
                ComponentTranslator.AddPropertyNode(component, "MaxErrors", TypeCode.Int32, false, node.MaximumErrorCount, "Maximum errors allowed.", string.Empty, string.Empty, false, SsisCustomPropertyExpressionType.Notify, context);
                ComponentTranslator.AddPropertyNode(component, "AlwaysDropErrorTable", TypeCode.Boolean, false, node.AlwaysDropErrorTable, "Always drop error table(s).", string.Empty, string.Empty, false, SsisCustomPropertyExpressionType.Notify, context);
                ComponentTranslator.AddPropertyNode(component, "DetailedTracingFile", TypeCode.String, false, node.DetailedTracingFile ?? string.Empty, "A trace file name. Setting a value for this property enables TPT detailed tracing.", string.Empty, string.Empty, false, SsisCustomPropertyExpressionType.Notify, context);
                ComponentTranslator.AddPropertyNode(component, "ExtendedStringColumnsAllocation", TypeCode.Boolean, false, node.UseExtendedStringColumnsAllocation, "Use maximal character buffers allocation factor. Used when 'Export Width Table ID' = 'Maximum Defaults'.", string.Empty, string.Empty, false, SsisCustomPropertyExpressionType.Notify, context);
                ComponentTranslator.AddPropertyNode(component, "QueryBandSessionInfo", TypeCode.String, false, node.QueryBandSessionInfo ?? string.Empty, "A user-defined query band expression.", string.Empty, string.Empty, false, SsisCustomPropertyExpressionType.Notify, context);
                ComponentTranslator.AddPropertyNode(component, "BufferSize", TypeCode.Int32, false, node.BufferSize, "The output buffer size (KB) used for sending Load parcels.", string.Empty, string.Empty, false, SsisCustomPropertyExpressionType.Notify, context);
                ComponentTranslator.AddPropertyNode(component, "DefaultCodePage", TypeCode.Int32, false, currentDefaultCodePage, "The code page to use when code page information is unavailable from the data source.", string.Empty, string.Empty, false, SsisCustomPropertyExpressionType.Notify, context);
                ComponentTranslator.AddPropertyNode(component, "Buffers", TypeCode.Int32, false, node.BufferCount, "The number of request buffers.", string.Empty, string.Empty, false, SsisCustomPropertyExpressionType.Notify, context);
                ComponentTranslator.AddPropertyNode(component, "ArraySupport", TypeCode.Boolean, false, node.ArraySupport, "Array support option for DMLGroups.", string.Empty, string.Empty, false, SsisCustomPropertyExpressionType.Notify, context);
                ComponentTranslator.AddPropertyNode(component, "Robust", TypeCode.Boolean, false, node.UseRobustRestart, "Use robust restart logic for recovery and restart operations.", string.Empty, string.Empty, false, SsisCustomPropertyExpressionType.Notify, context);
                // Both enum properties are cast to int, so the emitted value is the enum's
                // underlying number.
                ComponentTranslator.AddPropertyNode(component, "ReplicationOverride", TypeCode.Int32, false, (int)node.ReplicationOverride, "Overrides the normal replication services controls.", "ReplicationOverride", string.Empty, false, SsisCustomPropertyExpressionType.None, context);
                ComponentTranslator.AddPropertyNode(component, "DetailedTracingLevel", TypeCode.Int32, false, (int)node.DetailedTracingLevel, "Specifies the types of diagnostic messages written by each instance of the driver to an external log file. The diagnostic trace function provides more detailed information (including the version number) in the log file to aid in problem tracking and diagnosis.", "DetailedTracingLevel", string.Empty, false, SsisCustomPropertyExpressionType.None, context);

                // BufferMode and BufferMaxSize are emitted only from Ssis2014 on.
                // Older targets get neither property.
                if (context.SsisVersion >= SsisVersion.Ssis2014)
                {
                    // BufferMode is a boolean. It is true only when the node's mode is Buffered;
                    // any other TeradataBufferMode gives false.
                    ComponentTranslator.AddPropertyNode(component, "BufferMode", TypeCode.Boolean, false, node.BufferMode == TeradataBufferMode.Buffered, "Indicates which type of Load method is used. True stands for ‘Process Buffered Rows’. False indicates ‘Process Row By Row’.", string.Empty, string.Empty, false, SsisCustomPropertyExpressionType.Notify, context);
                    ComponentTranslator.AddPropertyNode(component, "BufferMaxSize", TypeCode.Int32, false, node.BufferMaxSize, "Maximum size of a data buffer when ‘Buffer mode’ is applied. Value must be large enough to hold at least one data row (including 8 overhead bytes per row at most).", string.Empty, string.Empty, false, SsisCustomPropertyExpressionType.Notify, context);
                }

                // The connection is registered under the name "MSTeraConnection", and the
                // component refers to its runtime connection by that name.
                component.connections.Add(ComponentTranslator.CreateConnection(node.Connection, "MSTeraConnection", "The Teradata runtime connection", component, context));

                // Create inputs/outputs, hook up lineage
                var input = ComponentTranslator.TranslateInput(node.InputPath, component, "Insert", context);
                // IsUsed is a string field, so the boolean is stored as its text form, "True".
                input.ExternalMetadataColumns.IsUsed = true.ToString();
                input.ErrorOrTruncationOperation = "Insert";
                input.TruncationRowDisposition = SsisRowDisposition.FailComponent;
                input.ErrorRowDisposition = SsisRowDisposition.FailComponent;

                // The error output is created here, but its default error columns are added only
                // after the input's columns have been processed.
                var errorOutput = ComponentTranslator.TranslateOutput(node.ErrorOutput, component, context, true);

                // Column processing fills input.inputColumns. The input is attached to the
                // component only after this call returns.
                ProcessInputsAndOutputs(node, context, component, destination, input);

                ComponentTranslator.AddDefaultErrorOutputColumns(node, node.ErrorOutput, errorOutput, context);

                component.inputs.Add(input);
                component.outputs.Add(errorOutput);

                // Error handling settings are applied last, once the input and error output are in
                // the component's collections.
                ComponentTranslator.ProcessErrorHandling(node.ErrorHandling, component, context);

                return component;

            }
        }

        /// <summary>
        /// Maps DBTimestamp to DBDate and returns every other type unchanged. For example, a
        /// DBTimestamp external column is created as DBDate, while Str stays Str.
        /// </summary>
        private static SsisDataType PatchDataType(SsisDataType ssisDataType)
        {
            if (ssisDataType is SsisDataType.DBTimestamp)
                return SsisDataType.DBDate;

            return ssisDataType;
        }

        /// <summary>
        /// Builds the external metadata for the input and adds one input column per mapped,
        /// writable external column. ToDictionary throws if two external columns share a name, and
        /// the later indexer throws if a mapped name is absent from the dictionary.
        /// </summary>
        private static void ProcessInputsAndOutputs(AstTeradataDestinationNode node, Context context, Component component, ComponentInputConfiguration destination, Input input)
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
            foreach (var column in externalMetadataColumns.Values)
            {
                // Each external column keeps the code page reported for it unless the special case
                // below applies.
                var codePage = column.ExternalColumnNode.CodePage;

                // Only Str columns whose reported code page is exactly 0 are changed; other types
                // keep 0 or whatever value they had.
                if (column.ExternalColumnNode.CodePage == 0 && column.SsisDataType == SsisDataType.Str)
                {
                    // For example, a Str column reported with code page 0 is created with 1252,
                    // while a Str column with 936 keeps 936.
                    codePage = 1252;
                }

                // The external column is created with the patched data type and the adjusted code
                // page. Precision, scale and length come straight from the external column node.
                columnHelper.CreateExternalColumn(context, column.ExternalColumnNode.Name, column.ExternalColumnNode.Precision , column.ExternalColumnNode.Scale,
                    column.ExternalColumnNode.Length, PatchDataType(column.SsisDataType), codePage, true, column.ColumnTypeSpecification.DoNotEmitOutputColumn, false);
            }

            // Step 3: Process all the Biml columns/mappings (same for all components)
            foreach (var processedMapping in columnHelper.ProcessMappedColumns(availableOutputColumns))
            {
                // The value is reset to 0 for each mapping and only used when an external column
                // is matched.
                var currentDefaultCodePage = 0;

                // A mapping with no external metadata column is skipped entirely: it gets no code
                // page change and no input column.
                if (processedMapping.ExternalMetadataColumn != null)
                {
                    // Here a code page of 0 or less falls back to node.DefaultCodePage itself, not
                    // to the Encoding.Default value that the component property uses. For example,
                    // 0 with a node value of 1252 becomes 1252, but 0 with a node value of 0 stays
                    // 0; a positive 936 stays 936.
                    currentDefaultCodePage = processedMapping.ExternalMetadataColumn.CodePage <= 0
                            ? node.DefaultCodePage
                            : processedMapping.ExternalMetadataColumn.CodePage;

                    // The resolved code page is written back to every matched external column,
                    // whatever its data type.
                    processedMapping.ExternalMetadataColumn.CodePage = currentDefaultCodePage;

                    // Read-only external columns get no input column. From Ssis2012 on, the
                    // column is referenced by RefId; otherwise by the invariant-formatted numeric
                    // ID.
                    if (!externalMetadataColumns[processedMapping.ExternalMetadataColumn.Name].ColumnTypeSpecification.IsReadOnly)
                    input.inputColumns.Add(ComponentTranslator.CreateReadOnlyInputColumn(input, string.Empty, processedMapping.Column.LineageId, context.SsisVersion >= SsisVersion.Ssis2012 ? processedMapping.ExternalMetadataColumn.RefId:processedMapping.ExternalMetadataColumn.ID.ToString(CultureInfo.InvariantCulture), context));

                }
            }
        }
    }
}
