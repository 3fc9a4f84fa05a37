/*
 * Object selection mode for maintenance plans, with All as its one member.
 */
using System;

namespace Ixvatro.Languages.Biml
{
    public enum MaintenancePlanObjectSelectionMode
    {
        All
    }
}
