namespace Ixvatro.Biml.SsisEmitter.Translator
{
    /// <summary>
    /// Values the data flow components store as numbers.
    /// </summary>
    internal static class DataflowEnums
    {
        /// <summary>
        /// The ExactFuzzy property of a Fuzzy Grouping input column: 1 for an exact match, 2 for a
        /// fuzzy one.
        /// </summary>
        public enum FuzzyGroupingTransformMatchType
        {
            ExactMatch = 1,
            FuzzyMatch = 2,
        }
    }
}
