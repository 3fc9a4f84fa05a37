/*
 * Attached IsEnabled property that, on a DockSite, hooks the WindowContextMenu event. Whenever the
 * menu is for a DocumentWindow, it swaps in the menu stored in the DockSite's CustomContextMenu
 * attached property. Other docking windows keep the menu supplied in the event arguments. Setting
 * the property to false unhooks the handler.
 */
using System.Windows;
using ActiproSoftware.Windows.Controls.Docking;
using Ixvatro.Windows.Controls.AttachedProperties;

namespace Ixvatro.Windows.Controls.Behaviors.DockSiteBehaviors
{
    public static class CustomContextMenuBehavior
    {
        public static readonly DependencyProperty IsEnabledProperty = DependencyProperty.RegisterAttached("IsEnabled", typeof(bool), typeof(CustomContextMenuBehavior), new UIPropertyMetadata(false, OnIsEnabledChanged));

        public static bool GetIsEnabled(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsEnabledProperty);
        }

        public static void SetIsEnabled(DependencyObject obj, bool value)
        {
            obj.SetValue(IsEnabledProperty, value);
        }

        private static void OnIsEnabledChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var dockSite = obj as DockSite;
            if (dockSite == null)
                return;

            if (!(e.NewValue is bool))
                return;

            if ((bool)e.NewValue)
                dockSite.WindowContextMenu += OnWindowContextMenu;
            else
                dockSite.WindowContextMenu -= OnWindowContextMenu;
        }

        private static void OnWindowContextMenu(object sender, DockingWindowContextMenuEventArgs e)
        {
            DockSite dockSite = sender as DockSite;
            if (dockSite != null)
            {
                // The custom menu is read from the DockSite on every request, so changing the
                // attached value takes effect the next time a context menu is asked for.
                if (e.Window is DocumentWindow)
                    e.ContextMenu = DockSiteAttachedProperties.GetCustomContextMenu(dockSite);
            }
        }
    }
}
