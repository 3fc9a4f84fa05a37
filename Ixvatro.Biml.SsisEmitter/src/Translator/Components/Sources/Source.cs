/*
 * Turns Biml source nodes into SSIS dataflow source components for four node kinds: ODBC, custom
 * component, raw file and script. Each translator class has an attributed Translate entry point
 * that checks the node's type and hands it to a typed method. That method brings up a component
 * through ComponentTranslator, then adds its properties, connection, outputs and columns, and
 * finally its error handling, all inside a logging start and end. The ODBC and raw file sources
 * build their output columns through a MappedColumnManager that pairs external metadata columns
 * with the node's column mappings.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Ixvatro.Biml.SsisEmitter.IR;
using Ixvatro.Biml.SsisEmitter.Model;
using Ixvatro.Biml.SsisEmitter.Model.Dataflow;
using Ixvatro.Biml.SsisEmitter.Translator.PlugIns;
using Ixvatro.Flow.FlowFramework;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Flow.FlowFramework.Validation;
using Ixvatro.Languages.Biml;
using Ixvatro.Languages.Biml.Connection;
using Ixvatro.Languages.Biml.Platform;
using Ixvatro.Languages.Biml.Script;
using Ixvatro.Languages.Biml.Task;
using Ixvatro.Languages.Biml.Transformation;
using Ixvatro.Utility;
using Ixvatro.Utility.DataType;
using Ixvatro.Utility.Extensions;
using Ixvatro.Utility.IO;
using Ixvatro.Utility.Logging;

namespace Ixvatro.Biml.SsisEmitter.Translator.Components.Sources
{
    /// <summary>
    /// Builds an ODBC source component whose columns come from the metadata that the query returns
    /// through the node's connection.
    /// </summary>
    internal static class OdbcSourceTranslator
    {
        #region Emitter

        /// <summary>
        /// The attribute ties this entry point to ODBC source nodes; any other node type falls
        /// through to a null result.
        /// </summary>
        [AstToSsisTranslator(typeof (AstOdbcSourceNode))]
        public static Ixvatro.Biml.SsisEmitter.Model.AstNode Translate(Ixvatro.Languages.Biml.AstNode node,
            IFrameworkItem parentItem, Context context)
        {
            if (node is AstOdbcSourceNode sourceNode)
            {
                return TranslateOdbcSourceComponent(sourceNode, parentItem, context);
            }
            return null;
        }

        #endregion

        /// <summary>
        /// Sets up the component in a fixed order: properties, then connection, then the regular
        /// and error outputs and their columns, then error handling. The log event opened at the
        /// start is closed in the finally block on both the success and the exception paths.
        /// </summary>
        public static Component TranslateOdbcSourceComponent(AstOdbcSourceNode node, IFrameworkItem parentItem,
            Context context)
        {
            LogEvent logEvent = null;
            try
            {
                logEvent = LoggingManager.TryDefaultLogStart(false, "Emit SSIS Component",
                    new[] {nameof(AstOdbcSourceNode), node.ScopedName});

                Component dataflowComponent = ComponentTranslator.CreateComponent(
                    parentItem, node, "OdbcSource", context);

                // The resolved source supplies the table name, SQL command, access mode and
                // resolved SQL that the later steps read.
                ComponentInputConfiguration source =
                    TaskResourceTranslator.ToComponentSource(context, node.Query, dataflowComponent);

                // A DefaultCodePage of 0 means unset, so Encoding.Default's code page is used in
                // its place; any nonzero value passes through unchanged.
                int defaultCodePage = node.DefaultCodePage == 0 ? Encoding.Default.CodePage : node.DefaultCodePage;
                // These three enum-to-integer choices are two-way: UseBatch true gives 1 and false
                // gives 0, and each Bind value is 0 only for its named option (ToDecimal,
                // ToCommon), with every other value giving 1.
                int fetchMethod = node.UseBatch ? 1 : 0;
                var bindNumericAs = node.BindNumericAs == OdbcNumericMapping.ToDecimal ? 0 : 1;
                var bindCharsAs = node.BindCharColumnAs == OdbcCharColumnMapping.ToCommon ? 0 : 1;

                // Square brackets in the rowset name become double quotes, so "[dbo].[Sales]" is
                // written as "\"dbo\".\"Sales\"".
                ComponentTranslator.AddPropertyNode(dataflowComponent, "TableName", TypeCode.String, false,
                    source.OpenRowset.Replace("[", "\"").Replace("]", "\""),
                    "The name of the table to be fetched.", string.Empty, string.Empty, false,
                    SsisCustomPropertyExpressionType.Notify, context);

                ComponentTranslator.AddPropertyNode(dataflowComponent, "SqlCommand", TypeCode.String, false,
                        source.SqlCommand, "The SQL command to be executed.", string.Empty, string.Empty, false,
                        SsisCustomPropertyExpressionType.Notify, context);

                ComponentTranslator.AddPropertyNode(dataflowComponent, "BatchSize", TypeCode.Int32, false, node.BatchSize,
                    "Specify the number of rows fetched per batch.", string.Empty, string.Empty, false,
                    SsisCustomPropertyExpressionType.Notify, context);

                ComponentTranslator.AddPropertyNode(dataflowComponent, "LobChunkSize", TypeCode.Int32, false,
                    node.LobChunkSize, "Determines the chunk size allocation for LOB columns", string.Empty,
                    string.Empty, false, SsisCustomPropertyExpressionType.Notify, context);

                ComponentTranslator.AddPropertyNode(dataflowComponent, "ExposeCharColumnsAsUnicode", TypeCode.Boolean, false,
                    node.ExposeCharColumnsAsUnicode, "Determines how the component exposes CHAR columns. If False, CHAR " +
                                                     "columns are exposed as (multi-)byte strings (DT_STR), if True, CHAR " +
                                                     "columns are exposed as wide strings (DT_WSTR)", string.Empty,
                    string.Empty, false, SsisCustomPropertyExpressionType.Notify, context);

                ComponentTranslator.AddPropertyNode(dataflowComponent, "StatementTimeout", TypeCode.Int32, false,
                    node.CommandTimeout,
                    "The number of seconds to wait for an SQL statement to execute before returning to the application.",
                    string.Empty, string.Empty, false, SsisCustomPropertyExpressionType.Notify, context);

                ComponentTranslator.AddPropertyNode(dataflowComponent, "DefaultCodePage", TypeCode.Int32, false,
                    defaultCodePage,
                    "The code page to use when code page information is unavailable from the data source.",
                    string.Empty, string.Empty, false, SsisCustomPropertyExpressionType.Notify, context);

                // AccessMode is the only ODBC property passed
                // SsisCustomPropertyExpressionType.None; all the others here use Notify.
                ComponentTranslator.AddPropertyNode(dataflowComponent, "AccessMode", TypeCode.Int32, false,
                    source.OdbcAccessMode, "The mode used to access the database.",
                    "AccessMode", string.Empty, false, SsisCustomPropertyExpressionType.None, context);

                ComponentTranslator.AddPropertyNode(dataflowComponent, "FetchMethod", TypeCode.Int32, false,
                    fetchMethod, "The method used for fetching data.", "FetchMethod", string.Empty, false,
                    SsisCustomPropertyExpressionType.Notify, context);

                ComponentTranslator.AddPropertyNode(dataflowComponent, "BindNumericAs", TypeCode.Int32, false,
                    bindNumericAs, "The ODBC C data type for binding numeric data.", "BindNumericAs", string.Empty,
                    false, SsisCustomPropertyExpressionType.Notify, context);

                ComponentTranslator.AddPropertyNode(dataflowComponent, "BindCharColumnsAs", TypeCode.Int32, false, 
                    bindCharsAs, "Determines how the component would bind columns of (multi)-byte string types " +
                                 "(i.e., SQL_CHAR, SQL_VARCHAR, SQL_LONGVARCHAR). The options are: Unicode (SQL_C_WCHAR) " +
                                 "and ANSI (SQL_C_CHAR).", "BindCharColumnsAs", string.Empty, false,
                    SsisCustomPropertyExpressionType.Notify, context);

                // The node's single ODBC connection is registered under the fixed name
                // "ODBCConnection".
                dataflowComponent.connections.Add(ComponentTranslator.CreateConnection(
                    node.Connection, "ODBCConnection", "The ODBC runtime connection", dataflowComponent, context));

                // External metadata is marked in use on the regular output, and errors and
                // truncations there fail the component.
                Output output = ComponentTranslator.TranslateOutput(node.OutputPath, dataflowComponent, context);
                output.ExternalMetadataColumns.IsUsed = "True";
                output.ErrorRowDisposition = SsisRowDisposition.FailComponent;
                output.TruncationRowDisposition = SsisRowDisposition.FailComponent;
                // The trailing true passed to TranslateOutput marks this second output as the
                // error output built from node.ErrorPath.
                Output errorOutput = ComponentTranslator.TranslateOutput(node.ErrorPath, dataflowComponent, context, true);

                // Mapped columns are added to both outputs before the default error columns, so in
                // the error output they come first. Both outputs are attached to the component
                // only after they are filled, regular output first.
                ProcessColumns(node, context, dataflowComponent, source, output, errorOutput);
                ComponentTranslator.AddDefaultErrorOutputColumns(node, node.ErrorPath, errorOutput, context);

                dataflowComponent.outputs.Add(output);
                dataflowComponent.outputs.Add(errorOutput);

                ComponentTranslator.ProcessErrorHandling(node.ErrorHandling, dataflowComponent, context);

                return dataflowComponent;
            }
            finally
            {
                logEvent.LogEnd();
            }
        }

        /// <summary>
        /// Only DT_STR and DT_TEXT carry a code page; every other SSIS type is given 0.
        /// </summary>
        private static bool SupportsCodePage(SsisDataType ssisDataType)
        {
            return ssisDataType == SsisDataType.DT_STR || ssisDataType == SsisDataType.DT_TEXT;
        }

        /// <summary>
        /// Builds one regular output column and one error output column for each external column.
        /// The external columns come from querying the connection with the resolved SQL.
        /// </summary>
        private static void ProcessColumns(AstOdbcSourceNode node, Context context, Component dataflowComponent,
            ComponentInputConfiguration source, Output output, Output errorOutput)
        {
            var mappingManager = new MappedColumnManager<AstDataflowColumnMappingNode>(node, output,
                false, true, node.Columns, context);

            mappingManager.CreateExternalColumns(context, Utility.GetExternalColumns(dataflowComponent, node.Connection,
                source.ResolvedSql, null, context, false));

            foreach (ProcessedMapping<ExternalMetadataColumn, AstDataflowColumnMappingNode> outputMapping in
                mappingManager.ProcessMappedColumns(mappingManager.ExternalMetadataColumns.Values))
            {
                // A column with no explicit mapping gets sort key position 0.
                int sortKeyPosition = outputMapping.Mapping?.SortKeyPosition ?? 0;

                int codePage = 0;

                // For example, a DT_STR column reported with code page 0 under a node
                // DefaultCodePage of 1252 gets 1252, while a DT_WSTR column reported as 1252 gets
                // 0.
                if (SupportsCodePage(outputMapping.ExternalMetadataColumn.SsisDataType))
                {
                    // A string column whose reported code page is zero or negative takes
                    // node.DefaultCodePage, or the machine's ANSI code page when that is 0.
                    codePage = outputMapping.ExternalMetadataColumn.CodePage <= 0 ?
                        (node.DefaultCodePage == 0 ? Encoding.Default.CodePage : node.DefaultCodePage) : outputMapping.ExternalMetadataColumn.CodePage;

                    // The chosen code page is also written back onto the external column, so the
                    // external metadata agrees with the output column built below.
                    outputMapping.ExternalMetadataColumn.CodePage = codePage;
                }
                else
                {
                    outputMapping.ExternalMetadataColumn.CodePage = 0;
                }

                // The regular column takes the mapping's target name. From SQL2012 on it is given
                // the external column's RefId; for earlier versions it is given the numeric ID as
                // an invariant-culture string.
                output.outputColumns.Add(ComponentTranslator.CreateOutputColumn(
                    Utility.GetDataflowColumnOverrideNode(node, node.OutputPath, outputMapping.Target), output,
                    outputMapping.Target, outputMapping.ExternalMetadataColumn.Description,
                    outputMapping.ExternalMetadataColumn.Precision, outputMapping.ExternalMetadataColumn.Scale,
                    outputMapping.ExternalMetadataColumn.Length, outputMapping.ExternalMetadataColumn.SsisDataType, 
                    codePage, sortKeyPosition, 0, 0, string.Empty, SsisRowDisposition.NotUsed, 
                    SsisRowDisposition.NotUsed, context.SsisVersion >= SsisVersion.SQL2012 ? 
                        outputMapping.ExternalMetadataColumn.RefId : outputMapping.ExternalMetadataColumn.ID.ToString(CultureInfo.InvariantCulture), 0,
                    context));

                // The error column keeps the external column's own name rather than the mapped
                // target, and it passes "0" where the regular column passes the RefId or ID.
                errorOutput.outputColumns.Add(ComponentTranslator.CreateOutputColumn(
                    Utility.GetDataflowColumnOverrideNode(node, node.ErrorPath, outputMapping.ExternalMetadataColumn.Name),
                    errorOutput, outputMapping.ExternalMetadataColumn.Name,
                    outputMapping.ExternalMetadataColumn.Description,
                    outputMapping.ExternalMetadataColumn.Precision, outputMapping.ExternalMetadataColumn.Scale,
                    outputMapping.ExternalMetadataColumn.Length, outputMapping.ExternalMetadataColumn.SsisDataType, codePage,
                    sortKeyPosition, 0, 0, string.Empty, SsisRowDisposition.NotUsed, SsisRowDisposition.NotUsed,
                    "0", 0, context));
            }
        }
    }

    /// <summary>
    /// Emits a user-defined source component whose properties, connections and outputs come
    /// straight from the node's declarations.
    /// </summary>
    internal static class CustomComponentSourceTranslator
    {
        #region Emitter

        [AstToSsisTranslator(typeof (AstCustomComponentSourceNode))]
        public static Ixvatro.Biml.SsisEmitter.Model.AstNode Translate(Ixvatro.Languages.Biml.AstNode node,
            IFrameworkItem parentItem, Context context)
        {
            if (node is AstCustomComponentSourceNode sourceNode)
            {
                return Translate(sourceNode, parentItem, context);
            }
            return null;
        }

        #endregion

        /// <summary>
        /// The component is created with the node's version, contact info, locale and disposition
        /// setting. Custom properties are processed before the fixed UserComponentTypeName
        /// property, then connections, outputs and error handling follow.
        /// </summary>
        public static Component Translate(AstCustomComponentSourceNode node, IFrameworkItem parentItem, Context context)
        {
            LogEvent logEvent = null;
            try
            {
                logEvent = LoggingManager.TryDefaultLogStart(false, "Emit SSIS Component",
                    new[] {nameof(AstCustomComponentSourceNode), node.ScopedName});

                Component dataflowComponent = ComponentTranslator.CreateComponent(parentItem, node,
                    "CustomComponentId", node.Version, node.ContactInfo, LanguageTranslator.ToEmitterModel(node.LocaleId),
                    node.UsesDispositions, context);

                CustomComponentTranslator.ProcessProperties(node.CustomProperties, context, dataflowComponent, null);

                ComponentTranslator.AddPropertyNode(dataflowComponent, "UserComponentTypeName", TypeCode.String, false,
                    node.ComponentTypeName, string.Empty, string.Empty, string.Empty, false,
                    SsisCustomPropertyExpressionType.None, context);

                CustomComponentTranslator.ProcessConnections(node.Connections, context, dataflowComponent);

                // An empty dictionary is handed to output processing, so no entries are supplied
                // through it from this source.
                CustomComponentTranslator.ProcessOutputs(node, node.OutputPaths, context, dataflowComponent,
                    new Dictionary<string, string>());

                ComponentTranslator.ProcessErrorHandling(node.ErrorHandling, dataflowComponent, context);

                return dataflowComponent;
            }
            finally
            {
                logEvent.LogEnd();
            }
        }
    }

    /// <summary>
    /// Emits a raw file source whose columns come from the node's raw file format rather than from
    /// querying a data source.
    /// </summary>
    internal static class RawFileSourceTranslator
    {
        #region Emitter

        [AstToSsisTranslator(typeof (AstRawFileSourceNode))]
        public static Ixvatro.Biml.SsisEmitter.Model.AstNode Translate(Ixvatro.Languages.Biml.AstNode node,
            IFrameworkItem parentItem, Context context)
        {
            if (node is AstRawFileSourceNode sourceNode)
            {
                return Translate(sourceNode, parentItem, context);
            }
            return null;
        }

        #endregion

        /// <summary>
        /// The file location is either a literal name or a variable name, and the access mode
        /// records which of the two is in use.
        /// </summary>
        public static Component Translate(AstRawFileSourceNode node, IFrameworkItem parentItem, Context context)
        {
            LogEvent logEvent = null;
            try
            {
                logEvent = LoggingManager.TryDefaultLogStart(false, "Emit SSIS Component",
                    new[] {nameof(AstRawFileSourceNode), node.ScopedName});

                Component dataflowComponent = ComponentTranslator.CreateComponent(
                    parentItem, node, "RawFileSource", false, context);

                ComponentInputConfiguration source = TaskResourceTranslator.ToComponentSource(context, node.Source,
                    dataflowComponent);

                // AccessMode is 1 only when a variable name is present; for example a source
                // variable "User::Path" yields AccessMode 1, FileName null and FileNameVariable
                // "User::Path". A null or whitespace variable yields AccessMode 0 and FileName set
                // from the resolved source.
                int accessMode = source.SqlCommandFromVariable.IsNullOrWhiteSpace() ? 0 : 1;

                string fileName = accessMode == 0 ? source.ResolvedSql : null;

                string fileNameVariable = accessMode == 1 ? source.SqlCommandFromVariable : null;

                ComponentTranslator.AddPropertyNode(dataflowComponent, "AccessMode", TypeCode.Int32,
                    false, accessMode, "Specifies the mode used to access the file.", "AccessMode", string.Empty,
                    false, SsisCustomPropertyExpressionType.None, context);

                // From SQL2014 on, the FileName property's editor is given by its bare type name.
                // Older targets get the assembly-qualified name instead.
                if (context.SsisVersion >= SsisVersion.SQL2014)
                {
                    ComponentTranslator.AddPropertyNode(dataflowComponent, "FileName", TypeCode.String,
                        false, fileName, "Output file name", string.Empty,
                        "Microsoft.DataTransformationServices.Controls.NonValidatingFileNameEditor", false,
                        SsisCustomPropertyExpressionType.None, context);
                }
                else
                {
                    string version = context.SsisVersion >= SsisVersion.SQL2012 ? "11.0.0.0" : "10.0.0.0";
                    ComponentTranslator.AddPropertyNode(dataflowComponent, "FileName", TypeCode.String,
                        false, fileName, "Output file name", string.Empty,
                        "Microsoft.DataTransformationServices.Controls.NonValidatingFileNameEditor, " +
                        "Microsoft.DataTransformationServices.Controls, Version=" + version + 
                        ", Culture=neutral, PublicKeyToken=89845dcd8080cc91", false,
                        SsisCustomPropertyExpressionType.None, context);
                }

                ComponentTranslator.AddPropertyNode(dataflowComponent, "FileNameVariable", TypeCode.String,
                    false, fileNameVariable, "Name of the variable that contains the file name", string.Empty,
                    string.Empty, false, SsisCustomPropertyExpressionType.None, context);

                Output output = ComponentTranslator.TranslateOutput(node.OutputPath, dataflowComponent, context);
                // The output gets a fresh ExternalMetadataColumns collection marked in use, and it
                // is attached to the component before its columns are added. No error output is
                // created for this source.
                output.ExternalMetadataColumns = new ExternalMetadataColumns(output, context) {IsUsed = "True"};
                dataflowComponent.outputs.Add(output);
                ProcessOutputs(node, context, output);

                ComponentTranslator.ProcessErrorHandling(node.ErrorHandling, dataflowComponent, context);

                return dataflowComponent;
            }
            finally
            {
                logEvent.LogEnd();
            }
        }

        /// <summary>
        /// Pairs each raw file format column with any mapping and adds one output column per pair.
        /// Code pages are copied from the external column with no defaulting, unlike the ODBC path.
        /// </summary>
        private static void ProcessOutputs(AstRawFileSourceNode node, Context context, Output output)
        {
            var mappingManager = new MappedColumnManager<AstDataflowColumnMappingNode>(node, output,
                false, true, node.Columns, context);

            // External columns are created from the format's columns first, so
            // ProcessMappedColumns can then pair the same columns with their mappings.
            mappingManager.CreateExternalColumns(context, node.RawFileFormat.Columns.ToArray());

            foreach (ProcessedMapping<AstCacheColumnNode, AstDataflowColumnMappingNode> outputMapping in
                mappingManager.ProcessMappedColumns(node.RawFileFormat.Columns))
            {
                int sortKeyPosition = outputMapping.Mapping?.SortKeyPosition ?? 0;

                ExternalMetadataColumn externalMetadataColumn = outputMapping.ExternalMetadataColumn;

                output.outputColumns.Add(ComponentTranslator.CreateOutputColumn(
                    Utility.GetDataflowColumnOverrideNode(node, node.OutputPath, outputMapping.Target), output,
                    outputMapping.Target, externalMetadataColumn.Description, externalMetadataColumn.Precision,
                    externalMetadataColumn.Scale, externalMetadataColumn.Length, externalMetadataColumn.SsisDataType,
                    externalMetadataColumn.CodePage, sortKeyPosition, 0, 0, string.Empty, SsisRowDisposition.NotUsed,
                    SsisRowDisposition.NotUsed, context.SsisVersion >= SsisVersion.SQL2012
                        ? externalMetadataColumn.RefId
                        : externalMetadataColumn.ID.ToString(CultureInfo.InvariantCulture), 0, context));
            }
        }
    }

    /// <summary>
    /// Emits a script component used as a dataflow source, built from the node's materialized
    /// script project.
    /// </summary>
    internal static class ScriptSourceTranslator
    {
        #region Emitter

        [AstToSsisTranslator(typeof (AstScriptComponentSourceNode))]
        public static Ixvatro.Biml.SsisEmitter.Model.AstNode Translate(Ixvatro.Languages.Biml.AstNode node,
            IFrameworkItem parentItem, Context context)
        {
            if (node is AstScriptComponentSourceNode sourceNode)
            {
                // SQL2005 targets are rejected. The error is reported to the validation reporter
                // before throwing, and AlreadyReportedValidationException signals that no further
                // report is needed.
                if (context.SsisVersion == SsisVersion.SQL2005)
                {
                    context.RunnableContext.ValidationReporter.Report(node, Severity.Error,
                        "Node {0}: Script Components are not presently supported for SSIS 2005 targets.",
                        sourceNode.Name);
                    throw new AlreadyReportedValidationException();
                }

                return Translate(sourceNode, parentItem, context);
            }
            return null;
        }

        #endregion

        /// <summary>
        /// Connections, output buffers and script properties are all taken from the same
        /// materialized script project, in that order, before error handling is applied.
        /// </summary>
        public static Component Translate(AstScriptComponentSourceNode node, IFrameworkItem parentItem, Context context)
        {
            LogEvent logEvent = null;
            try
            {
                logEvent = LoggingManager.TryDefaultLogStart(false, "Emit SSIS Component",
                    new[] {nameof(AstScriptComponentSourceNode), node.ScopedName});

                Component dataflowComponent = ComponentTranslator.CreateComponent(parentItem, node,
                    "ScriptComponent", context);

                // Dispositions are switched off on this component after CreateComponent returns.
                dataflowComponent.UsesDispositions = false;

                AstComponentScriptProjectNode scriptProject = node.MaterializedScriptProject;

                ScriptComponentUtility.ProcessScriptConnections(scriptProject, dataflowComponent, context);

                // Null is passed as the fourth argument, so nothing is supplied there for this
                // source's output buffers.
                ScriptComponentUtility.ProcessScriptOutputBuffers(node, scriptProject, dataflowComponent,
                    null, context);

                ScriptComponentUtility.ProcessScriptProperties(node, node.ProjectCoreName, scriptProject,
                    dataflowComponent, context);

                ComponentTranslator.ProcessErrorHandling(node.ErrorHandling, dataflowComponent, context);

                return dataflowComponent;
            }
            finally
            {
                logEvent.LogEnd();
            }
        }
    }
}
