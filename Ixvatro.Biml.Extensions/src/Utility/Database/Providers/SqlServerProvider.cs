/*
 * Supplies SQL Server catalog queries as overrides of DatabaseProvider, reading columns, indexes,
 * index columns, constraints, views and column defaults. Each query method adds the caller's
 * schema and table filters through GetWhereClause, which escapes names with EscapeLiteral. After
 * calling the base step first, PostProcessDatabaseSummary lists synonyms and PostProcessDatabase
 * gives each synonym the columns of its base object. Those columns come from tables already read
 * or from a second connection to the server and database named in the synonym's base name, which
 * ParseFourPartName splits. GetColumnDbType maps a column's raw or provider type to a DbType.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Ixvatro.Utility.Database.Providers
{
    /// <summary>
    /// Abstract; GetColumnDbType tests for the OLE DB subclass, and PostProcessDatabase creates the
    /// ADO.NET subclass to read synonym base objects elsewhere.
    /// </summary>
    public abstract class SqlServerProvider : DatabaseProvider
    {
        #region Constructors

        protected SqlServerProvider(string connectionString, string adoNetProvider, ConsumerType dataTypeTarget)
            : base(connectionString, adoNetProvider, dataTypeTarget) { }

        #endregion

        #region Public Properties

        /// <summary>
        /// Wraps an identifier in square brackets and doubles any closing bracket inside it, so the
        /// name cannot end the quoting early; for example a]b becomes [a]]b].
        /// </summary>
        protected override string QuoteIdentifier(string identifier)
        {
            return string.Format(System.Globalization.CultureInfo.InvariantCulture, "[{0}]", identifier.Replace("]", "]]"));
        }

        public override bool UsesNamedParameters { get { return true; } }

        #endregion

        #region Overrides

        /// <summary>
        /// Returns one row per column of a single named index, with the three names escaped by
        /// EscapeLiteral before they go into quoted literals. COLUMN_IS_ASC inverts
        /// is_descending_key, so a descending key column yields 0 and every other column 1. Rows
        /// are ordered by key_ordinal, so key columns come back in index order.
        /// </summary>
        protected override string RetrieveIndexColumnsSql(string schemaName, string tableName, string indexName)
        {
            return
                  "select "
                + "      INDEX_NAME = ind.name "
                + "    , COLUMN_IS_INCLUDED = ic.is_included_column "
                + "    , COLUMN_NAME = col.name "
                + "    , TABLE_NAME = t.name "

                + "    , SCHEMA_NAME = s.name "

                + "    , COLUMN_IS_ASC = CASE "
                + "        WHEN ic.is_descending_key = 1 THEN 0 "
                + "        ELSE 1 "
                + "        END "
                + "    FROM sys.indexes ind "
                + "    INNER JOIN sys.index_columns ic "
                + "        ON ind.object_id = ic.object_id and ind.index_id = ic.index_id "
                + "    INNER JOIN sys.columns col "
                + "        ON ic.object_id = col.object_id and ic.column_id = col.column_id "
                + "    INNER JOIN sys.tables t "
                + "        ON ind.object_id = t.object_id "

                + "    INNER JOIN sys.schemas s "
                + "        ON s.schema_id = t.schema_id "

                + string.Format(System.Globalization.CultureInfo.InvariantCulture, "WHERE ind.name = '{0}'", EscapeLiteral(indexName))
                + string.Format(System.Globalization.CultureInfo.InvariantCulture, " AND t.name = '{0}'", EscapeLiteral(tableName))
                + string.Format(System.Globalization.CultureInfo.InvariantCulture, " AND s.name = '{0}'", EscapeLiteral(schemaName))

                + "    ORDER BY "
                + "        s.name, t.name, ind.name, ic.key_ordinal ";
        }

        /// <summary>
        /// Lists indexes on user tables with their fill factor, duplicate-key, uniqueness and
        /// filter settings; INDEX_IS_CLUSTERED carries the type_desc text rather than a bit.
        /// Because the query already has a WHERE clause, GetWhereClause is called with
        /// forceLeadingAnd set, so the schema and table filters are joined with AND.
        /// </summary>
        protected override string RetrieveIndexSql(IEnumerable<string> includedSchemas, IEnumerable<string> includedTables)
        {
            return
                  "select "
                + "      [INDEX_NAME] = ind.[name] "
                + "    , [INDEX_FILL_FACTOR] = ind.fill_factor "
                + "    , [INDEX_IGNORE_DUP_KEY] = ind.ignore_dup_key "
                + "    , [INDEX_IS_CLUSTERED] = ind.type_desc "
                + "    , [INDEX_IS_UNIQUE] = ind.is_unique "

                + "    , [SCHEMA_NAME] = s.name "
                + "    , [TABLE_NAME] = t.name "
                + "    , [FILTER_DEFINITION] = ind.filter_definition"

                + "    FROM sys.indexes ind "
                + "    INNER JOIN sys.tables t "
                + "    ON ind.object_id = t.object_id "

                + "    INNER JOIN sys.schemas s "
                + "    ON s.schema_id = t.schema_id "
                + "    where ind.name <> 'NULL' " + GetWhereClause(includedSchemas, includedTables, "s.name", "t.name", true);
        }

        /// <summary>
        /// Returns one row per view with its definition and options. The LEFT JOIN to
        /// sql_expression_dependencies can give several rows per view, which GROUP BY collapses;
        /// SCHEMA_BOUND is 1 when any of them is a schema-bound reference. Example: flags 0, 1, 1
        /// become NULL, 1, 1 under NULLIF, COUNT gives 2 and the BIT cast gives 1; a view with no
        /// dependency rows gets one NULL row, a count of 0 and so 0. The filter has to come before
        /// GROUP BY, so it sits between the joins and the grouping.
        /// </summary>
        protected override string RetrieveViewSql(IEnumerable<string> includedSchemas, IEnumerable<string> includedTables)
        {
            return
                  "select "
                + "      [TABLE_SCHEMA] = [s].[name] "
                + "    , [TABLE_NAME] = [v].[name] "
                + "    , [OPAQUE_METADATA] = [v].[has_opaque_metadata] "
                + "    , [CHECK_OPTION] = [v].[with_check_option] "
                + "    , [SCHEMA_BOUND] = CAST(COUNT(NULLIF([sed].[is_schema_bound_reference], 0)) AS BIT) "
                + "    , [DEFINITION] = [sm].[definition] "

                + "    FROM [sys].[views] v "
                + "    INNER JOIN [sys].[schemas] s "
                + "    ON [v].[schema_id] = [s].[schema_id] "
                + "    INNER JOIN [sys].[sql_modules] sm "
                + "    ON [v].[object_id] = [sm].[object_id] "
                + "    LEFT JOIN [sys].[sql_expression_dependencies] sed "
                + "    ON [v].[object_id] = [sed].[referencing_id] "
                + GetWhereClause(includedSchemas, includedTables, "[s].[name]", "[v].[name]")
                + "    GROUP BY [v].[object_id] "
                + "    ,[v].[name] "
                + "    ,[s].[name] "
                + "    ,[v].[has_opaque_metadata] "
                + "    ,[v].[with_check_option] "
                + "    ,[sm].[definition] ";
        }

        /// <summary>
        /// Returns one row per constraint column from INFORMATION_SCHEMA. Both joins are outer, so
        /// a constraint with no key column usage, such as a check constraint, still appears with a
        /// null COLUMN_NAME and ORDINAL_POSITION -1. Constraints that are not foreign keys get
        /// empty strings for the referenced unique constraint. Ordering by name and then ordinal
        /// keeps the columns of a multi-column key together and in key order.
        /// </summary>
        protected override string RetrieveConstraintSql(IEnumerable<string> includedSchemas, IEnumerable<string> includedTables)
        {
            return 
                  "SELECT "
                + "\t  con.CONSTRAINT_NAME "
                + "    , con.CONSTRAINT_SCHEMA "
                + "\t, con.CONSTRAINT_TYPE "
                + "    , con.TABLE_SCHEMA "
                + "    , con.TABLE_NAME "
                + "\t, usage.COLUMN_NAME "
                + "\t, COALESCE(ref_con.UNIQUE_CONSTRAINT_SCHEMA, '') AS UNIQUE_CONSTRAINT_SCHEMA "
                + "\t, COALESCE(ref_con.UNIQUE_CONSTRAINT_NAME, '') AS UNIQUE_CONSTRAINT_NAME "
                + "\t, COALESCE(usage.ORDINAL_POSITION, -1) AS ORDINAL_POSITION "
                + "FROM "
                + "\tINFORMATION_SCHEMA.TABLE_CONSTRAINTS con "
                + "\tLEFT JOIN INFORMATION_SCHEMA.KEY_COLUMN_USAGE usage "
                + "\t\tON (con.CONSTRAINT_SCHEMA = usage.CONSTRAINT_SCHEMA "
                + "\t\t\tAND con.CONSTRAINT_NAME = usage.CONSTRAINT_NAME) "
                + "    LEFT OUTER JOIN INFORMATION_SCHEMA.REFERENTIAL_CONSTRAINTS ref_con "
                + "        ON (con.CONSTRAINT_SCHEMA = ref_con.CONSTRAINT_SCHEMA "
                + "            AND con.CONSTRAINT_NAME = ref_con.CONSTRAINT_NAME) "
                + GetWhereClause(includedSchemas, includedTables, "con.TABLE_SCHEMA", "con.TABLE_NAME")
                + "ORDER BY  "
                + "\t  con.CONSTRAINT_NAME "
                + "\t, usage.ORDINAL_POSITION ";
        }

        /// <summary>
        /// Builds one row per column of user tables, and of views too unless excludeViews is set,
        /// ordered by schema, table and column id.
        /// </summary>
        public override string GetAllTableColumnsSql(IEnumerable<string> includedSchemas, IEnumerable<string> includedTables, Boolean excludeViews)
        {
            var sql = new System.Text.StringBuilder();

            // The type test is left open after 'U' so the optional view test lands inside the same
            // parentheses; the closing parenthesis comes in the next fixed fragment. DATA_LENGTH
            // halves max_length for nvarchar and nchar because max_length counts bytes and these
            // types use two bytes per character: nvarchar(50) has max_length 100 and gives 50. For
            // an alias type, the second join to sys.types finds its underlying system type and
            // ISNULL reports that name; otherwise ty.name is used.
            sql.Append("SELECT s.name AS SCHEMA_NAME, t.name AS TABLE_NAME, p.data_compression AS \"DATA_COMPRESSION\", c.name AS COLUMN_NAME, c.COLUMN_ID, c.system_type_id AS DATA_TYPE_ID, ISNULL(uty.name, ty.name) AS DATA_TYPE, c.max_length AS CHAR_LENGTH, c.precision AS DATA_PRECISION, c.scale AS DATA_SCALE, c.is_nullable AS NULLABLE, case when ISNULL(uty.name, ty.name) in ('nvarchar', 'nchar') then c.max_length / 2 else c.max_length end AS DATA_LENGTH, d.definition AS COLUMN_DEFAULT, c.is_identity AS IsAutoIncrement FROM sys.columns c JOIN sys.objects t ON c.object_id = t.object_id AND (t.type = 'U'");

            if (!excludeViews)
                sql.Append(" OR t.type = 'V'");

            // The partition join takes only partition 1 of the heap or clustered index (index_id 0
            // or 1), giving at most one compression value per table; views have no such row and
            // get a null DATA_COMPRESSION.
            sql.Append(") JOIN sys.schemas s ON t.schema_id = s.schema_id JOIN sys.types ty ON c.user_type_id = ty.user_type_id LEFT JOIN sys.types uty ON ty.system_type_id = uty.user_type_id AND ty.is_user_defined = 1 LEFT JOIN sys.default_constraints d ON d.parent_object_id = c.object_id AND d.parent_column_id = c.column_id LEFT JOIN sys.partitions p ON p.object_id = t.object_id AND partition_number = 1 AND index_id IN (0, 1)");

            sql.Append(GetWhereClause(includedSchemas, includedTables, "s.name", "t.name"));

            sql.Append(" ORDER BY s.name, t.name, c.COLUMN_ID");

            return sql.ToString();
        }

        #endregion

        #region Synonym Handling

        /// <summary>
        /// Runs the base summary first, then appends every synonym in the database as a (schema,
        /// name, false) entry. No schema or table filter is applied here, and unlike
        /// PostProcessDatabase, a failing query is not caught and reaches the caller.
        /// </summary>
        protected override void PostProcessDatabaseSummary(IList<Tuple<string, string, bool>> tables, int? timeOut)
        {
            base.PostProcessDatabaseSummary(tables, timeOut);

            // LogEnd in the finally block is reached with this still null if the command fails
            // before logging starts.
            Utility.Logging.LogEvent loggingEvent = null;
            try
            {
                using (var cmd = Connection.CreateCommand())
                {
                    if (timeOut != null)
                        cmd.CommandTimeout = (int)timeOut;

                    cmd.CommandText =
                          "SELECT s.name AS SCHEMA_NAME, sy.name AS TABLE_NAME, sy.base_object_name AS BASE_TABLE_NAME "
                        + "FROM sys.synonyms sy JOIN sys.schemas s ON sy.schema_id = s.schema_id";

                    loggingEvent = Utility.Logging.LoggingManager.TryDefaultLogStart(cmd);

                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var schemaName = reader["SCHEMA_NAME"].ToString().Trim();
                            var tableName = reader["TABLE_NAME"].ToString().Trim();

                            tables.Add(new Tuple<string, string, bool>(schemaName, tableName, false));
                        }
                    }
                }
            }
            finally
            {
                Utility.Logging.LogEventExtensions.LogEnd(loggingEvent);
            }
        }

        /// <summary>
        /// Runs the base read, then adds a table to the specification for each synonym that passes
        /// the filters, giving it the columns of the synonym's base object. Any exception, for
        /// example when a remote server or database cannot be reached, is caught by the outer
        /// handler and ends the loop; synonyms added before the failure stay in the specification.
        /// </summary>
        protected override void PostProcessDatabase(IEnumerable<string> includedSchemas, IEnumerable<string> includedTables,
            Specification.DatabaseSpecification databaseSpecification, int? timeOut)
        {
            base.PostProcessDatabase(includedSchemas, includedTables, databaseSpecification, timeOut);

            Utility.Logging.LogEvent loggingEvent = null;
            try
            {
                using (var cmd = Connection.CreateCommand())
                {
                    if (timeOut != null)
                        cmd.CommandTimeout = (int)timeOut;

                    cmd.CommandText =
                          "SELECT s.name AS SCHEMA_NAME, sy.name AS TABLE_NAME, sy.base_object_name AS BASE_TABLE_NAME "
                        + "FROM sys.synonyms sy JOIN sys.schemas s ON sy.schema_id = s.schema_id";

                    loggingEvent = Utility.Logging.LoggingManager.TryDefaultLogStart(cmd);
                    
                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var schemaName = reader["SCHEMA_NAME"].ToString().Trim();
                            var tableName = reader["TABLE_NAME"].ToString().Trim();
                            var baseTableName = reader["BASE_TABLE_NAME"].ToString().Trim();

                            // A null list means no filter; otherwise names match without regard to
                            // case. Only the bare synonym name is compared against includedTables.
                            if (includedSchemas == null || includedSchemas.Contains(schemaName, StringComparer.OrdinalIgnoreCase))
                                if (includedTables == null || includedTables.Contains(tableName, StringComparer.OrdinalIgnoreCase))
                                {
                                    // Schema lookup here is an exact, case-sensitive comparison; a
                                    // missing schema is created and added so the synonym table has
                                    // a place to go.
                                    var existingSchema = databaseSpecification.Schemas.FirstOrDefault(i => i.Name == schemaName);

                                    if (existingSchema == null)
                                    {
                                        existingSchema = new Specification.SchemaSpecification { Name = schemaName };
                                        databaseSpecification.Schemas.Add(existingSchema);
                                    }

                                    // Looks for the base object among tables already read by
                                    // matching base_object_name against the bracketed two-part
                                    // form, ignoring case: a base name of [dbo].[Orders] matches
                                    // table Orders in schema dbo. Names with a server or database
                                    // part cannot match this form and go to the remote lookup
                                    // below.
                                    var parentSchemaAndTable = databaseSpecification.Schemas.Select(i =>
                                    {
                                        return i.Tables.FirstOrDefault(j => string.Equals(baseTableName, "[" + i.Name + "].[" + j.Name + "]", StringComparison.OrdinalIgnoreCase));
                                    }).FirstOrDefault(i => i != null);

                                    if (parentSchemaAndTable != null)
                                    {
                                        // The base table's column entries are added to the new
                                        // table one by one; the new table takes only its name from
                                        // the synonym.
                                        var table = new Specification.TableSpecification();
                                        table.Name = tableName;

                                        foreach (var c in parentSchemaAndTable.Columns)
                                            table.Columns.Add(c);
                                        
                                        existingSchema.Tables.Add(table);
                                    }
                                    else
                                    {
                                        // Server and database parts, when present, replace those
                                        // of the current connection string; otherwise the base
                                        // object is read from the same server and database.
                                        var fourPartName = ParseFourPartName(baseTableName);

                                        var baseCsb = new Microsoft.Data.SqlClient.SqlConnectionStringBuilder(ConnectionString);

                                        if (fourPartName.Item1 != null)
                                            baseCsb.DataSource = fourPartName.Item1;

                                        if (fourPartName.Item2 != null)
                                            baseCsb.InitialCatalog = fourPartName.Item2;

                                        // The new provider's connection is closed once the base
                                        // table has been read.
                                        var newConn = new SqlServerAdoNetProvider(baseCsb.ConnectionString, null, ConsumerType.SSIS);
                                        newConn.Mode = ConsumerType.SSIS;
                                        
                                        try
                                        {
                                            newConn.Open();

                                            // Reads columns for just the base table, filtered by
                                            // schema only when the name had a schema part, then
                                            // takes the first schema matching that part, or any
                                            // schema when there was none.
                                            var parentSchema = newConn.GetTableColumns(fourPartName.Item3 == null ? null : new[] { fourPartName.Item3 },
                                                new[] { fourPartName.Item4 }, false, timeOut).Schemas.FirstOrDefault(i =>
                                                    fourPartName.Item3 == null || i.Name == fourPartName.Item3
                                                );

                                            if (parentSchema != null)
                                            {
                                                // The first table found is renamed to the synonym
                                                // name and added; any further tables are ignored.
                                                var parentTable = parentSchema.Tables.FirstOrDefault();

                                                if (parentTable != null)
                                                {
                                                    parentTable.Name = tableName;
                                                    existingSchema.Tables.Add(parentTable);
                                                }
                                            }
                                        }
                                        finally
                                        {
                                            // Closes the second connection even when the read
                                            // throws, before the exception reaches the outer
                                            // catch.
                                            newConn.Connection.Close();
                                        }
                                    }
                                }
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Do nothing - attempting to iterate through base objects of synonyms will fail if the target server or db cannot
                // be found. We can live with this incomplete information rather than failing.
            }
            finally
            {
                Utility.Logging.LogEventExtensions.LogEnd(loggingEvent);
            }
        }

        /// <summary>
        /// Splits a bracketed, dot-separated name into server, database, schema and table, filling
        /// from the right. A bracketed part ends at the first ']' not followed by another ']', and
        /// doubled ']]' inside it turns back into ']'. Example: [a]]b].[c] gives parts a]b and c,
        /// so schema a]b and table c, with server and database null. [srv].[db].[dbo].[T] fills all
        /// four; a name with more than four parts leaves all four null.
        /// </summary>
        private Tuple<string, string, string, string> ParseFourPartName(string name)
        {
            var parts = new List<string>();

            var remainder = name;

            while (!string.IsNullOrEmpty(remainder))
            {
                if (remainder.StartsWith("["))
                {
                    var end = remainder.IndexOf(']');

                    // Skips escaped brackets: while the character after the found ']' is another
                    // ']', the search resumes past that pair. For [a]]b].[c], the first ']' is at
                    // index 2 and index 3 is also ']', so the end moves to index 5.
                    while (remainder.Length > end + 2 && remainder[end + 1] == ']')
                        end = remainder.IndexOf(']', end + 2);

                    var part = remainder.Substring(1, end - 1).Replace("]]", "]");

                    parts.Add(part);
                    // Steps over the closing bracket and the dot after it; when nothing is left,
                    // remainder becomes null and the loop ends.
                    remainder = remainder.Length > end + 2 ? remainder.Substring(end + 2) : null;
                }
                else
                {
                    var end = remainder.IndexOf('.');
                    
                    parts.Add(remainder.Substring(0, end));
                    // An unbracketed part runs up to the next dot, and the dot is skipped.
                    remainder = remainder.Length > end + 1 ? remainder.Substring(end + 1) : null;
                }
            }

            string serverName = null;
            string databaseName = null;
            string schemaName = null;
            string tableName = null;

            // Each test removes the leftmost part, so the next test sees one fewer. Three parts
            // such as [db].[dbo].[T] skip the server step and give (null, db, dbo, T).
            if (parts.Count == 4)
            {
                serverName = parts[0];
                parts.RemoveAt(0);
            }

            if (parts.Count == 3)
            {
                databaseName = parts[0];
                parts.RemoveAt(0);
            }

            if (parts.Count == 2)
            {
                schemaName = parts[0];
                parts.RemoveAt(0);
            }

            if (parts.Count == 1)
            {
                tableName = parts[0];
                parts.RemoveAt(0);
            }

            return new Tuple<string, string, string, string>(serverName, databaseName, schemaName, tableName);
        }

        /// <summary>
        /// The default join matches on both object id and column id, so a default is paired only
        /// with its own column.
        /// </summary>
        protected override string PopulateAllColumnsDefaultSql(IEnumerable<string> includedSchemas, IEnumerable<string> includedTables)
        {
            var sql = new System.Text.StringBuilder();

            // Joins through sys.tables, so only defaults on user table columns come back; the
            // trailing space lets the filter from GetWhereClause follow directly.
            sql.Append("SELECT d.definition AS COLUMN_DEFAULT, s.name AS SCHEMA_NAME, t.name AS TABLE_NAME, c.name AS COLUMN_NAME FROM sys.default_constraints d JOIN sys.columns c ON d.parent_object_id = c.object_id AND d.parent_column_id = c.column_id JOIN sys.tables t ON c.object_id = t.object_id JOIN sys.schemas s ON t.schema_id = s.schema_id ");

            sql.Append(GetWhereClause(includedSchemas, includedTables, "s.name", "t.name"));

            return sql.ToString();
        }

        /// <summary>
        /// Prefers the raw type name when it is set: DataTypeConversion parses it and may change
        /// length, precision and scale by reference. Those values and the custom type are then
        /// written back onto the passed specification, so this call changes its argument. Without a
        /// raw name, the OLE DB provider reads ProviderType as an OleDbType, and any other provider
        /// reads it as a SqlDbType and returns the DbType a SqlParameter of that type reports, for
        /// example String for NVarChar.
        /// </summary>
        public override DbType? GetColumnDbType(Specification.IColumnTypeSpecification columnTypeSpecification)
        {
            if (!string.IsNullOrEmpty(columnTypeSpecification.RawDataType))
            {
                int length = columnTypeSpecification.Length;
                int precision = columnTypeSpecification.Precision;
                int scale = columnTypeSpecification.Scale;
                string customType;

                var dbType = Utility.DataType.DataTypeConversion.ToDbTypeFromSqlRawDataType(columnTypeSpecification.RawDataType, ref length, ref precision, ref scale, out customType);

                columnTypeSpecification.Length = length;
                columnTypeSpecification.Precision = precision;
                columnTypeSpecification.Scale = scale;
                columnTypeSpecification.CustomType = customType;

                return dbType;
            }

            if (this is SqlServerOleDbProvider)
                return Utility.DataType.DataTypeConversion.ToDbType((System.Data.OleDb.OleDbType)columnTypeSpecification.ProviderType);

            var targetType = (System.Data.SqlDbType)columnTypeSpecification.ProviderType;

            return new Microsoft.Data.SqlClient.SqlParameter(string.Empty, targetType).DbType;
        }
        #endregion

        #region Where Clauses

        /// <summary>
        /// With forceLeadingAnd false, the first filter starts with WHERE.
        /// </summary>
        protected override string GetWhereClause(IEnumerable<string> includedSchemas, IEnumerable<string> includedTables, string schemaNameField, string tableNameField)
        {
            return GetWhereClause(includedSchemas, includedTables, schemaNameField, tableNameField, false);
        }

        /// <summary>
        /// Builds a filter from optional schema and table lists; a null or empty list adds nothing,
        /// so with both empty the result is an empty string. The first clause starts with WHERE
        /// unless forceLeadingAnd is set, and a table clause after a schema clause starts with AND.
        /// Example: schemas dbo and etl, table T1, fields s.name and t.name and no forced AND give
        /// WHERE s.name IN (N'dbo','etl') AND t.name IN (N'T1').
        /// </summary>
        protected override string GetWhereClause(IEnumerable<string> includedSchemas, IEnumerable<string> includedTables, string schemaNameField, string tableNameField, bool forceLeadingAnd)
        {
            var sql = new System.Text.StringBuilder();
            var isSchemaClause = false;

            // Create clause for included schemas.
            if (includedSchemas != null && includedSchemas.Any())
            {
                isSchemaClause = true;
                sql.Append(forceLeadingAnd ? " AND " : " WHERE ");
                sql.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "{0} IN (N'{1}')", schemaNameField, string.Join("','", includedSchemas.Select(EscapeLiteral).ToArray()));
            }

            // Create clause for included tables.
            if (includedTables != null && includedTables.Any())
            {
                // If schema clause was added already, use and insted of a where statement.
                if (forceLeadingAnd || isSchemaClause)
                    sql.Append(" AND ");
                else
                    sql.Append(" WHERE ");

                // Only the first table entry decides the form. If it contains '].[', every entry
                // is compared with the bracketed schema.table built from the two fields, so
                // [dbo].[T1] matches schema dbo and table T1; otherwise entries are compared with
                // the bare table name.
                if (includedTables.First().Contains("].["))
                    sql.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "'[' + {0} + '].[' + {1} + ']' IN (N'{2}')", schemaNameField, tableNameField, string.Join("','", includedTables.Select(EscapeLiteral).ToArray()));
                else
                    sql.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "{0} IN (N'{1}')", tableNameField, string.Join("','", includedTables.Select(EscapeLiteral).ToArray()));
            }

            return sql.ToString();
        }

        /// <summary>
        /// Doubles single quotes so a name can sit inside a quoted SQL literal: O'Brien becomes
        /// O''Brien. Null is returned unchanged.
        /// </summary>
        private static string EscapeLiteral(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        #endregion
    }
}
