/*
 * Supplies catalog SQL for an ODBC connection whose metadata sits in sysprogress system tables,
 * under several registered provider names. Schema, table, column, index and view listings are all
 * returned as SQL text with backtick-quoted identifiers. Constraint queries return no rows, and
 * bulk default lookup is unsupported. Column types map to DbType by parsing the raw type name when
 * one is present, and otherwise through the SqlDbType conversion of SqlParameter.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.Odbc;
using System.Text;
using Microsoft.Data.SqlClient;
using Ixvatro.Utility.DataType;
using Ixvatro.Utility.Database.Specification;
using Ixvatro.Utility.Extensions;

namespace Ixvatro.Utility.Database.Providers
{
    /// <summary>
    /// The same class is registered four times, under two connection names and two provider types,
    /// including one entry tied to SQLOLEDB.
    /// </summary>
    [DbProvider("System.Data.Odbc.OdbcConnection", null, ProviderType.Any)]
    [DbProvider("System.Data.Odbc.OdbcConnection", null, ProviderType.Odbc)]
    [DbProvider("System_Data_Odbc", null, ProviderType.Any)]
    [DbProvider("System_Data_Odbc", "SQLOLEDB", ProviderType.Any)]
    public sealed class OpenEdgeOdbcProvider : DatabaseProvider
    {
        private const string InvariantName = "System.Data.Odbc";

        public OpenEdgeOdbcProvider(string connectionString, string adoNetProvider, ConsumerType dataTypeTarget)
            : base(connectionString, adoNetProvider, dataTypeTarget)
        {
            // The ODBC invariant name is passed as both arguments, so the connection comes from
            // the System.Data.Odbc factory.
            InitializeConnection(InvariantName, InvariantName);
        }

        /// <summary>
        /// A backtick cannot be escaped inside a backtick-quoted name, so any identifier containing
        /// one is rejected; otherwise "Orders" becomes "`Orders`".
        /// </summary>
        protected override string QuoteIdentifier(string identifier)
        {
            return identifier.Contains("`")
                       ? throw new ArgumentException("OpenEdge does not permit backticks to be used in identifiers", "identifier")
                       : $"`{identifier}`";
        }

        public override string SelectSql => "SELECT * FROM `{0}`.`{1}`";

        /// <summary>
        /// WHERE 1=0 never matches, so the query yields the expected shape with no rows.
        /// </summary>
        protected override string RetrieveConstraintSql(IEnumerable<string> includedSchemas, IEnumerable<string> includedTables)
        {
            // dummy sql to skip this
            return "SELECT 1 FROM sysprogress.SYSCOLUMNS WHERE 1=0";
        }

        /// <summary>
        /// Every flag column is a constant 0, and DISTINCT leaves one row per index name, owner and
        /// table.
        /// </summary>
        protected override string RetrieveIndexSql(IEnumerable<string> includedSchemas, IEnumerable<string> includedTables)
        {
            return
                "select " +
                "      DISTINCT ind.IDXNAME AS INDEX_NAME " +
                "    , 0 AS INDEX_FILL_FACTOR " +
                "    , 0 AS INDEX_IGNORE_DUP_KEY " +
                "    , 0 AS INDEX_IS_CLUSTERED " +
                "    , 0 AS INDEX_IS_UNIQUE " +
                "    , TBLOWNER AS SCHEMA_NAME " +
                "    , TBL AS TABLE_NAME " +
                "    , '' AS FILTER_DEFINITION " +
                "    FROM sysprogress.SYSINDEXES ind " +
                "    where ind.IDXNAME <> 'NULL' " + GetWhereClause(includedSchemas, includedTables, "ind.TBLOWNER", "ind.TBL", true);
        }

        /// <summary>
        /// Doubled single quotes keep names such as O'Brien inside the literal as 'O''Brien'.
        /// Ordering by IDXSEQ returns key columns in key order.
        /// </summary>
        protected override string RetrieveIndexColumnsSql(string schemaName, string tableName, string indexName)
        {
            return
                "select " +
                "      ind.IDXNAME AS INDEX_NAME " +
                "    , 0 AS COLUMN_IS_INCLUDED " +
                "    , ind.COLNAME AS COLUMN_NAME " +
                "    , ind.TBL AS TABLE_NAME " +
                "    , ind.TBLOWNER AS SCHEMA_NAME " +
                "    , CASE " +
                "        WHEN ind.IDXORDER = 'A' THEN 1 " +
                "        ELSE 0 " +
                "        END AS COLUMN_IS_ASC" +
                "    FROM sysprogress.SYSINDEXES ind " +
                $"WHERE ind.IDXNAME = '{indexName?.Replace("'", "''")}'" +
                $" AND ind.TBL = '{tableName?.Replace("'", "''")}'" +
                $" AND ind.TBLOWNER = '{schemaName?.Replace("'", "''")}'" +
                "    ORDER BY " +
                "        ind.TBLOWNER, ind.TBL, ind.IDXNAME, ind.IDXSEQ ";
        }

        /// <summary>
        /// The appended clause follows FROM with no WHERE of its own, and no fourth argument is
        /// passed to GetWhereClause.
        /// </summary>
        protected override string RetrieveViewSql(IEnumerable<string> includedSchemas, IEnumerable<string> includedTables)
        {
            return
                "select " +
                "      v.OWNER AS TABLE_SCHEMA " +
                "    , v.VIEWNAME AS TABLE_NAME " +
                "    , 0 AS OPAQUE_METADATA " +
                "    , 0 AS CHECK_OPTION " +
                "    , 0 AS SCHEMA_BOUND " +
                "    , v.VIEWTEXT AS \"DEFINITION\" " +
                "    FROM sysprogress.SYSVIEWS v " + GetWhereClause(includedSchemas, includedTables, "v.OWNER", "v.VIEWNAME");
        }

        protected override string PopulateColumnDefaultSql()
        {
            return
                "SELECT " +
                "    t.dflt_value AS COLUMN_DEFAULT, t.owner AS TABLE_SCHEMA, t.tbl AS TABLE_NAME, t.col AS COLUMN_NAME " +
                "FROM sysprogress.SYSCOLUMNS t " +
                "WHERE t.owner = @schema" +
                " AND t.tbl = @table";
        }

        /// <summary>
        /// System tables of type 'S' and everything owned by SYSPROGRESS are always dropped.
        /// IS_VIEW is 1 only for type 'V', so with excludeViews set, every row has IS_VIEW 0.
        /// </summary>
        protected override string GetDatabaseSummarySql(bool excludeViews)
        {
            string sql = "SELECT owner AS SCHEMA_NAME, tbl AS TABLE_NAME, (CASE WHEN tbltype = 'V' THEN 1 ELSE 0 END) AS IS_VIEW FROM sysprogress.SYSTABLES WHERE tbltype <> 'S' AND owner <> 'SYSPROGRESS'";
            if (excludeViews)
            {
                sql += " AND tbltype <> 'V'";
            }

            sql += " ORDER BY owner, tbl";
            return sql;
        }

        protected override string GetTableListSql(string schemaName, string tableFilter, bool excludeViews)
        {
            string sql = "SELECT tbl AS TABLE_NAME FROM sysprogress.SYSTABLES WHERE owner = @schema AND owner <> 'SYSPROGRESS'";

            if (!tableFilter.IsNullOrWhiteSpace())
            {
                sql += " AND tbl LIKE @table";
            }
            if (excludeViews)
            {
                sql += " AND tbltype <> 'V'";
            }
            sql += " ORDER BY owner, tbl";
            return sql;
        }

        protected override string GetSchemaListSql(string schemaFilter)
        {
            string sql = "SELECT DISTINCT owner AS TABLE_SCHEMA FROM sysprogress.SYSTABLES";

            if (!schemaFilter.IsNullOrWhiteSpace())
            {
                sql += " WHERE owner LIKE @schema";
            }
            sql += " ORDER BY owner";

            return sql;

        }

        /// <summary>
        /// The view type is added inside the parenthesised tbltype test before it is closed. width
        /// fills character length, precision and data length, and rows come back in field_rpos
        /// order.
        /// </summary>
        public override string GetAllTableColumnsSql(IEnumerable<string> includedSchemas, IEnumerable<string> includedTables, bool excludeViews)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("SELECT c.owner AS SCHEMA_NAME, c.tbl AS TABLE_NAME, 0 AS \"DATA_COMPRESSION\", c.col AS COLUMN_NAME, c.field_rpos AS COLUMN_ID, \r\n\r\nc.col_subtype AS DATA_TYPE_ID, c.coltype AS DATA_TYPE, \r\n\r\nc.width AS CHAR_LENGTH, c.width AS DATA_PRECISION, c.scale AS DATA_SCALE, case when c.nullflag = 'Y' then 1 else 0 end AS NULLABLE, \r\n\r\nc.width AS DATA_LENGTH,\r\n\r\nc.dflt_value_sa AS COLUMN_DEFAULT, 0 AS IsAutoIncrement FROM sysprogress.SYSCOLUMNS_FULL c JOIN sysprogress.SYSTABLES t ON t.owner = c.owner AND t.tbl = c.tbl AND (t.tbltype = 'T'");
            if (!excludeViews)
            {
                sb.Append(" OR t.tbltype = 'V'");
            }
            sb.Append(")");

            sb.Append(" WHERE t.owner <> 'SYSPROGRESS' ");
            sb.Append(GetWhereClause(includedSchemas, includedTables, "t.owner", "t.tbl", true));
            sb.Append(" ORDER BY c.owner, c.tbl, c.field_rpos");
            return sb.ToString();
        }

        protected override string PopulateAllColumnsDefaultSql(IEnumerable<string> includedSchemas, IEnumerable<string> includedTables)
        {
            throw new NotSupportedException("Rapid import not yet supported for this database provider.");
        }

        /// <summary>
        /// When RawDataType is set, the parsed length, precision, scale and custom type are written
        /// back onto the column, so the call changes the specification passed in. Otherwise
        /// ProviderType is read as a SqlDbType, and SqlParameter maps it, so SqlDbType.NVarChar
        /// yields DbType.String.
        /// </summary>
        public override DbType? GetColumnDbType(IColumnTypeSpecification columnTypeSpecification)
        {
            if (!string.IsNullOrEmpty(columnTypeSpecification.RawDataType))
            {
                int length = columnTypeSpecification.Length;
                int precision = columnTypeSpecification.Precision;
                int scale = columnTypeSpecification.Scale;

                DbType dbType = DataTypeConversion.ToDbTypeFromSqlRawDataType(columnTypeSpecification.RawDataType, ref length, ref precision, ref scale, out string customType);
                columnTypeSpecification.Length = length;
                columnTypeSpecification.Precision = precision;
                columnTypeSpecification.Scale = scale;
                columnTypeSpecification.CustomType = customType;

                return dbType;
            }

            var sqlProviderType = (SqlDbType)columnTypeSpecification.ProviderType;
            var sqlParam = new SqlParameter(string.Empty, sqlProviderType);

            return sqlParam.DbType;
        }
    }
}
