/*
 * Builds the data flow script text for a dataset sink from three parts: the upstream stream name,
 * a sink(...) argument list assembled in a fixed order from the node's settings, and a trailing
 * "~> name" that names the sink itself. Optional keys are written only when they are set or differ
 * from their defaults. The shared StringBuilder helpers write the column list, column mapping and
 * partition settings into the same buffer, so their text lands exactly where each call sits in
 * this order.
 */
using System.Text;
using Ixvatro.Languages.Biml.DataFactory;

namespace Ixvatro.Biml.AdfEmitter.Translators.Dataflow
{
    static class DataflowSinkTranslator
    {
        internal static string GetScript(AstAdfDataflowDatasetSinkNode sinkNode)
        {
            // The line is prefixed by the name of the nearest component at or above the input
            // stream, which is the stream feeding this sink; the sink's own name is written last,
            // after ~>.
            var sinkDataflowStreamName = sinkNode.InputStream.FirstThisOrParent<AstAdfDataflowComponentBaseNode>().Name;
            var dataflowStreamName = sinkNode.Name;

            var sb = new StringBuilder();

            sb.Append($"{sinkDataflowStreamName} sink(");

            // The input(...) block ends with a comma and newline, and it is left out entirely when
            // the column list is null or empty.
            if (sinkNode.Columns != null && sinkNode.Columns.Count > 0)
            {
                sb.Append("input(");
                sb.AddInputOutputDatasetColumns(sinkNode.Columns);
                sb.AppendLine("),");
            }

            sb.AppendLine($"allowSchemaDrift: {sinkNode.AllowSchemaDrift},");
            sb.AppendLine($"validateSchema:  {sinkNode.ValidateSchema},");

            sb.AppendLine($"deletable: {sinkNode.AllowDelete},");
            sb.AppendLine($"insertable: {sinkNode.AllowInsert},");
            sb.AppendLine($"updateable: {sinkNode.AllowUpdate},");
            sb.AppendLine($"upsertable: {sinkNode.AllowUpsert},");

            // Both checks test the same property, so at most one of recreate and truncate is
            // written, and any other table action writes neither.
            if (sinkNode.TableAction == AdfDataflowSinkTableAction.Recreate)
            {
                sb.AppendLine("recreate: true,");
            }

            if (sinkNode.TableAction == AdfDataflowSinkTableAction.Truncate)
            {
                sb.AppendLine("truncate: true,");
            }

            // batchSize is written only when it differs from the default defined on the dataset
            // base node.
            if (sinkNode.BatchSize != AstAdfDataflowDatasetBaseNode.BatchSizeDefaultValue)
                sb.AppendLine($"batchSize: {sinkNode.BatchSize},");

            if (sinkNode.PreSqlScripts != null && sinkNode.PreSqlScripts.Count > 0)
            {
                sb.Append($"preSQLs: [");

                // Scripts are separated by a comma and newline, and single quotes are escaped as
                // \' so each script stays one quoted literal; for example, the scripts a'b and c
                // are written as 'a\'b' and 'c'.
                bool isFirst = true;
                foreach (string sql in sinkNode.PreSqlScripts)
                {
                    if (!isFirst) sb.AppendLine(",");
                    var textToInsert = sql.Replace("'", "\\'");

                    sb.Append("'" + textToInsert + "'");
                    isFirst = false;
                }
                sb.AppendLine("],");
            }

            if (sinkNode.PostSqlScripts != null && sinkNode.PostSqlScripts.Count > 0)
            {
                sb.Append($"postSQLs: [");

                bool isFirst = true;
                foreach (string sql in sinkNode.PostSqlScripts)
                {
                    if (!isFirst) sb.AppendLine(",");
                    var textToInsert = sql.Replace("'", "\\'");

                    sb.Append("'" + textToInsert + "'");
                    isFirst = false;
                }
                sb.AppendLine("],");
            }

            // format is written without a trailing comma, so each key written after it brings its
            // own leading comma.
            sb.Append("format: 'table'");

            // The column mapping is written only when the input column list was written above, and
            // it is built from ColumnMappings.
            if (sinkNode.Columns != null && sinkNode.Columns.Count > 0) sb.AddRuleBaseMapping(sinkNode.ColumnMappings);

            // Each skip-duplicate key is emitted only when its flag is set.
            if (sinkNode.SkipDuplicateInputColumns) sb.AppendLine($",skipDuplicateMapInputs: {sinkNode.SkipDuplicateInputColumns}");
            if (sinkNode.SkipDuplicateOutputColumns) sb.AppendLine($",skipDuplicateMapOutputs: {sinkNode.SkipDuplicateOutputColumns}");

            sb.AddPartitionSettings(sinkNode.PartitionSettings, sinkNode.PartitionOption);

            // The closing parenthesis ends the sink(...) argument list, and ~> names this sink's
            // output stream.
            sb.Append(") ~> " + dataflowStreamName);

            return sb.ToString();
        }

    }
}
