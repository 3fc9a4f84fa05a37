using System;

namespace Ixvatro.Languages.Biml.Transformation
{
    /// <summary>
    /// The emitter converts a value by the name its ToString gives, so the SSIS names come first;
    /// IgnoreAll (what an exact match takes) is an alias of Neither, under which no numerals are
    /// significant.
    /// </summary>
    public enum FuzzyGroupingTransformNumeralOption
    {
        Neither = 0,
        IgnoreAll = Neither,
        Leading = 1,
        Trailing = 2,
        LeadingAndTrailing = 3
    }
}
