/*
 * Unsigned flag enum of registry value types, with None as zero.
 */
using System;

namespace Ixvatro.Windows.Controls.Registry
{
    [CLSCompliant(false), Flags()]
    public enum KeyTypes : uint
    {
        None = 0,
        String = 1,
        Dword = 4
    }
}
