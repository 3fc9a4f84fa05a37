/*
 * Serves a PostgreSQL database that is configured as an OLE DB source, by talking to it through
 * Npgsql instead of OLE DB. The constructor creates an NpgsqlConnection with no connection string,
 * and Open converts the OLE DB style string into Npgsql keys before opening it. The remaining
 * methods build catalog queries over information_schema and pg_catalog for constraints, indexes,
 * index columns, views, columns, defaults, tables and schemas. They also map PostgreSQL type names
 * to DbType values and turn a command's schema table into column specifications. Queries that use
 * "?" placeholders leave their values to be bound as parameters.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using System.Text;
using Npgsql;
using Ixvatro.Utility.Database.Specification;
using Ixvatro.Utility.Extensions;

namespace Ixvatro.Utility.Database.Providers
{
    /// <summary>
    /// Though tagged with the OLE DB name, every connection this class creates is an
    /// NpgsqlConnection.
    /// </summary>
    [DbProvider("System.Data.OleDb")]
    internal class PostgreSqlOleDbProvider : DatabaseProvider
    {
        private const string InvariantName = "System.Data.OleDb";

        public PostgreSqlOleDbProvider(string connectionString, string adoNetProvider, ConsumerType dataTypeTarget)
            : base(connectionString, adoNetProvider, dataTypeTarget)
        {
            this.InitializeConnection(adoNetProvider, InvariantName);

        }
        /// <summary>
        /// Both arguments are ignored. The connection stays without a connection string until Open
        /// sets one.
        /// </summary>
        protected override void InitializeConnection(string adoNetProvider, string invariantName)
        {
            this.Connection = new NpgsqlConnection();
        }
        protected override string QuoteIdentifier(string identifier)
        {
            // A double quote inside the name is doubled, so a"b becomes "a""b".
            return string.Format(CultureInfo.InvariantCulture, "\"{0}\"", identifier.Replace("\"", "\"\""));
        }
        protected override string RetrieveConstraintSql(IEnumerable<string> includedSchemas, IEnumerable<string> includedTables)
        {

            // The LEFT JOINs keep constraints that have no key-column usage, such as CHECK
            // constraints, with a null COLUMN_NAME and ORDINAL_POSITION -1. The COALESCE calls
            // give '' for constraints that are not foreign keys.
            string sql = @"SELECT "
   + @"	  con.CONSTRAINT_NAME "
   + @"	, con.CONSTRAINT_SCHEMA "
   + @"	, con.CONSTRAINT_TYPE "
   + @"    , con.TABLE_SCHEMA "
   + @"    , con.TABLE_NAME "
   + @"	, usage.COLUMN_NAME "
   + @"	, COALESCE(ref_con.UNIQUE_CONSTRAINT_SCHEMA, '') AS UNIQUE_CONSTRAINT_SCHEMA "
   + @"	, COALESCE(ref_con.UNIQUE_CONSTRAINT_NAME, '') AS UNIQUE_CONSTRAINT_NAME "
   + @"	, COALESCE(usage.ORDINAL_POSITION, -1) AS ORDINAL_POSITION "
   + @"FROM "
   + @"	INFORMATION_SCHEMA.TABLE_CONSTRAINTS con "
   + @"	LEFT JOIN INFORMATION_SCHEMA.KEY_COLUMN_USAGE usage "
   + @"		ON (con.CONSTRAINT_SCHEMA = usage.CONSTRAINT_SCHEMA "
   + @"			AND con.CONSTRAINT_NAME = usage.CONSTRAINT_NAME) "
   + @"    LEFT OUTER JOIN INFORMATION_SCHEMA.REFERENTIAL_CONSTRAINTS ref_con "
   + @"        ON (con.CONSTRAINT_SCHEMA = ref_con.CONSTRAINT_SCHEMA "
   + @"            AND con.CONSTRAINT_NAME = ref_con.CONSTRAINT_NAME) ";


            // Ordering by name and then position keeps the columns of a multi-column constraint
            // together and in key order.
            return sql + GetWhereClause(includedSchemas, includedTables, "con.TABLE_SCHEMA", "con.TABLE_NAME")
                 + @"ORDER BY  "
                 + @"	  con.CONSTRAINT_NAME "
                 + @"	, usage.ORDINAL_POSITION ";
        }
        protected override string RetrieveIndexSql(IEnumerable<string> includedSchemas, IEnumerable<string> includedTables)
        {

            // INDEX_IGNORE_DUP_KEY and FILTER_DEFINITION are fixed values here, not read from the
            // catalog.
            string sql = @"SELECT " +
                    @"      ix.INDEXNAME AS INDEX_NAME " +
                    @"    , ixp.fill_factor AS INDEX_FILL_FACTOR " +
                    @"    , 0 AS INDEX_IGNORE_DUP_KEY " +
                    @"    , ixr.indisunique AS INDEX_IS_UNIQUE " +
                    @"    , ixr.indisclustered as INDEX_IS_CLUSTERED " +
                    @"    , ix.SCHEMANAME AS SCHEMA_NAME " +
                    @"    , ix.TABLENAME AS TABLE_NAME  " +
                    @"    , NULL AS FILTER_DEFINITION  " +

            @"    FROM (" +
            @"    SELECT relname, relfilenode , substr(ro, length('fillfactor=')+1)::integer as fill_factor" +
            @"    FROM pg_class as t" +
            @"    CROSS JOIN LATERAL unnest(coalesce(t.reloptions, '{null}'::text[])) AS ro" +
            @"    WHERE ro ~ 'fillfactor=.*' or ro IS null" +
            @"    ) as ixp" +
            @"    JOIN pg_indexes ix ON ix.indexname = ixp.RELNAME" +
            @"    JOIN pg_index ixr ON ixr.INDEXRELID = ixp.relfilenode" + GetWhereClause(includedSchemas, includedTables, "ix.SCHEMANAME", "ix.TABLENAME");

            return sql;
        }
        /// <summary>
        /// WITH ORDINALITY numbers the indkey entries from 1, but indoption is indexed from 0,
        /// hence k.ord - 1. Bit 1 of an indoption entry marks a descending column. For (a, b DESC)
        /// INCLUDE (c), indnkeyatts is 2: a is ascending, b gets COLUMN_IS_ASC 0, and c at ord 3 is
        /// included. Expression entries have attnum 0, find no pg_attribute row and drop out.
        /// </summary>
        protected override string RetrieveIndexColumnsSql(string schemaName, string tableName, string indexName)
        {
            // The names are the parameters schema, table and index that AddIndexColumnsParameters
            // binds. Rows come in index key order, included columns after the key columns.
            return @"SELECT " +
                    @"      i.relname AS INDEX_NAME " +
                    @"    , CASE WHEN k.ord > ix.indnkeyatts THEN 1 ELSE 0 END AS COLUMN_IS_INCLUDED " +
                    @"    , a.attname AS COLUMN_NAME " +
                    @"    , t.relname AS TABLE_NAME " +
                    @"    , n.nspname AS SCHEMA_NAME " +
                    @"    , CASE WHEN (ix.indoption[k.ord - 1] & 1) = 1 THEN 0 ELSE 1 END AS COLUMN_IS_ASC " +
                    @"    FROM pg_index ix" +
                    @"    JOIN pg_class i ON i.oid = ix.indexrelid" +
                    @"    JOIN pg_class t ON t.oid = ix.indrelid" +
                    @"    JOIN pg_namespace n ON n.oid = t.relnamespace" +
                    @"    CROSS JOIN LATERAL unnest(ix.indkey) WITH ORDINALITY AS k(attnum, ord)" +
                    @"    JOIN pg_attribute a ON a.attrelid = t.oid AND a.attnum = k.attnum" +
                    @"    WHERE n.nspname = @schema AND t.relname = @table AND i.relname = @index" +
                    @"    ORDER BY k.ord";
        }
        /// <summary>
        /// The three values are bound in the order schema, table, index, each as a string.
        /// </summary>
        protected override void AddIndexColumnsParameters(IDbCommand command, string schemaName, string tableName, string indexName)
        {
            // Parameters are named without a prefix, as the base class names "schema" and "table";
            // the SQL refers to them as @schema, @table and @index.
            foreach (var parameter in new[] { Tuple.Create("schema", schemaName), Tuple.Create("table", tableName), Tuple.Create("index", indexName) })
            {
                IDbDataParameter dbParameter = command.CreateParameter();
                dbParameter.ParameterName = parameter.Item1;
                dbParameter.DbType = DbType.String;
                dbParameter.Value = parameter.Item2;
                command.Parameters.Add(dbParameter);
            }
        }
        protected override string RetrieveViewSql(IEnumerable<string> includedSchemas, IEnumerable<string> includedTables)
        {

            // Only the schema filter is applied. Views are not narrowed by the table list.
            // OPAQUE_METADATA, CHECK_OPTION and SCHEMA_BOUND are fixed values.
            string sql = @"SELECT " +
                             @"     ix.VIEWNAME AS TABLE_NAME  " +
                             @"    , ix.SCHEMANAME AS TABLE_SCHEMA " +
                             @"    , 0 AS OPAQUE_METADATA " +
                             @"    , 0 AS CHECK_OPTION " +
                             @"    , 1 as SCHEMA_BOUND " +
                             @"   , ix.definition AS DEFINITION " +
                             @"    FROM pg_views ix" +
                            GetWhereClause(includedSchemas, null, "ix.SCHEMANAME", null);
            return sql;
        }



        /// <summary>
        /// When excludeViews is set, the inner join to information_schema.tables keeps only columns
        /// whose table is a base table.
        /// </summary>
        public override string GetAllTableColumnsSql(IEnumerable<string> includedSchemas, IEnumerable<string> includedTables, bool excludeViews)
        {
            StringBuilder ret = new StringBuilder();
            ret.AppendLine("SELECT ");
            ret.AppendLine("c.TABLE_NAME AS TABLE_NAME");
            ret.AppendLine(", c.TABLE_SCHEMA AS SCHEMA_NAME");
            ret.AppendLine(", 0 AS DATA_COMPRESSION"); //data_compression
            ret.AppendLine(", c.ORDINAL_POSITION AS COLUMN_ID");
            ret.AppendLine(", c.COLUMN_NAME AS COLUMN_NAME");
            // No numeric type id is read, so every row gets -1. DATA_TYPE carries the type name
            // instead.
            ret.AppendLine(", -1 AS DATA_TYPE_ID");
            ret.AppendLine(", c.DATA_TYPE AS DATA_TYPE");
            ret.AppendLine(", c.CHARACTER_MAXIMUM_LENGTH AS DATA_LENGTH");
            // Date and time columns have no numeric precision, so their fractional-second
            // precision fills DATA_PRECISION.
            ret.AppendLine(", COALESCE (c.NUMERIC_PRECISION, c.DATETIME_PRECISION) AS DATA_PRECISION");
            ret.AppendLine(", c.NUMERIC_SCALE AS DATA_SCALE");
            ret.AppendLine(", CASE WHEN UPPER(c.IS_NULLABLE) = 'NO' THEN 0 ELSE 1 END AS NULLABLE");
            ret.AppendLine(", c.COLUMN_DEFAULT AS COLUMN_DEFAULT");
            // Only defaults that start with nextval, such as the nextval('seq'::regclass) default
            // of a serial column, mark a column as auto-increment.
            ret.AppendLine(", CASE WHEN c.COLUMN_DEFAULT LIKE 'nextval%' THEN 1");
            ret.AppendLine("ELSE 0");
            ret.AppendLine("END AS IsAutoIncrement");
            ret.AppendLine("FROM information_schema.columns c");
            if (excludeViews)
                ret.AppendLine("JOIN information_schema.tables t ON t.TABLE_SCHEMA = c.TABLE_SCHEMA AND t.TABLE_NAME = c.TABLE_NAME AND t.TABLE_TYPE = 'BASE TABLE'");
            ret.Append(GetWhereClause(includedSchemas, includedTables, "c.TABLE_SCHEMA", "c.TABLE_NAME"));
            // GetTableColumns starts a new table whenever the schema or table name changes, so
            // each table's rows must come together, in column order.
            ret.Append(" ORDER BY c.TABLE_SCHEMA, c.TABLE_NAME, c.ORDINAL_POSITION");
            return ret.ToString();

        }
        /// <summary>
        /// The two "?" placeholders take the schema name first and the table name second.
        /// </summary>
        protected override string PopulateColumnDefaultSql()
        {
            return "SELECT "
                +"    t.COLUMN_DEFAULT, t.TABLE_SCHEMA, t.TABLE_NAME, t.COLUMN_NAME "
                +"FROM INFORMATION_SCHEMA.COLUMNS t "
                + string.Format(CultureInfo.InvariantCulture, "WHERE t.TABLE_SCHEMA = {0}", "?")

                + string.Format(CultureInfo.InvariantCulture, " AND t.TABLE_NAME = {0}", "?");
        }

        protected override string GetDatabaseSummarySql(bool excludeViews)
        {
            // IS_VIEW is 0 only for 'BASE TABLE'. Views and any other table type get 1.
            string sql = @"SELECT TABLE_SCHEMA AS SCHEMA_NAME, TABLE_NAME, (CASE WHEN TABLE_TYPE = 'BASE TABLE' THEN 0 ELSE 1 END) AS IS_VIEW FROM INFORMATION_SCHEMA.TABLES";
            if (excludeViews)
                sql += " WHERE TABLE_TYPE = 'BASE TABLE'";
            sql += " ORDER BY TABLE_SCHEMA, TABLE_NAME";
            return sql;
        }

        /// <summary>
        /// The placeholder count depends on the filter. There is always one for the schema, and a
        /// second LIKE placeholder only when tableFilter is not blank. Values must be bound in that
        /// order.
        /// </summary>
        protected override string GetTableListSql(string schemaName, string tableFilter, bool excludeViews)
        {
            string sql = string.Format(CultureInfo.InvariantCulture, @"SELECT TABLE_NAME FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_SCHEMA = {0}", "?");

            if (!tableFilter.IsNullOrWhiteSpace())
                sql += string.Format(CultureInfo.InvariantCulture, " AND TABLE_NAME LIKE {0}", "?");
            if (excludeViews)
                sql += " AND TABLE_TYPE = 'BASE TABLE'";
            sql += " ORDER BY TABLE_SCHEMA, TABLE_NAME";
            return sql;
        }

        protected override string GetSchemaListSql(string schemaFilter)
        {
            // DISTINCT is needed because every table repeats its schema. Schemas without tables or
            // views do not appear.
            string sql = @"SELECT DISTINCT TABLE_SCHEMA FROM INFORMATION_SCHEMA.TABLES";
            if (!schemaFilter.IsNullOrWhiteSpace())
                sql += string.Format(CultureInfo.InvariantCulture, " WHERE TABLE_SCHEMA LIKE {0}", "?");
            sql += " ORDER BY TABLE_SCHEMA";
            return sql;
        }

        /// <summary>
        /// Lowercasing lets names such as "BIGINT" match. Any name not listed, for example "jsonb"
        /// or "time with time zone", maps to DbType.Object.
        /// </summary>
        public override DbType? GetColumnDbType(IColumnTypeSpecification columnTypeSpecification)
        {
            switch (columnTypeSpecification.RawDataType.ToLower())
            {
                case "bigint":
                    return DbType.Int64;
                case "boolean":
                    return DbType.Boolean;
                case "bit":
                    return DbType.Boolean;
                case "bytea":
                    return DbType.Binary;
                case "character":
                case "character varying":
                    return DbType.String;
                case "date":
                    return DbType.Date;

                case "double precision":
                    return DbType.Double;
                case "integer":
                    return DbType.Int32;
                case "money":
                    return DbType.Currency;
                case "numeric":
                    return DbType.Decimal;
                case "real":
                    return DbType.Single;
                case "smallint":
                    return DbType.Int16;
                case "text":
                    return DbType.String;
                case "time without time zone":
                    return DbType.Time;
                case "timestamp":
                case "timestamp without time zone":
                    return DbType.DateTime;
                case "timestamp with time zone":
                    return DbType.DateTimeOffset;
                case "uuid":
                case "oid":
                    return DbType.Guid;
                case "xml":
                    return DbType.Xml;
                default:
                    return DbType.Object;
            }
        }
        /// <summary>
        /// The connection is closed first because its connection string is replaced on every Open,
        /// and the converted string is what Npgsql opens with.
        /// </summary>
        public override void Open()
        {
            this.CheckConnection();
            this.Connection.Close();
            this.Connection.ConnectionString = GetNPGSQLConnectionString(this.ConnectionString);
            this.Connection.Open();
        }
        /// <summary>
        /// Missing sizes, ordinals of provider type, precision and scale become -1. A missing
        /// AllowDBNull counts as nullable. Every other missing flag counts as false.
        /// </summary>
        protected override IList<IColumnTypeSpecification> ParseCommandSchemaTable(DataTable schemaTable, int? timeOut)
        {
            List<IColumnTypeSpecification> results = new List<IColumnTypeSpecification>();
            results.AddRange(
                        from DataRow row in schemaTable.Rows
                        select
                        new ColumnTypeSpecification(this,
                                (string)row["ColumnName"],
                                (int)row["ColumnOrdinal"],
                                row.IsNull("DataType") ? null : (Type)row["DataType"],
                                row.IsNull("ProviderType") ? -1 : row["ProviderType"].SafeConvertInt32(),
                                (!row.IsNull("IsLong") && row["IsLong"].SafeConvertBoolean()),
                                row.IsNull("ColumnSize") ? -1 : row["ColumnSize"].SafeConvertInt32(),
                                row.IsNull("NumericPrecision") ? -1 : row["NumericPrecision"].SafeConvertInt32(),
                                row.IsNull("NumericScale") ? -1 : row["NumericScale"].SafeConvertInt32(),
                                (row.IsNull("AllowDBNull") || row["AllowDBNull"].SafeConvertBoolean()),
                                (!row.IsNull("IsRowVersion") && row["IsRowVersion"].SafeConvertBoolean()),
                                (!row.IsNull("IsUnique") && row["IsUnique"].SafeConvertBoolean()),
                                (!row.IsNull("IsKey") && row["IsKey"].SafeConvertBoolean()),
                                (!row.IsNull("IsReadOnly") && row["IsReadOnly"].SafeConvertBoolean()),
                                false,
                                (!row.IsNull("IsAutoIncrement") && row["IsAutoIncrement"].SafeConvertBoolean()), string.Empty, null, row.IsNull("DataTypeName") ? null : (string)row["DataTypeName"]));
            return results;
        }
        /// <summary>
        /// For example, "Provider=X;Data Source=db1;User ID=u;Initial Catalog=sales" becomes
        /// Host=db1, Username=u and Database=sales. Provider is removed, and SslMode=Prefer is
        /// added because neither SslMode nor Ssl is present.
        /// </summary>
        private string GetNPGSQLConnectionString(string connectionString)
        {
            DbConnectionStringBuilder npgsqlConnectionString = new DbConnectionStringBuilder();

            // The connection string may arrive with quotes HTML-encoded as "&quot;"; they are
            // decoded before parsing so quoted values are read as one value.
            npgsqlConnectionString.ConnectionString = connectionString.Replace("&quot;", "\"");

            // The renames must run after parsing, so that the OLE DB key names are found in the
            // builder.
            RenameNPGSQLConnectionStringKeys(npgsqlConnectionString, "Data Source", "Host");
            RenameNPGSQLConnectionStringKeys(npgsqlConnectionString, "User ID", "Username");
            RenameNPGSQLConnectionStringKeys(npgsqlConnectionString, "Initial Catalog", "Database");

            // OLE DB keys that Npgsql does not support
            npgsqlConnectionString.Remove("Extended Properties");
            npgsqlConnectionString.Remove("Provider");

            // Key lookups in DbConnectionStringBuilder ignore case, so "sslmode" or "ssl" given in
            // any casing also prevents the default from being added.
            if (!npgsqlConnectionString.ContainsKey("SslMode") && !npgsqlConnectionString.ContainsKey("Ssl"))
            {
                npgsqlConnectionString["SslMode"] = "Prefer";
            }

            return npgsqlConnectionString.ToString();
        }
        /// <summary>
        /// If the old key is absent, nothing changes. If both keys exist, the new key's value is
        /// overwritten by the old one, and then the old key is removed.
        /// </summary>
        private void RenameNPGSQLConnectionStringKeys(DbConnectionStringBuilder builder, string oldKey, string newKey)
        {
            if (builder.ContainsKey(oldKey))
            {
                var value = builder[oldKey];
                builder[newKey] = value;
                builder.Remove(oldKey);
            }
        }



    }
}
