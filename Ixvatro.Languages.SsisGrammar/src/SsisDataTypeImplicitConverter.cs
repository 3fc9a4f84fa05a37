using System;
using System.Globalization;
using Ixvatro.Utility.DataType;

namespace Ixvatro.Languages.SsisGrammar
{
    /// <summary>
    /// Brings the two operands of a binary operator, comparison or conditional to one type, as
    /// SSIS converts them implicitly. Operands that are already alike, or that SSIS never
    /// converts (a string against a number, say), come back as they were evaluated, and the
    /// evaluator that called decides whether they can be combined.
    /// </summary>
    internal static class SsisDataTypeImplicitConverter
    {
        /// <summary>
        /// Evaluates both operands and converts them: numbers to the narrowest type that holds
        /// both (integers of either sign, then decimal, then floating point), DT_STR with DT_WSTR
        /// to DT_WSTR, and dates of different kinds to DT_DBTIMESTAMP. A typeless null takes the
        /// other operand's type. Both results then carry the same CLR type.
        /// </summary>
        public static Tuple<EvaluationResult, EvaluationResult> ImplicitConvert(IEvaluator left, IEvaluator right, EvaluationContext context)
        {
            EvaluationResult leftResult = left.Evaluate(context);
            EvaluationResult rightResult = right.Evaluate(context);

            if (leftResult.IsNull || rightResult.IsNull)
            {
                if (leftResult.SsisDataType == SsisDataType.Null && rightResult.SsisDataType != SsisDataType.Null)
                    leftResult = new EvaluationResult(null, rightResult.SsisDataType);
                else if (rightResult.SsisDataType == SsisDataType.Null && leftResult.SsisDataType != SsisDataType.Null)
                    rightResult = new EvaluationResult(null, leftResult.SsisDataType);

                return Tuple.Create(leftResult, rightResult);
            }

            var leftCategory = Category(leftResult);
            var rightCategory = Category(rightResult);

            if (leftCategory == EvaluationResultDataTypeCategory.String && rightCategory == EvaluationResultDataTypeCategory.String)
            {
                // A Unicode operand makes both Unicode.
                if (leftResult.SsisDataType != rightResult.SsisDataType)
                {
                    leftResult = new EvaluationResult(leftResult.ToString(), SsisDataType.DT_WSTR);
                    rightResult = new EvaluationResult(rightResult.ToString(), SsisDataType.DT_WSTR);
                }

                return Tuple.Create(leftResult, rightResult);
            }

            if (IsNumeric(leftCategory) && IsNumeric(rightCategory))
            {
                Type target = NumericTarget(leftResult.Value.GetType(), rightResult.Value.GetType());
                return Tuple.Create(ConvertTo(leftResult, target), ConvertTo(rightResult, target));
            }

            if (IsDate(leftCategory) && IsDate(rightCategory) && leftResult.SsisDataType != rightResult.SsisDataType)
            {
                return Tuple.Create(
                    new EvaluationResult(leftResult.ToDateTime(), SsisDataType.DT_DBTIMESTAMP),
                    new EvaluationResult(rightResult.ToDateTime(), SsisDataType.DT_DBTIMESTAMP));
            }

            return Tuple.Create(leftResult, rightResult);
        }

        private static EvaluationResultDataTypeCategory Category(EvaluationResult result)
        {
            try
            {
                return result.ResultCategory;
            }
            catch (NotSupportedException)
            {
                return EvaluationResultDataTypeCategory.None;
            }
        }

        private static bool IsNumeric(EvaluationResultDataTypeCategory category)
        {
            return category == EvaluationResultDataTypeCategory.Integer
                || category == EvaluationResultDataTypeCategory.Floating
                || category == EvaluationResultDataTypeCategory.Fixed;
        }

        private static bool IsDate(EvaluationResultDataTypeCategory category)
        {
            return category == EvaluationResultDataTypeCategory.DateTime;
        }

        private static EvaluationResult ConvertTo(EvaluationResult result, Type target)
        {
            if (result.Value.GetType() == target)
                return result;

            return new EvaluationResult(Convert.ChangeType(result.Value, target, CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Floating point wins over everything (DT_R4 only when both are DT_R4), then decimal.
        /// Integers of one sign widen to the wider one; a signed with an unsigned integer goes to
        /// a signed type wide enough for both, or decimal beside DT_UI8.
        /// </summary>
        private static Type NumericTarget(Type left, Type right)
        {
            if (left == right)
                return left;

            if (left == typeof(double) || right == typeof(double) || left == typeof(float) || right == typeof(float))
                return typeof(double);

            if (left == typeof(decimal) || right == typeof(decimal))
                return typeof(decimal);

            bool leftUnsigned = IsUnsigned(left);
            bool rightUnsigned = IsUnsigned(right);
            int leftSize = Size(left);
            int rightSize = Size(right);

            if (leftUnsigned == rightUnsigned)
                return leftSize >= rightSize ? left : right;

            int signedSize = leftUnsigned ? rightSize : leftSize;
            int unsignedSize = leftUnsigned ? leftSize : rightSize;
            if (signedSize > unsignedSize)
                return leftUnsigned ? right : left;

            switch (unsignedSize)
            {
                case 1: return typeof(short);
                case 2: return typeof(int);
                case 4: return typeof(long);
                default: return typeof(decimal);
            }
        }

        private static bool IsUnsigned(Type type)
        {
            return type == typeof(byte) || type == typeof(ushort) || type == typeof(uint) || type == typeof(ulong);
        }

        private static int Size(Type type)
        {
            switch (Type.GetTypeCode(type))
            {
                case TypeCode.SByte:
                case TypeCode.Byte:
                    return 1;
                case TypeCode.Int16:
                case TypeCode.UInt16:
                    return 2;
                case TypeCode.Int32:
                case TypeCode.UInt32:
                    return 4;
                default:
                    return 8;
            }
        }
    }
}
