/*
 * Maps Oracle column metadata read through OLE DB to DbType values and SSIS data types, and
 * normalizes each column's length, precision and scale to suit its type. The constructor hands its
 * arguments to the Oracle base class with AutomaticBoolean.False and then opens the connection
 * setup under the OLE DB invariant name. GetColumnDbType uses the numeric provider code when one
 * is reported and otherwise derives the type from the raw Oracle type name. ConvertToSsisDataType
 * switches on the same provider codes and, for unknown codes, falls back on the column's DbType,
 * rewriting length, precision or scale to fit the chosen SSIS type.
 */
using System;
using System.Data;
using Ixvatro.Utility.DataType;
using Ixvatro.Utility.Database.Specification;

namespace Ixvatro.Utility.Database.Providers
{
    /// <summary>
    /// Provides interaction with the OLE DB provider for Oracle
    /// </summary>
    [DbProvider("System.Data.OleDb", "OraOLEDB")]
    public sealed class OracleOleDbOleDbProvider : OracleProviderBase
    {
        /// <summary>
        /// Invariant name of the ADO.NET OLE DB provider, passed to InitializeConnection together
        /// with the caller's provider name.
        /// </summary>
        private const string InvariantName = "System.Data.OleDb";

        /// <summary>
        /// The (string, string, ConsumerType) signature is the one SchemaProviderFactory looks up
        /// by reflection, and it passes connection string, ADO.NET identifier and consumer type in
        /// that order.
        /// </summary>
        public OracleOleDbOleDbProvider(string connectionString, string adoNetProvider, ConsumerType dataTypeTarget)
            : base(connectionString, adoNetProvider, dataTypeTarget, Languages.Biml.AutomaticBoolean.False)
        {
            // Runs only after the base constructor has stored the connection string and consumer
            // mode.
            InitializeConnection(adoNetProvider, InvariantName);
        }

        /// <summary>
        /// Clears the length, precision or scale values that do not apply to the column's DbType,
        /// writing -1 for precision and scale and 0 for length.
        /// </summary>
        protected override void CleanUpLengthPrecisionScale(IColumnTypeSpecification column)
        {
            switch (column.DataType)
            {
                case DbType.AnsiString:
                case DbType.Binary:
                case DbType.String:
                case DbType.AnsiStringFixedLength:
                case DbType.StringFixedLength:
                    // Character and binary types keep their length; only precision and scale are
                    // cleared.
                    column.Precision = -1;
                    column.Scale = -1;
                    break;
                case DbType.Time:
                case DbType.DateTime2:
                case DbType.DateTimeOffset:
                    // Keeps a scale from 0 to 7 and replaces anything else with 7, so a scale of 9
                    // or -1 both become 7.
                    if (column.Scale < 0 || column.Scale > 7)
                    {
                        column.Scale = 7;
                    }

                    column.Length = 0;
                    column.Precision = -1;
                    break;
                case DbType.VarNumeric:
                    // Only VarNumeric columns surfaced as .NET decimal get a provider code and
                    // precision chosen by consumer mode.
                    if (column.DotNetType == typeof(decimal))
                    {
                        switch (Mode)
                        {
                            case ConsumerType.BizTalk:
                                // BizTalk gets provider code 14 with a fixed precision of 38 and
                                // scale of 4; code 14 has no case in the mapping switches below.
                                column.ProviderType = 14;
                                column.Precision = 38;
                                column.Scale = 4;
                                break;
                            case ConsumerType.DataFactory:
                                // Code 130 is the one OraOleTypeToDbType maps to StringFixedLength
                                // and ConvertToSsisDataType maps to DT_WSTR sized from RawLength.
                                column.ProviderType = 130;
                                column.Precision = -1;
                                column.Scale = -1;
                                break;
                            default:
                                column.Precision = -1;
                                column.Scale = -1;
                                break;
                        }
                    }
                    else
                    {
                        // Non-decimal VarNumeric columns keep their precision and scale.
                        column.Length = 0;    
                    }

                   break;
                // Decimal keeps both precision and scale.
                case DbType.Decimal:
                    column.Length = 0;
                    break;
                // Floating-point types keep precision, which ConvertToSsisDataType reads later,
                // but lose scale.
                case DbType.Double:
                case DbType.Single:
                    column.Length = 0;
                    column.Scale = -1;
                    break;
                // Every other type loses all three values.
                default:
                    column.Length = 0;
                    column.Precision = -1;
                    column.Scale = -1;
                    break;
            }
        }

        /// <summary>
        /// Determine the closest matching DbType from the database/rawDataType
        /// </summary>
        /// <param name="columnTypeSpecification">The column type specification.</param>
        /// <returns>
        /// DbType mapping the passed rawDatatype or null if not able to match the type(user defined types)
        /// </returns>
        public override DbType? GetColumnDbType(IColumnTypeSpecification columnTypeSpecification)
        {
            // -1 means no provider code was reported; any other value goes only to the code table,
            // so an unknown code returns null without consulting the raw type name.
            if (columnTypeSpecification.ProviderType != -1)
            {
                return OraOleTypeToDbType(columnTypeSpecification.ProviderType);
            }

            // We need to work out the precision because the driver does not return the length and scale properly
            var precision = columnTypeSpecification.Precision;
            var scale = columnTypeSpecification.Scale;
            // The conversion uses the raw type name, the byte size and whether the database
            // character set is Unicode.
            var dataType = DataTypeConversion.ToDbTypeFromOracleDataType(
                columnTypeSpecification.RawDataType, columnTypeSpecification.SizeInBytes, IsDatabaseCharSetUnicode, ref precision, ref scale);
            columnTypeSpecification.Precision = precision;
            columnTypeSpecification.Scale = scale;
            return dataType;
        }

        /// <summary>
        /// Translates an OLE DB provider code to a DbType; codes 5, 201 and 4 all become Double,
        /// Char and Clob both become StringFixedLength, and any unlisted code returns null.
        /// </summary>
        public static DbType? OraOleTypeToDbType(int providerType)
        {
            switch (providerType)
            {
                case 200:   //DbDataType.Varchar2
                    return DbType.String;
                case 135:   //DbDataType.TimeStamp
                    return DbType.DateTime;
                case 204:   //DbDataType.Long
                    return DbType.Object;
                case 205:   //DbDataType.LongRaw
                    return DbType.Binary;
                case 202:   //OraDataType.NVarchar2
                    return DbType.String;
                case 131:   //OraDataType.Decimal
                    return DbType.Decimal;
                case 130:   //OraDataType.NChar
                    return DbType.StringFixedLength;
                case 5:
                case 201:
                case 4:
                    return DbType.Double;
                case 129:   //OraDataType.Char
                    return DbType.StringFixedLength;
                case 203:   //OraDataType.Clob
                    return DbType.StringFixedLength;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Conversion to SSISDataType
        /// </summary>
        /// <param name="column">The column which is being converted.</param>
        /// <param name="useRawDataTypeModifiers">Set the column precision/length/scale based on the database's raw data type.</param>
        /// <returns>A mapped SSISDataType</returns>
        public override SsisDataType ConvertToSsisDataType(IColumnTypeSpecification column, bool useRawDataTypeModifiers)
        {
            // Known provider codes decide the SSIS type directly and may overwrite length,
            // precision or scale on the column.
            switch (column.ProviderType)
            {
                case 200:   //DbDataType.Varchar2
                    return SsisDataType.DT_WSTR;
                case 135:   //DbDataType.TimeStamp
                    column.Precision = 0;
                    column.Scale = 0;
                    return SsisDataType.DT_DBTIMESTAMP;
                case 204:   //DbDataType.Long
                    // Long and the fixed-length character codes take their length from RawLength.
                    column.Length = column.RawLength;
                    return SsisDataType.DT_BYTES;
                case 205:   //DbDataType.LongRaw
                    return SsisDataType.DT_IMAGE;
                case 202:   //OraDataType.NVarchar2
                    return SsisDataType.DT_WSTR;
                case 131:   //OraDataType.Decimal
                    return SsisDataType.DT_NUMERIC;
                case 130:   //OraDataType.NChar
                    column.Length = column.RawLength;
                    return SsisDataType.DT_WSTR;
                case 5:
                    column.Precision = 0;
                    column.Scale = 0;
                    return SsisDataType.DT_R8;
   				case 201:
                    return SsisDataType.DT_NTEXT;
                case 4:
                    column.Scale = 0;
                    return SsisDataType.DT_R4;
                case 129:   //OraDataType.Char
                    column.Length = column.RawLength;
                    return SsisDataType.DT_STR;
                case 203:   //OraDataType.Clob
                    return SsisDataType.DT_NTEXT;
               // Codes with no case here, including -1, fall back to the column's DbType.
               default:
                    switch (column.DataType)
                    {
                        case DbType.DateTime2:
                            // A DateTime2 with length 11, a scale set and precision -1 (for
                            // example scale 6) is emitted as DT_STR of length 75 instead of a
                            // timestamp.
                            if(column.Length == 11 && column.Scale > -1 && column.Precision == -1)
                            {
                                column.Length = 75;
                                column.Precision = 0;
                                column.Scale = 0;
                                return SsisDataType.DT_STR;
                            }
                            return SsisDataType.DT_DBTIMESTAMP2;
                        case DbType.Decimal:
                        case DbType.Double:
                            // Scale 0 picks the narrowest integer by precision: 2 gives DT_I1, 4
                            // gives DT_I2, 9 gives DT_I4, while 12 falls through to DT_NUMERIC. A
                            // Double with precision 0 goes to DT_R8, but a Decimal with precision
                            // 0 becomes DT_I1.
                            column.Length = 0;
                            if (column.Scale == 0)
                            {
                                if (column.DataType == DbType.Double && column.Precision == 0 && column.Scale == 0)
                                {
                                    return SsisDataType.DT_R8;
                                }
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

                            // A scale between 0 and the precision stays numeric; a scale of -1, or
                            // scale 5 with precision 3, becomes DT_R8 with both values cleared.
                            if (column.Scale >= 0 && column.Scale <= column.Precision)
                            {
                                return SsisDataType.DT_NUMERIC;
                            }
                            column.Precision = 0;
                            column.Scale = 0;
                            return SsisDataType.DT_R8;
                        case DbType.Object:
                            return SsisDataType.DT_BYTES;
                        case DbType.String:
                            // Same length-11 rule as DateTime2, producing DT_STR of length 75.
                            if (column.Length == 11 && column.Scale > -1 && column.Precision == -1)
                            {
                                column.Length = 75;
                                column.Precision = 0;
                                column.Scale = 0;
                                return SsisDataType.DT_STR;                            
                            }
                            // Only non-long strings of 1 to 4000 characters become DT_WSTR; length
                            // 0, longer strings or IsLong columns become DT_NTEXT.
                            if (!column.IsLong && column.Length > 0 && column.Length <= 4000)
                            {
                                return SsisDataType.DT_WSTR;
                            }
                            return SsisDataType.DT_NTEXT;
                        case DbType.StringFixedLength:
                            return SsisDataType.DT_WSTR;
                        default:
                            // Any other DbType, VarNumeric included, maps to DT_IMAGE.
                            return SsisDataType.DT_IMAGE;
                    }
            }
        }
    }
}
