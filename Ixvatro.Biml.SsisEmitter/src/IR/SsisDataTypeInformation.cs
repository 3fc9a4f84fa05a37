/*
 * Describes an SSIS column type (data type, length, code page, precision, scale and a long flag)
 * and converts ADO.NET DbType metadata into it. ConvertFromDbType picks the SSIS type with a
 * switch, copies only the size facets that type uses and leaves the rest at zero. It sets IsLong
 * only when a string or binary column is moved to a long type.
 */
namespace Ixvatro.Biml.SsisEmitter.IR
{
    using System.Data;
    using System.Text;
    using Ixvatro.Utility.DataType;

    public class SsisDataTypeInformation
    {
        public SsisDataTypeInformation(SsisDataType dataType, int length, int codePage, int precision, int scale, bool isLong)
        {
            this.IsLong = isLong;
            this.SsisDataType = dataType;
            this.Length = length;
            this.CodePage = codePage;
            this.Precision = precision;
            this.Scale = scale;
        }

        /// <summary>
        /// From ConvertFromDbType this is true only for DT_TEXT, DT_IMAGE and the DT_NTEXT chosen
        /// for a long String. DbType.Object and Xml also yield DT_NTEXT, but with IsLong false.
        /// </summary>
        public bool IsLong { get; set; }
        public SsisDataType SsisDataType { get; set; }
        public int Length { get; set; }
        public int Precision { get; set; }
        public int Scale { get; set; }
        public int CodePage { get; set; }

        /// <summary>
        /// Treats the source as neither SqlClient nor long, so Time maps to DT_DBTIME and long
        /// types are chosen by length alone.
        /// </summary>
        internal static SsisDataTypeInformation ConvertFromDbType(DbType typeCode, int length, int codePage, int precision, int scale)
        {
            return ConvertFromDbType(typeCode, length, codePage, precision, scale, false, false);
        }

        internal static SsisDataTypeInformation ConvertFromDbType(DbType typeCode, int length, int codePage, int precision, int scale, bool isSqlClient, bool isLong)
        {
            SsisDataType dataType;
            var localPrecision = 0;
            var localScale = 0;
            var localLength = 0;
            var localCodePage = 0;
            var truncateDataInsteadOfUsingWideDataType = false;

            switch (typeCode)
            {
                case DbType.AnsiString:
                // A length of 0 or less, a length above 8000, or a long request switches to
                // DT_TEXT with length 0. Example: length 50 gives DT_STR with length 50, and
                // length 9000 gives DT_TEXT with length 0 and IsLong true.
                if(isLong ||length <= 0 || length > 8000)
                {
                    dataType = SsisDataType.DT_TEXT;
                    localLength = 0;
                    truncateDataInsteadOfUsingWideDataType = true;
                }
                else
                {
                    dataType = SsisDataType.DT_STR;
                    localLength = length;
                }
                    
                    // Runs after both branches, so DT_TEXT also carries a code page; a zero code
                    // page is replaced by the code page of Encoding.Default.
                    localCodePage = codePage == 0 ? Encoding.Default.CodePage : codePage;
                    break;
                case DbType.Binary:
                // Uses the same 8000 cutoff as AnsiString, but sets no code page.
                if (isLong || length <= 0 || length > 8000)
                {
                    dataType = SsisDataType.DT_IMAGE;
                    localLength = 0;
                    truncateDataInsteadOfUsingWideDataType = true;
                }
                else
                {
                    dataType = SsisDataType.DT_BYTES;
                    localLength = length;
                }
                    break;
                case DbType.Byte:
                    dataType = SsisDataType.DT_UI1;
                    break;
                case DbType.Boolean:
                    dataType = SsisDataType.DT_BOOL;
                    break;
                case DbType.Currency:
                    dataType = SsisDataType.DT_CY;
                    break;
                case DbType.Date:
                    dataType = SsisDataType.DT_DBDATE; 
                    break;
                case DbType.DateTime:
                    dataType = SsisDataType.DT_DBTIMESTAMP;
                    break;
                // Only this type copies both precision and scale.
                case DbType.Decimal:
                    dataType = SsisDataType.DT_NUMERIC;
                    localPrecision = precision;
                    localScale = scale;
                    break;
                case DbType.Double:
                    dataType = SsisDataType.DT_R8;
                    break;
                case DbType.Guid:
                    dataType = SsisDataType.DT_GUID;
                    break;
                case DbType.Int16:
                    dataType = SsisDataType.DT_I2;
                    break;
                case DbType.Int32:
                    dataType = SsisDataType.DT_I4;
                    break;
                case DbType.Int64:
                    dataType = SsisDataType.DT_I8;
                    break;
                case DbType.Object:
                    dataType = SsisDataType.DT_NTEXT;
                    break;
                case DbType.SByte:
                    dataType = SsisDataType.DT_I1;
                    break;
                case DbType.Single:
                    dataType = SsisDataType.DT_R4;
                    break;
                case DbType.String:
                // The Unicode cutoff is 4000 rather than 8000: length 4000 stays DT_WSTR, and 4001
                // becomes DT_NTEXT with length 0.
                if (isLong || length <= 0 || length > 4000)
                {
                    dataType = SsisDataType.DT_NTEXT;
                    localLength = 0;
                    truncateDataInsteadOfUsingWideDataType = true;
                }
                else
                {
                    dataType = SsisDataType.DT_WSTR;
                    localLength = length;
                }
                    break;
                case DbType.Time:
                    // SqlClient sources get DT_DBTIME2; the scale is copied in both cases.
                    dataType = isSqlClient ? SsisDataType.DT_DBTIME2 : SsisDataType.DT_DBTIME;
                    localScale = scale;
                    break;
                case DbType.UInt16:
                    dataType = SsisDataType.DT_UI2;
                    break;
                case DbType.UInt32:
                    dataType = SsisDataType.DT_UI4;
                    break;
                case DbType.UInt64:
                    dataType = SsisDataType.DT_UI8;
                    break;
                case DbType.VarNumeric:
                    dataType = SsisDataType.DT_BYTES;
                    localLength = length;
                    break;
                // Fixed-length strings keep the given length without any cutoff check, so a length
                // above 8000 or below 1 passes through unchanged.
                case DbType.AnsiStringFixedLength:
                    dataType = SsisDataType.DT_STR;
                    localLength = length;
                    localCodePage = codePage == 0 ? Encoding.Default.CodePage : codePage;
                    break;
                case DbType.StringFixedLength:
                    dataType = SsisDataType.DT_WSTR;
                    localLength = length;
                    break;
                case DbType.Xml:
                    dataType = SsisDataType.DT_NTEXT;
                    break;
                case DbType.DateTime2:
                    dataType = SsisDataType.DT_DBTIMESTAMP2;
                    localScale = scale;
                    break;
                case DbType.DateTimeOffset:
                    dataType = SsisDataType.DT_DBTIMESTAMPOFFSET;
                    localScale = scale;
                    break;
                // Every DbType member has a case above, so only a value outside the enum reaches
                // this branch.
                default:
                    throw new System.ArgumentOutOfRangeException("typeCode");
            }

            // The result's IsLong comes from the local flag, not from the isLong argument; for
            // example, Int32 with isLong true still returns IsLong false.
            return new SsisDataTypeInformation(dataType, localLength, localCodePage, localPrecision, localScale, truncateDataInsteadOfUsingWideDataType);
        }
    }
}
