/*
 * Lists four modes by which a maintenance plan selects databases.
 */
using System;

namespace Ixvatro.Languages.Biml
{
    public enum MaintenancePlanDatabaseSelectionMode
    {
        All,
        System,
        User,
        Specific
    }
}
