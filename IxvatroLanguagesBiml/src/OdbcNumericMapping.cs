/*
 * Two choices: AsWChar is zero and the default, ToDecimal is one.
 */
using System;

namespace Ixvatro.Languages.Biml
{
    public enum OdbcNumericMapping
    {
        AsWChar,
        ToDecimal
    }
}
