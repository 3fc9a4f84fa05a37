/*
 * Priority classes a package can run at, with Default first at zero.
 */
using System;

namespace Ixvatro.Languages.Biml.Task
{
    public enum PackagePriorityClass
    {
        Default,
        AboveNormal,
        Normal,
        BelowNormal,
        Idle
    }
}
