/*
 * Reads Snowflake metadata over ODBC, building on GenericOdbcProvider. The summary and column-list
 * queries read INFORMATION_SCHEMA, and the constraint query is one that returns no rows.
 * PostProcessTable then runs SHOW COLUMNS for each table, parses the JSON in its DATA_TYPE column
 * into ShowTablesDataType, and copies the raw type name, length, precision and scale onto the
 * matching column specifications. GetColumnDbType maps that raw type name to a DbType and rewrites
 * the column's length, precision and scale, so it depends on RawDataType having been filled first;
 * without it, the result is Object.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Newtonsoft.Json;
using Ixvatro.Languages.Biml;
using Ixvatro.Utility.Database.Attributes;
using Ixvatro.Utility.Database.Specification;
using Ixvatro.Utility.Logging;

namespace Ixvatro.Utility.Database.Providers
{
    /// <summary>
    /// The DbProvider attributes tie this class to the same ODBC connection type names that the
    /// MySQL provider in this document uses.
    /// </summary>
    [DbProvider("System.Data.Odbc.OdbcConnection", null, ProviderType.Any)]
    [DbProvider("System.Data.Odbc.OdbcConnection", null, ProviderType.Odbc)]
    [DbProvider("System_Data_Odbc", null, ProviderType.Any)]
    [DbProvider("System_Data_Odbc", "SQLOLEDB", ProviderType.Any)]
    public sealed class SnowflakeOdbcProvider : GenericOdbcProvider
    {
        private const string InvariantName = "System.Data.Odbc";

        public SnowflakeOdbcProvider(string connectionString, string adoNetProvider, ConsumerType dataTypeTarget)
            : base(connectionString, adoNetProvider, dataTypeTarget)
        {
            // The base constructor runs first. This call initialises the connection again through
            // the System.Data.Odbc invariant name.
            InitializeConnection(adoNetProvider, InvariantName);
        }

        /// <summary>
        /// Wraps a name in double quotes, so orders becomes "orders". A name that already contains
        /// a double quote is rejected rather than escaped.
        /// </summary>
        protected override string QuoteIdentifier(string identifier)
        {
            if (identifier.Contains("\""))
            {
                throw new ArgumentException(
                    "Snowflake Odbc Provider does not permit double quotes to be used in identifiers",
                    "identifier");
            }

            return string.Format(System.Globalization.CultureInfo.InvariantCulture, "\"{0}\"", identifier);
        }

        protected override string GetDatabaseSummarySql(bool excludeViews)
        {
            // IS_VIEW is 0 for base tables and 1 for any other table type. The WHERE clause is
            // added only when excludeViews is true.
            var query = @"
    SELECT   TABLE_SCHEMA AS SCHEMA_NAME
	        ,TABLE_NAME
	        ,(CASE WHEN TABLE_TYPE = 'BASE TABLE' THEN 0 ELSE 1 END) AS IS_VIEW
    FROM    INFORMATION_SCHEMA.TABLES" + (excludeViews ? " WHERE TABLE_TYPE = 'BASE TABLE'" : "") + @"
    ORDER BY TABLE_SCHEMA
            ,TABLE_NAME";
            return query;
        }

        public override string GetAllTableColumnsSql(IEnumerable<string> includedSchemas, IEnumerable<string> includedTables, bool excludeViews)
        {
            // The join to TABLES is added only when views are excluded; without it, every row of
            // COLUMNS is returned, views included. COLUMN_DEFAULT is always an empty string and
            // DATA_TYPE_ID is always 0. DATA_LENGTH comes from the octet length, while CHAR_LENGTH
            // comes from the character length.
            var query = @"
    SELECT   c.TABLE_SCHEMA AS ""SCHEMA_NAME""
	        ,c.TABLE_NAME AS ""TABLE_NAME""
	        ,0 AS ""DATA_COMPRESSION""
	        ,c.COLUMN_NAME AS ""COLUMN_NAME""
	        ,c.ORDINAL_POSITION AS ""COLUMN_ID""
	        ,0 AS ""DATA_TYPE_ID""
	        ,c.DATA_TYPE AS ""DATA_TYPE""
	        ,c.CHARACTER_MAXIMUM_LENGTH AS ""CHAR_LENGTH""
	        ,c.NUMERIC_PRECISION AS ""DATA_PRECISION""
	        ,c.NUMERIC_SCALE AS ""DATA_SCALE""
	        ,CASE WHEN c.IS_NULLABLE = 'YES' THEN 1 ELSE 0 END AS ""NULLABLE""
	        ,c.CHARACTER_OCTET_LENGTH AS ""DATA_LENGTH""
	        ,'' AS ""COLUMN_DEFAULT""
            ,CASE WHEN c.IS_IDENTITY = 'YES' THEN 1 ELSE 0 END AS ""IsAutoIncrement""
    FROM    INFORMATION_SCHEMA.COLUMNS c" + (excludeViews ? " JOIN INFORMATION_SCHEMA.TABLES t ON c.TABLE_SCHEMA = t.TABLE_SCHEMA AND c.TABLE_NAME = t.TABLE_NAME AND t.TABLE_TYPE = 'BASE TABLE'" : "") + this.GetWhereClause(includedSchemas, includedTables, "c.TABLE_SCHEMA", "c.TABLE_NAME") + @"
    ORDER BY c.TABLE_SCHEMA
	        ,c.TABLE_NAME
            ,c.ORDINAL_POSITION";
            return query;
        }

        protected override string RetrieveConstraintSql(
            IEnumerable<string> includedSchemas,
            IEnumerable<string> includedTables)
        {
            // The WHERE test is never true, so the query returns no rows and no constraints are
            // reported for Snowflake.
            return @"SELECT 1 WHERE 1=0";
        }

        protected override void PostProcessTable(
            SchemaSpecification schema,
            TableSpecification table,
            int? timeOut)
        {
            // A null table is skipped. A null schema name is formatted as an empty string.
            if (table != null)
            {
                // Snowflake returns everything as character ( varchar ). We need to get types and any length, precision and scale that should be mapped in the pipeline. 
                LogEvent logEvent = null;
                try
                {
                    using (var cmd = this.Connection.CreateCommand())
                    {
                        // Each embedded double quote is doubled, so a table named my"tab is sent
                        // as "my""tab" inside the quoted identifier.
                        cmd.CommandText = string.Format(System.Globalization.CultureInfo.CurrentCulture, "SHOW COLUMNS IN TABLE \"{0}\".\"{1}\"", schema.Name?.Replace("\"", "\"\""), table.Name?.Replace("\"", "\"\""));
                        // With no timeout given, the command keeps its default timeout.
                        if (timeOut.HasValue) cmd.CommandTimeout = timeOut.Value;

                        logEvent = LoggingManager.TryDefaultLogStart(cmd);

                        using (var reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                var columnName = reader["COLUMN_NAME"].ToString().Trim();
                                // DATA_TYPE holds a JSON object. Any field missing from it leaves
                                // the matching int at 0.
                                var rawDataType = JsonConvert.DeserializeObject<ShowTablesDataType>(reader["DATA_TYPE"].ToString().Trim());
                                // Names are matched without regard to case, and rows with no
                                // matching column are ignored. For example, JSON with type FIXED,
                                // precision 10 and scale 2 sets RawDataType to FIXED, Precision to
                                // 10 and Scale to 2 on the matching column.
                                var col = table.Columns.FirstOrDefault(i => string.Equals(i.Name, columnName, StringComparison.OrdinalIgnoreCase));
                                if (col != null)
                                {
                                    // These values overwrite whatever the INFORMATION_SCHEMA query
                                    // had set for the column.
                                    col.RawDataType = rawDataType.type;
                                    col.Length = rawDataType.length;
                                    col.Precision = rawDataType.precision;
                                    col.Scale = rawDataType.scale;
                                }
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    // Nothing to do
                }
                finally
                {
                    logEvent.LogEnd();
                }
            }
        }

        /// <summary>
        /// Sets length, precision and scale back onto the specification whenever RawDataType is
        /// present, even for raw types it does not recognise; those keep their values and map to
        /// Object.
        /// </summary>
        public override System.Data.DbType? GetColumnDbType(IColumnTypeSpecification columnTypeSpecification)
        {
            if (columnTypeSpecification.RawDataType != null)
            {
                int precision = columnTypeSpecification.Precision;
                int scale = columnTypeSpecification.Scale;
                int length = columnTypeSpecification.Length;
                DbType dbType = System.Data.DbType.Object;

                switch (columnTypeSpecification.RawDataType)
                {
                    // Date, time and float types carry no length, so it is set to 0, while
                    // precision and scale pass through.
                    case "TIMESTAMP_TZ":
                        length = 0;
                        dbType = System.Data.DbType.DateTimeOffset;
                        break;
                    case "TIME":
                        length = 0;
                        dbType = System.Data.DbType.Time;
                        break;
                    case "TIMESTAMP_NTZ":
                        length = 0;
                        dbType = System.Data.DbType.DateTime2;
                        break;
                    case "REAL":
                        length = 0;
                        dbType = System.Data.DbType.Double;
                        break;
                    case "DATE":
                        length = 0;
                        dbType = System.Data.DbType.Date;
                        break;
                    case "BINARY":
                        precision = -1;
                        scale = -1;
                        // Anything over 8000 becomes -1, the unbounded marker, so TEXT with length
                        // 16777216 ends up at -1 while a length of 100 stays at 100.
                        length = length > 8000 ? -1 : length;
                        dbType = System.Data.DbType.Binary;
                        break;
                    case "BOOLEAN":
                        length = 0;
                        precision = -1;
                        scale = -1;
                        dbType = System.Data.DbType.Boolean;
                        break;
                    case "TEXT":
                        length = length > 8000 ? -1 : length;
                        dbType = System.Data.DbType.AnsiString;
                        break;
                    case "FIXED":
                        // FIXED keeps the precision and scale taken from SHOW COLUMNS, for example
                        // 38 and 0, and only its length is cleared.
                        length = 0;
                        dbType = System.Data.DbType.Decimal;
                        break;
                }

                columnTypeSpecification.Precision = precision;
                columnTypeSpecification.Scale = scale;
                columnTypeSpecification.Length = length;

                return dbType;
            }
            // Without a raw type from SHOW COLUMNS, the column is left unchanged and treated as
            // Object.
            return DbType.Object;
        }

        /// <summary>
        /// The shape of the JSON found in the DATA_TYPE column of SHOW COLUMNS; Json.NET fills each
        /// property from the key of the same name.
        /// </summary>
        public class ShowTablesDataType
        {
            public string type { get; set; }
            public int length { get; set; }
            public int byteLength { get; set; }
            public int precision { get; set; }
            public int scale { get; set; }
            public bool nullable { get; set; }
        }
    }
}
