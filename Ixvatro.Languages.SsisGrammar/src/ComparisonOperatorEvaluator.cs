/*
 * Evaluates a comparison node. Both operands are evaluated and coerced by
 * SsisDataTypeImplicitConverter, and a null on either side gives a null DT_BOOL. Otherwise the
 * result of the left value's IComparable.CompareTo is mapped to a boolean according to the
 * operator.
 */
using System;
using Ixvatro.Utility.DataType;
using System.Globalization;

namespace Ixvatro.Languages.SsisGrammar
{
    internal class ComparisonOperatorEvaluator : IEvaluator
    {
        public ComparisonOperatorEvaluator(ComparisonOperator comparisonOperation, IEvaluator left, IEvaluator right)
        {
            ComparisonOperator =comparisonOperation;
            Left = left;
            Right = right;
        }

        public ComparisonOperator ComparisonOperator { get; private set; }

        public IEvaluator Left { get; private set; }

        public IEvaluator Right { get; private set; }

        public EvaluationResult Evaluate(EvaluationContext context)
        {
            var convertedTypes = SsisDataTypeImplicitConverter.ImplicitConvert(Left, Right, context);
            var left = convertedTypes.Item1;
            var right = convertedTypes.Item2;

            // Nulls propagate rather than compare, so comparing NULL with NULL yields null, not
            // true.
            if(left.IsNull || right.IsNull)
                return new EvaluationResult(null, SsisDataType.DT_BOOL);

            if (left.Value is IComparable && right.Value is IComparable)
            {
                // CompareTo is called on the left value only. The primitive implementations throw
                // ArgumentException when right.Value is of a different type, and that exception is
                // not caught here.
                int result = ((IComparable)left.Value).CompareTo(right.Value);
                switch (this.ComparisonOperator)
                {
                    case ComparisonOperator.Equals: return new EvaluationResult(result == 0);
                    case ComparisonOperator.NotEquals: return new EvaluationResult(result != 0);
                    case ComparisonOperator.GreaterThan: return new EvaluationResult(result > 0);
                    case ComparisonOperator.LessThan: return new EvaluationResult(result < 0);
                    case ComparisonOperator.GreaterThanEqualTo: return new EvaluationResult(result >= 0);
                    case ComparisonOperator.LessThanEqualTo: return new EvaluationResult(result <= 0);
                }
            }

            // Reached when either value is not IComparable, such as a byte array, or when the
            // operator is not one of the six handled cases.
            throw new NotSupportedException(
                        string.Format(CultureInfo.InvariantCulture,
                        "Operator ({0}) is not supported on operands of type {1} and {2}",
                        ComparisonOperator, left.SsisDataType, right.SsisDataType));
        }
    }
}
