/*
 * Maps SQL Server metadata, read through Microsoft.Data.SqlClient, onto column specifications and
 * SSIS data types. The constructor may turn a SQL Native Client OLE DB connection string into a
 * SqlClient one before it sets up the connection. GetSchema reads a command's schema table.
 * ParseCommandSchemaTable turns each row into a specification; it fetches the user-type list once
 * per call and runs one computed-column query per row. CleanUpLengthPrecisionScale then fits sizes
 * to SQL Server rules. ConvertToSsisDataType later maps a specification to an SSIS type and writes
 * the adjusted length, precision and scale back onto it. The other overrides only build SQL text,
 * and several of them leave @schema and @table placeholders for the code that runs them to bind.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Text;
using Microsoft.Data.SqlClient;
using Ixvatro.Languages.Biml;
using Ixvatro.Utility.DataType;
using Ixvatro.Utility.Database.Specification;
using Ixvatro.Utility.Extensions;
using Ixvatro.Utility.Logging;

namespace Ixvatro.Utility.Database.Providers
{
    /// <summary>
    /// Adapts SQL Server ADO.NET databases to standardized metadata
    /// </summary>
    [DbProvider(InvariantName)]
    [DbProvider("SQL")]
    [SuppressMessage("Microsoft.Design", "CA1003:UseGenericEventHandlerInstances", Justification = "ADO.NET does not support generic versions of these events.")]
    public class SqlServerMdsAdoNetProvider : SqlServerProvider
    {
        /// <summary>
        /// The invariant adonet provider name for the SqlClient provider.
        /// </summary>
        private const string InvariantName = "Microsoft.Data.SqlClient";

        /// <summary>
        /// Initializes a new instance of the SqlServerMdsAdoNetProvider class for the Microsoft.Data.SqlClient namespace.
        /// </summary>
        /// <param name="connectionString">Connection string.</param>
        /// <param name="adoNetProvider">This provider's ADO.NET provider.</param>
        /// <param name="dataTypeTarget">The intended critical of parity for ADO.NET data type mapping.</param>
        public SqlServerMdsAdoNetProvider(string connectionString, string adoNetProvider, ConsumerType dataTypeTarget)
            : base(connectionString, adoNetProvider, dataTypeTarget)
        {
            // The string is first read for its OLE DB keys (with the base builder: Mono does not
            // implement the OLE DB one). Only a SQL Native Client provider is translated to a
            // SqlClient string. If the translation returns null, the original string is kept.
            DbConnectionStringBuilder builder = new DbConnectionStringBuilder { ConnectionString = connectionString };
            object provider;

            // The match ignores case because the value is upper-cased first, so
            // "Provider=sqlncli11" qualifies. Any other provider, or a string with no Provider
            // key, keeps its text unchanged.
            if (builder.TryGetValue("Provider", out provider) && provider.ToString().ToUpperInvariant().Contains("SQLNCLI"))
            {
                var sqlConnectionStringBuilder = ConnectionTranslators.TranslateOleDbConnectionToSqlConnection(builder);
                if (sqlConnectionStringBuilder != null)
                    connectionString = sqlConnectionStringBuilder.ConnectionString;
            }

            // The base constructor has already received the untranslated string, so this
            // assignment is what makes the translated form take effect.
            ConnectionString = connectionString;

            // Both arguments are the SqlClient invariant name, so the connection is always created
            // through Microsoft.Data.SqlClient, whatever adoNetProvider value the caller passed to
            // the base constructor.
            InitializeConnection(InvariantName, InvariantName);
        }

        /// <summary>
        /// Doubles every single quote so the value can sit inside a T-SQL string literal, for
        /// example O'Brien becomes O''Brien. A null input gives null, which string.Format then
        /// writes as an empty string.
        /// </summary>
        private static string EscapeSqlLiteral(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Builds one query for both tables and views that returns each column's declared type name
        /// and its built-in base type. The filter uses the inherited SchemaName and TableName,
        /// which are embedded as escaped literals rather than parameters.
        /// </summary>
        protected override string RetrieveColumnUserDefinedDataTypeSql()
        {
            // Alias t is the column's declared type. The LEFT JOIN to bt finds the built-in type
            // that shares t's system_type_id but has a different user_type_id, and only for
            // user-defined types. COALESCE therefore yields the base type for an alias type and
            // t's own name for a built-in type. Columns whose base type is sysname are excluded.
            var assetDefinition = "SELECT " +
                                    "    ASSET_TYPE = 'table', " +
                                    "    COLUMN_NAME = c.name, " +
                                    "    COLUMN_USER_TYPE = t.name, " +
                                    "    COLUMN_BASE_TYPE = COALESCE(bt.name, t.name) " +
                                    "FROM sys.columns c " +
                                    "INNER JOIN sys.types t " +
                                    "    ON c.system_type_id = t.system_type_id " +
                                    "    AND c.user_type_id = t.user_type_id " +
                                    "LEFT OUTER JOIN sys.types bt " +
                                    "    ON t.is_user_defined = 1 " +
                                    "    AND bt.is_user_defined = 0 " +
                                    "    AND t.system_type_id = bt.system_type_id " +
                                    "    AND t.user_type_id <> bt.user_type_id " +
                                    "INNER JOIN sys.tables tb ON c.object_id = tb.object_id " +
                                    "INNER JOIN sys.schemas s ON s.schema_id = tb.schema_id " +
                                    string.Format(CultureInfo.InvariantCulture, "WHERE COALESCE(bt.name, t.name) != '{0}'", "sysname") +
                                    string.Format(CultureInfo.InvariantCulture, " AND s.name = '{0}'", EscapeSqlLiteral(SchemaName)) +
                                    string.Format(CultureInfo.InvariantCulture, " AND tb.name = '{0}'", EscapeSqlLiteral(TableName));

            // This is the same projection as the table query but joined through sys.views, with
            // ASSET_TYPE set to 'view'. A name belongs either to a table or to a view, so in
            // practice only one half returns rows.
            var viewDefinition = "SELECT " +
                                    "    ASSET_TYPE = 'view', " +
                                    "    COLUMN_NAME = c.name, " +
                                    "    COLUMN_USER_TYPE = t.name, " +
                                    "    COLUMN_BASE_TYPE = COALESCE(bt.name, t.name) " +
                                    "FROM sys.columns c " +
                                    "INNER JOIN sys.types t " +
                                    "    ON c.system_type_id = t.system_type_id " +
                                    "    AND c.user_type_id = t.user_type_id " +
                                    "LEFT OUTER JOIN sys.types bt " +
                                    "    ON t.is_user_defined = 1 " +
                                    "    AND bt.is_user_defined = 0 " +
                                    "    AND t.system_type_id = bt.system_type_id " +
                                    "    AND t.user_type_id <> bt.user_type_id " +
                                    "INNER JOIN sys.views v ON c.object_id = v.object_id " +
                                    "INNER JOIN sys.schemas s ON s.schema_id = v.schema_id " +
                                    string.Format(CultureInfo.InvariantCulture, "WHERE COALESCE(bt.name, t.name) != '{0}'", "sysname") +
                                    string.Format(CultureInfo.InvariantCulture, " AND s.name = '{0}'", EscapeSqlLiteral(SchemaName)) +
                                    string.Format(CultureInfo.InvariantCulture, " AND v.name = '{0}'", EscapeSqlLiteral(TableName));

            // UNION ALL keeps both halves without the duplicate-removal work of UNION. This is
            // possible because the two halves differ in ASSET_TYPE anyway.
            var sqlDefinition = assetDefinition +
                                " UNION ALL " +
                                viewDefinition;

            return sqlDefinition;
        }

        /// <summary>
        /// Returns a sql query to retrieve default values for the columns found in the specified schema and table.
        /// </summary>
        /// <returns>A sql query to retrieve default values for the specified schema and table.</returns>
        protected override string PopulateColumnDefaultSql()
        {
            // Unlike the computed-text query, schema and table are left as @schema and @table
            // parameter placeholders here, so whoever runs this SQL must bind both values.
            var sql = "SELECT " +
                      "    t.COLUMN_DEFAULT, t.TABLE_SCHEMA, t.TABLE_NAME, t.COLUMN_NAME " +
                      "FROM INFORMATION_SCHEMA.COLUMNS t " +
                      string.Format(CultureInfo.InvariantCulture, "WHERE t.TABLE_SCHEMA = {0}", "@schema") + 
                      string.Format(CultureInfo.InvariantCulture, " AND t.TABLE_NAME = {0}", "@table");
            return sql;
        }

        /// <summary>
        /// OBJECT_ID resolves the unbracketed "schema.table" text. A column that is not computed
        /// has no row in sys.computed_columns, so the query then returns an empty result.
        /// </summary>
        private static string GetColumnComputedTextSql(string schemaName, string tableName, string columnName)
        {
            var sql = "SELECT COMPUTED_TEXT = cc.definition " +
                      "    FROM sys.computed_columns cc " +
                      string.Format(CultureInfo.InvariantCulture, "WHERE object_id = OBJECT_ID('{0}.{1}')", EscapeSqlLiteral(schemaName), EscapeSqlLiteral(tableName)) +
                      string.Format(CultureInfo.InvariantCulture, " AND name = '{0}'", EscapeSqlLiteral(columnName));
            return sql;
        }

        /// <summary>
        /// Gets the associated computed text/expression/SQL query for a computed column.
        /// </summary>
        /// <param name="schemaName">Schema name.</param>
        /// <param name="tableName">Table or view name.</param>
        /// <param name="columnName">Column name.</param>
        /// <param name="timeOut">Command timeout.</param>
        /// <returns>Null if column is not computed, otherwise the string text of the computed column.</returns>
        protected string GetComputedText(string schemaName, string tableName, string columnName, int? timeOut)
        {
            // This stays null when the reader returns no rows, and that null is how callers tell
            // that a column is not computed.
            string retVal = null;
            LogEvent e = null;
            try
            {
                CheckConnection();

                // This is one round trip per call. ParseCommandSchemaTable calls it once for each
                // column of the schema table, so a 50-column table issues 50 of these queries.
                string sql = GetColumnComputedTextSql(schemaName, tableName, columnName);
                using (IDbCommand command = CreateCommand(sql, timeOut))
                {
                    e = LoggingManager.TryDefaultLogStart(command);
                    using (IDataReader reader = command.ExecuteReader())
                    {
                        // (schema, table, column name) identifies at most one computed column, so
                        // the loop normally runs once. If several rows ever came back, the last
                        // one would win.
                        while (reader.Read())
                        {
                            retVal = (reader["COMPUTED_TEXT"]).ToString();
                        }
                    }
                }

                return retVal;
            }
            finally
            {
                e.LogEnd();
            }
        }

        /// <summary>
        /// Retrieves the SQL used to get a summary of all tables in the database.
        /// </summary>
        /// <param name="excludeViews">Indicates whether to exclude query results that reference database views.</param>
        /// <returns>The SQL used to get the database summary.</returns>
        protected override string GetDatabaseSummarySql(bool excludeViews)
        {
            // IS_VIEW is 0 only for 'BASE TABLE' rows. Every other TABLE_TYPE, such as 'VIEW',
            // gives 1.
            var sql = "SELECT TABLE_SCHEMA AS SCHEMA_NAME, TABLE_NAME, (CASE WHEN TABLE_TYPE = 'BASE TABLE' THEN 0 ELSE 1 END) AS IS_VIEW FROM INFORMATION_SCHEMA.TABLES";
            if (excludeViews)
            {
                sql += " WHERE TABLE_TYPE = 'BASE TABLE'";
            }

            sql += " ORDER BY TABLE_SCHEMA, TABLE_NAME";
            return sql;
        }

        /// <summary>
        /// Gets the RDBMS specific SQL that returns a list of tables.
        /// </summary>
        /// <param name="schemaName">Optional parameter to filter by schema name. Accepts wildcards.</param>
        /// <param name="tableFilter">Optional parameter to additional filtering by name. Accepts wildcards.</param>
        /// <param name="excludeViews">Indicates whether to exclude query results that reference database views.</param>
        /// <returns>An RDBMS specific SQL query.</returns>
        protected override string GetTableListSql(string schemaName, string tableFilter, bool excludeViews)
        {
            // The schema filter is always present and always an exact match on the @schema
            // parameter, so the caller must bind @schema even when only the table filter varies.
            var sql = string.Format(CultureInfo.InvariantCulture, "SELECT TABLE_NAME FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_SCHEMA = {0}", "@schema");
            
            // @table appears only when a non-blank filter is given, and it is matched with LIKE,
            // so values such as 'Sales%' act as wildcards. A blank filter lists every table in the
            // schema.
            if (!string.IsNullOrWhiteSpace(tableFilter))
            {
                sql += string.Format(CultureInfo.InvariantCulture, " AND TABLE_NAME LIKE {0}", "@table");
            }

            if (excludeViews)
            {
                sql += " AND TABLE_TYPE = 'BASE TABLE'";
            }

            // Every row already shares one TABLE_SCHEMA, so in effect this orders the rows by
            // TABLE_NAME.
            sql += " ORDER BY TABLE_SCHEMA, TABLE_NAME";
            return sql;
        }

        /// <summary>
        /// Gets the RDBMS specific SQL that returns a list of schemas.
        /// </summary>
        /// <param name="schemaFilter">Optional parameter to filter by name. Accepts wildcards.</param>
        /// <returns>An RDBMS specific SQL query.</returns>
        protected override string GetSchemaListSql(string schemaFilter)
        {
            // DISTINCT is needed because INFORMATION_SCHEMA.TABLES has one row per table, so a
            // schema would otherwise appear once for each of its tables.
            var sql = "SELECT DISTINCT TABLE_SCHEMA FROM INFORMATION_SCHEMA.TABLES";
            if (!string.IsNullOrWhiteSpace(schemaFilter))
            {
                sql += string.Format(CultureInfo.InvariantCulture, " WHERE TABLE_SCHEMA LIKE {0}", "@schema");
            }

            sql += " ORDER BY TABLE_SCHEMA";
            return sql;
        }

        /// <summary>
        /// Generates Ssis metadata for a database command.
        /// </summary>
        /// <param name="command">Database command.</param>
        /// <returns>A collection of columns with valid for SSIS.</returns>
        public override IList<IColumnTypeSpecification> GetSchema(IDbCommand command)
        {
            // The command's timeout is passed along, so the extra metadata queries that
            // ParseCommandSchemaTable issues use the same limit as the command itself.
            IList<IColumnTypeSpecification> retVal = ParseCommandSchemaTable(GetSchemaTable(command), command.CommandTimeout);

            // Cleanup special columns (eg. string handling and varbinary columns)
            foreach (var column in retVal)
            {
                // Cleanup runs after parsing, so any custom types assigned during parsing are
                // already in place. The -1 sentinels it writes are what later conversion steps
                // see.
                CleanUpLengthPrecisionScale(column);
            }

            return retVal;
        }

        /// <summary>
        /// Converts a column specification to an Ssis data type.
        /// </summary>
        /// <param name="column">The column to convert.</param>
        /// <param name="useRawDataTypeModifiers">Use the raw modifiers instead of transforming them to take Ssis limitations into account.</param>
        /// <returns>The Ssis data type.</returns>
        public override SsisDataType ConvertToSsisDataType(IColumnTypeSpecification column, bool useRawDataTypeModifiers)
        {
            // These locals are passed by reference to AdoNetConvertToSsisDataType and then written
            // back onto the column. Every branch of this method mutates the specification it was
            // given.
            var length = column.Length;
            var precision = column.Precision;
            var scale = column.Scale;

            // A varchar(max) or nvarchar(max) column reports a raw length of int.MaxValue. It is
            // mapped to Variant with all modifiers zeroed, and this check runs before the string
            // checks below so that such columns never reach them.
            if ((column.ProviderType == (int)SqlDbType.VarChar || column.ProviderType == (int)SqlDbType.NVarChar) && column.RawLength == int.MaxValue)
            {
                // Ssis doesn't really use precision or scale here
                column.Precision = 0;
                column.Scale = 0;
                column.Length = 0;
                return SsisDataType.Variant;
            }
            
            // Bounded ANSI strings keep their length. For example, varchar(50) keeps Length 50 and
            // only has precision and scale cleared.
            if (column.DataType == DbType.AnsiString || column.DataType == DbType.AnsiStringFixedLength)
            {
                // Ssis doesn't really use precision or scale here
                column.Precision = 0;
                column.Scale = 0;
                return SsisDataType.String;
            }

            // Bounded Unicode strings are handled the same way: nvarchar(100) becomes WString and
            // keeps Length 100.
            if (column.DataType == System.Data.DbType.String || column.DataType == System.Data.DbType.StringFixedLength)
            {
                column.Precision = 0;
                column.Scale = 0;
                return SsisDataType.WString;
            }

            // The SqlClient flag is hard-wired to true here, so a DbType.Time column maps to
            // DbTime rather than FileTime.
            var retVal = AdoNetConvertToSsisDataType(column.DataType, ref length, ref precision, ref scale, column.IsLong, true, column.CustomType);

            column.Length = length;
            column.Precision = precision;
            column.Scale = scale;

            // Without cleanup, the raw length, precision and scale from the type mapping stay on
            // the column exactly as written back above.
            if (!useRawDataTypeModifiers)
                AdoNetCleanUpSsisPrecisionScaleLength(retVal, column);

            return retVal;
        }

        /// <summary>
        /// Converts a System.Data.DbType to a Ssis.DtsType.
        /// </summary>
        /// <param name="typeCode">The System.Data.DbType to convert.</param>
        /// <param name="length">Type length.</param>
        /// <param name="precision">Numeric precision.</param>
        /// <param name="scale">Decimal places.</param>
        /// <param name="isLong">Indicates whether this is a long type or not.</param>
        /// <param name="isSqlClient">Indicates whether the SqlClient provider is being used.</param>
        /// <param name="customType">Custom provider type.</param>
        /// <returns>The converted Ssis.DtsType.</returns>
        public static SsisDataType AdoNetConvertToSsisDataType(DbType typeCode, ref int length, ref int precision, ref int scale, bool isLong, bool isSqlClient, string customType)
        {
            // The custom type takes priority over typeCode. Matching trims and lower-cases the
            // name, so " Money " still gives Currency. A name with no case here, such as "ntext",
            // falls through to the DbType switch, where ParseCommandSchemaTable's DbType.Object
            // normally turns it into Variant.
            if (customType != null)
            {
                switch (customType.Trim().ToLowerInvariant())
                {
                    case "geometry":
                    case "geography":
                    case "image":
                        return SsisDataType.Image;
                    case "money":
                        return SsisDataType.Currency;
                    case "smallmoney":
                        // smallmoney is widened to numeric with precision 20 and scale 10. If
                        // those values later go through AdoNetCleanUpSsisPrecisionScaleLength,
                        // they stay as they are, because 20 is within 1 to 38 and 10 is within 0
                        // to 37.
                        scale = 10;
                        precision = 20;
                        return SsisDataType.Numeric;
                    case "smalldatetime":
                        return SsisDataType.DateTime;
                    case "hierarchyid":
                        // hierarchyid and timestamp become fixed-size binary values of 892 and 8
                        // bytes, set through the ref length parameter.
                        length = 892;
                        return SsisDataType.Binary;
                    case "timestamp":
                        length = 8;
                        return SsisDataType.Binary;
                    case "variant":
                        return SsisDataType.Variant;
                }
            }

            switch (typeCode)
            {
                case DbType.AnsiString:
                    // The length must be positive and at most 8000. A length of 0 or -1 therefore
                    // counts as unbounded and gives Text, and so does a length of 8001.
                    if (!isLong && length > 0 && length <= 8000)
                        return SsisDataType.String;
                    return SsisDataType.Text;

                case DbType.Binary:
                    if (!isLong && length > 0 && length <= 8000)
                        return SsisDataType.Binary;
                    return SsisDataType.Image;

                case DbType.Byte:
                    return SsisDataType.Byte;

                case DbType.Boolean:
                    return SsisDataType.Boolean;

                case DbType.Currency:
                    return SsisDataType.Currency;

                case DbType.Date:
                    return SsisDataType.Date;

                case DbType.DateTime:
                    return SsisDataType.DateTime;

                case DbType.Decimal:
                    return SsisDataType.Numeric;

                case DbType.Double:
                    return SsisDataType.Double;

                case DbType.Guid:
                    return SsisDataType.Guid;

                case DbType.Int16:
                    return SsisDataType.Int16;

                case DbType.Int32:
                    return SsisDataType.Int32;

                case DbType.Int64:
                    return SsisDataType.Int64;

                case DbType.Object:
                    // A legacy text column arrives as DbType.Object with custom type "text" and is
                    // recognised only here, because the custom-type switch above has no "text"
                    // case.
                    if (string.Equals(customType, "text", StringComparison.OrdinalIgnoreCase))
                    {
                        return SsisDataType.Text;
                    }

                    // Default to blob type
                    return SsisDataType.Variant;

                case DbType.SByte:
                    return SsisDataType.SByte;

                case DbType.Single:
                    return SsisDataType.Single;

                case DbType.String:
                    // The Unicode limit is 4000 characters, half the 8000-byte ANSI limit. For
                    // example, nvarchar(4000) gives WString, while nvarchar(4001) or an unknown
                    // length gives Variant.
                    if (!isLong && length > 0 && length <= 4000)
                        return SsisDataType.WString;
                    return SsisDataType.Variant;

                case DbType.Time:
                    if (!isSqlClient)
                        return SsisDataType.FileTime;
                    return SsisDataType.DbTime;

                case DbType.UInt16:
                    return SsisDataType.UInt16;

                case DbType.UInt32:
                    return SsisDataType.UInt32;

                case DbType.UInt64:
                    return SsisDataType.UInt64;

                case DbType.VarNumeric:
                    return SsisDataType.Binary;

                case DbType.AnsiStringFixedLength:
                    return SsisDataType.String;

                case DbType.StringFixedLength:
                    return SsisDataType.WString;

                case DbType.Xml:
                    return SsisDataType.Variant;

                case DbType.DateTime2:
                    return SsisDataType.DbTimeStamp2;

                case DbType.DateTimeOffset:
                    return SsisDataType.DateTimeOffset;

                // Every named DbType member has a case above, so this is reached only by a value
                // cast from an integer that matches none of them.
                default:
                    throw new ArgumentOutOfRangeException("typeCode");
            }
        }

        /// <summary>
        /// Adjusts the Precision/Scale/Length of a column specification.
        /// </summary>
        /// <param name="dtsType">The Ssis data type.</param>
        /// <param name="column">The column specification.</param>
        public static void AdoNetCleanUpSsisPrecisionScaleLength(SsisDataType dtsType, IColumnTypeSpecification column)
        {
            // Resets the size modifiers to the shape each SSIS type uses. The values set here are
            // zeros, unlike the -1 markers that CleanUpLengthPrecisionScale writes.
            switch (dtsType)
            {
                case SsisDataType.DbTimeStamp2:
                case SsisDataType.DateTimeOffset:
                case SsisDataType.DbTime:
                    // Fractional-second scale must be between 0 and 7. An unknown scale of -1, or
                    // anything above 7, becomes 7.
                    if (column.Scale < 0 || column.Scale > 7)
                    {
                        column.Scale = 7;
                    }

                    column.Length = 0;
                    column.Precision = 0;
                    break;
                case SsisDataType.Image:
                case SsisDataType.Text:
                case SsisDataType.Variant:
                    column.Length = 0;
                    column.Precision = 0;
                    column.Scale = 0;
                    break;
                // Decimal keeps its scale but clears length and precision.
                case SsisDataType.Decimal:
                    column.Length = 0;
                    column.Precision = 0;
                    break;
                case SsisDataType.Numeric:
                    column.Length = 0;
                    // Precision is forced into 1 to 38 unless both values are 0. For example,
                    // Precision 0 with Scale -1 becomes Precision 38, because the scale is not 0.
                    if (column.Precision != 0 || column.Scale != 0)
                    {
                        if (column.Precision < 1 || column.Precision > 38)
                        {
                            column.Precision = 38;
                        }
                    }

                    // An out-of-range scale is derived from the precision. Precision 10 with Scale
                    // 40 gives Scale 10 and Precision 20. Precision 25 with Scale -1 gives Scale
                    // 13 and Precision 38. Precision 36 gives a scale of 2, which is raised to the
                    // minimum of 4.
                    if (column.Scale < 0 || column.Scale > 37)
                    {
                        if (column.Precision <= 19)
                        {
                            column.Scale = column.Precision;
                            column.Precision = column.Scale * 2;
                        }
                        else
                        {
                            column.Scale = 38 - column.Precision;
                            column.Precision = 38;
                            if (column.Scale < 4)
                            {
                                column.Scale = 4;
                            }
                        }
                    }

                    break;
                case SsisDataType.Binary:
                case SsisDataType.String:
                case SsisDataType.WString:
                    column.Precision = 0;
                    column.Scale = 0;
                    break;
                default:
                    column.Precision = 0;
                    column.Scale = 0;
                    column.Length = 0;
                    break;
            }
        }

        /// <summary>
        /// Cleans up length, precision and scale for SQL Server rules.
        /// </summary>
        /// <param name="column">The column to clean up.</param>
        protected override void CleanUpLengthPrecisionScale(IColumnTypeSpecification column)
        {
            // Uses -1 to mark "maximum" for lengths and "not applicable" for precision and scale,
            // applied according to the SQL Server type family of the DbType.
            switch (column.DataType)
            {
                case DbType.AnsiString:
                case DbType.Binary:
                case DbType.AnsiStringFixedLength:
                    // SQL Server caps non-max varchar and varbinary at 8000 bytes. A reported
                    // length of 8001 or more is recorded as -1, the max form.
                    if (column.Length > 8000)
                    {
                        column.Length = -1;
                    }

                    column.Precision = -1;
                    column.Scale = -1;
                    break;
                case DbType.String:
                case DbType.StringFixedLength:
                    // nvarchar and nchar are capped at 4000 characters, so for example a reported
                    // ColumnSize of 4001 becomes -1.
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
                // Decimal and VarNumeric keep both precision and scale, because both define the
                // type. Only length is cleared.
                case DbType.Decimal:
                case DbType.VarNumeric:
                    column.Length = 0;
                    break;
                case DbType.Double:
                // Floating-point types keep precision, which distinguishes float from real, but
                // have no scale.
                case DbType.Single:
                    column.Length = 0;
                    column.Scale = -1;
                    break;
                default:
                    column.Length = 0;
                    column.Precision = -1;
                    column.Scale = -1;
                    break;
            }
        }

        /// <summary>
        /// Creates an Ssis column definition from a schema table in a database command.
        /// </summary>
        /// <param name="schemaTable">the schema table.</param>
        /// <param name="timeOut">An optional time-out value.</param>
        /// <returns>A collection of column specifications.</returns>
        protected override IList<IColumnTypeSpecification> ParseCommandSchemaTable(DataTable schemaTable, int? timeOut)
        {
            IList<IColumnTypeSpecification> specs = new List<IColumnTypeSpecification>();
            // The user-type list is fetched once per call and then looked up for each row by
            // column name.
            IEnumerable<ColumnUserTypeSpecification> userColTypes = RetrieveColumnUserTypesList(timeOut);

            foreach (DataRow row in schemaTable.Rows)
            {
                // Absent schema-table values get fixed defaults: -1 for provider type, size,
                // precision and scale, true for AllowDBNull, and false for the remaining flags.
                var spec = new ColumnTypeSpecification(this,
                                                       (string)row["ColumnName"],
                                                       (int)row["ColumnOrdinal"],
                                                       (Type)row["DataType"],
                                                       row.IsNull("ProviderType") ? -1 : DatabaseHelpers.SafeConvertInt32(row["ProviderType"]),
                                                       !row.IsNull("IsLong") && DatabaseHelpers.SafeConvertBoolean(row["IsLong"]),
                                                       row.IsNull("ColumnSize") ? -1 : DatabaseHelpers.SafeConvertInt32(row["ColumnSize"]),
                                                       row.IsNull("NumericPrecision") ? -1 : DatabaseHelpers.SafeConvertInt32(row["NumericPrecision"]),
                                                       row.IsNull("NumericScale") ? -1 : DatabaseHelpers.SafeConvertInt32(row["NumericScale"]),
                                                       row.IsNull("AllowDBNull") || DatabaseHelpers.SafeConvertBoolean(row["AllowDBNull"]),
                                                       !row.IsNull("IsRowVersion") && DatabaseHelpers.SafeConvertBoolean(row["IsRowVersion"]),
                                                       !row.IsNull("IsUnique") && DatabaseHelpers.SafeConvertBoolean(row["IsUnique"]),
                                                       !row.IsNull("IsKey") && DatabaseHelpers.SafeConvertBoolean(row["IsKey"]),
                                                       !row.IsNull("IsReadOnly") && DatabaseHelpers.SafeConvertBoolean(row["IsReadOnly"]),
                                                       false,
                                                       !row.IsNull("IsAutoIncrement") && DatabaseHelpers.SafeConvertBoolean(row["IsAutoIncrement"]),
                                                       GetComputedText(SchemaName, TableName, (string)row["ColumnName"], timeOut),
                                                       null);

                var userType = string.Empty;
                // The match is on column name only, taking the first entry found. The value is
                // used only in the Udt case below.
                var colTypeSpec = userColTypes.FirstOrDefault(item => item.ColumnName == spec.Name);

                if (colTypeSpec != null)
                {
                    userType = colTypeSpec.UserType;
                }

                // Each of these legacy and special SQL Server types becomes DbType.Object with a
                // lower-case CustomType, so AdoNetConvertToSsisDataType can recognise it through
                // its custom-type switch. A missing ProviderType of -1 matches none of these cases
                // and is left unchanged.
                switch ((SqlDbType)spec.ProviderType)
                {
                    case SqlDbType.SmallDateTime:
                        spec.CustomType = "smalldatetime";
                        spec.DataType = DbType.Object;
                        break;
                    case SqlDbType.Image:
                        spec.CustomType = "image";
                        spec.DataType = DbType.Object;
                        break;
                    case SqlDbType.NText:
                        spec.CustomType = "ntext";
                        spec.DataType = DbType.Object;
                        break;
                    case SqlDbType.SmallMoney:
                        spec.CustomType = "smallmoney";
                        spec.DataType = DbType.Object;
                        break;
                    case SqlDbType.Text:
                        spec.CustomType = "text";
                        spec.DataType = DbType.Object;
                        break;
                    case SqlDbType.Timestamp:
                        spec.CustomType = "timestamp";
                        spec.DataType = DbType.Object;
                        break;
                    case SqlDbType.Variant:
                        spec.CustomType = "variant";
                        spec.DataType = DbType.Object;
                        break;
                    case SqlDbType.Udt:
                        // A type name stored in the database takes priority. Otherwise the CLR
                        // type name is used to identify the three spatial and hierarchy types, and
                        // any other UDT keeps its CustomType unchanged.
                        if (string.IsNullOrWhiteSpace(userType))
                        {
                            // no custom type defined in db, use dot net to define type
                            if (spec.DotNetType != null && spec.DotNetType.FullName == "Microsoft.SqlServer.Types.SqlHierarchyId")
                            {
                                spec.CustomType = "hierarchyid";
                            }
                            else if (spec.DotNetType != null && spec.DotNetType.FullName == "Microsoft.SqlServer.Types.SqlGeography")
                            {
                                spec.CustomType = "geography";
                            }
                            else if (spec.DotNetType != null && spec.DotNetType.FullName == "Microsoft.SqlServer.Types.SqlGeometry")
                            {
                                spec.CustomType = "geometry";
                            }
                            
                        }
                        else
                        {
                            spec.CustomType = userType;
                        }
                        // Every UDT becomes DbType.Object, even when no custom type could be
                        // determined.
                        spec.DataType = DbType.Object;
                        break;
                    default:
                        break;
                }

                specs.Add(spec);
            }

            return specs;
        }

        protected override string GetWhereClause(IEnumerable<string> includedSchemas, IEnumerable<string> includedTables, string schemaNameField, string tableNameField)
        {
            // Delegates with forceLeadingAnd set to false, so a clause that has any filter at all
            // opens with WHERE.
            return GetWhereClause(includedSchemas, includedTables, schemaNameField, tableNameField, false);
        }

        /// <summary>
        /// Returns an empty string when both lists are null or empty. For example, schemas {dbo,
        /// sales} with no tables give " WHERE &lt;schemaField&gt; IN (N'dbo','sales')", and adding
        /// tables appends " AND ...". With forceLeadingAnd set, the first filter starts with AND so
        /// the result can extend an existing WHERE.
        /// </summary>
        protected override string GetWhereClause(IEnumerable<string> includedSchemas, IEnumerable<string> includedTables, string schemaNameField, string tableNameField, bool forceLeadingAnd)
        {
            var retVal = new StringBuilder();

            var filter = false;

            if (includedSchemas != null && includedSchemas.Any())
            {
                filter = true;

                retVal.Append(forceLeadingAnd ? " AND " : " WHERE ");

                retVal.AppendFormat(CultureInfo.InvariantCulture, "{0} IN (N'{1}')", schemaNameField, string.Join("','", includedSchemas.Select(EscapeSqlLiteral).ToArray()));
            }

            if (includedTables != null && includedTables.Any())
            {
                if (forceLeadingAnd || filter)
                {
                    retVal.Append(" AND ");
                }
                else
                {
                    retVal.Append(" WHERE ");
                }

                // Only the first entry is checked for the "].[" form, so a list mixing the two
                // forms is handled as whichever form that first entry has.
                if (includedTables.First().Contains("].["))
                {
                    // Strings are in the format of [SchemaName].[TableName]
                    retVal.AppendFormat(CultureInfo.InvariantCulture, "'[' + {0} + '].[' + {1} + ']' IN (N'{2}')", schemaNameField, tableNameField, string.Join("','", includedTables.Select(EscapeSqlLiteral).ToArray()));
                }
                else
                {
                    retVal.AppendFormat(CultureInfo.InvariantCulture, "{0} IN (N'{1}')", tableNameField, string.Join("','", includedTables.Select(EscapeSqlLiteral).ToArray()));
                }
            }

            return retVal.ToString();
        }
    }
}
