using System.Collections.Generic;
using System.Data;
using System.Globalization;
using Ixvatro.Languages.Biml.Platform;
using Ixvatro.Utility.DataType;
using Ixvatro.Utility.Database.Specification;
using Ixvatro.Utility.Extensions;

namespace Ixvatro.Utility.Database.Providers
{
    /// <summary>
    /// Dynamically-named class implements a database provider for a MySql Database via ADO.NET.
    /// </summary>
    [DbProvider(InvariantName)]
    public sealed class MySqlAdoNetProvider : DatabaseProvider
    {
        /// <summary>
        /// Invariant name: used to match the .NET provider to the matching DbProviderAttribute(s).
        /// </summary>
        private const string InvariantName = "MySql.Data.MySqlClient";

        /// <summary>
        /// List of information schemas that are not of interest
        /// </summary>
        /// <value>The list of information schemas</value>
        public override IList<string> HiddenSchemaNames
        {
            // A new list is built on every read, so changes made by a caller never reach later
            // queries. The same names are embedded as literals in the summary query.
            get { return new List<string> { "INFORMATION_SCHEMA", "MYSQL", "PERFORMANCE_SCHEMA" }; }
        }

        /// <summary>
        /// The constructor.
        /// </summary>
        /// <param name="connectionString">Informaton required to open a connection to a Mysql Datasource.</param>
        /// <param name="adoNetProvider">The AdoNet Provider\Factory to use.</param>
        /// <param name="dataTypeTarget">The targeting framework scheme for inspecting a data reader.</param>
        public MySqlAdoNetProvider(string connectionString, string adoNetProvider, ConsumerType dataTypeTarget)
            : base(connectionString, adoNetProvider, dataTypeTarget)
        {
            // Both arguments are the fixed MySQL invariant name, so the constructor's
            // adoNetProvider only reaches the base constructor.
            InitializeConnection(InvariantName, InvariantName);
        }

        /// <summary>
        /// MySQL does not support double quote identifiers.  Backtick is the equivalent.
        /// </summary>
        /// <param name="identifier">a database object name part.</param>
        protected override string QuoteIdentifier(string identifier)
        {
            // A backtick inside the name would end the quoted identifier early, so such names are
            // rejected. For example, orders becomes `orders`.
            if (identifier.Contains("`"))
            {
                throw new System.ArgumentException("MySql does not permit backticks to be used in identifiers", "identifier");
            }

            return string.Format(CultureInfo.InvariantCulture, "`{0}`", identifier);
        }

        /// <summary>
        /// Mysql select sql txt.
        /// </summary>
        public override string SelectSql { get { return "SELECT * FROM `{0}`.`{1}`"; } }

        /// <summary>
        /// Returns the grain of SQL that will be used to populate the column defaults for schema.
        /// </summary>
        protected override string PopulateColumnDefaultSql()
        {
            // These are named parameters, bound by name as @schema and @table rather than by
            // position as in the ODBC provider.
            string text = "SELECT "
                          + "    t.COLUMN_DEFAULT, t.TABLE_SCHEMA, t.TABLE_NAME, t.COLUMN_NAME "
                          + "FROM INFORMATION_SCHEMA.COLUMNS t "
                          +
                          string.Format(CultureInfo.InvariantCulture, "WHERE t.TABLE_SCHEMA = {0}", "@schema");
            text += string.Format(CultureInfo.InvariantCulture, " AND t.TABLE_NAME = {0}", "@table");

            return text;
        }

        /// <summary>
        /// Returns the SQL that is used to query the database to retrieve the database summary information.
        /// </summary>
        /// <param name="excludeViews">Determines whether views should be included in the results.</param>
        protected override string GetDatabaseSummarySql(bool excludeViews)
        {
            // The hidden names become one quoted list, e.g.
            // 'INFORMATION_SCHEMA','MYSQL','PERFORMANCE_SCHEMA'. Because the query already has a
            // WHERE, the view filter below appends AND.
            string sql = string.Format("SELECT TABLE_SCHEMA AS SCHEMA_NAME, TABLE_NAME, (CASE WHEN TABLE_TYPE = 'BASE TABLE' THEN 0 ELSE 1 END) AS IS_VIEW FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_SCHEMA NOT IN ('{0}')", string.Join("','", HiddenSchemaNames));

            if (excludeViews)
            {
                sql += " AND TABLE_TYPE = 'BASE TABLE'";
            }

            sql += " ORDER BY TABLE_SCHEMA, TABLE_NAME";

            return sql;
        }

        /// <summary>
        /// Function to return a list of tables for a schema ordered by table name.
        /// </summary>
        /// <param name="schemaName">The name of the schema that contains the tables that should be returned.</param>
        /// <param name="tableFilter">The table filter.</param>
        /// <param name="excludeViews">Determines whether views should be included in the results.</param>
        /// <returns>
        /// a table list selection statement
        /// </returns>
        protected override string GetTableListSql(string schemaName, string tableFilter, bool excludeViews)
        {
            // @schema is always present, while @table is added only for a non-blank filter and is
            // matched with LIKE.
            var sql = string.Format(CultureInfo.InvariantCulture, "SELECT TABLE_NAME FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_SCHEMA = {0}", "@schema");

            if (!tableFilter.IsNullOrWhiteSpace())
            {
                sql += string.Format(CultureInfo.InvariantCulture, " AND TABLE_NAME LIKE {0}", "@table");
            }

            if (excludeViews)
            {
                sql += " AND TABLE_TYPE = 'BASE TABLE'";
            }

            sql += " ORDER BY TABLE_SCHEMA, TABLE_NAME";

            return sql;
        }

        /// <summary>
        /// Function to return a list of schemas for a database.
        /// </summary>
        /// <param name="schemaFilter">The schema filter.</param>
        /// <returns>a schema list selection statement</returns>
        protected override string GetSchemaListSql(string schemaFilter)
        {
            var sql = "SELECT DISTINCT TABLE_SCHEMA FROM INFORMATION_SCHEMA.TABLES";

            if (!schemaFilter.IsNullOrWhiteSpace())
            {
                // The same @schema parameter name carries a LIKE pattern here, not an exact schema
                // name.
                sql += string.Format(CultureInfo.InvariantCulture, " WHERE TABLE_SCHEMA LIKE {0}", "@schema");
            }

            sql += " ORDER BY TABLE_SCHEMA";

            return sql;
        }

        /// <summary>
        /// Returns the SQL to retrieve all column metadata from the information schema as a single sql call.
        /// </summary>
        /// <param name="includedSchemas">A collection of schemas to retrieve.</param>
        /// <param name="includedTables">A collection of tables to include.</param>
        /// <param name="excludeViews">Determines whether views should be excluded.</param>
        /// <remarks>
        /// See: http://dev.mysql.com/doc/refman/5.5/en/columns-table.html
        /// </remarks>
        public override string GetAllTableColumnsSql(IEnumerable<string> includedSchemas,
                                                     IEnumerable<string> includedTables, bool excludeViews)
        {
            // DATA_TYPE_ID is a fixed -1 and compression a fixed 0. CHARACTER_MAXIMUM_LENGTH feeds
            // both CHAR_LENGTH and DATA_LENGTH, so numeric columns report a NULL length.
            // IsAutoIncrement is the 1 or 0 result of the LIKE test.
            var columns = new System.Text.StringBuilder();

            // Build column list
            columns.Append(@"SELECT c.TABLE_SCHEMA AS SCHEMA_NAME, c.TABLE_NAME AS TABLE_NAME, 0 AS ""DATA_COMPRESSION"", c.COLUMN_NAME AS COLUMN_NAME, c.ORDINAL_POSITION AS COLUMN_ID, 
            -1 AS DATA_TYPE_ID, 
            c.DATA_TYPE AS DATA_TYPE, 
            c.CHARACTER_MAXIMUM_LENGTH AS CHAR_LENGTH, c.NUMERIC_PRECISION AS DATA_PRECISION, c.NUMERIC_SCALE AS DATA_SCALE, CASE WHEN (c.IS_NULLABLE = 'YES') THEN 1 ELSE 0 END AS NULLABLE, 
            c.CHARACTER_MAXIMUM_LENGTH AS DATA_LENGTH, 
            c.COLUMN_DEFAULT AS COLUMN_DEFAULT, c.EXTRA LIKE '%auto_increment%' AS IsAutoIncrement, character_set_name AS CharacterSetName");

            // Append all joins to subcatalog views to retrieve all properties
            columns.Append(
                " FROM INFORMATION_SCHEMA.COLUMNS c JOIN INFORMATION_SCHEMA.TABLES t ON t.TABLE_SCHEMA = c.TABLE_SCHEMA AND t.TABLE_NAME = c.TABLE_NAME AND (t.TABLE_TYPE = 'BASE TABLE'");

            // The parenthesis opened in the ON clause holds the TABLE_TYPE test. Views are OR'ed
            // in only when not excluded, and the closing parenthesis below keeps that OR inside
            // the join condition.
            if (!excludeViews)
            {
                columns.Append(" OR t.TABLE_TYPE = 'VIEW'");
            }

            columns.Append(") ");

            // The filter comes after the join's closing parenthesis, so it applies to the whole
            // result. The following ORDER BY on ORDINAL_POSITION keeps each table's columns in
            // their defined order.
            columns.Append(GetWhereClause(includedSchemas, includedTables, "c.TABLE_SCHEMA", "c.TABLE_NAME"));

            // Order results for easier parsing
            columns.Append(" ORDER BY c.TABLE_SCHEMA, c.TABLE_NAME, c.ORDINAL_POSITION");


            return columns.ToString();
        }

        /// <summary>
        /// Returns the SQL for this database to retrieve table and view constraints.
        /// </summary>
        protected override string RetrieveConstraintSql(IEnumerable<string> includedSchemas,
                                                        IEnumerable<string> includedTables)
        {
            // The primary key name 'PRIMARY' is not distinct across tables, so it is renamed
            // pk_<schema>_<table>; for example sales.orders becomes pk_sales_orders. The
            // referenced unique-constraint name is rewritten the same way from
            // REFERENCED_TABLE_NAME so foreign keys point at the renamed key. The inner join drops
            // constraints with no key columns. The left join keeps non-foreign-key constraints,
            // with their referenced schema and name as ''.
            return "SELECT DISTINCT"
                   +
                   "\t  CASE WHEN UPPER(COALESCE(con.CONSTRAINT_NAME, '')) = 'PRIMARY' THEN CONCAT_WS('_','pk',COALESCE(con.CONSTRAINT_SCHEMA, ''),COALESCE(con.TABLE_NAME, '')) ELSE con.CONSTRAINT_NAME END AS CONSTRAINT_NAME "
                   + "    , con.CONSTRAINT_SCHEMA "
                   + "\t, con.CONSTRAINT_TYPE "
                   + "    , con.TABLE_SCHEMA "
                   + "    , con.TABLE_NAME "
                   + "\t, ku.COLUMN_NAME "
                   + "\t, ku.ORDINAL_POSITION "
                   + "\t, COALESCE(fks.UNIQUE_CONSTRAINT_SCHEMA, '') AS UNIQUE_CONSTRAINT_SCHEMA "
                   + "\t, CASE WHEN UPPER(COALESCE(fks.UNIQUE_CONSTRAINT_NAME, '')) = 'PRIMARY' THEN CONCAT_WS('_','pk',COALESCE(fks.UNIQUE_CONSTRAINT_SCHEMA, ''),COALESCE(fks.REFERENCED_TABLE_NAME, '')) ELSE COALESCE(fks.UNIQUE_CONSTRAINT_NAME, '') END AS UNIQUE_CONSTRAINT_NAME "
                   + "\t, COALESCE(ku.ORDINAL_POSITION, -1) AS ORDINAL_POSITION "
                   + "FROM INFORMATION_SCHEMA.TABLE_CONSTRAINTS con "
                   + "\tINNER JOIN INFORMATION_SCHEMA.KEY_COLUMN_USAGE ku "
                   + "\t\tON (con.CONSTRAINT_SCHEMA = ku.CONSTRAINT_SCHEMA "
                   + "\t\t\tAND con.TABLE_NAME = ku.TABLE_NAME "
                   + "\t\t\tAND con.CONSTRAINT_NAME = ku.CONSTRAINT_NAME) "
                   + "    LEFT OUTER JOIN INFORMATION_SCHEMA.REFERENTIAL_CONSTRAINTS fks "
                   + "        ON (con.CONSTRAINT_SCHEMA = fks.CONSTRAINT_SCHEMA "
                   + "\t\t\tAND con.TABLE_NAME = fks.TABLE_NAME "
                   + "            AND con.CONSTRAINT_NAME = fks.CONSTRAINT_NAME) "
                   + GetWhereClause(includedSchemas, includedTables, "con.TABLE_SCHEMA", "con.TABLE_NAME")
                   + "ORDER BY  "
                   + "\t  CONSTRAINT_NAME "
                   + "\t, ku.ORDINAL_POSITION ";
        }

        /// <summary>
        /// Returns the SQL for this database to retrieve index metadata.
        /// </summary>
        protected override string RetrieveIndexSql(IEnumerable<string> includedSchemas,
                                                   IEnumerable<string> includedTables)
        {
            // STATISTICS has one row per index column, and DISTINCT collapses these to one row per
            // index and table. Uniqueness comes from NON_UNIQUE = 0, and fill factor,
            // duplicate-key and clustered flags are constant 0. A primary key index keeps the name
            // PRIMARY here, unlike in the constraint query.
            return @"SELECT DISTINCT
                  INDEX_NAME 
                , 0 AS INDEX_FILL_FACTOR 
                , 0 AS INDEX_IGNORE_DUP_KEY 
                , 0 AS INDEX_IS_CLUSTERED 
                , CASE WHEN (NON_UNIQUE = 0) THEN 1 ELSE 0 END AS INDEX_IS_UNIQUE 
                , TABLE_SCHEMA AS SCHEMA_NAME 
                , TABLE_NAME  
                , NULL AS FILTER_DEFINITION  
                FROM INFORMATION_SCHEMA.STATISTICS " + GetWhereClause(includedSchemas, includedTables, "TABLE_SCHEMA", "TABLE_NAME");
        }

        /// <summary>
        /// Returns the SQL for this database to retrieve index column metadata.
        /// </summary>
        protected override string RetrieveIndexColumnsSql(string schemaName, string tableName, string indexName)
        {
            // Names are embedded as escaped literals rather than parameters. SEQ_IN_INDEX keeps
            // columns in index key order, and every column is reported ascending and not included.
            return @"select
                    INDEX_NAME
                    , 0 AS COLUMN_IS_INCLUDED
                    , COLUMN_NAME
                    , TABLE_NAME
                    , TABLE_SCHEMA AS SCHEMA_NAME
                    , 1 AS COLUMN_IS_ASC
                    FROM INFORMATION_SCHEMA.STATISTICS " +
                    string.Format(CultureInfo.InvariantCulture, " WHERE INDEX_NAME = '{0}'", EscapeSqlLiteral(indexName)) +
                    string.Format(CultureInfo.InvariantCulture, " AND TABLE_NAME = '{0}'", EscapeSqlLiteral(tableName)) +
                    string.Format(CultureInfo.InvariantCulture, " AND TABLE_SCHEMA = '{0}'", EscapeSqlLiteral(schemaName)) +
                    @"   ORDER BY
                        TABLE_SCHEMA, TABLE_NAME, INDEX_NAME, SEQ_IN_INDEX ";
        }

        /// <summary>
        /// Doubles single quotes so the value can be embedded in a quoted SQL string literal.
        /// </summary>
        private static string EscapeSqlLiteral(string value)
        {
            // Doubling quotes keeps the literal closed; for example O'Brien becomes O''Brien.
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Returns the SQL for this database to retrieve view metadata.
        /// </summary>
        protected override string RetrieveViewSql(IEnumerable<string> includedSchemas, IEnumerable<string> includedTables)
        {
            // Opaque metadata, check option and schema binding are constant 1 for every view
            // rather than read from the server.
            return @"SELECT
                      TABLE_SCHEMA AS TABLE_SCHEMA
                    , TABLE_NAME AS TABLE_NAME
                    , 1 AS OPAQUE_METADATA
                    , 1 AS CHECK_OPTION
                    , 1 AS SCHEMA_BOUND
                    , VIEW_DEFINITION AS DEFINITION
                    FROM INFORMATION_SCHEMA.VIEWS " + GetWhereClause(includedSchemas, includedTables, "TABLE_SCHEMA", "TABLE_NAME");
        }

        /// <summary>
        /// This always throws NotSupportedException. The per-table PopulateColumnDefaultSql is the
        /// only column-default query this provider builds.
        /// </summary>
        protected override string PopulateAllColumnsDefaultSql(IEnumerable<string> includedSchemas,
                                                               IEnumerable<string> includedTables)
        {
            throw new System.NotSupportedException("Rapid import not yet supported for this database provider.");
        }

        /// <summary>
        /// Postprocesses the column.
        /// </summary>
        /// <param name="schema">The schema.</param>
        /// <param name="table">The table.</param>
        /// <param name="columnTypeSpecification">The column.</param>
        /// <param name="timeOut">The time out.</param>
        protected override void PostProcessColumn(SchemaSpecification schema, TableSpecification table,
                                                  IColumnTypeSpecification columnTypeSpecification, int? timeOut)
        {
            // Order matters: the cleanup reads DataType and rewrites Length, Precision and Scale,
            // so it acts on what base post-processing leaves behind.
            base.PostProcessColumn(schema, table, columnTypeSpecification, timeOut);
            CleanUpLengthPrecisionScale(columnTypeSpecification);
        }

        /// <summary>
        /// Get the DbType that corresponds to the column type
        /// </summary>
        /// <param name="columnTypeSpecification"></param>
        public override DbType? GetColumnDbType(IColumnTypeSpecification columnTypeSpecification)
        {
            // With no raw type the base mapping decides. Otherwise the raw type is upper-cased, so
            // the server's letter case does not matter.
            if (columnTypeSpecification.RawDataType == null)
            {
                return base.GetColumnDbType(columnTypeSpecification);
            }

            // This is fixed to true, so every character type maps to a Unicode DbType.
            var useUnicode = true; // We assume unicode here

            // Note that character and varbinary types are not null terminated (BINARY_ZERO_TERMINATED = FALSE).  
            // This means we do not need to compensate for an extra NUL character at the end that needs to be stripped off.
            switch (columnTypeSpecification.RawDataType.ToUpperInvariant())
            {
                case "BIT":
                    return DbType.Byte;

                case "BOOL":
                case "BOOLEAN":
                    return DbType.Boolean;

                case "TINYINT":
                    return DbType.SByte;

                case "SMALLINT":
                    return DbType.Int16;

                // There is no three-byte DbType, so MEDIUMINT shares Int32.
                case "MEDIUMINT":
                    return DbType.Int32;

                case "INT":
                case "INTEGER":
                    return DbType.Int32;

                case "BIGINT":
                    return DbType.Int64;

                case "DECIMAL":
                case "DEC":
                    return DbType.Decimal;

                case "FLOAT":
                    return DbType.Single;

                case "DOUBLE":
                case "DOUBLE PRECISION":
                    return DbType.Double;

                case "DATE":
                    return DbType.Date;

                case "DATETIME":
                    return DbType.DateTime;

                case "TIMESTAMP":
                    return DbType.DateTime2;

                // YEAR is read as a Date, not as an integer.
                case "YEAR":
                    return DbType.Date;

                case "CHAR":
                    return useUnicode ? DbType.StringFixedLength : DbType.AnsiStringFixedLength;
                case "VARCHAR":
                    return useUnicode ? DbType.String : DbType.AnsiString;
                case "BINARY":
                    return DbType.Binary;

                case "VARBINARY":
                    return DbType.Binary;

                // The match is on the exact name, so TINYBLOB, MEDIUMBLOB, LONGBLOB, MEDIUMTEXT
                // and LONGTEXT fall to the default and become Object.
                case "BLOB":
                    return DbType.Binary;

                case "TEXT":
                    // Only TEXT rewrites Length, overriding the length read from the server with
                    // -1. All other types keep the server value.
                    columnTypeSpecification.Length = -1;
                    return useUnicode ? DbType.String : DbType.AnsiString;

                // ENUM and SET values are read as plain strings.
                case "ENUM":
                case "SET":
                    return useUnicode ? DbType.String : DbType.AnsiString;

                // Every raw type not listed above becomes Object.
                default:
                    return DbType.Object;
            }
        }

        /// <summary>
        /// Hook for patching SSIS external metadata; it currently makes no changes.
        /// </summary>
        /// <param name="componentTypeName">The component type name.</param>
        /// <param name="ssisDataType">SSIS type to restore.</param>
        /// <param name="length">The column length.</param>
        /// <param name="precision">The column precision.</param>
        /// <param name="scale">The column scale.</param>
        /// <param name="ssisVersion">The target SSIS version.</param>
        public void PatchSsisExternalMetadata(string componentTypeName, SsisDataType ssisDataType, int length, int precision, int scale, SsisVersion ssisVersion)
        {
        }
    }
}
