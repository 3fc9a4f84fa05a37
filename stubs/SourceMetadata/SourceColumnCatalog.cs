// Stand-in for the source database server that the SSIS emitter asks for the column metadata of a
// source query (what a SchemaOnly execution of the query would return). It answers from a local
// catalog of table columns instead of a server, reading the query with the T-SQL parser of the
// Microsoft.SqlServer.TransactSql.ScriptDom package. Every item of the select list is a column: a
// table column with its catalog type, a CAST or CONVERT with the type it names, COUNT an Int32;
// any other expression takes the type of the first catalog column it reads, or, when it reads
// none (GETDATE(), a literal), a Unicode string of 4000 characters.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.SqlServer.TransactSql.ScriptDom;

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

        /// <summary>
        /// Declares the columns of a table, as a database would hold them.
        /// </summary>
        public static void AddTable(string tableName, IEnumerable<SourceColumn> columns)
        {
            Tables[Normalize(tableName)] = columns.ToList();
        }

        /// <summary>
        /// The columns a query returns, as the server describes its first result: the select list
        /// of its first SELECT, where a column is looked up in the tables of the FROM clause and
        /// takes its alias, * gives every column of those tables (t.* those of t), and any other
        /// item is typed as the file's header says. A bare table name gives the table's columns.
        /// A column the catalog does not hold gives none.
        /// </summary>
        public static IList<SourceColumn> GetColumns(string connectionString, string sql, int? timeout)
        {
            LoadFile();
            QuerySpecification query = FirstQuery(Parse(sql ?? string.Empty));
            if (query == null)
            {
                return FindTable(Normalize(sql)) ?? new List<SourceColumn>();
            }

            var tables = new List<KeyValuePair<string, List<SourceColumn>>>();
            foreach (TableReference reference in query.FromClause?.TableReferences ?? new List<TableReference>())
            {
                AddTables(reference, tables);
            }

            var result = new List<SourceColumn>();
            foreach (SelectElement element in query.SelectElements)
            {
                if (element is SelectStarExpression star)
                {
                    string qualifier = star.Qualifier?.Identifiers.Last().Value;
                    result.AddRange(tables.Where(table => qualifier == null || string.Equals(table.Key, qualifier, StringComparison.OrdinalIgnoreCase)).SelectMany(table => table.Value));
                }
                else if (element is SelectScalarExpression scalar && Describe(scalar.Expression, tables) is SourceColumn column)
                {
                    result.Add(scalar.ColumnName == null ? column : Named(column, scalar.ColumnName.Value));
                }
            }

            return result;
        }

        /// <summary>
        /// Parses the text. An OLE DB placeholder (?) is no T-SQL: as the server describes a query
        /// with parameters, each is read as a variable. Null when the text does not parse.
        /// </summary>
        private static TSqlFragment Parse(string sql)
        {
            var text = new StringBuilder(sql);
            while (true)
            {
                TSqlFragment fragment = new TSql160Parser(true).Parse(new StringReader(text.ToString()), out IList<ParseError> errors);
                int offset = errors.Count > 0 ? errors[0].Offset : -1;
                if (offset < 0 || offset >= text.Length || text[offset] != '?')
                {
                    return errors.Count == 0 ? fragment : null;
                }

                text.Remove(offset, 1).Insert(offset, " @P ");
            }
        }

        /// <summary>
        /// The query of the first SELECT statement; of a UNION and the like, its first query,
        /// which names the result's columns.
        /// </summary>
        private static QuerySpecification FirstQuery(TSqlFragment fragment)
        {
            QueryExpression expression = (fragment as TSqlScript)?.Batches.SelectMany(batch => batch.Statements).OfType<SelectStatement>().FirstOrDefault()?.QueryExpression;
            while (expression is QueryParenthesisExpression || expression is BinaryQueryExpression)
            {
                expression = (expression as QueryParenthesisExpression)?.QueryExpression ?? ((BinaryQueryExpression)expression).FirstQueryExpression;
            }

            return expression as QuerySpecification;
        }

        /// <summary>
        /// The catalog tables a FROM clause item reads, each under the name the query calls it by
        /// (its alias, or else its own name), joins included.
        /// </summary>
        private static void AddTables(TableReference reference, List<KeyValuePair<string, List<SourceColumn>>> tables)
        {
            if (reference is NamedTableReference named)
            {
                List<SourceColumn> columns = FindTable(string.Join(".", named.SchemaObject.Identifiers.Select(identifier => identifier.Value)));
                if (columns != null)
                {
                    tables.Add(new KeyValuePair<string, List<SourceColumn>>(named.Alias?.Value ?? named.SchemaObject.BaseIdentifier.Value, columns));
                }
            }
            else if (reference is JoinTableReference join)
            {
                AddTables(join.FirstTableReference, tables);
                AddTables(join.SecondTableReference, tables);
            }
            else if (reference is JoinParenthesisTableReference parenthesis)
            {
                AddTables(parenthesis.Join, tables);
            }
        }

        /// <summary>
        /// The column a select list expression gives, named as the server names it before any
        /// alias: a column by its own name, anything else without a name.
        /// </summary>
        private static SourceColumn Describe(ScalarExpression expression, List<KeyValuePair<string, List<SourceColumn>>> tables)
        {
            if (expression is ColumnReferenceExpression reference && reference.ColumnType == ColumnType.Regular)
            {
                IList<Identifier> parts = reference.MultiPartIdentifier.Identifiers;
                string qualifier = parts.Count > 1 ? parts[parts.Count - 2].Value : null;
                return tables.Where(table => qualifier == null || string.Equals(table.Key, qualifier, StringComparison.OrdinalIgnoreCase))
                    .SelectMany(table => table.Value)
                    .FirstOrDefault(column => string.Equals(column.Name, parts[parts.Count - 1].Value, StringComparison.OrdinalIgnoreCase));
            }

            if (((expression as CastCall)?.DataType ?? (expression as ConvertCall)?.DataType) is SqlDataTypeReference type && SqlTypes.TryGetValue(type.SqlDataTypeOption, out DbType dbType))
            {
                return Typed(dbType, type);
            }

            string function = (expression as FunctionCall)?.FunctionName.Value.ToUpperInvariant();
            if (function == "COUNT" || function == "COUNT_BIG")
            {
                return new SourceColumn { Name = string.Empty, DbType = function == "COUNT" ? DbType.Int32 : DbType.Int64 };
            }

            var reads = new ColumnReferences();
            expression.Accept(reads);
            SourceColumn first = reads.Found.Select(column => Describe(column, tables)).FirstOrDefault(column => column != null);
            return first == null ? new SourceColumn { Name = string.Empty, DbType = DbType.String, Length = 4000 } : Named(first, string.Empty);
        }

        /// <summary>
        /// The DbType the server describes a column of each SQL type as.
        /// </summary>
        private static readonly Dictionary<SqlDataTypeOption, DbType> SqlTypes = new Dictionary<SqlDataTypeOption, DbType>
        {
            { SqlDataTypeOption.BigInt, DbType.Int64 }, { SqlDataTypeOption.Int, DbType.Int32 }, { SqlDataTypeOption.SmallInt, DbType.Int16 }, { SqlDataTypeOption.TinyInt, DbType.Byte },
            { SqlDataTypeOption.Bit, DbType.Boolean }, { SqlDataTypeOption.Decimal, DbType.Decimal }, { SqlDataTypeOption.Numeric, DbType.Decimal },
            { SqlDataTypeOption.Money, DbType.Currency }, { SqlDataTypeOption.SmallMoney, DbType.Currency }, { SqlDataTypeOption.Float, DbType.Double }, { SqlDataTypeOption.Real, DbType.Single },
            { SqlDataTypeOption.Date, DbType.Date }, { SqlDataTypeOption.DateTime, DbType.DateTime }, { SqlDataTypeOption.SmallDateTime, DbType.DateTime },
            { SqlDataTypeOption.DateTime2, DbType.DateTime2 }, { SqlDataTypeOption.DateTimeOffset, DbType.DateTimeOffset }, { SqlDataTypeOption.Time, DbType.Time },
            { SqlDataTypeOption.Char, DbType.AnsiStringFixedLength }, { SqlDataTypeOption.VarChar, DbType.AnsiString }, { SqlDataTypeOption.Text, DbType.AnsiString },
            { SqlDataTypeOption.NChar, DbType.StringFixedLength }, { SqlDataTypeOption.NVarChar, DbType.String }, { SqlDataTypeOption.NText, DbType.String },
            { SqlDataTypeOption.Binary, DbType.Binary }, { SqlDataTypeOption.VarBinary, DbType.Binary }, { SqlDataTypeOption.Image, DbType.Binary },
            { SqlDataTypeOption.UniqueIdentifier, DbType.Guid }, { SqlDataTypeOption.Sql_Variant, DbType.Object },
        };

        /// <summary>
        /// A column of the SQL type a CAST or CONVERT names. A string or binary type takes its
        /// length, 30 when none is given (as CAST and CONVERT take it) and 0 for MAX, text, ntext
        /// and image; a decimal its precision and scale (18 and 0 when not given); a time type
        /// its scale (7 when not given).
        /// </summary>
        private static SourceColumn Typed(DbType dbType, SqlDataTypeReference type)
        {
            int Parameter(int index, int missing) => index >= type.Parameters.Count ? missing : int.TryParse(type.Parameters[index].Value, NumberStyles.None, CultureInfo.InvariantCulture, out int value) ? value : 0;
            var column = new SourceColumn { Name = string.Empty, DbType = dbType };
            switch (dbType)
            {
                case DbType.AnsiString:
                case DbType.AnsiStringFixedLength:
                case DbType.String:
                case DbType.StringFixedLength:
                case DbType.Binary:
                    bool isLong = type.SqlDataTypeOption == SqlDataTypeOption.Text || type.SqlDataTypeOption == SqlDataTypeOption.NText || type.SqlDataTypeOption == SqlDataTypeOption.Image;
                    column.Length = Parameter(0, isLong ? 0 : 30);
                    break;
                case DbType.Decimal:
                    column.Precision = Parameter(0, 18);
                    column.Scale = Parameter(1, 0);
                    break;
                case DbType.DateTime2:
                case DbType.DateTimeOffset:
                case DbType.Time:
                    column.Scale = Parameter(0, 7);
                    break;
            }

            return column;
        }

        private static SourceColumn Named(SourceColumn column, string name)
        {
            return new SourceColumn { Name = name, DbType = column.DbType, Length = column.Length, Precision = column.Precision, Scale = column.Scale, CodePage = column.CodePage };
        }

        /// <summary>
        /// The table's columns, looked up by its name as written or by its last parts: "Customer"
        /// or "Sales.dbo.Customer" finds dbo.Customer.
        /// </summary>
        private static List<SourceColumn> FindTable(string tableName)
        {
            if (Tables.TryGetValue(tableName, out List<SourceColumn> columns))
            {
                return columns;
            }

            return Tables.FirstOrDefault(table => table.Key.EndsWith("." + tableName, StringComparison.OrdinalIgnoreCase) || tableName.EndsWith("." + table.Key, StringComparison.OrdinalIgnoreCase)).Value;
        }

        private sealed class ColumnReferences : TSqlFragmentVisitor
        {
            public List<ColumnReferenceExpression> Found { get; } = new List<ColumnReferenceExpression>();

            public override void Visit(ColumnReferenceExpression node)
            {
                Found.Add(node);
            }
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
