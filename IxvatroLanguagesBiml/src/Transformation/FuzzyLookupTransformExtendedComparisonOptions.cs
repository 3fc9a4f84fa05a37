/*
 * Flags whose values are distinct powers of two combine by bitwise OR; NoMapping, zero, means no
 * flag set.
 */
using System;

namespace Ixvatro.Languages.Biml.Transformation
{
    [Flags]
    public enum FuzzyLookupTransformExtendedComparisonOptions
    {
        NoMapping = 0,
        MapFoldCZone = 16,
        MapPrecomposed = 32,
        MapFoldDigits = 128,
        MapExpandLigatures = 8192
    }
}
