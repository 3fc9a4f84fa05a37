/*
 * Evaluates an arithmetic or string operator node. It first gets the operand results: in
 * single-operand mode one result serves as both sides; otherwise SsisDataTypeImplicitConverter
 * brings two results to a common type. It then picks a generic Calculator by the runtime type of
 * the left value and passes it the operation and Argument. Strings are handled only when both
 * sides are strings, and a null on either side short-circuits to a typed null result. Any failure
 * inside the calculation, including cast errors and calculator exceptions, surfaces as a
 * NotSupportedException that names the operator and both SSIS types.
 */
using System;
using Ixvatro.Utility.DataType;
using Ixvatro.Utility.GenericMath;
using System.Globalization;

namespace Ixvatro.Languages.SsisGrammar
{
    internal class BinaryOperatorEvaluator : IEvaluator
    {
        /// <summary>
        /// Only stores the node; nothing is evaluated until Evaluate, and Right is ignored there
        /// when singleOperand is true.
        /// </summary>
        public BinaryOperatorEvaluator(CalculatorOperation calculatorOperation, IEvaluator left, IEvaluator right, bool singleOperand, int argument)
        {
            CalculatorOperation = calculatorOperation;
            Left = left;
            Right = right;
            SingleOperand = singleOperand;
            Argument = argument;
        }

        /// <summary>
        /// Passed unchanged as the last argument of every Calculator.Operate call below.
        /// </summary>
        public int Argument { get; private set; }

        public CalculatorOperation CalculatorOperation { get; private set; }

        public IEvaluator Left { get; private set; }

        public IEvaluator Right { get; private set; }

        public bool SingleOperand { get; private set; }

        public EvaluationResult Evaluate(EvaluationContext context)
        {
            EvaluationResult left;
            EvaluationResult right;
            // Single-operand mode evaluates only Left and reuses that result for both sides, so
            // Right is never evaluated and its type is never checked.
            if (SingleOperand)
            {
                left = Left.Evaluate(context);
                right = left;
            }
            else
            {
                // Both operands are evaluated and coerced here. The numeric dispatch below casts
                // right.Value to the left value's type, so it relies on this step leaving both as
                // the same CLR type; otherwise the unboxing cast throws InvalidCastException,
                // which the catch rewraps.
                var convertedTypes = SsisDataTypeImplicitConverter.ImplicitConvert(Left, Right, context);
                left = convertedTypes.Item1;
                right = convertedTypes.Item2;
            }

            try
            {
                if (left.ResultCategory == EvaluationResultDataTypeCategory.String || right.ResultCategory == EvaluationResultDataTypeCategory.String)
                {
                    // A mix of string and non-string operands is rejected. Because the throw sits
                    // inside the try, the catch rewraps it, so callers get a NotSupportedException
                    // whose inner exception carries the same message.
                    if (left.ResultCategory == EvaluationResultDataTypeCategory.String && right.ResultCategory == EvaluationResultDataTypeCategory.String)
                    {
                        //if either value is null in a string evaluation, return a null object
                        if (left.IsNull || right.IsNull)
                            return new EvaluationResult(null, SsisDataType.DT_WSTR, 0, 0, 0, 0);

                        return new EvaluationResult(new Calculator<string>(default(StringCalc)).Operate(CalculatorOperation, left.ToString(), right.ToString(), Argument));
                    }

                    throw new NotSupportedException(
                            string.Format(CultureInfo.InvariantCulture,
                            "Operator ({0}) is not supported on operands of type {1} and {2}",
                            CalculatorOperation, left.SsisDataType, right.SsisDataType));
                }

                //if either value is null in a numeric evaluation, return a null object
                if (left.IsNull || right.IsNull)
                    return new EvaluationResult(null, left.SsisDataType, 0, 0, 0, 0);

                // Dispatch is by the exact boxed type of the left value, and the order of the
                // checks does not matter because a boxed value matches only its own type (a boxed
                // int is not "is long"). Any exception thrown by Calculator.Operate goes to the
                // catch.
                if (left.Value is decimal)          return new EvaluationResult(new Calculator<decimal>(default(DecimalCalc)).Operate(CalculatorOperation, (decimal)left.Value, (decimal)right.Value, Argument));
                else if (left.Value is double)      return new EvaluationResult(new Calculator<double>(default(DoubleCalc)).Operate(CalculatorOperation, (double)left.Value, (double)right.Value, Argument));
                else if (left.Value is float)       return new EvaluationResult(new Calculator<float>(default(FloatCalc)).Operate(CalculatorOperation, (float)left.Value, (float)right.Value, Argument));
                else if (left.Value is long)        return new EvaluationResult(new Calculator<long>(default(Int64Calc)).Operate(CalculatorOperation, (long)left.Value, (long)right.Value, Argument));
                else if (left.Value is int)         return new EvaluationResult(new Calculator<int>(default(Int32Calc)).Operate(CalculatorOperation, (int)left.Value, (int)right.Value, Argument));
                else if (left.Value is short)       return new EvaluationResult(new Calculator<short>(default(Int16Calc)).Operate(CalculatorOperation, (short)left.Value, (short)right.Value, Argument));
                else if (left.Value is sbyte)       return new EvaluationResult(new Calculator<sbyte>(default(SByteCalc)).Operate(CalculatorOperation, (sbyte)left.Value, (sbyte)right.Value, Argument));
                else if (left.Value is ulong)       return new EvaluationResult(new Calculator<ulong>(default(UInt64Calc)).Operate(CalculatorOperation, (ulong)left.Value, (ulong)right.Value, Argument));
                else if (left.Value is uint)        return new EvaluationResult(new Calculator<uint>(default(UInt32Calc)).Operate(CalculatorOperation, (uint)left.Value, (uint)right.Value, Argument));
                else if (left.Value is ushort)      return new EvaluationResult(new Calculator<ushort>(default(UInt16Calc)).Operate(CalculatorOperation, (ushort)left.Value, (ushort)right.Value, Argument));
                else if (left.Value is byte)        return new EvaluationResult(new Calculator<byte>(default(ByteCalc)).Operate(CalculatorOperation, (byte)left.Value, (byte)right.Value, Argument));
            }
            catch (Exception ex)
            {
                // Every exception from the try block is reported as NotSupportedException, with
                // the original kept as the inner exception.
                throw new NotSupportedException(
                        string.Format(CultureInfo.InvariantCulture,
                        "Operator ({0}) is not supported on operands of type {1} and {2}",
                        CalculatorOperation, left.SsisDataType, right.SsisDataType), ex);
            }

            // Reached only when neither side is a string, both are non-null, and the left value is
            // none of the listed numeric types, such as a boolean value.
            throw new NotSupportedException(
                        string.Format(CultureInfo.InvariantCulture,
                        "Operator ({0}) is not supported on operands of type {1} and {2}",
                        CalculatorOperation, left.SsisDataType, right.SsisDataType));
        }
    }
}
