namespace Ixvatro.Biml.CoreLowerer.TSqlEmitter
{
    /// <summary>
    /// Enumerates possible operators for the mapping
    /// </summary>
    public enum MappingOperator
    {
        /// <summary>
        /// None means no operator is set.
        /// </summary>
        None,
        CompareEqual,
        CompareNotEqual,
        CompareGreaterThan,
        CompareLessThan,
        CompareGreaterThanOrEqual,
        CompareLessThanOrEqual,
        CompareIs,
        CompareIsNot,
        Assign
    }
}
