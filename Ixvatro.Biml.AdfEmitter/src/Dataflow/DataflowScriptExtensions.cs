using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Ixvatro.Languages.Biml.DataFactory;

namespace Ixvatro.Biml.AdfEmitter.Translators.Dataflow
{
    /// <summary>
    /// Writes the shared pieces of the data flow script of sources and sinks.
    /// </summary>
    internal static class DataflowScriptExtensions
    {
        /// <summary>
        /// One "name as type" line per column, separated by commas, as in output( ... ) and input( ... ).
        /// </summary>
        internal static void AddInputOutputDatasetColumns(this StringBuilder sb, IEnumerable<AstAdfDataflowColumnNode> columns)
        {
            if (columns == null)
            {
                return;
            }

            var lines = columns.Select(column => "     " + column.Name + " as " + GetDataType(column)).ToList();
            for (int i = 0; i < lines.Count; i++)
            {
                sb.Append(lines[i]);
                sb.AppendLine(i < lines.Count - 1 ? "," : string.Empty);
            }
        }

        /// <summary>
        /// The partitioning of the stream, written after the last option with its own leading
        /// comma, unless the last option already ends with one; the current partitioning writes nothing.
        /// </summary>
        internal static void AddPartitionSettings(this StringBuilder sb, AstAdfDataflowPartitionSettingsNode settings, AdfDataflowPartitionOption option)
        {
            if (option != AdfDataflowPartitionOption.None)
            {
                string text = sb.ToString().TrimEnd();
                if (text.EndsWith(","))
                {
                    sb.Length = text.Length - 1;
                }
            }

            switch (option)
            {
                case AdfDataflowPartitionOption.SinglePartition:
                    sb.AppendLine(",");
                    sb.Append("partitionBy('single')");
                    break;
                case AdfDataflowPartitionOption.RoundRobin:
                    sb.AppendLine(",");
                    sb.Append(string.Format(CultureInfo.InvariantCulture, "partitionBy('roundRobin', {0})", settings == null ? 0 : settings.PartitionCount));
                    break;
                case AdfDataflowPartitionOption.Hash:
                    sb.AppendLine(",");
                    sb.Append(string.Format(CultureInfo.InvariantCulture, "partitionBy('hash', {0}", settings == null ? 0 : settings.PartitionCount));
                    if (settings != null)
                    {
                        foreach (var column in settings.Columns)
                        {
                            sb.Append(", " + column.Name);
                        }
                    }

                    sb.Append(")");
                    break;
            }
        }

        /// <summary>
        /// The column mapping of a sink, with its own leading comma: "sinkColumn = sourceColumn",
        /// or the bare name when both sides have the same name. Without mappings every column
        /// maps by name and nothing is written.
        /// </summary>
        internal static void AddRuleBaseMapping(this StringBuilder sb, IEnumerable<AstAdfColumnMappingKeyValueNode> mappings)
        {
            var list = mappings == null ? new List<AstAdfColumnMappingKeyValueNode>() : mappings.ToList();
            if (list.Count == 0)
            {
                return;
            }

            sb.AppendLine(",");
            sb.AppendLine("mapColumn(");
            for (int i = 0; i < list.Count; i++)
            {
                var mapping = list[i];
                sb.Append("     " + (mapping.SinkColumn == mapping.SourceColumn ? mapping.SinkColumn : mapping.SinkColumn + " = " + mapping.SourceColumn));
                sb.AppendLine(i < list.Count - 1 ? "," : string.Empty);
            }

            sb.AppendLine(")");
        }

        private static string GetDataType(AstAdfDataflowColumnNode column)
        {
            if (column.DataType == AdfDataflowDataType.Decimal)
            {
                return string.Format(CultureInfo.InvariantCulture, "decimal({0},{1})", column.Precision, column.Scale);
            }

            return column.DataType.ToString().ToLowerInvariant();
        }
    }
}
