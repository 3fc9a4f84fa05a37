using System;

namespace Ixvatro.Languages.Biml.Task
{
    /// <summary>
    /// Whether evaluation uses an expression, a constraint, or both joined by and or or.
    /// </summary>
    public enum TaskEvaluationOperationType
    {
        Expression,
        Constraint,
        ExpressionAndConstraint,
        ExpressionOrConstraint
    }
}
