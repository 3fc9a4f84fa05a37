/*
 * Supplies the SQL and type handling used to read Netezza metadata over OLE DB, and lists schemas
 * and tables from the _v_table system view. The constraint and column-default queries are replaced
 * with a statement that returns no rows, so those lookups come back empty. Type information is
 * handled in three places. Provider type codes are read as OleDbType values and converted to
 * DbType. Length, precision and scale are normalized per DbType. GetNativeType maps a DbType to a
 * type name string.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Data.Common;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;

using Ixvatro.Utility.DataType;
using Ixvatro.Utility.Database.Specification;
using Ixvatro.Utility.Extensions;
using Ixvatro.Utility.Logging;

namespace Ixvatro.Utility.Database.Providers
{
    [DbProvider("System.Data.OleDb.OleDbConnection", "NZOLEDB", ProviderType.Any)]
    public sealed class NetezzaOleDbProvider : DatabaseProvider
    {
        private const string InvariantName = "System.Data.OleDb";

        public NetezzaOleDbProvider(
            string connectionString,
            string adoNetProvider,
            ConsumerType dataTypeTarget)
            : base(connectionString, adoNetProvider, dataTypeTarget)
        {
            // Unlike the generic provider, the second argument is fixed to System.Data.OleDb.
            InitializeConnection(adoNetProvider, InvariantName);
        }

        protected override string QuoteIdentifier(string identifier)
        {
            // A quote is rejected instead of doubled; for example Sales becomes "Sales".
            if (identifier.Contains("\""))
            {
                throw new ArgumentException("Netezza does not permit double quotes to be used in identifiers", "identifier");
            }

            return string.Format(CultureInfo.InvariantCulture, "\"{0}\"", identifier);
        }

        protected override string PopulateColumnDefaultSql()
        {
            // WHERE 1=0 is never true, so this yields an empty result and no column defaults are
            // found.
            return "SELECT 1 WHERE 1=0";
        }

        protected override string RetrieveConstraintSql(
            IEnumerable<string> includedSchemas,
            IEnumerable<string> includedTables)
        {
            // The same empty query is used here, so no constraints are reported.
            return "SELECT 1 WHERE 1=0";
        }

        protected override string GetDatabaseSummarySql(bool excludeViews)
        {
            // OWNER and TABLENAME are renamed to the column names the generic summary uses. Every
            // row gets IS_VIEW 0, and rows are ordered by owner and then table name.
            return "SELECT OWNER AS SCHEMA_NAME, TABLENAME AS TABLE_NAME, 0 AS IS_VIEW FROM _v_table ORDER BY OWNER, TABLENAME";
        }

        protected override string GetTableListSql(string schemaName, string tableFilter, bool excludeViews)
        {
            // OWNER serves as the schema. There is one ? for the owner, plus a second for the LIKE
            // pattern when tableFilter is not blank.
            string tableListSql = string.Format(
                CultureInfo.InvariantCulture,
                "SELECT TABLENAME AS TABLE_NAME FROM _v_table WHERE OWNER = {0}",
                "?");
            if (!StringChecker.IsNullOrWhiteSpace(tableFilter))
            {
                tableListSql += string.Format(
                    CultureInfo.InvariantCulture,
                    " AND TABLENAME LIKE {0}",
                    "?");
            }
            tableListSql += " ORDER BY OWNER, TABLENAME";

            return tableListSql;
        }

        protected override string GetSchemaListSql(string schemaFilter)
        {
            // DISTINCT reduces the owners of all tables to one row per owner.
            string schemaListSql = "SELECT DISTINCT OWNER AS TABLE_SCHEMA FROM _v_table";

            if (!StringChecker.IsNullOrWhiteSpace(schemaFilter))
            {
                schemaListSql += string.Format(
                    CultureInfo.InvariantCulture,
                    " WHERE OWNER LIKE {0}",
                    "?");
            }

            schemaListSql += " ORDER BY OWNER";
            return schemaListSql;
        }

        /// <summary>
        /// Resets the attributes that do not apply to the column's DbType, using 0 for an unused
        /// Length and -1 for an unused Precision or Scale.
        /// </summary>
        protected override void CleanUpLengthPrecisionScale(IColumnTypeSpecification column)
        {
            switch (column.DataType)
            {
                case System.Data.DbType.AnsiString:
                case System.Data.DbType.Binary:
                case System.Data.DbType.String:
                case System.Data.DbType.AnsiStringFixedLength:
                case System.Data.DbType.StringFixedLength:
                    // Length is valid on these data types, but Precision and Scale are not
                    column.Precision = -1;
                    column.Scale = -1;
                    break;

                // Example: a DateTime2 with Scale 9 or -1 ends with Scale 7, Length 0 and
                // Precision -1, while a Scale of 3 is kept as is.
                case System.Data.DbType.Time:
                case System.Data.DbType.DateTime2:
                case System.Data.DbType.DateTimeOffset:
                    // If no valid value was supplied for scale on a time-based column we
                    // need to supply a default value of 7.
                    if (column.Scale < 0 || column.Scale > 7)
                    {
                        column.Scale = 7;
                    }

                    column.Length = 0;
                    column.Precision = -1;
                    break;

                case System.Data.DbType.Decimal:
                case System.Data.DbType.VarNumeric:
                    // Precision is valid on these data types, but Length is not - so clear out the Length value
                    column.Length = 0;
                    break;

                case System.Data.DbType.Single:
                case System.Data.DbType.Double:
                    // Scale is not valid on these data types - so clear out the Scale and Length values
                    column.Length = 0;
                    column.Scale = -1;
                    break;

                // Object columns keep whatever Length, Precision and Scale they arrived with.
                case System.Data.DbType.Object:
                    break;

                default:
                    // These data types support neither Precision or Scale, so we might as well clear out any Length, Precision and Scale values
                    column.Length = 0;
                    column.Precision = -1;
                    column.Scale = -1;
                    break;
            }
        }

        /// <summary>
        /// Maps a DbType to a Netezza type name string. Several DbTypes share a name: Guid and Xml
        /// both give varchar, and Single and Double both give decimal. DbType.Object, or any value
        /// outside the enum, reaches the default and throws ArgumentOutOfRangeException.
        /// </summary>
        public static string GetNativeType(DbType columnType)
        {
            switch (columnType)
            {
                case DbType.AnsiStringFixedLength:
                case DbType.StringFixedLength:
                    {
                        return "character";
                    }
                case DbType.AnsiString:
                case DbType.String:
                case DbType.Xml:
                case DbType.Guid:
                    {
                        return "varchar";
                    }
                case DbType.SByte:
                    {
                        return "byteint";
                    }
                case DbType.Byte:
                    {
                        return "unsignedByte";
                    }
                case DbType.Boolean:
                    {
                        return "boolean";
                    }
                case DbType.Binary:
                case DbType.VarNumeric:
                    {
                        return "base64Binary";
                    }
                case DbType.Date:
                    {
                        return "date";
                    }
                case DbType.DateTime:
                case DbType.DateTime2:
                case DbType.DateTimeOffset:
                case DbType.Time:
                    {
                        return "timestamp";
                    }
                case DbType.Decimal:
                case DbType.Currency:
                    {
                        return "decimal";
                    }
                case DbType.Single:
                case DbType.Double:
                    {
                        return "decimal";
                    }
                case DbType.Int16:
                    {
                        return "smallint";
                    }
                case DbType.Int32:
                    {
                        return "integer";
                    }
                case DbType.Int64:
                    {
                        return "long";
                    }
                case DbType.UInt16:
                    {
                        return "unsignedShort";
                    }
                case DbType.UInt32:
                    {
                        return "unsignedInt";
                    }
                case DbType.UInt64:
                    {
                        return "unsignedLong";
                    }
                default:
                    {
                        throw new ArgumentOutOfRangeException("columnType");
                    }
            }
        }

        /// <summary>
        /// Interprets the column's ProviderType as an OleDbType code and lets
        /// DataTypeConversion.ToDbType choose the DbType.
        /// </summary>
        public override DbType? GetColumnDbType(
            IColumnTypeSpecification columnTypeSpecification)
        {
            return DataTypeConversion.ToDbType((OleDbType)columnTypeSpecification.ProviderType);
        }
    }
}
