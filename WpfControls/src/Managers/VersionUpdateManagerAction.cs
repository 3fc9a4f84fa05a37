/*
 * Combinable bit flags that select event, notification and dialog actions; None is zero.
 */
using System;

namespace Ixvatro.Windows.Controls.Managers
{
    [Flags]
    public enum VersionUpdateManagerAction
    {
        None = 0,
        Event = 1,
        Notification = 2,
        Dialog = 4
    }
}
