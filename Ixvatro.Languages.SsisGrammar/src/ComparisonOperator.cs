/*
 * Names six comparisons: equality, inequality and the four orderings.
 */
namespace Ixvatro.Languages.SsisGrammar
{
    public enum ComparisonOperator
    {
        Equals,
        NotEquals,
        GreaterThan,
        LessThan,
        GreaterThanEqualTo,
        LessThanEqualTo
    }
}
