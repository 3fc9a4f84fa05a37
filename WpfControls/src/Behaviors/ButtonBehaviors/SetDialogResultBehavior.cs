/*
 * Attached IsEnabled flag for Buttons that closes the surrounding dialog on click. The handler
 * first looks for an enclosing WPF Window and sets its DialogResult from the button's attached
 * DialogResult value. Only when no Window is found does it fall back to the nearest
 * ModernDialogControl and execute that control's Close command with a null parameter.
 */
using System.Windows;
using System.Windows.Controls;
using Ixvatro.Windows.Controls.AttachedProperties;
using Ixvatro.Windows.Controls.Dialogs.WinFormsInterop;

namespace Ixvatro.Windows.Controls.Behaviors.ButtonBehaviors
{
    public static class SetDialogResultBehavior
    {
        public static readonly DependencyProperty IsEnabledProperty = DependencyProperty.RegisterAttached("IsEnabled", typeof(bool), typeof(SetDialogResultBehavior), new UIPropertyMetadata(false, OnIsEnabledChanged));
        public static bool GetIsEnabled(DependencyObject obj) { return (bool)obj.GetValue(IsEnabledProperty); }
        public static void SetIsEnabled(DependencyObject obj, bool value) { obj.SetValue(IsEnabledProperty, value); }

        private static void OnIsEnabledChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            if (obj is not Button button)
            {
                return;
            }

            if (e.NewValue is not bool)
            {
                return;
            }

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
            if (sender is Button button)
            {
                // The Window is searched for first, so a ModernDialogControl hosted inside a WPF
                // Window takes this branch rather than the Close command.
                Window window = WpfHelper.GetVisualTreeAncestor<Window>(button);

                if (window != null)
                {
                    // Setting DialogResult closes a window shown with ShowDialog; WPF throws
                    // InvalidOperationException if the window was not shown modally.
                    window.DialogResult = ButtonAttachedProperties.GetDialogResult(button);
                }
                else
                {
                    ModernDialogControl vrDialog = WpfHelper.GetVisualTreeAncestor<ModernDialogControl>(button);
                    // This runs only when there is no Window ancestor, and it does nothing if no
                    // dialog control is found either.
                    vrDialog?.Close.Execute(null);
                }
            }
        }
    }
}
