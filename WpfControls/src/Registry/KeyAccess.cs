/*
 * Combinable registry access flags backed by uint, so the enum is marked not CLS-compliant;
 * Wow64Key and Wow32Key select the registry view.
 */
using System;

namespace Ixvatro.Windows.Controls.Registry
{
    [CLSCompliant(false), Flags()]
    public enum KeyAccess : uint
    {
        None = 0,
        QueryValue = 1,
        SetValue = 0x2,
        CreateSubkey = 0x4,
        EnumerateSubkeys = 0x8,
        Notify = 0x10,
        CreateLink = 0x20,
        Wow64Key = 0x100,
        Wow32Key = 0x200
    }
}
