namespace Ixvatro.Utility.Database.Providers
{
	using System;
	using System.Data;
	using System.Data.OleDb;

	using Ixvatro.Languages.Biml;
	using Ixvatro.Utility.Database.Specification;
	using Ixvatro.Utility.DataType;

	/// <summary>
	/// Microsoft's own OLEDB provider doesn't exactly follow the OLEDB specification that is outlined here - https://docs.microsoft.com/en-us/sql/integration-services/import-export-data/data-types-for-ole-db-source-and-oracle-destination
	/// Specifically it uses the OLEDB length property to handle the Total Digits not the Data Length associated precisions
	/// The .NET provider uses the DbType and Provider Type subset of fields and a combo of DbType/ProviderType/Precision/Scale and it is documented here - https://docs.microsoft.com/en-us/sql/integration-services/import-export-data/data-types-for-oracle-and-sql-server
	/// Another item with the .NET provider is that it can work off the NUMBER(PRECISION) as an int64
	/// </summary>
	[DbProviderAttribute("System.Data.OleDb.OleDbConnection", "MSDAORA")]
	public sealed class OracleMsftOleDbProvider : OracleProviderBase
	{	
		const string InvariantName = "System.Data.OleDb";

		/// <summary>
		/// Initializes a new instance of the OracleMsftOleDbProvider class.
		/// </summary>
		/// <param name="connectionString">A configured connection string that may be used for database queries.</param>
		/// <param name="adoNetProvider">The full namespace/classname of the ADO.NET Provider for which this DatabaseProvider was created.</param>
		/// <param name="dataTypeTarget">The target type for which code is being generated (currently supported SSIS and SSAS).</param>
		public OracleMsftOleDbProvider(string connectionString, string adoNetProvider, ConsumerType dataTypeTarget) : base(connectionString, adoNetProvider, dataTypeTarget, AutomaticBoolean.Default)
		{
			// The invariant name is fixed to the OLE DB namespace whatever adoNetProvider is
			// passed.
			this.InitializeConnection(adoNetProvider, InvariantName);
		}

		/// <summary>
		/// Clean up invalid length, precision, and scale metadata on all data types.
		/// </summary>
		/// <param name="column">Column type metadata.</param>
		protected override void CleanUpLengthPrecisionScale(IColumnTypeSpecification column)
		{
			// The OLE DB driver reports total digits in the length field, so numeric types have
			// Length cleared to 0. String and binary types keep Length and lose precision and
			// scale.
			switch (column.DataType)
			{
				case DbType.AnsiString:
				case DbType.Binary:
				case DbType.String:
				case DbType.AnsiStringFixedLength:
				case DbType.StringFixedLength:
					column.Precision = -1;
					column.Scale = -1;
					break;
				case DbType.Time:
				case DbType.DateTime2:
				case DbType.DateTimeOffset:
					// Fractional-second scale is kept within 0..7. For example, a reported scale
					// of 9 or -1 becomes 7.
					if (column.Scale < 0 || column.Scale > 7)
					{
						column.Scale = 7;
					}

					column.Length = 0;
					column.Precision = -1;
					break;
				// Length ends as 0 on every VarNumeric path, including after the SsisScript branch
				// sets it to -1.
				case DbType.VarNumeric:
					if (column.DotNetType == typeof(decimal))
					{
						switch (this.Mode)
						{
							// Tabular targets get a fixed precision 38 and scale 4 rather than the
							// reported values.
							case ConsumerType.SsasTabular:
								column.ProviderType = 14; // Decimal
								column.Precision = 38;
								column.Scale = 4;
								break;
							case ConsumerType.SsisScript:
								column.ProviderType = 5; // 5 - Double
								column.Precision = -1;
								column.Scale = -1;
								column.Length = -1;
								break;

							default:
								column.Precision = -1;
								column.Scale = -1;
								break;
						}
					}

					column.Length = 0;
					break;

				// Decimal is the only numeric case that keeps the reported precision and scale.
				case DbType.Decimal:
					column.Length = 0;
					break;

				case DbType.Double:
				case DbType.Single:
					column.Length = 0;
					column.Precision = -1;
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
		/// Get the DbType from the column specification.
		/// </summary>
		/// <param name="columnTypeSpecification">The ColumnTypeSpecification being used.</param>
		/// <returns>A nullable DbType (or null).</returns>
		public override DbType? GetColumnDbType(IColumnTypeSpecification columnTypeSpecification)
		{
			// ProviderType is read as an OleDbType code here, not as an Oracle type code as in the
			// base class.
			return DataTypeConversion.ToDbType((OleDbType)columnTypeSpecification.ProviderType);
		}
	}
}
