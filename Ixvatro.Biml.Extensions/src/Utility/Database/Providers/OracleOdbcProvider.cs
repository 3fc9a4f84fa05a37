/*
 * Builds Oracle data-dictionary queries and maps Oracle column metadata to DbType and SSIS types,
 * for a database provider reached through ODBC. Several query builders (indexes, constraints,
 * views, column defaults, table columns) pass their filters to GetWhereClause, which turns schema
 * and table lists into IN lists of UNISTR literals. Other builders either embed values escaped by
 * EscapeSqlLiteral or leave :schema and :table placeholders for the caller to bind.
 * ParseCommandSchemaTable turns a result-set schema DataTable into column specifications.
 * GetColumnDbType then picks a DbType from the numeric provider type, or from the raw type name
 * when that is -1, and ConvertToSsisDataType picks the SSIS type, rewriting length, precision and
 * scale on the column as it goes.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using Ixvatro.Utility.Database;
using Ixvatro.Utility.Database.Specification;
using Ixvatro.Utility.Extensions;
using Ixvatro.Utility.DataType;

namespace Ixvatro.Utility.Database.Providers
{
    /// <summary>
    /// Oracle provider
    /// </summary>
    [DbProvider("System.Data.Odbc.OdbcConnection", null, ProviderType.Any)]
    [DbProvider("System.Data.Odbc.OdbcConnection", null, ProviderType.Odbc)]
    [DbProvider("System_Data_Odbc", null, ProviderType.Any)]
    [DbProvider("System_Data_Odbc", "SQLOLEDB", ProviderType.Any)]
    public class OracleOdbcProvider : DatabaseProvider
    {
        /// <summary>
        /// ADO.NET invariant name handed to InitializeConnection alongside the provider string the
        /// caller supplied.
        /// </summary>
        private const string InvariantName = "System.Data.Odbc";

        /// <summary>
        /// Oracle Provider constructor
        /// </summary>
        /// <param name="connectionString">Connection string</param>
        public OracleOdbcProvider(string connectionString, string adoNetProvider, ConsumerType dataTypeTarget)
            : base(connectionString, adoNetProvider, dataTypeTarget)
        {
            // Runs after the base constructor has stored the connection string, provider and
            // target, so the connection is set up from the caller's provider name plus the fixed
            // ODBC invariant name.
            InitializeConnection(adoNetProvider, InvariantName);
        }

        /// <summary>
        /// Returns a SQL statement that provides a summary listing of database objects
        /// </summary>
        protected override string GetDatabaseSummarySql(bool excludeViews)
        {
            // Tables are tagged IS_VIEW 0 and, when views are included, views are tagged 1, so
            // callers can tell the two apart in one combined result.
            var sql =
            "SELECT OWNER AS SCHEMA_NAME, TABLE_NAME, 0 AS IS_VIEW FROM ALL_TABLES";

            if (!excludeViews)
            {
                // UNION ALL keeps duplicates, which is harmless here because a name cannot be both
                // a table and a view under the same owner in these dictionary views.
                sql += " UNION ALL SELECT OWNER AS SCHEMA_NAME, VIEW_NAME AS TABLE_NAME, 1 AS IS_VIEW FROM ALL_VIEWS";
            }

            // Appended last so the ORDER BY sorts the whole union rather than only the view
            // branch.
            sql += " ORDER BY SCHEMA_NAME, TABLE_NAME";
            return sql;
        }

        /// <summary>
        /// Oracle-supplied owners that callers can leave out of schema listings.
        /// </summary>
        public override IList<string> HiddenSchemaNames
        {
            get
            {
                // A new list is built on every call, so a caller that edits the returned list does
                // not change what later callers receive.
                return new List<string>
                       {
                           "CTXSYS",
                           "FLOWS_FILES",
                           "MDSYS",
                           "SYS",
                           "SYSTEM",
                           "XDB"
                       };
            }
        }

        /// <summary>
        /// Retrieves index SQL
        /// </summary>
        protected override string RetrieveIndexSql(IEnumerable<string> includedSchemas, IEnumerable<string> includedTables)
        {
            // Fill factor comes from PCT_FREE and clustered means the index belongs to a CLUSTER
            // table; ignore-dup-key and filter definition have no counterpart here and are
            // returned as 0 and NULL so the column set matches other providers. With empty filters
            // GetWhereClause adds nothing and every visible index is returned.
            return
                "SELECT " +
                "      INDEX_NAME " +
                "    , PCT_FREE AS INDEX_FILL_FACTOR " +
                "    , 0 AS INDEX_IGNORE_DUP_KEY " +
                "    , CASE WHEN (TABLE_TYPE = 'CLUSTER') THEN 1 ELSE 0 END AS INDEX_IS_CLUSTERED " +
                "    , CASE WHEN (UNIQUENESS = 'UNIQUE') THEN 1 ELSE 0 END AS INDEX_IS_UNIQUE " +
                "    , TABLE_OWNER AS SCHEMA_NAME " +
                "    , TABLE_NAME  " +
                "    , NULL AS FILTER_DEFINITION  " +
                "    FROM SYS.ALL_INDEXES " +
                GetWhereClause(includedSchemas, includedTables, "TABLE_OWNER", "TABLE_NAME")
                ;
        }

        /// <summary>
        /// Returns the index columns for a given index.
        /// </summary>
        /// <param name="schemaName">Name of the schema that the index belongs to.</param>
        /// <param name="tableName">Name of the table that the index belongs to.</param>
        /// <param name="indexName">Name of the index to retrieve the columns for.</param>
        protected override string RetrieveIndexColumnsSql(string schemaName, string tableName, string indexName)
        {
            // COLUMN_IS_ASC is 1 only when DESCEND is 'ASC'. COLUMN_POSITION keeps the key columns
            // in index order.
            return
                "select " +
                "      INDEX_NAME " +
                "    , 0 AS COLUMN_IS_INCLUDED " +
                "    , COLUMN_NAME " +
                "    , TABLE_NAME " +
                "    , TABLE_OWNER AS SCHEMA_NAME " +
                "    , CASE WHEN (DESCEND = 'ASC') THEN 1 ELSE 0 END AS COLUMN_IS_ASC " +
                "    FROM SYS.ALL_IND_COLUMNS " +
                string.Format(CultureInfo.InvariantCulture, " WHERE INDEX_NAME = '{0}'", EscapeSqlLiteral(indexName)) +
                string.Format(CultureInfo.InvariantCulture, " AND TABLE_NAME = '{0}'", EscapeSqlLiteral(tableName)) +
                string.Format(CultureInfo.InvariantCulture, " AND TABLE_OWNER = '{0}'", EscapeSqlLiteral(schemaName)) +
                "    ORDER BY " +
                "        TABLE_OWNER, TABLE_NAME, INDEX_NAME, COLUMN_POSITION ";
        }

        /// <summary>
        /// Builds the SQL statement used to retrieve the constraints in a database.
        /// </summary>
        /// <returns>A SQL statement to retrieve the constraints in a database.</returns>
        protected override string RetrieveConstraintSql(IEnumerable<string> includedSchemas, IEnumerable<string> includedTables)
        {
            // Only primary, unique and foreign keys are kept, which is why the CASE has an empty
            // ELSE. The LEFT JOIN keeps a constraint even without column rows, in which case
            // COLUMN_NAME is NULL and ORDINAL_POSITION falls back to -1. forceLeadingAnd is true
            // because the WHERE already exists, so filters arrive as " AND ...". For a foreign
            // key, UNIQUE_CONSTRAINT_SCHEMA and UNIQUE_CONSTRAINT_NAME name the referenced key;
            // for other keys they are empty strings.
            return
                "SELECT " +
                "\t  con.CONSTRAINT_NAME " +
                "\t, con.OWNER AS CONSTRAINT_SCHEMA " +
                "\t, CASE con.CONSTRAINT_TYPE " +
                "\t    WHEN 'P' THEN 'PRIMARY KEY' " +
                "\t    WHEN 'U' THEN 'UNIQUE KEY' " +
                "\t    WHEN 'R' THEN 'FOREIGN KEY' " +
                "\t    ELSE '' " +
                "\t  END AS CONSTRAINT_TYPE " +
                "    , con.OWNER AS TABLE_SCHEMA " +
                "    , con.TABLE_NAME " +
                "\t, col_usage.COLUMN_NAME " +
                "\t, COALESCE(con.R_OWNER, '') AS UNIQUE_CONSTRAINT_SCHEMA " +
                "\t, COALESCE(con.R_CONSTRAINT_NAME, '') AS UNIQUE_CONSTRAINT_NAME " +
                "\t, COALESCE(col_usage.POSITION, -1) AS ORDINAL_POSITION " +
                "FROM " +
                "\tALL_CONSTRAINTS con " +
                "\tLEFT JOIN ALL_CONS_COLUMNS col_usage " +
                "\t\tON (con.OWNER = col_usage.OWNER " +
                "\t\t\tAND con.CONSTRAINT_NAME = col_usage.CONSTRAINT_NAME) " +
                "WHERE " +
                " con.CONSTRAINT_TYPE IN ('P', 'U', 'R')" +
                GetWhereClause(includedSchemas, includedTables, "con.OWNER", "con.TABLE_NAME", true) +
                "ORDER BY  " +
                "\t  con.CONSTRAINT_NAME " +
                "\t, col_usage.POSITION ";
        }

        /// <summary>
        /// Builds the SQL statement used to retrieve the default value of a column
        /// </summary>
        /// <returns>A SQL statement to retrieve the default value of a column.</returns>
        protected override string PopulateColumnDefaultSql()
        {
            // Unlike most builders here, the schema and table are not embedded: the statement
            // carries :schema and :table placeholders, so the caller must bind both before running
            // it.
            return
                "SELECT " +
                "    t.DATA_DEFAULT AS COLUMN_DEFAULT, t.OWNER AS TABLE_SCHEMA, t.TABLE_NAME, t.COLUMN_NAME " +
                "FROM ALL_TAB_COLUMNS t " +
                string.Format(CultureInfo.InvariantCulture, "WHERE t.OWNER = {0}", ":schema") +
                string.Format(CultureInfo.InvariantCulture, " AND t.TABLE_NAME = {0}", ":table");
        }

        /// <summary>
        /// Builds SQL statement to get list of schemas
        /// </summary>
        protected override string GetSchemaListSql(string schemaFilter)
        {
            // The inner UNION ALL lists an owner once per table and once per view; the GROUP BY
            // added below collapses that to one row per owner.
            var sql = "SELECT OWNER AS TABLE_SCHEMA FROM (SELECT OWNER FROM ALL_TABLES UNION ALL SELECT OWNER FROM ALL_VIEWS)";
            // When the filter is blank no placeholder is added, so the caller must bind :schema
            // only when it passed a non-blank filter. The bound value is used as a LIKE pattern,
            // so any wildcards come from the caller.
            if (!schemaFilter.IsNullOrWhiteSpace())
            {
                sql += string.Format(CultureInfo.InvariantCulture, " WHERE OWNER LIKE {0}", ":schema");
            }

            // GROUP BY has to follow the optional WHERE, which is why the filter is appended in
            // between.
            sql += " GROUP BY OWNER";
            sql += " ORDER BY OWNER";
            return sql;
        }

        /// <summary>
        /// Provides a where clause for queries against system catalog views, with optional name filtering.
        /// </summary>
        /// <param name="includedSchemas">List of schemas to include.</param>
        /// <param name="includedTables">List of tables to include.</param>
        /// <param name="schemaNameField">Name of the field in the system catalog view representing the schema name.</param>
        /// <param name="tableNameField">Name of the field in the system catalog view representing the table name.</param>
        /// <returns>A where clause filtered down to the specified tables and schemas.</returns>
        protected override string GetWhereClause(IEnumerable<string> includedSchemas, IEnumerable<string> includedTables,
            string schemaNameField, string tableNameField)
        {
            // Same as the five-argument overload with forceLeadingAnd false, so the first filter
            // opens with WHERE.
            return GetWhereClause(includedSchemas, includedTables, schemaNameField, tableNameField, false);
        }

        /// <summary>
        /// Returns an empty string when both lists are null or empty, which leaves the surrounding
        /// query unfiltered. Set forceLeadingAnd when the query already has a WHERE. Example with
        /// schemas HR and SALES and no tables: " WHERE OWNER IN (UNISTR('HR'),UNISTR('SALES'))".
        /// </summary>
        protected override string GetWhereClause(IEnumerable<string> includedSchemas, IEnumerable<string> includedTables,
            string schemaNameField, string tableNameField, bool forceLeadingAnd)
        {
            var sb = new StringBuilder();
            // Records whether a schema condition was written, so that a table condition joins it
            // with AND instead of opening a second WHERE.
            bool hasSchemaFilter = false;

            if (includedSchemas != null && includedSchemas.Any())
            {
                hasSchemaFilter = true;
                sb.Append(forceLeadingAnd ? " AND " : " WHERE ");
                // Each schema name has its single quotes doubled and is wrapped in its own UNISTR
                // call; joining with "'),UNISTR('" supplies the closing and opening quotes between
                // items.
                sb.AppendFormat(
                    CultureInfo.InvariantCulture
                    , "{0} IN (UNISTR('{1}'))"
                    , schemaNameField
                    , string.Join("'),UNISTR('", includedSchemas.Select(s => EscapeSqlLiteral(s)).ToArray()));
            }

            // The table condition is built independently of the schema condition, so the two can
            // combine as schema IN (...) AND table IN (...).
            if (includedTables != null && includedTables.Any())
            {
                if (forceLeadingAnd || hasSchemaFilter)
                {
                    sb.Append(" AND ");
                }
                else
                {
                    sb.Append(" WHERE ");
                }

                // Only the first entry is checked, so every entry is expected to share its form:
                // either all "[schema].[table]" or all bare table names.
                if (includedTables.First().Contains("].["))
                {
                    // Builds "[OWNER].[TABLE]" from the two fields so that it compares with
                    // entries such as "[HR].[EMP]", which keeps a same-named table under another
                    // owner from matching.
                    sb.AppendFormat(
                        CultureInfo.InvariantCulture
                        , "'[' || {0} || '].[' || {1} || ']' IN (UNISTR('{2}'))"
                        , schemaNameField
                        , tableNameField
                        , string.Join("'),UNISTR('", includedTables.Select(t => EscapeSqlLiteral(t)).ToArray()));
                }
                else
                {
                    // Bare names are matched on the table field only, so EMP matches EMP under
                    // every schema that passes the schema filter.
                    sb.AppendFormat(
                        CultureInfo.InvariantCulture
                        , "{0} IN (UNISTR('{1}'))"
                        , tableNameField
                        , string.Join("'),UNISTR('", includedTables.Select(t => EscapeSqlLiteral(t)).ToArray()));
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Fetches the defaults of every column matching the filters in one query, as opposed to
        /// PopulateColumnDefaultSql, which handles one bound table at a time.
        /// </summary>
        protected override string PopulateAllColumnsDefaultSql(IEnumerable<string> includedSchemas,
            IEnumerable<string> includedTables)
        {
            // No ORDER BY is added, so the caller should not rely on row order.
            var sb = new StringBuilder();

            sb.Append(
                "SELECT t.DATA_DEFAULT AS COLUMN_DEFAULT, t.OWNER AS SCHEMA_NAME, t.TABLE_NAME, t.COLUMN_NAME FROM ALL_TAB_COLUMNS t ");

            sb.Append(GetWhereClause(includedSchemas, includedTables, "t.OWNER", "t.TABLE_NAME"));

            return sb.ToString();
        }

        /// <summary>
        /// DATA_TYPE is returned twice, once as DATA_TYPE_ID, so the type name serves as the type
        /// identifier. DATA_COMPRESSION and IsAutoIncrement are always 0. NULLABLE becomes 1 only
        /// for 'Y'. DATA_LENGTH takes DATA_LENGTH when CHAR_USED is NULL, otherwise CHAR_LENGTH.
        /// </summary>
        public override string GetAllTableColumnsSql(IEnumerable<string> includedSchemas
            , IEnumerable<string> includedTables
            , bool excludeViews)
        {
            var sb = new StringBuilder();

            sb.Append(
                "SELECT ALL_TAB_COLUMNS.OWNER AS SCHEMA_NAME, ALL_TAB_COLUMNS.TABLE_NAME, 0 AS \"DATA_COMPRESSION\", COLUMN_NAME, COLUMN_ID, DATA_TYPE AS DATA_TYPE_ID, DATA_TYPE, CHAR_LENGTH, DATA_PRECISION, DATA_SCALE, CASE WHEN NULLABLE = 'Y' THEN 1 ELSE 0 END AS NULLABLE, DATA_DEFAULT AS COLUMN_DEFAULT, 0 AS IsAutoIncrement, CASE WHEN CHAR_USED IS NULL THEN DATA_LENGTH ELSE CHAR_LENGTH END AS DATA_LENGTH FROM ALL_TAB_COLUMNS");

            // The inner join to ALL_TABLES drops every row whose owner and name have no table,
            // which is how view columns are left out.
            if (excludeViews)
            {
                sb.Append(
" JOIN ALL_TABLES ON ALL_TAB_COLUMNS.OWNER = ALL_TABLES.OWNER AND ALL_TAB_COLUMNS.TABLE_NAME = ALL_TABLES.TABLE_NAME ");
            }

            // Field names are fully qualified because, after the join, OWNER and TABLE_NAME exist
            // in both views and would be ambiguous.
            sb.Append(GetWhereClause(includedSchemas, includedTables, "ALL_TAB_COLUMNS.OWNER", "ALL_TAB_COLUMNS.TABLE_NAME"));

            // COLUMN_ID keeps the columns of each table in their declared order.
            sb.Append(" ORDER BY ALL_TAB_COLUMNS.OWNER, ALL_TAB_COLUMNS.TABLE_NAME, COLUMN_ID");

            return sb.ToString();
        }

        /// <summary>
        /// Builds SQL statement to get list of tables/views in a schema.
        /// </summary>
        /// <param name="schemaName">Schema name</param>
        protected override string GetTableListSql(string schemaName, string tableFilter, bool excludeViews)
        {
            // The schema is embedded as an escaped literal rather than bound, so O'NEIL becomes
            // 'O''NEIL'.
            var sql = string.Format(CultureInfo.InvariantCulture, "SELECT OWNER AS SCHEMA_NAME, TABLE_NAME FROM ALL_TABLES WHERE OWNER = '{0}'", EscapeSqlLiteral(schemaName));

            // The same escaped filter is applied as a LIKE pattern to tables here and to views
            // below, so both branches return the same name subset.
            if (!tableFilter.IsNullOrWhiteSpace())
            {
                sql += string.Format(CultureInfo.InvariantCulture, " AND TABLE_NAME LIKE '{0}'", EscapeSqlLiteral(tableFilter));
            }

            // The views branch repeats the owner and name conditions, because each SELECT in a
            // UNION ALL has its own WHERE.
            if (!excludeViews)
            {
                sql += " UNION ALL ";
                sql += string.Format(CultureInfo.InvariantCulture, "SELECT OWNER AS SCHEMA_NAME, VIEW_NAME AS TABLE_NAME FROM ALL_VIEWS WHERE OWNER = '{0}'", EscapeSqlLiteral(schemaName));

                if (!tableFilter.IsNullOrWhiteSpace())
                {
                    sql += string.Format(CultureInfo.InvariantCulture,
" AND VIEW_NAME LIKE '{0}'", EscapeSqlLiteral(tableFilter));
                }
            }

            // Placed after both branches so the sort covers the combined list.
            sql += " ORDER BY SCHEMA_NAME, TABLE_NAME";

            return sql;
        }

        /// <summary>
        /// Builds the SQL statement used to retrieve the views in a database.
        /// </summary>
        /// <returns>A SQL statement to retrieve the views in a database.</returns>
        protected override string RetrieveViewSql(IEnumerable<string> includedSchemas, IEnumerable<string> includedTables)
        {
            // OPAQUE_METADATA, CHECK_OPTION and SCHEMA_BOUND are constant 1 rather than read from
            // the catalog. DEFINITION is the stored view text from ALL_VIEWS.TEXT.
            return
                "SELECT " +
                "      ALL_VIEWS.OWNER AS TABLE_SCHEMA " +
                "    , ALL_VIEWS.VIEW_NAME AS TABLE_NAME " +
                "    , 1 AS OPAQUE_METADATA " +
                "    , 1 AS CHECK_OPTION " +
                "    , 1 AS SCHEMA_BOUND " +
                "    , ALL_VIEWS.TEXT AS DEFINITION " +
                "    FROM SYS.ALL_VIEWS " +
                GetWhereClause(includedSchemas, includedTables, "ALL_VIEWS.OWNER", "ALL_VIEWS.VIEW_NAME");
        }

        /// <summary>
        /// Builds one specification per schema-table row. The direct casts of ColumnName,
        /// ColumnOrdinal and DataType throw if a row holds DBNull or another type there. Numeric
        /// fields that are null become -1. IsLong, IsUnique and IsKey that are null become false,
        /// and AllowDBNull that is null becomes true.
        /// </summary>
        protected override IList<IColumnTypeSpecification> ParseCommandSchemaTable(DataTable schemaTable, int? timeOut)
        {
            var result = new List<IColumnTypeSpecification>();

            // IsByteSemantic is optional in the schema table, so its index is looked up once; -1
            // means absent, and every row then gets false for it.
            int isByteSemanticIndex = schemaTable.Columns.IndexOf("IsByteSemantic");

            // A ProviderType of -1 from a null value later makes GetColumnDbType fall back to the
            // raw type name instead of the numeric table.
            result.AddRange(schemaTable.Rows.Cast<DataRow>().Select(row => new ColumnTypeSpecification(
                this,
                (string)row["ColumnName"],
                (int)row["ColumnOrdinal"],
                (Type)row["DataType"],
                row.IsNull("ProviderType") ? -1 : DatabaseHelpers.SafeConvertInt32(row["ProviderType"]),
                !row.IsNull("IsLong") && DatabaseHelpers.SafeConvertBoolean(row["IsLong"]),
                row.IsNull("ColumnSize") ? -1 : DatabaseHelpers.SafeConvertInt32(row["ColumnSize"]),
                row.IsNull("NumericPrecision") ? -1 : DatabaseHelpers.SafeConvertInt32(row["NumericPrecision"]),
                row.IsNull("NumericScale") ? -1 : DatabaseHelpers.SafeConvertInt32(row["NumericScale"]),
                row.IsNull("AllowDBNull") || DatabaseHelpers.SafeConvertBoolean(row["AllowDBNull"]),
                false,
                !row.IsNull("IsUnique") && DatabaseHelpers.SafeConvertBoolean(row["IsUnique"]),
                !row.IsNull("IsKey") && DatabaseHelpers.SafeConvertBoolean(row["IsKey"]),
                false,
                isByteSemanticIndex >= 0 && !row.IsNull(isByteSemanticIndex) && DatabaseHelpers.SafeConvertBoolean(row[isByteSemanticIndex]),
                false,
                string.Empty,
                null)));

            return result;
        }

        /// <summary>
        /// Obtains the <see cref="DbType">DbType</see> of the column.
        /// </summary>
        /// <param name="columnTypeSpecification">Column to obtain the <see cref="DbType">DbType</see> for.</param>
        public override DbType? GetColumnDbType(IColumnTypeSpecification columnTypeSpecification)
        {
            // Copied into locals because ToDbTypeFromOracleDbType takes them by ref; afterwards
            // precision and scale are written back to the column, but length is not.
            var length = columnTypeSpecification.Length;
            var precision = columnTypeSpecification.Precision;
            var scale = columnTypeSpecification.Scale;

            // -1 is the value ParseCommandSchemaTable stores when the schema row has no
            // ProviderType.
            if (columnTypeSpecification.ProviderType != -1)
            {
                var result = ToDbTypeFromOracleDbType(
                    columnTypeSpecification.ProviderType, 
                    ref length, 
                    ref precision, 
                    ref scale, 
                    columnTypeSpecification.IsByteSemantic);
                
                // Writes back any zeroing done by the mapping, for example precision and scale set
                // to 0 when a small whole number becomes Byte.
                columnTypeSpecification.Precision = precision;
                columnTypeSpecification.Scale = scale;

                return result;
            }

            {
                // Fallback that maps from the raw type name and SizeInBytes. Its precision and
                // scale adjustments are written back the same way as in the branch above.
                var result = DataTypeConversion.ToDbTypeFromOracleDataType(
                    columnTypeSpecification.RawDataType, 
                    columnTypeSpecification.SizeInBytes, 
                    false, 
                    ref precision, 
                    ref scale);

                columnTypeSpecification.Precision = precision;
                columnTypeSpecification.Scale = scale;

                return result;
            }
        }

        /// <summary>
        /// Maps the numeric provider type codes to DbType through a fixed table, returning String
        /// for any code not listed. Only code 107 reads or changes the ref arguments;
        /// isByteSemantic does not affect any result.
        /// </summary>
        public DbType ToDbTypeFromOracleDbType(int oracleDbType, ref int length, ref int precision, ref int scale, bool isByteSemantic)
        {
            // https://docs.oracle.com/en/database/oracle/oracle-data-access-components/12.2/odpnt/featOraCommand.html#GUID-E2326912-0FE2-4185-BF6D-579F84090E1E
            switch (oracleDbType)
            {
                case 101:
                    return DbType.Binary;
                case 102:
                    return DbType.Binary;
                case 103:
                    return DbType.Byte;
                case 104:
                    return DbType.AnsiStringFixedLength;
                case 105:
                    return DbType.AnsiString;
                case 106:
                    return DbType.DateTime;
                // Code 107 chooses by scale and precision. With scale 0: precision 2 gives Byte, 4
                // gives Int16 and 9 gives Int32, each with precision and scale zeroed. Precision
                // 12, scale 0 gives Decimal, and so does precision 10, scale 2. Scale -1, or a
                // scale above the precision (precision 5, scale 7), gives Double with both zeroed.
                case 107:
                    length = 0;
                    if (scale == 0)
                    {
                        if (precision < 3)
                        {
                            precision = 0;
                            scale = 0;
                            return DbType.Byte;
                        }

                        if (precision < 5)
                        {
                            length = 0;
                            scale = 0;
                            return DbType.Int16;
                        }

                        if (precision < 10)
                        {
                            length = 0;
                            scale = 0;
                            return DbType.Int32;
                        }
                    }

                    // Any scale from 0 through the precision keeps Decimal with precision and
                    // scale unchanged, so they can still size the decimal.
                    if (scale >= 0 && scale <= precision)
                    {
                        return DbType.Decimal;
                    }
                    precision = 0;
                    scale = 0;
                    return DbType.Double;
                case 108:
                    return DbType.Double;
                case 109:
                    return DbType.Int64;
                case 110:
                    return DbType.Int64;
                case 111:
                    return DbType.Int16;
                case 112:
                    return DbType.Int32;
                case 113:
                    return DbType.Int64;
                case 114:
                    return DbType.Binary;
                case 115:
                    return DbType.Binary;
                case 116:
                    return DbType.String;
                case 117:
                    return DbType.StringFixedLength;
                case 119:
                    return DbType.String;
                case 120:
                    return DbType.Object;
                case 121:
                    return DbType.Object;
                case 122:
                    return DbType.Decimal;
                case 123:
                    return DbType.DateTime2;
                case 124:
                    return DbType.AnsiString;
                case 125:
                    return DbType.AnsiString;
                case 126:
                    return DbType.AnsiString;
                case 127:
                    return DbType.Xml;
                case 128:
                    return DbType.Object;
                case 129:
                    return DbType.Object;
                case 130:
                    return DbType.Object;
                case 132:
                    return DbType.Binary;
                case 133:
                    return DbType.Binary;
                // Codes not listed above, and code 118, fall back to String.
                default:
                    return DbType.String;
            }
        }

        /// <summary>
        /// Correlates a column (with generic provider values) to an SSIS column type according to pkg spec
        /// </summary>
        /// <param name="column">The raw (non-SSIS) column</param>
        /// <param name="useRawDataTypeModifiers">
        /// If true then use the data type length or precision modifiers as they came
        /// directly from the database. Otherwise use the data type length or precision
        /// modifiers in the Column object, which could have been updated to more closely
        /// map to the target system. This helps for things like hints and pre-filled data types.
        /// </param>
        public override SsisDataType ConvertToSsisDataType(IColumnTypeSpecification column, bool useRawDataTypeModifiers)
        {
            // Switches on the numeric provider type first and uses DataType only for unlisted
            // codes. Several branches rewrite Length, Precision or Scale on the column itself, so
            // the column is changed as a side effect of the call.
            var length = column.Length;
            var precision = column.Precision;
            var scale = column.Scale;

            switch (column.ProviderType)
            {
                case 1:
                    return SsisDataType.DbBytes;
                case 2:
                    return SsisDataType.DbBytes;
                case 23:
                    return SsisDataType.DbUI1;
                case 4:
                    return SsisDataType.DbStr;
                case 8:
                    column.Precision = 0;
                    column.Scale = 0;
                    return SsisDataType.DbDouble;
                // Precision and scale are reset from the raw values, replacing any adjustment
                // GetColumnDbType made earlier.
                case 6:
                    column.Precision = column.RawPrecision;
                    column.Scale = column.RawScale;
                    return SsisDataType.DbNumeric;
                case 30:
                    return SsisDataType.DbDouble;
                case 10:
                    return SsisDataType.DbInt64;
                case 9:
                    column.Length = 0;
                    return SsisDataType.DbImage;
                case 27:
                    return SsisDataType.DbInt16;
                case 28:
                    return SsisDataType.DbInt32;
                case 7:
                    column.Precision = 0;
                    column.Scale = 0;
                    return SsisDataType.DbTime;
                case 18:
                    column.Length = 0;
                    return SsisDataType.DbText;
                // Length is doubled for this code and for code 13 below, so 50 becomes 100.
                case 11:
                    column.Length = column.Length * 2;
                    return SsisDataType.DbWStr;
                case 13:
                    column.Length = column.Length * 2;
                    return SsisDataType.DbWStr;
                case 21:
                    return SsisDataType.DbBytes;
                // Precision is taken from RawScale. RawPrecision above 27 fixes Scale at 7; from
                // 24 to 27 Scale is RawPrecision - 20, so 26 gives 6, and both give DbTimeStamp2.
                // Up to 23, Scale is 0 and the result is DbTimeStamp.
                case 5:
                    column.Precision = column.RawScale;
                    if (column.RawPrecision > 23)
                    {
                        if (column.RawPrecision > 27)
                        {
                            column.Scale = 7;
                        }
                        else
                        {
                            column.Scale = column.RawPrecision - 20;
                        }
                        return SsisDataType.DbTimeStamp2;
                    }

                    column.Scale = 0;
                    return SsisDataType.DbTimeStamp;
                case 24:
                    return SsisDataType.DbInt16;
                case 25:
                    return SsisDataType.DbInt32;
                case 22:
                    return SsisDataType.DbStr;
                case 14:
                    column.Scale = 0;
                    column.Precision = 0;
                    return SsisDataType.DbSingle;
                case 12:
                    column.Length = 0;
                    return SsisDataType.DbNText;
                // Any code not listed above, including -1, is decided by the column's DbType.
                default:
                    switch (column.DataType)
                    {
                        case DbType.DateTime2:
                            // A length of 11 with scale set and precision -1 is turned into a
                            // 75-character DbStr instead of a timestamp; any other DateTime2 stays
                            // DbTimeStamp2.
                            if (column.Length == 11 && column.Scale > -1 && column.Precision == -1)
                            {
                                column.Length = 75;
                                column.Precision = 0;
                                column.Scale = 0;
                                return SsisDataType.DbStr;
                            }
                            return SsisDataType.DbTimeStamp2;
                        case DbType.Decimal:
                        case DbType.Double:
                            // Same bands as code 107 in ToDbTypeFromOracleDbType, except that
                            // whole numbers below precision 3 become DbI1 here.
                            column.Length = 0;

                            if (column.Scale == 0)
                            {
                                // Checked before the small-integer bands; without it a Double with
                                // precision 0 and scale 0 would drop into the precision-below-3
                                // branch and become DbI1.
                                if (column.DataType == DbType.Double && column.Precision == 0 && column.Scale == 0)
                                {
                                    return SsisDataType.DbDouble;
                                }

                                if (column.Precision < 3)
                                {
                                    column.Precision = 0;
                                    column.Scale = 0;
                                    return SsisDataType.DbI1;
                                }

                                if (column.Precision < 5)
                                {
                                    column.Precision = 0;
                                    column.Scale = 0;
                                    return SsisDataType.DbInt16;
                                }

                                if (column.Precision < 10)
                                {
                                    column.Precision = 0;
                                    column.Scale = 0;
                                    return SsisDataType.DbInt32;
                                }
                            }

                            // Precision 12, scale 2 stays DbNumeric. A negative scale, or a scale
                            // above the precision, becomes DbDouble with both zeroed.
                            if (column.Scale >= 0 && column.Scale <= column.Precision)
                            {
                                return SsisDataType.DbNumeric;
                            }
                            column.Precision = 0;
                            column.Scale = 0;
                            return SsisDataType.DbDouble;
                        case DbType.Object:
                            return SsisDataType.DbBytes;
                        case DbType.String:
                            // Length 11 with scale set and precision -1 becomes a 75-character
                            // DbStr, the same special case as for DateTime2 above.
                            if (column.Length == 11 || column.Length == 11)
                            {
                                if (column.Scale > -1 && column.Precision == -1)
                                {
                                    column.Length = 75;
                                    column.Precision = 0;
                                    column.Scale = 0;
                                    return SsisDataType.DbStr;
                                }
                            }

                            // Non-long strings of length 1 to 4000 become DbWStr. Length 0 or
                            // 5000, or any long column, becomes DbNText.
                            if (!column.IsLong && column.Length > 0 && column.Length <= 4000)
                            {
                                return SsisDataType.DbWStr;
                            }

                            return SsisDataType.DbNText;
                        case DbType.StringFixedLength:
                            return SsisDataType.DbWStr;
                        default:
                            return SsisDataType.DbImage;
                    }
            }
        }

        /// <summary>
        /// Wraps the name in double quotes, so EMP becomes "EMP". Because no escaping is done
        /// inside the quotes, any name that already contains a double quote is rejected with an
        /// ArgumentException.
        /// </summary>
        protected override string QuoteIdentifier(string identifier)
        {
            if (identifier.Contains("\""))
            {
                throw new ArgumentException("Oracle does not permit double quotes to be used in identifiers", "identifier");
            }
            return string.Format(CultureInfo.InvariantCulture, "\"{0}\"", identifier);
        }

        /// <summary>
        /// Doubles each single quote so the value fits inside a '...' literal, for example O'BRIEN
        /// becomes O''BRIEN. A null value stays null, which string.Format and string.Join render as
        /// an empty string.
        /// </summary>
        private static string EscapeSqlLiteral(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }
    }
}
