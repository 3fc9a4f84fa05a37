/*
 * Combinable bit flags, one power of two each, naming parts of a schema an import leaves out; None
 * leaves out nothing.
 */
using System;

namespace Ixvatro.Biml.CoreLowerer.SchemaManagement
{
    [Flags]
    public enum ImportOptions
    {
        None = 0,
        ExcludeIdentity = 1 << 0,
        ExcludePrimaryKey = 1 << 1,
        ExcludeUniqueKey = 1 << 2,
        ExcludeColumnDefault = 1 << 3,
        ExcludeIndex = 1 << 4,
        ExcludeCheckConstraint = 1 << 5,
        ExcludeForeignKey = 1 << 6,
        ExcludeViews = 1 << 7
    }
}
