using System;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using Ixvatro.Utility.Database.Specification;
using Ixvatro.Utility.Extensions;

namespace Ixvatro.Utility.Database.Providers
{
    /// <summary>
    /// Provides access to system schema queries for SQL Server provider using OLE DB
    /// </summary>
    [DbProvider("System.Data.OleDb.OleDbConnection", "SQLOLEDB", ProviderType.Any)]           // Matching for OLEDB Driver
    [DbProvider("System.Data.OleDb.OleDbConnection", "SQLNCLI", ProviderType.AdoNet)]   // Matching for SQLNCLI.1 Driver
    [DbProvider("System_Data_OleDb", "SQLOLEDB", ProviderType.Any)]
    public class SqlServerOleDbProvider : SqlServerProvider 
    {
        #region Constant Fields
        private const string InvariantName = "System.Data.OleDb";
        private const string Qmark = "?";
        #endregion

        /// <summary>
        /// Passing false skips InitializeConnection. The three-argument overload, which the factory
        /// uses, always initializes.
        /// </summary>
        public SqlServerOleDbProvider(string connectionString,
            string adoNetProvider, ConsumerType dataTypeTarget, bool initializeConnection) 
            : base(connectionString, adoNetProvider, dataTypeTarget)
        {
            if(initializeConnection)
            {
                InitializeConnection(adoNetProvider, InvariantName);
            }
        }

        public SqlServerOleDbProvider(string connectionString,
            string adoNetProvider, ConsumerType dataTypeTarget)
            : this(connectionString, adoNetProvider, dataTypeTarget, true)
        {
        }

        /// <summary>
        /// Queries use positional Qmark placeholders, so parameters must be added in the order the
        /// placeholders appear.
        /// </summary>
        public override bool UsesNamedParameters
        {
            get { return false; }
        }
 
        /// <summary>
        /// Query schema information to obtain the column defaults
        /// for the specified schema/table name.
        /// </summary>
        /// <returns>
        /// sql
        /// </returns>
        protected override string PopulateColumnDefaultSql()
        {
            // Bind the schema first, then the table name.
            var sql = "SELECT " +
                      "    t.COLUMN_DEFAULT, t.TABLE_SCHEMA, t.TABLE_NAME, t.COLUMN_NAME " +
                      "FROM INFORMATION_SCHEMA.COLUMNS t " + 
                      string.Format(CultureInfo.InvariantCulture, "WHERE t.TABLE_SCHEMA = {0}", Qmark) +
                      string.Format(CultureInfo.InvariantCulture, " AND t.TABLE_NAME = {0}", Qmark);
            return sql;
        }

        /// <summary>
        /// Query schema information to obtains a full summary of database
        /// schemas and identify table/view versus table
        /// </summary>
        /// <param name="excludeViews">if set to <c>true</c> excludes views.</param>
        /// <returns>
        /// sql
        /// </returns>
        protected override string GetDatabaseSummarySql(bool excludeViews)
        {
            // IS_VIEW is 0 only for 'BASE TABLE'; every other table type reports 1.
            var sql = "SELECT TABLE_SCHEMA AS SCHEMA_NAME, TABLE_NAME, (CASE WHEN TABLE_TYPE = 'BASE TABLE' THEN 0 ELSE 1 END) AS IS_VIEW FROM INFORMATION_SCHEMA.TABLES";
            if (excludeViews)
            {
                sql += " WHERE TABLE_TYPE = 'BASE TABLE'";
            }

            sql += " ORDER BY TABLE_SCHEMA, TABLE_NAME";

            return sql;
        }

        /// <summary>
        /// Query schema information to obtains a defined list of tables
        /// with the specified schema/table name filters.
        /// </summary>
        /// <param name="schemaName">Name of the schema.</param>
        /// <param name="tableFilter">The table filter; may include SQL wildcard characters (* %), which should match zero or more characters.</param>
        /// <param name="excludeViews">Flag indicating whether to exclude all views</param>
        /// <returns>
        /// Sql for querying schema information for tables for the passed in schema name
        /// and tableNameFilter
        /// </returns>
        protected override string GetTableListSql(string schemaName, string tableFilter, bool excludeViews)
        {
            var sql = string.Format(CultureInfo.InvariantCulture, "SELECT TABLE_NAME FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_SCHEMA = {0}", Qmark);
            
            // The LIKE placeholder exists only for a non-blank filter. Bind the schema alone, or
            // the schema followed by the filter.
            if(!StringChecker.IsNullOrWhiteSpace(tableFilter))
            {
                sql += string.Format(CultureInfo.InvariantCulture, " AND TABLE_NAME LIKE {0}", Qmark);
            }

            if (excludeViews)
            {
                sql += " AND TABLE_TYPE = 'BASE TABLE'";
            }

            sql += " ORDER BY TABLE_SCHEMA, TABLE_NAME";

            return sql;
        }

        /// <summary>
        /// Gets the schema list sql.
        /// </summary>
        /// <param name="schemaFilter">The schema filter, which may include SQL wildcard characters (* %), which should match zero or more characters.</param>
        /// <returns>
        /// Sql for querying schema information for schemas
        /// </returns>
        protected override string GetSchemaListSql(string schemaFilter)
        {
            var sql = "SELECT DISTINCT TABLE_SCHEMA FROM INFORMATION_SCHEMA.TABLES";

            // With a blank filter the query has no placeholder, so no parameter may be bound.
            if(!StringChecker.IsNullOrWhiteSpace(schemaFilter))
            {
                sql += string.Format(CultureInfo.InvariantCulture, " WHERE TABLE_SCHEMA LIKE {0}", Qmark);
            }

            sql += " ORDER BY TABLE_SCHEMA";

            return sql;
        }

        /// <summary>
        /// Cleans up the length precision scale for the specified DbType if the length, 
        /// precision, and scale are not applicable to that DbType.
        /// </summary>
        /// <param name="column">The column.</param>
        protected override void CleanUpLengthPrecisionScale(IColumnTypeSpecification column)
        {
            switch (column.DataType)
            {
                case DbType.AnsiString:
                case DbType.Binary:
                case DbType.AnsiStringFixedLength:
                    // Lengths above 8000 become -1; 8000 itself is kept. Unicode types below use
                    // the 4000 limit.
                    if (column.Length > 8000)
                    {
                        column.Length = -1;
                    }
                    column.Precision = -1;
                    column.Scale = -1;
                    break;
                case DbType.String:
                case DbType.StringFixedLength:
                    if (column.Length > 4000)
                    {
                        column.Length = -1;
                    }
                    column.Precision = -1;
                    column.Scale = -1;
                    break;
                case DbType.Time:
                case DbType.DateTime2:
                case DbType.DateTimeOffset:
                    if (column.Scale < 0 || column.Scale > 7)
                    {
                        column.Scale = 7;
                    }

                    column.Length = 0;
                    column.Precision = -1;
                    break;
                // Precision and scale are kept here; only the length is cleared.
                case DbType.VarNumeric:
                case DbType.Decimal:
                    column.Length = 0;
                    break;
                case DbType.Double:
                case DbType.Single:
                    column.Length = 0;
                    column.Scale = -1;
                    break;
                case DbType.Object:
                    // This type is set on columns from linked servers... do nothing
                    break;
                default:
                    column.Length = 0;
                    column.Precision = -1;
                    column.Scale = -1;
                    break;
            }
        }
        
        protected override string GetWhereClause(
            System.Collections.Generic.IEnumerable<string> includedSchemas,
            System.Collections.Generic.IEnumerable<string> includedTables,
            string schemaNameField,
            string tableNameField)
        {
            return this.GetWhereClause(includedSchemas, includedTables, schemaNameField, tableNameField, false);
        }

        protected override string GetWhereClause(
            System.Collections.Generic.IEnumerable<string> includedSchemas,
            System.Collections.Generic.IEnumerable<string> includedTables,
            string schemaNameField,
            string tableNameField,
            bool forceLeadingAnd)
        {
            // Values are inlined as quoted literals rather than bound parameters. When both lists
            // are null or empty, this returns an empty string. forceLeadingAnd lets the result be
            // appended to an existing WHERE clause.
            var filter = new StringBuilder();
            bool hasSchemas = false;

            if (includedSchemas != null && includedSchemas.Any())
            {
                hasSchemas = true;
                filter.Append(forceLeadingAnd ? " AND " : " WHERE ");
                filter.AppendFormat(
                    CultureInfo.InvariantCulture,
                    "{0} IN (N'{1}')",
                    schemaNameField,
                    JoinAsSqlLiterals(includedSchemas));
            }

            if (includedTables != null && includedTables.Any())
            {
                if (forceLeadingAnd || hasSchemas)
                {
                    filter.Append(" AND ");
                }
                else
                {
                    filter.Append(" WHERE ");
                }

                // Tables can be passed in as either bare table names (orders)
                // or with a schema (dbo.orders)
                if (includedTables.First().Contains("].["))
                {
                    filter.AppendFormat(
                        CultureInfo.InvariantCulture,
                        "'[' + {0} + '].[' + {1} + ']' IN (N'{2}')",
                        schemaNameField,
                        tableNameField,
                        JoinAsSqlLiterals(includedTables));
                }
                else
                {
                    filter.AppendFormat(
                        CultureInfo.InvariantCulture,
                        "{0} IN (N'{1}')",
                        tableNameField,
                        JoinAsSqlLiterals(includedTables));
                }
            }

            return filter.ToString();
        }

        private static string JoinAsSqlLiterals(System.Collections.Generic.IEnumerable<string> values)
        {
            // A null value becomes an empty string and single quotes are doubled, so O'Brien
            // becomes O''Brien. Values are joined with ',' so the surrounding quotes in the format
            // complete each literal.
            return string.Join("','", values.Select(value => (value ?? string.Empty).Replace("'", "''")).ToArray<string>());
        }
    }
}
