namespace Ixvatro.Utility.Database.Providers
{
	using System;
	using System.Collections.Generic;
	using System.Data;
	using System.Globalization;
	using System.Linq;
	using System.Text;

	using Ixvatro.Languages.Biml;
	using Ixvatro.Utility.Database.Specification;
	using Ixvatro.Utility.DataType;
	using Ixvatro.Utility.Extensions;
	using Ixvatro.Utility.Logging;

	// ReSharper disable once InconsistentNaming
	public abstract class OracleProviderBase : DatabaseProvider
	{
		private AutomaticBoolean _isDatabaseCharSetUnicodeOverride;

		private string _databaseCharSet;

		protected OracleProviderBase(string connectionString, string adoNetProvider, ConsumerType dataTypeTarget, AutomaticBoolean isDatabaseCharSetUnicodeOverride)
			: base(connectionString, adoNetProvider, dataTypeTarget)
		{
			this._isDatabaseCharSetUnicodeOverride = isDatabaseCharSetUnicodeOverride;
		}

		/// <summary>
		/// With the override left at Default, the character set is queried once and cached. A null
		/// result is not cached, so the query runs again on the next access.
		/// </summary>
		protected bool IsDatabaseCharSetUnicode
		{
			get
			{
				if (this._isDatabaseCharSetUnicodeOverride == AutomaticBoolean.Default)
				{
					if (this._databaseCharSet == null)
					{
						this._databaseCharSet = this.GetDatabaseCharSet();
					}

					// Only this fixed list of character-set names counts as Unicode. The
					// comparison ignores case.
					return string.Equals(this._databaseCharSet, "AL24UTFFSS", StringComparison.OrdinalIgnoreCase)
						|| string.Equals(this._databaseCharSet, "UTF8", StringComparison.OrdinalIgnoreCase)
						|| string.Equals(this._databaseCharSet, "UTFE", StringComparison.OrdinalIgnoreCase)
						|| string.Equals(this._databaseCharSet, "AL32UTF8", StringComparison.OrdinalIgnoreCase)
						|| string.Equals(this._databaseCharSet, "AL16UTF16", StringComparison.OrdinalIgnoreCase);
				}

				// An explicit override skips the database query entirely.
				return this._isDatabaseCharSetUnicodeOverride == AutomaticBoolean.True;
			}
		}

		protected string GetDatabaseCharSet()
		{
			string sql = "select VALUE from nls_database_parameters where parameter='NLS_CHARACTERSET'";
			LogEvent logEvent = null;

			try
			{
				// Opens the connection only if it is not already open, so an open caller
				// connection is reused.
				if (this.Connection.State != ConnectionState.Open)
				{
					this.Open();
				}

				using (IDbCommand command = this.Connection.CreateCommand())
				{
					logEvent = LoggingManager.TryDefaultLogStart(command);

					command.CommandText = sql;

					using (IDataReader dataReader = command.ExecuteReader())
					{
						while (dataReader.Read())
						{
							int ordinal = dataReader.GetOrdinal("VALUE");

							bool isByteSemantic = false;

							if (!dataReader.IsDBNull(ordinal))
							{
								// Returns the first non-null VALUE row. If there are no rows, or
								// only null values, the method returns null.
								return dataReader.GetString(ordinal);
							}
							else
							{
								Tuple<string, string, bool> row = new Tuple<string, string, bool>(dataReader["SCHEMA_NAME"].ToString(), dataReader["TABLE_NAME"].ToString(), isByteSemantic);
							}
						}
					}
				}
			}
			finally
			{
				logEvent.LogEnd();
			}

			return null;
		}

		/// <summary>
		/// Oracle does not allow double quotes as part of identifiers, so we omit the check and replacement which is in the base class.
		/// </summary>
		/// <param name="identifier">The identifier to quote.</param>
		/// <returns>The quoted identifier, ex:  "MyTable".</returns>
		protected override string QuoteIdentifier(string identifier)
		{
			// Identifiers are rejected rather than escaped. For example, MyTable becomes
			// "MyTable".
			if (identifier.Contains("\""))
			{
				throw new ArgumentException("Oracle does not permit double quotes to be used in identifiers", nameof(identifier));
			}

			return string.Format(CultureInfo.InvariantCulture, "\"{0}\"", identifier);
		}

		/// <summary>
		/// Gets a list of system schema names to hide in certain generation contexts.
		/// </summary>
		public override IList<string> HiddenSchemaNames
		{
			get
			{
				// A new list is built on each call, so a caller changing it does not affect later
				// calls.
				return new List<string>
				{
					"CTXSYS",      	
					"FLOWS_FILES", 
					"MDSYS", 
					"SYS", 
					"SYSTEM", 
					"XDB"
				};
			}
		}

		/// <summary>
		/// Retrieve a list of indexes from the table.
		/// </summary>
		/// <param name="includedSchemas">The included schemas for which to retrieve indexes.</param>
		/// <param name="includedTables">The included tables for which to retrieve indexes.</param>
		/// <returns>The SQL for retrieving the indexes.</returns>
		protected override string RetrieveIndexSql(IEnumerable<string> includedSchemas, IEnumerable<string> includedTables)
		{
			return
				  "SELECT "
				+ "      INDEX_NAME "
				+ "    , PCT_FREE AS INDEX_FILL_FACTOR "
				+ "    , 0 AS INDEX_IGNORE_DUP_KEY "
				+ "    , CASE WHEN (TABLE_TYPE = 'CLUSTER') THEN 1 ELSE 0 END AS INDEX_IS_CLUSTERED "
				+ "    , CASE WHEN (UNIQUENESS = 'UNIQUE') THEN 1 ELSE 0 END AS INDEX_IS_UNIQUE "
				+ "    , TABLE_OWNER AS SCHEMA_NAME "
				+ "    , TABLE_NAME  "
				+ "    , NULL AS FILTER_DEFINITION  "
				+ "    FROM SYS.ALL_INDEXES "
				+ this.GetWhereClause(includedSchemas, includedTables, "TABLE_OWNER", "TABLE_NAME");
		}

		/// <summary>
		/// Retrieves a list of columns for the supplied index.
		/// </summary>
		/// <param name="schemaName">Index schema namespace.</param>
		/// <param name="tableName">The associated table name.</param>
		/// <param name="indexName">The name of the index to retrieve.</param>
		/// <returns>The SQL for retrieving the columns that are part of the index.</returns>
		protected override string RetrieveIndexColumnsSql(string schemaName, string tableName, string indexName)
		{
			// Rows are ordered by COLUMN_POSITION so index key order is preserved. Quotes in the
			// names are doubled before being embedded.
			return
				  "select "
				+ "      INDEX_NAME "
				+ "    , 0 AS COLUMN_IS_INCLUDED "
				+ "    , COLUMN_NAME "
				+ "    , TABLE_NAME "
				+ "    , TABLE_OWNER AS SCHEMA_NAME "
				+ "    , CASE WHEN (DESCEND = 'ASC') THEN 1 ELSE 0 END AS COLUMN_IS_ASC "
				+ "    FROM SYS.ALL_IND_COLUMNS "
				+ string.Format(CultureInfo.InvariantCulture, " WHERE INDEX_NAME = '{0}'", EscapeSqlLiteral(indexName))
				+ string.Format(CultureInfo.InvariantCulture, " AND TABLE_NAME = '{0}'", EscapeSqlLiteral(tableName))
				+ string.Format(CultureInfo.InvariantCulture, " AND TABLE_OWNER = '{0}'", EscapeSqlLiteral(schemaName))
				+ "    ORDER BY "
				+ "        TABLE_OWNER, TABLE_NAME, INDEX_NAME, COLUMN_POSITION ";
		}

		/// <summary>
		/// Generate the SQL to retrieve all constraints.
		/// </summary>
		/// <param name="includedSchemas">The included schemas.</param>
		/// <param name="includedTables">The included tables.</param>
		/// <returns>The SQL required.</returns>
		protected override string RetrieveConstraintSql(IEnumerable<string> includedSchemas, IEnumerable<string> includedTables)
		{
			// The query already contains a WHERE, so the filter is appended with a leading AND.
			// The LEFT JOIN keeps constraints that have no column rows, and their ORDINAL_POSITION
			// is -1.
			return
				  "SELECT "
				+ "	  con.CONSTRAINT_NAME "
				+ "	, con.OWNER AS CONSTRAINT_SCHEMA "
				+ "	, CASE con.CONSTRAINT_TYPE "
				+ "	    WHEN 'P' THEN 'PRIMARY KEY' "
				+ "	    WHEN 'U' THEN 'UNIQUE KEY' "
				+ "	    WHEN 'R' THEN 'FOREIGN KEY' "
				+ "	    ELSE '' "
				+ "	  END AS CONSTRAINT_TYPE "
				+ "    , con.OWNER AS TABLE_SCHEMA "
				+ "    , con.TABLE_NAME "
				+ "	, col_usage.COLUMN_NAME "
				+ "	, COALESCE(con.R_OWNER, '') AS UNIQUE_CONSTRAINT_SCHEMA "
				+ "	, COALESCE(con.R_CONSTRAINT_NAME, '') AS UNIQUE_CONSTRAINT_NAME "
				+ "	, COALESCE(col_usage.POSITION, -1) AS ORDINAL_POSITION "
				+ "FROM "
				+ "	ALL_CONSTRAINTS con "
				+ "	LEFT JOIN ALL_CONS_COLUMNS col_usage "
				+ "		ON (con.OWNER = col_usage.OWNER "
				+ "			AND con.CONSTRAINT_NAME = col_usage.CONSTRAINT_NAME) "
				+ "WHERE  con.CONSTRAINT_TYPE IN ('P', 'U', 'R')"
				+ this.GetWhereClause(includedSchemas, includedTables, "con.OWNER", "con.TABLE_NAME", true)
				+ "ORDER BY  "
				+ "	  con.CONSTRAINT_NAME "
				+ "	, col_usage.POSITION ";
		}

		/// <summary>
		/// Build SQL to retrieve column default values for both RetrieveTable and PopulateDatabase.
		/// </summary>
		/// <returns>Returns SQL for populating column defaults for a single table.</returns>
		protected override string PopulateColumnDefaultSql()
		{
			// :schema and :table are bind parameters, so the caller must supply both values.
			return
				"SELECT "
				+ "    t.DATA_DEFAULT AS COLUMN_DEFAULT, t.OWNER AS TABLE_SCHEMA, t.TABLE_NAME, t.COLUMN_NAME "
				+ "FROM ALL_TAB_COLUMNS t "
				+ string.Format(CultureInfo.InvariantCulture, "WHERE t.OWNER = {0}", ":schema")
				+ string.Format(CultureInfo.InvariantCulture, " AND t.TABLE_NAME = {0}", ":table");
		}

		/// <summary>
		/// Retrieves a list of schemas based on the filter provided.
		/// </summary>
		/// <param name="schemaFilter">A filter to determine which schemas to return.</param>
		/// <returns>The SQL for retrieving the schemas, filtered by schemaFilter.</returns>
		protected override string GetSchemaListSql(string schemaFilter)
		{
			// UNION ALL can list an owner many times. GROUP BY reduces each owner to one row.
			string sql = "SELECT OWNER AS TABLE_SCHEMA FROM (SELECT OWNER FROM ALL_TABLES UNION ALL SELECT OWNER FROM ALL_VIEWS)";

			if (!schemaFilter.IsNullOrWhiteSpace())
			{
				// The :schema parameter is added only when a filter is given. It is compared with
				// LIKE, so the bound value can hold wildcards.
				sql += string.Format(CultureInfo.InvariantCulture, " WHERE OWNER LIKE {0}", ":schema");
			}

			sql += " GROUP BY OWNER";

			sql += " ORDER BY OWNER";

			return sql;
		}

		/// <summary>
		/// Gets the SQL for retrieving table/view metadata.
		/// </summary>
		/// <param name="excludeViews">Whether or not to return Views in the results.</param>
		/// <returns>The SQL for retrieving the required metadata.</returns>
		protected override string GetDatabaseSummarySql(bool excludeViews)
		{
			string sql = "SELECT OWNER AS SCHEMA_NAME, TABLE_NAME, 0 AS IS_VIEW FROM ALL_TABLES";

			if (!excludeViews)
			{
				sql += " UNION ALL SELECT OWNER AS SCHEMA_NAME, VIEW_NAME AS TABLE_NAME, 1 AS IS_VIEW FROM ALL_VIEWS";
			}

			sql += " ORDER BY SCHEMA_NAME, TABLE_NAME";

			return sql;
		}

		/// <summary>
		/// Constructs the where clause used by various generation components.
		/// </summary>
		/// <param name="includedSchemas">The included schemas.</param>
		/// <param name="includedTables">The included tables.</param>
		/// <param name="schemaNameField">The schema name field to use in the generated output.</param>
		/// <param name="tableNameField">The table name field to use in the generated output.</param>
		/// <returns>The dynamically generated where clause.</returns>
		protected override string GetWhereClause(IEnumerable<string> includedSchemas, IEnumerable<string> includedTables, string schemaNameField, string tableNameField)
		{
			return this.GetWhereClause(includedSchemas, includedTables, schemaNameField, tableNameField, false);
		}

		/// <summary>
		/// Constructs the where clause used by various generation components.
		/// </summary>
		/// <param name="includedSchemas">The included schemas.</param>
		/// <param name="includedTables">The included tables.</param>
		/// <param name="schemaNameField">The schema name field to use in the generated output.</param>
		/// <param name="tableNameField">The table name field to use in the generated output.</param>
		/// <param name="forceLeadingAnd">Whether or not to force the generated output to use the AND keyword instead of WHERE (this is used if a constraint JOIN keyword is used before the WHere clause).</param>
		/// <returns>The dynamically generated where clause.</returns>
		protected override string GetWhereClause(IEnumerable<string> includedSchemas, IEnumerable<string> includedTables, string schemaNameField, string tableNameField, bool forceLeadingAnd)
		{
			// Null or empty lists add nothing, so the result can be an empty string. Values have
			// quotes doubled and are joined into an IN list. For example, schemas HR and SALES
			// give " WHERE OWNER IN (UNISTR('HR'),UNISTR('SALES'))".
			StringBuilder whereClause = new StringBuilder();

			bool schemasExcluded = false;

			if (includedSchemas != null && includedSchemas.Any())
			{
				schemasExcluded = true;
				whereClause.Append(forceLeadingAnd ? " AND " : " WHERE ");
				whereClause.AppendFormat(CultureInfo.InvariantCulture, "{0} IN (UNISTR('{1}'))", schemaNameField, string.Join("'),UNISTR('", includedSchemas.Select(EscapeSqlLiteral).ToArray()));
			}

			if (includedTables != null && includedTables.Any())
			{
				// A schema filter or a caller-supplied WHERE means the table filter must join with
				// AND.
				if (forceLeadingAnd || schemasExcluded)
				{
					whereClause.Append(" AND ");
				}
				else
				{
					whereClause.Append(" WHERE ");
				}

				// Only the first entry decides the format. If it contains "].[", every entry is
				// matched against "[owner].[name]" built from the two fields, for example
				// "[HR].[EMP]".
				if (includedTables.First().Contains("].["))
				{
					whereClause.AppendFormat(CultureInfo.InvariantCulture, "'[' || {0} || '].[' || {1} || ']' IN (UNISTR('{2}'))", schemaNameField, tableNameField, string.Join("'),UNISTR('", includedTables.Select(EscapeSqlLiteral).ToArray()));
				}
				else
				{
					whereClause.AppendFormat(CultureInfo.InvariantCulture, "{0} IN (UNISTR('{1}'))", tableNameField, string.Join("'),UNISTR('", includedTables.Select(EscapeSqlLiteral).ToArray()));
				}
			}

			return whereClause.ToString();
		}

		/// <summary>
		/// Constructs SQL to retrieve column default values for PopulateDatabase.
		/// </summary>
		/// <param name="includedSchemas">The included schemas.</param>
		/// <param name="includedTables">The included tables.</param>
		/// <returns>SQL for retrieving all column defaults.</returns>
		protected override string PopulateAllColumnsDefaultSql(IEnumerable<string> includedSchemas, IEnumerable<string> includedTables)
		{
			StringBuilder sqlCommandText = new StringBuilder();

			sqlCommandText.Append("SELECT t.DATA_DEFAULT AS COLUMN_DEFAULT, t.OWNER AS SCHEMA_NAME, t.TABLE_NAME, t.COLUMN_NAME FROM ALL_TAB_COLUMNS t ");

			sqlCommandText.Append(this.GetWhereClause(includedSchemas, includedTables, "t.OWNER", "t.TABLE_NAME"));

			return sqlCommandText.ToString();
		}

		/// <summary>
		/// Gets SQL surrounding tables and columns.
		/// </summary>
		/// <param name="includedSchemas">The included schemas.</param>
		/// <param name="includedTables">The included tables.</param>
		/// <param name="excludeViews">Whether or not to exclude View output from the results.</param>
		/// <returns>The SQL for all database tables/columns.</returns>
		public override string GetAllTableColumnsSql(IEnumerable<string> includedSchemas, IEnumerable<string> includedTables, bool excludeViews)
		{
			StringBuilder sql = new StringBuilder();

			sql.Append(
				  "SELECT ALL_TAB_COLUMNS.OWNER AS SCHEMA_NAME, ALL_TAB_COLUMNS.TABLE_NAME"
				+ ", 0 AS \"DATA_COMPRESSION\"" // out the TABLESPACE_NAME here due to subquery perf issues in Oracle 11
				+ ", COLUMN_NAME, COLUMN_ID"
				+ ", DATA_TYPE AS DATA_TYPE_ID"
				+ ", DATA_TYPE, CHAR_LENGTH, DATA_PRECISION, DATA_SCALE"
				+ ", CASE WHEN NULLABLE = 'Y' THEN 1 ELSE 0 END AS NULLABLE"
				+ ", DATA_DEFAULT AS COLUMN_DEFAULT"
				+ ", 0 AS IsAutoIncrement" // out IDENTITY CHECK here due to subquery perf issues in Oracle 11
				+ ", CASE WHEN CHAR_USED IS NULL THEN DATA_LENGTH ELSE CHAR_LENGTH END AS DATA_LENGTH"
				+ " FROM ALL_TAB_COLUMNS");

			if (excludeViews)
			{
				// The inner join with ALL_TABLES drops view columns, because views have no
				// ALL_TABLES row.
				sql.Append(" JOIN ALL_TABLES ON ALL_TAB_COLUMNS.OWNER = ALL_TABLES.OWNER AND ALL_TAB_COLUMNS.TABLE_NAME = ALL_TABLES.TABLE_NAME ");
			}

			sql.Append(this.GetWhereClause(includedSchemas, includedTables, "ALL_TAB_COLUMNS.OWNER", "ALL_TAB_COLUMNS.TABLE_NAME"));

			sql.Append(" ORDER BY ALL_TAB_COLUMNS.OWNER, ALL_TAB_COLUMNS.TABLE_NAME, COLUMN_ID");

			return sql.ToString();
		}

		/// <summary>
		/// Retrieves a list of tables available on the database that were not included in the schema table.
		/// </summary>
		/// <param name="schemaName">The schema to use in the table retrieval process.</param>
		/// <param name="tableFilter">The name of the table to be retrieved (can be null for all tables).</param>
		/// <param name="excludeViews">Whether or not to exclude view information in the results.</param>
		/// <returns>The SQL for retrieving a list of tables/views used during database reverse-engineering.</returns>
		protected override string GetTableListSql(string schemaName, string tableFilter, bool excludeViews)
		{
			// tableFilter is a LIKE pattern, so % and _ act as wildcards. Quotes are doubled in
			// both values.
			string sql = string.Format(CultureInfo.InvariantCulture, "SELECT OWNER AS SCHEMA_NAME, TABLE_NAME FROM ALL_TABLES WHERE OWNER = '{0}'", EscapeSqlLiteral(schemaName));

			if (!tableFilter.IsNullOrWhiteSpace())
			{
				sql += string.Format(CultureInfo.InvariantCulture, " AND TABLE_NAME LIKE '{0}'", EscapeSqlLiteral(tableFilter));
			}

			if (!excludeViews)
			{
				sql += " UNION ALL ";
				sql += string.Format(CultureInfo.InvariantCulture, "SELECT OWNER AS SCHEMA_NAME, VIEW_NAME AS TABLE_NAME FROM ALL_VIEWS WHERE OWNER = '{0}'", EscapeSqlLiteral(schemaName));

				if (!tableFilter.IsNullOrWhiteSpace())
				{
					sql += string.Format(CultureInfo.InvariantCulture, " AND VIEW_NAME LIKE '{0}'", EscapeSqlLiteral(tableFilter));
				}
			}

			sql += " ORDER BY SCHEMA_NAME, TABLE_NAME";

			return sql;
		}

		/// <summary>
		/// Generate the SQL to retrieve all views.
		/// </summary>
		/// <param name="includedSchemas">The included schemas.</param>
		/// <param name="includedTables">The included tables.</param>
		/// <returns>The SQL for retrieving the views.</returns>
		protected override string RetrieveViewSql(IEnumerable<string> includedSchemas, IEnumerable<string> includedTables)
		{
			return
				  "SELECT "
				+ "      ALL_VIEWS.OWNER AS TABLE_SCHEMA "
				+ "    , ALL_VIEWS.VIEW_NAME AS TABLE_NAME "
				+ "    , 1 AS OPAQUE_METADATA "
				+ "    , 1 AS CHECK_OPTION "
				+ "    , 1 AS SCHEMA_BOUND "
				+ "    , ALL_VIEWS.TEXT AS DEFINITION "
				+ "    FROM SYS.ALL_VIEWS "
				+ this.GetWhereClause(includedSchemas, includedTables, "ALL_VIEWS.OWNER", "ALL_VIEWS.VIEW_NAME");
		}

		/// <summary>
		/// Converts the database-specific standard schema table into a column specification for use in metadata creation.
		/// </summary>
		/// <param name="schemaTable">ADO.NET data table containing table definition.</param>
		/// <param name="timeOut">Timeout value.</param>
		/// <returns>Column specification representing standard view of column metadata.</returns>
		protected override IList<IColumnTypeSpecification> ParseCommandSchemaTable(DataTable schemaTable, int? timeOut)
		{
			List<IColumnTypeSpecification> columns = new List<IColumnTypeSpecification>();
			
			// Some drivers do not return an IsByteSemantic column. The index is then -1 and every
			// column is treated as character semantic.
			int isByteSemanticIndex = schemaTable.Columns.IndexOf("IsByteSemantic");

			columns.AddRange(
				schemaTable.Rows.Cast<DataRow>().Select(
					row => new ColumnTypeSpecification(
						this,
						(string)row["ColumnName"],
						(int)row["ColumnOrdinal"],
						(Type)row["DataType"],
						!row.IsNull("ProviderType") ? DatabaseHelpers.SafeConvertInt32(row["ProviderType"]) : -1,
						!row.IsNull("IsLong") && DatabaseHelpers.SafeConvertBoolean(row["IsLong"]),
						!row.IsNull("ColumnSize") ? DatabaseHelpers.SafeConvertInt32(row["ColumnSize"]) : -1,
						!row.IsNull("NumericPrecision") ? DatabaseHelpers.SafeConvertInt32(row["NumericPrecision"]) : -1,
						!row.IsNull("NumericScale") ? DatabaseHelpers.SafeConvertInt32(row["NumericScale"]) : -1,
						row.IsNull("AllowDBNull") || DatabaseHelpers.SafeConvertBoolean(row["AllowDBNull"]),
						false,
						!row.IsNull("IsUnique") && DatabaseHelpers.SafeConvertBoolean(row["IsUnique"]),
						!row.IsNull("IsKey") && DatabaseHelpers.SafeConvertBoolean(row["IsKey"]),
						false,
						isByteSemanticIndex >= 0 && !row.IsNull(isByteSemanticIndex) && DatabaseHelpers.SafeConvertBoolean(row[isByteSemanticIndex]),
						false,
						string.Empty,
						null)));

			return columns;
		}

		/// <summary>
		/// Gets the DbType for a column provided a ColumnTypeSpecification.
		/// </summary>
		/// <param name="columnTypeSpecification">The requested ColumnTypeSpecification.</param>
		/// <returns>The equivalent DbType.</returns>
		public override DbType? GetColumnDbType(IColumnTypeSpecification columnTypeSpecification)
		{
			int length = columnTypeSpecification.Length;

			int precision = columnTypeSpecification.Precision;

			int scale = columnTypeSpecification.Scale;

			// -1 marks a missing provider type, so the column's raw Oracle type name and byte size
			// are used instead.
			if (columnTypeSpecification.ProviderType != -1)
			{
				DbType dbType = this.ToDbTypeFromOracleDbType(columnTypeSpecification.ProviderType, ref length, ref precision, ref scale, columnTypeSpecification.IsByteSemantic);

				// Precision and scale are copied back because the conversion can reset them, for
				// example to 0 for integer results.
				columnTypeSpecification.Precision = precision;
				columnTypeSpecification.Scale = scale;

				return dbType;
			}
			else
			{
				var dbType = DataTypeConversion.ToDbTypeFromOracleDataType(
					columnTypeSpecification.RawDataType,
					columnTypeSpecification.SizeInBytes,
					this.IsDatabaseCharSetUnicode,
					ref precision,
					ref scale);

				columnTypeSpecification.Precision = precision;
				columnTypeSpecification.Scale = scale;

				return dbType;
			}
		}

		/// <summary>
		/// Converts OracleDbType to DbType
		/// </summary>
		public DbType ToDbTypeFromOracleDbType(int oracleDbType, ref int length, ref int precision, ref int scale, bool isByteSemantic)
		{
			switch (oracleDbType)
			{
				case 101: return DbType.Binary; // BFile
				case 102: return DbType.Binary; // Blob
				case 103: return DbType.Byte; // Byte
				case 104: return DbType.AnsiStringFixedLength; // Char
				case 105: return DbType.AnsiString; // Clob
				case 106: return DbType.DateTime;
				case 107:
					{
						// Whole numbers are mapped to the narrowest integer type. For example,
						// precision 2 gives Byte, 4 gives Int16 and 9 gives Int32. Precision 10 or
						// more with scale 0 gives Decimal.
						length = 0;

						if (scale == 0)
						{
							if (precision < 3)
							{
								precision = 0;
								scale = 0;
								return DbType.Byte;
							}

							if (precision < 5)
							{
								length = 0;
								scale = 0;
								return DbType.Int16;
							}

							if (precision < 10)
							{
								length = 0;
								scale = 0;
								return DbType.Int32;
							}
						}

						// A scale outside 0..precision cannot fit Decimal, so it gives Double. For
						// example, precision 5 with scale 7 becomes Double with precision and
						// scale reset to 0.
						if (scale >= 0 && scale <= precision)
						{
							return DbType.Decimal;
						}
						else
						{
							precision = 0;
							scale = 0;
							return DbType.Double;
						}
					}

				case 108: return DbType.Double; // Double 
				case 109: return DbType.Int64;
				case 110: return DbType.Int64;
				case 111: return DbType.Int16;
				case 112: return DbType.Int32;
				case 113: return DbType.Int64;
				case 114: return DbType.Binary;
				case 115: return DbType.Binary;
				case 116: return DbType.String;
				case 117: return DbType.StringFixedLength;
				case 119: return DbType.String;
				case 120: return DbType.Object;
				case 121: return DbType.Object; // RefCursor
				case 122: return DbType.Decimal; // Single
				case 123: return DbType.DateTime2; // TimeStamp
				case 124: return DbType.AnsiString; // TimeStampLTZ
				case 125: return DbType.AnsiString; // TimeStampTZ
				// Byte-semantic columns are always ANSI. Character-semantic columns become String
				// only when the database character set counts as Unicode.
				case 126: return (!isByteSemantic && this.IsDatabaseCharSetUnicode) ? DbType.String : DbType.AnsiString; // Varchar2
				case 127: return DbType.Xml; // XmlType
				case 128: return DbType.Object;
				case 129: return DbType.Object;
				case 130: return DbType.Object;
				case 132: return DbType.Binary;
				case 133: return DbType.Binary;
			}

			// Any code not listed falls back to String.
			return DbType.String;
		}

		private static string EscapeSqlLiteral(string value)
		{
			// Doubling single quotes keeps the value inside a SQL string literal. A null value
			// stays null.
			return value == null ? null : value.Replace("'", "''");
		}
	}
}
