/*
 * Same four members as ErrorRowDisposition, numbered 0 to 3; NotUsed is the zero default.
 */
using System;

namespace Ixvatro.Languages.Biml.Transformation
{
    public enum TruncationRowDisposition
    {
        NotUsed,
        IgnoreFailure,
        RedirectRow,
        FailComponent
    }
}
