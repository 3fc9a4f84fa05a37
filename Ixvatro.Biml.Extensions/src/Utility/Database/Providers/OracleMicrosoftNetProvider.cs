/*
 * Maps column metadata reported through the System.Data.OracleClient provider to SSIS data types
 * and to DbType values. ConvertToSsisDataType first switches on the numeric provider type code.
 * Only when no code matches does it switch on the column's DbType, and it falls back to DT_IMAGE.
 * GetColumnDbType picks either the provider-code map in ToDbTypeFromSystemOracleDbType or a
 * conversion from the raw Oracle type name, depending on whether a provider code is present (-1
 * means none). Several branches rewrite the column's Length, Precision and Scale in place, so the
 * column object passed in carries the adjusted modifiers after the call.
 */
namespace Ixvatro.Utility.Database.Providers
{
    using System;
    using System.Data;
    using System.Security.Permissions;
    using Ixvatro.Languages.Biml;
    using Ixvatro.Utility.Database.Specification;
    using Ixvatro.Utility.DataType;
    using Ixvatro.Utility.Extensions;

    /// <summary>
    /// A .NET Framework provider for Oracle using the Microsoft System.Data.OracleClient data provider
    /// </summary>
    [DbProviderAttribute("System.Data.OracleClient")]
    public sealed class OracleMicrosoftNetProvider : OracleProviderBase
    {
        /// <summary>
        /// This is the same string as the DbProviderAttribute on the class, and it is passed to
        /// InitializeConnection as the invariant provider name.
        /// </summary>
        private const string InvariantName = "System.Data.OracleClient";

        /// <summary>
        /// Initializes a new instance of the <see cref="OracleMicrosoftNetProvider"/> class.
        /// Create a new OracleMicrosoftNetProvider
        /// </summary>
        /// <param name="connectionString">Connection String</param>
        /// <param name="adoNetProvider">ADO .NET DB Provider</param>
        /// <param name="dataTypeTarget">Target Consumer</param>
        public OracleMicrosoftNetProvider(string connectionString, string adoNetProvider, ConsumerType dataTypeTarget)
            : base(connectionString, adoNetProvider, dataTypeTarget, Ixvatro.Languages.Biml.AutomaticBoolean.False)
        {
            // Runs after the base constructor, which receives AutomaticBoolean.False as its fourth
            // argument; the connection is initialized with both the caller's provider name and
            // this class's invariant name.
            this.InitializeConnection(adoNetProvider, InvariantName);
        }

        /// <summary>
        /// Convert the provider specific type to SSIS
        /// </summary>
        /// <param name="column">Column definition</param>
        /// <param name="useRawDataTypeModifiers">Should type modifiers be used</param>
        /// <returns>The SSIS data type</returns>
        public override SsisDataType ConvertToSsisDataType(IColumnTypeSpecification column, bool useRawDataTypeModifiers)
        {
            var length = column.Length;
            var precision = column.Precision;
            var scale = column.Scale;

            // Provider codes are tested first and every matching case returns, so the DbType
            // switch below is reached only for codes not listed here. These codes are mapped
            // separately from ToDbTypeFromSystemOracleDbType, which treats some of them
            // differently (7 becomes DbType.Binary there but DT_DBTIME here).
            switch (column.ProviderType)
            {
                case 1:
                case 2:
                    {
                        return SsisDataType.DT_BYTES;
                    }

                case 23:
                    {
                        return SsisDataType.DT_UI1;
                    }

                case 3:
                    {
                        return SsisDataType.DT_STR;
                    }

                case 4:
                    {
                        return SsisDataType.DT_TEXT;
                    }

                case 6:
                    {
                        return SsisDataType.DT_DBTIMESTAMP;
                    }

                case 29:
                    {
                        return SsisDataType.DT_NUMERIC;
                    }

                case 13:
                    {
                        // Precision and scale are reloaded from the raw values before adjusting,
                        // so repeated calls on the same column start from the same numbers instead
                        // of compounding earlier rewrites.
                        column.Precision = column.RawPrecision;
                        column.Scale = column.RawScale;
                        // A 38/38 pair is rewritten to precision 38, scale 4, so the scale-129
                        // check below no longer applies to it.
                        if (column.Precision == 38 && column.Scale == 38)
                        {
                            column.Scale = 4;
                        }

                        // A scale of 129 is remapped by precision. For example, precision 10 gives
                        // scale 10 and precision 20. Precision 25 gives scaleDiff 6, so scale 13
                        // and precision 38. Precision 36 gives scale 4 and precision 38.
                        if (column.Scale == 129)
                        {
                            if (column.Precision < 20)
                            {
                                column.Scale = column.Precision;
                                column.Precision = column.Precision * 2;
                            }
                            else
                            {
                                if (column.Precision < 34)
                                {
                                    // For precision 20 to 33 the scale drops by one for each digit
                                    // above 19, so 20 gives 18 and 33 gives 5, and precision is
                                    // then fixed at 38.
                                    var scaleDiff = column.Precision - 19;
                                    column.Scale = 19 - scaleDiff;
                                }
                                else
                                {
                                    column.Scale = 4;
                                }

                                column.Precision = 38;
                            }
                        }

                        // Every code-13 path ends as DT_NUMERIC whatever the adjusted numbers are,
                        // while code 29 returns DT_NUMERIC without touching precision or scale.
                        return SsisDataType.DT_NUMERIC;
                    }

                case 30:
                    {
                        return SsisDataType.DT_R8;
                    }

                case 10:
                    {
                        return SsisDataType.DT_I8;
                    }

                case 9:
                    {
                        return SsisDataType.DT_IMAGE;
                    }

                case 27:
                    {
                        return SsisDataType.DT_I2;
                    }

                case 28:
                    {
                        return SsisDataType.DT_I4;
                    }

                case 7:
                    {
                        // Time columns carry no precision or scale into SSIS, so both are cleared
                        // on the column.
                        column.Precision = 0;
                        column.Scale = 0;
                        return SsisDataType.DT_DBTIME;
                    }

                case 8:
                    {
                        return SsisDataType.DT_I4;
                    }

                case 12:
                    {
                        return SsisDataType.DT_NTEXT;
                    }

                case 11:
                    {
                        return SsisDataType.DT_WSTR;
                    }

                case 14:
                    {
                        return SsisDataType.DT_WSTR;
                    }

                case 15:
                    {
                        return SsisDataType.DT_BYTES;
                    }

                case 122:
                    {
                        return SsisDataType.DT_DECIMAL;
                    }

                case 18:
                    {
                        // Precision is cleared for codes 18, 19 and 20, but the reported scale is
                        // kept.
                        column.Precision = 0;
                        return SsisDataType.DT_DBTIMESTAMP;
                    }

                case 19:
                    {
                        column.Precision = 0;
                        return SsisDataType.DT_DBTIMESTAMP;
                    }

                case 20:
                    {
                        column.Precision = 0;
                        return SsisDataType.DT_DBTIMESTAMP;
                    }

                case 24:
                    {
                        return SsisDataType.DT_I2;
                    }

                case 25:
                    {
                        return SsisDataType.DT_I4;
                    }

                case 22:
                    {
                        // Byte-semantic columns map to the ANSI text type, and all others to the
                        // Unicode string type.
                        if (column.IsByteSemantic)
                        {
                            return SsisDataType.DT_TEXT;
                        }

                        return SsisDataType.DT_WSTR;
                    }
            }

            // Fallback on the DbType already assigned to the column; any type not listed here ends
            // as DT_IMAGE.
            switch (column.DataType)
            {
                case DbType.DateTime2:
                    {
                        // A DateTime2 column with length 11, a known scale and no precision (-1)
                        // is emitted as a 75-character ANSI string with zero precision and scale,
                        // instead of DT_DBTIMESTAMP2.
                        if (column.Length == 11 && column.Scale > -1 && column.Precision == -1)
                        {
                            column.Length = 75;
                            column.Precision = 0;
                            column.Scale = 0;

                            return SsisDataType.DT_STR;
                        }

                        return SsisDataType.DT_DBTIMESTAMP2;
                    }

                case DbType.Decimal:
                case DbType.Double:
                    {
                        // Length has no meaning for the numeric SSIS types chosen below, so it is
                        // cleared on every path of this case.
                        column.Length = 0;

                        // Integer narrowing is considered only for whole numbers (scale 0); a
                        // Double with precision and scale both 0 returns DT_R8 first and keeps
                        // those values.
                        if (column.Scale == 0)
                        {
                            // Not sure why we check this redundant condition.
                            if (column.DataType == DbType.Double && column.Precision == 0 && column.Scale == 0)
                            {
                                return SsisDataType.DT_R8;
                            }

                            // Whole numbers narrow by digit count: precision 2 gives DT_I1, 4
                            // gives DT_I2 and 9 gives DT_I4, each with precision and scale reset
                            // to 0. Precision 10 or more falls through to the checks below.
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

                        // A valid fixed-point shape keeps its numbers, so precision 12 with scale
                        // 2 becomes DT_NUMERIC. A negative scale, or a scale above the precision
                        // (precision 5, scale 8), falls through to DT_R8 with both zeroed.
                        if (column.Scale >= 0 && column.Scale <= column.Precision)
                        {
                            return SsisDataType.DT_NUMERIC;
                        }

                        column.Precision = 0;
                        column.Scale = 0;
                        return SsisDataType.DT_R8;
                    }

                case DbType.Object:
                    {
                        return SsisDataType.DT_BYTES;
                    }

                case DbType.String:
                    {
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

                        // Non-long strings of 1 to 4000 characters become DT_WSTR. Long strings
                        // and zero or negative lengths become DT_NTEXT.
                        if (!column.IsLong && column.Length > 0 && column.Length <= 4000)
                        {
                            return SsisDataType.DT_WSTR;
                        }

                        return SsisDataType.DT_NTEXT;
                    }

                case DbType.StringFixedLength:
                    {
                        return SsisDataType.DT_WSTR;
                    }
            }

            // Reached only when ProviderType matched no case above and the DbType is none of the
            // handled types.
            return SsisDataType.DT_IMAGE;
        }

        /// <summary>
        /// Gets a DbType from a Column definition
        /// </summary>
        /// <param name="columnTypeSpecification">Column Definition</param>
        /// <returns>DbType for the given column definition</returns>
        public override DbType? GetColumnDbType(IColumnTypeSpecification columnTypeSpecification)
        {
            // Length, precision and scale are copied to locals so the conversions can rewrite them
            // by reference. Precision and scale are written back afterwards, while length changes
            // stay local.
            DbType result;
            int length = columnTypeSpecification.Length;
            int precision = columnTypeSpecification.Precision;
            int scale = columnTypeSpecification.Scale;
            // -1 marks a column with no provider code. Such a column is converted from its raw
            // Oracle type name, byte size and the database character set instead.
            if (columnTypeSpecification.ProviderType != -1)
            {
                result = this.ToDbTypeFromSystemOracleDbType(columnTypeSpecification.ProviderType, ref length, ref precision, ref scale, columnTypeSpecification.IsByteSemantic);
            }
            else
            {
                result = DataTypeConversion.ToDbTypeFromOracleDataType(columnTypeSpecification.RawDataType, columnTypeSpecification.SizeInBytes, this.IsDatabaseCharSetUnicode, ref precision, ref scale);
            }

            columnTypeSpecification.Precision = precision;
            columnTypeSpecification.Scale = scale;
            return result;
        }

        /// <summary>
        /// Converts a provider type to a DbType
        /// </summary>
        /// <param name="oracleDbType">Provider Type</param>
        /// <param name="length">Length of the data type</param>
        /// <param name="precision">Precision of the data type</param>
        /// <param name="scale">Scale of the data type</param>
        /// <param name="isByteSemantic">If the type uses byte semantics</param>
        /// <returns>The DbType for the given provider type</returns>
        public DbType ToDbTypeFromSystemOracleDbType(int oracleDbType, ref int length, ref int precision, ref int scale, bool isByteSemantic)
        {
            // Returns a DbType and may adjust the modifiers passed by reference. Apart from its
            // parameters, it reads only IsDatabaseCharSetUnicode, and only for code 22.
            switch (oracleDbType)
            {
                case 1:
                case 2:
                case 7:
                case 15:
                    {
                        return DbType.Binary;
                    }

                case 23:
                    {
                        return DbType.Byte;
                    }

                case 3:
                    {
                        return DbType.AnsiStringFixedLength;
                    }

                case 4:
                    {
                        return DbType.AnsiString;
                    }

                case 6:
                    {
                        return DbType.DateTime;
                    }

                case 13:
                case 29:
                    {
                        // Numeric codes clear length. With scale 0, precision 2 gives Byte with
                        // precision and scale zeroed, 4 gives Int16 and 9 gives Int32.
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

                        // Precision 15 with scale 0, or precision 12 with scale 2, stays Decimal.
                        // A negative scale, or a scale greater than the precision, becomes Double
                        // with both values zeroed.
                        if (scale >= 0 && scale <= precision)
                        {
                            return DbType.Decimal;
                        }

                        precision = 0;
                        scale = 0;
                        return DbType.Double;
                    }

                case 30:
                    {
                        return DbType.Double;
                    }

                case 10:
                case 9:
                    {
                        return DbType.Int64;
                    }

                case 27:
                    {
                        return DbType.Int16;
                    }

                case 28:
                    {
                        return DbType.Int32;
                    }

                case 8:
                    {
                        return DbType.Int32;
                    }

                case 12:
                    {
                        return DbType.String;
                    }

                case 11:
                    {
                        return DbType.StringFixedLength;
                    }

                case 14:
                    {
                        return DbType.String;
                    }

                case 122:
                    {
                        return DbType.Decimal;
                    }

                case 18:
                    {
                        // Precision is cleared for these three timestamp codes, and scale passes
                        // through unchanged.
                        precision = 0;
                        return DbType.DateTime2;
                    }

                case 19:
                    {
                        precision = 0;
                        return DbType.DateTime2;
                    }

                case 20:
                    {
                        precision = 0;
                        return DbType.DateTime2;
                    }

                case 24:
                    {
                        return DbType.Int16;
                    }

                case 25:
                    {
                        return DbType.Int32;
                    }

                case 22:
                    {
                        // DbType.String is chosen only when the column uses character semantics
                        // and the database character set is Unicode; every other combination gives
                        // AnsiString.
                        if (!isByteSemantic && this.IsDatabaseCharSetUnicode)
                        {
                            return DbType.String;
                        }

                        return DbType.AnsiString;
                    }

                default:
                    {
                        // Any unlisted code maps to DbType.String without changing the modifiers.
                        return DbType.String;
                    }
            }
        }
    }
}
