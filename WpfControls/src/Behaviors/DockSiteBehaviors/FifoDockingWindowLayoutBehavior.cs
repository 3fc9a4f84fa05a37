/*
 * Attached IsEnabled property that, on a DockSite, hooks WindowRegistered and calls MoveToFirst on
 * each newly registered window whose IsContainerForItem is true. Windows with IsContainerForItem
 * false are left as registered. Setting the property to false unhooks the handler, so windows
 * registered afterwards are no longer moved.
 */
using System.Windows;
using ActiproSoftware.Windows.Controls.Docking;

namespace Ixvatro.Windows.Controls.Behaviors.DockSiteBehaviors
{
    public static class FifoDockingWindowLayoutBehavior
    {
        public static readonly DependencyProperty IsEnabledProperty = DependencyProperty.RegisterAttached("IsEnabled", typeof(bool), typeof(FifoDockingWindowLayoutBehavior), new UIPropertyMetadata(false, OnIsEnabledChanged));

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

            // The property-changed callback runs only on a real value change, so repeated true
            // assignments cannot attach the handler twice.
            if ((bool)e.NewValue)
                dockSite.WindowRegistered += OnWindowRegistered;
            else
                dockSite.WindowRegistered -= OnWindowRegistered;
        }

        private static void OnWindowRegistered(object sender, DockingWindowEventArgs e)
        {
            var dockSite = sender as DockSite;
            if (dockSite != null)
            {
                var window = e.Window;
                if (window != null)
                {
                    if (window.IsContainerForItem)
                        window.MoveToFirst();
                }
            }
        }
    }
}
