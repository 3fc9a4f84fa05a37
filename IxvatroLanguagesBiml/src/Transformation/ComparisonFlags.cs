/*
 * Single-bit comparison flags that combine by OR; NoMapping, zero, sets none.
 */
using System;

namespace Ixvatro.Languages.Biml.Transformation
{
    [Flags]
    public enum ComparisonFlags
    {
        NoMapping = 0,
        IgnoreCase = 1,
        IgnoreNonSpace = 2,
        IgnoreKanaType = 8,
        IgnoreWidth = 16
    }
}
