/*
 * A three-valued switch whose zero value, and so default, is Default.
 */
using System;

namespace Ixvatro.Languages.Biml
{
    public enum AutomaticBoolean
    {
        Default,
        True,
        False
    }
}
