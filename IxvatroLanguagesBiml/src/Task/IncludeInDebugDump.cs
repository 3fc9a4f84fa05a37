/*
 * Whether an item goes in a debug dump, or follows the default.
 */
using System;

namespace Ixvatro.Languages.Biml.Task
{
    public enum IncludeInDebugDump
    {
        Default,
        Include,
        DoNotInclude
    }
}
