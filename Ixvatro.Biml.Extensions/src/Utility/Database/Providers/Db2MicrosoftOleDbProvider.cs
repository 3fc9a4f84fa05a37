/*
 * Builds the DB2 catalog SQL that a metadata reader runs over OLE DB, and maps DB2 column types to
 * DbType and SsisDataType values. Before the first query is built, a one-time probe decides
 * whether the SYSCAT views are readable; if they are, every query generator reads SYSCAT views,
 * otherwise it reads the SYSIBM tables, and both forms return the same column aliases. A second
 * lazy probe reads the database codeset and decides whether plain character types become String or
 * AnsiString. Both probes use the shared Connection, open it only when it is not already open, and
 * cache their answers for the life of the instance.
 */
namespace Ixvatro.Utility.Database.Providers
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.OleDb;
    using System.Globalization;
    using System.Linq;
    using System.Text;
    using Ixvatro.Utility.Database.Specification;
    using Ixvatro.Utility.DataType;
    using Ixvatro.Utility.Logging;

    /// <summary>
    /// Ties this class to the System.Data.OleDb invariant name and the DB2OLEDB provider token; the
    /// constructor uses the same invariant name.
    /// </summary>
    [DbProvider("System.Data.OleDb", "DB2OLEDB")]
    public class Db2MicrosoftOleDbProvider : DatabaseProvider
    {
        /// <summary>
        /// Passed to InitializeConnection by the constructor as the invariant name for every
        /// instance of this provider.
        /// </summary>
        private const string InvariantName = "System.Data.OleDb";

        /// <summary>
        /// A new list is built on each read, so a caller that changes the returned list does not
        /// change later queries. The names are placed between literal single quotes in the NOT IN
        /// lists of the schema-list and summary queries with no escaping, so an entry must not
        /// contain a single quote.
        /// </summary>
        public override IList<string> HiddenSchemaNames => new List<string>
        {
            "SYSCAT",
            "SYSIBM",
            "SYSIBMADM",
            "SYSPUBLIC",
            "SYSSTAT",
            "SYSTOOLS"
        };

        /// <summary>
        /// Only sets up the connection; neither catalog probe runs here, so building an instance
        /// sends no query to the server.
        /// </summary>
        public Db2MicrosoftOleDbProvider(string connectionString, string adoNetProvider, ConsumerType dataTypeTarget)
            : base(connectionString, adoNetProvider, dataTypeTarget)
        {
            this.InitializeConnection(adoNetProvider, Db2MicrosoftOleDbProvider.InvariantName);
        }

        /// <summary>
        /// Wraps the name in double quotes, for example MyTable becomes "MyTable". A name that
        /// already contains a double quote is rejected with an ArgumentException rather than
        /// escaped, so callers must not pass pre-quoted names.
        /// </summary>
        protected override string QuoteIdentifier(string identifier)
        {
            if (identifier.Contains("\""))
            {
                throw new ArgumentException("DB2 Odbc Provider does not permit double quotes to be used in identifiers", "identifier");
            }

            return string.Format(CultureInfo.InvariantCulture, "\"{0}\"", identifier);
        }

        /// <summary>
        /// Null means the catalog probe has not run yet; after the first read of UseSysCatSchema it
        /// holds the answer, and nothing resets it.
        /// </summary>
        private bool? _useSysCatSchema;

        /// <summary>
        /// Each query generator below reads this flag, so the first SQL build triggers the probe
        /// and may open the connection. A failed probe is cached as false, and from then on every
        /// query is built against the SYSIBM tables.
        /// </summary>
        public bool UseSysCatSchema
        {
            get
            {
                if (_useSysCatSchema.HasValue)
                {
                    return _useSysCatSchema.Value;
                }

                _useSysCatSchema = GetIsSysCatSchemaPresent();
                return _useSysCatSchema.Value;
            }
        }

        /// <summary>
        /// Returns true as soon as the probe query produces a reader; no rows are read, so an empty
        /// result still counts as present. Any exception, including one thrown while opening the
        /// connection, is caught and returns false. The finally block closes the connection only if
        /// this method opened it, so a connection the caller already had open stays open.
        /// </summary>
        private bool GetIsSysCatSchemaPresent()
        {
            CheckConnection();

            // Records whether this method opened the connection, so that only this method's own
            // connection is closed in the finally block.
            bool needsClose = false;
            LogEvent cmdEvent = null;

            try
            {
                if (Connection.State != ConnectionState.Open)
                {
                    Open();
                    needsClose = true;
                }

                using (IDbCommand command = Connection.CreateCommand())
                {
                    command.CommandText = "select tabname from syscat.tables";
                    // The log event is started after the command text is set, so the logged
                    // command carries the probe query; it is ended in the finally block on both
                    // the success and failure paths.
                    cmdEvent = LoggingManager.TryDefaultLogStart(command);

                    using (IDataReader reader = command.ExecuteReader())
                    {
                        // The return runs inside both using blocks, so the reader and command are
                        // disposed before the finally block runs.
                        return true;
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                cmdEvent.LogEnd();

                // The state test avoids closing a connection that is already closed, for example
                // after a failed query.
                if (needsClose && Connection.State != ConnectionState.Closed)
                {
                    Connection.Close();
                }
            }
        }

        /// <summary>
        /// Null until IsDatabaseUnicode is first read; after that it holds the cached codeset
        /// answer, which is never refreshed.
        /// </summary>
        private bool? _isDatabaseUnicode;

        /// <summary>
        /// Read by GetDbTypeFromRawDataType on every call, so the first raw-type mapping may open
        /// the connection to query the codeset.
        /// </summary>
        public bool IsDatabaseUnicode
        {
            get
            {
                if (_isDatabaseUnicode.HasValue)
                {
                    return _isDatabaseUnicode.Value;
                }

                _isDatabaseUnicode = GetIsDatabaseUnicode();
                return _isDatabaseUnicode.Value;
            }
        }

        /// <summary>
        /// Follows the same open, query and close pattern as GetIsSysCatSchemaPresent, but reads
        /// one scalar from SYSIBMADM.DBCFG. Any exception gives false, so the database is then
        /// treated as non-Unicode and plain CHAR, VARCHAR and CLOB map to AnsiString.
        /// </summary>
        private bool GetIsDatabaseUnicode()
        {
            CheckConnection();

            bool needsClose = false;
            LogEvent cmdEvent = null;

            try
            {
                if (Connection.State != ConnectionState.Open)
                {
                    Open();
                    needsClose = true;
                }

                using (IDbCommand command = Connection.CreateCommand())
                {
                    command.CommandText = "SELECT VALUE FROM SYSIBMADM.DBCFG WHERE NAME = 'codeset'";
                    cmdEvent = LoggingManager.TryDefaultLogStart(command);

                    // When no row comes back, ExecuteScalar yields null, the cast gives null, and
                    // the comparison below returns true. A DBNull value makes the cast throw, and
                    // the catch then returns false.
                    var value = (string)command.ExecuteScalar();
                    // Only the exact string 1252 counts as non-Unicode. For example a codeset
                    // value of 1208 returns true and 1252 returns false.
                    return value != "1252";
                }
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                cmdEvent.LogEnd();

                if (needsClose && Connection.State != ConnectionState.Closed)
                {
                    Connection.Close();
                }
            }
        }

        /// <summary>
        /// OLE DB binds "?" by position: the schema value first, then the table value, as
        /// GetColumnsDefaultsMappings adds them.
        /// </summary>
        protected override string PopulateColumnDefaultSql()
        {
            // Both variants return the same COLUMN_NAME and COLUMN_DEFAULT aliases ordered by
            // COLNO, so the caller reads either result the same way. FOR READ ONLY WITH CS is DB2
            // syntax for a read-only cursor under cursor-stability isolation; the same clause ends
            // every query in this class.
            if (UseSysCatSchema)
            {
                return "SELECT COLNAME AS COLUMN_NAME, DEFAULT AS COLUMN_DEFAULT FROM SYSCAT.COLUMNS WHERE TABSCHEMA = ? AND TABNAME = ? ORDER BY COLNO FOR READ ONLY WITH CS";
            }

            return "SELECT NAME AS COLUMN_NAME, DEFAULT AS COLUMN_DEFAULT FROM SYSIBM.SYSCOLUMNS WHERE TBCREATOR = ? AND TBNAME = ? ORDER BY COLNO FOR READ ONLY WITH CS";
        }

        /// <summary>
        /// The hidden schemas are left out. With a blank filter no placeholder is added, so no
        /// parameter may be bound.
        /// </summary>
        protected override string GetSchemaListSql(string schemaFilter)
        {
            // Both forms select the schema column under the alias TABLE_SCHEMA, which lets the
            // ORDER BY below use one name for either catalog.
            string schemaListSql = UseSysCatSchema
                ? "SELECT DISTINCT TABSCHEMA AS TABLE_SCHEMA FROM SYSCAT.TABLES WHERE TABSCHEMA NOT IN ('" + string.Join("','", this.HiddenSchemaNames) + "')"
                : "SELECT DISTINCT CREATOR AS TABLE_SCHEMA FROM SYSIBM.SYSTABLES WHERE CREATOR NOT IN ('" + string.Join("','", this.HiddenSchemaNames) + "')";

            // A filter that is null, empty or only whitespace is treated as absent. With the
            // filter SAL% on the SYSCAT side, the text gains " AND TABSCHEMA LIKE ?", and the
            // caller must bind SAL% to that placeholder.
            if (!string.IsNullOrWhiteSpace(schemaFilter))
            {
                schemaListSql += UseSysCatSchema ? " AND TABSCHEMA LIKE ?" : " AND CREATOR LIKE ?";
            }

            schemaListSql += " ORDER BY TABLE_SCHEMA FOR READ ONLY WITH CS";
            return schemaListSql;
        }

        /// <summary>
        /// The schema value is bound first and the table filter second, the filter only when it is
        /// not blank. The TYPE filter follows GetDatabaseSummarySql.
        /// </summary>
        protected override string GetTableListSql(string schemaName, string tableFilter, bool excludeViews)
        {
            // The schema never appears in the SQL text; it reaches the query only through the
            // first placeholder, which the caller binds.
            string tableListSql = UseSysCatSchema
                ? "SELECT TABNAME AS TABLE_NAME FROM SYSCAT.TABLES WHERE TABSCHEMA = ?"
                : "SELECT NAME AS TABLE_NAME FROM SYSIBM.SYSTABLES WHERE CREATOR = ?";

            if (!string.IsNullOrWhiteSpace(tableFilter))
            {
                tableListSql += UseSysCatSchema ? " AND TABNAME LIKE ?" : " AND NAME LIKE ?";
            }

            // Views are removed by narrowing the TYPE list from T, U, V and W to T and U, the same
            // codes used by GetDatabaseSummarySql and GetAllTableColumnsSql.
            tableListSql += excludeViews ? " AND TYPE IN ('T', 'U')" : " AND TYPE IN ('T', 'U', 'V', 'W')";
            tableListSql += " ORDER BY TABLE_NAME FOR READ ONLY WITH CS";
            return tableListSql;
        }

        /// <summary>
        /// Returns one row per table or view outside the hidden schemas, ordered by schema then
        /// name. IS_VIEW is 0 only for TYPE 'T'; every other type kept by the filter below gives 1.
        /// </summary>
        protected override string GetDatabaseSummarySql(bool excludeViews)
        {
            string summaryResultsSql;

            if (UseSysCatSchema)
            {
                summaryResultsSql =
                    "SELECT TABSCHEMA AS SCHEMA_NAME, TABNAME AS TABLE_NAME, (CASE WHEN TYPE = 'T' THEN 0 ELSE 1 END) AS IS_VIEW" + " " +
                    "FROM SYSCAT.TABLES" + " " +
                    "WHERE TABSCHEMA NOT IN ('" + string.Join("','", this.HiddenSchemaNames) + "')";
            }
            else
            {
                summaryResultsSql =
                    "SELECT CREATOR AS SCHEMA_NAME, NAME AS TABLE_NAME, (CASE WHEN TYPE = 'T' THEN 0 ELSE 1 END) AS IS_VIEW" + " " +
                    "FROM SYSIBM.SYSTABLES" + " " +
                    "WHERE CREATOR NOT IN ('" + string.Join("','", this.HiddenSchemaNames) + "')";
            }

            if (excludeViews)
            {
                summaryResultsSql += " AND TYPE IN ('T', 'U')";
            }
            else
            {
                summaryResultsSql += " AND TYPE IN ('T', 'U', 'V', 'W')";
            }

            // The ORDER BY names the base columns of the chosen catalog rather than the aliases,
            // so each branch needs its own clause.
            if (UseSysCatSchema)
            {
                summaryResultsSql += " ORDER BY TABSCHEMA, TABNAME";
            }
            else
            {
                summaryResultsSql += " ORDER BY CREATOR, NAME";
            }

            summaryResultsSql += " " + "FOR READ ONLY WITH CS";
            return summaryResultsSql;
        }

        /// <summary>
        /// Builds one query for every column of every selected table. DATA_COMPRESSION is always 0
        /// and DATA_TYPE_ID always -1, and LENGTH fills CHAR_LENGTH, DATA_PRECISION and DATA_LENGTH
        /// alike. The join to the table catalog drops columns whose table type is not in the TYPE
        /// list, and GetWhereClause adds the schema and table filters using the qualified column
        /// names passed to it.
        /// </summary>
        public override string GetAllTableColumnsSql(IEnumerable<string> includedSchemas,
            IEnumerable<string> includedTables, bool excludeViews)
        {

            var builder = new StringBuilder();

            if (UseSysCatSchema)
            {
                // On the SYSCAT side the data type comes from TYPENAME and IsAutoIncrement is 1
                // when the IDENTITY column is 'Y'.
                builder.Append("SELECT c.TABSCHEMA AS \"SCHEMA_NAME\", c.TABNAME AS \"TABLE_NAME\", 0 AS \"DATA_COMPRESSION\", c.COLNAME AS \"COLUMN_NAME\", c.COLNO AS \"COLUMN_ID\", -1 AS \"DATA_TYPE_ID\", c.TYPENAME AS \"DATA_TYPE\", c.LENGTH AS \"CHAR_LENGTH\", c.LENGTH AS \"DATA_PRECISION\", c.SCALE AS \"DATA_SCALE\", CASE WHEN c.NULLS = 'Y' THEN 1 ELSE 0 END AS \"NULLABLE\", c.LENGTH AS \"DATA_LENGTH\", c.DEFAULT AS \"COLUMN_DEFAULT\", CASE WHEN c.IDENTITY = 'Y' THEN 1 ELSE 0 END AS \"IsAutoIncrement\" FROM SYSCAT.COLUMNS c");
                if (excludeViews)
                {
                    builder.Append(" JOIN SYSCAT.TABLES t ON c.TABSCHEMA = t.TABSCHEMA AND c.TABNAME = t.TABNAME AND t.TYPE IN ('T', 'U')");
                }
                else
                {
                    builder.Append(" JOIN SYSCAT.TABLES t ON c.TABSCHEMA = t.TABSCHEMA AND c.TABNAME = t.TABNAME AND t.TYPE IN ('T', 'U', 'V', 'W')");
                }
                builder.Append(GetWhereClause(includedSchemas, includedTables, "c.TABSCHEMA", "c.TABNAME"));
                builder.Append(" ORDER BY c.TABSCHEMA, c.TABNAME, c.COLNO");
            }
            else
            {
                // On the SYSIBM side the data type comes from COLTYPE, and IsAutoIncrement is 1
                // when DEFAULT holds 'I' or 'J', not from an identity flag.
                builder.Append("SELECT c.TBCREATOR AS \"SCHEMA_NAME\", c.TBNAME AS \"TABLE_NAME\", 0 AS \"DATA_COMPRESSION\", c.NAME AS \"COLUMN_NAME\", c.COLNO AS \"COLUMN_ID\", -1 AS \"DATA_TYPE_ID\", c.COLTYPE AS \"DATA_TYPE\", c.LENGTH AS \"CHAR_LENGTH\", c.LENGTH AS \"DATA_PRECISION\", c.SCALE AS \"DATA_SCALE\", CASE WHEN c.NULLS = 'Y' THEN 1 ELSE 0 END AS \"NULLABLE\", c.LENGTH AS \"DATA_LENGTH\", c.DEFAULT AS \"COLUMN_DEFAULT\", CASE WHEN c.DEFAULT IN ('I', 'J') THEN 1 ELSE 0 END AS \"IsAutoIncrement\" FROM SYSIBM.SYSCOLUMNS c");
                if (excludeViews)
                {
                    builder.Append(" JOIN SYSIBM.SYSTABLES t ON c.TBCREATOR = t.CREATOR AND c.TBNAME = t.NAME AND t.TYPE IN ('T', 'U')");
                }
                else
                {
                    builder.Append(" JOIN SYSIBM.SYSTABLES t ON c.TBCREATOR = t.CREATOR AND c.TBNAME = t.NAME AND t.TYPE IN ('T', 'U', 'V', 'W')");
                }
                builder.Append(GetWhereClause(includedSchemas, includedTables, "c.TBCREATOR", "c.TBNAME"));
                builder.Append(" ORDER BY c.TBCREATOR, c.TBNAME, c.COLNO");
            }

            // Appended after the ORDER BY, which is where DB2 expects this clause.
            builder.Append(" FOR READ ONLY WITH CS");

            return builder.ToString();
        }

        /// <summary>
        /// Returns one row per constraint column, with the constraint type spelled out as text.
        /// Both branches use LEFT JOINs, so a constraint that has no matching key-column row still
        /// appears, with a null COLUMN_NAME and ORDINAL_POSITION -1 from the COALESCE.
        /// </summary>
        protected override string RetrieveConstraintSql(IEnumerable<string> includedSchemas,
            IEnumerable<string> includedTables)
        {
            string retrieveConstraintsSql = "SELECT ";
            if (UseSysCatSchema)
            {
                // On the SYSCAT side, foreign keys come from TABCONST with type 'F', and their
                // UNIQUE_CONSTRAINT columns are left empty.
                retrieveConstraintsSql += "\t  con.CONSTNAME AS CONSTRAINT_NAME ";
                retrieveConstraintsSql += "\t, con.OWNER AS CONSTRAINT_SCHEMA ";
                retrieveConstraintsSql += "\t, CASE con.TYPE ";
                retrieveConstraintsSql += "\t    WHEN 'P' THEN 'PRIMARY KEY' ";
                retrieveConstraintsSql += "\t    WHEN 'U' THEN 'UNIQUE KEY' ";
                retrieveConstraintsSql += "\t    WHEN 'F' THEN 'FOREIGN KEY' ";
                retrieveConstraintsSql += "\t    ELSE '' ";
                retrieveConstraintsSql += "\t  END AS CONSTRAINT_TYPE ";
                retrieveConstraintsSql += "    , con.TABSCHEMA AS TABLE_SCHEMA ";
                retrieveConstraintsSql += "    , con.TABNAME AS TABLE_NAME ";
                retrieveConstraintsSql += "\t, col.COLNAME AS COLUMN_NAME ";
                retrieveConstraintsSql += "\t, '' AS UNIQUE_CONSTRAINT_SCHEMA ";
                retrieveConstraintsSql += "\t, '' AS UNIQUE_CONSTRAINT_NAME ";
                retrieveConstraintsSql += "\t, COALESCE(col.COLSEQ, -1) AS ORDINAL_POSITION "; retrieveConstraintsSql += "FROM ";
                retrieveConstraintsSql += "\tSYSCAT.TABCONST con ";
                retrieveConstraintsSql += "    LEFT JOIN SYSCAT.KEYCOLUSE col ON (con.TABSCHEMA = col.TABSCHEMA AND con.TABNAME = col.TABNAME AND con.CONSTNAME = col.CONSTNAME) ";
                retrieveConstraintsSql += "WHERE  con.TYPE IN ('P', 'U', 'F')";
                // The statement already has a WHERE clause at this point; the filter text from
                // GetWhereClause follows it, and the final true argument is passed in every place
                // where that is so.
                retrieveConstraintsSql += GetWhereClause(includedSchemas, includedTables, "con.TABSCHEMA", "con.TABNAME", true);
                retrieveConstraintsSql += "ORDER BY  ";
                retrieveConstraintsSql += "\t  con.CONSTNAME ";
                retrieveConstraintsSql += "\t, col.COLSEQ ";
            }
            else
            {
                // On the SYSIBM side, foreign keys come from SYSRELS and are always labelled
                // FOREIGN KEY. The referenced table's schema and name are returned in the
                // UNIQUE_CONSTRAINT columns.
                retrieveConstraintsSql += "\t  con.RELNAME AS CONSTRAINT_NAME ";
                retrieveConstraintsSql += "\t, con.CREATOR AS CONSTRAINT_SCHEMA ";
                retrieveConstraintsSql += "\t, 'FOREIGN KEY' AS CONSTRAINT_TYPE ";
                retrieveConstraintsSql += "    , con.CREATOR AS TABLE_SCHEMA ";
                retrieveConstraintsSql += "    , con.TBNAME AS TABLE_NAME ";
                retrieveConstraintsSql += "\t, col.COLNAME AS COLUMN_NAME ";
                retrieveConstraintsSql += "\t, con.REFTBCREATOR AS UNIQUE_CONSTRAINT_SCHEMA ";
                retrieveConstraintsSql += "\t, con.REFTBNAME AS UNIQUE_CONSTRAINT_NAME ";
                retrieveConstraintsSql += "\t, COALESCE(col.COLSEQ, -1) AS ORDINAL_POSITION ";retrieveConstraintsSql += "FROM ";
                retrieveConstraintsSql += "\tSYSIBM.SYSRELS con ";
                retrieveConstraintsSql += "    LEFT JOIN SYSIBM.SYSFOREIGNKEYS col ON (con.RELNAME = col.RELNAME AND con.TBNAME = col.TBNAME AND con.CREATOR = col.CREATOR) ";
                // 1 = 1 starts a WHERE clause with no condition of its own, so the filter from
                // GetWhereClause can follow in the same shape as the other WHERE clauses in this
                // method.
                retrieveConstraintsSql += "WHERE  1 = 1";
                retrieveConstraintsSql += GetWhereClause(includedSchemas, includedTables, "con.CREATOR", "con.TBNAME", true);
                // UNION also removes duplicate rows between and within the two halves.
                retrieveConstraintsSql += " UNION ";
                retrieveConstraintsSql += "SELECT ";
                retrieveConstraintsSql += "\t  con.CONSTNAME AS CONSTRAINT_NAME ";
                retrieveConstraintsSql += "\t, con.CREATOR AS CONSTRAINT_SCHEMA ";
                retrieveConstraintsSql += "\t, CASE con.TYPE ";
                retrieveConstraintsSql += "\t    WHEN 'P' THEN 'PRIMARY KEY' ";
                retrieveConstraintsSql += "\t    WHEN 'U' THEN 'UNIQUE KEY' ";
                retrieveConstraintsSql += "\t    ELSE '' ";
                retrieveConstraintsSql += "\t  END AS CONSTRAINT_TYPE ";
                retrieveConstraintsSql += "    , con.TBCREATOR AS TABLE_SCHEMA ";
                retrieveConstraintsSql += "    , con.TBNAME AS TABLE_NAME ";
                retrieveConstraintsSql += "\t, col.COLNAME AS COLUMN_NAME ";
                retrieveConstraintsSql += "\t, '' AS UNIQUE_CONSTRAINT_SCHEMA ";
                retrieveConstraintsSql += "\t, '' AS UNIQUE_CONSTRAINT_NAME ";
                // This half adds primary and unique keys from SYSTABCONST, joined to their columns
                // through SYSKEYCOLUSE.
                retrieveConstraintsSql += "\t, COALESCE(col.COLSEQ, -1) AS ORDINAL_POSITION "; retrieveConstraintsSql += "FROM ";
                retrieveConstraintsSql += "\tSYSIBM.SYSTABCONST con ";
                retrieveConstraintsSql += "    LEFT JOIN SYSIBM.SYSKEYCOLUSE col ON (con.TBCREATOR = col.TBCREATOR AND con.TBNAME = col.TBNAME AND con.CONSTNAME = col.CONSTNAME) ";
                retrieveConstraintsSql += "WHERE  con.TYPE IN ('P', 'U')";
                retrieveConstraintsSql += GetWhereClause(includedSchemas, includedTables, "con.TBCREATOR", "con.TBNAME", true);
                // This ORDER BY applies to the whole UNION result, so it uses the shared aliases
                // rather than either half's table columns.
                retrieveConstraintsSql += "ORDER BY  ";
                retrieveConstraintsSql += "\t  TABLE_SCHEMA ";
                retrieveConstraintsSql += "\t, TABLE_NAME ";
                retrieveConstraintsSql += "\t, CONSTRAINT_NAME ";
                retrieveConstraintsSql += "\t, ORDINAL_POSITION ";
            }

            retrieveConstraintsSql += " " + "FOR READ ONLY WITH CS";
            return retrieveConstraintsSql;
        }

        /// <summary>
        /// Returns one row per index with fill factor, clustered and unique flags. An index is
        /// unique unless UNIQUERULE is 'D'. INDEX_IGNORE_DUP_KEY is always 0 and FILTER_DEFINITION
        /// always empty, and there is no ORDER BY, so the row order is not fixed.
        /// </summary>
        protected override string RetrieveIndexSql(IEnumerable<string> includedSchemas, IEnumerable<string> includedTables)
        {
            string retrieveIndexSql = "SELECT ";

            if (UseSysCatSchema)
            {
                retrieveIndexSql += "      INDNAME AS INDEX_NAME ";
                retrieveIndexSql += "    , PCTFREE AS INDEX_FILL_FACTOR ";
                retrieveIndexSql += "    , 0 AS INDEX_IGNORE_DUP_KEY ";
                // On the SYSCAT side, clustering comes from INDEXTYPE 'CLUS'; the SYSIBM branch
                // uses the CLUSTERED flag 'Y' instead.
                retrieveIndexSql += "    , CASE WHEN (INDEXTYPE = 'CLUS') THEN 1 ELSE 0 END AS INDEX_IS_CLUSTERED ";
                retrieveIndexSql += "    , CASE WHEN (UNIQUERULE = 'D') THEN 0 ELSE 1 END AS INDEX_IS_UNIQUE ";
                retrieveIndexSql += "    , TABSCHEMA AS SCHEMA_NAME ";
                retrieveIndexSql += "    , TABNAME AS TABLE_NAME  ";
                retrieveIndexSql += "    , '' AS FILTER_DEFINITION  ";
                retrieveIndexSql += "    FROM SYSCAT.INDEXES ";
                retrieveIndexSql += GetWhereClause(includedSchemas, includedTables, "TABSCHEMA", "TABNAME");
            }
            else
            {
                retrieveIndexSql += "      ix.NAME AS INDEX_NAME ";
                retrieveIndexSql += "    , ixp.PCTFREE AS INDEX_FILL_FACTOR ";
                retrieveIndexSql += "    , 0 AS INDEX_IGNORE_DUP_KEY ";
                retrieveIndexSql += "    , CASE WHEN (ix.CLUSTERED = 'Y') THEN 1 ELSE 0 END AS INDEX_IS_CLUSTERED ";
                retrieveIndexSql += "    , CASE WHEN (ix.UNIQUERULE = 'D') THEN 0 ELSE 1 END AS INDEX_IS_UNIQUE ";
                retrieveIndexSql += "    , ix.TBCREATOR AS SCHEMA_NAME ";
                retrieveIndexSql += "    , ix.TBNAME AS TABLE_NAME  ";
                retrieveIndexSql += "    , '' AS FILTER_DEFINITION  ";
                retrieveIndexSql += "    FROM SYSIBM.SYSINDEXES ix";
                // The inner join to SYSINDEXPART supplies PCTFREE. It returns one row per matching
                // partition row, and an index with no partition row is left out.
                retrieveIndexSql += "    INNER JOIN SYSIBM.SYSINDEXPART ixp ON ix.CREATOR = ixp.IXCREATOR AND ix.NAME = ixp.IXNAME";
                retrieveIndexSql += GetWhereClause(includedSchemas, includedTables, "ix.TBCREATOR", "ix.TBNAME");
            }

            retrieveIndexSql += " " + "FOR READ ONLY WITH CS";
            return retrieveIndexSql;
        }

        /// <summary>
        /// Unlike the other generators, this method puts the names into the SQL as literals instead
        /// of placeholders, doubling each single quote first: for example O'Brien becomes
        /// 'O''Brien'. A null name formats as an empty string, so the test becomes = ''. Rows come
        /// back in key-column order within the index.
        /// </summary>
        protected override string RetrieveIndexColumnsSql(string schemaName, string tableName, string indexName)
        {
            string sql = "SELECT ";

            if (UseSysCatSchema)
            {
                sql += "      i.INDNAME AS INDEX_NAME ";
                // On the SYSCAT side, a COLORDER of 'I' marks an included column and 'A' an
                // ascending key column; any other value gives 0 for both flags.
                sql += "    , CASE WHEN (c.COLORDER = 'I') THEN 1 ELSE 0 END AS COLUMN_IS_INCLUDED ";
                sql += "    , c.COLNAME AS COLUMN_NAME ";
                sql += "    , i.TABNAME AS TABLE_NAME ";
                sql += "    , i.TABSCHEMA AS SCHEMA_NAME ";
                sql += "    , CASE WHEN (c.COLORDER = 'A') THEN 1 ELSE 0 END AS COLUMN_IS_ASC ";
                sql += "    FROM SYSCAT.INDEXCOLUSE c ";
                sql += "    JOIN SYSCAT.INDEXES i ON c.INDSCHEMA = i.INDSCHEMA AND c.INDNAME = i.INDNAME";
                sql += string.Format(CultureInfo.InvariantCulture, " WHERE i.INDNAME = '{0}'", indexName?.Replace("'", "''"));
                sql += string.Format(CultureInfo.InvariantCulture, " AND i.TABNAME = '{0}'", tableName?.Replace("'", "''"));
                sql += string.Format(CultureInfo.InvariantCulture, " AND i.TABSCHEMA = '{0}'", schemaName?.Replace("'", "''"));
                sql += "    ORDER BY ";
                sql += "        i.TABSCHEMA, i.TABNAME, c.INDNAME, COLSEQ ";
            }
            else
            {
                sql += "      c.IXNAME AS INDEX_NAME ";
                // On the SYSIBM side, an empty ORDERING value is treated as an included column,
                // and 'A' marks ascending.
                sql += "    , CASE WHEN (c.ORDERING = '') THEN 1 ELSE 0 END AS COLUMN_IS_INCLUDED ";
                sql += "    , c.COLNAME AS COLUMN_NAME ";
                sql += "    , i.TBNAME AS TABLE_NAME ";
                sql += "    , i.TBCREATOR AS SCHEMA_NAME ";
                sql += "    , CASE WHEN (c.ORDERING = 'A') THEN 1 ELSE 0 END AS COLUMN_IS_ASC ";
                sql += "    FROM SYSIBM.SYSKEYS c ";
                sql += "    JOIN SYSIBM.SYSINDEXES i ON c.IXCREATOR = i.CREATOR AND c.IXNAME = i.NAME";
                sql += string.Format(CultureInfo.InvariantCulture, " WHERE i.NAME = '{0}'", indexName?.Replace("'", "''"));
                sql += string.Format(CultureInfo.InvariantCulture, " AND i.TBNAME = '{0}'", tableName?.Replace("'", "''"));
                sql += string.Format(CultureInfo.InvariantCulture, " AND i.TBCREATOR = '{0}'", schemaName?.Replace("'", "''"));
                sql += "    ORDER BY ";
                sql += "        i.TBCREATOR, i.TBNAME, i.NAME, COLSEQ ";
            }

            sql += " " + "FOR READ ONLY WITH CS";

            return sql;
        }

        protected override string RetrieveViewSql(IEnumerable<string> includedSchemas, IEnumerable<string> includedTables)
        {
            // The SYSIBM.SYSVIEWS query is used whatever the catalog choice, and the fixed
            // metadata flags are always 0.
            return "SELECT CREATOR AS TABLE_SCHEMA, NAME AS TABLE_NAME, 0 AS OPAQUE_METADATA, 0 AS CHECK_OPTION, 0 AS SCHEMA_BOUND, TEXT as DEFINITION FROM SYSIBM.SYSVIEWS" +
                GetWhereClause(includedSchemas, includedTables, "CREATOR", "NAME");
        }

        /// <summary>
        /// A raw type string takes precedence; GetDbTypeFromRawDataType then also rewrites the
        /// spec's length, precision and scale. Only when the raw type is null is ProviderType read
        /// as an OleDbType; any exception on that path is swallowed, and the method returns Object.
        /// </summary>
        public override DbType? GetColumnDbType(IColumnTypeSpecification columnTypeSpecification)
        {
            if (columnTypeSpecification.RawDataType != null)
            {
                return GetDbTypeFromRawDataType(columnTypeSpecification);

            }
            else
            {
                try
                {
                    OleDbType oleDbType = (OleDbType)columnTypeSpecification.ProviderType;
                    return GetDbType(oleDbType);
                }
                catch (Exception) { }
            }

            return DbType.Object;
        }

        /// <summary>
        /// The raw name is trimmed and upper-cased before matching, so " varchar " matches VARCHAR.
        /// IsDatabaseUnicode is read before the switch, so every call, whatever the type, may run
        /// the codeset probe. A name that matches no case returns Object and leaves length,
        /// precision and scale as they were.
        /// </summary>
        private DbType GetDbTypeFromRawDataType(IColumnTypeSpecification columnTypeSpecification)
        {
            var length = columnTypeSpecification.Length;
            var precision = columnTypeSpecification.Precision;
            var scale = columnTypeSpecification.Scale;
            var unicode = IsDatabaseUnicode;

            DbType dbType = DbType.Object;
            switch (columnTypeSpecification.RawDataType.Trim().ToUpperInvariant())
            {
                case "SMALLINT":
                case "SMALLINTEGER":
                    // Integer types keep no size facets: length becomes 0 and precision and scale
                    // -1.
                    length = 0;
                    precision = -1;
                    scale = -1;
                    dbType = DbType.Int16;
                    break;
                case "INT":
                case "INTEGER":
                    length = 0;
                    precision = -1;
                    scale = -1;
                    dbType = DbType.Int32;
                    break;
                case "BIGINT":
                case "BIGINTEGER":
                    length = 0;
                    precision = -1;
                    scale = -1;
                    dbType = DbType.Int64;
                    break;
                case "NUMERIC":
                case "DECIMAL":
                case "DECFLOAT":
                    // Exact and floating numeric types keep their precision and scale and only
                    // clear length; for example DECIMAL with precision 10, scale 2 and length 5
                    // comes out as Decimal with length 0, precision 10 and scale 2.
                    length = 0;
                    dbType = DbType.Decimal;
                    break;
                case "REAL":
                    length = 0;
                    dbType = DbType.Single;
                    break;
                case "FLOAT":
                case "DOUBLE":
                    length = 0;
                    dbType = DbType.Double;
                    break;
                case "CHAR":
                case "CHARACTER":
                    precision = -1;
                    scale = -1;
                    // Plain character types keep their length and follow the codeset probe, so
                    // CHAR(10) becomes String on a Unicode database and AnsiString otherwise.
                    dbType = unicode ? DbType.String : DbType.AnsiString;
                    break;
                case "VARCHAR":
                    precision = -1;
                    scale = -1;
                    dbType = unicode ? DbType.String : DbType.AnsiString;
                    break;
                case "CLOB":
                    precision = -1;
                    scale = -1;
                    // Large-object types set length to -1 instead of keeping a size.
                    length = -1;
                    dbType = unicode ? DbType.String : DbType.AnsiString;
                    break;
                // National and graphic types are always Unicode, whatever the codeset probe found.
                case "NCHAR":
                case "NCHARACTER":
                case "GRAPHIC":
                    precision = -1;
                    scale = -1;
                    dbType = DbType.StringFixedLength;
                    break;
                case "NVARCHAR":
                case "VARGRAPHIC":
                    precision = -1;
                    scale = -1;
                    dbType = DbType.String;
                    break;
                case "NCLOB":
                case "DBCLOB":
                    precision = -1;
                    scale = -1;
                    length = -1;
                    dbType = DbType.String;
                    break;
                case "":
                    dbType = DbType.Binary;
                    break;
                case "FOR BIT DATA":
                    dbType = DbType.Binary;
                    break;
                case "BLOB":
                    length = -1;
                    dbType = DbType.Binary;
                    break;

                case "DATE":
                    precision = -1;
                    scale = -1;
                    length = 0;
                    dbType = DbType.Date;
                    break;
                case "TIME":
                    precision = -1;
                    scale = -1;
                    length = 0;
                    dbType = DbType.Time;
                    break;
                // TIMESTAMP keeps precision and scale, unlike DATE and TIME, which clear them.
                case "TIMESTAMP":
                    length = 0;
                    dbType = DbType.DateTime2;
                    break;
                case "BIT":
                case "BOOL":
                case "BOOLEAN":
                    length = 0;
                    precision = -1;
                    scale = -1;
                    dbType = DbType.Boolean;
                    break;
                case "XML":
                    precision = -1;
                    scale = -1;
                    dbType = DbType.Xml;
                    break;
                default:
                    break;
            }

            // The three facets are written back on every path, including unmatched names, where
            // the values are unchanged.
            columnTypeSpecification.Precision = precision;
            columnTypeSpecification.Scale = scale;
            columnTypeSpecification.Length = length;

            return dbType;
        }

        /// <summary>
        /// Maps the provider type alone, with no codeset check, so Char always gives
        /// AnsiStringFixedLength and WChar StringFixedLength. Any OleDbType not listed falls
        /// through to Object.
        /// </summary>
        private static DbType GetDbType(OleDbType oleDbType)
        {
            switch (oleDbType)
            {
                case OleDbType.Empty:
                    return DbType.Object;
                case OleDbType.SmallInt:
                    return DbType.Int16;
                case OleDbType.Integer:
                    return DbType.Int32;
                case OleDbType.Single:
                    return DbType.Single;
                case OleDbType.Double:
                    return DbType.Double;
                case OleDbType.Currency:
                    return DbType.Currency;
                case OleDbType.Date:
                    return DbType.Date;
                case OleDbType.BSTR:
                    return DbType.String;
                case OleDbType.IDispatch:
                    return DbType.Object;
                case OleDbType.Error:
                    return DbType.Object;
                case OleDbType.Boolean:
                    return DbType.Boolean;
                case OleDbType.Variant:
                    return DbType.Object;
                case OleDbType.IUnknown:
                    return DbType.Object;
                case OleDbType.Decimal:
                    return DbType.Decimal;
                case OleDbType.TinyInt:
                    return DbType.SByte;
                case OleDbType.UnsignedTinyInt:
                    return DbType.Byte;
                case OleDbType.UnsignedSmallInt:
                    return DbType.UInt16;
                case OleDbType.UnsignedInt:
                    return DbType.UInt32;
                case OleDbType.BigInt:
                    return DbType.Int64;
                case OleDbType.UnsignedBigInt:
                    return DbType.UInt64;
                case OleDbType.Filetime:
                    return DbType.DateTime;
                case OleDbType.Guid:
                    return DbType.Guid;
                case OleDbType.Binary:
                    return DbType.Binary;
                case OleDbType.Char:
                    return DbType.AnsiStringFixedLength;
                case OleDbType.WChar:
                    return DbType.StringFixedLength;
                case OleDbType.Numeric:
                    return DbType.Decimal;
                case OleDbType.DBDate:
                    return DbType.DateTime2;
                case OleDbType.DBTime:
                    return DbType.Time;
                case OleDbType.DBTimeStamp:
                    return DbType.DateTime2;
                case OleDbType.PropVariant:
                    return DbType.Object;
                case OleDbType.VarNumeric:
                    return DbType.VarNumeric;
                case OleDbType.VarChar:
                    return DbType.AnsiString;
                case OleDbType.LongVarChar:
                    return DbType.AnsiString;
                case OleDbType.VarWChar:
                    return DbType.String;
                case OleDbType.LongVarWChar:
                    return DbType.String;
                case OleDbType.VarBinary:
                    return DbType.Binary;
                case OleDbType.LongVarBinary:
                    return DbType.Binary;
            }

            return DbType.Object;
        }

        /// <summary>
        /// Maps only from ProviderType; the raw type string is not consulted here. If the cast
        /// throws or the value is not listed, the type stays None, and the facets are then cleaned
        /// for None like any other result.
        /// </summary>
        public override SsisDataType ConvertToSsisDataType(IColumnTypeSpecification column, bool useRawDataTypeModifiers)
        {
            var ssisDataType = SsisDataType.None;

            try
            {
                OleDbType odbcType = (OleDbType)column.ProviderType;

                switch (odbcType)
                {
                    case OleDbType.SmallInt:
                        ssisDataType = SsisDataType.Int16;
                        break;
                    case OleDbType.Integer:
                        ssisDataType = SsisDataType.Int32;
                        break;
                    case OleDbType.Single:
                        ssisDataType = SsisDataType.Single;
                        break;
                    case OleDbType.Double:
                        ssisDataType = SsisDataType.Double;
                        break;
                    case OleDbType.Currency:
                        ssisDataType = SsisDataType.Currency;
                        break;
                    case OleDbType.Date:
                        ssisDataType = SsisDataType.Date;
                        break;
                    case OleDbType.BSTR:
                        ssisDataType = SsisDataType.WString;
                        break;
                    case OleDbType.Boolean:
                        ssisDataType = SsisDataType.Boolean;
                        break;
                    case OleDbType.Decimal:
                        ssisDataType = SsisDataType.Decimal;
                        break;
                    case OleDbType.TinyInt:
                        ssisDataType = SsisDataType.SByte;
                        break;
                    case OleDbType.UnsignedTinyInt:
                        ssisDataType = SsisDataType.Byte;
                        break;
                    case OleDbType.UnsignedSmallInt:
                        ssisDataType = SsisDataType.UInt16;
                        break;
                    case OleDbType.UnsignedInt:
                        ssisDataType = SsisDataType.UInt32;
                        break;
                    case OleDbType.BigInt:
                        ssisDataType = SsisDataType.Int64;
                        break;
                    case OleDbType.UnsignedBigInt:
                        ssisDataType = SsisDataType.UInt64;
                        break;
                    case OleDbType.Filetime:
                        ssisDataType = SsisDataType.Filetime;
                        break;
                    case OleDbType.Guid:
                        ssisDataType = SsisDataType.Guid;
                        break;
                    case OleDbType.Binary:
                        ssisDataType = SsisDataType.Binary;
                        break;
                    case OleDbType.Char:
                        ssisDataType = SsisDataType.AnsiString;
                        break;
                    case OleDbType.WChar:
                        ssisDataType = SsisDataType.WString;
                        break;
                    case OleDbType.Numeric:
                        ssisDataType = SsisDataType.Numeric;
                        break;
                    case OleDbType.DBDate:
                        ssisDataType = SsisDataType.DBDate;
                        break;
                    case OleDbType.DBTime:
                        ssisDataType = SsisDataType.DBTime;
                        break;
                    case OleDbType.DBTimeStamp:
                        ssisDataType = SsisDataType.DBTimeStamp2;
                        break;
                    case OleDbType.VarNumeric:
                        ssisDataType = SsisDataType.Numeric;
                        break;
                    case OleDbType.VarChar:
                        ssisDataType = SsisDataType.AnsiString;
                        break;
                    case OleDbType.LongVarChar:
                        ssisDataType = SsisDataType.AnsiStringLong;
                        break;
                    // Bounded wide-character types map to WString, while the long wide-character
                    // type maps to Text.
                    case OleDbType.VarWChar:
                        ssisDataType = SsisDataType.WString;
                        break;
                    case OleDbType.LongVarWChar:
                        ssisDataType = SsisDataType.Text;
                        break;
                    case OleDbType.Empty:
                        ssisDataType = SsisDataType.Empty;
                        break;
                    case OleDbType.IDispatch:
                    case OleDbType.Error:
                    case OleDbType.Variant:
                    case OleDbType.IUnknown:
                    case OleDbType.PropVariant:
                        ssisDataType = SsisDataType.None;
                        break;
                    case OleDbType.VarBinary:
                    case OleDbType.LongVarBinary:
                        // Both bounded and long binary types map to Image.
                        ssisDataType = SsisDataType.Image;
                        break;
                }
            }
            catch (Exception) { }

            // The facets are copied to locals because properties cannot be passed by ref, then
            // written back after cleanup.
            int precision = column.Precision;
            int scale = column.Scale;
            int length = column.Length;

            CleanupSsisPrecisionScaleLength(ssisDataType, ref precision, ref scale, ref length);

            column.Precision = precision;
            column.Scale = scale;
            column.Length = length;

            return ssisDataType;
        }

        /// <summary>
        /// Normalises length, precision and scale to what the given SSIS type uses. String types
        /// keep only length. Decimal keeps only scale and Numeric keeps precision and scale.
        /// DBTimeStamp2 is fixed at precision 0, scale 7 and length 0. Every type not listed, such
        /// as Int32 or Text, ends with precision -1, scale -1 and length 0.
        /// </summary>
        public static void CleanupSsisPrecisionScaleLength(SsisDataType ssisDataType, ref int precision, ref int scale, ref int length)
        {
            switch (ssisDataType)
            {
                case SsisDataType.AnsiString:
                case SsisDataType.WString:
                    precision = -1;
                    scale = -1;
                    break;
                case SsisDataType.Decimal:
                    length = 0;
                    precision = 0;
                    break;
                case SsisDataType.Numeric:
                    length = 0;
                    break;
                case SsisDataType.Single:
                case SsisDataType.Double:
                case SsisDataType.DBDate:
                case SsisDataType.DBTime:
                    precision = 0;
                    scale = 0;
                    length = 0;
                    break;
                case SsisDataType.DBTimeStamp2:
                    precision = 0;
                    scale = 7;
                    length = 0;
                    break;
                default:
                    precision = -1;
                    scale = -1;
                    length = 0;
                    break;
            }
        }
    }
}
