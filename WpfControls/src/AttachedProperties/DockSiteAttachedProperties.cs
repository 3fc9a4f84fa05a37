namespace Ixvatro.Windows.Controls.AttachedProperties
{
    using System.Windows;
    using System.Windows.Controls;
    using ActiproSoftware.Windows.Controls.Docking;

    /// <summary>
    /// Settings read by the dock site behaviours.
    /// </summary>
    public static class DockSiteAttachedProperties
    {
        /// <summary>
        /// The context menu shown for document windows.
        /// </summary>
        public static readonly DependencyProperty CustomContextMenuProperty = DependencyProperty.RegisterAttached("CustomContextMenu", typeof(ContextMenu), typeof(DockSiteAttachedProperties));

        public static void SetCustomContextMenu(DockSite dockSite, ContextMenu value)
        {
            dockSite.SetValue(CustomContextMenuProperty, value);
        }

        public static ContextMenu GetCustomContextMenu(DockSite dockSite)
        {
            return (ContextMenu)dockSite.GetValue(CustomContextMenuProperty);
        }
    }
}
