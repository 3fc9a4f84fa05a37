/*
 * Translates a Biml DQS Cleansing node into an SSIS data flow component and resolves the knowledge
 * base and domain names it references into the numeric IDs stored in the emitted properties.
 * Translate builds the component, its connection, input, main output and optional error output,
 * then walks every upstream column available to the input, creating pass-through and cleansing
 * output columns and a linked input column for each. Knowledge base and domain IDs come from SQL
 * queries against the DQS server named by the node's connection. Results are kept in two static
 * caches keyed by rendered connection string, so each server is queried once per process and each
 * knowledge base's domains are loaded once.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Linq;
using Ixvatro.Biml.SsisEmitter.IR;
using Ixvatro.Biml.SsisEmitter.Model;
using Ixvatro.Biml.SsisEmitter.Model.ControlFlow;
using Ixvatro.Biml.SsisEmitter.Model.Dataflow;
using Ixvatro.Biml.SsisEmitter.Translator.PlugIns;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Languages.Biml;
using Ixvatro.Languages.Biml.Connection;
using Ixvatro.Languages.Biml.Task;
using Ixvatro.Languages.Biml.Transformation;
using Ixvatro.Utility.DataType;
using Ixvatro.Utility.Logging;

namespace Ixvatro.Biml.SsisEmitter.Translator.Components.Transforms
{
    internal static class DqsCleansingTranslator
    {
        /// <summary>
        /// Knowledge base name to ID, per rendered connection string; only rows with TYPE 1 are
        /// loaded.
        /// </summary>
        private static Dictionary<string, Dictionary<string, long>> _knowledgeBases;
        /// <summary>
        /// Domain name to ID, per connection string and then per knowledge base ID; filled by
        /// LoadDomains.
        /// </summary>
        private static Dictionary<string, Dictionary<long, Dictionary<string, long>>> _knowledgeBaseDomains;

        [AstToSsisTranslator(typeof(AstDqsCleansingNode))]
        public static Ixvatro.Biml.SsisEmitter.Model.AstNode Translate(Ixvatro.Languages.Biml.AstNode node, IFrameworkItem parentItem, Context context)
        {
            // Entry point found through the AstToSsisTranslator attribute; any other node type
            // yields null.
            return node is AstDqsCleansingNode astNode ? Translate(astNode, parentItem, context) : null;
        }

        public static Component Translate(AstDqsCleansingNode node, IFrameworkItem parentItem, Context context)
        {
            LogEvent log = null;
            try
            {
                // The log event started here is closed in the finally block, so it also ends when
                // translation throws.
                log = LoggingManager.TryDefaultLogStart(false, "Emit SSIS Component", nameof(AstDqsCleansingNode), node.ScopedName);
                var dqs = ComponentTranslator.CreateComponent(parentItem, node, "DqsCleansing", true, context);
                dqs.UsesDispositions = true;
                // A node with no ErrorHandling gets an error output by default; an explicit
                // disposition other than RedirectRow suppresses it.
                bool hasErrorOutput = node.ErrorHandling == null || node.ErrorHandling.ErrorRowDisposition == ErrorRowDisposition.RedirectRow;

                var package = node.FirstThisOrParent<AstPackageNode>();
                var executable = parentItem.FirstThisOrParent<Executable>();
                var connectionString = node.Connection.RenderedConnectionString;

                // An unknown knowledge base name aborts translation with an exception, because
                // every later domain lookup needs this ID.
                long knowledgeBaseId = GetKnowledgeBaseId(connectionString, node.KnowledgeBase);
                if (knowledgeBaseId == -1)
                {
                    throw new Exception();
                }

                // Despite its name, this property stores the numeric knowledge base ID resolved
                // above, not the name.
                ComponentTranslator.AddPropertyNode(dqs, "KnowledgebaseName", System.TypeCode.Int64, false, knowledgeBaseId, string.Empty, "NOTBROWSABLE", string.Empty, false, SsisCustomPropertyExpressionType.None, context);
                ComponentTranslator.AddPropertyNode(dqs, "UserComponentTypeName", System.TypeCode.String, false, context.VersionResource.GetString("DqsCleansingTypeName"), string.Empty, string.Empty, string.Empty, false, SsisCustomPropertyExpressionType.None, context);
                ComponentTranslator.AddPropertyNode(dqs, "PackageName", System.TypeCode.String, false, package.Name, string.Empty, string.Empty, string.Empty, false, SsisCustomPropertyExpressionType.None, context);
                ComponentTranslator.AddPropertyNode(dqs, "TaskId", System.TypeCode.String, false, executable.DtsxId, string.Empty, string.Empty, string.Empty, false, SsisCustomPropertyExpressionType.None, context);
                ComponentTranslator.AddPropertyNode(dqs, "EncryptConnection", System.TypeCode.Boolean, false, node.EncryptConnection, string.Empty, string.Empty, string.Empty, false, SsisCustomPropertyExpressionType.None, context);
                ComponentTranslator.AddPropertyNode(dqs, "StandardizeOutput", System.TypeCode.Boolean, false, node.StandardizeOutput, string.Empty, string.Empty, string.Empty, false, SsisCustomPropertyExpressionType.None, context);
                ComponentTranslator.AddPropertyNode(dqs, "ConfidenceOutputColumnExists", System.TypeCode.Boolean, false, node.EnableConfidenceColumn, string.Empty, string.Empty, string.Empty, false, SsisCustomPropertyExpressionType.None, context);
                ComponentTranslator.AddPropertyNode(dqs, "ReasonOutputColumnExists", System.TypeCode.Boolean, false, node.EnableReasonColumn, string.Empty, string.Empty, string.Empty, false, SsisCustomPropertyExpressionType.None, context);
                ComponentTranslator.AddPropertyNode(dqs, "AppendedDataOutputColumnExists", System.TypeCode.Boolean, false, node.EnableAppendedDataColumn, string.Empty, string.Empty, string.Empty, false, SsisCustomPropertyExpressionType.None, context);
                dqs.connections.Add(ComponentTranslator.CreateConnection(node.Connection, "DQS", string.Empty, dqs, context));

                var input = ComponentTranslator.TranslateInput(node.InputPath, dqs, string.Empty, context);
                input.HasSideEffects = true;
                // The input's error disposition is set to RedirectRow here regardless of the
                // node's ErrorHandling.
                input.ErrorRowDisposition = SsisRowDisposition.RedirectRow;
                dqs.inputs.Add(input);

                var output = ComponentTranslator.TranslateOutput(node.OutputPath, dqs, context);
                dqs.outputs.Add(output);

                Output errorOutput = null;
                if (hasErrorOutput)
                {
                    errorOutput = ComponentTranslator.TranslateOutput(node.ErrorPath, dqs, context, true);
                    dqs.outputs.Add(errorOutput);
                }

                // Each upstream column reaching the input is visited once, whether or not the node
                // maps it to a domain.
                foreach (OutputColumn availableOutputColumn in context.DataflowManager.GetAvailableOutputColumns(input))
                {
                    // If several mappings share a column name, the first wins; null means the
                    // column is passed through without cleansing.
                    var selectedColumn = node.Columns.FirstOrDefault(i => i.ColumnName == availableOutputColumn.Name);

                    OutputColumn outputColumn = null;
                    OutputColumn statusColumn = null;
                    OutputColumn confidenceColumn = null;
                    OutputColumn reasonColumn = null;
                    // For a mapped column with confidence and reason enabled, five output columns
                    // are added (source copy, corrected, status, confidence, reason); an unmapped
                    // column adds one.
                    var predecessorOutputColumn = ProcessOutputColumn(node, context, selectedColumn, output, availableOutputColumn, out outputColumn, out statusColumn, out confidenceColumn, out reasonColumn);

                    OutputColumn redirectOutputColumn = null;
                    if (hasErrorOutput)
                    {
                        // The error output receives a copy of every upstream column under its
                        // original name.
                        redirectOutputColumn = ProcessErrorOutputColumn(context, errorOutput, availableOutputColumn);
                    }

                    // The upstream column becomes the input column's source, and the pass-through
                    // copy just created is passed as the column that SourceOutputLineageId points
                    // to.
                    ProcessInputColumn(node, connectionString, knowledgeBaseId, context, input, availableOutputColumn, predecessorOutputColumn, redirectOutputColumn, selectedColumn, outputColumn, statusColumn, confidenceColumn, reasonColumn);
                }

                // The record-level status column is added after the loop, so it follows all
                // per-column output columns.
                var statusOutputColumn = CreateOutputColumn(context, "Record Status", output, node, SsisDataType.DT_WSTR, length: 100);
                output.outputColumns.Add(statusOutputColumn);

                if (node.EnableAppendedDataColumn)
                {
                    var appendedDataOutputColumn = CreateOutputColumn(context, "Appended Data", output, node, SsisDataType.DT_WSTR, length: 4000);
                    output.outputColumns.Add(appendedDataOutputColumn);
                    // The RefId of each appended data column is recorded as a component property
                    // so the two can be linked by lineage.
                    ComponentTranslator.AddPropertyNode(dqs, "AppendedDataOutputLineageId", System.TypeCode.Int32, false, appendedDataOutputColumn.RefId, string.Empty, string.Empty, string.Empty, true, SsisCustomPropertyExpressionType.None, context);

                    var appendedDataSchemaOutputColumn = CreateOutputColumn(context, "Appended Data Schema", output, node, SsisDataType.DT_WSTR, length: 4000);
                    output.outputColumns.Add(appendedDataSchemaOutputColumn);
                    ComponentTranslator.AddPropertyNode(dqs, "AppendedDataSchemaOutputLineageId", System.TypeCode.Int32, false, appendedDataSchemaOutputColumn.RefId, string.Empty, string.Empty, string.Empty, true, SsisCustomPropertyExpressionType.None, context);
                }

                if (hasErrorOutput)
                {
                    // Default error columns are added after the copied upstream columns, keeping
                    // them at the end of the error output.
                    ComponentTranslator.AddDefaultErrorOutputColumns(node, node.ErrorPath, errorOutput, context);
                }

                ComponentTranslator.ProcessErrorHandling(node.ErrorHandling, dqs, context);
                return dqs;
            }
            finally
            {
                log.LogEnd();
            }
        }

        /// <summary>
        /// Creates the read-only input column for one upstream column and links it by RefId to the
        /// output columns built for it. Only mapped columns get domain and cleansing properties;
        /// unmapped ones only carry source and error lineage.
        /// </summary>
        private static void ProcessInputColumn(AstDqsCleansingNode node, string connectionString, long knowledgeBaseId, Context context, Input input, OutputColumn predecessorOutputColumn, OutputColumn sourceOutputColumn, OutputColumn errorOutputColumn, AstDqsCleansingColumnMappingNode selectedColumn, OutputColumn outputColumn, OutputColumn statusColumn, OutputColumn confidenceOutputColumn, OutputColumn reasonOutputColumn)
        {
            var inputColumn = ComponentTranslator.CreateReadOnlyInputColumn(input, predecessorOutputColumn, context);
            ComponentTranslator.AddPropertyNode(inputColumn, "SourceOutputLineageId", System.TypeCode.Int32, sourceOutputColumn.RefId, string.Empty, true, SsisCustomPropertyExpressionType.None, context);

            if (errorOutputColumn != null)
            {
                // The property name is spelled as it stands; it is set only when an error output
                // exists.
                ComponentTranslator.AddPropertyNode(inputColumn, "ErrorOutputLinageId", System.TypeCode.Int32, errorOutputColumn.RefId, string.Empty, true, SsisCustomPropertyExpressionType.None, context);
            }   

            if (selectedColumn != null)
            {
                // Domain lookup reuses the knowledge base ID resolved in Translate; an unknown
                // domain name aborts translation.
                long domainId = GetDomainId(connectionString, knowledgeBaseId, selectedColumn.Domain);
                if (domainId == -1)
                {
                    throw new Exception();
                }

                ComponentTranslator.AddPropertyNode(inputColumn, "DomainName", System.TypeCode.String, selectedColumn.Domain, string.Empty, false, SsisCustomPropertyExpressionType.None, context);
                // The ID is formatted with the invariant culture so the text carries no
                // culture-specific characters.
                ComponentTranslator.AddPropertyNode(inputColumn, "DomainId", System.TypeCode.Int64, domainId.ToString(System.Globalization.CultureInfo.InvariantCulture), string.Empty, false, SsisCustomPropertyExpressionType.None, context);
                ComponentTranslator.AddPropertyNode(inputColumn, "CorrectedOutputIsString", System.TypeCode.Boolean, false, string.Empty, false, SsisCustomPropertyExpressionType.None, context);
                ComponentTranslator.AddPropertyNode(inputColumn, "StatusOutputLineageId", System.TypeCode.Int32, statusColumn.RefId, string.Empty, true, SsisCustomPropertyExpressionType.None, context);
                ComponentTranslator.AddPropertyNode(inputColumn, "CorrectedOutputLineageId", System.TypeCode.Int32, outputColumn.RefId, string.Empty, true, SsisCustomPropertyExpressionType.None, context);

                // confidenceOutputColumn and reasonOutputColumn are non-null only under the same
                // flags that ProcessOutputColumn checks, so these guards keep RefId from being
                // read on null.
                if (node.EnableConfidenceColumn)
                {
                    ComponentTranslator.AddPropertyNode(inputColumn, "ConfidenceOutputLineageId", System.TypeCode.Int32, confidenceOutputColumn.RefId, string.Empty, true, SsisCustomPropertyExpressionType.None, context);
                }

                if (node.EnableReasonColumn)
                {
                    ComponentTranslator.AddPropertyNode(inputColumn, "ReasonOutputLineageId", System.TypeCode.Int32, reasonOutputColumn.RefId, string.Empty, true, SsisCustomPropertyExpressionType.None, context);
                }
            }

            input.inputColumns.Add(inputColumn);
        }

        /// <summary>
        /// Adds to the output the columns derived from one upstream column and returns the
        /// pass-through copy; the cleansing columns come back through the out parameters, which
        /// stay null for unmapped columns.
        /// </summary>
        private static OutputColumn ProcessOutputColumn(AstDqsCleansingNode node, Context context, AstDqsCleansingColumnMappingNode selectedColumn, Output output, OutputColumn availableOutputColumn, out OutputColumn outputColumn, out OutputColumn statusColumn, out OutputColumn confidenceColumn, out OutputColumn reasonColumn)
        {
            // Out parameters are cleared first because the unmapped branch never assigns them.
            outputColumn = null;
            statusColumn = null;
            confidenceColumn = null;
            reasonColumn = null;

            OutputColumn predecessorOutColumn;
            if (selectedColumn != null)
            {
                // The pass-through copy is named by the mapping's SourceAlias rather than the
                // upstream name.
                predecessorOutColumn = ComponentTranslator.CreateOutputColumnFromExisting(output, selectedColumn.SourceAlias, availableOutputColumn, context);
                output.outputColumns.Add(predecessorOutColumn);

                // The corrected column copies the upstream column's type, so cleansed values keep
                // the input's data type.
                outputColumn = ComponentTranslator.CreateOutputColumnFromExisting(output, selectedColumn.RenderedOutputAlias, availableOutputColumn, context);
                output.outputColumns.Add(outputColumn);

                statusColumn = CreateOutputColumn(context, selectedColumn.RenderedStatusAlias, output, node, SsisDataType.DT_WSTR, length: 100);
                output.outputColumns.Add(statusColumn);

                if (node.EnableConfidenceColumn)
                {
                    confidenceColumn = CreateOutputColumn(context, selectedColumn.RenderedConfidenceAlias, output, node, SsisDataType.DT_WSTR, length: 100);
                    output.outputColumns.Add(confidenceColumn);
                }

                if (node.EnableReasonColumn)
                {
                    reasonColumn = CreateOutputColumn(context, selectedColumn.RenderedReasonAlias, output, node, SsisDataType.DT_WSTR, length: 4000);
                    output.outputColumns.Add(reasonColumn);
                }
            }
            else
            {
                // Unmapped columns keep their upstream name and appear only once in the output.
                predecessorOutColumn = ComponentTranslator.CreateOutputColumnFromExisting(output, availableOutputColumn.Name, availableOutputColumn, context);
                output.outputColumns.Add(predecessorOutColumn);
            }

            return predecessorOutColumn;
        }

        private static OutputColumn CreateOutputColumn(Context context, string name, Output output, AstDqsCleansingNode node, SsisDataType dataType, int length)
        {
            // The override node is looked up by column name on the output path, so a Biml column
            // override can change the column that is created; only length and type vary, and both
            // dispositions are IgnoreFailure.
            return ComponentTranslator.CreateOutputColumn(Utility.GetDataflowColumnOverrideNode(node, node.OutputPath, name), output, name, string.Empty, 0, 0, length, dataType, 0, 0, 0, 0, string.Empty, SsisRowDisposition.IgnoreFailure, SsisRowDisposition.IgnoreFailure, "0", 0, context);
        }

        private static OutputColumn ProcessErrorOutputColumn(Context context, Output errorOutput, OutputColumn availableOutputColumn)
        {
            var outputColumn = ComponentTranslator.CreateOutputColumnFromExisting(errorOutput, availableOutputColumn.Name, availableOutputColumn, context);
            errorOutput.outputColumns.Add(outputColumn);
            return outputColumn;
        }

        /// <summary>
        /// Returns the ID for the named knowledge base on this server, or -1 when it is absent. The
        /// first call per connection string queries the server; later calls only read the cache.
        /// </summary>
        private static long GetKnowledgeBaseId(string connectionString, string knowledgeBaseName)
        {
            if (_knowledgeBases is null)
            {
                _knowledgeBases = [];
            }

            // The empty map is registered before the query runs, so if the query throws it stays
            // cached empty and later lookups for this connection string return -1 without querying
            // again.
            if (!_knowledgeBases.TryGetValue(connectionString, out var knowledgeBases))
            {
                knowledgeBases = [];
                _knowledgeBases.Add(connectionString, knowledgeBases);

                LogEvent commandLog = null;
                try
                {
                    using SqlConnection sqlConnection = new(connectionString);
                    long knowledgeBaseId = -1;
                    sqlConnection.Open();

                    SqlCommand sqlCommand = sqlConnection.CreateCommand();
                    sqlCommand.CommandText = "SELECT [ID], [NAME] FROM [dbo].[A_KNOWLEDGEBASE] WHERE [TYPE] = 1";
                    sqlCommand.CommandType = System.Data.CommandType.Text;
                    commandLog = LoggingManager.TryDefaultLogStart(sqlCommand);

                    using (SqlDataReader reader = sqlCommand.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            long id = reader.GetInt64(0);
                            string name = reader.GetString(1);
                            // Duplicate names overwrite earlier entries, so the last row read wins
                            // in the cache.
                            knowledgeBases[name] = id;
                            if (name == knowledgeBaseName)
                            {
                                knowledgeBaseId = id;
                            }
                        }
                    }

                    // On a hit, domains are loaded through the connection that is already open,
                    // sparing GetDomainId a second connection later.
                    if (knowledgeBaseId != -1)
                    {
                        LoadDomains(connectionString, sqlConnection, knowledgeBaseId);
                        return knowledgeBaseId;
                    }
                }
                finally
                {
                    commandLog.LogEnd();
                }
            }

            // Reached on cache hits and when the first query found no match; in both cases domains
            // may not be loaded yet.
            return knowledgeBases.TryGetValue(knowledgeBaseName, out long retValue) ? retValue : -1;
        }

        /// <summary>
        /// Returns the domain ID for a knowledge base, or -1. Domains are loaded on demand through
        /// a new connection when GetKnowledgeBaseId did not load them, for example on a cache hit.
        /// </summary>
        private static long GetDomainId(string connectionString, long knowledgeBaseId, string domainName)
        {
            if (_knowledgeBaseDomains is null)
            {
                _knowledgeBaseDomains = [];
            }

            if (!_knowledgeBaseDomains.TryGetValue(connectionString, out var knowledgeBase))
            {
                knowledgeBase = [];
                _knowledgeBaseDomains.Add(connectionString, knowledgeBase);
            }

            if (!knowledgeBase.ContainsKey(knowledgeBaseId))
            {
                // LoadDomains adds the entry to this same nested dictionary, so the lookup below
                // sees it.
                LoadDomains(connectionString, knowledgeBaseId);
            }

            // A missing entry here means LoadDomains did not add one, in which case -1 is
            // returned.
            if (!knowledgeBase.TryGetValue(knowledgeBaseId, out var domains))
            {
                return -1;
            }

            return domains.TryGetValue(domainName, out long retValue) ? retValue : -1;
        }

        /// <summary>
        /// Opens its own connection for the lazy path and disposes of it when loading ends.
        /// </summary>
        private static void LoadDomains(string connectionString, long knowledgeBaseId)
        {
            using SqlConnection sqlConnection = new(connectionString);
            sqlConnection.Open();
            LoadDomains(connectionString, sqlConnection, knowledgeBaseId);
        }

        /// <summary>
        /// Loads the domain names of one knowledge base into the nested cache unless that knowledge
        /// base is already present.
        /// </summary>
        private static void LoadDomains(string connectionString, SqlConnection sqlConnection, long knowledgeBaseId)
        {
            if (_knowledgeBaseDomains is null)
            {
                _knowledgeBaseDomains = [];
            }

            if (!_knowledgeBaseDomains.TryGetValue(connectionString, out var knowledgeBase))
            {
                knowledgeBase = [];
                _knowledgeBaseDomains.Add(connectionString, knowledgeBase);
            }

            if (!knowledgeBase.ContainsKey(knowledgeBaseId))
            {
                var domains = new Dictionary<string, long>();
                // The entry is added before the query, so a failed query leaves an empty domain
                // map that later calls will not reload.
                knowledgeBase.Add(knowledgeBaseId, domains);

                LogEvent commandLog = null;
                try
                {
                    SqlCommand sqlCommand = sqlConnection.CreateCommand();
                    // The schema name is built from the ID; for knowledge base 1000002 the query
                    // reads [KnowledgeBase1000002].[B_DATA_SERVICE_FIELD].
                    sqlCommand.CommandText = "SELECT [ID], [NAME] FROM [" + $"KnowledgeBase{knowledgeBaseId}" + "].[B_DATA_SERVICE_FIELD] WHERE [TYPE] = 1";
                    sqlCommand.CommandType = System.Data.CommandType.Text;
                    commandLog = LoggingManager.TryDefaultLogStart(sqlCommand);

                    using SqlDataReader reader = sqlCommand.ExecuteReader();
                    while (reader.Read())
                    {
                        long id = reader.GetInt64(0);
                        string name = reader.GetString(1);
                        // As with knowledge bases, a repeated domain name keeps the ID of the last
                        // row read.
                        domains[name] = id;
                    }
                }
                finally
                {
                    commandLog.LogEnd();
                }
            }
        }
    }
}
