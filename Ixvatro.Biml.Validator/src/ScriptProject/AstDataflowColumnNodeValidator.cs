/*
 * Checks the Length, Precision and Scale of a data flow column against its DbType and reports
 * errors or warnings, leaving the column unchanged. Validate runs the three checks in a fixed
 * order, and each reads only the column, so one column can receive several reports. Length must be
 * positive or -1 for string and binary types and 0 for all others. Precision is range-checked per
 * type, and Scale must fit within Precision for Decimal and be 0 for types that have no scale. A
 * value of -1 for Precision or Scale skips that check entirely.
 */
using System;
using System.Data;
using System.Globalization;
using Ixvatro.Flow.FlowFramework;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Flow.FlowFramework.Validation;
using Ixvatro.Languages.Biml.Transformation;

namespace Ixvatro.Biml.Validator.Validators.ScriptProject
{
    internal static class AstDataflowColumnNodeValidator
    {
        public static void Validate(ValidationReporter validationReporter, AstDataflowColumnNode astBufferColumnNode)
        {
            ValidateColumnLength(validationReporter, astBufferColumnNode);
            ValidateColumnPrecision(validationReporter, astBufferColumnNode);
            ValidateColumnScale(validationReporter, astBufferColumnNode);
        }

        /// <summary>
        /// Runs three independent tests: the first two cover the types that need a length, and the
        /// third warns when any other type carries one.
        /// </summary>
        private static void ValidateColumnLength(ValidationReporter validationReporter, AstDataflowColumnNode astColumnNode)
        {
            if (astColumnNode.DataType == DbType.String || astColumnNode.DataType == DbType.AnsiString || astColumnNode.DataType == DbType.StringFixedLength || astColumnNode.DataType == DbType.AnsiStringFixedLength)
            {
                // Accepts any positive Length and exactly -1. For example, a Length of 0 or -5 is
                // an error, while 4000 or -1 passes.
                if (astColumnNode.Length == 0 || astColumnNode.Length < -1)
                {
                    validationReporter.Report(
                        astColumnNode,
                        "Length",
                        Severity.Error,
                        ValidationCode.DataLength,
                        "Column of string type must specify positive Length or -1 to represent the MAX value.",
                        "Supply a positive Length, -1, or consider a different data type");
                }
            }

            // Binary follows the same rule as the string types but reports its own ValidationCode,
            // so the two cases can be told apart.
            if (astColumnNode.DataType == DbType.Binary)
            {
                if (astColumnNode.Length == 0 || astColumnNode.Length < -1)
                {
                    validationReporter.Report(
                        astColumnNode,
                        "Length",
                        Severity.Error,
                        ValidationCode.BinaryLength,
                        "Column of binary type must specify positive Length or -1 to represent the MAX value.",
                        "Supply a positive Length, -1, or consider a different data type");
                }
            }
            
            // Any non-zero Length on another type, including -1 on Int32 or Decimal, gives only a
            // warning.
            if (astColumnNode.DataType != DbType.AnsiString 
                && astColumnNode.DataType != DbType.String 
                && astColumnNode.DataType != DbType.StringFixedLength 
                && astColumnNode.DataType != DbType.AnsiStringFixedLength 
                && astColumnNode.DataType != DbType.Binary 
                && astColumnNode.Length != 0)
            {
                validationReporter.Report(
                    astColumnNode,
                    "Length",
                    Severity.Warning,
                    ValidationCode.LengthShouldBeDefault,
                    "Specified Length will be ignored",
                    "Length should be left as default value (0) for types other than string and binary");
            }
        }

        /// <summary>
        /// Picks a range and a default value for the column's DbType, then warns only when
        /// Precision is neither the default nor inside the range.
        /// </summary>
        private static void ValidateColumnPrecision(ValidationReporter validationReporter, AstDataflowColumnNode astColumnNode)
        {
            // A Precision of -1 skips the check for every type.
            if (astColumnNode.Precision == -1)
            {
                return;
            }

            int minValue;
            int maxValue;
            int defaultValue;
            switch (astColumnNode.DataType)
            {
                case DbType.Decimal:
                    minValue = 1;
                    defaultValue = 18;
                    maxValue = 38;
                    break;
                case DbType.Time:
                    minValue = 0;
                    defaultValue = 7;
                    maxValue = 7;
                    break;
                case DbType.DateTime2:
                    minValue = 0;
                    defaultValue = 7;
                    maxValue = 7;
                    break;
                case DbType.DateTimeOffset:
                    minValue = 0;
                    defaultValue = 7;
                    maxValue = 7;
                    break;
                // Types without a precision get the range 0 to 0, so a Precision of 0 passes and
                // any other value except -1 gives a warning.
                default:
                    minValue = 0;
                    maxValue = 0;
                    defaultValue = -1;
                    break;
            }

            // The default value bypasses the range check. For Decimal, Precision 18 passes, while
            // 0 (below 1) or 40 (above 38) gives a warning. For Time, DateTime2 and DateTimeOffset
            // the default of 7 is also the maximum, so the valid values are 0 to 7.
            if (astColumnNode.Precision != defaultValue)
            {
                if (astColumnNode.Precision < minValue || astColumnNode.Precision > maxValue)
                {
                    string message = string.Format(
                        CultureInfo.InvariantCulture,
                        "Column {0} of type {1}, precision {2} must specify a precision ranging from {3} <= p <= {4}, Precision will be set to the type default of {5}",
                        astColumnNode.Name,
                        astColumnNode.DataType,
                        astColumnNode.Precision,
                        minValue,
                        maxValue,
                        defaultValue);

                    validationReporter.Report(
                        astColumnNode,
                        "Precision",
                        Severity.Warning,
                        ValidationCode.PrecisionShouldBeInRange,
                        message,
                        "Supply a precision within range or consider a different data type");
                }
            }
        }

        /// <summary>
        /// Checks a decimal scale against the column's precision, then warns about a non-zero scale
        /// on types that have no scale. A Scale of -1 skips both tests.
        /// </summary>
        private static void ValidateColumnScale(ValidationReporter validationReporter, AstDataflowColumnNode astColumnNode)
        {
            if (astColumnNode.Scale == -1)
            {
                return;
            }

            if (astColumnNode.DataType == DbType.Decimal)
            {
                // The column's own Precision is the upper bound. For example, Precision 10 with
                // Scale 12 is an error, while Scale 10 or 0 passes.
                if (astColumnNode.Scale < 0 || astColumnNode.Scale > astColumnNode.Precision)
                {
                    string message = string.Format(
                        CultureInfo.InvariantCulture,
                        "Column {0} of decimal(precision={1},scale={2}) type must specify a scale ranging from 0 <= scale <= precision.",
                        astColumnNode.Name,
                        astColumnNode.Precision,
                        astColumnNode.Scale);

                    validationReporter.Report(
                        astColumnNode,
                        "Scale",
                        Severity.Error,
                        ValidationCode.DecimalScaleShouldBeInRange,
                        message,
                        "Supply a correct scale or consider a different data type");
                }
            }

            // Time, DateTime2 and DateTimeOffset accept any scale here without a range check, and
            // Decimal was already checked above.
            switch (astColumnNode.DataType)
            {
                case DbType.Decimal:
                case DbType.Time:
                case DbType.DateTime2:
                case DbType.DateTimeOffset:
                    break;
                default:
                    // Any non-zero scale on another type, such as Scale 2 on Int32, gives a
                    // warning saying the value will be ignored.
                    if (astColumnNode.Scale != 0)
                    {
                        validationReporter.Report(
                        astColumnNode,
                        "Scale",
                        Severity.Warning,
                        ValidationCode.ScaleShouldBeDefault,
                        string.Format(CultureInfo.CurrentCulture, "Specified Scale on Column {0} will be ignored.", astColumnNode.Name),
                        "Scale should be left as default value (0) for types other than Decimal, Time, DateTime2, and DateTimeOffset");
                    }
                    break;
            }
        }
    }
}
