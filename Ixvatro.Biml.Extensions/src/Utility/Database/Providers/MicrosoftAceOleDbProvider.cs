/*
 * Reads schema metadata over an OLE DB connection and builds provider-specific SQL text for
 * catalog queries. Table names and column details come from OLE DB schema rowsets through
 * GetOleDbSchemaTable. Index, view, default and full column listings are returned as SQL against
 * sysprogress catalog tables. GetTableColumns turns the column rowset into a DatabaseSpecification
 * of schemas, tables and columns, then calls the post-process hooks from the database level down
 * to each column. Both rowset-reading methods open the shared Connection only when it is not
 * already open, and close it only in that case.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;
using System.Text;
using Ixvatro.Utility.DataType;
using Ixvatro.Utility.Database.Specification;
using Ixvatro.Utility.Extensions;
using Ixvatro.Utility.Logging;

namespace Ixvatro.Utility.Database.Providers
{
    /// <summary>
    /// Registered for OLE DB connections whose provider is Microsoft.ACE.OLEDB; the constructor
    /// builds the connection from the OleDb factory.
    /// </summary>
    [DbProvider("System.Data.OleDb", "Microsoft.ACE.OLEDB")]
    public sealed class MicrosoftAceOleDbProvider : DatabaseProvider
    {
        private const string InvariantName = "System.Data.OleDb";

        public MicrosoftAceOleDbProvider(string connectionString, string adoNetProvider, ConsumerType dataTypeTarget)
            : base(connectionString, adoNetProvider, dataTypeTarget)
        {
            InitializeConnection(InvariantName, InvariantName);
        }

        /// <summary>
        /// Wraps the name in backticks, so "Orders" becomes "`Orders`". There is no escape for an
        /// embedded backtick, so such a name is rejected with ArgumentException rather than
        /// producing broken SQL. A null identifier fails on Contains before any quoting.
        /// </summary>
        protected override string QuoteIdentifier(string identifier)
        {
            return identifier.Contains("`")
                       ? throw new ArgumentException("The Ace OLEDB provider does not permit backticks to be used in identifiers", "identifier")
                       : $"`{identifier}`";
        }

        /// <summary>
        /// Format string with {0} for the schema and {1} for the table, each already
        /// backtick-quoted in the text, so the names passed in should not be quoted again.
        /// </summary>
        public override string SelectSql => "SELECT * FROM `{0}`.`{1}`";

        /// <summary>
        /// The condition 1=0 is never true, so the query returns the expected shape with zero rows.
        /// </summary>
        protected override string RetrieveConstraintSql(IEnumerable<string> includedSchemas, IEnumerable<string> includedTables)
        {
            // dummy sql to skip this
            return "SELECT 1 FROM sysprogress.SYSCOLUMNS WHERE 1=0";
        }

        /// <summary>
        /// The fill factor, ignore-duplicate, clustered and unique flags are constants and the
        /// filter definition is an empty string, so every index reports the same values for them.
        /// DISTINCT leaves one row per combination of index name, owner and table. GetWhereClause
        /// is passed true because this text already has its own WHERE.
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
        /// Names are embedded as literals with each single quote doubled, so O'Brien becomes
        /// 'O''Brien'. A null name interpolates as nothing and gives ''. Rows are ordered by IDXSEQ
        /// within each index, which keeps the key columns in key order. COLUMN_IS_ASC is 1 only
        /// when IDXORDER is 'A'.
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
        /// No WHERE comes before the appended clause here, and the last argument to GetWhereClause
        /// is left out, unlike the index and column queries.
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
        /// Each row of the OLE DB Tables rowset, read with no restrictions, becomes a tuple of the
        /// literal "excel", the TABLE_NAME value and false. If Connection is not an
        /// OleDbConnection, the list stays empty but is still passed to PostProcessDatabaseSummary.
        /// </summary>
        public override IList<Tuple<string, string, bool>> GetDatabaseSummary(bool excludeViews, int? timeOut)
        {
            CheckConnection();
            var tables = new List<Tuple<string, string, bool>>();
            // Set only when this call opens the connection, so a connection the caller opened is
            // left open afterwards.
            bool closeOnComplete = false;

            LogEvent logParent = null;
            try
            {
                if (Connection.State != System.Data.ConnectionState.Open)
                {
                    Open();
                    closeOnComplete = true;
                }

                logParent = LoggingManager.TryDefaultLogStart(true, "Query Schema", ConnectionString, "GetOleDbSchemaTable: OleDbSchemaGuid.Tables");

                if (Connection is OleDbConnection conn)
                {
                    foreach (System.Data.DataRow row in conn.GetOleDbSchemaTable(System.Data.OleDb.OleDbSchemaGuid.Tables, null).Rows)
                    {
                        // The first item is always the fixed text "excel", whatever schema the row
                        // reports.
                        Tuple<string, string, bool> tableSpec = new Tuple<string, string, bool>("excel", row["TABLE_NAME"].ToString(), false);
                        tables.Add(tableSpec);
                    }
                }

                PostProcessDatabaseSummary(tables, timeOut);
            }
            finally
            {
                logParent.LogEnd();
                // The Closed check avoids closing twice when the connection has already dropped.
                if (closeOnComplete && Connection.State != System.Data.ConnectionState.Closed)
                {
                    Connection.Close();
                }
            }

            return tables;
        }

        /// <summary>
        /// Each row of the OLE DB Columns rowset becomes a ColumnTypeSpecification. Include filters
        /// are not applied while the rows are read; they are passed to PostProcessDatabase
        /// afterwards.
        /// </summary>
        public override DatabaseSpecification GetTableColumns(IEnumerable<string> includedSchemas, IEnumerable<string> includedTables, bool excludeViews, int? timeOut)
        {
            CheckConnection();
            bool closeOnComplete = false;

            DatabaseSpecification databaseSpecification = new DatabaseSpecification();
            LogEvent logParent = null;
            try
            {
                if (Connection.State != System.Data.ConnectionState.Open)
                {
                    Open();
                    closeOnComplete = true;
                }

                logParent = LoggingManager.TryDefaultLogStart(true, "Query Schema", ConnectionString, "GetOleDbSchemaTable: OleDbSchemaGuid.Tables");

                if (Connection is OleDbConnection conn)
                {
                    SchemaSpecification schema = null;
                    TableSpecification table = null;

                    // Grouping depends on consecutive rows. A new schema or table entry starts
                    // only when the name differs from the previous row. Rows (A,T1),(A,T1),(A,T2)
                    // give one schema with two tables, but a name that reappears after a different
                    // one creates a second entry with that name.
                    foreach (System.Data.DataRow row in conn.GetOleDbSchemaTable(System.Data.OleDb.OleDbSchemaGuid.Columns, null).Rows)
                    {
                        var schemaName = row["TABLE_SCHEMA"].ToString().Trim();
                        var tableName = row["TABLE_NAME"].ToString().Trim();
                        if (schema == null || schema.Name != schemaName)
                        {
                            schema = new SchemaSpecification { Name = schemaName };
                            databaseSpecification.Schemas.Add(schema);
                            // Clearing the table makes a table with the same name in the next
                            // schema start a fresh entry, so its columns are not added to the
                            // previous schema's table.
                            table = null;
                        }
                        if (table == null || table.Name != tableName)
                        {
                            table = new TableSpecification { Name = tableName };
                            schema.Tables.Add(table);
                        }

                        // A missing ordinal becomes 0 and a missing length 0, while a missing
                        // precision, scale or unparsable type id becomes -1.
                        int ordinalPosition = row.IsNull("ORDINAL_POSITION") ? 0 : Convert.ToInt32(row["ORDINAL_POSITION"]);

                        string name = row.IsNull("COLUMN_NAME") ? null : row["COLUMN_NAME"].ToString().Trim();

                        int rawTypeId = -1;
                        if (!row.IsNull("DATA_TYPE") && int.TryParse(row["DATA_TYPE"].ToString(), out int tempId))
                        {
                            rawTypeId = tempId;
                        }

                        // The same DATA_TYPE value is kept both as text and, when numeric, as the
                        // parsed id. A value of "130" gives RawDataType "130" and RawDataTypeId
                        // 130.
                        string rawType = row.IsNull("DATA_TYPE") ? null : row["DATA_TYPE"].ToString();
                        int length = row.IsNull("CHARACTER_MAXIMUM_LENGTH") ? 0 : Convert.ToInt32(row["CHARACTER_MAXIMUM_LENGTH"]);
                        int precision = row.IsNull("NUMERIC_PRECISION") ? -1 : Convert.ToInt32(row["NUMERIC_PRECISION"]);
                        int scale = row.IsNull("NUMERIC_SCALE") ? -1 : Convert.ToInt32(row["NUMERIC_SCALE"]);

                        // A missing IS_NULLABLE counts as nullable, so only an explicit false
                        // marks a column as NOT NULL.
                        bool isNullable = row.IsNull("IS_NULLABLE") || Convert.ToBoolean(row["IS_NULLABLE"]);
                        string colDefault = row.IsNull("COLUMN_DEFAULT") ? null : row["COLUMN_DEFAULT"].ToString();

                        var isAutoIncrement = false;

                        // Every flag passed here except nullability is false, including
                        // auto-increment, since the rowset read here supplies none of them.
                        var column = new ColumnTypeSpecification(
                            this,
                            name,
                            ordinalPosition,
                            null,
                            rawTypeId,
                            false,
                            length,
                            precision,
                            scale,
                            isNullable,
                            false,
                            false,
                            false,
                            false,
                            false,
                            isAutoIncrement,
                            string.Empty,
                            colDefault)
                        {
                            SizeInBytes = row.IsNull("CHARACTER_MAXIMUM_LENGTH") ? 0 : Convert.ToInt32(row["CHARACTER_MAXIMUM_LENGTH"]),
                            RawDataType = rawType,
                            RawDataTypeId = rawTypeId
                        };
                        table.Columns.Add(column);
                    }
                }
                // The hooks run in this order: database first, then each schema, each of its
                // tables, and each column of that table. Each runs after all specifications have
                // been built.
                PostProcessDatabase(includedSchemas, includedTables, databaseSpecification, timeOut);

                foreach (var schema in databaseSpecification.Schemas)
                {
                    PostProcessSchema(schema, timeOut);
                    foreach (var table in schema.Tables)
                    {
                        PostProcessTable(schema, table, timeOut);
                        foreach (IColumnTypeSpecification column in table.Columns)
                        {
                            PostProcessColumn(schema, table, column, timeOut);
                        }
                    }
                }

                return databaseSpecification;
            }
            finally
            {
                logParent.LogEnd();
                if (closeOnComplete && Connection.State != System.Data.ConnectionState.Closed)
                {
                    Connection.Close();
                }
            }
        }

        /// <summary>
        /// Returns no SQL, because GetDatabaseSummary above reads the OLE DB Tables rowset instead.
        /// </summary>
        protected override string GetDatabaseSummarySql(bool excludeViews)
        {
            return null;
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
        /// Tables of type 'T' are always joined, and views of type 'V' are added inside the same
        /// parentheses unless excluded. width supplies character length, precision and data length
        /// alike. nullflag 'Y' maps to NULLABLE 1. The embedded line breaks are only whitespace in
        /// the SQL. Rows are ordered by field_rpos, so columns come back in position order within
        /// each table.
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
        /// The stored ProviderType is read as an OleDbType, and an OleDbParameter of that type
        /// reports its DbType, so OleDbType.VarWChar yields DbType.String.
        /// </summary>
        public override DbType? GetColumnDbType(IColumnTypeSpecification columnTypeSpecification)
        {
            var oleProviderType = (OleDbType)columnTypeSpecification.ProviderType;
            var oleParam = new OleDbParameter(string.Empty, oleProviderType);
            return oleParam.DbType;
        }

        public override SsisDataType ConvertToSsisDataType(IColumnTypeSpecification column, bool useRawDataTypeModifiers)
        {
            // An OleDb Date column is mapped to DT_DATE; every other type
            // follows the base mapping.
            if (column.ProviderType == (int)OleDbType.Date)
            {
                return SsisDataType.DT_DATE;
            }

            return base.ConvertToSsisDataType(column, useRawDataTypeModifiers);
        }
    }
}
