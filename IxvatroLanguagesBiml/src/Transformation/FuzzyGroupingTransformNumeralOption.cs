using System;

namespace Ixvatro.Languages.Biml.Transformation
{
    public enum FuzzyGroupingTransformNumeralOption
    {
        Neither = 0,
        Leading = 1,
        Trailing = 2,
        LeadingAndTrailing = 3,
        IgnoreAll = 4
    }
}
