/*
 * Attached IsEnabled flag for Buttons. While it is true, each Click sets Mouse.OverrideCursor to
 * null, so a cursor forced for the whole application gives way again to each element's own cursor.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Ixvatro.Windows.Controls.Behaviors.ButtonBehaviors
{
    public static class ClearOverrideCursorBehavior
    {
        public static readonly DependencyProperty IsEnabledProperty = DependencyProperty.RegisterAttached("IsEnabled", typeof(bool), typeof(ClearOverrideCursorBehavior), new UIPropertyMetadata(false, OnIsEnabledChanged));
        public static bool GetIsEnabled(DependencyObject obj) { return (bool)obj.GetValue(IsEnabledProperty); }
        public static void SetIsEnabled(DependencyObject obj, bool value) { obj.SetValue(IsEnabledProperty, value); }

        private static void OnIsEnabledChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            // Targets that are not Buttons are ignored.
            if (obj is not Button button)
            {
                return;
            }

            if (e.NewValue is not bool)
            {
                return;
            }

            // Setting false removes the handler that setting true added, so turning the flag off
            // stops the cursor reset.
            if ((bool)e.NewValue)
            {
                button.Click += OnClick;
            }
            else
            {
                button.Click -= OnClick;
            }
        }

        private static void OnClick(object sender, RoutedEventArgs e)
        {
            // This affects the whole application, not just this button.
            Mouse.OverrideCursor = null;
        }
    }
}
