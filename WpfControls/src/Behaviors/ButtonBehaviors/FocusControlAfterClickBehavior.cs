/*
 * Attached IsEnabled flag for ribbon Buttons that moves keyboard focus to another element after
 * the button's command has run. Each click on a button that has no CommandTarget and at least one
 * command binding hooks a one-shot handler onto the first binding's Executed event. When that
 * event fires, the handler unhooks itself and focuses the element stored in the button's
 * ControlToFocusAfterClick attached property.
 */
using System.Windows;
using System.Windows.Input;
using ActiproSoftware.Windows.Controls.Ribbon.Controls;
using Ixvatro.Windows.Controls.AttachedProperties;

namespace Ixvatro.Windows.Controls.Behaviors.ButtonBehaviors
{
    public static class FocusControlAfterClickBehavior
    {
        public static readonly DependencyProperty IsEnabledProperty = DependencyProperty.RegisterAttached("IsEnabled", typeof(bool), typeof(FocusControlAfterClickBehavior), new UIPropertyMetadata(false, OnIsEnabledChanged));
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
            // Buttons with an explicit CommandTarget are skipped, and only the first command
            // binding is watched.
            if (sender is Button { CommandTarget: null } button && button.CommandBindings.Count > 0)
            {
                button.CommandBindings[0].Executed += OnCommandExecuted;
            }
        }

        /// <summary>
        /// The sender here is the element that owns the command binding, which this code expects to
        /// be the button itself.
        /// </summary>
        private static void OnCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (sender is Button button)
            {
                // Unhooking first keeps the handler one-shot: each click arms it once, so focus
                // moves only after a command execution that follows a click.
                button.CommandBindings[0].Executed -= OnCommandExecuted;

                UIElement focusControl = ButtonAttachedProperties.GetControlToFocusAfterClick(button);
                // When no focus target was set, the value is null and nothing is focused.
                focusControl?.Focus();
            }
        }
    }
}
