/*
 * Script language choices; Default is the only member.
 */
using System;

namespace Ixvatro.Languages.Biml
{
    public enum TaskScriptLanguageType
    {
        Default
    }
}
