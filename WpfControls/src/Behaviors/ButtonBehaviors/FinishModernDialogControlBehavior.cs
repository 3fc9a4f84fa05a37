/*
 * Attached IsEnabled flag that, for a Button, hooks Click so the nearest enclosing
 * ModernDialogControl in the visual tree has OnFinished called on it. Setting the flag to false
 * unhooks the handler, and targets that are not Buttons are ignored.
 */
using System.Windows;
using System.Windows.Controls;
using Ixvatro.Windows.Controls.Dialogs.WinFormsInterop;

namespace Ixvatro.Windows.Controls.Behaviors.ButtonBehaviors
{
    public static class FinishModernDialogControlBehavior
    {
        public static readonly DependencyProperty IsEnabledProperty = DependencyProperty.RegisterAttached("IsEnabled", typeof(bool), typeof(FinishModernDialogControlBehavior), new UIPropertyMetadata(false, OnIsEnabledChanged));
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

        /// <summary>
        /// The handler is static and shared by every button using this behavior; it finds the
        /// dialog from the sender each time.
        /// </summary>
        private static void OnClick(object sender, RoutedEventArgs e)
        {
            if (sender is Button button)
            {
                // Walks up the visual tree from the clicked button. The null-conditional call
                // skips finishing when no dialog is found.
                ModernDialogControl vrDialog = WpfHelper.GetVisualTreeAncestor<ModernDialogControl>(button);
                vrDialog?.OnFinished();
            }
        }
    }
}
