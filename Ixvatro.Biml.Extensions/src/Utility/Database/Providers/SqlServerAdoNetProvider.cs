/*
 * Supplies the SQL Server catalog queries and type mapping for a provider that runs under the
 * System.Data.SqlClient ADO.NET name. The constructor rewrites an OLE DB SQLNCLI connection string
 * into a SqlClient one before the connection is initialized. GetSchema turns a command's schema
 * table into column specifications. ParseCommandSchemaTable reads each row, runs extra lookups for
 * user types and computed-column text, and tags legacy and UDT columns with a custom type name.
 * CleanUpLengthPrecisionScale then normalizes their sizes, using -1 for absent values.
 * ConvertToSsisDataType later maps each specification to an SSIS type and rewrites its sizes,
 * while GetWhereClause and the *Sql methods build catalog queries with quote-doubled literals.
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
using Ixvatro.Utility.Database.Specification;
using Ixvatro.Utility.DataType;
using Ixvatro.Utility.Logging;
using Ixvatro.Utility.Extensions;

namespace Ixvatro.Utility.Database.Providers
{
    /// <summary>
    /// Database provider for SQL Server over ADO.NET
    /// </summary>
    [DbProvider(InvariantName)]
    [DbProvider("SQL")]
    public class SqlServerAdoNetProvider : SqlServerProvider
    {
        #region Constructors
        /// <summary>
        /// This name is one of the two provider names on the class, and it is passed as both
        /// arguments of InitializeConnection in place of the adoNetProvider argument.
        /// </summary>
        private const string InvariantName = @"System.Data.SqlClient";

        /// <summary>
        /// The base constructor receives the untranslated string. The body may then replace it, so
        /// InitializeConnection must stay after the ConnectionString assignment.
        /// </summary>
        public SqlServerAdoNetProvider(string connectionString, string adoNetProvider, ConsumerType dataTypeTarget)
            : base(connectionString, adoNetProvider, dataTypeTarget)
        {
            // There's a weird quirk that SQLNCLI11 returns different
            // (and not always larger!) types then System.Data.SqlClient
            // The base builder reads the OLE DB keys (Mono does not implement the OLE DB one).
            var oleDbBuilder = new DbConnectionStringBuilder { ConnectionString = connectionString };
            object provider;
            // DbConnectionStringBuilder parses any key=value string and looks up keys without
            // regard to case. The value is upper-cased before the search, so SQLNCLI11 and
            // sqlncli10 both trigger translation. A string with no Provider key, such as a plain
            // SqlClient one, skips it.
            if (oleDbBuilder.TryGetValue("Provider", out provider) && provider.ToString().ToUpperInvariant().Contains("SQLNCLI"))
            {
                // We want to convert this connection string into a SQL Client one!
                SqlConnectionStringBuilder sqlBuilder = ConnectionTranslators.TranslateOleDbConnectionToSqlConnection(oleDbBuilder);
                // When the translator returns null, the original OLE DB string is kept unchanged.
                if (sqlBuilder != null)
                {
                    connectionString = sqlBuilder.ConnectionString;
                }
            }

            // The possibly translated string is stored only after the base constructor has run, so
            // the property holds the SqlClient form from here on.
            ConnectionString = connectionString;
            InitializeConnection(InvariantName, InvariantName);
        }

        #endregion

        /// <summary>
        /// Doubles each single quote so the value can sit inside a '...' T-SQL literal; for
        /// example, O'Neil becomes O''Neil. Null passes through as null, and string.Format then
        /// renders it as an empty literal ''.
        /// </summary>
        private static string EscapeSqlLiteral(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        #region Implementation IDatabaseProvider

        #region Implementation IDatabaseProvider: Schema parsing

        /// <summary>
        /// Builds one query that returns each column's name, user type and base type for the
        /// current SchemaName/TableName, covering a table and a view of that name through UNION
        /// ALL. The LEFT JOIN finds, for a user-defined type, the system type that shares its
        /// system_type_id but has a different user_type_id. For built-in types, COALESCE falls back
        /// to the type's own name. Columns whose base type is sysname are left out, and names are
        /// inlined as escaped literals.
        /// </summary>
        protected override string RetrieveColumnUserDefinedDataTypeSql()
        {
            return "SELECT " +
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
                   string.Format(CultureInfo.InvariantCulture, " AND tb.name = '{0}'", EscapeSqlLiteral(TableName)) +
                   " UNION ALL " +
                   "SELECT " +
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
        }

        protected override string PopulateColumnDefaultSql()
        {
            return "SELECT " +
                   "    t.COLUMN_DEFAULT, t.TABLE_SCHEMA, t.TABLE_NAME, t.COLUMN_NAME " +
                   "FROM INFORMATION_SCHEMA.COLUMNS t " +
                   string.Format(CultureInfo.InvariantCulture, "WHERE t.TABLE_SCHEMA = {0}", "@schema") +
                   string.Format(CultureInfo.InvariantCulture, " AND t.TABLE_NAME = {0}", "@table");
        }

        /// <summary>
        /// OBJECT_ID resolves the unbracketed two-part name. Example: schema dbo, table Orders and
        /// column Total give WHERE object_id = OBJECT_ID('dbo.Orders') AND name = 'Total'. A column
        /// that is not computed matches no row in sys.computed_columns.
        /// </summary>
        private static string GetColumnComputedTextSql(string schemaName, string tableName, string columnName)
        {
            return "SELECT COMPUTED_TEXT = cc.definition " +
                   "    FROM sys.computed_columns cc " +
                   string.Format(CultureInfo.InvariantCulture, "WHERE object_id = OBJECT_ID('{0}.{1}')", EscapeSqlLiteral(schemaName), EscapeSqlLiteral(tableName)) +
                   string.Format(CultureInfo.InvariantCulture, " AND name = '{0}'", EscapeSqlLiteral(columnName));
        }

        /// <summary>
        /// Returns a computed column's definition, or null when the query yields no row.
        /// ParseCommandSchemaTable calls it once per column, so each column costs one extra query.
        /// </summary>
        protected string GetComputedText(string schemaName, string tableName, string columnName, int? timeOut)
        {
            string result = null;

            LogEvent le = null;
            try
            {
                CheckConnection();
                string sql = GetColumnComputedTextSql(schemaName, tableName, columnName);

                using (IDbCommand command = CreateCommand(sql, timeOut))
                {
                    le = LoggingManager.TryDefaultLogStart(command);
                    using (IDataReader reader = command.ExecuteReader())
                    {
                        // If several rows come back, the last definition wins; with none, result
                        // stays null.
                        while (reader.Read())
                        {
                            result = reader["COMPUTED_TEXT"].ToString();
                        }
                    }
                }
            }
            finally
            {
                // The log entry started for the command is closed in finally, so it also runs when
                // execution throws.
                le.LogEnd();
            }

            return result;
        }

        /// <summary>
        /// Lists every table and view, with IS_VIEW 0 for base tables and 1 for any other
        /// TABLE_TYPE. With excludeViews, only base tables remain, so IS_VIEW is then 0 for every
        /// row. Rows are ordered by schema and then by name.
        /// </summary>
        protected override string GetDatabaseSummarySql(bool excludeViews)
        {
            string sql = "SELECT " +
                  "TABLE_SCHEMA AS SCHEMA_NAME, " +
                  "TABLE_NAME, " +
                  "(CASE WHEN TABLE_TYPE = 'BASE TABLE' THEN 0 ELSE 1 END) AS IS_VIEW" +
                  " FROM INFORMATION_SCHEMA.TABLES";

            if (excludeViews)
            {
                sql += " WHERE TABLE_TYPE = 'BASE TABLE'";
            }

            sql += " ORDER BY TABLE_SCHEMA, TABLE_NAME";

            return sql;
        }

        protected override string GetTableListSql(string schemaName, string tableFilter, bool excludeViews)
        {
            string sql = string.Format(CultureInfo.InvariantCulture, "SELECT TABLE_NAME FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_SCHEMA = {0}", "@schema");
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
        protected override string GetSchemaListSql(string schemaFilter)
        {
            string sql = "SELECT DISTINCT TABLE_SCHEMA FROM INFORMATION_SCHEMA.TABLES";
            if (!schemaFilter.IsNullOrWhiteSpace())
            {
                sql += string.Format(CultureInfo.InvariantCulture, " WHERE TABLE_SCHEMA LIKE {0}", "@schema");
            }

            sql += " ORDER BY TABLE_SCHEMA";

            return sql;
        }

        #endregion

        #region Implementation IDatabaseProvider: Schema query

        /// <summary>
        /// The raw schema table is parsed first, so ParseCommandSchemaTable sees the sizes as the
        /// provider reported them. Each specification is then normalized in place. The command's
        /// CommandTimeout is reused for the extra lookup queries made during parsing.
        /// </summary>
        public override IList<IColumnTypeSpecification> GetSchema(IDbCommand command)
        {
            IList<IColumnTypeSpecification> result = ParseCommandSchemaTable(GetSchemaTable(command), command.CommandTimeout);

            // Clean up the Precision, Scale and Length for ADO.NET.
            foreach (IColumnTypeSpecification colSpec in result)
            {
                CleanUpLengthPrecisionScale(colSpec);
            }

            return result;
        }

        #endregion

        #region Implementation IDatabaseProvider: Type caster

        /// <summary>
        /// Maps a column specification to an SSIS type and, as a side effect, rewrites its Length,
        /// Precision and Scale. The string checks below return early, so for those columns
        /// AdoNetConvertToSsisDataType and the final cleanup never run, and Length keeps the value
        /// it already had.
        /// </summary>
        public override SsisDataType ConvertToSsisDataType(IColumnTypeSpecification column, bool useRawDataTypeModifiers)
        {
            int length = column.Length;
            int precision = column.Precision;
            int scale = column.Scale;
            // A varchar or nvarchar whose RawLength is int.MaxValue (the max form) becomes
            // DT_NTEXT in both cases, with every size set to 0.
            if (column.ProviderType == (int)SqlDbType.VarChar || column.ProviderType == (int)SqlDbType.NVarChar)
            {
                if (column.RawLength == int.MaxValue)
                {
                    column.Precision = 0;
                    column.Scale = 0;
                    column.Length = 0;
                    return SsisDataType.DT_NTEXT;
                }
            }

            // Any other ANSI string column ends here as DT_STR whatever its Length, even -1.
            if (column.DataType == DbType.AnsiString || column.DataType == DbType.AnsiStringFixedLength)
            {
                // varchar ... set scale and precision to 0.
                column.Precision = 0;
                column.Scale = 0;

                return SsisDataType.DT_STR;
            }

            // Unicode string columns likewise become DT_WSTR whatever their Length.
            if (column.DataType == DbType.String || column.DataType == DbType.StringFixedLength)
            {
                // nvarchar ... set scale and precision to 0.
                column.Precision = 0;
                column.Scale = 0;

                return SsisDataType.DT_WSTR;
            }

            // Locals are passed by ref because custom types such as smallmoney, hierarchyid and
            // timestamp overwrite the sizes; the values are copied back to the column right after.
            // Passing true selects DT_DBTIME2 for time columns.
            SsisDataType result = AdoNetConvertToSsisDataType(column.DataType, ref length, ref precision, ref scale, column.IsLong, true /* SqlServerProvider is only for SqlClient*/, column.CustomType);

            column.Length = length;
            column.Precision = precision;
            column.Scale = scale;

            //Clean up column precision/scale on `useRawDataTypeModifiers == false`
            //When in raw data type, leave the exact data type as is - even if SSIS may complain about precision/scale
            if (!useRawDataTypeModifiers)
            {
                // Example: a smallmoney column comes back as DT_NUMERIC with precision 20 and
                // scale 10. Both are in range, so the cleanup only sets Length to 0.
                AdoNetCleanUpSsisPrecisionScaleLength(result, column);
            }

            return result;
        }

        #endregion

        /// <summary>
        /// Custom type names are trimmed, lower-cased and checked first, and they win over
        /// typeCode. A name not in that list, such as ntext or text, falls through to the DbType
        /// switch. A DbType the switch does not handle throws ArgumentOutOfRangeException.
        /// </summary>
        public static SsisDataType AdoNetConvertToSsisDataType(DbType typeCode, ref int length, ref int precision, ref int scale, bool isLong, bool isSqlClient, string customType)
        {
            if (customType != null)
            {
                switch (customType.Trim().ToLowerInvariant())
                {
                    case "geometry":
                    case "geography":
                    case "image":
                        return SsisDataType.DT_IMAGE;
                    case "money":
                        return SsisDataType.DT_CY;
                    case "smallmoney":
                        // smallmoney is widened to NUMERIC(20,10) instead of mapping to DT_CY as
                        // money does.
                        scale = 10;
                        precision = 20;
                        return SsisDataType.DT_NUMERIC;
                    case "smalldatetime":
                        return SsisDataType.DT_DBTIMESTAMP;
                    case "hierarchyid":
                        // A fixed byte length of 892 is assigned here; it is not taken from the
                        // column.
                        length = 892;
                        return SsisDataType.DT_BYTES;
                    case "timestamp":
                        // timestamp (rowversion) values are 8 bytes long, so the length is fixed
                        // at 8.
                        length = 8;
                        return SsisDataType.DT_BYTES;
                    case "variant":
                        return SsisDataType.DT_NTEXT;
                }
            }

            switch (typeCode)
            {
                case DbType.AnsiString:
                    // Only a non-long ANSI string of 1 to 8000 characters stays DT_STR. A length
                    // of 0, of -1 (set by CleanUpLengthPrecisionScale for large values) or above
                    // 8000 gives DT_TEXT.
                    if (isLong == false && length > 0 && length <= 8000)
                    {
                        return SsisDataType.DT_STR;
                    }
                    return SsisDataType.DT_TEXT;

                case DbType.Binary:
                    // Binary uses the same bounds; for example, length -1 gives DT_IMAGE.
                    if (isLong == false && length > 0 && length <= 8000)
                    {
                        return SsisDataType.DT_BYTES;
                    }
                    return SsisDataType.DT_IMAGE;

                case DbType.Byte:
                    return SsisDataType.DT_UI1;

                case DbType.Boolean:
                    return SsisDataType.DT_BOOL;

                case DbType.Currency:
                    return SsisDataType.DT_CY;

                case DbType.Date:
                    return SsisDataType.DT_DATE;

                case DbType.DateTime:
                    return SsisDataType.DT_DBTIMESTAMP;

                case DbType.Decimal:
                    return SsisDataType.DT_NUMERIC;

                case DbType.Double:
                    return SsisDataType.DT_R8;

                case DbType.Guid:
                    return SsisDataType.DT_GUID;

                case DbType.Int16:
                    return SsisDataType.DT_I2;

                case DbType.Int32:
                    return SsisDataType.DT_I4;

                case DbType.Int64:
                    return SsisDataType.DT_I8;

                case DbType.Object:
                    // ParseCommandSchemaTable sets DataType to Object for legacy and UDT columns,
                    // so the custom name decides here. "text" yields DT_TEXT, while ntext, or a
                    // UDT with no custom name, yields DT_NTEXT.
                    if (string.Equals(customType, "text", StringComparison.OrdinalIgnoreCase))
                    {
                        return SsisDataType.DT_TEXT;
                    }
                    return SsisDataType.DT_NTEXT;

                case DbType.SByte:
                    return SsisDataType.DT_I1;

                case DbType.Single:
                    return SsisDataType.DT_R4;

                case DbType.String:
                    // The Unicode bound of 4000 characters is half the ANSI bound because each
                    // character takes two bytes.
                    if (isLong == false && length > 0 && length <= 4000)
                    {
                        return SsisDataType.DT_WSTR;
                    }
                    return SsisDataType.DT_NTEXT;

                case DbType.Time:
                    // isSqlClient picks the time type that keeps fractional seconds;
                    // ConvertToSsisDataType always passes true.
                    return isSqlClient ? SsisDataType.DT_DBTIME2 : SsisDataType.DT_DBTIME;

                case DbType.UInt16:
                    return SsisDataType.DT_UI2;

                case DbType.UInt32:
                    return SsisDataType.DT_UI4;

                case DbType.UInt64:
                    return SsisDataType.DT_UI8;

                case DbType.VarNumeric:
                    return SsisDataType.DT_BYTES;

                case DbType.AnsiStringFixedLength:
                    return SsisDataType.DT_STR;

                case DbType.StringFixedLength:
                    return SsisDataType.DT_WSTR;

                case DbType.Xml:
                    return SsisDataType.DT_NTEXT;

                case DbType.DateTime2:
                    return SsisDataType.DT_DBTIMESTAMP2;

                case DbType.DateTimeOffset:
                    return SsisDataType.DT_DBTIMESTAMPOFFSET;

                default:
                    throw new ArgumentOutOfRangeException("typeCode");
            }
        }

        /// <summary>
        /// Normalizes sizes by the SSIS target type rather than the source DbType, and uses 0 for
        /// absent values, where CleanUpLengthPrecisionScale uses -1.
        /// </summary>
        public static void AdoNetCleanUpSsisPrecisionScaleLength(SsisDataType dtsType, IColumnTypeSpecification column)
        {
            // we don't use column.DataType here but the target type, since we're only
            // concerned about the situation in SSIS
            switch (dtsType)
            {
                case SsisDataType.DT_DBTIME2:
                case SsisDataType.DT_DBTIMESTAMPOFFSET:
                case SsisDataType.DT_DBTIMESTAMP2:
                    // all of these types have a scale of at most 7
                    if (column.Scale < 0 || column.Scale > 7)
                    {
                        // An unknown (-1) or out-of-range scale becomes the maximum of 7; for
                        // example, scale 9 gives 7, while scale 3 is kept.
                        column.Scale = 7;
                    }
                    column.Length = 0;
                    column.Precision = 0;
                    break;

                case SsisDataType.DT_IMAGE:
                case SsisDataType.DT_TEXT:
                case SsisDataType.DT_NTEXT:
                    // all of these types have no length, precision or scale
                    column.Length = 0;
                    column.Precision = 0;
                    column.Scale = 0;
                    break;

                // DT_DECIMAL keeps its scale and drops length and precision.
                case SsisDataType.DT_DECIMAL:
                    column.Length = 0;
                    column.Precision = 0;
                    break;

                case SsisDataType.DT_NUMERIC:
                    column.Length = 0;

                    // Precision is clamped to 38 only when precision or scale is set. A column
                    // with both at 0 keeps precision 0.
                    if ((column.Precision != 0) || (column.Scale != 0))
                    {
                        if (column.Precision < 1 || column.Precision > 38)
                        {
                            column.Precision = 38;
                        }
                    }

                    // An unknown or oversized scale is rebuilt from the precision. Example:
                    // precision 10 with scale -1 gives scale 10 and precision 20, and precision 0
                    // gives 0 and 0.
                    if (column.Scale < 0 || column.Scale > 37)
                    {
                        if (column.Precision <= 19)
                        {
                            // when the precision is <= 19, the scale takes the precision
                            // and the precision is doubled
                            column.Scale = column.Precision;
                            column.Precision = column.Scale * 2;
                        }
                        else
                        {
                            // when the precision is too large, we cannot increase its size
                            column.Scale = 38 - column.Precision;
                            // Example: precision 25 gives scale 13 and precision 38, while
                            // precision 36 gives scale 2, which the floor below raises to 4.
                            column.Precision = 38;

                            if (column.Scale < 4)
                            {
                                column.Scale = 4;
                            }
                        }
                    }

                    break;

                case SsisDataType.DT_BYTES:
                case SsisDataType.DT_STR:
                case SsisDataType.DT_WSTR:
                    // String and byte types keep Length and drop precision and scale.
                    column.Precision = 0;
                    column.Scale = 0;
                    break;

                default:
                    // All other targets, such as integers, dates, GUID and bool, carry no sizes,
                    // so all three become 0.
                    column.Precision = 0;
                    column.Scale = 0;
                    column.Length = 0;
                    break;
            }
        }

        /// <summary>
        /// Normalizes the raw schema-table sizes by the ADO.NET DbType. It uses -1 for precision or
        /// scale that does not apply and for oversized lengths, and 0 for a length that does not
        /// apply.
        /// </summary>
        protected override void CleanUpLengthPrecisionScale(IColumnTypeSpecification column)
        {
            switch (column.DataType)
            {
                // the binary and ANSI string types use column.Length only
                case DbType.AnsiString:
                case DbType.Binary:
                case DbType.AnsiStringFixedLength:
                    // Keep the length if it doesn't overbound the maximum, otherwise assume it is a LOB
                    if (column.Length > 8000)
                    {
                        // A length above 8000, such as the int.MaxValue reported for varchar(max),
                        // becomes -1, which AdoNetConvertToSsisDataType treats as a large type.
                        column.Length = -1;
                    }
                    column.Precision = -1;
                    column.Scale = -1;
                    break;

                // the Unicode string types use column.Length only
                case DbType.String:
                case DbType.StringFixedLength:
                    // Keep the length if it doesn't overbound the maximum, otherwise assume it is a LOB
                    if (column.Length > 4000)
                    {
                        // The Unicode bound is 4000; for example, nvarchar(max) becomes -1.
                        column.Length = -1;
                    }
                    column.Precision = -1;
                    column.Scale = -1;
                    break;

                case DbType.Time:
                case DbType.DateTime2:
                case DbType.DateTimeOffset:
                    // these types have scale of 0..7
                    if (column.Scale < 0 || column.Scale > 7)
                    {
                        // Scale stays in 0..7, and any other value becomes 7.
                        column.Scale = 7;
                    }
                    column.Length = 0;
                    column.Precision = -1;
                    break;

                // These types keep precision/scale but have no length
                case DbType.Decimal:
                // Decimal keeps precision and scale as reported; only the length is dropped.
                case DbType.VarNumeric:
                    column.Length = 0;
                    break;

                case DbType.Double:
                case DbType.Single:
                    // Floating types keep the reported precision but drop length and scale.
                    column.Length = 0;
                    column.Scale = -1;
                    break;

                // Types that don't support Length/Precision/Scale are cleaned
                default:
                    // This branch includes Object, which ParseCommandSchemaTable gives to legacy
                    // and UDT columns. Their sizes are cleared here, and hierarchyid and timestamp
                    // get a length back only during conversion.
                    column.Length = 0;
                    column.Precision = -1;
                    column.Scale = -1;
                    break;
            }
        }
        #endregion

        #region Implementation TSqlProvider

        /// <summary>
        /// Builds one ColumnTypeSpecification per schema-table row. A null size or ProviderType
        /// reads as -1, null flags read as false, and a null AllowDBNull reads as true, so a column
        /// counts as nullable unless declared otherwise.
        /// </summary>
        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope",
            Justification = "Disposed in calling method")]
        protected override IList<IColumnTypeSpecification> ParseCommandSchemaTable(DataTable schemaTable, int? timeOut)
        {
            List<IColumnTypeSpecification> ret = new List<IColumnTypeSpecification>();
            // The user type list is read once before the loop and matched to each row by name
            // below.
            IEnumerable<ColumnUserTypeSpecification> columnUserTypesList = RetrieveColumnUserTypesList(timeOut);

            foreach (DataRow srcColumn in schemaTable.Rows)
            {
                // Each row also runs GetComputedText for the current SchemaName/TableName, so n
                // columns cost n extra queries. The custom type starts as null and is set by the
                // switch below.
                ColumnTypeSpecification ret_colSpec = new ColumnTypeSpecification(this,
                    (string)srcColumn["ColumnName"],
                    (int)srcColumn["ColumnOrdinal"],
                    (Type)srcColumn["DataType"],
                    srcColumn.IsNull("ProviderType") ? -1 : DatabaseHelpers.SafeConvertInt32(srcColumn["ProviderType"]),
                    !srcColumn.IsNull("IsLong") && DatabaseHelpers.SafeConvertBoolean(srcColumn["IsLong"]),
                    srcColumn.IsNull("ColumnSize") ? -1 : DatabaseHelpers.SafeConvertInt32(srcColumn["ColumnSize"]),
                    srcColumn.IsNull("NumericPrecision") ? -1 : DatabaseHelpers.SafeConvertInt32(srcColumn["NumericPrecision"]),
                    srcColumn.IsNull("NumericScale") ? -1 : DatabaseHelpers.SafeConvertInt32(srcColumn["NumericScale"]),
                    srcColumn.IsNull("AllowDBNull") || DatabaseHelpers.SafeConvertBoolean(srcColumn["AllowDBNull"]), // except when declared not
                    !srcColumn.IsNull("IsRowVersion") && DatabaseHelpers.SafeConvertBoolean(srcColumn["IsRowVersion"]),
                    !srcColumn.IsNull("IsUnique") && DatabaseHelpers.SafeConvertBoolean(srcColumn["IsUnique"]),
                    !srcColumn.IsNull("IsKey") && DatabaseHelpers.SafeConvertBoolean(srcColumn["IsKey"]),
                    !srcColumn.IsNull("IsReadOnly") && DatabaseHelpers.SafeConvertBoolean(srcColumn["IsReadOnly"]),
                    false,
                    !srcColumn.IsNull("IsAutoIncrement") && DatabaseHelpers.SafeConvertBoolean(srcColumn["IsAutoIncrement"]),
                    GetComputedText(SchemaName, TableName, (string)srcColumn["ColumnName"], timeOut),
                    null /* No column sources support customized types! Handled later. */);

                string userType = string.Empty;
                // Matching uses ordinal, case-sensitive equality. If the list has several entries
                // with the same name, for instance a table and a view both named TableName, the
                // first one wins. No match leaves userType empty.
                ColumnUserTypeSpecification columnUserType = columnUserTypesList.FirstOrDefault(item => item.ColumnName == ret_colSpec.Name);
                if (columnUserType != null)
                { userType = columnUserType.UserType; }
                // ProviderType holds the SqlDbType code. A -1 from a null value matches no case,
                // and neither does any ordinary type, so such a column is kept as parsed. Each
                // listed legacy type gets a custom name and DataType Object, so
                // AdoNetConvertToSsisDataType decides by name.
                switch ((SqlDbType)ret_colSpec.ProviderType)
                {
                    case SqlDbType.SmallDateTime:
                        ret_colSpec.CustomType = @"smalldatetime";
                        ret_colSpec.DataType = DbType.Object;
                        break;
                    case SqlDbType.Image:
                        ret_colSpec.CustomType = @"image";
                        ret_colSpec.DataType = DbType.Object;
                        break;
                    case SqlDbType.NText:
                        ret_colSpec.CustomType = @"ntext";
                        ret_colSpec.DataType = DbType.Object;
                        break;
                    case SqlDbType.SmallMoney:
                        ret_colSpec.CustomType = @"smallmoney";
                        ret_colSpec.DataType = DbType.Object;
                        break;
                    case SqlDbType.Text:
                        ret_colSpec.CustomType = @"text";
                        ret_colSpec.DataType = DbType.Object;
                        break;
                    case SqlDbType.Timestamp:
                        ret_colSpec.CustomType = "timestamp";
                        ret_colSpec.DataType = DbType.Object;
                        break;
                    case SqlDbType.Variant:
                        ret_colSpec.CustomType = @"variant";
                        ret_colSpec.DataType = DbType.Object;
                        break;
                    case SqlDbType.Udt:
                        // Without a user type name, the CLR type's full name identifies the
                        // hierarchy and spatial types. Any other UDT gets no custom name here and
                        // ends up as DT_NTEXT through the Object branch.
                        if (string.IsNullOrWhiteSpace(userType))
                        {
                            // We don't know what type this is, but we can guess...
                            if (ret_colSpec.DotNetType != null && ret_colSpec.DotNetType.FullName == @"Microsoft.SqlServer.Types.SqlHierarchyId")
                            {
                                ret_colSpec.CustomType = @"hierarchyid";
                            }
                            else if (ret_colSpec.DotNetType != null && ret_colSpec.DotNetType.FullName == @"Microsoft.SqlServer.Types.SqlGeography")
                            {
                                ret_colSpec.CustomType = @"geography";
                            }
                            else if (ret_colSpec.DotNetType != null && ret_colSpec.DotNetType.FullName == @"Microsoft.SqlServer.Types.SqlGeometry")
                            {
                                ret_colSpec.CustomType = @"geometry";
                            }
                        }
                        else
                        {
                            // The looked-up user type name is used as it stands. Names outside the
                            // converter's custom list fall to its Object branch.
                            ret_colSpec.CustomType = userType;
                        }
                        ret_colSpec.DataType = DbType.Object;
                        break;
                }

                ret.Add(ret_colSpec);
            }

            return ret;
        }

        /// <summary>
        /// Retrieves an adequate WHERE clause for SQL SERVER databases.
        /// </summary>
        /// <param name="includedSchemas">The included schemas.</param>
        /// <param name="includedTables">The included tables.</param>
        /// <param name="schemaNameField">Name of the schema name field.</param>
        /// <param name="tableNameField">Name of the table name field.</param>
        /// <returns></returns>
        protected override string GetWhereClause(IEnumerable<string> includedSchemas, IEnumerable<string> includedTables,
            string schemaNameField, string tableNameField)
        {
            // Delegates with forceLeadingAnd set to false, so a non-empty result starts with
            // WHERE.
            return GetWhereClause(includedSchemas, includedTables, schemaNameField, tableNameField, false);
        }

        /// <summary>
        /// Retrieves an adequate WHERE clause for SQL SERVER databases. Supports a leading AND option too.
        /// </summary>
        /// <param name="includedSchemas">The included schemas.</param>
        /// <param name="includedTables">The included tables.</param>
        /// <param name="schemaNameField">Name of the schema name field.</param>
        /// <param name="tableNameField">Name of the table name field.</param>
        /// <param name="forceLeadingAnd">if set to <c>true</c> [force leading AND].</param>
        protected override string GetWhereClause(IEnumerable<string> includedSchemas, IEnumerable<string> includedTables,
            string schemaNameField, string tableNameField, bool forceLeadingAnd)
        {
            // Returns an empty string when both lists are null or empty. Example: schemas dbo and
            // sales with field TABLE_SCHEMA give " WHERE TABLE_SCHEMA IN (N'dbo','sales')". The
            // escaped values are joined by ',' inside the single N'...' pair.
            StringBuilder sb = new StringBuilder();
            bool addedSchema = false;

            if (includedSchemas != null && includedSchemas.Any())
            {
                addedSchema = true;
                sb.Append(forceLeadingAnd ? " AND " : " WHERE ");
                sb.AppendFormat(CultureInfo.InvariantCulture, "{0} IN (N'{1}')",
                    schemaNameField, string.Join(@"','", includedSchemas.Select(EscapeSqlLiteral).ToArray()));
            }

            if (includedTables != null && includedTables.Any())
            {
                // The table condition is joined with AND after a schema condition or when the
                // caller forces a leading AND; otherwise it opens the WHERE clause.
                if (forceLeadingAnd || addedSchema)
                {
                    sb.Append(" AND ");
                }
                else
                {
                    sb.Append(" WHERE ");
                }

                // in some cases the table specification is a fully quoted name
                if (includedTables.First().Contains("].["))
                {
                    // Only the first entry is inspected, and its form decides how the whole list
                    // is treated. Bracketed names such as [dbo].[Orders] are compared against '['
                    // + schema + '].[' + table + ']', built from the two fields.
                    sb.AppendFormat(CultureInfo.InvariantCulture, "'[' + {0} + '].[' + {1} + ']' IN (N'{2}')",
                        schemaNameField, tableNameField, string.Join(@"','", includedTables.Select(EscapeSqlLiteral).ToArray()));
                }
                else
                {
                    // Plain names are compared with the table field alone, so a table name found
                    // in two schemas matches in both unless a schema list narrows it.
                    sb.AppendFormat(CultureInfo.InvariantCulture, "{0} IN (N'{1}')",
                        tableNameField, string.Join(@"','", includedTables.Select(EscapeSqlLiteral).ToArray()));
                }
            }

            return sb.ToString();
        }

        #endregion
    }
}
