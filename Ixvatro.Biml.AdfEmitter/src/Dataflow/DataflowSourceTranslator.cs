/*
 * Builds the data flow script text for a dataset source. It writes a source(output(...)) header
 * with the column list, then the schema, limit, batch, isolation and query-or-table settings, then
 * the partition settings and a trailing "~> name". GetIsolationLevel turns the node's isolation
 * enum into the uppercase token the script uses, and it throws for any value it does not map
 * before a script can be returned.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Text;
using Ixvatro.Languages.Biml.DataFactory;

namespace Ixvatro.Biml.AdfEmitter.Translators.Dataflow
{
    static class DataflowSourceTranslator
    {
        internal static string GetScript(AstAdfDataflowDatasetSourceNode sourceNode)
        {
            var dataflowStreamName = sourceNode.Name;

            var sb = new StringBuilder();

            sb.AppendLine("source(output(");
            sb.AddInputOutputDatasetColumns(sourceNode.Columns);
            sb.AppendLine("),");
            // allowSchemaDrift is written once here, so the script carries the key a single time.
            sb.AppendLine($"allowSchemaDrift: {sourceNode.AllowSchemaDrift},");

            // The isolation token is resolved here, before it is written further down, so an
            // unmapped enum value throws from GetIsolationLevel and no script is returned.
            var isolationLevel = GetIsolationLevel(sourceNode.IsolationLevel);

            sb.AppendLine($"validateSchema: {sourceNode.ValidateSchema},");

            // limit and batchSize are written only when they differ from the source node's default
            // values.
            if (sourceNode.RowsLimit != AstAdfDataflowDatasetSourceNode.RowsLimitDefaultValue)
            {
                sb.AppendLine($"limit: {sourceNode.RowsLimit},");
            }

            sb.AppendLine($"inferDriftedColumnTypes: {sourceNode.InferDriftedColumnTypes},");

            if (sourceNode.BatchSize != AstAdfDataflowDatasetSourceNode.BatchSizeDefaultValue)
                sb.AppendLine($"batchSize: {sourceNode.BatchSize},");

            sb.AppendLine("isolationLevel: '" + isolationLevel + "',");

            // A null, empty or whitespace-only query falls back to table format. Otherwise the
            // query is written as a quoted literal with its single quotes escaped as \', followed
            // by format: 'query'.
            if (!string.IsNullOrWhiteSpace(sourceNode.Query))
            {
                sb.AppendLine("query: '" + sourceNode.Query.Replace("'", "\\'") + "',");
                sb.Append("format: 'query'");
            }
            else
            {
                // There is no trailing comma here, as in the query branch, so whatever
                // AddPartitionSettings writes next follows directly.
                sb.AppendLine("format: 'table'");
            }

            sb.AddPartitionSettings(sourceNode.PartitionSettings, sourceNode.PartitionOption);
            sb.Append(") ~> " + dataflowStreamName);

            return sb.ToString();
        }

        /// <summary>
        /// Maps each of the five isolation values to its script token; for example, ReadCommitted
        /// becomes READ_COMMITTED. Any other value, such as an integer cast to the enum, throws
        /// InvalidEnumArgumentException.
        /// </summary>
        private static string GetIsolationLevel(AdfDataflowSourceIsolationLevel isolationLevel)
        {
            switch (isolationLevel)
            {
                case AdfDataflowSourceIsolationLevel.None:
                    return "NONE";
                case AdfDataflowSourceIsolationLevel.ReadUncommitted:
                    return "READ_UNCOMMITTED";
                case AdfDataflowSourceIsolationLevel.ReadCommitted:
                    return "READ_COMMITTED";
                case AdfDataflowSourceIsolationLevel.RepeatableRead:
                    return "REPEATABLE_READ";
                case AdfDataflowSourceIsolationLevel.Serializable:
                    return "SERIALIZABLE";
                default:
                    throw new InvalidEnumArgumentException("This is not a valid value of AdfDataflowSourceIsolationLevel enum type");
            }
        }
    }
}
