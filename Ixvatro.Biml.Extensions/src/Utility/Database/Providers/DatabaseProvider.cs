/*
 * Reads database metadata over a generic ADO.NET connection and turns it into specification
 * objects: schema and table lists, columns with types and defaults, indexes, views, constraints
 * and user-defined column types. Subclasses supply each dialect's SQL through the abstract and
 * virtual "Sql" members, and the base class runs it. The public retrieval methods share one
 * pattern: check the connection, open it only if it is not open, build the command with an
 * optional timeout, log around execution, map each row, then close only a connection they opened
 * themselves. GetTableColumns and GetDatabaseSummary call overridable post-process hooks while the
 * connection is still open. Column types can then be mapped to SSIS data types, with length,
 * precision and scale normalized for the chosen type.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using System.Text;
using Ixvatro.Biml.Extensions.Properties;
using Ixvatro.Utility.Database.Specification;
using Ixvatro.Utility.DataType;
using Ixvatro.Utility.Extensions;
using Ixvatro.Utility.Logging;

namespace Ixvatro.Utility.Database.Providers
{
    /// <summary>
    /// Connection starts out null and is set by subclasses, usually through InitializeConnection.
    /// Every query path goes through CheckConnection first, which turns a missing connection into
    /// an InvalidOperationException that names the ADO.NET provider. Dispose releases the
    /// connection and nulls it, so later calls fail the same way.
    /// </summary>
    public abstract class DatabaseProvider : IDatabaseProvider, IDisposable
    {
        #region Abstract Members

        protected abstract string QuoteIdentifier(string identifier);
        /// <summary>
        /// Supplies the query that RetrieveConstraintList runs. Its result must carry the
        /// CONSTRAINT_SCHEMA, CONSTRAINT_NAME, CONSTRAINT_TYPE, TABLE_SCHEMA, TABLE_NAME,
        /// COLUMN_NAME, UNIQUE_CONSTRAINT_NAME, UNIQUE_CONSTRAINT_SCHEMA and ORDINAL_POSITION
        /// columns; a row that lacks any of them or fails conversion is dropped from the list.
        /// </summary>
        protected abstract string RetrieveConstraintSql(
            IEnumerable<string> includedSchemas, 
            IEnumerable<string> includedTables);
        /// <summary>
        /// Supplies the per-table defaults query for GetColumnsDefaultsMappings. That method always
        /// binds parameters named schema and table and reads COLUMN_NAME and COLUMN_DEFAULT from
        /// each row.
        /// </summary>
        protected abstract string PopulateColumnDefaultSql();
        /// <summary>
        /// Feeds GetSchemaList. That method reads TABLE_SCHEMA and binds a schema parameter only
        /// when the filter is not blank, so the SQL built here must refer to that parameter in
        /// exactly that case.
        /// </summary>
        protected abstract string GetSchemaListSql(string schemaFilter);
        /// <summary>
        /// Feeds GetTableList, which always binds a schema parameter, binds a table parameter only
        /// for a non-blank filter, and reads TABLE_NAME from each row.
        /// </summary>
        protected abstract string GetTableListSql(
            string schemaName, 
            string tableFilter, 
            bool excludeViews);
        /// <summary>
        /// Feeds GetDatabaseSummary, which reads SCHEMA_NAME, TABLE_NAME and IS_VIEW from each row.
        /// </summary>
        protected abstract string GetDatabaseSummarySql(bool excludeViews);

        #endregion

        /// <summary>
        /// Schema names that should not be imported into the adapter.  They're still imported into
        /// the schema, just hidden when converted to an adapter.
        /// </summary>
        public virtual IList<string> HiddenSchemaNames
        {
            // Each read builds a new empty list, so names added to the returned list are lost; a
            // subclass supplies hidden schema names by overriding this property.
            get { return new List<string>(); }
        }

        #region Properties

        /// <summary>
        /// Open copies this onto Connection every time it runs, so a changed value takes effect on
        /// the next Open.
        /// </summary>
        public string ConnectionString { get; protected set; }

        /// <summary>
        /// Stores settings only and creates no connection, so a subclass must set Connection before
        /// any query or Open call, or CheckConnection throws.
        /// </summary>
        protected DatabaseProvider(
            string connectionString, 
            string adoNetProvider, 
            ConsumerType dataTypeTarget)
        {
            ConnectionString = connectionString;
            // Used only to name the provider in the message CheckConnection raises when no
            // connection exists.
            _adoNetProvider = adoNetProvider;
            Mode = dataTypeTarget;
        }

        public ConsumerType Mode { get; set; }

        public IDbConnection Connection { get; protected set; }

        private readonly string _adoNetProvider;

        public virtual bool UsesNamedParameters { get { return false; } }

        public DbProviderFactory ProviderFactory { get; set; }

        public virtual string SelectSql
        {
            get
            {
                // Composite format with the schema name at {0} and the table name at {1}, each
                // wrapped in double quotes. GetSchema(schemaName, tableName) fills it, so schema
                // dbo and table Orders give SELECT * FROM "dbo"."Orders".
                return "SELECT * FROM \"{0}\".\"{1}\"";
            }
        }

        /// <summary>
        /// Set together with TableName by GetSchema(schemaName, tableName) just before it runs the
        /// query, so overrides reached during that call can see which table is being described.
        /// </summary>
        protected string SchemaName { get; set; }

        protected string TableName { get; set; }

        #endregion

        #region Public Methods

        /// <summary>
        /// The base throws NotSupportedException, so GetTableColumns works only on providers that
        /// override this. An override's result must expose every column name GetTableColumns looks
        /// up by ordinal, and rows must come grouped by schema and then table.
        /// </summary>
        public virtual string GetAllTableColumnsSql(
            IEnumerable<string> includedSchemas, 
            IEnumerable<string> includedTables, 
            bool excludeViews)
        {
            throw new NotSupportedException(
                "Rapid import not yet supported for this database provider.");
        }

        /// <summary>
        /// The base throws NotSupportedException, so GetAllColumnsDefaultsMappings needs an
        /// override whose result carries SCHEMA_NAME, TABLE_NAME, COLUMN_NAME and COLUMN_DEFAULT.
        /// </summary>
        protected virtual string PopulateAllColumnsDefaultSql(
            IEnumerable<string> includedSchemas,
            IEnumerable<string> includedTables)
        {
            throw new NotSupportedException(
                "Rapid import not yet supported for this database provider.");
        }

        /// <summary>
        /// Shorthand for the overload below with forceLeadingAnd false, so the fragment opens with
        /// WHERE.
        /// </summary>
        protected virtual string GetWhereClause(
            IEnumerable<string> includedSchemas,
            IEnumerable<string> includedTables,
            string schemaNameField, 
            string tableNameField)
        {
            return GetWhereClause(includedSchemas, includedTables, schemaNameField, tableNameField, false);
        }

        /// <summary>
        /// Builds an optional filter fragment that starts with a space. A null or empty list adds
        /// nothing, so with both lists empty the result is an empty string and the query stays
        /// unfiltered. Example: schemas {"dbo"}, tables {"Orders"} and fields s.name and t.name
        /// give " WHERE s.name IN ('dbo') AND t.name IN ('Orders')". With forceLeadingAnd true the
        /// first keyword is AND, for SQL that already has its own WHERE.
        /// </summary>
        protected virtual string GetWhereClause(
            IEnumerable<string> includedSchemas,
            IEnumerable<string> includedTables,
            string schemaNameField,
            string tableNameField,
            bool forceLeadingAnd)
        {
            StringBuilder sb = new StringBuilder();
            // Becomes true once the schema clause is written, so the table clause joins it with
            // AND instead of opening a second WHERE.
            bool first = false;

            if (includedSchemas != null && includedSchemas.Any())
            {
                first = true;
                sb.Append(forceLeadingAnd ? " AND " : " WHERE ");
                // Values go into the SQL as quoted literals, not parameters; EscapeSqlLiteral
                // doubles each single quote first, so it's becomes 'it''s' inside the IN list.
                sb.AppendFormat(CultureInfo.InvariantCulture, "{0} IN ('{1}')", schemaNameField, string.Join("','", includedSchemas.Select(EscapeSqlLiteral).ToArray()));
            }

            if (includedTables != null && includedTables.Any())
            {
                if (forceLeadingAnd || first)
                {
                    sb.Append(" AND ");
                }
                else
                {
                    sb.Append(" WHERE ");
                }

                // Only the first entry decides the form. If it looks like "[schema].[table]", the
                // whole list is compared with the bracketed concatenation of both fields, for
                // example '[dbo].[Orders]'; otherwise it is compared with the table field alone.
                // All entries must therefore use the same form as the first.
                if (includedTables.First().Contains("].["))
                {
                    sb.AppendFormat(CultureInfo.InvariantCulture, "'[' + {0} + '].[' + {1} + ']' IN ('{2}')", schemaNameField, tableNameField, string.Join("','", includedTables.Select(EscapeSqlLiteral).ToArray()));
                }
                else
                {
                    sb.AppendFormat(CultureInfo.InvariantCulture, "{0} IN ('{1}')", tableNameField, string.Join("','", includedTables.Select(EscapeSqlLiteral).ToArray()));
                }
            }

            return sb.ToString();
        }

        private static string EscapeSqlLiteral(string value)
        {
            // Doubling each single quote keeps the value inside its quoted literal; null passes
            // through as null.
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Subclasses override this to return rows with the INDEX_*, TABLE_NAME, SCHEMA_NAME and
        /// FILTER_DEFINITION columns that RetrieveIndexList reads by name.
        /// </summary>
        protected virtual string RetrieveIndexSql(
             IEnumerable<string> includedSchemas,
            IEnumerable<string> includedTables)
        {
            return "SELECT 1";
        }

        /// <summary>
        /// Runs RetrieveIndexSql and maps one IndexSpecification per row. The connection is opened
        /// only when it is not already open and closed in finally only in that case, so a caller
        /// that opened it keeps it open across several calls. The other retrieval methods in this
        /// class follow the same pattern.
        /// </summary>
        public virtual IEnumerable<IndexSpecification> RetrieveIndexList(
            IEnumerable<string> includedSchemas,
            IEnumerable<string> includedTables,
            int? timeOut)
        {
            CheckConnection();

            List<IndexSpecification> indexes = new List<IndexSpecification>();
            bool closeConnection = false;
            LogEvent logStart = null;

            try
            {
                if (Connection.State != ConnectionState.Open)
                {
                    Open();
                    closeConnection = true;
                }

                // Execute the query
                using (IDbCommand command = CreateCommand(RetrieveIndexSql(includedSchemas, includedTables), timeOut))
                {
                    // Logging starts right before execution and ends in finally, so the logged
                    // span covers execution and the reading of every row.
                    logStart = LoggingManager.TryDefaultLogStart(command);
                    using (IDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // A row that lacks one of these columns or fails a conversion is
                            // skipped by the empty catch, so the list can hold fewer entries than
                            // the query returned.
                            try
                            {
                                // Clustered is true only when INDEX_IS_CLUSTERED reads exactly
                                // "CLUSTERED"; the comparison is ordinal and case-sensitive, so
                                // "clustered" or "NONCLUSTERED" give false.
                                indexes.Add(
                                    new IndexSpecification(
                                        reader["INDEX_NAME"].ToString(),
                                        DatabaseHelpers.SafeConvertInt32(reader["INDEX_FILL_FACTOR"].ToString()),
                                        DatabaseHelpers.SafeConvertBoolean((reader["INDEX_IGNORE_DUP_KEY"])),
                                        DatabaseHelpers.SafeConvertBoolean((reader["INDEX_IS_UNIQUE"])),
                                        reader["INDEX_IS_CLUSTERED"].ToString() == "CLUSTERED",
                                        reader["TABLE_NAME"].ToString(),
                                        reader["SCHEMA_NAME"].ToString(),
                                        reader["FILTER_DEFINITION"].ToString()
                                        ));
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                }
            }
            finally
            {
                logStart.LogEnd();

                // Closes only a connection this call opened, and only when it is not already
                // closed.
                if (closeConnection && Connection.State != ConnectionState.Closed)
                {
                    Connection.Close();
                }
            }

            return indexes;
        }

        /// <summary>
        /// The base query returns no rows, so RetrieveIndexColumnsList yields an empty list unless
        /// a subclass overrides this together with AddIndexColumnsParameters.
        /// </summary>
        protected virtual string RetrieveIndexColumnsSql(string schemaName, string tableName, string indexName)
        {
            return "SELECT 1 WHERE 1=0";
        }

        /// <summary>
        /// Binds the names that the SQL from RetrieveIndexColumnsSql takes as parameters; by default it takes none.
        /// </summary>
        protected virtual void AddIndexColumnsParameters(IDbCommand command, string schemaName, string tableName, string indexName)
        {
        }

        /// <summary>
        /// Unlike RetrieveIndexList, rows are not wrapped in a catch, so a missing column or a
        /// failed conversion ends the call with an exception; finally still closes a connection
        /// this call opened.
        /// </summary>
        public virtual IEnumerable<IndexColumnTypeSpecification> RetrieveIndexColumnsList(
            string schemaName,
            string tableName,
            string indexName,
            int? timeOut)
        {
            CheckConnection();

            List<IndexColumnTypeSpecification> columns = new List<IndexColumnTypeSpecification>();
            bool closeConnection = false;
            LogEvent logStart = null;

            try
            {
                if (Connection.State != ConnectionState.Open)
                {
                    Open();
                    closeConnection = true;
                }

                // Execute the query
                using (IDbCommand command = CreateCommand(RetrieveIndexColumnsSql(schemaName, tableName, indexName), timeOut))
                {
                    // Parameters are bound after the command text is set and before logging and
                    // execution, so both the logged and the executed command carry them.
                    AddIndexColumnsParameters(command, schemaName, tableName, indexName);
                    logStart = LoggingManager.TryDefaultLogStart(command);
                    using (IDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            columns.Add(new IndexColumnTypeSpecification(
                                reader["COLUMN_NAME"].ToString(),
                                DatabaseHelpers.SafeConvertBoolean(reader["COLUMN_IS_INCLUDED"]),
                                DatabaseHelpers.SafeConvertBoolean(reader["COLUMN_IS_ASC"])));
                        }
                    }
                }
            }
            finally
            {
                logStart.LogEnd();

                if (closeConnection && Connection.State != ConnectionState.Closed)
                {
                    Connection.Close();
                }
            }

            return columns;
        }

        /// <summary>
        /// The base query returns no rows, so RetrieveColumnUserTypesList is empty unless a
        /// subclass overrides this.
        /// </summary>
        protected virtual string RetrieveColumnUserDefinedDataTypeSql()
        {
            return "SELECT 1 WHERE 1=0";
        }

        /// <summary>
        /// Uses the same open, log and close pattern and reads COLUMN_NAME, COLUMN_USER_TYPE and
        /// COLUMN_BASE_TYPE. There is no per-row catch, so a row that fails mapping ends the call.
        /// </summary>
        public virtual IEnumerable<ColumnUserTypeSpecification> RetrieveColumnUserTypesList(int? timeOut)
        {
            CheckConnection();

            List<ColumnUserTypeSpecification> columns = new List<ColumnUserTypeSpecification>();
            bool closeConnection = false;
            LogEvent logStart = null;

            try
            {
                if (Connection.State != ConnectionState.Open)
                {
                    Open();
                    closeConnection = true;
                }

                // Execute the query
                using (IDbCommand command = CreateCommand(RetrieveColumnUserDefinedDataTypeSql(), timeOut))
                {
                    logStart = LoggingManager.TryDefaultLogStart(command);
                    using (IDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            columns.Add(new ColumnUserTypeSpecification(
                                reader["COLUMN_NAME"].ToString(),
                                reader["COLUMN_USER_TYPE"].ToString(),
                                reader["COLUMN_BASE_TYPE"].ToString()));
                        }
                    }
                }
            }
            finally
            {
                logStart.LogEnd();

                if (closeConnection && Connection.State != ConnectionState.Closed)
                {
                    Connection.Close();
                }
            }

            return columns;
        }

        /// <summary>
        /// Subclasses override this to return the TABLE_NAME, TABLE_SCHEMA, OPAQUE_METADATA,
        /// CHECK_OPTION, SCHEMA_BOUND and DEFINITION columns that RetrieveViewList reads.
        /// </summary>
        protected virtual string RetrieveViewSql(
             IEnumerable<string> includedSchemas,
            IEnumerable<string> includedTables)
        {
            return "SELECT 1";
        }

        /// <summary>
        /// Rows that lack a column or fail conversion are skipped by the per-row catch, as in
        /// RetrieveIndexList.
        /// </summary>
        public virtual IEnumerable<ViewSpecification> RetrieveViewList(
            IEnumerable<string> includedSchemas,
            IEnumerable<string> includedTables,
            int? timeOut)
        {
            CheckConnection();
            List<ViewSpecification> list = new List<ViewSpecification>();
            bool closeConnection = false;
            LogEvent logStart = null;

            try
            {
                if (Connection.State != ConnectionState.Open)
                {
                    Open();
                    closeConnection = true;
                }

                // Execute the query
                using (IDbCommand command = CreateCommand(RetrieveViewSql(includedSchemas, includedTables), timeOut))
                {
                    logStart = LoggingManager.TryDefaultLogStart(command);
                    using (IDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            //opaque_metadata also tells if it was created WITH CHECK OPTION
                            //CHECK_OPTION works in azure, opaque_metadata doesn't
                            try
                            {
                                list.Add(new ViewSpecification(
                                     reader["TABLE_NAME"].ToString(),
                                     reader["TABLE_SCHEMA"].ToString(),
                                     DatabaseHelpers.SafeConvertBoolean((reader["OPAQUE_METADATA"])),
                                     DatabaseHelpers.SafeConvertBoolean((reader["CHECK_OPTION"])),
                                     DatabaseHelpers.SafeConvertBoolean((reader["SCHEMA_BOUND"])),
                                     reader["DEFINITION"].ToString()));
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                }
            }
            finally
            {
                logStart.LogEnd();

                if (closeConnection && Connection.State != ConnectionState.Closed)
                {
                    Connection.Close();
                }
            }

            return list;
        }

        /// <summary>
        /// Closing first means Open also restarts a connection that is already open, and
        /// ConnectionString is reassigned while the connection is closed.
        /// </summary>
        public virtual void Open()
        {
            CheckConnection();
            Connection.Close();

            Connection.ConnectionString = ConnectionString;
            Connection.Open();
        }

        public virtual IEnumerable<ConstraintSpecification> RetrieveConstraintList(
            IEnumerable<string> includedSchemas,
            IEnumerable<string> includedTables,
            int? timeOut)
        {
            CheckConnection();

            var constraints = new List<ConstraintSpecification>();
            bool closeConnection = false;
            LogEvent logStart = null;

            try
            {
                if (Connection.State != ConnectionState.Open)
                {
                    Open();
                    closeConnection = true;
                }

                // Execute the query
                using (IDbCommand command = CreateCommand(RetrieveConstraintSql(includedSchemas, includedTables), timeOut))
                {
                    logStart = LoggingManager.TryDefaultLogStart(command);
                    using (IDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            try
                            {
                                // Convert.ToInt32 throws InvalidCastException on a DBNull
                                // ORDINAL_POSITION, so such a row is dropped by the catch below
                                // together with any row missing a column.
                                constraints.Add(new ConstraintSpecification(
                                                    reader["CONSTRAINT_SCHEMA"].ToString(),
                                                    reader["CONSTRAINT_NAME"].ToString(),
                                                    reader["CONSTRAINT_TYPE"].ToString(),
                                                    reader["TABLE_SCHEMA"].ToString(),
                                                    reader["TABLE_NAME"].ToString(),
                                                    reader["COLUMN_NAME"].ToString(),
                                                    reader["UNIQUE_CONSTRAINT_NAME"].ToString(),
                                                    reader["UNIQUE_CONSTRAINT_SCHEMA"].ToString(),
                                                    Convert.ToInt32(reader["ORDINAL_POSITION"], CultureInfo.InvariantCulture)));
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                }
            }
            finally
            {
                logStart.LogEnd();

                if (closeConnection && Connection.State != ConnectionState.Closed)
                {
                    Connection.Close();
                }
            }

            return constraints;
        }

        /// <summary>
        /// Returns column name to default text for one table. A null default arrives as DBNull,
        /// whose ToString gives an empty string, so such a column maps to "".
        /// </summary>
        public virtual Dictionary<string, string> GetColumnsDefaultsMappings(string schemaName, string tableName, int? timeOut)
        {
            CheckConnection();

            Dictionary<string, string> defaults = new Dictionary<string, string>();
            bool closeConnection = false;
            LogEvent logStart = null;

            try
            {
                if (Connection.State != ConnectionState.Open)
                {
                    Open();
                    closeConnection = true;
                }

                // Execute the query
                using (IDbCommand command = CreateCommand(PopulateColumnDefaultSql(), timeOut))
                {
                    IDbDataParameter dbParameter = command.CreateParameter();
                    // The name carries no provider prefix, and both parameters are bound on every
                    // call, so the SQL from PopulateColumnDefaultSql must refer to parameters
                    // named schema and table.
                    dbParameter.ParameterName = "schema";
                    dbParameter.DbType = DbType.String;
                    dbParameter.Value = schemaName;
                    command.Parameters.Add(dbParameter);

                    dbParameter = command.CreateParameter();
                    dbParameter.ParameterName = "table";
                    dbParameter.DbType = DbType.String;
                    dbParameter.Value = tableName;
                    command.Parameters.Add(dbParameter);

                    logStart = LoggingManager.TryDefaultLogStart(command);
                    using (IDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            string columnName = reader["COLUMN_NAME"].ToString();
                            // When a column name repeats, the first row wins and later rows are
                            // ignored instead of throwing on a duplicate key.
                            if (!defaults.ContainsKey(columnName))
                            {
                                defaults.Add(columnName, reader["COLUMN_DEFAULT"].ToString());
                            }
                        }
                    }
                }
            }
            finally
            {
                logStart.LogEnd();

                if (closeConnection && Connection.State != ConnectionState.Closed)
                {
                    Connection.Close();
                }
            }

            return defaults;
        }

        public virtual IEnumerable<string> GetSchemaList(
            string schemaFilter,
            int? timeOut)
        {
            CheckConnection();

            List<string> schemas = new List<string>();
            bool closeConnection = false;
            LogEvent logStart = null;

            try
            {
                if (Connection.State != ConnectionState.Open)
                {
                    Open();
                    closeConnection = true;
                }

                using (IDbCommand command = Connection.CreateCommand())
                {
                    command.CommandText = GetSchemaListSql(schemaFilter);

                    if (timeOut.HasValue)
                    {
                        command.CommandTimeout = timeOut.Value;
                    }

                    // The parameter exists only for a non-blank filter; with a null or whitespace
                    // filter the SQL from GetSchemaListSql must not reference it.
                    if (!schemaFilter.IsNullOrWhiteSpace())
                    {
                        IDbDataParameter dbParameter = command.CreateParameter();
                        dbParameter.ParameterName = "schema";
                        dbParameter.DbType = DbType.String;
                        dbParameter.Value = schemaFilter;
                        command.Parameters.Add(dbParameter);
                    }

                    logStart = LoggingManager.TryDefaultLogStart(command);
                    using (IDataReader reader = command.ExecuteReader())
                    {  
                        while (reader.Read())
                        {
                            schemas.Add(reader["TABLE_SCHEMA"].ToString());
                        }
                    }
                }
            }
            finally
            {
                logStart.LogEnd();

                if (closeConnection && Connection.State != ConnectionState.Closed)
                {
                    Connection.Close();
                }
            }

            return schemas;
        }

        /// <summary>
        /// Runs inside GetDatabaseSummary's try before the connection is closed, so an override can
        /// run further queries and change the list in place.
        /// </summary>
        protected virtual void PostProcessDatabaseSummary(
            IList<Tuple<string, string, bool>> tables,
            int? timeOut)
        {
            // Do nothing by default
        }

        /// <summary>
        /// Retrieves a list of all tables from the database
        /// </summary>
        /// <param name="excludeViews">True indicates to exclude views in the results</param>
        /// <param name="timeOut">The query timeout in seconds.  If null, the default timeout is used.</param>
        /// <returns>List of schema, table and view indicator tuples for all tables in the database</returns>
        public virtual IList<Tuple<string, string, bool>> GetDatabaseSummary(
            bool excludeViews,
            int? timeOut)
        {
            CheckConnection();
            var tables = new List<Tuple<string, string, bool>>();
            bool closeConnection = false;
            LogEvent logStart = null;

            try
            {
                if (Connection.State != ConnectionState.Open)
                {
                    Open();
                    closeConnection = true;
                }

                // Execute the query
                using (IDbCommand command = Connection.CreateCommand())
                {
                    if (timeOut.HasValue)
                    {
                        command.CommandTimeout = timeOut.Value;
                    }

                    command.CommandText = GetDatabaseSummarySql(excludeViews);

                    logStart = LoggingManager.TryDefaultLogStart(command);
                    using (IDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // IS_VIEW is read by its runtime type because providers may return it
                            // as a bool or as a number. A bool is used as-is, a number is true
                            // when it converts to a non-zero int, and DBNull or any other type,
                            // such as a string, leaves false.
                            var ordinal = reader.GetOrdinal("IS_VIEW");
                            var isView = false;
                            if (!reader.IsDBNull(ordinal))
                            {
                                var value = reader.GetValue(ordinal);

                                if (value != null)
                                {
                                    if (value is bool)
                                    {
                                        isView = (bool)value;
                                    }
                                    else if (IsNumber(value))
                                    {
                                        // Convert.ToInt32 rounds fractions, so 0.4 gives false and
                                        // 0.6 gives true.
                                        isView = Convert.ToInt32(value) != 0;
                                    }
                                }
                            }

                            // The tuple holds schema, table and the view flag in that order.
                            var tableTuple = new Tuple<string, string, bool>(reader["SCHEMA_NAME"].ToString(),
                                reader["TABLE_NAME"].ToString(), isView);

                            tables.Add(tableTuple);
                        }
                    }
                }

                PostProcessDatabaseSummary(tables, timeOut);
            }
            finally
            {
                logStart.LogEnd();

                if (closeConnection && Connection.State != ConnectionState.Closed)
                {
                    Connection.Close();
                }
            }

            return tables;
        }

        /// <summary>
        /// True only for boxed built-in numeric types; bool, char, string and null all return
        /// false.
        /// </summary>
        public static bool IsNumber(object value)
        {
            return value is sbyte
                    || value is byte
                    || value is short
                    || value is ushort
                    || value is int
                    || value is uint
                    || value is long
                    || value is ulong
                    || value is float
                    || value is double
                    || value is decimal;
        }

        /// <summary>
        /// Builds schema to table to column to default text from one query over all included
        /// objects. Keys use the dictionary's default ordinal, case-sensitive comparison, so "dbo"
        /// and "DBO" become separate entries. Within a table the first default seen for a column
        /// wins.
        /// </summary>
        public virtual Dictionary<string, Dictionary<string, Dictionary<string, string>>> GetAllColumnsDefaultsMappings(IEnumerable<string> includedSchemas, IEnumerable<string> includedTables, int? timeOut)
        {
            CheckConnection();

            var defaults = new Dictionary<string, Dictionary<string, Dictionary<string, string>>>();
            bool closeConnection = false;
            LogEvent logStart = null;

            try
            {
                if (Connection.State != ConnectionState.Open)
                {
                    Open();
                    closeConnection = true;
                }

                // Execute the query
                using (IDbCommand command = CreateCommand(PopulateAllColumnsDefaultSql(includedSchemas, includedTables), timeOut))
                {
                    logStart = LoggingManager.TryDefaultLogStart(command);
                    using (IDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var schemaName = reader["SCHEMA_NAME"].ToString();
                            var tableName = reader["TABLE_NAME"].ToString();

                            // Inner dictionaries are created the first time a schema or table
                            // appears, so rows need no particular order here.
                            if (!defaults.ContainsKey(schemaName))
                            {
                                defaults.Add(schemaName, new Dictionary<string, Dictionary<string, string>>());
                            }

                            var value = defaults[schemaName];

                            if (!value.ContainsKey(tableName))
                            {
                                value.Add(tableName, new Dictionary<string, string>());
                            }

                            var entry = value[tableName];
                            var columnName = reader["COLUMN_NAME"].ToString();

                            if (!entry.ContainsKey(columnName))
                            {
                                entry.Add(columnName, reader["COLUMN_DEFAULT"].ToString());
                            }
                        }
                    }
                }
            }
            finally
            {
                logStart.LogEnd();

                if (closeConnection && Connection.State != ConnectionState.Closed)
                {
                    Connection.Close();
                }
            }

            return defaults;
        }

        /// <summary>
        /// Queries the database to get a listing of all databases, schemas, tables, and columns matching the specified filters.
        /// </summary>
        /// <param name="includedSchemas">List of schemas to include in the results. If initialized and no results are specified, all tables are queried.</param>
        /// <param name="includedTables">List of tables to include in the results. If initialized and no results are specified, all tables are queried.</param>
        /// <param name="excludeViews">True indicates to exclude views in the results</param>
        /// <param name="timeOut">The query timeout in seconds.  If null, the default timeout is used.</param>
        /// <returns>DatabaseSpecification containing all tables and columns requested.</returns>
        public virtual DatabaseSpecification GetTableColumns(
            IEnumerable<string> includedSchemas,
            IEnumerable<string> includedTables,
            bool excludeViews,
            int? timeOut)
        {
            // The command text comes from GetAllTableColumnsSql inside the try, so when the base
            // throws NotSupportedException the finally still closes a connection this call opened.
            CheckConnection();
            bool closeConnection = false;
            DatabaseSpecification database = new DatabaseSpecification();
            LogEvent logStart = null;

            try
            {
                if (Connection.State != ConnectionState.Open)
                {
                    Open();
                    closeConnection = true;
                }

                // Execute the query
                using (IDbCommand command = Connection.CreateCommand())
                {
                    if (timeOut.HasValue)
                    {
                        command.CommandTimeout = timeOut.Value;
                    }

                    command.CommandText = GetAllTableColumnsSql(
                        includedSchemas,
                        includedTables,
                         excludeViews); // Queries the entire database to get table and column information
                    
                    logStart = LoggingManager.TryDefaultLogStart(command);
                    
                    using (IDataReader reader = command.ExecuteReader())
                    {
                        // These track the current schema and table across rows. A new
                        // specification starts only when the trimmed name differs from the
                        // previous row's, so rows must arrive grouped by schema and then table; a
                        // schema or table that reappears after another one is added a second time.
                        SchemaSpecification schemaSpecification = null;
                        TableSpecification tableSpecification = null;
                        
                        while (reader.Read())
                        {
                            string localSchemaName = reader["SCHEMA_NAME"].ToString().Trim();
                            
                            string localTableName = reader["TABLE_NAME"].ToString().Trim();

                            if (schemaSpecification == null || schemaSpecification.Name != localSchemaName)
                            {
                                schemaSpecification = new SchemaSpecification { Name = localSchemaName };
                                database.Schemas.Add(schemaSpecification);

                                // Reset the table
                                tableSpecification = null;
                            }

                            // GetOrdinal throws when a name is missing, so the query must return
                            // DATA_COMPRESSION and every column looked up below.
                            var dataCompressionIndex = reader.GetOrdinal("DATA_COMPRESSION");

                            if (tableSpecification == null || tableSpecification.Name != localTableName)
                            {
                                tableSpecification = new TableSpecification { Name = localTableName };
                                // Compression is taken from the first row of each table. Null maps
                                // to None, and a number is cast straight to TableCompressionType,
                                // so the query's codes must match that enum's values.
                                tableSpecification.CompressionLevel = reader.IsDBNull(dataCompressionIndex)
                                    ? TableCompressionType.None
                                    : (TableCompressionType)Convert.ToInt32(reader.GetValue(dataCompressionIndex));

                                schemaSpecification.Tables.Add(tableSpecification);
                            }
                            
                            var columnIdIndex = reader.GetOrdinal("COLUMN_ID");
                            var columnNameIndex = reader.GetOrdinal("COLUMN_NAME");
                            var dataTypeIdIndex = reader.GetOrdinal("DATA_TYPE_ID");
                            var dataTypeIndex = reader.GetOrdinal("DATA_TYPE");
                            var dataLengthIndex = reader.GetOrdinal("DATA_LENGTH");
                            var dataPrecisionIndex = reader.GetOrdinal("DATA_PRECISION");
                            var dataScaleIndex = reader.GetOrdinal("DATA_SCALE");
                            var nullableIndex = reader.GetOrdinal("NULLABLE");
                            var defaultIndex = reader.GetOrdinal("COLUMN_DEFAULT");
                            var isAutoIncrementIndex = reader.GetOrdinal("IsAutoIncrement");

                            // Null handling: a missing column id gives ordinal 0, a missing length
                            // gives 0, and missing precision or scale give -1.
                            int ordinal = reader.IsDBNull(columnIdIndex)
                                ? 0
                                : Convert.ToInt32(reader.GetValue(columnIdIndex));

                            string columnName = reader.IsDBNull(columnNameIndex)
                                ? null
                                : reader.GetValue(columnNameIndex).ToString().Trim();

                            // DATA_TYPE_ID is parsed from its text, so any type of value works; a
                            // value that does not parse as an int, such as "abc", leaves -1.
                            var rawDataTypeId = -1;
                            if (!reader.IsDBNull(dataTypeIdIndex))
                            {
                                int typeId;
                                if (int.TryParse(reader.GetValue(dataTypeIdIndex).ToString(), out typeId))
                                {
                                    rawDataTypeId = typeId;
                                }
                            }

                            string rawDataType = reader.IsDBNull(dataTypeIndex)
                                ? null
                                : reader.GetValue(dataTypeIndex).ToString();

                            int length = reader.IsDBNull(dataLengthIndex)
                                ? 0
                                : Convert.ToInt32(reader.GetValue(dataLengthIndex));

                            int precision = reader.IsDBNull(dataPrecisionIndex)
                                ? -1
                                : Convert.ToInt32(reader.GetValue(dataPrecisionIndex));

                            int scale = reader.IsDBNull(dataScaleIndex)
                                ? -1
                                : Convert.ToInt32(reader.GetValue(dataScaleIndex));

                            // A null NULLABLE is read as nullable.
                            bool nullable = reader.IsDBNull(nullableIndex) ||
                                            Convert.ToBoolean(reader.GetValue(nullableIndex));

                            string defaultValue = reader.IsDBNull(defaultIndex)
                                ? null
                                : reader.GetValue(defaultIndex).ToString();

                            bool IsAutoIncrement = reader.IsDBNull(isAutoIncrementIndex) ||
                                                    Convert.ToBoolean(reader.GetValue(isAutoIncrementIndex));

                            // The column is built with no .NET type. SizeInBytes repeats
                            // DATA_LENGTH, RawDataType keeps the type name as text, and
                            // RawDataTypeId keeps the parsed id.
                            var columnSpecification = new ColumnTypeSpecification(this, columnName, ordinal, null, rawDataTypeId, false,
                                length, precision, scale, nullable, false, false, false, false, false, IsAutoIncrement, String.Empty, defaultValue);
                            columnSpecification.SizeInBytes = reader.IsDBNull(dataLengthIndex) ? 0 : Convert.ToInt32(reader.GetValue(dataLengthIndex));
                            columnSpecification.RawDataType = rawDataType;
                            columnSpecification.RawDataTypeId = rawDataTypeId;

                            tableSpecification.Columns.Add(columnSpecification);
                        }
                    }
                }

                // The hooks run after all rows are read and the reader is disposed, but before
                // finally closes the connection. The order is the database once, then each schema,
                // that schema's tables, and each table's columns, so overrides can query further
                // and edit the specifications.
                PostProcessDatabase(includedSchemas, includedTables, database, timeOut);

                foreach (var schema in database.Schemas)
                {
                    PostProcessSchema(schema, timeOut);

                    foreach (var table in schema.Tables)
                    {
                        PostProcessTable(schema, table, timeOut);

                        foreach (var columnTypeSpecification in table.Columns)
                        {
                            PostProcessColumn(schema, table, columnTypeSpecification, timeOut);
                        }
                    }
                }
            }
            finally
            {
                logStart.LogEnd();

                if (closeConnection && Connection.State != ConnectionState.Closed)
                {
                    Connection.Close();
                }
            }

            return database;
        }

        protected virtual void PostProcessDatabase(
            IEnumerable<string> includedSchemas,
            IEnumerable<string> includedTables,
            DatabaseSpecification databaseSpecification,
            int? timeOut)
        {
             // Do nothing by default
        }

        protected virtual void PostProcessSchema(
            SchemaSpecification schemaSpecification,
            int? timeOut
            )
        {
            // Do nothing by default
        }

        protected virtual void PostProcessTable(
            SchemaSpecification schema,
            TableSpecification table,
            int? timeOut)
        {
            // Do nothing by default
        }

        protected virtual void PostProcessColumn(
            SchemaSpecification schema,
            TableSpecification table,
            IColumnTypeSpecification columnTypeSpecification,
            int? timeOut)
        {
            // Do nothing by default
        }

        /// <summary>
        /// Queries the database to get a listing of all tables.
        /// </summary>
        /// <param name="schemaName">The schema name of the table or null.</param>
        /// <param name="tableFilter">A SQL LIKE filter for table names.</param>
        /// <param name="excludeViews">True indicates to exclude views in the results</param>
        /// <param name="timeOut">The query timeout in seconds.  If null, the default timeout is used.</param>
        /// <returns>The names of the tables matching the filters.</returns>
        public virtual IEnumerable<string> GetTableList(
            string schemaName,
            string tableFilter,
            bool excludeViews,
            int? timeOut)
        {
            CheckConnection();
            List<string> tables = new List<string>();
            bool closeConnection = false;
            LogEvent logStart = null;

            try
            {
                if (Connection.State != ConnectionState.Open)
                {
                    Open();
                    closeConnection = true;
                }

                using (IDbCommand command = Connection.CreateCommand())
                {
                    if (timeOut.HasValue)
                    {
                        command.CommandTimeout = timeOut.Value;
                    }

                    command.CommandText = GetTableListSql(
                         schemaName,
                         tableFilter,
                         excludeViews);

                    // The schema parameter is bound on every call, even when schemaName is null,
                    // so the SQL from GetTableListSql must always refer to it.
                    IDbDataParameter dbParameter = command.CreateParameter();
                    dbParameter.ParameterName = "schema";
                    dbParameter.DbType = DbType.String;
                    dbParameter.Value = schemaName;
                    command.Parameters.Add(dbParameter);

                    // The table parameter exists only for a non-blank filter, as in GetSchemaList.
                    if (!tableFilter.IsNullOrWhiteSpace())
                    {
                        dbParameter = command.CreateParameter();
                        dbParameter.ParameterName = "table";
                        dbParameter.DbType = DbType.String;
                        dbParameter.Value = tableFilter;
                        command.Parameters.Add(dbParameter);
                    }

                    logStart = LoggingManager.TryDefaultLogStart(command);
                    using (IDataReader reader = command.ExecuteReader())
                    {   
                        while (reader.Read())
                        {
                            tables.Add(reader["TABLE_NAME"].ToString());
                        }
                    }
                }
            }
            finally
            {
                logStart.LogEnd();

                if (closeConnection && Connection.State != ConnectionState.Closed)
                {
                    Connection.Close();
                }
            }

            return tables;
        }

        /// <summary>
        /// Records the target in SchemaName and TableName, then formats SelectSql with the names
        /// inserted as given; schema Sales and table Orders with the base SelectSql give SELECT *
        /// FROM "Sales"."Orders".
        /// </summary>
        public virtual IList<IColumnTypeSpecification> GetSchema(string schemaName, string tableName, int? timeOut)
        {
            SchemaName = schemaName;
            TableName = tableName;
            return GetSchema(string.Format(CultureInfo.InvariantCulture, this.SelectSql, schemaName, tableName), timeOut);
        }

        /// <summary>
        /// Describes the result columns of any query text. The connection is opened only if needed
        /// and closed afterwards only if this call opened it.
        /// </summary>
        public virtual IList<IColumnTypeSpecification> GetSchema(string query, int? timeOut)
        {
            bool closeConnection = false;

            try
            {
                if (Connection.State != ConnectionState.Open)
                {
                    Open();
                    closeConnection = true;
                }

                using (IDbCommand _adoCommand = CreateCommand(query, timeOut))
                {
                    // Returning from inside the using and try still disposes the command first and
                    // then runs the finally.
                    return GetSchema(_adoCommand);
                }
            }
            finally
            {
                if (closeConnection && Connection.State != ConnectionState.Closed)
                {
                    Connection.Close();
                }
            }
        }

        /// <summary>
        /// Passes the command's own timeout on to ParseCommandSchemaTable, then normalizes every
        /// column through CleanUpLengthPrecisionScale, which subclasses may override.
        /// </summary>
        public virtual IList<IColumnTypeSpecification> GetSchema(IDbCommand command)
        {
            IList<IColumnTypeSpecification> columns = ParseCommandSchemaTable(GetSchemaTable(command), command.CommandTimeout);

            foreach (IColumnTypeSpecification column in columns)
            {
                CleanUpLengthPrecisionScale(column);
            }

            return columns;
        }

        /// <summary>
        /// Passes copies of the column's length, precision and scale by ref and writes back
        /// whatever the mapping changes, such as length 8 for a timestamp custom type. Unless raw
        /// modifiers are kept, the values are then normalized for the SSIS type. The SQL client
        /// flag is true only for the two SQL Server provider classes and affects only how
        /// DbType.Time maps.
        /// </summary>
        public virtual SsisDataType ConvertToSsisDataType(IColumnTypeSpecification column, bool useRawDataTypeModifiers)
        {
            int length = column.Length;
            int precision = column.Precision;
            int scale = column.Scale;

            SsisDataType ssisType = ProviderAgnosticConvertToSsisDataType(column.DataType, ref length, ref precision, ref scale, column.IsLong,
                this is SqlServerProvider || this is SqlServerAdoNetProvider, column.CustomType);

            column.Length = length;
            column.Precision = precision;
            column.Scale = scale;
            
            if (!useRawDataTypeModifiers)
            {
                ProviderAgnosticCleanUpSsisPrecisionScaleLength(ssisType, column);
            }

            return ssisType;
        }

        public static SsisDataType ProviderAgnosticConvertToSsisDataType(DbType typeCode, ref int length, ref int precision, ref int scale, bool isLong, bool isSqlClient, string customType)
        {
            // For these four names the trimmed, lower-cased custom type wins over typeCode; "
            // Money " maps to DT_CY even when typeCode is Decimal. Any other custom name falls
            // through to the switch.
            if (customType != null)
            {
                String check = customType.Trim().ToLowerInvariant();

                if (check == "smallmoney" || check == "money")
                {
                    return SsisDataType.DT_CY;
                }
                else if (check == "smalldatetime")
                {
                    return SsisDataType.DT_DBTIMESTAMP;
                }
                else if (check == "timestamp")
                {
                    length = 8;
                    return SsisDataType.DT_BYTES;
                }
                else if (check == "variant")
                {
                    length = 255;
                    return SsisDataType.DT_WSTR;
                }
            }

            switch (typeCode)
            {
                case DbType.AnsiString:
                    // Length must be 1 through 8000 and the column not flagged long; 8001, 0, or
                    // the -1 that CleanUpLengthPrecisionScale writes for oversized values all give
                    // DT_TEXT.
                    if (!isLong && length > 0 && length <= 8000)
                    {
                        return SsisDataType.DT_STR;
                    }
                    return SsisDataType.DT_TEXT;
                case DbType.Binary:
                    // Same 1 through 8000 rule as for ANSI strings; anything else gives DT_IMAGE.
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
                    // Here the custom type is compared without trimming and ignoring case, so
                    // "TEXT" gives DT_TEXT while any other name, or null, gives DT_NTEXT.
                    if (string.Equals(customType, "text", StringComparison.OrdinalIgnoreCase))
                    {
                        return SsisDataType.DT_TEXT;
                    }
                    else
                    {
                        return SsisDataType.DT_NTEXT;
                    }
                case DbType.SByte:
                    return SsisDataType.DT_I1;
                case DbType.Single:
                    return SsisDataType.DT_R4;
                case DbType.String:
                    // The Unicode limit is 4000, so a length of 4001 gives DT_NTEXT.
                    if (!isLong && length > 0 && length <= 4000)
                    {
                        return SsisDataType.DT_WSTR;
                    }
                    return SsisDataType.DT_NTEXT;
                case DbType.Time:
                    // SQL client providers get DT_DBTIME2; every other provider gets DT_DBTIME.
                    if (!isSqlClient)
                    {
                        return SsisDataType.DT_DBTIME;
                    }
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
                    // Reached only by a value outside the cases above, such as an integer cast to
                    // DbType that names no member.
                    throw new ArgumentOutOfRangeException("typeCode");
            }
        }

        /// <summary>
        /// Normalizes length, precision and scale to the values each SSIS type uses, with 0 meaning
        /// the value does not apply. This differs from CleanUpLengthPrecisionScale, which uses -1
        /// for the same purpose.
        /// </summary>
        public static void ProviderAgnosticCleanUpSsisPrecisionScaleLength(SsisDataType dtsType, IColumnTypeSpecification column)
        {
            switch (dtsType)
            {
                case SsisDataType.DT_DBTIME2:
                case SsisDataType.DT_DBTIMESTAMPOFFSET:
                case SsisDataType.DT_DBTIMESTAMP2:
                    // A scale outside 0 through 7, including -1 for unknown, becomes 7.
                    if (column.Scale < 0 || column.Scale > 7)
                    {
                        column.Scale = 7;
                    }

                    column.Length = 0;
                    column.Precision = 0;
                    break;
                case SsisDataType.DT_IMAGE:
                case SsisDataType.DT_TEXT:
                case SsisDataType.DT_NTEXT:
                    column.Length = 0;
                    column.Precision = 0;
                    column.Scale = 0;
                    break;
                case SsisDataType.DT_DECIMAL:
                    column.Length = 0;
                    column.Precision = 0;
                    break;
                case SsisDataType.DT_NUMERIC:
                    column.Length = 0;
                    // Precision is corrected only when precision or scale is set; an out-of-range
                    // precision, such as 0 with scale 2 or 50 with scale 4, becomes 38.
                    if (column.Precision != 0 || column.Scale != 0)
                    {
                        if (column.Precision < 1 || column.Precision > 38)
                        {
                            column.Precision = 38;
                        }
                    }

                    // An out-of-range scale is derived from precision. Precision 10 with scale -1
                    // gives scale 10 and precision 20; precision 30 gives scale 8 and precision
                    // 38; precision 36 gives scale 2, raised to the floor of 4, with precision 38.
                    // Precision 38 leaves the scale unchanged.
                    if (column.Scale < 0 || column.Scale > 37)
                    {
                        if (column.Precision <= 19)
                        {
                            column.Scale = column.Precision;
                            column.Precision = column.Scale*2;
                        }
                        else if (column.Precision != 38)
                        {
                            column.Scale = 38 - column.Precision;

                            if (column.Scale < 4)
                            {
                                column.Scale = 4;
                            }
                            column.Precision = 38;
                        }
                    }
                    break;
                case SsisDataType.DT_BYTES:
                case SsisDataType.DT_STR:
                case SsisDataType.DT_WSTR:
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
        /// Normalizes the schema-table values that GetSchema reads, using -1 for maximum length or
        /// not applicable. For example, an AnsiString of length 9000 gets length -1, and a String
        /// of length 4000 keeps it while 5000 gets -1.
        /// </summary>
        protected virtual void CleanUpLengthPrecisionScale(IColumnTypeSpecification column)
        {
            // Adjust length/precision/scale based on type
            switch (column.DataType)
            {
                case DbType.AnsiString:
                case DbType.Binary:
                case DbType.AnsiStringFixedLength:
                    if (column.Length > 8000)
                    {
                        column.Length = -1;
                    }

                    column.Precision = -1;
                    column.Scale = -1;
                    break;
                case DbType.String:
                case DbType.StringFixedLength:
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
                    // A scale outside 0 through 7, including the -1 that ParseCommandSchemaTable
                    // writes for a null NumericScale, becomes 7.
                    if (column.Scale < 0 || column.Scale > 7)
                    {
                        column.Scale = 7;
                    }

                    column.Length = 0;
                    column.Precision = -1;
                    break;
                case DbType.Decimal:
                // Decimal and VarNumeric keep the precision and scale the provider reported and
                // drop only the length.
                case DbType.VarNumeric:
                    column.Length = 0;
                    break;
                // Floating-point types keep their reported precision but drop length and scale.
                case DbType.Double:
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
        /// Creates a command.
        /// </summary>
        /// <param name="query">The text for the query.</param>
        /// <param name="timeOut">The query timeout in seconds.  If null, the default timeout is used.</param>
        /// <returns></returns>
        public virtual IDbCommand CreateCommand(string query, int? timeOut)
        {
            // The caller owns the returned command and must dispose it. Without timeOut the
            // command keeps the provider's default timeout.
            CheckConnection();
            IDbCommand command = Connection.CreateCommand();

            if (timeOut.HasValue)
            {
                command.CommandTimeout = timeOut.Value;
            }

            command.CommandText = query;
            return command;
        }

        protected void CheckConnection()
        {
            if (Connection == null)
            {
                // The message comes from the project's resources and is formatted with the
                // provider name given to the constructor.
                throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, Ixvatro.Biml.Extensions.Properties.Resources.SchemaProvider_CouldNotGetConnection, _adoNetProvider));
            }
        }

        protected virtual void InitializeConnection(string adoNetProvider, string invariantName)
        {
            // Resolves a factory by adoNetProvider first and by invariantName second; when a
            // factory is found, its CreateConnection result replaces Connection.
            ProviderFactory = DatabaseHelpers.GetDbProviderFactory(adoNetProvider) ?? DatabaseHelpers.GetDbProviderFactory(invariantName);
            if (ProviderFactory != null)
            {
                Connection = ProviderFactory.CreateConnection();
            }

            // Without a connection from a factory, a direct lookup by the same two names follows,
            // in the same order. When every step yields null, Connection stays null and the next
            // query fails in CheckConnection.
            if (Connection == null)
            {
                Connection = DatabaseHelpers.GetDbConnection(adoNetProvider) ?? DatabaseHelpers.GetDbConnection(invariantName);
            }
        }

        protected virtual IList<IColumnTypeSpecification> ParseCommandSchemaTable(DataTable schemaTable, int? timeOut)
        {
            List<IColumnTypeSpecification> columns = new List<IColumnTypeSpecification>();
            // Null handling per schema-table row: ColumnSize, NumericPrecision, NumericScale and
            // ProviderType give -1, a null AllowDBNull gives nullable, and null flags give false.
            // ColumnName and ColumnOrdinal are cast directly, so they must be present as a string
            // and an int.
            columns.AddRange(schemaTable.Rows.Cast<DataRow>().Select(row => new ColumnTypeSpecification(this,
                (string)row["ColumnName"], (int)row["ColumnOrdinal"],
                row.IsNull("DataType") ? null : (Type)row["DataType"],
                row.IsNull("ProviderType") ? -1 : DatabaseHelpers.SafeConvertInt32(row["ProviderType"]),
                !row.IsNull("IsLong") && DatabaseHelpers.SafeConvertBoolean(row["IsLong"]),
                row.IsNull("ColumnSize") ? -1 : DatabaseHelpers.SafeConvertInt32(row["ColumnSize"]),
                row.IsNull("NumericPrecision") ? -1 : DatabaseHelpers.SafeConvertInt32(row["NumericPrecision"]),
                row.IsNull("NumericScale") ? -1 : DatabaseHelpers.SafeConvertInt32(row["NumericScale"]),
                row.IsNull("AllowDBNull") || DatabaseHelpers.SafeConvertBoolean(row["AllowDBNull"]),
                !row.IsNull("IsRowVersion") && DatabaseHelpers.SafeConvertBoolean(row["IsRowVersion"]),
                !row.IsNull("IsUnique") && DatabaseHelpers.SafeConvertBoolean(row["IsUnique"]),
                !row.IsNull("IsKey") && DatabaseHelpers.SafeConvertBoolean(row["IsKey"]),
                !row.IsNull("IsReadOnly") && DatabaseHelpers.SafeConvertBoolean(row["IsReadOnly"]), false,
                !row.IsNull("IsAutoIncrement") && DatabaseHelpers.SafeConvertBoolean(row["IsAutoIncrement"]),
                // Not quite right, but we don't have a base table so we stick in an empty table name
                String.Empty, null)
            ).Cast<IColumnTypeSpecification>()
            );

            return columns;
        }

        /// <summary>
        /// Gets the schema information for the specified query.
        /// </summary>
        /// <param name="command">The command to retrieve an IDataReader from a provider adapter.</param>
        /// <returns></returns>
        protected DataTable GetSchemaTable(IDbCommand command)
        {
            // Defaults to setting the actual schema
            DataTable schemaTable = null;
            LogEvent logStart = null;

            try
            {
                // The log entry records the SchemaOnly behavior because no rows are read here.
                logStart = LoggingManager.TryDefaultLogStart(command, CommandBehavior.SchemaOnly);

                // SQL Server 2012 introduced a stored procedure to get the schema instead, which also handles result-sets without FROM statements
                if (DoesConnectionSupportSqlServerSchemaStoredProc())
                {
                    // see http://msdn.microsoft.com/en-us/library/ff878119.aspx
                    // specifies query parameters and doesn't fire SET FMTONLY ON (that would cause all is_hidden columns to be 0)
                    // also works when there are multiple result sets, but we don't care about the others
                    command.CommandText = "sp_describe_first_result_set N'" + command.CommandText.Replace("'", "''") + "'";

                    using (IDataReader result = command.ExecuteReader())
                    {
                        schemaTable = result.GetSchemaTable();
                    }
                }
                else
                {
                    // SchemaOnly asks the provider for column metadata only, and the schema table
                    // is copied out before the reader is disposed.
                    using (IDataReader result = command.ExecuteReader(CommandBehavior.SchemaOnly))
                    {
                        schemaTable = result.GetSchemaTable();
                    }
                }
            }
            finally
            {
                logStart.LogEnd();
            }

            return schemaTable;
        }

        private bool DoesConnectionSupportSqlServerSchemaStoredProc()
        {
            return false;
        }

        /// <summary>
        /// Ends the providers connection to the database.
        /// </summary>
        public void Close()
        {
            // Works on Connection directly without CheckConnection, so it needs a connection
            // object to exist; after Dispose, Connection is null.
            Connection.Close();
        }

        /// <summary>
        /// This method gets the DbType from the columnSchemaDetails this method is overrided in providers that do not have 
        /// 2 to 1 mapping between Nets generic DBtype and the actual database type type
        /// </summary>
        /// <param name="columnTypeSpecification"></param>
        /// <returns></returns>
        public virtual DbType? GetColumnDbType(IColumnTypeSpecification columnTypeSpecification)
        {
            // The base maps from the column's .NET type alone; subclasses override this where that
            // type does not identify the database type.
            return DataTypeConversion.ToDbType(columnTypeSpecification.DotNetType);
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            // Follows the standard dispose pattern: managed cleanup happens here and finalization
            // is suppressed.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Disposing the connection and nulling it makes a second Dispose do nothing, and
                // later queries fail in CheckConnection rather than touching a disposed object.
                if (Connection != null)
                {
                    Connection.Dispose();
                    Connection = null;
                }
            }
        }

        #endregion
    }
}
