/*
 * Two script languages; CSharp is 0, so an unassigned value holds it.
 */
using System;

namespace Ixvatro.Languages.Biml
{
    public enum ScriptProjectLanguage
    {
        CSharp,
        VisualBasic
    }
}
