/*
 * Five null-handling options; Error is 0 and therefore the default value.
 */
using System;

namespace Ixvatro.Languages.Biml
{
    public enum SsasNullProcessing
    {
        Error,
        Automatic,
        Preserve,
        ZeroOrBlank,
        UnknownMember
    }
}
