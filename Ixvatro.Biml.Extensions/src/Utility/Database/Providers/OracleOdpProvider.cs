/*
 * Reads Oracle column metadata through the managed ODP.NET client and maps it to SSIS data types.
 * ParseCommandSchemaTable turns each row of an ADO.NET schema table into a
 * ColumnTypeSpecification. ConvertToSsisDataType then picks an SSIS type and rewrites the column's
 * length, precision and scale, and for some Oracle types it flags the column so that no output
 * column is emitted. The conversion first switches on the Oracle provider type code; cases that
 * return nothing from there fall through to a second switch on the column's DbType.
 * CleanUpLengthPrecisionScale is overridden as a no-op, so the reported values reach the
 * conversion unchanged.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Oracle.ManagedDataAccess.Client;
using Ixvatro.Languages.Biml;
using Ixvatro.Utility.Database.Attributes;
using Ixvatro.Utility.Database.Specification;
using Ixvatro.Utility.DataType;

namespace Ixvatro.Utility.Database.Providers
{
    /// <summary>
    /// The DbProvider attributes tie this class to the Oracle.DataAccess.Client name, both with the
    /// Oracle provider name and with none.
    /// </summary>
    [DbProvider("Oracle.DataAccess.Client", "Oracle", ProviderType.OracleClient)]
    [DbProvider("Oracle.DataAccess.Client", null, ProviderType.OracleClient)]
    public sealed class OracleOdpProvider : OracleProviderBase
    {
        /// <summary>
        /// The attributes name Oracle.DataAccess.Client, but the connection is initialised through
        /// the managed client's invariant name.
        /// </summary>
        private const string InvariantName = "Oracle.ManagedDataAccess.Client";

        /// <summary>
        /// The unicode override is handed to OracleProviderBase, and the Varchar2 mapping later
        /// reads the result through IsDatabaseCharSetUnicode.
        /// </summary>
        public OracleOdpProvider(string connectionString, string adoNetProvider, ConsumerType dataTypeTarget, AutomaticBoolean isDatabaseCharSetUnicodeOverride)
            : base(connectionString, adoNetProvider, dataTypeTarget, isDatabaseCharSetUnicodeOverride)
        {
            InitializeConnection(adoNetProvider, InvariantName);
        }

        /// <summary>
        /// Builds one specification per schema-table row, in row order. A null numeric field
        /// becomes -1. A null flag field becomes false, except AllowDBNull, where null means
        /// nullable.
        /// </summary>
        protected override IList<IColumnTypeSpecification> ParseCommandSchemaTable(DataTable schemaTable, int? timeOut)
        {
            var columnList = new List<IColumnTypeSpecification>();

            var dataRowCollection = schemaTable.Rows.Cast<DataRow>();

            foreach (var row in dataRowCollection)
            {
                var isByteSemantic = false;
                // The DataRow name lookup throws when the schema table has no IsByteSemantic
                // column. Any such failure leaves the column treated as character-semantic (false)
                // instead of aborting the whole parse.
                try
                {
                    isByteSemantic = !row.IsNull("IsByteSemantic") && DatabaseHelpers.SafeConvertBoolean(row["IsByteSemantic"]);
                }
                catch (Exception)
                {
                    //nothing to do.
                }

                // ColumnName, ColumnOrdinal and DataType are cast directly, so a null in any of
                // them throws here. The last three arguments are always false, an empty string and
                // null.
                var column = new ColumnTypeSpecification(this,
                                                         (string)row["ColumnName"],
                                                         (int)row["ColumnOrdinal"],
                                                         (Type)row["DataType"],
                                                         row.IsNull("ProviderType") ? -1 : DatabaseHelpers.SafeConvertInt32(row["ProviderType"]),
                                                         !row.IsNull("IsLong") && DatabaseHelpers.SafeConvertBoolean(row["IsLong"]),
                                                         row.IsNull("ColumnSize") ? -1 : DatabaseHelpers.SafeConvertInt32(row["ColumnSize"]),
                                                         row.IsNull("NumericPrecision") ? -1 : DatabaseHelpers.SafeConvertInt32(row["NumericPrecision"]),
                                                         row.IsNull("NumericScale") ? -1 : DatabaseHelpers.SafeConvertInt32(row["NumericScale"]),
                                                         row.IsNull("AllowDBNull") || DatabaseHelpers.SafeConvertBoolean(row["AllowDBNull"]),
                                                         !row.IsNull("IsRowID") && DatabaseHelpers.SafeConvertBoolean(row["IsRowID"]),
                                                         !row.IsNull("IsUnique") && DatabaseHelpers.SafeConvertBoolean(row["IsUnique"]),
                                                         !row.IsNull("IsKey") && DatabaseHelpers.SafeConvertBoolean(row["IsKey"]),
                                                         !row.IsNull("IsReadOnly") && DatabaseHelpers.SafeConvertBoolean(row["IsReadOnly"]),
                                                         isByteSemantic,
                                                         false,
                                                         string.Empty,
                                                         null);

                columnList.Add(column);
            }

            return columnList;
        }

        public override SsisDataType ConvertToSsisDataType(IColumnTypeSpecification column, bool useRawDataTypeModifiers)
        {
            // The provider type is the raw Oracle type code, cast to OracleDbType. A -1 from a
            // null ProviderType matches no case here and goes on to the DbType switch.
            switch ((OracleDbType)column.ProviderType)
            {
                // BFile, Long, RefCursor, XmlType, Array, Object and Ref columns are all marked
                // DoNotEmitOutputColumn, so the type returned alongside only has to be a valid
                // value.
                case OracleDbType.BFile:
                    column.DoNotEmitOutputColumn = true;
                    return SsisDataType.DT_BYTES;
                case OracleDbType.Blob:
                    // LOB types become SSIS text or image types, and those carry no length, so it
                    // is zeroed.
                    column.Length = 0;
                    return SsisDataType.DT_IMAGE;
                case OracleDbType.Byte:
                    return SsisDataType.DT_BYTES;
                case OracleDbType.Char:
                    return SsisDataType.DT_STR;
                case OracleDbType.Clob:
                    column.Length = 0;
                    return SsisDataType.DT_TEXT;
                case OracleDbType.Date:
                    column.Length = 0;
                    column.Precision = 0;
                    column.Scale = 0;
                    return SsisDataType.DT_DBTIMESTAMP;
                case OracleDbType.Long:
                    column.DoNotEmitOutputColumn = true;
                    return SsisDataType.DT_I8;
                case OracleDbType.LongRaw:
                    column.Length = 0;
                    return SsisDataType.DT_IMAGE;
                case OracleDbType.Int16:
                    // An integer code with a positive precision and a scale of zero or below is
                    // handed on as Decimal to the second switch, which sizes it from the
                    // precision. For example, Int32 with precision 8 and scale 0 becomes DT_I4
                    // there, while precision 12 gives DT_NUMERIC.
                    if (column.Precision > 0 && column.Scale <= 0)
                    {
                        column.DataType = DbType.Decimal;
                        break;
                    }
                    return SsisDataType.DT_I2;
                case OracleDbType.Int32:
                    if (column.Precision > 0 && column.Scale <= 0)
                    {
                        column.DataType = DbType.Decimal;
                        break;
                    }
                    return SsisDataType.DT_I4;
                case OracleDbType.Int64:
                    if (column.Precision > 0 && column.Scale <= 0)
                    {
                        // Only the Int64 branch clears the length here, but the Decimal case below
                        // zeroes it anyway.
                        column.DataType = DbType.Decimal;
                        column.Length = 0;
                        break;
                    }
                    return SsisDataType.DT_I8;
                case OracleDbType.IntervalDS:
                    // Interval and timestamp values are carried as 75-character strings rather
                    // than as SSIS date types, with precision and scale zeroed.
                    column.Length = 75;
                    return SsisDataType.DT_STR;
                case OracleDbType.IntervalYM:
                    column.Length = 75;
                    return SsisDataType.DT_STR;
                case OracleDbType.NClob:
                    column.Length = 0;
                    return SsisDataType.DT_NTEXT;
                case OracleDbType.NChar:
                    return SsisDataType.DT_WSTR;
                case OracleDbType.NVarchar2:
                    return SsisDataType.DT_WSTR;
                case OracleDbType.Raw:
                    return SsisDataType.DT_BYTES;
                case OracleDbType.RefCursor:
                    column.DoNotEmitOutputColumn = true;
                    return SsisDataType.DT_IMAGE;
                case OracleDbType.TimeStamp:
                    column.Length = 75;
                    column.Precision = 0;
                    column.Scale = 0;
                    return SsisDataType.DT_STR;
                case OracleDbType.TimeStampLTZ:
                    column.Length = 75;
                    column.Precision = 0;
                    column.Scale = 0;
                    return SsisDataType.DT_STR;
                case OracleDbType.TimeStampTZ:
                    column.Length = 75;
                    column.Precision = 0;
                    column.Scale = 0;
                    return SsisDataType.DT_STR;
                case OracleDbType.Varchar2:
                    // Varchar2 becomes a Unicode string only when the column uses character
                    // semantics and the database character set counts as Unicode; byte-semantic
                    // columns stay DT_STR.
                    if (!column.IsByteSemantic && IsDatabaseCharSetUnicode)
                        return SsisDataType.DT_WSTR;
                    return SsisDataType.DT_STR;
                case OracleDbType.XmlType:
                    column.DoNotEmitOutputColumn = true;
                    return SsisDataType.DT_IMAGE;
                case OracleDbType.Array:
                    column.DoNotEmitOutputColumn = true;
                    return SsisDataType.DT_IMAGE;
                case OracleDbType.Object:
                    column.DoNotEmitOutputColumn = true;
                    return SsisDataType.DT_IMAGE;
                case OracleDbType.Ref:
                    column.DoNotEmitOutputColumn = true;
                    return SsisDataType.DT_IMAGE;
                case OracleDbType.BinaryDouble:
                    column.Length = 0;
                    column.Precision = 0;
                    column.Scale = 0;
                    return SsisDataType.DT_R8;
                case OracleDbType.BinaryFloat:
                    column.Length = 0;
                    column.Precision = 0;
                    column.Scale = 0;
                    return SsisDataType.DT_R4;
            }
            // Reached only by codes the first switch does not return for, or by integer codes that
            // were turned into Decimal.
            switch (column.DataType)
            {
                case DbType.DateTime2:
                    // A DateTime2 with length 11, a scale set and no precision is carried as a
                    // 75-character string; any other DateTime2 maps to DT_DBTIMESTAMP2.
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
                    // Numeric types never keep a length. Scale-zero values are sized by precision:
                    // below 3 gives DT_I1, below 5 gives DT_I2, below 10 gives DT_I4, so
                    // NUMBER(4,0) becomes DT_I2.
                    column.Length = 0;
                    if (column.Scale == 0)
                    {
                        // A Double with precision 0 and scale 0 has no declared size, so it is
                        // kept as an eight-byte float instead of going through the integer sizing.
                        if (column.DataType == DbType.Double && (column.Precision == 0 && column.Scale == 0))
                            return SsisDataType.DT_R8;
                        if (column.Precision < 3)
                        {
                            column.Precision = 0;
                            column.Scale = 0;
                            return SsisDataType.DT_I1;
                        }
                        if (column.Precision < 5)
                        {
                            column.Precision = 0;
                            column.Scale = 0;
                            return SsisDataType.DT_I2;
                        }
                        if (column.Precision < 10)
                        {
                            column.Precision = 0;
                            column.Scale = 0;
                            return SsisDataType.DT_I4;
                        }
                    }
                    // A scale from 0 up to the precision fits DT_NUMERIC, for example
                    // NUMBER(10,2). A negative scale, or a scale greater than the precision such
                    // as NUMBER(2,5), falls back to DT_R8 with precision and scale cleared.
                    if (column.Scale >= 0 && column.Scale <= column.Precision)
                        return SsisDataType.DT_NUMERIC;
                    column.Precision = 0;
                    column.Scale = 0;
                    return SsisDataType.DT_R8;
                case DbType.Object:
                    return SsisDataType.DT_BYTES;

                // A string with length 11, a scale set and no precision gets the same 75-character
                // treatment as the DateTime2 case above.
                case DbType.String:
                    if (column.Length == 11 || column.Length == 11)
                        if (column.Scale > -1 && column.Precision == -1)
                        {
                            column.Length = 75;
                            column.Precision = 0;
                            column.Scale = 0;
                            return SsisDataType.DT_STR;
                        }
                    // Otherwise, a non-long string of 1 to 4000 characters becomes DT_WSTR; a long
                    // string, or one with length 0, -1 or over 4000, becomes DT_NTEXT.
                    if (!column.IsLong && column.Length > 0 && column.Length <= 4000)
                        return SsisDataType.DT_WSTR;
                    return SsisDataType.DT_NTEXT;
                case DbType.StringFixedLength:
                    return SsisDataType.DT_WSTR;
            }
            // Any DbType not handled above, such as Boolean or Binary, maps to DT_IMAGE.
            return SsisDataType.DT_IMAGE;
        }

        /// <summary>
        /// Empty on purpose in effect: it replaces the base clean-up, so length, precision and
        /// scale stay exactly as the schema table reported them.
        /// </summary>
        protected override void CleanUpLengthPrecisionScale(IColumnTypeSpecification column)
        {
        }
    }
}
