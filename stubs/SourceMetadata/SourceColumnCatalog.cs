// Stand-in for the source database server that the SSIS emitter asks for the column metadata of a
// source query (what a SchemaOnly execution of the query would return). It answers from a local
// catalog of table columns instead of a server.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace Ixvatro.Stubs.SourceMetadata
{
    /// <summary>
    /// One column of a query result.
    /// </summary>
    public class SourceColumn
    {
        public string Name { get; set; }
        public DbType DbType { get; set; }
        public int Length { get; set; }
        public int Precision { get; set; }
        public int Scale { get; set; }
        public int CodePage { get; set; }
    }

    /// <summary>
    /// Local catalog of table columns. It is read from the tab-separated file named by the
    /// IXVATRO_SOURCE_METADATA environment variable (lines: table, column, DbType name, length,
    /// precision, scale, code page) and from tables registered with AddTable.
    /// </summary>
    public static class SourceColumnCatalog
    {
        private static readonly Dictionary<string, List<SourceColumn>> Tables = new Dictionary<string, List<SourceColumn>>(StringComparer.OrdinalIgnoreCase);
        private static readonly Regex FromClause = new Regex(@"\bFROM\s+(?<table>(\[[^\]]+\]|[\w$#]+)(\s*\.\s*(\[[^\]]+\]|[\w$#]+))*)", RegexOptions.IgnoreCase | RegexOptions.Compiled);

        /// <summary>
        /// Declares the columns of a table, as a database would hold them.
        /// </summary>
        public static void AddTable(string tableName, IEnumerable<SourceColumn> columns)
        {
            Tables[Normalize(tableName)] = columns.ToList();
        }

        /// <summary>
        /// The columns a query returns: those of the table it reads from (the first FROM clause), or
        /// of the table itself when the query is a bare table name. An unknown table gives no columns.
        /// </summary>
        public static IList<SourceColumn> GetColumns(string connectionString, string sql, int? timeout)
        {
            LoadFile();
            Match match = FromClause.Match(sql ?? string.Empty);
            string table = Normalize(match.Success ? match.Groups["table"].Value : sql);
            return Tables.TryGetValue(table, out List<SourceColumn> columns) ? columns : new List<SourceColumn>();
        }

        private static void LoadFile()
        {
            string path = Environment.GetEnvironmentVariable("IXVATRO_SOURCE_METADATA");
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                return;
            }

            foreach (var group in File.ReadAllLines(path)
                .Where(line => line.Trim().Length > 0 && !line.StartsWith("#", StringComparison.Ordinal))
                .Select(line => line.Split('\t'))
                .GroupBy(fields => fields[0]))
            {
                AddTable(group.Key, group.Select(fields => new SourceColumn
                {
                    Name = fields[1],
                    DbType = (DbType)Enum.Parse(typeof(DbType), fields[2], true),
                    Length = fields.Length > 3 ? int.Parse(fields[3], CultureInfo.InvariantCulture) : 0,
                    Precision = fields.Length > 4 ? int.Parse(fields[4], CultureInfo.InvariantCulture) : 0,
                    Scale = fields.Length > 5 ? int.Parse(fields[5], CultureInfo.InvariantCulture) : 0,
                    CodePage = fields.Length > 6 ? int.Parse(fields[6], CultureInfo.InvariantCulture) : 0,
                }));
            }
        }

        private static string Normalize(string tableName)
        {
            return Regex.Replace(tableName ?? string.Empty, @"[\[\]\s]", string.Empty);
        }
    }
}
