/*
 * Supplies the Teradata-specific SQL and metadata handling for an ODBC connection. It builds
 * queries against the DBC dictionary views for schemas, tables, columns, defaults and primary
 * keys, using ? placeholders that the caller binds by position. Column details from those queries,
 * or from a command's schema table, are then refined with Teradata HELP COLUMN statements.
 * ParseCommandSchemaTable queues these statements in each column's KeyValuePairs under
 * TeradataHelpColumnQuery. SetTeradataCharTypes runs them in one batch and stores the results
 * under TeradataCharType, and GetColumnDbType later reads that value together with RawDataType to
 * pick a DbType.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;

using Ixvatro.Utility.Database;
using Ixvatro.Utility.Database.Specification;
using Ixvatro.Utility.DataType;
using Ixvatro.Utility.Extensions;
using Ixvatro.Utility.Logging;

namespace Ixvatro.Utility.Database.Providers
{
    [DbProvider("System.Data.Odbc.OdbcConnection", "Teradata", ProviderType.Odbc)]
    public sealed class TeradataOdbcProvider : GenericOdbcProvider
    {
        public TeradataOdbcProvider(string connectionString, string adoNetProvider, ConsumerType dataTypeTarget)
			: base(connectionString, adoNetProvider, dataTypeTarget)
		{
		}

		/// <summary>
		/// Wraps the name in double quotes, so Sales becomes "Sales"; a name that itself contains a
		/// double quote is rejected rather than escaped.
		/// </summary>
		protected override string QuoteIdentifier(string identifier)
		{
			if (identifier.Contains("\""))
			{
				throw new ArgumentException("Teradata Odbc Provider does not permit double quotes to be used in identifiers", "identifier");
			}
			else
			{
				return string.Format(CultureInfo.InvariantCulture, "\"{0}\"", identifier);
			}
		}

		/// <summary>
		/// Reads index rows from DBC.IndicesVX, one row per key column. Although the CASE maps four
		/// index kinds, the WHERE keeps only P and Q, so every returned row is labelled PRIMARY
		/// KEY, and the UNIQUE_CONSTRAINT fields repeat the constraint's own schema and name.
		/// Sorting by index name, then column position, keeps a composite key's columns together
		/// and in key order.
		/// </summary>
		protected override string RetrieveConstraintSql(IEnumerable<string> includedSchemas, IEnumerable<string> includedTables)
		{
			string sql;

			sql = "SELECT "
				+  "	  con.IndexName AS CONSTRAINT_NAME "
				+  "    , con.DatabaseName AS CONSTRAINT_SCHEMA "
				+  "    , CASE con.IndexType "
				+  "	    WHEN 'P' THEN 'PRIMARY KEY' "
				+  "	    WHEN 'Q' THEN 'PRIMARY KEY' "
				+  "	    WHEN 'U' THEN 'UNIQUE KEY' "
				+  "	    WHEN 'R' THEN 'FOREIGN KEY' "
				+  "	    ELSE '' "
				+  "	  END AS CONSTRAINT_TYPE "
				+  "    , con.DatabaseName AS TABLE_SCHEMA "
				+  "    , con.TableName AS TABLE_NAME "
				+  "	, con.ColumnName AS COLUMN_NAME "
				+  "	, con.DatabaseName AS UNIQUE_CONSTRAINT_SCHEMA "
				+  "	, con.IndexName AS UNIQUE_CONSTRAINT_NAME "
				+  "	, con.ColumnPosition AS ORDINAL_POSITION "
				+  "FROM DBC.IndicesVX con "
				+  "WHERE "
				+  "con.IndexType IN ('P', 'Q') "
				+  GetWhereClause(includedSchemas, includedTables, "con.DatabaseName", "con.TableName", true)
				+  "ORDER BY  "
				+  "	  con.IndexName "
				+  "	, con.ColumnPosition ";

			return sql;
		}

        protected override string PopulateColumnDefaultSql()
        {
            // Both ? markers are positional parameters, bound with the database name first and the
            // table name second.
            string sql = "SELECT DefaultValue AS \"COLUMN_DEFAULT\", DatabaseName AS \"TABLE_SCHEMA\", TableName AS \"TABLE_NAME\", ColumnName AS \"COLUMN_NAME\"";
            sql += " FROM DBC.Columnsvx";
            sql += string.Format(CultureInfo.InvariantCulture, " WHERE DatabaseName = {0}", "?");
            sql += string.Format(CultureInfo.InvariantCulture, " AND TableName = {0}", "?");

            return sql;
        }

        protected override string GetDatabaseSummarySql(bool excludeViews)
		{
			// IS_VIEW is 0 only for table kind T; every other kind, not just views, yields 1, and
			// excludeViews drops those rows altogether.
			string selectStatement = "SELECT DatabaseName AS SCHEMA_NAME, TableName AS TABLE_NAME, (CASE WHEN tablekind = 'T' THEN 0 ELSE 1 END) AS IS_VIEW FROM DBC.TABLESVX";
			
            if (excludeViews) 
            {
                selectStatement += " WHERE tablekind = 'T'";
            }

			selectStatement += " ORDER BY DatabaseName, TableName";

			return selectStatement;
		}

		protected override string GetTableListSql(string schemaName, string tableFilter, bool excludeViews)
		{
			// The first ? is always the schema name. A second ? for the LIKE pattern is present
			// only when tableFilter is non-blank, so the caller must bind one or two parameters to
			// match.
			string selectStatement = string.Format(CultureInfo.InvariantCulture, "SELECT TableName AS TABLE_NAME FROM DBC.TABLESVX WHERE DatabaseName = {0}", "?");

			if (!tableFilter.IsNullOrWhiteSpace())
			{
				selectStatement += string.Format(CultureInfo.InvariantCulture, " AND TableName LIKE {0}", "?");
			}
			if (excludeViews)
			{
				selectStatement += " AND tablekind = 'T'";
			}

			selectStatement += " ORDER BY DatabaseName, TableName";

			return selectStatement;
		}

		protected override string GetSchemaListSql(string schemaFilter)
		{
			string selectStatement = "SELECT DISTINCT DatabaseName FROM DBC.TABLESVX";

			// With a blank filter no parameter is emitted, and every database with a row in
			// DBC.TABLESVX is listed once.
			if (!schemaFilter.IsNullOrWhiteSpace())
			{
				selectStatement += string.Format(CultureInfo.InvariantCulture, " WHERE DatabaseName LIKE {0}", "?");
			}

			selectStatement += " ORDER BY DatabaseName";

			return selectStatement;
		}

		public override string GetAllTableColumnsSql(IEnumerable<string> includedSchemas, IEnumerable<string> includedTables, bool excludeViews)
		{
            StringBuilder tableQuery = new StringBuilder();
            // DATA_COMPRESSION and IsAutoIncrement are constant 0, ColumnLength fills both
            // CHAR_LENGTH and DATA_LENGTH, and NULLABLE is 1 only when the dictionary says Y.
            tableQuery.Append("SELECT c.DatabaseName AS \"SCHEMA_NAME\", c.TableName AS \"TABLE_NAME\", 0 AS \"DATA_COMPRESSION\", c.ColumnName AS \"COLUMN_NAME\", c.ColumnId AS \"COLUMN_ID\", c.IdColType AS \"DATA_TYPE_ID\", c.ColumnType AS \"DATA_TYPE\", c.ColumnLength AS \"CHAR_LENGTH\", ");
            tableQuery.Append("c.DecimalTotalDigits AS \"DATA_PRECISION\", c.DecimalFractionalDigits AS \"DATA_SCALE\", CASE WHEN c.Nullable = 'Y' THEN CAST(1 AS BYTEINT FORMAT '9') ELSE CAST(0 AS BYTEINT FORMAT '9') END AS \"NULLABLE\", ");
            tableQuery.Append("c.ColumnLength AS \"DATA_LENGTH\", c.DefaultValue AS \"COLUMN_DEFAULT\", 0 AS \"IsAutoIncrement\" FROM dbc.columnsvx c");

            // The join limits columns to tables (kind T) or, when views are allowed, to tables and
            // views (kind V); other object kinds are never included.
            if (excludeViews)
            {
                tableQuery.Append(" JOIN DBC.tablesvx t ON c.DatabaseName = t.DatabaseName AND c.TableName = t.TableName AND t.tablekind = 'T'");
            }
            else
            {
                tableQuery.Append(" JOIN DBC.tablesvx t ON c.DatabaseName = t.DatabaseName AND c.TableName = t.TableName AND (t.tablekind = 'T' OR t.tablekind = 'V')");
            }

            tableQuery.Append(GetWhereClause(includedSchemas, includedTables, "c.DatabaseName", "c.TableName"));

            // Ordering by ColumnId keeps each table's columns in definition order.
            tableQuery.Append(" ORDER BY c.DatabaseName, c.TableName, c.ColumnId");

            return tableQuery.ToString();
        }

        /// <summary>
        /// Runs one HELP COLUMN statement covering every column of the table. It overwrites the
        /// matching specifications' raw type and nullability, and, where the values are not null,
        /// their length, precision, scale and char type. Any exception ends the pass quietly and
        /// leaves columns already updated as they are; a null table does nothing.
        /// </summary>
        protected override void PostProcessTable(SchemaSpecification schema, TableSpecification table, int? timeOut)
        {
            if (table != null)
            {
                LogEvent logEvent = null;
                try
                {

                    using (IDbCommand command = Connection.CreateCommand())
                    {
                        // Double quotes inside the schema or table name are doubled so each name
                        // stays a single quoted identifier; for example, a"b becomes "a""b".
                        command.CommandText = string.Format(CultureInfo.CurrentCulture, "HELP COLUMN \"{0}\".\"{1}\".*", schema.Name.Replace("\"", "\"\""), table.Name.Replace("\"", "\"\""));
                        if (timeOut.HasValue)
                        {
                            command.CommandTimeout = timeOut.Value;
                        }

                        logEvent = LoggingManager.TryDefaultLogStart(command);

                        using (IDataReader reader = command.ExecuteReader())
                        {
                            int maxLengthOrdinal = reader.GetOrdinal("Max Length");
                            int totalDigitsOrdinal = reader.GetOrdinal("Decimal Total Digits");
                            int fractionalDigitsOrdinal = reader.GetOrdinal("Decimal Fractional Digits");
                            int charTypeOrdinal = reader.GetOrdinal("Char Type");

                            while (reader.Read())
                            {
                                string columnName = reader[@"Column Name"].ToString().Trim();
                                string dataType = reader[@"Type"].ToString().Trim();
                                string nullabla = reader[@"Nullable"].ToString().Trim();
                                string formatDataType = reader[@"Format"].ToString().Trim();

                                // Names are trimmed and compared ignoring case; result rows with
                                // no matching column are skipped.
                                IColumnTypeSpecification column = table.Columns.FirstOrDefault(i => string.Equals(i.Name, columnName, StringComparison.OrdinalIgnoreCase));
                                if (column != null)
                                {
                                    column.RawDataType = ((dataType == "I" || dataType == "F") && formatDataType.IndexOf("99:99:99") > -1) ? "AT" : dataType;
                                    // Nullable is true only for Y, in either case; any other text,
                                    // including blank, means not nullable.
                                    column.IsNullable = string.Equals(nullabla, "Y", StringComparison.OrdinalIgnoreCase);
                                    if (!reader.IsDBNull(maxLengthOrdinal))
                                    {
                                        column.Length = Convert.ToInt32(reader.GetValue(maxLengthOrdinal));
                                    }
                                    if (!reader.IsDBNull(totalDigitsOrdinal))
                                    {
                                        column.Precision = Convert.ToInt32(reader.GetValue(totalDigitsOrdinal));
                                    }
                                    if (!reader.IsDBNull(fractionalDigitsOrdinal))
                                    {
                                        column.Scale = Convert.ToInt32(reader.GetValue(fractionalDigitsOrdinal));
                                    }
                                    if (!reader.IsDBNull(charTypeOrdinal))
                                    {
                                        // A char type that fails to convert is skipped on its own,
                                        // so later rows are still processed.
                                        try
                                        {
                                            column.KeyValuePairs["TeradataCharType"] = Convert.ToInt32(reader.GetValue(charTypeOrdinal));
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
        }

        /// <summary>
        /// Normalises sizes by DbType. Oversized strings and binaries get length -1, and these
        /// types lose precision and scale. Temporal types get a scale of 0 to 7, numeric types drop
        /// their length, and other types are untouched.
        /// </summary>
        protected override void CleanUpLengthPrecisionScale(IColumnTypeSpecification column)
		{
			switch (column.DataType)
			{
				case DbType.AnsiString:
				case DbType.Binary:
				case DbType.AnsiStringFixedLength:
					// ANSI and binary columns above 8000 become -1; for example, length 10000
					// turns into -1 while 500 stays 500.
					if (column.Length > 8000)
					{
						column.Length = -1;
					}
					column.Precision = -1;
					column.Scale = -1;
					break;
				case DbType.String:
				case DbType.StringFixedLength:
					// Unicode columns use half that limit, so 4001 already becomes -1.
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
					// A scale outside 0 to 7, such as -1 or 9, is set to 7; a scale of 3 is kept.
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
					// Floating types keep their precision but lose length and scale.
					column.Length = 0;
					column.Scale = -1;
					break;
			}
		}

        /// <summary>
        /// Builds one specification per schema-table row: missing sizes become -1, a missing
        /// AllowDBNull means nullable, other missing flags mean false, and byte semantics is always
        /// false here. Before returning, it calls SetTeradataCharTypes, so the returned columns
        /// already carry TeradataCharType wherever it could be read.
        /// </summary>
        protected override IList<IColumnTypeSpecification> ParseCommandSchemaTable(DataTable schemaTable, int? timeOut)
		{
			List<IColumnTypeSpecification> columns = new List<IColumnTypeSpecification>();
			
			foreach (DataRow row in schemaTable.Rows)
			{
				ColumnTypeSpecification column = new ColumnTypeSpecification(
					this,
					(string)row[@"ColumnName"],
					(int)row[@"ColumnOrdinal"],
					(Type)row[@"DataType"],
					row.IsNull("ProviderType") ? -1 : DatabaseHelpers.SafeConvertInt32(row[@"ProviderType"]),
					!row.IsNull("IsLong") && DatabaseHelpers.SafeConvertBoolean(row[@"IsLong"]),
					row.IsNull("ColumnSize") ? -1 : DatabaseHelpers.SafeConvertInt32(row[@"ColumnSize"]),
					row.IsNull("NumericPrecision") ? -1 : DatabaseHelpers.SafeConvertInt32(row[@"NumericPrecision"]),
					row.IsNull("NumericScale") ? -1 : DatabaseHelpers.SafeConvertInt32(row[@"NumericScale"]),
					row.IsNull("AllowDBNull") || DatabaseHelpers.SafeConvertBoolean(row[@"AllowDBNull"]),
					!row.IsNull("IsRowVersion") && DatabaseHelpers.SafeConvertBoolean(row[@"IsRowVersion"]),
					!row.IsNull("IsUnique") && DatabaseHelpers.SafeConvertBoolean(row[@"IsUnique"]),
					!row.IsNull("IsKey") && DatabaseHelpers.SafeConvertBoolean(row[@"IsKey"]),
					!row.IsNull("IsReadOnly") && DatabaseHelpers.SafeConvertBoolean(row[@"IsReadOnly"]),
					false,
					!row.IsNull("IsAutoIncrement") && DatabaseHelpers.SafeConvertBoolean(row[@"IsAutoIncrement"]),
					string.Empty,
					null);

                // For provider types 390 and 130, a column whose base schema, table and column
                // names are all known gets a single-column HELP COLUMN statement, with embedded
                // double quotes doubled. Without all three names, no statement is queued.
                if (column.ProviderType == 390 || column.ProviderType == 130)
                {
                    string baseSchemaName = row.IsNull("BaseSchemaName") ? null : (string)row["BaseSchemaName"];
                    string baseTableName = row.IsNull("BaseTableName") ? null : (string)row["BaseTableName"];
                    string baseColumnName = row.IsNull("BaseColumnName") ? null : (string)row["BaseColumnName"];

                    if (baseSchemaName != null && baseTableName != null && baseColumnName != null)
                    {
                        // This is actually a Teradata column from which we know the information.
                        column.KeyValuePairs["TeradataHelpColumnQuery"] = string.Format(CultureInfo.CurrentCulture
                           , "HELP COLUMN \"{0}\".\"{1}\".\"{2}\""
                           , baseSchemaName.Replace("\"", "\"\"")
                           , baseTableName.Replace("\"", "\"\"")
                           , baseColumnName.Replace("\"", "\"\""));
                    }
                }

				columns.Add(column);
			}

			SetTeradataCharTypes(columns, timeOut);

			return columns;
		}

		public override DbType? GetColumnDbType(IColumnTypeSpecification columnTypeSpecification)
		{
            // The checks on provider type 17 with precision 3 and scale 0, and on provider type
            // 22, come first and win over any raw Teradata type.
            if (columnTypeSpecification.ProviderType == 17
                && columnTypeSpecification.Precision == 3
                && columnTypeSpecification.Scale == 0)
            {
                return DbType.SByte;
            }

            if (columnTypeSpecification.ProviderType == 22)
            {
                return DbType.AnsiString;
            }

			// Without a raw type, which PostProcessTable sets, the generic ODBC mapping is used.
			if (columnTypeSpecification.RawDataType == null)
			{
				return base.GetColumnDbType(columnTypeSpecification);
			}
			else
			{
                object charTypeObj;

                // Length, precision and scale are copied into locals, passed by reference to
                // DataTypeConversion and written back, so this call can change the column's sizes
                // as well as return a type.
                int precision = columnTypeSpecification.Precision;
                int scale = columnTypeSpecification.Scale;
                int length = columnTypeSpecification.Length;
                int? charType = null;
                if (columnTypeSpecification.KeyValuePairs.TryGetValue("TeradataCharType", out charTypeObj))
                {
                    // TeradataCharType is stored as an int by this class, so the unboxing cast
                    // holds for values it wrote.
                    charType = (int)charTypeObj;
                }

				DbType dataType = DataTypeConversion.ToDbTypeFromTeradataDataType(columnTypeSpecification.RawDataType, columnTypeSpecification.SizeInBytes, ref length, ref precision, ref scale, charType);

                columnTypeSpecification.Precision = precision;
                columnTypeSpecification.Scale = scale;
                columnTypeSpecification.Length = length;

				return dataType;
			}
		}

		/// <summary>
		/// Runs every queued HELP COLUMN statement in one command, joined with semicolons, and
		/// reads the char type back from each result set. Results are matched to columns purely by
		/// order: columnIndex advances once per row read across all result sets. With three queued
		/// columns, for example, the row of the third result set goes to index 2, assuming one row
		/// per statement. Any exception stops the pass and keeps values already stored; with no
		/// queued columns, no command runs.
		/// </summary>
		private void SetTeradataCharTypes(IList<IColumnTypeSpecification> columns, int? timeOut)
        {
            LogEvent logEvent = null;
            try
            {
                List<IColumnTypeSpecification> teradataColumns = columns.Where(i => i.KeyValuePairs.ContainsKey("TeradataHelpColumnQuery")).ToList();
                if (teradataColumns.Count > 0)
                {
                    using (IDbCommand command = Connection.CreateCommand())
                    {
                        command.CommandText = string.Join(";", teradataColumns.Select(i => i.KeyValuePairs["TeradataHelpColumnQuery"].ToString()).ToArray());
                        if (timeOut.HasValue)
                        {
                            command.CommandTimeout = timeOut.Value;
                        }

                        int columnIndex = 0;

                        logEvent = LoggingManager.TryDefaultLogStart(command);

                        using (IDataReader reader = command.ExecuteReader())
                        {
                            bool hasMoreInfo = true;
                            while (hasMoreInfo)
                            {
                                // The ordinal is looked up afresh for each result set.
                                int charTypeOrdinal = reader.GetOrdinal("Char Type");

                                while (reader.Read())
                                {
                                    // A null char type is skipped but still counted by the
                                    // increment below, so later rows stay aligned.
                                    if (!reader.IsDBNull(charTypeOrdinal))
                                    {
                                        try
                                        {
                                            // The bounds check keeps surplus rows from reading
                                            // past the end of the list.
                                            if (teradataColumns.Count > columnIndex && teradataColumns[columnIndex] != null)
                                            {
                                                teradataColumns[columnIndex].KeyValuePairs["TeradataCharType"] = Convert.ToInt32(reader.GetValue(charTypeOrdinal));
                                            }
                                        }
                                        catch (Exception)
                                        {
                                        }
                                    }

                                    ++columnIndex;
                                }

                                // NextResult moves to the next statement's result set; the loop
                                // ends after the last one.
                                hasMoreInfo = reader.NextResult();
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
    }
}
