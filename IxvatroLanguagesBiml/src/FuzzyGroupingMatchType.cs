using System;

namespace Ixvatro.Languages.Biml
{
    public enum FuzzyGroupingMatchType
    {
        ExactMatch,
        FuzzyMatch,
        PassThrough
    }
}
