using System;

namespace Ixvatro.Languages.Biml
{
    /// <summary>
    /// FuzzyMatch comes first and so is the default, as the emitter takes a column that names none.
    /// </summary>
    public enum FuzzyGroupingMatchType
    {
        FuzzyMatch,
        ExactMatch,
        PassThrough
    }
}
