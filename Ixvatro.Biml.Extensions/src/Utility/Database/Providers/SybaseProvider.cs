/*
 * Reads Sybase ASE metadata from the sysobjects, sysusers, sysindexes and sysreferences catalog
 * tables, through either the Sybase ADO.NET client or OLE DB. The two sealed classes differ in
 * their parameter placeholders (named @schema and @table versus positional ?) and in how they
 * initialize the connection. The abstract base holds the shared SQL and the constraint logic.
 * Constraints are gathered in two passes over one connection. The first pass reads primary-key and
 * unique indexes and looks up each key column with index_col. The second reads foreign keys for
 * each key position from 1 to 16 and keeps a row only when it points at a column collected in the
 * first pass.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Diagnostics.Contracts;
using System.Globalization;
using System.Linq;
using System.Text;

using Ixvatro.Utility.DataType;
using Ixvatro.Utility.Database.Specification;
using Ixvatro.Utility.Extensions;
using Ixvatro.Utility.Logging;

namespace Ixvatro.Utility.Database.Providers
{
    [DbProvider("Sybase.Data.AseClient")]
    public sealed class SybaseAdoNetProvider : SybaseProvider
    {
        private const string InvariantName = "Sybase.Data.AseClient";

        public SybaseAdoNetProvider(
            string connectionString,
            string adoNetProvider,
            ConsumerType dataTypeTarget)
            : base(connectionString, adoNetProvider, dataTypeTarget)
        {
            // Both arguments are fixed to the Sybase client name rather than taken from
            // adoNetProvider.
            InitializeConnection(InvariantName, InvariantName);
        }

        protected override string GetDatabaseSummarySql(bool excludeViews)
        {
            // The IN list is left open after 'U' (user tables) so that 'V' (views) can be appended
            // before it is closed. IS_VIEW is 1 only for type 'V'.
            string databaseSummarySql = "SELECT u.name AS SCHEMA_NAME, o.name AS TABLE_NAME, (CASE WHEN o.type = 'V' THEN 1 ELSE 0 END) AS IS_VIEW FROM dbo.sysobjects o LEFT OUTER JOIN dbo.sysusers u ON o.uid = u.uid WHERE o.type IN ('U'";
            if (!excludeViews)
            {
                databaseSummarySql += ", 'V'";
            }
            // The closing parenthesis must follow the optional ", 'V'"; with excludeViews false
            // the filter reads IN ('U', 'V').
            databaseSummarySql += ") ORDER BY u.name, TABLE_NAME";

            return databaseSummarySql;
        }

        protected override string GetTableListSql(string schemaName, string tableFilter, bool excludeViews)
        {
            string tableListSql = "SELECT o.name AS TABLE_NAME ";
            tableListSql += "FROM dbo.sysobjects o LEFT OUTER JOIN dbo.sysusers u ON o.uid = u.uid ";
            tableListSql += "WHERE o.type IN ('U'";
            if (!excludeViews)
            {
                tableListSql += ", 'V'";
            }
            // Uses named parameters: @schema always, and @table only when tableFilter is not
            // blank. The owning user's name from sysusers serves as the schema.
            tableListSql += string.Format(
                CultureInfo.InvariantCulture,
                ") AND u.name = {0}",
                "@schema");
            if (!StringChecker.IsNullOrWhiteSpace(tableFilter))
            {
                tableListSql += string.Format(
                    CultureInfo.InvariantCulture,
                    " AND o.name LIKE {0}",
                    "@table");
            }

            tableListSql += " ORDER BY u.name, TABLE_NAME";

            return tableListSql;
        }

        protected override string GetSchemaListSql(string schemaFilter)
        {
            // The named @schema placeholder carries the schema LIKE pattern here.
            return GetSchemaListSql(schemaFilter, "@schema");
        }
    }

    [DbProvider("System.Data.OleDb.OleDbConnection", "ASEOLEDB", ProviderType.Any)]
    public sealed class SybaseOleDbProvider : SybaseProvider
    {
        private const string InvariantName = "System.Data.OleDb";

        public SybaseOleDbProvider(
            string connectionString,
            string adoNetProvider,
            ConsumerType dataTypeTarget)
            : base(connectionString, adoNetProvider, dataTypeTarget)
        {
            // Forwards the caller's provider name, with System.Data.OleDb as the second argument.
            InitializeConnection(adoNetProvider, InvariantName);
        }

        protected override string GetDatabaseSummarySql(bool excludeViews)
        {
            string databaseSummarySql = "SELECT u.name AS SCHEMA_NAME, o.name AS TABLE_NAME, (CASE WHEN o.type = 'V' THEN 1 ELSE 0 END) AS IS_VIEW FROM dbo.sysobjects o LEFT OUTER JOIN dbo.sysusers u ON o.uid = u.uid WHERE o.type IN ('U'";
            if (!excludeViews)
            {
                databaseSummarySql += ", 'V'";
            }
            databaseSummarySql += ") ORDER BY u.name, TABLE_NAME";

            return databaseSummarySql;
        }

        protected override string GetTableListSql(string schemaName, string tableFilter, bool excludeViews)
        {
            string tableListSql = "SELECT o.name AS TABLE_NAME FROM dbo.sysobjects o LEFT OUTER JOIN dbo.sysusers u ON o.uid = u.uid WHERE o.type IN ('U'";
            if (!excludeViews)
            {
                tableListSql += ", 'V'";
            }
            // Uses positional placeholders: the schema binds first, then the LIKE pattern when
            // tableFilter is not blank.
            tableListSql += string.Format(
                CultureInfo.InvariantCulture,
                ") AND u.name = {0}",
                "?");
            if (!StringChecker.IsNullOrWhiteSpace(tableFilter))
            {
                tableListSql += string.Format(
                    CultureInfo.InvariantCulture,
                    " AND o.name LIKE {0}",
                    "?");
            }

            tableListSql += " ORDER BY u.name, TABLE_NAME";

            return tableListSql;
        }

        protected override string GetSchemaListSql(string schemaFilter)
        {
            // The positional placeholder carries the schema LIKE pattern.
            return GetSchemaListSql(schemaFilter, "?");
        }

        /// <summary>
        /// Treats ProviderType as an OleDbType code and converts it through
        /// DataTypeConversion.ToDbType.
        /// </summary>
        public override DbType? GetColumnDbType(
            IColumnTypeSpecification columnTypeSpecification)
        {
            return DataTypeConversion.ToDbType((OleDbType)columnTypeSpecification.ProviderType);
        }
    }

    public abstract class SybaseProvider : DatabaseProvider
    {
        /// <summary>
        /// Lists indexes whose status2 has bit 2 set, excluding indid 0. When bit 2048 of status is
        /// set the index is labelled PRIMARY KEY, otherwise UNIQUE. keycnt and indid are returned
        /// so that ProcessPrimaryKeys can fetch each key column. The schema is the owning user's
        /// name.
        /// </summary>
        private const string TableListSql =
                "SELECT " +
                " idx.name as CONSTRAINT_NAME " +
                ", usr.name AS CONSTRAINT_SCHEMA " +
                ", CASE WHEN status & 2048 = 2048 THEN 'PRIMARY KEY' ELSE 'UNIQUE' END AS CONSTRAINT_TYPE " +
                ", usr.name AS TABLE_SCHEMA " +
                ", tab.name as TABLE_NAME " +
                ", idx.keycnt " +
                ", idx.indid " +
                "FROM sysindexes idx " +
                "INNER JOIN sysobjects tab ON idx.id = tab.id " +
                "INNER JOIN sysusers usr ON tab.uid = usr.uid " +
                "WHERE status2 & 2 = 2 " +
                "AND indid > 0";

        protected SybaseProvider(
            string connectionString,
            string adoNetProvider,
            ConsumerType dataTypeTarget)
            : base(connectionString, adoNetProvider, dataTypeTarget)
        {
        }

        /// <summary>
        /// An embedded double quote is doubled instead of rejected, so a"b becomes "a""b".
        /// </summary>
        protected override string QuoteIdentifier(string identifier)
        {
            return string.Format(CultureInfo.InvariantCulture, "\"{0}\"", identifier.Replace("\"", "\"\""));
        }

        protected override string RetrieveConstraintSql(IEnumerable<string> includedSchemas, IEnumerable<string> includedTables)
        {
            // Returns an empty string because the RetrieveConstraintList override below builds the
            // constraints itself from several queries.
            return string.Empty;
        }

        protected virtual string GetSchemaListSql(string schemaFilter, string parameterPlaceholder)
        {
            string schemaListSql = "SELECT DISTINCT name as TABLE_SCHEMA FROM dbo.sysusers";

            if (!StringChecker.IsNullOrWhiteSpace(schemaFilter))
            {
                schemaListSql += string.Format(
                    CultureInfo.InvariantCulture,
                    " WHERE name LIKE {0}",
                    parameterPlaceholder);
            }

            schemaListSql += " ORDER BY name";
            return schemaListSql;
        }

        protected override string PopulateColumnDefaultSql()
        {
            // Importing column defaults always throws for Sybase, so callers must not request it.
            throw new NotSupportedException("Importing Column Defaults is not supported for Sybase.");
        }

        private static string QualifiedNameTemplate
        {
            // Puts the schema first and the table second, as filled by PrepareQualifiedName; for
            // example schema dbo and table orders give dbo.orders.
            get { return "{0}.{1}"; }
        }

        public override string SelectSql
        {
            get
            {
                // A composite format string with two slots, each wrapped in square brackets.
                return "SELECT * FROM [{0}].[{1}]";
            }
        }

        public override IEnumerable<ConstraintSpecification> RetrieveConstraintList(
            IEnumerable<string> includedSchemas,
            IEnumerable<string> includedTables,
            int? timeOut)
        {
            // Primary-key and unique columns go in first, then foreign-key columns, and the same
            // list is returned.
            List<ConstraintSpecification> constraintInfomation =
                new List<ConstraintSpecification>();

            // Records whether this call opened the connection, so that finally closes only a
            // connection opened here and leaves an already-open one to its owner.
            bool openedConnection = false;
            LogEvent logGet = null;

            try
            {
                if (Connection.State != ConnectionState.Open)
                {
                    Open();
                    openedConnection = true;
                }

                // This must run before the foreign-key loop, because each foreign-key row is kept
                // only if its referenced column is already in the list.
                ProcessPrimaryKeys(TableListSql, constraintInfomation, timeOut);

                string foreignKeySql = GetForeignKeySql();

                // Each pass puts its position N into {0}, which selects columns fokeyN and refkeyN
                // and only references with at least N key columns. For example, a two-column
                // foreign key yields rows on passes 1 and 2 and none from pass 3 onwards.
                // Positions above 16 are never read.
                for (int keyPosition = 1; keyPosition <= 16; keyPosition++)
                {
                    using (IDbCommand getCommand = CreateCommand(string.Format(
                        CultureInfo.InvariantCulture,
                        foreignKeySql,
                        keyPosition),
                        timeOut))
                    {
                        logGet = LoggingManager.TryDefaultLogStart(getCommand);

                        using (IDataReader reader = getCommand.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                string tableSchema = reader["REF_TABLE_SCHEMA"].ToString();
                                string tableName = reader["REF_TABLE_NAME"].ToString();
                                string columnName = reader["REF_COLUMN_NAME"].ToString();

                                // Matches on the referenced schema, table and column. A row whose
                                // referenced column is not in the list is dropped.
                                ConstraintSpecification primaryKeyConstraint =
                                    constraintInfomation.FirstOrDefault(
                                    item => item.TableSchema == tableSchema
                                        && item.TableName == tableName
                                        && item.ColumnName == columnName);

                                if (primaryKeyConstraint != null)
                                {
                                    // The matched entry supplies the unique constraint name and
                                    // schema, and the ordinal comes from the current pass's key
                                    // position.
                                    constraintInfomation.Add(new ConstraintSpecification(
                                        reader["CONSTRAINT_SCHEMA"].ToString(),
                                        reader["CONSTRAINT_NAME"].ToString(),
                                        reader["CONSTRAINT_TYPE"].ToString(),
                                        reader["TABLE_SCHEMA"].ToString(),
                                        reader["TABLE_NAME"].ToString(),
                                        reader["COLUMN_NAME"].ToString(),
                                        primaryKeyConstraint.ConstraintName,
                                        primaryKeyConstraint.ConstraintSchema,
                                        Convert.ToInt32(reader["ORDINAL_POSITION"], CultureInfo.InvariantCulture)));
                                }
                            }
                        }
                    }
                }
            }
            finally
            {
                // Each pass overwrites logGet, so this ends the log started for the most recent
                // foreign-key command.
                logGet.LogEnd();

                if (openedConnection && Connection.State != ConnectionState.Closed)
                {
                    Connection.Close();
                }
            }

            return constraintInfomation;
        }

        /// <summary>
        /// Returns a composite format string in which every {0} takes the key position N. It names
        /// the ordinal, picks the fokeyN and refkeyN columns of sysreferences, and requires keycnt
        /// to be at least N. It joins the constraint, the referencing table and column, and the
        /// referenced table and column, each with its owning user.
        /// </summary>
        private static string GetForeignKeySql()
        {
            StringBuilder sql = new StringBuilder();
            sql.AppendLine(" SELECT ");
            sql.AppendLine("      obj.name AS CONSTRAINT_NAME ");
            sql.AppendLine("    , users.name AS CONSTRAINT_SCHEMA ");
            sql.AppendLine("    , 'FOREIGN KEY' AS CONSTRAINT_TYPE ");
            sql.AppendLine("    , tab_user.name AS TABLE_SCHEMA ");
            sql.AppendLine("    , tab.name AS TABLE_NAME ");
            sql.AppendLine("    , col.name AS COLUMN_NAME ");
            sql.AppendLine("    , {0} AS ORDINAL_POSITION ");
            sql.AppendLine("    , ref_tab.name as REF_TABLE_NAME ");
            sql.AppendLine("    , ref_tab_user.name as REF_TABLE_SCHEMA ");
            sql.AppendLine("    , ref_col.name as REF_COLUMN_NAME ");
            sql.AppendLine("FROM  ");
            sql.AppendLine("    sysreferences ref  ");
            sql.AppendLine("        INNER JOIN sysobjects obj ON ref.constrid = obj.id ");
            sql.AppendLine("        INNER JOIN sysusers users ON obj.uid = users.uid ");
            sql.AppendLine("        INNER JOIN sysobjects tab ON ref.tableid = tab.id ");
            sql.AppendLine("        INNER JOIN sysusers tab_user ON tab.uid = tab_user.uid ");
            sql.AppendLine("        INNER JOIN syscolumns col ON tab.id = col.id AND ref.fokey{0} = col.colid ");
            sql.AppendLine("        INNER JOIN sysobjects ref_tab ON ref.reftabid = ref_tab.id  ");
            sql.AppendLine("        INNER JOIN sysusers ref_tab_user ON ref_tab.uid = ref_tab_user.uid  ");
            sql.AppendLine("        INNER JOIN syscolumns ref_col ON ref.reftabid = ref_col.id AND ref.refkey{0} = ref_col.colid ");
            sql.AppendLine("WHERE ref.keycnt >= {0} ");
            return sql.ToString();
        }

        /// <summary>
        /// Runs the index query, then issues one index_col query per key position for each index
        /// row. Each result adds an entry with empty unique-constraint fields and the key position
        /// as its ordinal.
        /// </summary>
        private void ProcessPrimaryKeys(
            string tableListSql,
            List<ConstraintSpecification> constraintInfomation,
            int? timeOut)
        {
            LogEvent logGet = null;

            try
            {
                using (IDbCommand tableListCommand = CreateCommand(tableListSql, timeOut))
                {
                    logGet = LoggingManager.TryDefaultLogStart(tableListCommand);

                    using (IDataReader reader = tableListCommand.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // keycnt bounds the inner loop, so an index with keycnt 0 adds no
                            // entries.
                            int keyCount = Convert.ToInt32(reader["keycnt"], CultureInfo.InvariantCulture);
                            string tableName = reader["TABLE_NAME"].ToString();
                            string tableSchema = reader["TABLE_SCHEMA"].ToString();
                            int indId = Convert.ToInt32(reader["indid"], CultureInfo.InvariantCulture);
                            for (int keyPosition = 1; keyPosition <= keyCount; keyPosition++)
                            {
                                // The qualified name sits inside a double-quoted literal, so any
                                // quote in it is doubled. For schema dbo, table orders, indid 2
                                // and position 1 the query is SELECT index_col("dbo.orders", 2,
                                // 1).
                                using (IDbCommand indexCommand = CreateCommand(string.Format(
                                    CultureInfo.InvariantCulture,
                                    "SELECT index_col(\"{0}\", {1}, {2})",
                                    PrepareQualifiedName(tableName, tableSchema).Replace("\"", "\"\""),
                                    indId,
                                    keyPosition), timeOut))
                                {
                                    // The scalar result is converted to a string and used as the
                                    // column name at this key position.
                                    string columnName = indexCommand.ExecuteScalar().ToString();

                                    constraintInfomation.Add(new ConstraintSpecification(
                                        reader["CONSTRAINT_SCHEMA"].ToString(),
                                        reader["CONSTRAINT_NAME"].ToString(),
                                        reader["CONSTRAINT_TYPE"].ToString(),
                                        reader["TABLE_SCHEMA"].ToString(),
                                        reader["TABLE_NAME"].ToString(),
                                        columnName,
                                        string.Empty,
                                        string.Empty,
                                        keyPosition));
                                }
                            }
                        }
                    }
                }
            }
            finally
            {
                // Ends the log whether the reads completed or threw.
                LogEventExtensions.LogEnd(logGet);
            }
        }

        /// <summary>
        /// The arguments come in table-then-schema order, while the template places the schema
        /// first.
        /// </summary>
        private static string PrepareQualifiedName(string tableName, string schemaName)
        {
            return string.Format(
                CultureInfo.InvariantCulture,
                QualifiedNameTemplate,
                schemaName,
                tableName);
        }
    }
}
