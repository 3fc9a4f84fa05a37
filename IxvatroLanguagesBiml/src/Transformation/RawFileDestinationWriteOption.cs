/*
 * Explicit values 0 to 3 fix each option's number; CreateAlways is the zero default.
 */
using System;

namespace Ixvatro.Languages.Biml.Transformation
{
    public enum RawFileDestinationWriteOption
    {
        CreateAlways = 0,
        CreateOnce = 1,
        Append = 2,
        TruncateAppend = 3
    }
}
