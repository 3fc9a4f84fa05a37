/*
 * Describes the columns of an Oracle command result and maps each one to an SSIS data type.
 * ParseCommandSchemaTable turns each row of a provider schema table into a
 * ColumnTypeSpecification. ConvertToSsisDataType later reads those specifications, choosing a type
 * first from the OracleDbType provider code and otherwise from the column's DbType. The conversion
 * also edits the column it is given: it resets length, precision or scale, and flags some columns
 * to be left out of the output.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using Oracle.ManagedDataAccess.Client;
using Ixvatro.Languages.Biml;
using Ixvatro.Utility.Database;
using Ixvatro.Utility.Database.Specification;
using Ixvatro.Utility.DataType;
using Ixvatro.Utility.Logging;

namespace Ixvatro.Utility.Database.Providers
{
	/// <summary>
	/// Registered twice under the same invariant name and provider type, once with "Oracle" and
	/// once with null as the second argument.
	/// </summary>
	[DbProvider("Oracle.DataAccess.Client", "Oracle", ProviderType.OracleClient)]
	[DbProvider("Oracle.DataAccess.Client", null, ProviderType.OracleClient)]
	public sealed class OracleClientProvider : OracleProviderBase
	{
		private const string InvariantName = "Oracle.DataAccess.Client";

		public OracleClientProvider(string connectionString, string adoNetProvider, ConsumerType dataTypeTarget, AutomaticBoolean isDatabaseCharSetUnicodeOverride) 
			: base(connectionString, adoNetProvider, dataTypeTarget, isDatabaseCharSetUnicodeOverride)
		{
			// Runs after the base constructor, initialising the connection with the caller's
			// provider name and the fixed invariant name.
			InitializeConnection(adoNetProvider, InvariantName);
		}

		/// <summary>
		/// Builds one specification per schema-table row, in row order. A null ProviderType,
		/// ColumnSize, NumericPrecision or NumericScale becomes -1, a null AllowDBNull counts as
		/// nullable, and every other null flag counts as false.
		/// </summary>
		protected override IList<IColumnTypeSpecification> ParseCommandSchemaTable(DataTable schemaTable, int? timeOut)
		{
			List<IColumnTypeSpecification> columns = new List<IColumnTypeSpecification>();

			foreach (DataRow row in schemaTable.Rows.Cast<DataRow>())
			{
				bool isByteSemantic = false;
				// IsByteSemantic is read apart from the other fields, so a schema table lacking
				// that column, or holding a value that fails to convert, leaves the flag false
				// instead of aborting the parse.
				try
				{
					isByteSemantic = !row.IsNull("IsByteSemantic") && DatabaseHelpers.SafeConvertBoolean(row[@"IsByteSemantic"]);
				}
				catch (Exception)
				{	
				}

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
					!row.IsNull("IsRowID") && DatabaseHelpers.SafeConvertBoolean(row[@"IsRowID"]),
					!row.IsNull("IsUnique") && DatabaseHelpers.SafeConvertBoolean(row[@"IsUnique"]),
					!row.IsNull("IsKey") && DatabaseHelpers.SafeConvertBoolean(row[@"IsKey"]),
					!row.IsNull("IsReadOnly") && DatabaseHelpers.SafeConvertBoolean(row[@"IsReadOnly"]),
					isByteSemantic,
					false,
					string.Empty,
					null);

				columns.Add(column);
			}

			return columns;
		}

		/// <summary>
		/// The first switch handles Oracle-specific provider codes and mostly returns at once; only
		/// the integer codes can break out of it, leaving the second switch to decide by DbType.
		/// Large-object, date and timestamp cases reset length, precision or scale on the column as
		/// a side effect.
		/// </summary>
		public override SsisDataType ConvertToSsisDataType(IColumnTypeSpecification column, bool useRawDataTypeModifiers)
		{
			// Special Cases Based on ProviderType
			switch (column.ProviderType)
			{
				case (int)OracleDbType.BFile:
					column.DoNotEmitOutputColumn = true;
					return SsisDataType.DT_BYTES;
				case (int)OracleDbType.Blob:
					column.Length = 0;
					return SsisDataType.DT_IMAGE;
				case (int)OracleDbType.Byte:
					return SsisDataType.DT_BYTES;
				case (int)OracleDbType.Char:
					return SsisDataType.DT_STR;
				case (int)OracleDbType.Clob:
					column.Length = 0;
					return SsisDataType.DT_NTEXT;
				case (int)OracleDbType.Date:
					column.Length = 0;
					column.Precision = 0;
					column.Scale = 0;
					return SsisDataType.DT_DBTIMESTAMP;
				case (int)OracleDbType.Long:
					column.DoNotEmitOutputColumn = true;
					column.Length = 0;
					return SsisDataType.DT_NTEXT;
				case (int)OracleDbType.LongRaw:
					column.Length = 0;
					return SsisDataType.DT_IMAGE;
				// An integer code with positive precision and a scale at or below zero is rerouted
				// through the Decimal rules below. For example, an Int32 column with precision 8
				// and scale 0 becomes DbType.Decimal and ends as DT_I4, while precision 12 ends as
				// DT_NUMERIC.
				case (int)OracleDbType.Int16:
					if ((column.Precision > 0) && (column.Scale <= 0))
					{
						column.DataType = DbType.Decimal;
					}
					else
					{
						return SsisDataType.DT_I2;
					}
					break;
				case (int)OracleDbType.Int32:
					if ((column.Precision > 0) && (column.Scale <= 0))
					{
						column.DataType = DbType.Decimal;
					}
					else
					{
						return SsisDataType.DT_I4;
					}
					break;
				case (int)OracleDbType.Int64:
					if ((column.Precision > 0) && (column.Scale <= 0))
					{
						column.DataType = DbType.Decimal;
					}
					else
					{
						return SsisDataType.DT_I8;
					}
					column.Length = 0;
					break;
				case (int)OracleDbType.IntervalDS:
					column.Length = 75;
					return SsisDataType.DT_STR;
				case (int)OracleDbType.IntervalYM:
					column.Length = 75;
					return SsisDataType.DT_STR;
				case (int)OracleDbType.NClob:
					column.Length = 0;
					return SsisDataType.DT_NTEXT;
				case (int)OracleDbType.NChar:
					return SsisDataType.DT_WSTR;
				case (int)OracleDbType.NVarchar2:
					return SsisDataType.DT_WSTR;
				case (int)OracleDbType.Raw:
					return SsisDataType.DT_BYTES;
				case (int)OracleDbType.RefCursor:
					column.DoNotEmitOutputColumn = true;
					return SsisDataType.DT_IMAGE;
				case (int)OracleDbType.TimeStamp:
					column.Length = 75;
					column.Precision = 0;
					column.Scale = 0;
					return SsisDataType.DT_STR;
				case (int)OracleDbType.TimeStampLTZ:
					column.Length = 75;
					column.Precision = 0;
					column.Scale = 0;
					return SsisDataType.DT_STR;
				case (int)OracleDbType.TimeStampTZ:
					column.Length = 75;
					column.Precision = 0;
					column.Scale = 0;
					return SsisDataType.DT_STR;
				case (int)OracleDbType.Varchar2:
					// A column of raw length 18 flagged as row version maps to DT_GUID. Otherwise
					// the string is Unicode only when it uses character semantics in a database
					// whose character set is Unicode.
					if (column.RawLength == 18 && column.IsRowVersion)
					{
						return SsisDataType.DT_GUID;
					}
					if (!column.IsByteSemantic && IsDatabaseCharSetUnicode)
					{
						return SsisDataType.DT_WSTR;
					}
					return SsisDataType.DT_STR;

				case (int)OracleDbType.XmlType:
					column.DoNotEmitOutputColumn = true;
					return SsisDataType.DT_IMAGE;
				case (int)OracleDbType.Array:
					column.DoNotEmitOutputColumn = true;
					return SsisDataType.DT_IMAGE;
				case (int)OracleDbType.Object:
					column.DoNotEmitOutputColumn = true;
					return SsisDataType.DT_IMAGE;
				case (int)OracleDbType.Ref:
					column.DoNotEmitOutputColumn = true;
					return SsisDataType.DT_IMAGE;

				case (int)OracleDbType.BinaryDouble:
					column.Length = 0;
					column.Precision = 0;
					column.Scale = 0;
					return SsisDataType.DT_R8;
				case (int)OracleDbType.BinaryFloat:
					column.Length = 0;
					column.Precision = 0;
					column.Scale = 0;
					return SsisDataType.DT_R4;
			}

			// Default Cases Based on DataType
			switch (column.DataType)
			{
				case DbType.DateTime2:
					// A DateTime2 with length 11, a known scale and an unknown precision is
					// carried as a 75-character ANSI string; other DateTime2 values map to
					// DT_DBTIMESTAMP2.
					if (column.Length == 11 && column.Scale > -1 && column.Precision == -1)
					{
						column.Length = 75;
						column.Precision = 0;
						column.Scale = 0;
						return SsisDataType.DT_STR;
					}
					return SsisDataType.DT_DBTIMESTAMP2;
				case DbType.Decimal:
				case DbType.Double:
					column.Length = 0;

					// Scale 0 picks the smallest integer type that fits the precision: below 3
					// gives DT_I1, below 5 gives DT_I2, below 10 gives DT_I4, so precision 4
					// yields DT_I2.
					if (column.Scale == 0)
					{
						if (column.DataType == DbType.Double && column.Precision == 0 && column.Scale == 0)
						{
							// Special case for a float column...
							return SsisDataType.DT_R8;
						}

						if (column.Precision < 3)
						{
							column.Precision = 0;
							column.Scale = 0;
							return SsisDataType.DT_I1;
						}
						else if (column.Precision < 5)
						{
							column.Precision = 0;
							column.Scale = 0;
							return SsisDataType.DT_I2;
						}
						else if (column.Precision < 10)
						{
							column.Precision = 0;
							column.Scale = 0;
							return SsisDataType.DT_I4;
						}
					}

					// A scale between 0 and the precision keeps exact DT_NUMERIC. A negative
					// scale, or one above the precision such as precision 3 with scale 5, falls
					// back to DT_R8 with precision and scale cleared.
					if (column.Scale >= 0 && column.Scale <= column.Precision)
					{
						return SsisDataType.DT_NUMERIC;
					}
					else
					{
						column.Precision = 0;
						column.Scale = 0;
						return SsisDataType.DT_R8;
					}
				case DbType.Object:
					return SsisDataType.DT_BYTES;
				case DbType.String:
					if (column.Length == 11 || column.Length == 11)
					{
						if (column.Scale > -1 && column.Precision == -1)
						{
							column.Length = 75;
							column.Precision = 0;
							column.Scale = 0;
							return SsisDataType.DT_STR;
						}
					}

					// Only a non-long string of length 1 to 4000 stays DT_WSTR; a length of 0, -1
					// or above 4000 gives DT_TEXT.
					if (!column.IsLong && column.Length > 0 && column.Length <= 4000)
					{
						return SsisDataType.DT_WSTR;
					}
					return SsisDataType.DT_TEXT;
				case DbType.StringFixedLength:
					return SsisDataType.DT_WSTR;
				default:
					return SsisDataType.DT_IMAGE;
			}
		}

		protected override void CleanUpLengthPrecisionScale(IColumnTypeSpecification column)
		{
			
		}
	}
}
