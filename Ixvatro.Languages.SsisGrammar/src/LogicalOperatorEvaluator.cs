/*
 * Evaluates AND, OR or NOT over the results of two child evaluators and returns a Boolean result.
 * Both children are evaluated before the operator is checked, so Right must be set even for NOT,
 * which reads only Left. A null result from either side gives a null Boolean without converting
 * anything.
 */
using System;
using Ixvatro.Utility.DataType;


namespace Ixvatro.Languages.SsisGrammar
{
    internal class LogicalOperatorEvaluator : IEvaluator
    {
        #region Methods

        public LogicalOperatorEvaluator(LogicalOperator logicalOperator, IEvaluator left, IEvaluator right)
        {
            LogicalOperator = logicalOperator;
            Left = left;
            Right = right;
        }

        public IEvaluator Left { get; private set; }

        public LogicalOperator LogicalOperator { get; private set; }

        public IEvaluator Right { get; private set; }

        public EvaluationResult Evaluate(EvaluationContext context)
        {
            EvaluationResult leftValue = Left.Evaluate(context);
            EvaluationResult rightValue = Right.Evaluate(context);

            if (leftValue.IsNull || rightValue.IsNull)
            {
                return new EvaluationResult(null, SsisDataType.Boolean);
            }

            try
            {
                // ToBoolean is called inside the try, so a conversion failure is replaced by the
                // catch's message naming the operator and both operand types. The default case's
                // own exception is replaced the same way.
                switch (LogicalOperator)
                {
                    // C#'s && and || skip rightValue.ToBoolean when the left value already decides
                    // the result, although Right has already been evaluated.
                    case LogicalOperator.LogicalAnd:
                        return new EvaluationResult(
                            leftValue.ToBoolean() && rightValue.ToBoolean());
                    case LogicalOperator.LogicalOr:
                        return new EvaluationResult(
                            leftValue.ToBoolean() || rightValue.ToBoolean());
                    case LogicalOperator.LogicalNot:
                        return new EvaluationResult(
                            !leftValue.ToBoolean());
                    default:
                        throw new NotSupportedException(
                            String.Format(System.Globalization.CultureInfo.InvariantCulture,
                                "Operator {0} is not supported", LogicalOperator));
                }
            }
            catch {
                throw new NotSupportedException(
                    string.Format(System.Globalization.CultureInfo.InvariantCulture,
                        "Operator ({0}) is not supported on operands of type {1} and {2}",
                            LogicalOperator, leftValue.SsisDataType, rightValue.SsisDataType));
            }
        }

        #endregion Methods
    }
}
