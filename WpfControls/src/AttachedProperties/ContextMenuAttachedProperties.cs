/*
 * Holds one process-wide flag as a plain static property, without change notification.
 */
namespace Ixvatro.Windows.Controls.AttachedProperties
{
    public static class ContextMenuAttachedProperties
    {
        public static bool IsContextMenuVisible { get; set; }
    }
}
