/*
 * Names the two binary logical operators and logical negation.
 */
namespace Ixvatro.Languages.SsisGrammar
{
    public enum LogicalOperator
    {
        LogicalAnd,
        LogicalOr,
        LogicalNot
    }
}
