/*
 * Reads SQL Server column metadata for SSIS type mapping over a SqlClient connection built from an
 * OLE DB connection string, and supplies the metadata query text its base provider runs. The
 * constructor rewrites the connection string and opens the connection under the SqlClient
 * invariant name. GetSchema sends the schema table from GetSchemaTable to ParseCommandSchemaTable,
 * which builds one ColumnTypeSpecification per row. For each column it runs a computed-column
 * query and looks up a user-defined type name from a list fetched once per parse, then GetSchema
 * normalizes length, precision and scale in place. Query builders either embed schema and table
 * names as quoted literals escaped by EscapeSqlLiteral or leave @schema and @table placeholders
 * for the caller to bind.
 */
namespace Ixvatro.Utility.Database.Providers
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Common;
    using System.Data.OleDb;
    using System.Globalization;
    using System.Linq;
    using System.Text;
    using Ixvatro.Utility.Database.Providers;
    using Ixvatro.Utility.Database.Specification;
    using Ixvatro.Utility.DataType;
    using Ixvatro.Utility.Extensions;
    using Ixvatro.Utility.Logging;
    using SsisDataType = Ixvatro.Utility.DataType.SsisDataType;

    [DbProviderAttribute("System.Data.OleDb.OleDbConnection", "SQLNCLI", ProviderType.OleDb)]
    [DbProviderAttribute("SQL")]
    public class SqlServerOleDbNcliProvider : SqlServerProvider
    {
        /// <summary>
        /// The constructor passes this name as both InitializeConnection arguments, so the
        /// adoNetProvider argument only reaches the base constructor.
        /// </summary>
        private const string InvariantName = "System.Data.SqlClient";

        public SqlServerOleDbNcliProvider(string connectionString, string adoNetProvider, ConsumerType dataTypeTarget)
            : base(connectionString, adoNetProvider, dataTypeTarget)
        {
            // Converts the OLE DB connection string to a SqlClient one. When the translation
            // returns null, the original string is used as is. The base builder reads the same
            // keys as the OLE DB one, which Mono does not implement.
            var newConnectionString = ConnectionTranslators.TranslateOleDbConnectionToSqlConnection(new DbConnectionStringBuilder { ConnectionString = connectionString });

            // A null result means the string could not be translated, so the OLE DB string is kept
            // unchanged.
            if (newConnectionString != null)
            {
                connectionString = newConnectionString.ConnectionString;
            }

            this.ConnectionString = connectionString;
            // The connection string is set first, then the connection is initialized.
            this.InitializeConnection(InvariantName, InvariantName);
        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a '...' literal: O'Brien becomes
        /// O''Brien. Null stays null, and string.Format renders null as nothing, so a null name
        /// yields ''.
        /// </summary>
        private static string EscapeSqlLiteral(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Returns one row per column of the table or view named by SchemaName and TableName, with
        /// both halves joined by UNION ALL. Each row has the declared type name and a base type
        /// name. For a user-defined type, the LEFT JOIN finds built-in types with the same
        /// system_type_id but a different user_type_id. COALESCE falls back to the declared name
        /// for built-in types. sysname is a built-in type that shares its system_type_id with
        /// nvarchar, so an alias of nvarchar also joins to sysname. The WHERE drops those rows, and
        /// it also drops columns declared as sysname itself.
        /// </summary>
        protected override string RetrieveColumnUserDefinedDataTypeSql()
        {
            return @"SELECT "
                 + "    ASSET_TYPE = 'table', "
                 + "    COLUMN_NAME = c.name, "
                 + "    COLUMN_USER_TYPE = t.name, "
                 + "    COLUMN_BASE_TYPE = COALESCE(bt.name, t.name) "
                 + "FROM sys.columns c "
                 + "INNER JOIN sys.types t "
                 + "    ON c.system_type_id = t.system_type_id "
                 + "    AND c.user_type_id = t.user_type_id "
                 + "LEFT OUTER JOIN sys.types bt "
                 + "    ON t.is_user_defined = 1 "
                 + "    AND bt.is_user_defined = 0 "
                 + "    AND t.system_type_id = bt.system_type_id "
                 + "    AND t.user_type_id <> bt.user_type_id "
                 + "INNER JOIN sys.tables tb ON c.object_id = tb.object_id "
                 + "INNER JOIN sys.schemas s ON s.schema_id = tb.schema_id "
                 + string.Format(CultureInfo.InvariantCulture, "WHERE COALESCE(bt.name, t.name) != '{0}'", "sysname")
                 + string.Format(CultureInfo.InvariantCulture, " AND s.name = '{0}'", EscapeSqlLiteral(this.SchemaName))
                 + string.Format(CultureInfo.InvariantCulture, " AND tb.name = '{0}'", EscapeSqlLiteral(this.TableName))
                 + " UNION ALL "
                 + "SELECT "
                 + "    ASSET_TYPE = 'view', "
                 + "    COLUMN_NAME = c.name, "
                 + "    COLUMN_USER_TYPE = t.name, "
                 + "    COLUMN_BASE_TYPE = COALESCE(bt.name, t.name) "
                 + "FROM sys.columns c "
                 + "INNER JOIN sys.types t "
                 + "    ON c.system_type_id = t.system_type_id "
                 + "    AND c.user_type_id = t.user_type_id "
                 + "LEFT OUTER JOIN sys.types bt "
                 + "    ON t.is_user_defined = 1 "
                 + "    AND bt.is_user_defined = 0 "
                 + "    AND t.system_type_id = bt.system_type_id "
                 + "    AND t.user_type_id <> bt.user_type_id "
                 + "INNER JOIN sys.views v ON c.object_id = v.object_id "
                 + "INNER JOIN sys.schemas s ON s.schema_id = v.schema_id "
                 + string.Format(CultureInfo.InvariantCulture, "WHERE COALESCE(bt.name, t.name) != '{0}'", "sysname")
                 + string.Format(CultureInfo.InvariantCulture, " AND s.name = '{0}'", EscapeSqlLiteral(this.SchemaName))
                 + string.Format(CultureInfo.InvariantCulture, " AND v.name = '{0}'", EscapeSqlLiteral(this.TableName));
        }

        protected override string PopulateColumnDefaultSql()
        {
            return @"SELECT "
                 + "    t.COLUMN_DEFAULT, t.TABLE_SCHEMA, t.TABLE_NAME, t.COLUMN_NAME "
                 + "FROM INFORMATION_SCHEMA.COLUMNS t "
                 + string.Format(CultureInfo.InvariantCulture, "WHERE t.TABLE_SCHEMA = {0}", "@schema")
                 + string.Format(CultureInfo.InvariantCulture, " AND t.TABLE_NAME = {0}", "@table");
        }

        /// <summary>
        /// Builds a two-part name for OBJECT_ID from the escaped schema and table names. The query
        /// returns no row when the column is not computed.
        /// </summary>
        private static string GetColumnComputedTextSql(string schemaName, string tableName, string columnName)
        {
            return @"SELECT COMPUTED_TEXT = cc.definition "
                 + "    FROM sys.computed_columns cc "
                 + string.Format(CultureInfo.InvariantCulture, "WHERE object_id = OBJECT_ID('{0}.{1}')", EscapeSqlLiteral(schemaName), EscapeSqlLiteral(tableName))
                 + string.Format(CultureInfo.InvariantCulture, " AND name = '{0}'", EscapeSqlLiteral(columnName));
        }

        /// <summary>
        /// Returns the computed column's definition, or null when the query finds no row.
        /// ParseCommandSchemaTable calls this once for each column, so each column costs one extra
        /// query. The log event starts after the command is created and is ended in the finally
        /// block, whether the reader succeeds or throws.
        /// </summary>
        protected string GetComputedText(string schemaName, string tableName, string columnName, int? timeOut)
        {
            string computedText = null;
            LogEvent metaTableRowsLogging = null;

            try
            {
                this.CheckConnection();
                string query = GetColumnComputedTextSql(schemaName, tableName, columnName);

                using (IDbCommand capCommand = this.CreateCommand(query, timeOut))
                {
                    metaTableRowsLogging = LoggingManager.TryDefaultLogStart(capCommand);
                    using (IDataReader reader = capCommand.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // If several rows come back, the last one wins. A DBNull value
                            // converts to an empty string, not null.
                            computedText = reader["COMPUTED_TEXT"].ToString();
                        }
                    }
                }
            }
            finally
            {
                metaTableRowsLogging.LogEnd();
            }

            return computedText;
        }

        /// <summary>
        /// IS_VIEW is 0 for base tables and 1 for every other TABLE_TYPE. Filtering on excludeViews
        /// therefore leaves only rows with IS_VIEW 0.
        /// </summary>
        protected override string GetDatabaseSummarySql(bool excludeViews)
        {
            string sql = "SELECT TABLE_SCHEMA AS SCHEMA_NAME, TABLE_NAME, (CASE WHEN TABLE_TYPE = 'BASE TABLE' THEN 0 ELSE 1 END) AS IS_VIEW FROM INFORMATION_SCHEMA.TABLES";

            if (excludeViews)
            {
                sql += " WHERE TABLE_TYPE = 'BASE TABLE'";
            }

            sql += " ORDER BY TABLE_SCHEMA, TABLE_NAME";

            return sql;
        }

        protected override string GetTableListSql(string schemaName, string tableFilter, bool excludeViews)
        {
            string sql = string.Format(System.Globalization.CultureInfo.InvariantCulture, "SELECT TABLE_NAME FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_SCHEMA = {0}", "@schema");

            if (!StringChecker.IsNullOrWhiteSpace(tableFilter))
            {
                sql += string.Format(System.Globalization.CultureInfo.InvariantCulture, " AND TABLE_NAME LIKE {0}", "@table");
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

            if (!StringChecker.IsNullOrWhiteSpace(schemaFilter))
            {
                sql += string.Format(System.Globalization.CultureInfo.InvariantCulture, " WHERE TABLE_SCHEMA LIKE {0}", "@schema");
            }

            sql += " ORDER BY TABLE_SCHEMA";

            return sql;
        }

        /// <summary>
        /// Parses the schema table and then normalizes each column in place. The returned
        /// specifications are the same objects the cleanup mutated.
        /// </summary>
        public override IList<IColumnTypeSpecification> GetSchema(IDbCommand command)
        {
            IList<IColumnTypeSpecification> rtn = this.ParseCommandSchemaTable(this.GetSchemaTable(command), command.CommandTimeout);

            foreach (IColumnTypeSpecification column in rtn)
            {
                this.CleanUpLengthPrecisionScale(column);
            }

            return rtn;
        }

        /// <summary>
        /// String types get precision and scale set to 0 on the column itself before returning
        /// DT_STR or DT_WSTR. This replaces the -1 that CleanUpLengthPrecisionScale left. All other
        /// types go to the base mapping.
        /// </summary>
        public override SsisDataType ConvertToSsisDataType(IColumnTypeSpecification column, bool useRawDataTypeModifiers)
        {
            if (column.DataType == DbType.AnsiString || column.DataType == DbType.AnsiStringFixedLength)
            {
                column.Precision = 0;
                column.Scale = 0;

                return SsisDataType.DT_STR;
            }
            else if (column.DataType == DbType.String || column.DataType == DbType.StringFixedLength)
            {
                column.Precision = 0;
                column.Scale = 0;

                return SsisDataType.DT_WSTR;
            }

            return base.ConvertToSsisDataType(column, useRawDataTypeModifiers);
        }

        /// <summary>
        /// Applies each type's meaningful modifiers and marks the rest with -1 or 0. Lengths beyond
        /// the fixed-size limit become -1: 8000 bytes for ansi and binary, 4000 for Unicode. For
        /// example, a reported length of 2147483647 becomes -1. Time types keep a scale from 0 to
        /// 7; anything outside that range becomes 7, so 255 becomes 7. Decimal keeps both precision
        /// and scale, and float types keep precision only.
        /// </summary>
        protected override void CleanUpLengthPrecisionScale(IColumnTypeSpecification column)
        {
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
                    if (column.Scale < 0 || column.Scale > 7)
                    {
                        column.Scale = 7;
                    }
                    column.Length = 0;
                    column.Precision = -1;
                    break;

                case DbType.Decimal:
                case DbType.VarNumeric:
                    column.Length = 0;
                    break;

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
        /// Null schema fields default as follows: size, precision and scale become -1, AllowDBNull
        /// becomes true, and the other flags become false. A missing ProviderType is -1, which
        /// matches no case in the switch below. User types are fetched once before the loop rather
        /// than per column.
        /// </summary>
        protected override IList<IColumnTypeSpecification> ParseCommandSchemaTable(DataTable schemaTable, int? timeOut)
        {
            List<IColumnTypeSpecification> rtn = new List<IColumnTypeSpecification>();
            var userTypesList = this.RetrieveColumnUserTypesList(timeOut);

            foreach (DataRow rw in schemaTable.Rows)
            {
                ColumnTypeSpecification columnSpec = new ColumnTypeSpecification(
                    this,
                    (string)rw["ColumnName"],
                    (int)rw["ColumnOrdinal"],
                    (Type)rw["DataType"],
                    rw.IsNull("ProviderType") ? -1 : DatabaseHelpers.SafeConvertInt32(rw["ProviderType"]),
                    !rw.IsNull("IsLong") && DatabaseHelpers.SafeConvertBoolean(rw["IsLong"]),
                    rw.IsNull("ColumnSize") ? -1 : DatabaseHelpers.SafeConvertInt32(rw["ColumnSize"]),
                    rw.IsNull("NumericPrecision") ? -1 : DatabaseHelpers.SafeConvertInt32(rw["NumericPrecision"]),
                    rw.IsNull("NumericScale") ? -1 : DatabaseHelpers.SafeConvertInt32(rw["NumericScale"]),
                    rw.IsNull("AllowDBNull") || DatabaseHelpers.SafeConvertBoolean(rw["AllowDBNull"]),
                    !rw.IsNull("IsRowVersion") && DatabaseHelpers.SafeConvertBoolean(rw["IsRowVersion"]),
                    !rw.IsNull("IsUnique") && DatabaseHelpers.SafeConvertBoolean(rw["IsUnique"]),
                    !rw.IsNull("IsKey") && DatabaseHelpers.SafeConvertBoolean(rw["IsKey"]),
                    !rw.IsNull("IsReadOnly") && DatabaseHelpers.SafeConvertBoolean(rw["IsReadOnly"]),
                    false,
                    !rw.IsNull("IsAutoIncrement") && DatabaseHelpers.SafeConvertBoolean(rw["IsAutoIncrement"]),
                    this.GetComputedText(this.SchemaName, this.TableName, (string)rw["ColumnName"], timeOut),
                    null);

                // The first entry whose ColumnName equals the column name supplies the user type.
                // If no entry matches, userType stays empty.
                string userType = string.Empty;
                var foundElement = userTypesList.FirstOrDefault(item => item.ColumnName == columnSpec.Name);
                if (foundElement != null)
                {
                    userType = foundElement.UserType;
                }

                // Each listed SQL Server type is recorded by name in CustomType and forced to
                // DbType.Object. Types not listed keep the DataType chosen by the constructor.
                switch ((SqlDbType)columnSpec.ProviderType)
                {
                    case SqlDbType.SmallDateTime:
                        columnSpec.CustomType = "smalldatetime";
                        columnSpec.DataType = DbType.Object;
                        break;
                    case SqlDbType.Image:
                        columnSpec.CustomType = "image";
                        columnSpec.DataType = DbType.Object;
                        break;
                    case SqlDbType.NText:
                        columnSpec.CustomType = "ntext";
                        columnSpec.DataType = DbType.Object;
                        break;
                    case SqlDbType.SmallMoney:
                        columnSpec.CustomType = "smallmoney";
                        columnSpec.DataType = DbType.Object;
                        break;
                    case SqlDbType.Text:
                        columnSpec.CustomType = "text";
                        columnSpec.DataType = DbType.Object;
                        break;
                    case SqlDbType.Timestamp:
                        columnSpec.CustomType = "timestamp";
                        columnSpec.DataType = DbType.Object;
                        break;
                    case SqlDbType.Variant:
                        columnSpec.CustomType = "variant";
                        columnSpec.DataType = DbType.Object;
                        break;
                    case SqlDbType.Udt:
                        // A user type name from the lookup takes precedence over the names below.
                        // Without one, only the three CLR types named below are recognized. Any
                        // other CLR type leaves CustomType unset but still becomes Object.
                        if (string.IsNullOrWhiteSpace(userType))
                        {
                            if (columnSpec.DotNetType != null && columnSpec.DotNetType.FullName == "Microsoft.SqlServer.Types.SqlHierarchyId")
                            {
                                columnSpec.CustomType = "hierarchyid";
                            }
                            else if (columnSpec.DotNetType != null && columnSpec.DotNetType.FullName == "Microsoft.SqlServer.Types.SqlGeography")
                            {
                                columnSpec.CustomType = "geography";
                            }
                            else if (columnSpec.DotNetType != null && columnSpec.DotNetType.FullName == "Microsoft.SqlServer.Types.SqlGeometry")
                            {
                                columnSpec.CustomType = "geometry";
                            }
                        }
                        else
                        {
                            columnSpec.CustomType = userType;
                        }
                        columnSpec.DataType = DbType.Object;
                        break;
                }

                rtn.Add(columnSpec);
            }

            return rtn;
        }

        protected override string GetWhereClause(IEnumerable<string> includedSchemas, IEnumerable<string> includedTables, string schemaNameField, string tableNameField)
        {
            // Same as the five-argument overload with forceLeadingAnd false, so the clause starts
            // with WHERE.
            return this.GetWhereClause(includedSchemas, includedTables, schemaNameField, tableNameField, false);
        }

        /// <summary>
        /// Returns an empty string when both lists are null or empty. forceLeadingAnd starts the
        /// first condition with AND, for callers that already have a WHERE. Example: schemas [dbo,
        /// sales] and tables [Orders] give " WHERE sch IN (N'dbo','sales') AND tbl IN (N'Orders')".
        /// The N prefix applies only to the first literal.
        /// </summary>
        protected override string GetWhereClause(IEnumerable<string> includedSchemas, IEnumerable<string> includedTables, string schemaNameField, string tableNameField, bool forceLeadingAnd)
        {
            StringBuilder whereClause = new StringBuilder();
            bool hasWhereClause = false;

            if (includedSchemas != null && includedSchemas.Any())
            {
                hasWhereClause = true;
                whereClause.Append(forceLeadingAnd ? " AND " : " WHERE ");
                whereClause.AppendFormat(CultureInfo.InvariantCulture, "{0} IN (N'{1}')", schemaNameField, string.Join("','", includedSchemas.Select(EscapeSqlLiteral).ToArray()));
            }

            if (includedTables != null && includedTables.Any())
            {
                if (forceLeadingAnd || hasWhereClause)
                {
                    whereClause.Append(" AND ");
                }
                else
                {
                    whereClause.Append(" WHERE ");
                }

                // Only the first entry decides the form. If it looks like "[dbo].[Orders]", each
                // row's bracketed schema.table name is rebuilt from the two fields and compared
                // against the list.
                if (includedTables.First().Contains("].["))
                {
                    whereClause.AppendFormat(CultureInfo.InvariantCulture, "'[' + {0} + '].[' + {1} + ']' IN (N'{2}')", schemaNameField, tableNameField, string.Join("','", includedTables.Select(EscapeSqlLiteral).ToArray()));
                }
                else
                {
                    whereClause.AppendFormat(CultureInfo.InvariantCulture, "{0} IN (N'{1}')", tableNameField, string.Join("','", includedTables.Select(EscapeSqlLiteral).ToArray()));
                }
            }

            return whereClause.ToString();
        }
    }
}
