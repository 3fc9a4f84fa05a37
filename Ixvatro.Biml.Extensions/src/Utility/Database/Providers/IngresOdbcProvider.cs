/*
 * Builds the same Ingres catalog queries and DbType mapping for connections made through
 * System.Data.Odbc, on top of GenericOdbcProvider. Identifiers are quoted with double quotes
 * instead of backticks. The database summary, column, constraint and view queries read the
 * IITABLES, IICOLUMNS, IICONSTRAINTS and iiviews catalogs, and the inherited GetWhereClause
 * supplies their schema and table filters.
 */
#region

using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Text;

using Biml;
using Biml.Constants;

using Ixvatro.Utility.DataType;
using Ixvatro.Utility.Database.Specification;

#endregion

namespace Ixvatro.Utility.Database.Providers
{
    /// <summary>
    /// Four registrations: the ODBC connection type name for any provider type and for ODBC, and
    /// System_Data_Odbc with null or SQLOLEDB as the second argument.
    /// </summary>
    [DbProvider("System.Data.Odbc.OdbcConnection", null, ProviderType.Any)]
    [DbProvider("System.Data.Odbc.OdbcConnection", null, ProviderType.Odbc)]
    [DbProvider("System_Data_Odbc", null, ProviderType.Any)]
    [DbProvider("System_Data_Odbc", "SQLOLEDB", ProviderType.Any)]
    public sealed class IngresOdbcProvider : GenericOdbcProvider
    {
        private const string InvariantName = "System.Data.Odbc";

        /// <summary>
        /// The caller's adoNetProvider is the first InitializeConnection argument here, with
        /// System.Data.Odbc as the second.
        /// </summary>
        public IngresOdbcProvider
            (
                string connectionString
              , string adoNetProvider
              , ConsumerType dataTypeTarget
            ) : base(connectionString, adoNetProvider, dataTypeTarget) => InitializeConnection(adoNetProvider, InvariantName);

        /// <summary>
        /// Wraps the name in double quotes, so Orders becomes "Orders". An embedded double quote
        /// cannot be escaped, so it raises ArgumentException, and a null identifier fails on the
        /// Contains call.
        /// </summary>
        protected override string QuoteIdentifier(string identifier)
        {
            if (identifier.Contains("\""))
            {
                throw new ArgumentException("Ingres Odbc Provider does not permit double quotes to be used in identifiers", nameof(identifier));
            }
            return string.Format(CultureInfo.InvariantCulture, "\"{0}\"", identifier);
        }

        /// <summary>
        /// Any TABLE_TYPE other than 'T' reports IS_VIEW = 1. Without excludeViews only tables
        /// and views are listed. The filter has to be appended before ORDER BY.
        /// </summary>
        protected override string GetDatabaseSummarySql(bool excludeViews)
        {
            var databaseSummarySql = "SELECT TABLE_OWNER AS SCHEMA_NAME, TABLE_NAME, (CASE WHEN TABLE_TYPE = 'T' THEN 0 ELSE 1 END) AS IS_VIEW FROM IITABLES";

            if (excludeViews)
            {
                databaseSummarySql += " WHERE TABLE_TYPE = 'T'";
            }
            else
            {
                databaseSummarySql += " WHERE (TABLE_TYPE = 'T' OR TABLE_TYPE = 'V')";
            }

            databaseSummarySql += " ORDER BY TABLE_OWNER, TABLE_NAME";
            return databaseSummarySql;
        }

        /// <summary>
        /// The JOIN to IITABLES limits rows to tables, or to tables and views. It must come before
        /// the GetWhereClause text and the closing sort on owner, table and column sequence.
        /// </summary>
        public override string GetAllTableColumnsSql
            (
                IEnumerable<string> includedSchemas
              , IEnumerable<string> includedTables
              , bool excludeViews
            )
        {
            var allTableColumnsSql = new StringBuilder();

            // Constant 0 fills DATA_COMPRESSION and IsAutoIncrement, and COLUMN_LENGTH serves as
            // both CHAR_LENGTH and DATA_PRECISION.
            allTableColumnsSql.Append("SELECT c.TABLE_OWNER AS \"SCHEMA_NAME\", c.TABLE_NAME AS \"TABLE_NAME\", 0 AS \"DATA_COMPRESSION\", c.COLUMN_NAME AS \"COLUMN_NAME\", " +
                "c.COLUMN_SEQUENCE AS \"COLUMN_ID\", c.COLUMN_INGDATATYPE AS \"DATA_TYPE_ID\", c.COLUMN_DATATYPE AS \"DATA_TYPE\", c.COLUMN_LENGTH AS \"CHAR_LENGTH\", " +
                "c.COLUMN_LENGTH AS \"DATA_PRECISION\", c.COLUMN_SCALE AS \"DATA_SCALE\", CASE WHEN c.COLUMN_NULLS = 'Y' THEN 1 ELSE 0 END AS \"NULLABLE\", " +
                "c.COLUMN_INTERNAL_LENGTH AS \"DATA_LENGTH\", c.COLUMN_DEFAULT_VAL \"COLUMN_DEFAULT\", 0 AS \"IsAutoIncrement\" FROM IICOLUMNS c");

            if (excludeViews)
            {
                allTableColumnsSql.Append(" JOIN IITABLES t ON c.TABLE_OWNER = t.TABLE_OWNER AND c.TABLE_NAME = t.TABLE_NAME AND t.TABLE_TYPE = 'T'");
            }
            else
            {
                allTableColumnsSql.Append(" JOIN IITABLES t ON c.TABLE_OWNER = t.TABLE_OWNER AND c.TABLE_NAME = t.TABLE_NAME AND (t.TABLE_TYPE = 'T' OR t.TABLE_TYPE = 'V')");
            }

            allTableColumnsSql.Append(GetWhereClause(includedSchemas, includedTables, "c.TABLE_OWNER", "c.TABLE_NAME"));
            allTableColumnsSql.Append(" ORDER BY c.TABLE_OWNER, c.TABLE_NAME, c.COLUMN_SEQUENCE");
            return allTableColumnsSql.ToString();
        }

        /// <summary>
        /// Yields one row per constraint column for primary, unique and foreign keys. The LEFT
        /// JOINs keep constraints that have no index columns, and those get ORDINAL_POSITION -1.
        /// The referenced-constraint fields are always empty strings. The filter text follows the
        /// IN list and precedes ORDER BY with no separating space.
        /// </summary>
        protected override string RetrieveConstraintSql
            (
                IEnumerable<string> includedSchemas
              , IEnumerable<string> includedTables
            )
        {
            var retrieveConstraintSql =
                  @"SELECT "
                + @"	  con.CONSTRAINT_NAME "
                + @"	, con.SCHEMA_NAME AS CONSTRAINT_SCHEMA "
                + @"	, CASE con.CONSTRAINT_TYPE "
                + @"	    WHEN 'P' THEN 'PRIMARY KEY' "
                + @"	    WHEN 'U' THEN 'UNIQUE KEY' "
                + @"	    WHEN 'R' THEN 'FOREIGN KEY' "
                + @"	    ELSE '' "
                + @"	  END AS CONSTRAINT_TYPE "
                + @"    , con.SCHEMA_NAME AS TABLE_SCHEMA "
                + @"    , con.TABLE_NAME "
                + @"	, col_usage.COLUMN_NAME "
                + @"	, '' AS UNIQUE_CONSTRAINT_SCHEMA "
                + @"	, '' AS UNIQUE_CONSTRAINT_NAME "
                + @"	, COALESCE(col_usage.KEY_SEQUENCE, -1) AS ORDINAL_POSITION "
                + @"FROM "
                + @"	IICONSTRAINTS con "
                + @"    LEFT JOIN iiconstraint_indexes indexes ON (con.SCHEMA_NAME = indexes.SCHEMA_NAME AND con.CONSTRAINT_NAME = indexes.CONSTRAINT_NAME) "
                + @"	LEFT JOIN iiindex_columns col_usage    ON (indexes.SCHEMA_NAME = col_usage.INDEX_OWNER AND indexes.INDEX_NAME = col_usage.INDEX_NAME) "
                + @"WHERE  con.CONSTRAINT_TYPE IN ('P', 'U', 'R')"
                + GetWhereClause(includedSchemas, includedTables, "con.SCHEMA_NAME", "con.TABLE_NAME", true)
                + @"ORDER BY  "
                + @"	  con.CONSTRAINT_NAME "
                + @"	, col_usage.KEY_SEQUENCE ";

            return retrieveConstraintSql;
        }

        /// <summary>
        /// Reassembles each view definition from up to 99 TEXT_SEGMENT rows, grouped by owner and
        /// name after the filter is applied.
        /// </summary>
        protected override string RetrieveViewSql
            (
                IEnumerable<string> includedSchemas
              , IEnumerable<string> includedTables
            )
        {
            var retrieveViewSql = new StringBuilder();

            retrieveViewSql.Append("SELECT TABLE_OWNER AS TABLE_SCHEMA, TABLE_NAME, false AS OPAQUE_METADATA, false AS CHECK_OPTION, false AS SCHEMA_BOUND, (");

            // Terms 1 to 98 end with ' + ' and term 99 is added alone, so no operator dangles. A
            // view with two segments gets segment 1 + segment 2 + 97 empty strings as DEFINITION.
            for (var i = 1; i < 99; i++)
            {
                retrieveViewSql.AppendFormat(
                    CultureInfo.InvariantCulture, "max(case when TEXT_SEQUENCE = {0} then TEXT_SEGMENT else '' end) + ", i
                );
            }

            retrieveViewSql.Append("max(case when TEXT_SEQUENCE = 99 then TEXT_SEGMENT else '' end)");
            retrieveViewSql.Append(") as DEFINITION FROM iiviews");
            retrieveViewSql.Append(GetWhereClause(includedSchemas, includedTables, "TABLE_OWNER", "TABLE_NAME"));
            retrieveViewSql.Append(" group by TABLE_OWNER, TABLE_NAME");

            return retrieveViewSql.ToString();
        }

        /// <summary>
        /// Maps RawDataTypeId to a DbType, handling each id and its negative alike. When
        /// RawDataType is null it returns Object without touching the specification.
        /// </summary>
        public override DbType? GetColumnDbType(IColumnTypeSpecification columnTypeSpecification)
        {
            if (columnTypeSpecification.RawDataType == null)
            {
                return DbType.Object;
            }

            var precision = columnTypeSpecification.Precision;
            var scale = columnTypeSpecification.Scale;
            var length = columnTypeSpecification.Length;

            var dbType = DbType.Object;

            // Time, DateTime2, Double, Date and Decimal ids zero Length. Int64 and Boolean also
            // set precision and scale to -1. Ids 25, 22 and 28 set Length to -1. Unlisted ids stay
            // Object.
            switch (columnTypeSpecification.RawDataTypeId)
            {
                case -6:
                case 6:
                    length = 0;
                    dbType = DbType.Time;
                    break;
                case -9:
                case 9:
                    length = 0;
                    dbType = DbType.DateTime2;
                    break;
                case -30:
                case 30:
                    length = 0;
                    precision = -1;
                    scale = -1;
                    dbType = DbType.Int64;
                    break;
                case -31:
                case 31:
                    length = 0;
                    dbType = DbType.Double;
                    break;
                case -4:
                case 4:
                    length = 0;
                    dbType = DbType.Date;
                    break;
                case -3:
                case 3:
                    length = 0;
                    dbType = DbType.Date;
                    break;
                case -23:
                case 23:
                    dbType = DbType.Binary;
                    break;
                case -24:
                case 24:
                    dbType = DbType.Binary;
                    break;
                case -25:
                case 25:
                    length = -1;
                    dbType = DbType.Binary;
                    break;

                case -38:
                case 38:
                    length = 0;
                    precision = -1;
                    scale = -1;
                    dbType = DbType.Boolean;
                    break;
                case -5:
                case 5:
                    dbType = DbType.Currency;
                    break;
                case -20:
                case 20:
                    dbType = DbType.AnsiStringFixedLength;
                    break;
                case -21:
                case 21:
                    dbType = DbType.AnsiString;
                    break;
                case -22:
                case 22:
                    length = -1;
                    dbType = DbType.AnsiString;
                    break;
                case -27:
                case 27:
                    dbType = DbType.String;
                    break;
                case -28:
                case 28:
                    length = -1;
                    dbType = DbType.String;
                    break;
                case -10:
                case 10:
                    length = 0;
                    dbType = DbType.Decimal;
                    break;
            }

            // Written back in every non-null case, so an unmatched id rewrites the values it read;
            // for example, id 27 returns String with all three unchanged.
            columnTypeSpecification.Precision = precision;
            columnTypeSpecification.Scale = scale;
            columnTypeSpecification.Length = length;

            return dbType;
        }
    }
}
