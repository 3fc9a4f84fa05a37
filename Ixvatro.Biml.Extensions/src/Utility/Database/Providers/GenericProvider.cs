/*
 * Builds ANSI INFORMATION_SCHEMA catalog queries for a database reached through a provider that
 * has no dedicated subclass, and hands the SQL text to its DatabaseProvider base class. Each
 * override only assembles a string. Caller values are never embedded in the SQL; they are left as
 * positional ? placeholders, which must be bound in the order they appear. Identifiers are wrapped
 * in double quotes, and views are filtered out by testing TABLE_TYPE against 'BASE TABLE'.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using Ixvatro.Utility.Extensions;

namespace Ixvatro.Utility.Database.Providers
{
    internal sealed class GenericProvider : DatabaseProvider
    {
        public GenericProvider(
            string connectionString,
            string adoNetProvider,
            ConsumerType dataTypeTarget)
            : base(connectionString, adoNetProvider, dataTypeTarget)
        {
            // Passes the caller's provider name together with an empty second argument, whereas
            // the OLE DB providers in this folder pass a fixed invariant name.
            InitializeConnection(adoNetProvider, string.Empty);
        }

        protected override string QuoteIdentifier(string identifier)
        {
            // An embedded quote is rejected rather than escaped, so Orders becomes "Orders" but
            // a"b throws ArgumentException.
            if (identifier.Contains("\""))
            {
                throw new ArgumentException("Generic Provider does not permit double quotes to be used in identifiers", "identifier");
            }

            return string.Format(CultureInfo.InvariantCulture, "\"{0}\"", identifier);
        }

        protected override string RetrieveConstraintSql(
            IEnumerable<string> includedSchemas,
            IEnumerable<string> includedTables)
        {
            // The left joins keep a constraint even when it has no key-column row or no
            // referential row. In those cases COALESCE makes the ordinal -1 and the unique
            // constraint schema and name empty strings. The GetWhereClause fragment filters on the
            // constraint's table schema and name and must come before ORDER BY. ORDER BY groups
            // the rows of each constraint in key-column order.
            return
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
                GetWhereClause(includedSchemas, includedTables, "con.TABLE_SCHEMA", "con.TABLE_NAME") +
                "ORDER BY  " +
                "\t  con.CONSTRAINT_NAME " +
                "\t, usage.ORDINAL_POSITION ";
        }

        protected override string PopulateColumnDefaultSql()
        {
            // The query takes two positional ? parameters, schema first and then table.
            // string.Format here only inserts the literal ? characters.
            return 
                "SELECT " +
                "    t.COLUMN_DEFAULT, t.TABLE_SCHEMA, t.TABLE_NAME, t.COLUMN_NAME " +
                "FROM INFORMATION_SCHEMA.COLUMNS t " +
                string.Format(CultureInfo.InvariantCulture, "WHERE t.TABLE_SCHEMA = {0}", "?") +
                string.Format(CultureInfo.InvariantCulture, " AND t.TABLE_NAME = {0}", "?");
        }

        protected override string GetDatabaseSummarySql(bool excludeViews)
        {
            // IS_VIEW is 0 for BASE TABLE and 1 for every other TABLE_TYPE, so views count as 1.
            string databaseSummarySql = "SELECT TABLE_SCHEMA AS SCHEMA_NAME, TABLE_NAME, (CASE WHEN TABLE_TYPE = 'BASE TABLE' THEN 0 ELSE 1 END) AS IS_VIEW FROM INFORMATION_SCHEMA.TABLES";
            if (excludeViews)
            {
                databaseSummarySql += " WHERE TABLE_TYPE = 'BASE TABLE'";
            }
            databaseSummarySql += " ORDER BY TABLE_SCHEMA, TABLE_NAME";

            return databaseSummarySql;
        }

        protected override string GetTableListSql(string schemaName, string tableFilter, bool excludeViews)
        {
            // The number of placeholders depends on the filter. There is one (schema) when
            // tableFilter is null or whitespace, and two (schema, then the LIKE pattern)
            // otherwise.
            string tableListSql = string.Format(
                CultureInfo.InvariantCulture,
                "SELECT TABLE_NAME FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_SCHEMA = {0}",
                "?");

            if (!StringChecker.IsNullOrWhiteSpace(tableFilter))
            {
                tableListSql += string.Format(
                    CultureInfo.InvariantCulture,
                    " AND TABLE_NAME LIKE {0}",
                    "?");
            }

            if (excludeViews)
            {
                tableListSql += " AND TABLE_TYPE = 'BASE TABLE'";
            }

            tableListSql += " ORDER BY TABLE_SCHEMA, TABLE_NAME";

            return tableListSql;
        }

        protected override string GetSchemaListSql(string schemaFilter)
        {
            string schemaListSql = "SELECT DISTINCT TABLE_SCHEMA FROM INFORMATION_SCHEMA.TABLES";

            // A blank filter lists every schema with no parameter; otherwise one ? carries the
            // LIKE pattern.
            if (!StringChecker.IsNullOrWhiteSpace(schemaFilter))
            {
                schemaListSql += string.Format(
                    CultureInfo.InvariantCulture,
                    " WHERE TABLE_SCHEMA LIKE {0}",
                    "?");
            }

            schemaListSql += " ORDER BY TABLE_SCHEMA";
            return schemaListSql;
        }
    }
}
