/*
 * Evaluates the SSIS condition ? a : b operator. The condition and both branch results are
 * produced first, the branches are coerced to a shared type, and the branch result picked by the
 * condition is returned as is.
 */
using System;
using System.Globalization;
using Ixvatro.Utility.DataType;

namespace Ixvatro.Languages.SsisGrammar
{
    internal class ConditionalEvaluator : IEvaluator
    {
        public ConditionalEvaluator(IEvaluator trueExpression, IEvaluator falseExpression, IEvaluator condition)
        {
            TrueExpression = trueExpression;
            FalseExpression = falseExpression;
            Condition = condition;
        }

        public IEvaluator Condition { get; private set; }

        public IEvaluator FalseExpression { get; private set; }

        public IEvaluator TrueExpression { get; private set; }

        public EvaluationResult Evaluate(EvaluationContext context)
        {
            EvaluationResult condition = Condition.Evaluate(context);

            // Both branch results are produced here, before the condition is consulted, so an
            // error in the branch not taken still surfaces.
            var convertedTypes = SsisDataTypeImplicitConverter.ImplicitConvert(TrueExpression, FalseExpression, context);
            var trueExpression = convertedTypes.Item1;
            var falseExpression = convertedTypes.Item2;
            
            // The type check runs before the null-condition check, so mismatched branches fail
            // even when the condition is null.
            if (falseExpression.SsisDataType != trueExpression.SsisDataType)
                throw new ExpressionSyntaxException(
                    string.Format(
                    CultureInfo.InvariantCulture,
                    "Cast: Type of the True expression ({0}) and False expression ({1}) could not be implicitly converted and are not compatible.",
                    trueExpression.SsisDataType, falseExpression.SsisDataType));

            // A null condition yields a null typed like the true branch.
            if (condition.IsNull)
                return new EvaluationResult(null, trueExpression.SsisDataType);
            
            try
            {
                // If the condition cannot convert to a boolean, the failure becomes an
                // ExpressionSyntaxException with the original as inner exception.
                return condition.ToBoolean() ? trueExpression : falseExpression;
            }
            catch (Exception ex)
            {
                throw new ExpressionSyntaxException("Conditional Statement: Expression does not evaluate to boolean.", ex);
            }
        }
    }
}
