using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using System.Text;
using Ixvatro.Utility.DataType;
using Ixvatro.Utility.Database;
using Ixvatro.Utility.Database.Specification;
using Ixvatro.Utility.Logging;
using Ixvatro.Utility.Extensions;

namespace Ixvatro.Utility.Database.Providers
{
    /// <summary>
    /// Teradata provider.  Properly handles schema and table filtering, which the SqlClientProvider does not do at time of writing.
    /// Has additional optimizations and customizations of the Teradata experience. 
    /// </summary>
    [DbProvider("System.Data.Odbc.OdbcConnection", "Teradata", ProviderType.Odbc)]
    public sealed class TeradataAttunityProvider : DatabaseProvider
    {
        private const string InvariantName = "System.Data.Odbc";

        /// <summary>
        /// Initializes a new instance of the TeradataAttunityProvider class.
        /// </summary>
        /// <param name="connectionString">The connection string.</param>
        /// <param name="adoNetProvider">The ADO.Net provider.</param>
        /// <param name="dataTypeTarget">The target data access technology that the Column Specifications should be translated for.</param>
        public TeradataAttunityProvider(string connectionString, string adoNetProvider, ConsumerType dataTypeTarget)
            : base(connectionString, adoNetProvider, dataTypeTarget)
        {
            // The provider named by the caller is tried first, and the ODBC invariant name only
            // when that gives no connection.
            InitializeConnection(adoNetProvider, null);

            if (this.Connection == null)
            {
                InitializeConnection(adoNetProvider, InvariantName);
            }
            else if (connectionString.IndexOf("dbcname", StringComparison.OrdinalIgnoreCase) > -1)
            {
                // The source builder uses ODBC parsing rules, since its constructor is passed
                // true. This lets it read the driver-style keys dbcname, uid and pwd.
                DbConnectionStringBuilder srcBuilder = new DbConnectionStringBuilder(true) { ConnectionString = ConnectionString };
                DbConnectionStringBuilder dstBuilder = new DbConnectionStringBuilder();
                // The driver-style keys are translated into generic Data Source, User ID and
                // Password keys, and any other keys in the original string are dropped.
                dstBuilder.Add("Data Source", srcBuilder["dbcname"]);
                dstBuilder.Add("User ID", srcBuilder["uid"]);
                dstBuilder.Add("Password", srcBuilder["pwd"]);

                // This replaces the stored connection string only, after InitializeConnection has
                // already run with the original.
                ConnectionString = dstBuilder.ConnectionString;
            }
        }

        /// <summary>
        /// Quotes the identifier.
        /// </summary>
        /// <param name="identifier">The identifier.</param>
        /// <returns>An identifier with quotes around it.</returns>
        protected override string QuoteIdentifier(string identifier)
        {
            // Quotes are rejected here instead of being doubled the way EscapeIdentifierPart does.
            // Callers must pass identifiers without any double quote character.
            if (identifier.Contains(@"""")) 
            {
                throw new ArgumentException("Teradata Odbc Provider does not permit double quotes to be used in identifiers", "identifier");
            }           

            return string.Format(CultureInfo.InvariantCulture, "\"{0}\"", identifier);
        }

        /// <summary>
        /// Retrieves the constraint sql.
        /// </summary>
        /// <param name="includedSchemas">The schemas we want to include. If empty, all tables (filtered by the included tables) will be returned</param>
        /// <param name="includedTables">The tables.</param>
        /// <returns>SQL that will return a resultset containing information about the constraints.</returns>
        protected override string RetrieveConstraintSql(IEnumerable<string> includedSchemas, IEnumerable<string> includedTables)
        {
            return
              "SELECT "
            + "\t  con.IndexName AS CONSTRAINT_NAME "
            + "    , con.DatabaseName AS CONSTRAINT_SCHEMA "
            + "    , CASE con.IndexType "
            + "\t    WHEN 'P' THEN 'PRIMARY KEY' "
            + "\t    WHEN 'Q' THEN 'PRIMARY KEY' "
            + "\t    WHEN 'U' THEN 'UNIQUE KEY' "
            + "\t    WHEN 'R' THEN 'FOREIGN KEY' "
            + "\t    ELSE '' "
            + "\t  END AS CONSTRAINT_TYPE "
            + "    , con.DatabaseName AS TABLE_SCHEMA "
            + "    , con.TableName AS TABLE_NAME "
            + "\t, con.ColumnName AS COLUMN_NAME "
            + "\t, con.DatabaseName AS UNIQUE_CONSTRAINT_SCHEMA "
            + "\t, con.IndexName AS UNIQUE_CONSTRAINT_NAME "
            + "\t, con.ColumnPosition AS ORDINAL_POSITION "
            + "FROM DBC.IndicesVX con "
            + "WHERE con.IndexType IN ('P', 'Q') "
            + GetWhereClause(includedSchemas, includedTables, "con.DatabaseName", "con.TableName", true) 
            + "ORDER BY  "
            + "\t  con.IndexName "
            + "\t, con.ColumnPosition ";
        }

        /// <summary>
        /// SQL to load column default information in a derived table
        /// </summary>
        protected override string PopulateColumnDefaultSql()
        {
            // This takes two positional "?" parameters, bound in order: schema name first, then
            // table name.
            return
                @"SELECT DefaultValue AS ""COLUMN_DEFAULT"", DatabaseName AS ""TABLE_SCHEMA"", TableName AS ""TABLE_NAME"", ColumnName AS ""COLUMN_NAME"" " +
                @"FROM DBC.Columnsvx " +
                string.Format(CultureInfo.InvariantCulture, @"WHERE DatabaseName = {0}", "?") +
                string.Format(CultureInfo.InvariantCulture, @" AND TableName = {0}", "?");        
        }

        /// <summary>
        /// SQL used to display a summary of all schemas and tables in the database
        /// </summary>
        /// <param name="excludeViews">True if views should be excluded from the resultset.</param>
        protected override string GetDatabaseSummarySql(bool excludeViews)
        {
            // IS_VIEW is 0 only for tablekind 'T'. Every other kind, not just views, yields 1.
            string query = "SELECT DatabaseName AS SCHEMA_NAME, TableName AS TABLE_NAME, (CASE WHEN tablekind = 'T' THEN 0 ELSE 1 END) AS IS_VIEW FROM DBC.TABLESVX";

            if (excludeViews)
            {
                query += " WHERE tablekind = 'T'";
            }
            
            query += " ORDER BY DatabaseName, TableName";
            
            return query;
        }
  
        /// <summary>
        /// Gets the SQL to retrieve a list of tables belonging to a schema.
        /// </summary>
        /// <param name="schemaName">The name of the schema</param>
        /// <param name="tableFilter">Table filter.</param>
        /// <param name="excludeViews">True if views should be excluded, false otherwise.</param>
        /// <returns>SQL to generate a resultset containing a list of tables.</returns>
        protected override string GetTableListSql(string schemaName, string tableFilter, bool excludeViews)
        {
            // The first "?" is the schema name. A second "?" is added only when tableFilter is not
            // blank, so callers must bind the filter parameter only in that case.
            string query = string.Format(CultureInfo.InvariantCulture, "SELECT TableName AS TABLE_NAME FROM DBC.TABLESVX WHERE DatabaseName = {0}", "?");

            if (!tableFilter.IsNullOrWhiteSpace())
            {
                // The filter is used as a LIKE pattern, so it may contain % and _ wildcards.
                query += string.Format(CultureInfo.InvariantCulture, " AND TableName LIKE {0}", "?");
            }

            if (excludeViews)
            {
                query += " AND tablekind = 'T'";
            }

            query += " ORDER BY DatabaseName, TableName";

            return query;
        }

        /// <summary>
        /// Gets the SQL to retrieve a list of schemas in the database.
        /// </summary>
        /// <param name="schemaFilter">A filter value for the schema list: for Teradata this is the LIKE clause that is used</param>
        /// <returns>SQL to generate a resultset containing a list of schemas.</returns>
        protected override string GetSchemaListSql(string schemaFilter)
        {
            string query = "SELECT DISTINCT DatabaseName FROM DBC.TABLESVX";

            if (!schemaFilter.IsNullOrWhiteSpace())
            {
                // The "?" is added only for a non-blank filter, and the filter is bound as a LIKE
                // pattern.
                query += string.Format(CultureInfo.InvariantCulture, " WHERE DatabaseName LIKE {0}", "?");
            }

            query += " ORDER BY DatabaseName";
            return query;
        }

        /// <summary>
        /// GetAllTableColumnsSql - SQl to generate a result set from the Database containing all Columns.
        /// </summary>        
        /// <param name="includedSchemas">The schemas we want to include. If empty, all tables (filtered by the included tables) will be returned</param>
        /// <param name="includedTables">The tables to include.  If empty, all tables (filtered by the included schemas) will be returned</param>
        /// <param name="excludeViews">true if we want to exclude views</param>
        /// <returns>Query that will return the column list.</returns>
        /// <remarks>The result set should have the following columns defined:
        /// SCHEMA_NAME, TABLE_NAME, DATA_COMPRESSION, COLUMN_NAME, COLUMN_ID, DATA_TYPE_ID, DATA_TYPE, CHAR_LENGTH, DATA_PRECISION, DATA_SCALE, NULLABLE, DATA_LENGTH, COLUMN_DEFAULT</remarks>
        public override string GetAllTableColumnsSql(IEnumerable<string> includedSchemas, IEnumerable<string> includedTables, bool excludeViews)
        {
            StringBuilder sql = new StringBuilder();
            
            // Data Compression is disabled for Teradata Databases.
            sql.Append(@"SELECT c.DatabaseName AS ""SCHEMA_NAME"", c.TableName AS ""TABLE_NAME"", 0 AS ""DATA_COMPRESSION"", c.ColumnName AS ""COLUMN_NAME"", c.ColumnId AS ""COLUMN_ID"", c.IdColType AS ""DATA_TYPE_ID"", c.ColumnType AS ""DATA_TYPE"", c.ColumnLength AS ""CHAR_LENGTH"", c.DecimalTotalDigits AS ""DATA_PRECISION"", c.DecimalFractionalDigits AS ""DATA_SCALE"", CASE WHEN c.Nullable = 'Y' THEN CAST(1 AS BYTEINT FORMAT '9') ELSE CAST(0 AS BYTEINT FORMAT '9') END AS ""NULLABLE"", c.ColumnLength AS ""DATA_LENGTH"", c.DefaultValue AS ""COLUMN_DEFAULT"", 0 AS ""IsAutoIncrement""");
            sql.Append(" FROM dbc.columnsvx c");

            if (excludeViews)
            {
                // The join keeps only real tables, tablekind 'T'.
                sql.Append(" JOIN DBC.tablesvx t ON c.DatabaseName = t.DatabaseName AND c.TableName = t.TableName AND t.tablekind = 'T'");
            }
            else
            {
                // The join keeps tables and views only. Other object kinds listed in the columns
                // view are left out.
                sql.Append(" JOIN DBC.tablesvx t ON c.DatabaseName = t.DatabaseName AND c.TableName = t.TableName AND (t.tablekind = 'T' OR t.tablekind = 'V')");
            }

            sql.Append(this.GetWhereClause(includedSchemas, includedTables, "c.DatabaseName", "c.TableName"));

            sql.Append(" ORDER BY c.DatabaseName, c.TableName, c.ColumnId");

            return sql.ToString();
        }

        /// <summary>
        /// Optional post-processing steps to perform on a table specification.  This is useful for cleaning up or correcting data.
        /// </summary>
        /// <param name="schema">The target schema.</param>
        /// <param name="table">The table that we should post-process.</param>
        /// <param name="timeOut">Command execution timeout in seconds.</param>
        protected override void PostProcessTable(SchemaSpecification schema, TableSpecification table, int? timeOut)
        {
            // A null table is ignored, with no query sent.
            if (table == null)
            {
                return;
            }
                        
            LogEvent logEvent = null;

            try
            {
                using (IDbCommand command = this.Connection.CreateCommand())
                {
                    // HELP COLUMN with ".*" returns one row per column of the table. The names are
                    // quoted and any embedded quotes are doubled.
                    command.CommandText = string.Format(CultureInfo.CurrentCulture, "HELP COLUMN \"{0}\".\"{1}\".*", EscapeIdentifierPart(schema.Name), EscapeIdentifierPart(table.Name));

                    if (timeOut != null)
                    {
                        command.CommandTimeout = (int)timeOut;
                    }

                    logEvent = LoggingManager.TryDefaultLogStart(command);

                    using (IDataReader dr = command.ExecuteReader())
                    {
                        int colMaxLength = dr.GetOrdinal("Max Length");
                        int colPrecision = dr.GetOrdinal("Decimal Total Digits");
                        int colScale = dr.GetOrdinal("Decimal Fractional Digits");
                        int colCharType = dr.GetOrdinal("Char Type");

                        while (dr.Read())
                        {
                            string colName = dr["Column Name"].ToString().Trim();
                            string colType =  dr["Type"].ToString().Trim();
                            string nullable = dr["Nullable"].ToString().Trim();
                            string format = dr["Format"].ToString().Trim();
                           
                            // Names are matched case-insensitively. Rows for columns that are not
                            // in the specification are skipped.
                            IColumnTypeSpecification column = table.Columns.FirstOrDefault(i => string.Equals(i.Name, colName, StringComparison.OrdinalIgnoreCase));

                            if (column != null)
                            {
                                // Since we get date info with the time attached, we need to munge that data
                                column.RawDataType = ((colType == "I" || colType == "F") && format.IndexOf("99:99:99") > -1) ? "AT" : colType;
                                column.IsNullable = string.Equals(nullable, "Y", StringComparison.OrdinalIgnoreCase);

                                // When a field is null, the value already on the column is kept.
                                if (!dr.IsDBNull(colMaxLength))
                                {
                                    column.Length = Convert.ToInt32(dr.GetValue(colMaxLength));
                                }

                                if (!dr.IsDBNull(colPrecision))
                                {
                                    column.Precision = Convert.ToInt32(dr.GetValue(colPrecision));
                                }

                                if (!dr.IsDBNull(colScale))
                                {
                                    column.Scale = Convert.ToInt32(dr.GetValue(colScale));
                                }

                                if (!dr.IsDBNull(colCharType))
                                {
                                    try
                                    {
                                        // The character type is stored as a boxed int, which
                                        // GetColumnDbType and ConvertToSsisDataType later unbox
                                        // directly.
                                        column.KeyValuePairs["TeradataCharType"] = Convert.ToInt32(dr.GetValue(colCharType));
                                    }
                                    catch (Exception)
                                    {
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                logEvent.LogEnd();
            }  
        }

        /// <summary>
        /// Normalizes the Length/Precision/Scale on a column after it's data type is retrieved. Some data types
        /// like "varchar" contain enormous lengths, which is undesirable for code generation.  This routine will
        /// have the option to turn these into a "MAX" type value (for SQL Server)
        /// </summary>
        /// <param name="column">The column.</param>
        protected override void CleanUpLengthPrecisionScale(IColumnTypeSpecification column)
        {
            switch (column.DataType)
            {
                case DbType.AnsiString:
                case DbType.Binary:
                case DbType.AnsiStringFixedLength:
                    // Lengths over 8000 become -1, which stands for an unbounded (MAX) type. For
                    // example, 10000 becomes -1 and 8000 is kept.
                    if (column.Length > 8000)
                    {
                        column.Length = -1;
                    }   

                    column.Precision = -1;
                    column.Scale = -1;
                    break;
                case DbType.String:
                case DbType.StringFixedLength:
                    // For Unicode types the limit is 4000 characters. For example, 4001 becomes
                    // -1.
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
                    // Out-of-range fractional precision is set to 7. For example, -1 or 9 become
                    // 7, while 0 to 7 are kept.
                    if (column.Scale < 0 || column.Scale > 7)
                    {
                        column.Scale = 7;
                    }

                    column.Length = 0;
                    column.Precision = -1;
                    break;
                case DbType.Decimal:
                case DbType.VarNumeric:
                    // Decimals keep their precision and scale, and only the length is cleared.
                    column.Length = 0;
                    break;
                case DbType.Double:
                case DbType.Single:
                    column.Length = 0;
                    column.Scale = -1;
                    break;
            }
        }

        /// <summary>
        /// Gets the column DbType from the DataType in the ColumnType specification. This is useful when we do not already have a ADO DbType (such as working with
        /// a scripting toolset that provides the DataType as SSIS or SQL, not ADO).
        /// </summary>
        /// <param name="columnTypeSpecification">The column for which we want to retrieve the DbType.</param>
        /// <returns>DbType for the column.</returns>
        public override DbType? GetColumnDbType(IColumnTypeSpecification columnTypeSpecification)
        {
            // A column without a raw Teradata type is mapped to Object.
            if (columnTypeSpecification.RawDataType != null)
            {
                int precision = columnTypeSpecification.Precision;
                int scale = columnTypeSpecification.Scale;
                int length = columnTypeSpecification.Length;
                int? teradataCharType = null;

                object charTypeObj;
                if (columnTypeSpecification.KeyValuePairs.TryGetValue("TeradataCharType", out charTypeObj))
                {
                    // This is a direct unbox, so the stored value must be a boxed int.
                    teradataCharType = (int)charTypeObj;
                }

                // The conversion may change length, precision and scale through ref, and the
                // adjusted values are written back to the column.
                DbType dbType = DataTypeConversion.ToDbTypeFromTeradataDataType(columnTypeSpecification.RawDataType, columnTypeSpecification.SizeInBytes, ref length, ref precision, ref scale, teradataCharType);
                columnTypeSpecification.Precision = precision;
                columnTypeSpecification.Scale = scale;
                columnTypeSpecification.Length = length;

                return dbType;
            }

            return DbType.Object;
        }

        /// <summary>
        /// Parses the command schema table.
        /// </summary>
        /// <param name="schemaTable">The schema table we are parsing.</param>
        /// <param name="timeOut">Command execution timeout in seconds.</param>
        /// <returns>A collection of ColumnTypeSpecifications</returns>
        /// <remarks>An important note about spelling; in this case, we use "Param" rather than Parameter as this usually refers to a SQL stored procedure parameter.</remarks>
        protected override IList<IColumnTypeSpecification> ParseCommandSchemaTable(DataTable schemaTable, int? timeOut)
        {
            List<IColumnTypeSpecification> columns = new List<IColumnTypeSpecification>();

            foreach (DataRow dr in schemaTable.Rows)
            {
                // A null in the schema table becomes -1 for sizes and counts and false for flags.
                // The exception is a null AllowDBNull, which counts as nullable.
                ColumnTypeSpecification column = new ColumnTypeSpecification(this, 
                    (string)dr["ColumnName"], 
                    (int)dr["ColumnOrdinal"],
                    (Type)dr["DataType"],
                    (dr.IsNull("ProviderType")) ? -1 : DatabaseHelpers.SafeConvertInt32(dr["ProviderType"]), 
                    !dr.IsNull("IsLong") && DatabaseHelpers.SafeConvertBoolean(dr["IsLong"]),
                    (dr.IsNull("ColumnSize")) ? -1 : DatabaseHelpers.SafeConvertInt32(dr["ColumnSize"]),
                    (dr.IsNull("NumericPrecision")) ? -1 : DatabaseHelpers.SafeConvertInt32(dr["NumericPrecision"]),
                    (dr.IsNull("NumericScale")) ? -1 : DatabaseHelpers.SafeConvertInt32(dr["NumericScale"]),
                    dr.IsNull("AllowDBNull") || DatabaseHelpers.SafeConvertBoolean(dr["AllowDBNull"]),
                    !dr.IsNull("IsRowVersion") && DatabaseHelpers.SafeConvertBoolean(dr["IsRowVersion"]),
                    !dr.IsNull("IsUnique") && DatabaseHelpers.SafeConvertBoolean(dr["IsUnique"]),
                    !dr.IsNull("IsKey") && DatabaseHelpers.SafeConvertBoolean(dr["IsKey"]),
                    !dr.IsNull("IsReadOnly") && DatabaseHelpers.SafeConvertBoolean(dr["IsReadOnly"]),
                    false, // IsLocked,
                    !dr.IsNull("IsAutoIncrement") && DatabaseHelpers.SafeConvertBoolean(dr["IsAutoIncrement"]),
                    string.Empty, // BaseCollation,
                    (string)null // XmlSchemaCollection
                );

                // If we are dealing with unbounded types we have to give TPT a little help and get the actual information
                if (column.ProviderType == 390 /* Clob */ || column.ProviderType == 130 /* String */)
                {
                    string baseSchema = dr.IsNull("BaseSchemaName") ? null : (string)dr["BaseSchemaName"];
                    string baseTable = dr.IsNull("BaseTableName") ? null : (string)dr["BaseTableName"];
                    string baseColumn = dr.IsNull("BaseColumnName") ? null : (string)dr["BaseColumnName"];

                    // All three base names are needed to address a single column. Computed or
                    // expression columns without them are left without a character type.
                    if (baseSchema != null && baseTable != null && baseColumn != null)
                    {
                        // The query text is stored on the column itself, which makes it the marker
                        // that SetTeradataCharTypes uses to pick columns.
                        column.KeyValuePairs["TeradataHelpColumnQuery"] = string.Format(CultureInfo.CurrentCulture, "HELP COLUMN \"{0}\".\"{1}\".\"{2}\"", EscapeIdentifierPart(baseSchema), EscapeIdentifierPart(baseTable), EscapeIdentifierPart(baseColumn));
                    }
                }

                columns.Add(column);
            }

            // Retrieve the Teradata char types for the unbounded columns
            this.SetTeradataCharTypes(columns, timeOut);
            
            return columns;
        }

        /// <summary>
        /// To Create metadata document like Biml, each provides needs to determine the best way to relate its column types to SSIS types.
        /// Sometimes you have a data provider that can handle widening conversions, other times maybe you are required to use more
        /// narrow matching types.  Most will leave the precision, scale and length untouched, however for some providers these values
        /// may be the place to stash area of the columns that will be used for code generation.
        /// </summary>
        /// <param name="column">The column for which we want to capture settings.</param>
        /// <param name="useRawDataTypeModifiers">Whether the source component is SSIS with one of the paper cut components installed or if it's another.</param>
        /// <returns>An SSIS data type.</returns>
        public override SsisDataType ConvertToSsisDataType(IColumnTypeSpecification column, bool useRawDataTypeModifiers)
        {
            switch (column.ProviderType)
            {
                // Character Types
                case 110: // Char
                case 380: // Char
                    return SsisDataType.Binary;
                case 150: // CharV
                case 410: // CharV
                    column.Precision = 0;
                    column.Scale = 0;
                    return SsisDataType.Date;
                case 160: // VarChar
                case 460: // VarChar
                    return SsisDataType.Numeric;
                case 170: // Decimal
                    column.Precision = 0;
                    column.Scale = 0;
                    return SsisDataType.Double;

                // Binary Types
                case 120: // Binary
                    return SsisDataType.SByte;

                case 330: // Float
                    return SsisDataType.Int16;
                case 190: // Double
                    return SsisDataType.Int32;

                // Date/Time
                case 90: // Date
                    return SsisDataType.Int32;

                case 130: // String
                case 180:
                case 390: // Clob (String)
                case 400: // VarText (String)
                case 480: // XML
                    // String-like types are capped at 8000. For example, a length of 64000 becomes
                    // 8000.
                    if (column.Length > 8000)
                    {
                        column.Length = 8000;
                    }
                    // A Teradata char type of 2 marks Unicode data. Any other value, or none,
                    // gives an ANSI string.
                    if (column.KeyValuePairs.ContainsKey("TeradataCharType") && (int)column.KeyValuePairs["TeradataCharType"] == 2 /* UNICODE */)
                    {
                        if (column.Length > 4000)
                        {
                            column.Length = 4000;
                        }
                        return SsisDataType.UnicodeString;
                    }
                    return SsisDataType.AnsiString;
                case 200:
                case 210:
                case 220:
                case 230:
                case 240:
                case 250:
                case 260:
                case 270:
                case 280:
                case 290:
                case 300:
                case 310:
                case 320:
                    // For these codes the width comes from Precision. For example, Precision 20
                    // gives an ANSI string of length 20, with precision and scale cleared.
                    column.Length = column.Precision;
                    column.Precision = 0;
                    column.Scale = 0;
                    return SsisDataType.AnsiString;

                // Integer Types
                case 340: // Integer
                case 350: // SmallInt
                case 420: // Integer
                case 430: // SmallInt
                    // Only precision 8 with scale 0 maps to Double. Any other precision becomes an
                    // ANSI string whose length is that precision.
                    if (column.Precision == 8 && column.Scale == 0)
                    {
                        column.Precision = 0;
                        column.Scale = 0;
                        column.Length = 0;

                        return SsisDataType.Double;
                    }
                    else
                    {
                        column.Length = column.Precision;
                        column.Precision = 0;
                        column.Scale = 0;
                        return SsisDataType.AnsiString;
                    }

                case 360: // ByteInt
                case 370: // BigInt
                case 440: // BigInt
                case 450: // Real
                    column.Length = column.Precision;
                    column.Precision = 0;
                    column.Scale = 0;
                    return SsisDataType.AnsiString;

                case 100: // LongVarChar
                case 140: // LongVarBinary
                    // These types keep their mapping, but no output column is generated for them.
                    column.DoNotEmitOutputColumn = true;
                    return SsisDataType.Image;

                // Invalid
                case ushort.MaxValue: // Invalid
                    column.DoNotEmitOutputColumn = true;
                    return SsisDataType.Image;
                // Unlisted provider types map to Object.
                default:
                    return SsisDataType.Object;
            }
        }

        /// <summary>
        /// Sets the teradata char types on the columns.
        /// </summary>
        /// <param name="columns">The columns to search.</param>
        /// <param name="timeOut">Command execution timeout in seconds.</param>
        private void SetTeradataCharTypes(IList<IColumnTypeSpecification> columns, int? timeOut)
        {
            LogEvent logEvent = null;

            try
            {
                // Only columns that ParseCommandSchemaTable tagged with a stored HELP COLUMN query
                // take part. When there are none, no command is sent.
                List<IColumnTypeSpecification> criteriaColumns = columns.Where(i => i.KeyValuePairs.ContainsKey("TeradataHelpColumnQuery")).ToList();                

                if (criteriaColumns.Count > 0)
                {
                    using (IDbCommand command = this.Connection.CreateCommand())
                    {
                        // All HELP COLUMN statements are sent as one batch, joined by ";". Each
                        // statement yields its own result set, in the same order as
                        // criteriaColumns.
                        command.CommandText = string.Join(";", criteriaColumns.Select(i => i.KeyValuePairs["TeradataHelpColumnQuery"].ToString()).ToArray());

                        if (timeOut != null)
                        {
                            command.CommandTimeout = (int)timeOut;
                        }

                        // j counts rows across all result sets, not per set. Row j is matched to
                        // criteriaColumns[j], which assumes each HELP COLUMN for a single named
                        // column returns exactly one row.
                        int j = 0;

                        logEvent = LoggingManager.TryDefaultLogStart(command);

                        using (IDataReader dr = command.ExecuteReader())
                        {
                            bool moreResults = true;

                            while (moreResults)
                            {
                                // The ordinal is looked up again for each result set, because
                                // every statement in the batch returns its own schema.
                                int colCharType = dr.GetOrdinal("Char Type");

                                while (dr.Read())
                                {
                                    if (!dr.IsDBNull(colCharType))
                                    {
                                        try
                                        {
                                            // This guards against a result set producing more rows
                                            // than there are queued columns.
                                            if (criteriaColumns.Count > j && criteriaColumns[j] != null)
                                            {
                                                criteriaColumns[j].KeyValuePairs["TeradataCharType"] = Convert.ToInt32(dr.GetValue(colCharType));
                                            }
                                        }
                                        catch (Exception)
                                        {
                                        }
                                    }

                                    // The counter advances even when Char Type is null, so later
                                    // rows stay aligned with their columns.
                                    j++;
                                }

                                moreResults = dr.NextResult();
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                logEvent.LogEnd();
            }  
        }

        /// <summary>
        /// Escapes double quotes in an identifier part that is placed inside double quotes.
        /// </summary>
        /// <param name="identifier">The identifier part.</param>
        /// <returns>The escaped identifier part.</returns>
        private static string EscapeIdentifierPart(string identifier)
        {
            // Embedded quotes are doubled. For example, a"b becomes a""b. Null passes through as
            // null.
            return identifier == null ? null : identifier.Replace("\"", "\"\"");
        }
    }
}
