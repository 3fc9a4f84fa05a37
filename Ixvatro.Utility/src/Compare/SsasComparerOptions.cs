using System;

namespace Ixvatro.Utility.Compare
{
    /// <summary>
    /// How SSAS content is normalised before it is compared.
    /// </summary>
    [Flags]
    public enum SsasComparerOptions
    {
        None = 0,
        CanonicalizeFiles = 1,
        IgnoreStringWhiteSpaceDifferences = 2,
    }
}
