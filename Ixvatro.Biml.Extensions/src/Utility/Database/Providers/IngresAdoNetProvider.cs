/*
 * Supplies the Ingres-specific parts the DatabaseProvider base calls when it reads metadata
 * through the Ingres.Client ADO.NET provider: identifier quoting, SQL text for catalog queries,
 * and mappings from numeric type codes to SSIS and DbType values. The query builders only return
 * strings. Column, constraint and view queries read the IITABLES, IICOLUMNS, IICONSTRAINTS and
 * iiviews catalogs, and the inherited GetWhereClause supplies their schema and table filters. The
 * default, table-list and schema-list queries read INFORMATION_SCHEMA and leave @schema and @table
 * as named parameters. Both type-mapping methods also write adjusted precision, scale or length
 * back onto the column specification they receive.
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
using Ixvatro.Utility.Extensions;

#endregion

namespace Ixvatro.Utility.Database.Providers
{
    /// <summary>
    /// Registers the class under the same provider name held by InvariantName.
    /// </summary>
    [DbProvider("Ingres.Client")]
    public sealed class IngresAdoNetProvider : DatabaseProvider
    {
        private const string InvariantName = "Ingres.Client";

        /// <summary>
        /// All three arguments go to the base, then InitializeConnection receives InvariantName in
        /// both positions, so the adoNetProvider value takes no part in that call.
        /// </summary>
        public IngresAdoNetProvider
            (
                string connectionString
              , string adoNetProvider
              , ConsumerType dataTypeTarget
            ) : base(connectionString, adoNetProvider, dataTypeTarget) => InitializeConnection(InvariantName, InvariantName);

        /// <summary>
        /// Wraps a name in backticks, so Sales becomes `Sales`. An embedded backtick cannot be
        /// escaped here, so such a name is rejected with ArgumentException, and a null identifier
        /// fails on the Contains call.
        /// </summary>
        protected override string QuoteIdentifier(string identifier)
        {
            if (identifier.Contains("`"))
            {
                throw new ArgumentException("Ingres does not permit backticks to be used in identifiers", nameof(identifier));
            }
            return string.Format(CultureInfo.InvariantCulture, "`{0}`", identifier);
        }

        /// <summary>
        /// Composite format string with {0} for the schema and {1} for the table, both already
        /// inside backticks rather than passed through QuoteIdentifier.
        /// </summary>
        public override string SelectSql => "SELECT * FROM `{0}`.`{1}`";


        protected override string PopulateColumnDefaultSql()
        {
            return
                          "SELECT " +
                "    t.COLUMN_DEFAULT, t.TABLE_SCHEMA, t.TABLE_NAME, t.COLUMN_NAME " +
                "FROM INFORMATION_SCHEMA.COLUMNS t " +
                string.Format(CultureInfo.InvariantCulture, "WHERE t.TABLE_SCHEMA = {0}", "@schema") +
                string.Format(CultureInfo.InvariantCulture, " AND t.TABLE_NAME = {0}", "@table")
                ;
        }

        /// <summary>
        /// IS_VIEW is 1 for any type other than 'T'. Without excludeViews only tables and views are
        /// listed; the filter must stay ahead of ORDER BY.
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
        /// Lists every column of every selected object in one query. The parts must be appended in
        /// the order SELECT, JOIN, filter, ORDER BY.
        /// </summary>
        public override string GetAllTableColumnsSql
            (
                IEnumerable<string> includedSchemas
              , IEnumerable<string> includedTables
              , bool excludeViews
            )
        {
            var allTableColumnsSql = new StringBuilder();

            // COLUMN_LENGTH feeds both CHAR_LENGTH and DATA_PRECISION, and DATA_COMPRESSION and
            // IsAutoIncrement are constant 0 on every row.
            allTableColumnsSql.Append("SELECT c.TABLE_OWNER AS \"SCHEMA_NAME\", c.TABLE_NAME AS \"TABLE_NAME\", 0 AS \"DATA_COMPRESSION\", c.COLUMN_NAME AS \"COLUMN_NAME\", " +
                "c.COLUMN_SEQUENCE AS \"COLUMN_ID\", c.COLUMN_INGDATATYPE AS \"DATA_TYPE_ID\", c.COLUMN_DATATYPE AS \"DATA_TYPE\", c.COLUMN_LENGTH AS \"CHAR_LENGTH\", " +
                "c.COLUMN_LENGTH AS \"DATA_PRECISION\", c.COLUMN_SCALE AS \"DATA_SCALE\", CASE WHEN c.COLUMN_NULLS = 'Y' THEN 1 ELSE 0 END AS \"NULLABLE\", " +
                "c.COLUMN_INTERNAL_LENGTH AS \"DATA_LENGTH\", c.COLUMN_DEFAULT_VAL \"COLUMN_DEFAULT\", 0 AS \"IsAutoIncrement\" FROM IICOLUMNS c");

            // The inner join to IITABLES does the type filtering: columns of objects whose type is
            // outside the allowed set find no matching row and drop out.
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
        /// Returns one row per key column for primary, unique and foreign key constraints, ordered
        /// by constraint name and then key position.
        /// </summary>
        protected override string RetrieveConstraintSql
            (
                IEnumerable<string> includedSchemas
              , IEnumerable<string> includedTables
            )
        {
            // Both joins are LEFT, so a constraint without index column rows still appears once,
            // with a null COLUMN_NAME and ORDINAL_POSITION -1 from the COALESCE. The ELSE ''
            // branch is never reached because the WHERE keeps only P, U and R. The GetWhereClause
            // text sits directly between the closing parenthesis and ORDER BY, with no space added
            // on either side.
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
        /// Rebuilds each view's definition from iiviews, which stores it as numbered text segments.
        /// </summary>
        protected override string RetrieveViewSql
            (
                IEnumerable<string> includedSchemas
              , IEnumerable<string> includedTables
            )
        {
            var retrieveViewSql = new StringBuilder();

            retrieveViewSql.Append("SELECT TABLE_OWNER AS TABLE_SCHEMA, TABLE_NAME, false AS OPAQUE_METADATA, false AS CHECK_OPTION, false AS SCHEMA_BOUND, (");

            // The loop emits terms for sequences 1 to 98, each followed by ' + '. The 99th term is
            // appended without a trailing plus. Within a view's group, each max(case ...) picks
            // that sequence's segment or '' if there is none. A three-segment view therefore
            // yields segments 1, 2 and 3 followed by 96 empty strings. Text at sequences above 99
            // is not part of DEFINITION.
            for (var i = 1; i < 99; i++)
            {
                retrieveViewSql.AppendFormat(
                    CultureInfo.InvariantCulture, "max(case when TEXT_SEQUENCE = {0} then TEXT_SEGMENT else '' end) + ", i
                );
            }

            retrieveViewSql.Append("max(case when TEXT_SEQUENCE = 99 then TEXT_SEGMENT else '' end)");
            retrieveViewSql.Append(") as DEFINITION FROM iiviews");
            // The filter precedes group by, so rows are restricted by owner and name before they
            // collapse into one row per view.
            retrieveViewSql.Append(GetWhereClause(includedSchemas, includedTables, "TABLE_OWNER", "TABLE_NAME"));
            retrieveViewSql.Append(" group by TABLE_OWNER, TABLE_NAME");

            return retrieveViewSql.ToString();
        }

        /// <summary>
        /// Maps ProviderType to an SSIS type and may change the column as a side effect. Code 3
        /// copies the raw precision and scale. Codes 8, 7, 93 and 91 clear both to 0. Codes 1, 12,
        /// -2 and -3 copy RawLength into Length. Any unlisted code falls back to Text.
        /// </summary>
        public override SsisDataType ConvertToSsisDataType(IColumnTypeSpecification column, bool useRawDataTypeModifiers)
        {
            switch (column.ProviderType)
            {
                case -5:
                    return SsisDataType.Int64;
                case 4:
                    return SsisDataType.Int32;
                case 3:
                    column.Precision = column.RawPrecision;
                    column.Scale = column.RawScale;
                    return SsisDataType.Numeric;
                case 5:
                    return SsisDataType.Int16;
                case -6:
                    return SsisDataType.SByte;
                case 8:
                    column.Precision = 0;
                    column.Scale = 0;
                    return SsisDataType.Double;
                case 7:
                    column.Precision = 0;
                    column.Scale = 0;
                    return SsisDataType.Single;
                case 93:
                    column.Precision = 0;
                    column.Scale = 0;
                    return SsisDataType.DateTime;
                case 91:
                    column.Precision = 0;
                    column.Scale = 0;
                    return SsisDataType.DateTime;
                case -3:
                case -2:
                    column.Length = column.RawLength;
                    return SsisDataType.Bytes;
                case -4:
                    return SsisDataType.Image;
                case 16:
                    return SsisDataType.Boolean;
                // Code 92 becomes an 8-character string, so Length is forced to 8 and precision
                // and scale are cleared.
                case 92:
                    column.Precision = 0;
                    column.Scale = 0;
                    column.Length = 8;
                    return SsisDataType.String;
                case 1:
                    column.Length = column.RawLength;
                    return SsisDataType.String;
                case -1:
                    return SsisDataType.Text;
                case 12:
                    column.Length = column.RawLength;
                    return SsisDataType.String;
                default:
                    return SsisDataType.Text;
            }
        }

        /// <summary>
        /// Picks a DbType from RawDataTypeId, treating each id and its negative alike. When
        /// RawDataType is null it returns Object and leaves the specification untouched.
        /// </summary>
        public override DbType? GetColumnDbType(IColumnTypeSpecification columnTypeSpecification)
        {
            if (columnTypeSpecification.RawDataType == null)
            {
                return DbType.Object;
            }

            // Working copies start from the current values, so cases that set nothing keep them.
            var precision = columnTypeSpecification.Precision;
            var scale = columnTypeSpecification.Scale;
            var length = columnTypeSpecification.Length;

            var dbType = DbType.Object;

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
                // Length -1 is set only for the id pairs 25, 22 and 28, while 23, 24, 21 and 27
                // keep the incoming length.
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

            // All three values are written back in every non-null case. For example, id -22
            // returns AnsiString with Length -1 and precision and scale as they came in. An
            // unmatched id stays Object and rewrites the same values it read.
            columnTypeSpecification.Precision = precision;
            columnTypeSpecification.Scale = scale;
            columnTypeSpecification.Length = length;

            return dbType;
        }

        protected override string GetTableListSql
            (
                string schemaName
              , string tableFilter
              , bool excludeViews
            )
        {
            var result = string.Format(CultureInfo.InvariantCulture, "SELECT TABLE_NAME FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_SCHEMA = {0}", "@schema");

            if (!tableFilter.IsNullOrWhiteSpace())
            {
                result += string.Format(CultureInfo.InvariantCulture, " AND TABLE_NAME LIKE {0}", "@table");
            }

            if (excludeViews)
            {
                result += " AND TABLE_TYPE = 'BASE TABLE'";
            }

            result += " ORDER BY TABLE_SCHEMA, TABLE_NAME";
            return result;
        }

        protected override string GetSchemaListSql(string schemaFilter)
        {
            var query = "SELECT DISTINCT TABLE_SCHEMA FROM INFORMATION_SCHEMA.TABLES";
            if (!schemaFilter.IsNullOrWhiteSpace())
            {
                query += string.Format(CultureInfo.InvariantCulture, " WHERE TABLE_SCHEMA LIKE {0}", "@schema");
            }
            query += " ORDER BY TABLE_SCHEMA";

            return query;
        }
    }
}
