/*
 * Builds the MySQL metadata queries for an ODBC-backed DatabaseProvider and tidies column length,
 * precision and scale afterwards. The constructor hands its arguments to the base, then calls
 * InitializeConnection with the System.Data.Odbc invariant name. Every other member is an override
 * that either returns SQL text or adjusts a column specification. The filtered queries read
 * INFORMATION_SCHEMA views and insert the inherited GetWhereClause for schema and table filtering
 * just before any ORDER BY. Where INFORMATION_SCHEMA has nothing to match, a result column is
 * filled with a constant such as 0 or NULL.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Text;
using Ixvatro.Utility.Database.Attributes;
using Ixvatro.Utility.Database.Specification;
using Ixvatro.Utility.Extensions;
using Ixvatro.Utility.Logging;

namespace Ixvatro.Utility.Database.Providers
{
    /// <summary>
    /// The DbProvider attributes tie this class to the ODBC connection type names listed; the
    /// Snowflake provider in this document carries the same four.
    /// </summary>
    [DbProvider("System.Data.Odbc.OdbcConnection", null, ProviderType.Any)]
    [DbProvider("System.Data.Odbc.OdbcConnection", null, ProviderType.Odbc)]
    [DbProvider("System_Data_Odbc", null, ProviderType.Any)]
    [DbProvider("System_Data_Odbc", "SQLOLEDB", ProviderType.Any)]
    public class MySqlOdbcProvider : DatabaseProvider
    {
        /// <summary>
        /// Passed to InitializeConnection so the System.Data.Odbc factory is used, whatever
        /// adoNetProvider names.
        /// </summary>
        private const string InvariantName = "System.Data.Odbc";

        public MySqlOdbcProvider(string connectionString, string adoNetProvider, ConsumerType dataTypeTarget)
            : base(connectionString, adoNetProvider, dataTypeTarget)
        {
            // Runs after the base constructor has stored the connection string and consumer type.
            InitializeConnection(adoNetProvider, InvariantName);
        }

        /// <summary>
        /// Wraps a name in double quotes, so orders becomes "orders". A name that already contains
        /// a double quote is rejected with an exception rather than escaped.
        /// </summary>
        protected override string QuoteIdentifier(string identifier)
        {
            if (identifier.Contains("\""))
            {
                throw new ArgumentException(
                    "MySql Odbc Provider does not permit double quotes to be used in identifiers",
                    "identifier");
            }

            return string.Format(System.Globalization.CultureInfo.InvariantCulture, "\"{0}\"", identifier);
        }

        /// <summary>
        /// Returns one row per constraint column, ordered by constraint name and then by the
        /// column's position in the key.
        /// </summary>
        protected override string RetrieveConstraintSql(IEnumerable<string> includedSchemas, IEnumerable<string> includedTables)
        {
            // MySQL names every primary key PRIMARY, so the CASE gives each one a unique name:
            // schema shop and table orders give pk_shop_orders. The referenced name of a foreign
            // key is rebuilt the same way from REFERENCED_TABLE_NAME, so it matches that renamed
            // key. The LEFT JOIN keeps constraints that are not foreign keys, and for those the
            // referenced schema and name become empty strings.
            return
                "SELECT DISTINCT" +
                "\t  CASE WHEN UPPER(COALESCE(con.CONSTRAINT_NAME, '')) = 'PRIMARY' THEN CONCAT_WS('_','pk',COALESCE(con.CONSTRAINT_SCHEMA, ''),COALESCE(con.TABLE_NAME, '')) ELSE con.CONSTRAINT_NAME END AS CONSTRAINT_NAME " +
                "    , con.CONSTRAINT_SCHEMA " +
                "\t, con.CONSTRAINT_TYPE " +
                "    , con.TABLE_SCHEMA " +
                "    , con.TABLE_NAME " +
                "\t, ku.COLUMN_NAME " +
                "\t, COALESCE(fks.UNIQUE_CONSTRAINT_SCHEMA, '') AS UNIQUE_CONSTRAINT_SCHEMA " +
                "\t, CASE WHEN UPPER(COALESCE(fks.UNIQUE_CONSTRAINT_NAME, '')) = 'PRIMARY' THEN CONCAT_WS('_','pk',COALESCE(fks.UNIQUE_CONSTRAINT_SCHEMA, ''),COALESCE(fks.REFERENCED_TABLE_NAME, '')) ELSE COALESCE(fks.UNIQUE_CONSTRAINT_NAME, '') END AS UNIQUE_CONSTRAINT_NAME " +
                "\t, COALESCE(ku.ORDINAL_POSITION, -1) AS ORDINAL_POSITION " +
                "FROM INFORMATION_SCHEMA.TABLE_CONSTRAINTS con " +
                "\tINNER JOIN INFORMATION_SCHEMA.KEY_COLUMN_USAGE ku " +
                "\t\tON (con.CONSTRAINT_SCHEMA = ku.CONSTRAINT_SCHEMA " +
                "\t\t\tAND con.TABLE_NAME = ku.TABLE_NAME " +
                "\t\t\tAND con.CONSTRAINT_NAME = ku.CONSTRAINT_NAME) " +
                "    LEFT OUTER JOIN INFORMATION_SCHEMA.REFERENTIAL_CONSTRAINTS fks " +
                "        ON (con.CONSTRAINT_SCHEMA = fks.CONSTRAINT_SCHEMA " +
                "\t\t\tAND con.TABLE_NAME = fks.TABLE_NAME " +
                "            AND con.CONSTRAINT_NAME = fks.CONSTRAINT_NAME) " +
                GetWhereClause(includedSchemas, includedTables, "con.TABLE_SCHEMA", "con.TABLE_NAME") +
                "ORDER BY  " +
                "\t  con.CONSTRAINT_NAME " +
                "\t, ku.ORDINAL_POSITION ";
        }

        /// <summary>
        /// Returns one row per index. STATISTICS lists one row for each column of an index, and
        /// DISTINCT merges those rows because no column name is selected. NON_UNIQUE = 0 becomes
        /// INDEX_IS_UNIQUE = 1. Fill factor, ignore-duplicate-key and clustered are fixed at 0, and
        /// the filter definition is NULL.
        /// </summary>
        protected override string RetrieveIndexSql(IEnumerable<string> includedSchemas, IEnumerable<string> includedTables)
        {
            return "SELECT DISTINCT " +
                "     INDEX_NAME " +
                "    , 0 AS INDEX_FILL_FACTOR " +
                "    , 0 AS INDEX_IGNORE_DUP_KEY " +
                "    , 0 AS INDEX_IS_CLUSTERED " +
                "    , CASE WHEN (NON_UNIQUE = 0) THEN 1 ELSE 0 END AS INDEX_IS_UNIQUE " +
                "    , TABLE_SCHEMA AS SCHEMA_NAME " +
                "    , TABLE_NAME  " +
                "    , NULL AS FILTER_DEFINITION  " +
                "    FROM INFORMATION_SCHEMA.STATISTICS " +
    GetWhereClause(includedSchemas, includedTables, "TABLE_SCHEMA", "TABLE_NAME");
        }

        /// <summary>
        /// Reads views with their definition text. The opaque, check-option and schema-bound flags
        /// are fixed at 1 for every view.
        /// </summary>
        protected override string RetrieveViewSql(IEnumerable<string> includedSchemas, IEnumerable<string> includedTables)
        {
            return "SELECT " +
                "      TABLE_SCHEMA AS TABLE_SCHEMA " +
                "    , TABLE_NAME AS TABLE_NAME " +
                "    , 1 AS OPAQUE_METADATA " +
                "    , 1 AS CHECK_OPTION " +
                "    , 1 AS SCHEMA_BOUND " +
                "    , VIEW_DEFINITION AS DEFINITION " +
                "    FROM INFORMATION_SCHEMA.VIEWS " + GetWhereClause(includedSchemas, includedTables, "TABLE_SCHEMA", "TABLE_NAME");
        }

        /// <summary>
        /// The column list is joined to TABLES so that only base tables, plus views when
        /// excludeViews is false, contribute rows.
        /// </summary>
        public override string GetAllTableColumnsSql(IEnumerable<string> includedSchemas, IEnumerable<string> includedTables, bool excludeViews)
        {
            var sql = new StringBuilder();
            // DATA_TYPE_ID is always -1, so callers must work from the DATA_TYPE text.
            // CHARACTER_MAXIMUM_LENGTH fills both CHAR_LENGTH and DATA_LENGTH. The EXTRA LIKE test
            // gives 1 for auto-increment columns and 0 for others. The join condition's
            // parenthesis opens here and is closed below.
            sql.Append(@"SELECT c.TABLE_SCHEMA AS SCHEMA_NAME, c.TABLE_NAME AS TABLE_NAME, 0 AS ""DATA_COMPRESSION"", c.COLUMN_NAME AS COLUMN_NAME, c.ORDINAL_POSITION AS COLUMN_ID, 

            -1 AS DATA_TYPE_ID, 
            c.DATA_TYPE AS DATA_TYPE, 
            c.CHARACTER_MAXIMUM_LENGTH AS CHAR_LENGTH, c.NUMERIC_PRECISION AS DATA_PRECISION, c.NUMERIC_SCALE AS DATA_SCALE, CASE WHEN (c.IS_NULLABLE = 'YES') THEN 1 ELSE 0 END AS NULLABLE, 
            c.CHARACTER_MAXIMUM_LENGTH AS DATA_LENGTH, 
            c.COLUMN_DEFAULT AS COLUMN_DEFAULT, c.EXTRA LIKE '%auto_increment%' AS IsAutoIncrement, character_set_name AS CharacterSetName FROM INFORMATION_SCHEMA.COLUMNS c JOIN INFORMATION_SCHEMA.TABLES t ON t.TABLE_SCHEMA = c.TABLE_SCHEMA AND t.TABLE_NAME = c.TABLE_NAME AND (t.TABLE_TYPE = 'BASE TABLE'");
            if (!excludeViews)
            {
                // Inside the open parenthesis, so the test reads (base table OR view).
                sql.Append(" OR t.TABLE_TYPE = 'VIEW'");
            }
            // Closes the TABLE_TYPE condition; the where clause can only follow once it is closed.
            sql.Append(") ");
            sql.Append(GetWhereClause(includedSchemas, includedTables, "c.TABLE_SCHEMA", "c.TABLE_NAME"));
            sql.Append(" ORDER BY c.TABLE_SCHEMA, c.TABLE_NAME, c.ORDINAL_POSITION");
            return sql.ToString();
        }

        /// <summary>
        /// Returns a query with two positional ? markers, and the caller must bind schema first and
        /// table second. This is an ODBC query, so the markers are matched by position, not by
        /// name.
        /// </summary>
        protected override string PopulateColumnDefaultSql()
        {
            return
                "SELECT " +
                "    t.COLUMN_DEFAULT, t.TABLE_SCHEMA, t.TABLE_NAME, t.COLUMN_NAME " +
                "FROM INFORMATION_SCHEMA.COLUMNS t " +
                string.Format(System.Globalization.CultureInfo.InvariantCulture,
                    "WHERE t.TABLE_SCHEMA = {0}", "?") +
                string.Format(System.Globalization.CultureInfo.InvariantCulture,
                    " AND t.TABLE_NAME = {0}", "?");
        }

        /// <summary>
        /// Lists every table with IS_VIEW 0 for base tables and 1 for anything else. When
        /// excludeViews is true, only base tables are returned.
        /// </summary>
        protected override string GetDatabaseSummarySql(bool excludeViews)
        {
            var query = "SELECT TABLE_SCHEMA AS SCHEMA_NAME, TABLE_NAME, (CASE WHEN TABLE_TYPE = 'BASE TABLE' THEN 0 ELSE 1 END) AS IS_VIEW FROM INFORMATION_SCHEMA.TABLES";
            if (excludeViews)
            {
                query = query + " WHERE TABLE_TYPE = 'BASE TABLE'";
            }
            query = query + " ORDER BY TABLE_SCHEMA, TABLE_NAME";
            return query;
        }

        /// <summary>
        /// The first ? is always the schema. A second ? for a LIKE pattern is added only when
        /// tableFilter is not blank, so the number of parameters the caller binds must follow the
        /// same test.
        /// </summary>
        protected override string GetTableListSql(string schemaName, string tableFilter, bool excludeViews)
        {
            var query = string.Format(System.Globalization.CultureInfo.InvariantCulture, "SELECT TABLE_NAME FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_SCHEMA = {0}", "?");
            if (!StringChecker.IsNullOrWhiteSpace(tableFilter))
            {
                query += string.Format(System.Globalization.CultureInfo.InvariantCulture, " AND TABLE_NAME LIKE {0}", "?");
            }
            if (excludeViews)
            {
                query += " AND TABLE_TYPE = 'BASE TABLE'";
            }
            query += " ORDER BY TABLE_SCHEMA, TABLE_NAME";
            return query;
        }

        /// <summary>
        /// Adds a ? for a LIKE pattern only when schemaFilter is not blank, so the query takes
        /// either no parameter or one.
        /// </summary>
        protected override string GetSchemaListSql(string schemaFilter)
        {
            var query = "SELECT DISTINCT TABLE_SCHEMA FROM INFORMATION_SCHEMA.TABLES";
            if (!StringChecker.IsNullOrWhiteSpace(schemaFilter))
            {
                query += string.Format(System.Globalization.CultureInfo.InvariantCulture, " WHERE TABLE_SCHEMA LIKE {0}", "?");
            }
            query += " ORDER BY TABLE_SCHEMA";
            return query;
        }

        /// <summary>
        /// Brings the length, precision and scale read from MySQL into the ranges the consumer side
        /// uses, where -1 marks a value that is not set or has no fixed limit.
        /// </summary>
        protected override void CleanUpLengthPrecisionScale(IColumnTypeSpecification column)
        {
            switch (column.DataType)
            {
                case DbType.AnsiString:
                case DbType.Binary:
                case DbType.AnsiStringFixedLength:
                    // Single-byte strings and binary longer than 8000 become -1. For example, a
                    // varchar of 65535 ends up with Length -1, while varchar(255) stays at 255.
                    if (column.Length > 8000)
                    {
                        column.Length = -1;
                    }
                    column.Precision = -1;
                    column.Scale = -1;
                    break;
                case DbType.String:
                case DbType.StringFixedLength:
                    // Unicode strings use half the limit, so anything over 4000 becomes -1.
                    if (column.Length > 4000)
                    {
                        column.Length = -1;
                    }
                    column.Precision = -1;
                    column.Scale = -1;
                    break;
                case DbType.DateTime2:
                case DbType.DateTimeOffset:
                case DbType.Time:
                    // Fractional-second scale is clamped into 0..7: a scale of 9 or -1 becomes 7,
                    // and a scale of 3 stays at 3.
                    if (column.Scale < 0 || column.Scale > 7)
                    {
                        column.Scale = 7;
                    }
                    column.Length = 0;
                    column.Precision = -1;
                    break;
                case DbType.Decimal:
                case DbType.VarNumeric:
                    // Decimal keeps its precision and scale; only the length is cleared.
                    column.Length = 0;
                    break;
                case DbType.Single:
                case DbType.Double:
                    column.Length = 0;
                    column.Scale = -1;
                    break;
                // Object columns are left exactly as read.
                case DbType.Object:
                    break;
                default:
                    // Any other type, such as the integer and date types, carries no length,
                    // precision or scale.
                    column.Length = 0;
                    column.Precision = -1;
                    column.Scale = -1;
                    break;
            }
        }
    }
}
