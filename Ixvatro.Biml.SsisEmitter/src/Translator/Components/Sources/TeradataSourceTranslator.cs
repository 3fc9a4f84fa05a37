/*
 * Translates a Teradata source node into an SSIS dataflow component, provided the license allows
 * third-party components. The component gets its custom properties, a Teradata runtime connection,
 * a main output and an error output. Column metadata is read from the connection by running the
 * resolved query; ProcessColumns then turns it into external metadata columns and matching columns
 * on both outputs. Date-time columns are reported as dates through PatchDataType, and string
 * columns with no code page get 1252. The order matters: outputs must exist before ProcessColumns
 * fills them, and the mapped error columns are added before the default error columns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixvatro.Biml.Extensions;
using Ixvatro.Biml.SsisEmitter.IR;
using Ixvatro.Biml.SsisEmitter.Model;
using Ixvatro.Biml.SsisEmitter.Model.Dataflow;
using Ixvatro.Biml.SsisEmitter.Translator.PlugIns;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Languages.Biml;
using Ixvatro.Languages.Biml.Task;
using Ixvatro.Languages.Biml.Transformation;
using Ixvatro.Utility.DataType;
using Ixvatro.Utility.LicenseKeys;
using Ixvatro.Utility.Logging;
using Microsoft.Data.SqlClient;

namespace Ixvatro.Biml.SsisEmitter.Translator.Components.Sources
{
    internal static class TeradataSourceTranslator
    {
        /// <summary>
        /// Entry point registered for AstTeradataSourceNode. Any other node type yields null, which
        /// leaves it for other translators to handle.
        /// </summary>
        [AstToSsisTranslator(typeof(AstTeradataSourceNode))]
        public static Ixvatro.Biml.SsisEmitter.Model.AstNode Translate(Ixvatro.Languages.Biml.AstNode node, IFrameworkItem parentItem, Context context)
        {
            AstTeradataSourceNode typedNode = node as AstTeradataSourceNode;
            if (typedNode != null)
            {
                return TranslateSourceComponent(typedNode, parentItem, context);
            }

            return null;
        }

        /// <summary>
        /// Builds and returns the complete Teradata source component. The log event is ended in the
        /// finally block, so the end is logged on success and on exceptions, including the license
        /// exception.
        /// </summary>
        public static Component TranslateSourceComponent(AstTeradataSourceNode node, IFrameworkItem parentItem, Context context)
        {
            LogEvent logEvent = null;
            try
            {
                logEvent = LoggingManager.TryDefaultLogStart(false, "Emit SSIS Component", "AstTeradataSourceNode", node.ScopedName);
                // The license check runs before anything is created, so an unlicensed build fails
                // with an exception and produces no partial component.
                if (!LicensedFeatureManager.GetInstance().EnableThirdPartySsisTasksAndComponents)
                {
                    throw new UnlicensedFeatureAccessException("TeradataSource", "Use CustomComponent syntax or acquire an upgraded license key.");
                }
                
                Component sourceComponent = ComponentTranslator.CreateComponent(parentItem, node, "TeradataSource", context);

                // Resolves the node's query into either a table name (OpenRowset) or a SQL
                // command. Both values are emitted below, and ResolvedSql is later used to read
                // the column metadata.
                ComponentInputConfiguration source = TaskResourceTranslator.ToComponentSource(context, node.Query, sourceComponent);

                // A DefaultCodePage of 0 means unset; in that case the code page of
                // System.Text.Encoding.Default is emitted instead. This fallback applies only to
                // the component property; ProcessColumns reads node.DefaultCodePage directly.
                int defaultCodePage = node.DefaultCodePage == 0 ? System.Text.Encoding.Default.CodePage : node.DefaultCodePage;

                // Create properties
                ComponentTranslator.AddPropertyNode(sourceComponent, "TableName", TypeCode.String, false, source.OpenRowset, "The name of the table to be fetched.", string.Empty, string.Empty, false, SsisCustomPropertyExpressionType.Notify, context);
                ComponentTranslator.AddPropertyNode(sourceComponent, "SqlCommand", TypeCode.String, false, source.SqlCommand, "The SQL command to be executed.", string.Empty, string.Empty, false, SsisCustomPropertyExpressionType.Notify, context);
                ComponentTranslator.AddPropertyNode(sourceComponent, "BlockSize", TypeCode.Int32, false, node.BlockSize, "Data transfer block size.", string.Empty, string.Empty, false, SsisCustomPropertyExpressionType.Notify, context);
                ComponentTranslator.AddPropertyNode(sourceComponent, "DataEncryption", TypeCode.Boolean, false, node.UseDataEncryption, @"SQL requests, responses and data encryption.", string.Empty, string.Empty, false, SsisCustomPropertyExpressionType.Notify, context);
                ComponentTranslator.AddPropertyNode(sourceComponent, "MinSessions", TypeCode.Int32, false, node.MinimumSessionCount, @"Minimum number of sessions required.", string.Empty, string.Empty, false, SsisCustomPropertyExpressionType.Notify, context);
                ComponentTranslator.AddPropertyNode(sourceComponent, "MaxSessions", TypeCode.Int32, false, node.MaximumSessionCount, @"Maximum number of sessions to log on.", string.Empty, string.Empty, false, SsisCustomPropertyExpressionType.Notify, context);
                ComponentTranslator.AddPropertyNode(sourceComponent, "TenacityHours", TypeCode.Int32, false, node.MinimumSessionCount, @"The number of hours to continue trying to log on when the maximum number of load jobs is already running on the Teradata Database.", string.Empty, string.Empty, false, SsisCustomPropertyExpressionType.Notify, context);
                ComponentTranslator.AddPropertyNode(sourceComponent, "TenacitySleep", TypeCode.Int32, false, node.MinimumSessionCount, @"The number of minutes to pause before retrying to log on when the maximum number of load jobs is already running on the Teradata Database.", string.Empty, string.Empty, false, SsisCustomPropertyExpressionType.Notify, context);
                ComponentTranslator.AddPropertyNode(sourceComponent, "DetailedTracingFile", TypeCode.String, false, node.DetailedTracingFile ?? string.Empty, "A trace file name. Setting a value for this property enables TPT detailed tracing.", string.Empty, string.Empty, false, SsisCustomPropertyExpressionType.Notify, context);
                ComponentTranslator.AddPropertyNode(sourceComponent, "ExtendedStringColumnsAllocation", TypeCode.Boolean, false, node.UseExtendedStringColumnsAllocation, "Use maximal character buffers allocation factor. Used when 'Export Width Table ID' = 'Maximum Defaults'.", string.Empty, string.Empty, false, SsisCustomPropertyExpressionType.Notify, context);
                ComponentTranslator.AddPropertyNode(sourceComponent, "QueryBandSessionInfo", TypeCode.String, false, node.QueryBandSessionInfo ?? string.Empty, @"A user-defined query band expression.", string.Empty, string.Empty, false, SsisCustomPropertyExpressionType.Notify, context);
                ComponentTranslator.AddPropertyNode(sourceComponent, "DefaultCodePage", TypeCode.Int32, false, defaultCodePage, "The code page to use when code page information is unavailable from the data source.", string.Empty, string.Empty, false, SsisCustomPropertyExpressionType.Notify, context);
                // AccessMode is 1 when the query is an AstDirectResourceNode (a SQL command) and 0
                // otherwise (a table name).
                ComponentTranslator.AddPropertyNode(sourceComponent, "AccessMode", TypeCode.Int32, false, node.Query is AstDirectResourceNode ? 1 : 0, "The mode used to access the database.", "AccessMode", string.Empty, false, SsisCustomPropertyExpressionType.None, context);
                ComponentTranslator.AddPropertyNode(sourceComponent, "DetailedTracingLevel", TypeCode.Int32, false, (int)node.DetailedTracingLevel, "Specifies the types of diagnostic messages written by each instance of the driver to an external log file. The diagnostic trace function provides more detailed information (including the version number) in the log file to aid in problem tracking and diagnosis.", "DetailedTracingLevel", string.Empty, false, SsisCustomPropertyExpressionType.None, context);

                // BufferMode and BufferMaxSize are emitted only when the target is SQL 2014
                // (Sql12) or later; older targets never get these properties.
                if (context.SsisVersion >= SsisTargetVersion.Sql12)
                {
                    ComponentTranslator.AddPropertyNode(sourceComponent, "BufferMode", TypeCode.Boolean, false, node.BufferMode == TeradataBufferMode.Buffered ? true : false, "Indicates which type of Load method is used. True stands for ‘Process Buffered Rows’. False indicates ‘Process Row By Row’.", string.Empty, string.Empty, false, SsisCustomPropertyExpressionType.Notify, context);
                    ComponentTranslator.AddPropertyNode(sourceComponent, "BufferMaxSize", TypeCode.Int32, false, node.BufferMaxSize, "Maximum size of a data buffer when ‘Buffer mode’ is applied. Value must be large enough to hold at least one data row (including 8 overhead bytes per row at most).", string.Empty, string.Empty, false, SsisCustomPropertyExpressionType.Notify, context); 
                }

                // Create connection
                sourceComponent.connections.Add(ComponentTranslator.CreateConnection(node.Connection, "MSTeraConnection", "The Teradata runtime connection", sourceComponent, context));

                // Create the default output
                Output sqlOutput = ComponentTranslator.TranslateOutput(node.OutputPath, sourceComponent, context);
                // The main output is marked as using external metadata, and any error or
                // truncation on it fails the component instead of redirecting rows.
                sqlOutput.ExternalMetadataColumns.IsUsed = "True";
                sqlOutput.ErrorRowDisposition = SsisRowDisposition.FailComponent;
                sqlOutput.TruncationRowDisposition = SsisRowDisposition.FailComponent;

                // Create the default error output
                Output errorOutput = ComponentTranslator.TranslateOutput(node.ErrorPath, sourceComponent, context, true);

                // Process the output columns
                ProcessColumns(node, context, sourceComponent, source, sqlOutput, errorOutput);
                // Runs after ProcessColumns, so the error output lists the mapped columns first
                // and the default error columns after them.
                ComponentTranslator.AddDefaultErrorOutputColumns(node, node.ErrorPath, errorOutput, context);

                // Add outputs
                sourceComponent.outputs.Add(sqlOutput);
                // The main output is added before the error output, which fixes their order in the
                // emitted component.
                sourceComponent.outputs.Add(errorOutput);
                ComponentTranslator.ProcessErrorHandling(node.ErrorHandling, sourceComponent, context);
                return sourceComponent;
            }
            finally
            {
                logEvent.LogEnd();
            }
        }

        /// <summary>
        /// Maps DT_DBTIMESTAMP to DT_DBDATE and leaves every other type unchanged. It is applied to
        /// the external columns and to both output column lists, so all three keep the same type.
        /// </summary>
        private static SsisDataType PatchDataType(SsisDataType ssisDataType)
        {
            if (ssisDataType == SsisDataType.DT_DBTIMESTAMP)
            {
                return SsisDataType.DT_DBDATE;
            }

            return ssisDataType;
        }

        /// <summary>
        /// Fills the outputs in two passes. The first creates one external metadata column for each
        /// column the query returns. The second walks the mapped columns and adds a matching column
        /// to both the main output and the error output.
        /// </summary>
        private static void ProcessColumns(AstTeradataSourceNode node, Context context, Component component, ComponentInputConfiguration source, Output output, Output errorOutput)
        {
            // The manager holds the external columns created in the first pass and pairs them with
            // the node's column mappings in the second.
            MappedColumnManager<AstDataflowColumnMappingNode> mappedColumnManager = new MappedColumnManager<AstDataflowColumnMappingNode>(node, output, false, true, node.Columns, context);

            // Column metadata is read from the connection using the resolved SQL, so the result
            // depends on what the query returns when the package is built.
            IEnumerable<ExternalColumnInfo> externalColumns = Utility.GetExternalColumns(component, node.Connection, source.ResolvedSql, null, context, false);
            foreach (ExternalColumnInfo externalColumn in externalColumns)
            {
                // String (DT_STR) columns that report code page 0 get 1252; every other column
                // keeps the code page it reported.
                int codePage = externalColumn.ExternalColumnNode.CodePage;
                if (externalColumn.ExternalColumnNode.CodePage == 0 && externalColumn.SsisDataType == SsisDataType.DT_STR)
                {
                    codePage = 1252;
                }

                mappedColumnManager.CreateExternalColumn(
                    context,
                    externalColumn.ExternalColumnNode.Name,
                    externalColumn.ExternalColumnNode.Precision,
                    externalColumn.ExternalColumnNode.Scale,
                    externalColumn.ExternalColumnNode.Length,
                    PatchDataType(externalColumn.SsisDataType),
                    codePage,
                    true,
                    externalColumn.ColumnTypeSpecification.DoNotEmitOutputColumn,
                    false);
            }

            // Each processed mapping links an external metadata column to the target name for the
            // output column; a mapping can have no column-mapping node.
            foreach (ProcessedMapping<ExternalMetadataColumn, AstDataflowColumnMappingNode> mapping
                in mappedColumnManager.ProcessMappedColumns(mappedColumnManager.ExternalMetadataColumns.Values))
            {
                // With no mapping node there is no sort key, so the position is 0.
                int sortKeyPosition = mapping.Mapping == null ? 0 : mapping.Mapping.SortKeyPosition;

                // A column code page of 0 or less falls back to the node's DefaultCodePage, but
                // DT_STR with exactly 0 is forced to 1252. For example, a DT_WSTR column with code
                // page 0 takes the node's value, while a DT_STR column with 0 gets 1252.
                int codePage = mapping.ExternalMetadataColumn.CodePage <= 0 ? node.DefaultCodePage : mapping.ExternalMetadataColumn.CodePage;
                if (mapping.ExternalMetadataColumn.CodePage == 0 && mapping.ExternalMetadataColumn.SsisDataType == SsisDataType.DT_STR)
                {
                    codePage = 1252;
                }

                // The resolved code page is written back onto the external column, so the external
                // and output columns agree.
                mapping.ExternalMetadataColumn.CodePage = codePage;
                // The main output column uses the mapped target name and refers to its external
                // column. From Sql11 on the reference is RefId; for older targets it is the
                // numeric ID as an invariant-culture string.
                output.outputColumns.Add(
                    ComponentTranslator.CreateOutputColumn(
                        Utility.GetDataflowColumnOverrideNode(node, node.OutputPath, mapping.Target),
                        output,
                        mapping.Target,
                        mapping.ExternalMetadataColumn.Description,
                        mapping.ExternalMetadataColumn.Precision,
                        mapping.ExternalMetadataColumn.Scale,
                        mapping.ExternalMetadataColumn.Length,
                        PatchDataType(mapping.ExternalMetadataColumn.SsisDataType),
                        codePage,
                        sortKeyPosition,
                        0,
                        0,
                        string.Empty,
                        SsisRowDisposition.NotUsed,
                        SsisRowDisposition.NotUsed,
                        context.SsisVersion >= SsisTargetVersion.Sql11 ? mapping.ExternalMetadataColumn.RefId : mapping.ExternalMetadataColumn.ID.ToString(System.Globalization.CultureInfo.InvariantCulture),
                        0,
                        context));

                // The error output column keeps the external column's own name, not the mapped
                // target, and passes "0" as its external column reference.
                errorOutput.outputColumns.Add(
                    ComponentTranslator.CreateOutputColumn(
                        Utility.GetDataflowColumnOverrideNode(node, node.OutputPath, mapping.Target),
                        errorOutput,
                        mapping.ExternalMetadataColumn.Name,
                        mapping.ExternalMetadataColumn.Description,
                        mapping.ExternalMetadataColumn.Precision,
                        mapping.ExternalMetadataColumn.Scale,
                        mapping.ExternalMetadataColumn.Length,
                        PatchDataType(mapping.ExternalMetadataColumn.SsisDataType),
                        codePage,
                        sortKeyPosition,
                        0,
                        0,
                        string.Empty,
                        SsisRowDisposition.NotUsed,
                        SsisRowDisposition.NotUsed,
                        "0",
                        0,
                        context));
            }
        }
    }
}
