/*
 * Four members with implicit values 0 to 3; NotUsed is the zero default.
 */
using System;

namespace Ixvatro.Languages.Biml.Transformation
{
    public enum ErrorRowDisposition
    {
        NotUsed,
        IgnoreFailure,
        RedirectRow,
        FailComponent
    }
}
