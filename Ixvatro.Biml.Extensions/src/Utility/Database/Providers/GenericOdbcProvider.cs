using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using Ixvatro.Utility.DataType;
using Ixvatro.Utility.Database.Specification;
using Ixvatro.Utility.Extensions;

namespace Ixvatro.Utility.Database.Providers
{
    /// <summary>
    ///     Dynamically-named class implements a database provider for any databases via ODBC.
    /// </summary>
    /// <remarks>
    /// This provider is mapped to the ADO.NET factory and the DbProviderAttribute(s) in
    /// UtilityDatabase.cs based on ProviderType: "System_Data_Odbc" will be matched to
    /// an ADO.NET Factory named "System_Data_Odbc"; plus we'll also match any Factories
    /// using the invariant names "System.Data.Odbc.OdbcConnection" and "System_Data_Odbc"
    /// based on ProviderType alone.
    /// </remarks>
    [DbProvider("System.Data.Odbc.OdbcConnection", null, ProviderType.Any)]
    [DbProvider("System.Data.Odbc.OdbcConnection", null, ProviderType.Odbc)]
    [DbProvider("System_Data_Odbc", null, ProviderType.Any)]
    [DbProvider("System_Data_Odbc", "SQLOLEDB", ProviderType.Any)]
    public class GenericOdbcProvider : DatabaseProvider
    {
        /// <summary>
        /// Invariant name: used to match the .NET provider to the matching DbProviderAttribute(s).
        /// </summary>
        private const string InvariantName = "System.Data.Odbc";

        /// <summary>
        /// GenericOdbcProvider doesn't support any specific version of SQL Server, except
        /// when this provider is being used to wrap an ADO.NET provider that specifically
        /// requests it.
        /// </summary>
        /// <param name="connectionString"></param>
        /// <param name="adoNetProvider"></param>
        /// <param name="dataTypeTarget"></param>
        /// <remarks>
        /// Database-specific code should go into the MySqlProvider, rather than the
        /// GenericOdbcProvider.
        /// </remarks>
        public GenericOdbcProvider(string connectionString, string adoNetProvider, ConsumerType dataTypeTarget) : base(connectionString, adoNetProvider, dataTypeTarget)
        {
            // The caller's ADO.NET provider name is passed through here, whereas the MySQL
            // provider pins both arguments to its own invariant name.
            InitializeConnection(adoNetProvider, InvariantName);
        }

        /// <summary>
        /// Quote the given identifier portably with double quotes, assuming SQL Standard
        /// behavior.
        /// </summary>
        /// <param name="identifier">a database object name part.</param>
        protected override string QuoteIdentifier(string identifier)
        {
            // An embedded double quote would end the quoted name early. Rather than doubling it,
            // such names are rejected with ArgumentException.
            if (identifier.Contains("\""))
            {
                throw new ArgumentException("Generic Odbc Provider does not permit double quotes to be used in identifiers", "identifier");
            }

            // For example, Orders becomes "Orders".
            return string.Format(CultureInfo.InvariantCulture, "\"{0}\"", identifier);
        }

        /// <summary>
        /// Returns the SQL for constraint metadata from the information schema.
        /// </summary>
        /// <param name="includedSchemas"></param>
        /// <param name="includedTables"></param>
        /// <remarks>
        /// Currently overridden in subclasses.  This seems very specific to SQL Server
        /// and would not be applicable to other databases.
        /// </remarks>
        protected override string RetrieveConstraintSql(IEnumerable<string> includedSchemas,
                                                        IEnumerable<string> includedTables)
        {
            return "SELECT 1";
        }

        /// <summary>
        /// Returns the grain of SQL that will be used to populate the column defaults for schema.
        /// </summary>
        protected override string PopulateColumnDefaultSql()
        {
            // ODBC markers are positional, so parameters must be bound schema first, then table.
            string text = "SELECT "
                          + "    t.COLUMN_DEFAULT, t.TABLE_SCHEMA, t.TABLE_NAME, t.COLUMN_NAME "
                          + "FROM INFORMATION_SCHEMA.COLUMNS t "
                          +
                          string.Format(CultureInfo.InvariantCulture, "WHERE t.TABLE_SCHEMA = {0}", "?");
            text += string.Format(CultureInfo.InvariantCulture, " AND t.TABLE_NAME = {0}", "?");

            return text;
        }

        /// <summary>
        /// Returns the Database schema summary SQL.
        /// </summary>
        protected override string GetDatabaseSummarySql(bool excludeViews)
        {
            // IS_VIEW is 0 only for 'BASE TABLE'; every other TABLE_TYPE is reported as a view. No
            // schema is excluded here, unlike the MySQL summary.
            string sql = string.Format("SELECT TABLE_SCHEMA AS SCHEMA_NAME, TABLE_NAME, (CASE WHEN TABLE_TYPE = 'BASE TABLE' THEN 0 ELSE 1 END) AS IS_VIEW FROM INFORMATION_SCHEMA.TABLES");

            if (excludeViews)
            {
                // WHERE starts here because the query has no earlier filter; the MySQL version
                // appends AND instead.
                sql += " WHERE TABLE_TYPE = 'BASE TABLE'";
            }

            sql += " ORDER BY TABLE_SCHEMA, TABLE_NAME";

            return sql;
        }

        /// <summary>
        /// Function to return a list of tables for a schema ordered by table name
        /// </summary>
        /// <param name="schemaName"></param>
        /// <param name="tableFilter">The table filter.</param>
        /// <param name="excludeViews"></param>
        /// <returns>
        /// a table list selection statement
        /// </returns>
        protected override string GetTableListSql(string schemaName, string tableFilter, bool excludeViews)
        {
            // The schema marker is always present, and the table marker is added only for a
            // non-blank filter. Callers must therefore bind one or two parameters to match.
            var sql = string.Format(CultureInfo.InvariantCulture, "SELECT TABLE_NAME FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_SCHEMA = {0}", "?");

            if (!tableFilter.IsNullOrWhiteSpace())
            {
                // LIKE lets the filter carry % and _ wildcards, and a filter without them matches
                // one name exactly.
                sql += string.Format(CultureInfo.InvariantCulture, " AND TABLE_NAME LIKE {0}", "?");
            }

            if (excludeViews)
            {
                sql += " AND TABLE_TYPE = 'BASE TABLE'";
            }

            sql += " ORDER BY TABLE_SCHEMA, TABLE_NAME";

            return sql;
        }

        /// <summary>
        /// Function to return a list of schemas for a database
        /// </summary>
        /// <param name="schemaFilter">The schema filter.</param>
        /// <returns>
        /// a schema list selection statement
        /// </returns>
        protected override string GetSchemaListSql(string schemaFilter)
        {
            var sql = "SELECT DISTINCT TABLE_SCHEMA FROM INFORMATION_SCHEMA.TABLES";

            // The filter marker exists only for a non-blank filter. DISTINCT is needed because
            // TABLES has one row per table, not per schema.
            if (!schemaFilter.IsNullOrWhiteSpace())
            {
                sql += string.Format(CultureInfo.InvariantCulture, " WHERE TABLE_SCHEMA LIKE {0}", "?");
            }

            sql += " ORDER BY TABLE_SCHEMA";

            return sql;
        }

        /// <summary>
        /// Get the DbType that corresponds to the column type
        /// </summary>
        /// <param name="columnTypeSpecification"></param>
        public override DbType? GetColumnDbType(IColumnTypeSpecification columnTypeSpecification)
        {
            switch (columnTypeSpecification.ProviderType)
            {
                case 2:
                    // Order matters: the 892-length object test wins over the precision-64 object
                    // test, and the zero-length test only runs when neither matched. Every branch
                    // then still defers to the base mapping, with CustomType set for
                    // OdbcConvertToSsisDataType to check first.
                    if (columnTypeSpecification.Length == 892 && columnTypeSpecification.DotNetType == typeof (object))
                    {
                        columnTypeSpecification.CustomType = "hierarchyid";
                    }
                    else if (columnTypeSpecification.Precision == 64 && columnTypeSpecification.DotNetType == typeof (object))
                    {
                        columnTypeSpecification.CustomType = "variant";
                    }
                    else if (columnTypeSpecification.Length == 0)
                    {
                        columnTypeSpecification.CustomType = "geography";
                    }
                    return base.GetColumnDbType(columnTypeSpecification);

                case 4:
                case 22:
                    // These codes return fixed-length ANSI directly, without consulting DotNetType
                    // or the base mapping.
                    return DbType.AnsiStringFixedLength;

                case 18:
                    // Int32.MaxValue tags the column "text" and any other length tags it "xml".
                    // These later map to DT_TEXT and DT_IMAGE respectively.
                    if (columnTypeSpecification.Length == Int32.MaxValue)
                    {
                        columnTypeSpecification.CustomType = "text";
                    }
                    else
                    {
                        columnTypeSpecification.CustomType = "xml";
                    }
                    return base.GetColumnDbType(columnTypeSpecification);

                case 6:
                    // Two shapes count as Currency: precision 10 with scale 4, or length 21 with
                    // precision 19 and scale 4. All other combinations use the base mapping.
                    if (columnTypeSpecification.Precision == 10 && columnTypeSpecification.Scale == 4)
                    {
                        return DbType.Currency;
                    }
                    if (columnTypeSpecification.Length == 21 && columnTypeSpecification.Precision == 19 && columnTypeSpecification.Scale == 4)
                    {
                        return DbType.Currency;
                    }
                    return base.GetColumnDbType(columnTypeSpecification);

                case 23:
                    return DbType.Date;

                // Listed explicitly but handled exactly like default.
                case 13:
                default:
                    return base.GetColumnDbType(columnTypeSpecification);
            }
        }

        /// <summary>
        /// Clean up the column length, precision and scale information.
        /// </summary>
        /// <param name="column">The column.</param>
        protected override void CleanUpLengthPrecisionScale(IColumnTypeSpecification column)
        {
            switch (column.DataType)
            {
                case DbType.AnsiString:
                case DbType.Binary:
                case DbType.AnsiStringFixedLength:
                    // An unknown (zero) length defaults to 255, and any other length is kept.
                    // Precision and scale do not apply to these types and are set to -1.
                    if (column.Length == 0)
                    {
                        column.Length = 255;
                    }
                    column.Precision = -1;
                    column.Scale = -1;
                    break;
                case DbType.String:
                case DbType.StringFixedLength:
                    if (column.Length == 0)
                    {
                        column.Length = 255;
                    }
                    column.Precision = -1;
                    column.Scale = -1;
                    break;
                case DbType.DateTime:
                    // Scale above 7 is clamped to 7, but a negative scale is left as is, unlike
                    // the Time/DateTime2 branch below.
                    if (column.Scale > 7)
                    {
                        column.Scale = 7;
                    }
                    column.Length = 0;
                    column.Precision = -1;
                    break;
                case DbType.Time:
                case DbType.DateTime2:
                case DbType.DateTimeOffset:
                    // Out-of-range scale becomes 7. For example -1 becomes 7 and 9 becomes 7,
                    // while 3 stays 3.
                    if (column.Scale < 0 || column.Scale > 7)
                    {
                        column.Scale = 7;
                    }
                    column.Length = 0;
                    column.Precision = -1;
                    break;
                case DbType.Decimal:
                // Precision and scale are kept for exact numerics; only length is cleared.
                case DbType.VarNumeric:
                    column.Length = 0;
                    break;
                case DbType.Double:
                // Floating types keep precision but drop length and scale.
                case DbType.Single:
                    column.Length = 0;
                    column.Scale = -1;
                    break;
                // Object columns keep whatever length, precision and scale they arrived with.
                case DbType.Object:
                    // Do nothing;
                    break;
                // All other types carry no modifiers, so all three are cleared.
                default:
                    column.Length = 0;
                    column.Precision = -1;
                    column.Scale = -1;
                    break;
            }
        }

        /// <summary>
        /// Converts from the source DB column type to the SSIS type.
        /// </summary>
        /// <param name="column">The column.</param>
        /// <param name="useRawDataTypeModifiers">Don't filter the resulting length/precision/scale based on the SsisDataType we compute</param>
        public override SsisDataType ConvertToSsisDataType(IColumnTypeSpecification column, bool useRawDataTypeModifiers)
        {
            // Properties cannot be passed by ref, so the values are copied into locals. The helper
            // may rewrite length (8 for timestamp, 892 for hierarchyid, 8000 for variant), and the
            // new values are written back before any cleanup sees them.
            int length = column.Length;
            int precision = column.Precision;
            int scale = column.Scale;

            SsisDataType ssisType = OdbcConvertToSsisDataType(column.DataType, ref length, ref precision, ref scale, column.IsLong, column.CustomType);
            column.Length = length;
            column.Precision = precision;
            column.Scale = scale;

            // When useRawDataTypeModifiers is true, the values written back by the helper are kept
            // as they are. Otherwise the provider-agnostic cleanup trims them against the SSIS
            // type just computed.
            if (!useRawDataTypeModifiers) ProviderAgnosticCleanUpSsisPrecisionScaleLength(ssisType, column);
            return ssisType;
        }

        /// <summary>
        /// Helper for ODBC Specific data type conversion.
        /// </summary>
        /// <param name="typeCode">The type code.</param>
        /// <param name="length">The length.</param>
        /// <param name="precision">The precision.</param>
        /// <param name="scale">The scale.</param>
        /// <param name="isLong">if set to <c>true</c> [is long].</param>
        /// <param name="customType">Type of the custom.</param>
        public static SsisDataType OdbcConvertToSsisDataType(DbType typeCode, ref int length, ref int precision, ref int scale, bool isLong, string customType)
        {
            // Apply overrides first based on provider-specific types in preference to the DbType-based ones
            // Note: In several cases, scale will be 0 and the length and precision get set automatically by the
            // caller, when returning one of difference Ssis types that we will return in the DbType switch below.
            if (customType != null)
            {
                // A custom type name overrides the DbType below. It is matched after trimming and
                // lower-casing, so " Money " counts as money. A null or unrecognised name falls
                // through to the DbType switch.
                switch (customType.Trim().ToLowerInvariant())
                {
                    case "smallmoney":
                    case "money":
                        return SsisDataType.DT_CY;
                    case "geography":
                    case "xml":
                        return SsisDataType.DT_IMAGE;
                    case "smalldatetime":
                        return SsisDataType.DT_DBTIMESTAMP;
                    case "timestamp":
                        length = 8;
                        return SsisDataType.DT_BYTES;
                    case "hierarchyid":
                        length = 892;
                        return SsisDataType.DT_BYTES;
                    case "text":
                        return SsisDataType.DT_TEXT;
                    case "variant":
                        length = 8000;
                        return SsisDataType.DT_BYTES;
                    // If we didn't find something in here, use the DbType below to fallback on:
                    // bit, int, uniqueidentifier, tinyint, smallint, bigint, real. nchar, nvarchar, char, ntext, 
                    // datetime, datetime2, datetimeoffset, time, binary, varbinary, image, float
                    // sql_variant, sysname, varchar, 
                }
            }

            // Fallback to normal conversions based on the DbType globally supported property
            switch (typeCode)
            {
                case DbType.AnsiString:
                    // DT_STR only for a non-long length from 1 to 8000. For example 8000 gives
                    // DT_STR, while 8001, 0 or -1 give DT_TEXT.
                    if (!isLong && length > 0 && length <= 8000)
                    {
                        return SsisDataType.DT_STR;
                    }
                    return SsisDataType.DT_TEXT;
                case DbType.Binary:
                    // Binary ODBC/OLEDB sources usually end up here because ssis ntext source can't do 8000+ text so we usually switch
                    // to raw binary and will do an explicit cast to .NET or alternate binary type after getting the data
                    // This is done both for XML and NVarchar(Max) in OLEDB providers
                    if (!isLong && length > 0 && length <= 8000)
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
                    return SsisDataType.DT_DBDATE;
                case DbType.DateTime:
                    // A scale up to 3 stays DT_DBTIMESTAMP, and 4 or more needs DT_DBTIMESTAMP2.
                    // Cleanup clamps DateTime scale to at most 7 first, so 9 becomes 7 and lands
                    // here as DT_DBTIMESTAMP2.
                    if (scale > 3)
                    {
                        return SsisDataType.DT_DBTIMESTAMP2;
                    }
                    return SsisDataType.DT_DBTIMESTAMP;
                case DbType.Decimal:
                    return SsisDataType.DT_NUMERIC;
                case DbType.Double:
                    return SsisDataType.DT_R8;
                case DbType.Guid:
                    // Note: this actually might be simpler to map into DT_BYTES with LEN = 16 
                    return SsisDataType.DT_GUID;
                case DbType.Int16:
                    return SsisDataType.DT_I2;
                case DbType.Int32:
                    return SsisDataType.DT_I4;
                case DbType.Int64:
                    return SsisDataType.DT_I8;
                case DbType.Object:
                    return SsisDataType.DT_NTEXT;
                case DbType.SByte:
                    return SsisDataType.DT_I1;
                case DbType.Single:
                    return SsisDataType.DT_R4;
                case DbType.String:
                    // The Unicode limit is half the ANSI one: 4000 gives DT_WSTR, while 4001, 0 or
                    // -1 give DT_NTEXT.
                    if (!isLong && length > 0 && length <= 4000)
                    {
                        return SsisDataType.DT_WSTR;
                    }
                    return SsisDataType.DT_NTEXT;
                case DbType.Time:
                    return SsisDataType.DT_DBTIME2;
                case DbType.UInt16:
                    return SsisDataType.DT_UI2;
                case DbType.UInt32:
                    return SsisDataType.DT_UI4;
                case DbType.UInt64:
                    return SsisDataType.DT_UI8;
                case DbType.VarNumeric:
                    return SsisDataType.DT_BYTES;
                case DbType.AnsiStringFixedLength:
                    // Fixed-length strings skip the length and isLong checks applied to AnsiString
                    // and String, so any length returns DT_STR or DT_WSTR.
                    return SsisDataType.DT_STR;
                case DbType.StringFixedLength:
                    return SsisDataType.DT_WSTR;
                case DbType.Xml:
                    // Note: we may need to use NTEXT intermediary here as a LOB type or to convert from .NET System.Xml.Xmldocument
                    // Also need to convert to .NET class System.String as an intermediary, then handle System.String->XML in target
                    return SsisDataType.DT_NTEXT;
                case DbType.DateTime2:
                    return SsisDataType.DT_DBTIMESTAMP2;
                case DbType.DateTimeOffset:
                    return SsisDataType.DT_DBTIMESTAMPOFFSET;
                default:
                    // Every named DbType member has a case above, so this is reached only with a
                    // value cast from an integer outside the enum.
                    throw new ArgumentOutOfRangeException("typeCode");
            }
        }
    }
}
