/*
 * Notification importance levels; the default values run from 0 for Critical to 2 for Regular.
 */
using System.Web;

namespace Ixvatro.Windows.Controls.Managers
{
    public enum NotificationImportance
    {
        Critical,
        Important,
        Regular
    }
}
