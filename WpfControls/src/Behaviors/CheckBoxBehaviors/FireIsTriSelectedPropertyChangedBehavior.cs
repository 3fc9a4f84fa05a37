/*
 * Attached IsEnabled flag that copies its value onto the FireIsTriSelectedPropertyChanged flag of
 * the element's ViewModelBase data context, and on true also calls UpdateIsTriSelected on it. The
 * data context is read only when the flag changes, so a DataContext assigned afterwards is not
 * affected.
 */
using System.Windows;
using Ixvatro.Windows.Controls.ViewModel;

namespace Ixvatro.Windows.Controls.Behaviors.CheckBoxBehaviors
{
    public static class FireIsTriSelectedPropertyChangedBehavior
    {
        public static readonly DependencyProperty IsEnabledProperty = DependencyProperty.RegisterAttached("IsEnabled", typeof(bool), typeof(FireIsTriSelectedPropertyChangedBehavior), new UIPropertyMetadata(false, OnIsEnabledChanged));
        public static bool GetIsEnabled(DependencyObject dependencyObject) { return (bool)dependencyObject.GetValue(IsEnabledProperty); }
        public static void SetIsEnabled(DependencyObject dependencyObject, bool value) { dependencyObject.SetValue(IsEnabledProperty, value); }

        private static void OnIsEnabledChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            if (obj is not FrameworkElement element)
            {
                return;
            }

            if (e.NewValue is not bool)
            {
                return;
            }

            // The data context is captured at this moment, so the flag must be set after the
            // DataContext is in place to have any effect.
            UpdateIsTriSelected(element.DataContext, (bool)e.NewValue);
        }

        private static void UpdateIsTriSelected(object dataContext, bool newValue)
        {
            // Any other data context, including null, is ignored.
            if (dataContext is ViewModelBase viewModel)
            {
                viewModel.FireIsTriSelectedPropertyChanged = newValue;

                // The refresh happens only on enabling, so the view model's tri-selected state is
                // brought up to date as soon as it starts firing notifications.
                if (newValue)
                {
                    viewModel.UpdateIsTriSelected();
                }
            }
        }
    }
}
