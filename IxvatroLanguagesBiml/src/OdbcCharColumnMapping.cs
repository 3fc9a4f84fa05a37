/*
 * Two choices: AsWChar is zero and the default, ToCommon is one.
 */
using System;

namespace Ixvatro.Languages.Biml
{
    public enum OdbcCharColumnMapping
    {
        AsWChar,
        ToCommon
    }
}
