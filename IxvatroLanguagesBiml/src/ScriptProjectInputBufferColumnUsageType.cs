/*
 * Three usage values for a script project's input buffer column; ReadOnly is 0 and therefore the
 * default.
 */
using System;

namespace Ixvatro.Languages.Biml
{
    public enum ScriptProjectInputBufferColumnUsageType
    {
        ReadOnly,
        ReadWrite,
        Ignored
    }
}
