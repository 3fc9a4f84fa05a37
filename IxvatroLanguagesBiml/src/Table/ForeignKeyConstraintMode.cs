/*
 * Lists six named modes for creating and checking foreign key constraints.
 */
using System;

namespace Ixvatro.Languages.Biml.Table
{
    public enum ForeignKeyConstraintMode
    {
        CreateAndCheck,
        CreateAndNoCheck,
        DoNotCreate,
        None,
        NoCheck,
        Disabled
    }
}
