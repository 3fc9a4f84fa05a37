namespace Ixvatro.Utility.Database.Providers
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.OleDb;
    using System.Globalization;
    using System.Security.Permissions;
    using Ixvatro.Languages.Biml;
    using Ixvatro.Utility.Database.Specification;
    using Ixvatro.Utility.DataType;
    using Ixvatro.Utility.Extensions;

    /// <summary>
    /// A provider for Generic OleDb Providers
    /// </summary>
    [DbProviderAttribute("System.Data.OleDb")]
    internal class GenericOleDbProvider : DatabaseProvider
    {
        private const string InvariantName = "System.Data.OleDb";

        /// <summary>
        /// Initializes a new instance of the <see cref="GenericOleDbProvider"/> class.
        /// Creates a new GenericOleDbProvider
        /// </summary>
        /// <param name="connectionString">Connection String</param>
        /// <param name="adoNetProvider">Name of the ADO .NET provider</param>
        /// <param name="dataTypeTarget">Target consumer</param>
        public GenericOleDbProvider(string connectionString, string adoNetProvider, ConsumerType dataTypeTarget)
            : base(connectionString, adoNetProvider, dataTypeTarget)
        {
            this.InitializeConnection(adoNetProvider, InvariantName);
        }

        /// <summary>
        /// Quote a SQL identifier, database object name
        /// </summary>
        /// <param name="identifier">SQL identifier</param>
        /// <returns>Quoted identifier</returns>
        protected override string QuoteIdentifier(string identifier)
        {
            // The name is wrapped in brackets and each ] inside is doubled, so a]b becomes [a]]b].
            // A null identifier throws on Replace.
            return string.Format(CultureInfo.InvariantCulture, "[{0}]", identifier.Replace("]", "]]"));
        }

        /// <summary>
        /// Get a SQL statement to retrieve constraints in the database
        /// </summary>
        /// <param name="includedSchemas">Database schema names that should be included in results</param>
        /// <param name="includedTables">Database table names that should be included in results</param>
        /// <returns>SQL statement to select constraints in database</returns>
        protected override string RetrieveConstraintSql(IEnumerable<string> includedSchemas, IEnumerable<string> includedTables)
        {
            // The LEFT JOINs keep constraints that have no key-column usage rows. Such rows return
            // a null column name and ordinal -1. Rows without a referential constraint return
            // empty strings for the unique-constraint schema and name. The filter text from
            // GetWhereClause is concatenated directly before ORDER BY, so it must be empty or end
            // in whitespace. Ordering by name and then ordinal keeps each constraint's columns
            // together and in key order.
            string query =
                "SELECT " +
                "\t  con.CONSTRAINT_NAME " +
                "\t, con.CONSTRAINT_SCHEMA " +
                "\t, con.CONSTRAINT_TYPE " +
                "    , con.TABLE_SCHEMA " +
                "    , con.TABLE_NAME " +
                "\t, usage.COLUMN_NAME " +
                "\t, COALESCE(ref_con.UNIQUE_CONSTRAINT_SCHEMA, '') AS UNIQUE_CONSTRAINT_SCHEMA " +
                "\t, COALESCE(ref_con.UNIQUE_CONSTRAINT_NAME, '') AS UNIQUE_CONSTRAINT_NAME " +
                "\t, COALESCE(usage.ORDINAL_POSITION, -1) AS ORDINAL_POSITION " +
                "FROM " +
                "\tINFORMATION_SCHEMA.TABLE_CONSTRAINTS con " +
                "\tLEFT JOIN INFORMATION_SCHEMA.KEY_COLUMN_USAGE usage " +
                "\t\tON (con.CONSTRAINT_SCHEMA = usage.CONSTRAINT_SCHEMA " +
                "\t\t\tAND con.CONSTRAINT_NAME = usage.CONSTRAINT_NAME) " +
                "    LEFT OUTER JOIN INFORMATION_SCHEMA.REFERENTIAL_CONSTRAINTS ref_con " +
                "        ON (con.CONSTRAINT_SCHEMA = ref_con.CONSTRAINT_SCHEMA " +
                "            AND con.CONSTRAINT_NAME = ref_con.CONSTRAINT_NAME) " +
                this.GetWhereClause(includedSchemas, includedTables, "con.TABLE_SCHEMA", "con.TABLE_NAME") +
                "ORDER BY  " +
                "\t  con.CONSTRAINT_NAME " +
                "\t, usage.ORDINAL_POSITION ";

            return query;
        }

        /// <summary>
        /// Get a SQL statement to retrieve column default values
        /// </summary>
        /// <returns>SQL statement to retrieve column defaults</returns>
        protected override string PopulateColumnDefaultSql()
        {
            string query = "";
            query += "SELECT ";
            query += "    t.COLUMN_DEFAULT, t.TABLE_SCHEMA, t.TABLE_NAME, t.COLUMN_NAME ";
            query += "FROM INFORMATION_SCHEMA.COLUMNS t ";
            // The two ? markers are positional OLE DB parameters. Callers must bind the schema
            // name first and the table name second.
            query += string.Format(CultureInfo.InvariantCulture, "WHERE t.TABLE_SCHEMA = {0}", "?");
            query += string.Format(CultureInfo.InvariantCulture, " AND t.TABLE_NAME = {0}", "?");

            return query;
        }

        /// <summary>
        /// Get a SQL statement to get a database summary (all table names)
        /// </summary>
        /// <param name="excludeViews">If true, filter out all rows that do not represent tables (i.e. views, aliases, etc.)</param>
        /// <returns>SQL statement to get a database summary (all table names)</returns>
        protected override string GetDatabaseSummarySql(bool excludeViews)
        {
            // IS_VIEW is 0 only for 'BASE TABLE'. Every other table type is reported as 1.
            string query = "SELECT TABLE_SCHEMA AS SCHEMA_NAME, TABLE_NAME, (CASE WHEN TABLE_TYPE = 'BASE TABLE' THEN 0 ELSE 1 END) AS IS_VIEW FROM INFORMATION_SCHEMA.TABLES";

            if (excludeViews)
            {
                query += " WHERE TABLE_TYPE = 'BASE TABLE'";
            }

            query += " ORDER BY TABLE_SCHEMA, TABLE_NAME";

            return query;
        }

        /// <summary>
        /// Get a SQL statement to get a list of all table names in the database, by schema
        /// </summary>
        /// <param name="schemaName">The schema name to list tables for</param>
        /// <param name="tableFilter">Table name or SQL filter to restrict results</param>
        /// <param name="excludeViews">If true, only real tables are listed; otherwise both tables and views are returned</param>
        /// <returns>SQL statement to get a list of all table names in the database, by schema</returns>
        protected override string GetTableListSql(string schemaName, string tableFilter, bool excludeViews)
        {
            // Parameters are positional: the schema is always first, and a table pattern follows
            // only when tableFilter has content. The number of bound values must match the markers
            // in the built query.
            string query = string.Format(CultureInfo.InvariantCulture, "SELECT TABLE_NAME FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_SCHEMA = {0}", "?");

            if (!tableFilter.IsNullOrWhiteSpace())
            {
                // LIKE means wildcard characters in the filter are honoured rather than matched
                // literally.
                query += string.Format(CultureInfo.InvariantCulture, " AND TABLE_NAME LIKE {0}", "?");
            }

            if (excludeViews)
            {
                query += " AND TABLE_TYPE = 'BASE TABLE'";
            }

            query += " ORDER BY TABLE_SCHEMA, TABLE_NAME";

            return query;
        }

        /// <summary>
        /// Gets a SQL query that retrieves a list of schemas in the database
        /// </summary>
        /// <param name="schemaFilter">Schema filter</param>
        /// <returns>SQL query that retrieves a list of schemas in the database</returns>
        protected override string GetSchemaListSql(string schemaFilter)
        {
            var query = "SELECT DISTINCT TABLE_SCHEMA FROM INFORMATION_SCHEMA.TABLES";

            // When the filter has content, one ? parameter is added and matched with LIKE.
            // Otherwise every schema that owns a table or view is returned, once each because of
            // DISTINCT.
            if (!schemaFilter.IsNullOrWhiteSpace())
            {
                query += string.Format(CultureInfo.InvariantCulture, " WHERE TABLE_SCHEMA LIKE {0}", "?");
            }

            query += " ORDER BY TABLE_SCHEMA";

            return query;
        }

        /// <summary>
        /// Translates a column definition into a DbType data type.
        /// </summary>
        /// <param name="columnTypeSpecification">Column definition</param>
        /// <returns>DbType data type</returns>
        public override DbType? GetColumnDbType(IColumnTypeSpecification columnTypeSpecification)
        {
            // ProviderType is cast straight to OleDbType, so it must hold an OleDbType code. No -1
            // case is handled here.
            return DataTypeConversion.ToDbType((OleDbType)columnTypeSpecification.ProviderType);
        }
    }
}
