/*
 * Two members, Int32 at zero and Decimal at one; Int32 is the default.
 */
using System;

namespace Ixvatro.Languages.Biml.Transformation
{
    public enum XmlSourceIntegerMapping
    {
        Int32,
        Decimal
    }
}
