/*
 * Attached IsEnabled flag for CheckBoxes that makes a mouse click flip between checked and
 * unchecked from a stored previous value, not from the box's own state cycle. PreviewMouseUp
 * records the current IsChecked in the PreviousIsChecked attached property before Click is raised.
 * Click then sets IsChecked to the opposite of that record and stores the new value.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Ixvatro.Windows.Controls.AttachedProperties;

namespace Ixvatro.Windows.Controls.Behaviors.CheckBoxBehaviors
{
    public static class ToggleIsCheckedBehavior
    {
        public static readonly DependencyProperty IsEnabledProperty = DependencyProperty.RegisterAttached("IsEnabled", typeof(bool), typeof(ToggleIsCheckedBehavior), new UIPropertyMetadata(false, OnIsEnabledChanged));
        public static bool GetIsEnabled(DependencyObject obj) { return (bool)obj.GetValue(IsEnabledProperty); }
        public static void SetIsEnabled(DependencyObject obj, bool value) { obj.SetValue(IsEnabledProperty, value); }

        private static void OnIsEnabledChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            if (obj is not CheckBox checkBox)
            {
                return;
            }

            if (e.NewValue is not bool)
            {
                return;
            }

            if ((bool)e.NewValue)
            {
                checkBox.Click += OnClick;
                checkBox.PreviewMouseUp += OnPreviewMouseUp;
            }
            else
            {
                checkBox.Click -= OnClick;
                checkBox.PreviewMouseUp -= OnPreviewMouseUp;
            }
        }

        private static void OnClick(object sender, RoutedEventArgs e)
        {
            if (sender is CheckBox checkBox)
            {
                // ToggleButton has already advanced IsChecked when Click is raised, so this
                // overwrites it. For example, a three-state box that was checked would move to
                // null, but the recorded true makes it false instead.
                checkBox.IsChecked = !CheckBoxAttachedProperties.GetPreviousIsChecked(checkBox);
                // The record is updated here too, so a click that arrives without a preceding
                // mouse-up, such as from the keyboard, still toggles from the right state.
                CheckBoxAttachedProperties.SetPreviousIsChecked(checkBox, checkBox.IsChecked == true);
            }
        }

        private static void OnPreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            CheckBox checkBox = sender as CheckBox;

            // An indeterminate (null) state is recorded as false, so the next click checks the
            // box.
            if (checkBox != null && checkBox.IsChecked.HasValue)
            {
                CheckBoxAttachedProperties.SetPreviousIsChecked(checkBox, checkBox.IsChecked.Value);
                return;
            }

            CheckBoxAttachedProperties.SetPreviousIsChecked(checkBox, false);
        }
    }
}
