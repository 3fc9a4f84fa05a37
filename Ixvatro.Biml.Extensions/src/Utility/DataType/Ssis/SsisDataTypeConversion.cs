/*
 * Maps a value, a .NET TypeCode or a DbType to an SSIS data type, with each overload narrowing its
 * input and handing it on. An object becomes its TypeCode, a TypeCode becomes a DbType through
 * DataTypeConversion.ToDbType, and the DbType switch makes the final choice. Nulls stop early as
 * DT_NULL. The isLong, length and scale arguments only matter for variable-length strings, binary
 * data and time.
 */
using System;
using System.Data;

namespace Ixvatro.Utility.DataType.Ssis
{
    /// <summary>
    /// Used to translate .NET types into SSIS and other data types.
    /// </summary>
    public static class SsisDataTypeConversion
    {
        public static SsisDataType ConvertToSsisDataType(TypeCode typeCode)
        {
            // With isLong false and length 0, variable-length string and binary types resolve to
            // their short forms, and time resolves to DT_DBTIME because scale is 0.
            return SsisDataTypeConversion.ConvertToSsisDataType(typeCode, false, 0, 0);
        }

        public static SsisDataType ConvertToSsisDataType(
          object value,
          bool isLong,
          int length,
          int scale)
        {
            if (value == null)
                return SsisDataType.DT_NULL;
            // Type.GetTypeCode of DBNull.Value's type is TypeCode.DBNull, so DBNull values also
            // reach DT_NULL in the next overload.
            return SsisDataTypeConversion.ConvertToSsisDataType(Type.GetTypeCode(value.GetType()), isLong, length, scale);
        }

        public static SsisDataType ConvertToSsisDataType(
          TypeCode typeCode,
          bool isLong,
          int length,
          int scale)
        {
            if (typeCode == TypeCode.DBNull)
                return SsisDataType.DT_NULL;
            return SsisDataTypeConversion.ConvertToSsisDataType(DataTypeConversion.ToDbType(typeCode), isLong, length, scale);
        }

        public static SsisDataType ConvertToSsisDataType(
          DbType typeCode,
          bool isLong,
          int length,
          int scale)
        {
            switch (typeCode)
            {
                case DbType.AnsiString:
                    // Lengths 0 through 8000 keep the short type; isLong, a negative length such
                    // as -1, or a length such as 9000 gives DT_TEXT.
                    if (!isLong && length >= 0 && length <= 8000)
                        return SsisDataType.DT_STR;
                    return SsisDataType.DT_TEXT;
                case DbType.Binary:
                    if (!isLong && length >= 0 && length <= 8000)
                        return SsisDataType.DT_BYTES;
                    return SsisDataType.DT_IMAGE;
                case DbType.Byte:
                    return SsisDataType.DT_UI1;
                case DbType.Boolean:
                    return SsisDataType.DT_BOOL;
                case DbType.Currency:
                    return SsisDataType.DT_CY;
                case DbType.Date:
                    return SsisDataType.DT_DBDATE;
                case DbType.DateTime:
                    return SsisDataType.DT_DBTIMESTAMP;
                case DbType.Decimal:
                    return SsisDataType.DT_NUMERIC;
                case DbType.Double:
                    return SsisDataType.DT_R8;
                case DbType.Guid:
                    return SsisDataType.DT_GUID;
                case DbType.Int16:
                    return SsisDataType.DT_I2;
                case DbType.Int32:
                    return SsisDataType.DT_I4;
                case DbType.Int64:
                    return SsisDataType.DT_I8;
                case DbType.Object:
                    return SsisDataType.DT_NTEXT;
                case DbType.SByte:
                    return SsisDataType.DT_I1;
                case DbType.Single:
                    return SsisDataType.DT_R4;
                case DbType.String:
                    // Unicode strings use a limit of 4000 instead of 8000: length 4000 gives
                    // DT_WSTR, while 4001 gives DT_NTEXT.
                    if (!isLong && length >= 0 && length <= 4000)
                        return SsisDataType.DT_WSTR;
                    return SsisDataType.DT_NTEXT;
                case DbType.Time:
                    // Any positive scale, such as 3, selects DT_DBTIME2; a scale of 0 or a
                    // negative scale gives DT_DBTIME.
                    if (scale > 0)
                        return SsisDataType.DT_DBTIME2;
                    return SsisDataType.DT_DBTIME;
                case DbType.UInt16:
                    return SsisDataType.DT_UI2;
                case DbType.UInt32:
                    return SsisDataType.DT_UI4;
                case DbType.UInt64:
                    return SsisDataType.DT_UI8;
                case DbType.VarNumeric:
                    return SsisDataType.DT_BYTES;
                case DbType.AnsiStringFixedLength:
                    // Fixed-length string types ignore isLong and length.
                    return SsisDataType.DT_STR;
                case DbType.StringFixedLength:
                    return SsisDataType.DT_WSTR;
                case DbType.Xml:
                    return SsisDataType.DT_NTEXT;
                case DbType.DateTime2:
                    return SsisDataType.DT_DBTIMESTAMP2;
                case DbType.DateTimeOffset:
                    return SsisDataType.DT_DBTIMESTAMPOFFSET;
                default:
                    // Every named DbType member has a case above, so only values cast from other
                    // integers reach this line.
                    throw new ArgumentOutOfRangeException("typeCode");
            }
        }
    }
}
