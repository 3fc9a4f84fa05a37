/*
 * Implements the SSIS cast expression (DT_xxx, args...) operand. The operand is evaluated first,
 * then CastType selects a conversion method on EvaluationResult. For types that take a length,
 * scale, precision or codepage, those values are evaluated from Arguments with the same context.
 * DT_DBTIME, the scaled time types, DT_BYTES and DT_WSTR throw EvaluationTruncationException when
 * the value would lose data, while DT_CY, DT_DECIMAL and DT_NUMERIC cut extra digits silently. A
 * wrong argument count throws ExpressionSyntaxException, and a null operand yields a null of the
 * target type without evaluating any argument.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Ixvatro.Utility.DataType;

namespace Ixvatro.Languages.SsisGrammar
{
    internal class CastOperatorEvaluator : IEvaluator
    {
        public CastOperatorEvaluator(string castType, IList<IEvaluator> arguments, IEvaluator expression)
        {
            // Upper-casing makes the cast name case-insensitive: "dt_i4" matches the "DT_I4" case
            // below and the enum name parsed for nulls.
            CastType = castType.ToUpperInvariant();
            Arguments = arguments;
            Expression = expression;
        }

        /// <summary>
        /// Extra cast parameters, in order; each helper checks the count it needs and evaluates
        /// them only after the operand.
        /// </summary>
        public IList<IEvaluator> Arguments { get; private set; }

        public string CastType { get; private set; }

        public IEvaluator Expression { get; private set; }

        public EvaluationResult Evaluate(EvaluationContext context)
        {
            EvaluationResult expression = Expression.Evaluate(context);
            // Null short-circuits before the switch, so argument counts are not checked for null
            // input. Enum.Parse needs CastType to be an SsisDataType name; an unknown name throws
            // ArgumentException here rather than the NotSupportedException of the default case.
            if (expression.IsNull)
                return new EvaluationResult(null, (SsisDataType)Enum.Parse(typeof(SsisDataType), CastType));

            switch (CastType)
            {
                case "DT_I1": return new EvaluationResult(expression.ToSByte());
                case "DT_I2": return new EvaluationResult(expression.ToInt16());
                case "DT_I4": return new EvaluationResult(expression.ToInt32());
                case "DT_I8": return new EvaluationResult(expression.ToInt64());
                case "DT_UI1": return new EvaluationResult(expression.ToByte());
                case "DT_UI2": return new EvaluationResult(expression.ToUInt16());
                case "DT_UI4": return new EvaluationResult(expression.ToUInt32());
                case "DT_UI8": return new EvaluationResult(expression.ToUInt64());
                case "DT_R4": return new EvaluationResult(expression.ToSingle());
                case "DT_R8": return new EvaluationResult(expression.ToDouble());
                case "DT_STR": return CastStr(expression, context);
                case "DT_WSTR": return CastWStr(expression, context);
                // DT_DATE goes through the OLE Automation date conversion, whereas DT_DBTIMESTAMP
                // keeps the plain DateTime.
                case "DT_DATE": return new EvaluationResult(expression.ToOleAutomationDateTime(), SsisDataType.DT_DATE);
                case "DT_BOOL": return new EvaluationResult(expression.ToBoolean());
                case "DT_NUMERIC": return CastNumeric(expression, context);
                case "DT_DECIMAL": return CastDecimal(expression, context);
                case "DT_CY": return CastCy(expression);
                case "DT_GUID": return new EvaluationResult(expression.ToGuid(), SsisDataType.DT_GUID);
                case "DT_BYTES": return CastBytes(expression, context);
                // .Date drops the time of day, so 13:45 on some day becomes midnight of that same
                // day.
                case "DT_DBDATE": return new EvaluationResult(expression.ToDateTime().Date, SsisDataType.DT_DBDATE);
                case "DT_DBTIME": return CastDbTime(expression);
                case "DT_DBTIME2": return CastDbTime2(expression, context);
                case "DT_DBTIMESTAMP": return new EvaluationResult(expression.ToDateTime(), SsisDataType.DT_DBTIMESTAMP);
                case "DT_DBTIMESTAMP2": return CastDbTimestamp2(expression, context);
                case "DT_DBTIMESTAMPOFFSET": return CastDateTimeOffset(expression, context);
                case "DT_FILETIME": return new EvaluationResult(expression.ToFileTime(), SsisDataType.DT_FILETIME);
                case "DT_IMAGE":
                    {
                        // Unlike DT_BYTES, this takes no length argument and makes no truncation
                        // check; the recorded length is the array's own.
                        byte[] value = expression.ToByteArray();
                        return new EvaluationResult(value, SsisDataType.DT_IMAGE, 0, value.Length, 0, 0);
                    }
                case "DT_TEXT": return CastText(expression, context);
                // DT_NTEXT takes no arguments and records no length or codepage.
                case "DT_NTEXT": return new EvaluationResult(expression.ToString(), SsisDataType.DT_NTEXT);
                default: throw new NotSupportedException(string.Format(CultureInfo.InvariantCulture, "Cast operator {0} is not supported", CastType));
            }
        }

        private static EvaluationResult CastCy(EvaluationResult expression)
        {
            // Example: 12.345678 leaves a remainder of 0.000078 against 0.0001, giving 12.3456.
            // Because decimal.Remainder keeps the dividend's sign, -1.23456 becomes -1.2345, so
            // the cut is toward zero.
            decimal value = expression.ToDecimal();
            // Drops digits beyond the 4th decimal place (1/10^4 = 1e-4) by subtracting the
            // remainder, and records scale 4.
            return new EvaluationResult(value - decimal.Remainder(value, 1.0m / Convert.ToDecimal(Math.Pow(10, 4))), SsisDataType.DT_CY, 0, 0, 4, 0);
        }

        private static EvaluationResult CastDbTime(EvaluationResult expression)
        {
            TimeSpan value = expression.ToTimeSpan();
            // Only whole seconds pass. A value of 1.5 seconds leaves 5,000,000 ticks of remainder
            // and throws, while 90 seconds passes unchanged.
            if (value.Ticks % TimeSpan.TicksPerSecond != 0)
                throw new EvaluationTruncationException("Expression with value {0} is truncated by (DT_DBTIME)", new object[] { value.ToString() });
            else
                return new EvaluationResult(value, SsisDataType.DT_DBTIME);
        }

        private EvaluationResult CastBytes(EvaluationResult expression, EvaluationContext context)
        {
            if (Arguments.Count != 1)
                throw new ExpressionSyntaxException("Cast to DT_BYTES requires a length: (DT_BYTES, <int::length>)");
            
            // The length is evaluated on every call, and a value exactly length bytes long is
            // accepted.
            int length = Arguments[0].Evaluate(context).ToInt32();
            byte[] value = expression.ToByteArray();
            if (value.Length > length)
                throw new EvaluationTruncationException("Expression with value {0} is truncated by (DT_BYTES,{1})", new object[] { expression, length });
            else
                return new EvaluationResult(value, SsisDataType.DT_BYTES, 0, value.Length, 0, 0);
        }

        private EvaluationResult CastDateTimeOffset(EvaluationResult expression, EvaluationContext context)
        {
            if (Arguments.Count != 1)
                throw new ExpressionSyntaxException("Cast to DT_DBTIMESTAMPOFFSET requires a scale: (DT_DBTIMESTAMPOFFSET, <int::scale>)");
            
            int scale = Arguments[0].Evaluate(context).ToInt32();
            DateTimeOffset value = expression.ToDateTimeOffset();
            // The allowed step is TicksPerSecond / 10^scale ticks, computed in double. Scale 3
            // gives 10000, so the time of day must be whole milliseconds; scale 7 gives 1, so any
            // value passes. Only the time of day is tested, not the offset.
            if (value.TimeOfDay.Ticks % (TimeSpan.TicksPerSecond / Math.Pow(10, scale)) != 0)
                throw new EvaluationTruncationException("Expression with value {0} is truncated by (DT_DBTIMESTAMPOFFSET,{1})",
                    new object[] { value.ToString(CultureInfo.InvariantCulture), scale });
            else
                return new EvaluationResult(value, SsisDataType.DT_DBTIMESTAMPOFFSET, 0, 0, scale, 0);
        }

        private EvaluationResult CastDbTime2(EvaluationResult expression, EvaluationContext context)
        {
            if (Arguments.Count != 1)
                throw new ExpressionSyntaxException("Cast to DT_DBTIME2 requires a scale: (DT_DBTIME2, <int::scale>)");
            
            int scale = Arguments[0].Evaluate(context).ToInt32();
            TimeSpan value = expression.ToTimeSpan();
            // Same rule as the offset cast but applied to all ticks of the TimeSpan; for example,
            // scale 0 requires whole seconds.
            if (value.Ticks % (TimeSpan.TicksPerSecond / Math.Pow(10, scale)) != 0)
                throw new EvaluationTruncationException("Expression with value {0} is truncated by (DT_DBTIME2,{1})",
                    new object[] { value.ToString(), scale });
            else
                return new EvaluationResult(expression.ToTimeSpan(), SsisDataType.DT_DBTIME2, 0, 0, scale, 0);
        }

        private EvaluationResult CastDbTimestamp2(EvaluationResult expression, EvaluationContext context)
        {
            if (Arguments.Count != 1)
                throw new ExpressionSyntaxException("Cast to DT_DBTIMESTAMP2 requires a scale: (DT_DBTIMESTAMP2, <int::scale>)");
            
            int scale = Arguments[0].Evaluate(context).ToInt32();
            DateTime value = expression.ToDateTime();
            // Tested on TimeOfDay only, so the date part can never trigger truncation.
            if (value.TimeOfDay.Ticks % (TimeSpan.TicksPerSecond / Math.Pow(10, scale)) != 0)
                throw new EvaluationTruncationException("Expression with value {0} is truncated by (DT_DBTIMESTAMP2,{1})",
                    new object[] { value.ToString(CultureInfo.InvariantCulture), scale });
            else
                return new EvaluationResult(value, SsisDataType.DT_DBTIMESTAMP2, 0, 0, scale, 0);
        }

        private EvaluationResult CastDecimal(EvaluationResult expression, EvaluationContext context)
        {
            if (Arguments.Count != 1)
                throw new ExpressionSyntaxException("Cast to DT_DECIMAL requires a scale: (DT_DECIMAL, <int::scale>)");
            
            decimal value = expression.ToDecimal();
            int scale = Arguments[0].Evaluate(context).ToInt32();
            decimal result;
            try
            {
                // Cuts toward zero to scale digits, so scale 2 turns 3.14159 into 3.14. For large
                // scales Convert.ToDecimal(10^scale) exceeds decimal's range (about 7.9e28), and
                // the OverflowException path keeps the value uncut.
                result = value - decimal.Remainder(value, 1.0m / Convert.ToDecimal(Math.Pow(10, scale)));
            }
            catch (OverflowException)
            {
                result = value;
            }

            return new EvaluationResult(result, SsisDataType.DT_DECIMAL, 0, 0, scale, 0);
        }

        private EvaluationResult CastNumeric(EvaluationResult expression, EvaluationContext context)
        {
            if (Arguments.Count != 2)
                throw new ExpressionSyntaxException("Cast to DT_NUMERIC requires a precision and scale: (DT_NUMERIC, <int::precision>, <int::scale>)");
            
            decimal value = expression.ToDecimal();
            int precision = Arguments[0].Evaluate(context).ToInt32();
            int scale = Arguments[1].Evaluate(context).ToInt32();
            // Scale is capped at 28, decimal's maximum, before any use, so the scale recorded on
            // the result is the capped one.
            scale = scale > 28 ? 28 : scale;
            // Counts the integer digits of |value|, at least 1: 123.456 gives floor(log10 123)+1 =
            // 3, and 0.5 goes through Max(1.0) and gives 1.
            var numDigits = Convert.ToInt32(Math.Floor(Math.Log10(Math.Max(1.0, (double)Math.Abs(decimal.Truncate(value))))+1));
            int newScale = scale - numDigits + 1;
            // The cut position counts from the integer part. With scale 2, 123.456 gives newScale
            // = 2 - 3 + 1 = 0, a remainder of 0.456 against 1, and a result of 123. With scale 2,
            // 5.678 gives newScale = 2, a remainder of 0.008 and a result of 5.67. Precision is
            // only recorded, not enforced.
            decimal roundedValue = value - decimal.Remainder(value, 1.0m / Convert.ToDecimal(Math.Pow(10, newScale)));

            return new EvaluationResult(roundedValue, SsisDataType.DT_NUMERIC, precision, 0, scale, 0);
        }

        private EvaluationResult CastStr(EvaluationResult expression, EvaluationContext context)
        {
            if (Arguments.Count != 2)
                throw new ExpressionSyntaxException("Cast to DT_STR requires a length and a codepage: (DT_STR, <int::length>, <int::codepage>)");
            
            // No length check or truncation is done here, unlike DT_WSTR; length and codepage are
            // only recorded on the result.
            string value = expression.ToString();
            int length = Arguments[0].Evaluate(context).ToInt32();
            int codepage = Arguments[1].Evaluate(context).ToInt32();

            return new EvaluationResult(value, SsisDataType.DT_STR, 0, length, 0, codepage);
        }

        private EvaluationResult CastText(EvaluationResult expression, EvaluationContext context)
        {
            if (Arguments.Count != 1)
                throw new ExpressionSyntaxException("Cast to DT_TEXT requires a codepage: (DT_TEXT, <int::codepage>)");

            string value = expression.ToString();
            int codepage = Arguments[0].Evaluate(context).ToInt32();

            return new EvaluationResult(value, SsisDataType.DT_TEXT, 0, 0, 0, codepage);
        }

        private EvaluationResult CastWStr(EvaluationResult expression, EvaluationContext context)
        {
            if (Arguments.Count != 1)
                throw new ExpressionSyntaxException("Cast to DT_WSTR requires a length: (DT_WSTR, <int::length>)");

            string value = expression.ToString();
            int length = Arguments[0].Evaluate(context).ToInt32();
            // Length counts UTF-16 chars, and a string exactly length long is accepted; the result
            // is built from the actual length, not the requested one.
            if (value.Length > length)
                throw new EvaluationTruncationException("Expression with value {0} is truncated by (DT_WSTR,{1})", new object[] { value, length });
            else
                return new EvaluationResult(value, 0, value.Length);
        }
    }
}
