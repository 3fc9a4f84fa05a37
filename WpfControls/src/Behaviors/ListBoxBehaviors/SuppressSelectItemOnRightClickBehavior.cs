/*
 * Attached property that consumes right-button presses on a ListBox by marking the tunneling
 * preview event handled, so a right click does not select an item. Attaching and detaching follow
 * the same on/off pattern as the other ListBox behaviors.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Ixvatro.Windows.Controls.Behaviors.ListBoxBehaviors
{
    public static class SuppressSelectItemOnRightClickBehavior
    {
        #region Public Methods

        public static bool GetIsEnabled(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsEnabledProperty);
        }

        public static void SetIsEnabled(DependencyObject obj, bool value)
        {
            obj.SetValue(IsEnabledProperty, value);
        }

        #endregion

        #region Private Methods

        private static void OnIsEnabledChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            if (!(obj is ListBox listBox))
                return;

            if (!(e.NewValue is bool))
                return;

            if ((bool)e.NewValue)
            {
                listBox.PreviewMouseRightButtonDown += PreviewMouseRightButtonDown;
            }
            else
            {
                listBox.PreviewMouseRightButtonDown -= PreviewMouseRightButtonDown;
            }
        }

        private static void PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Handling the preview event also stops the bubbling MouseRightButtonDown that follows
            // from reaching handlers registered the usual way, including the item's own selection
            // handling. Handlers added with handledEventsToo still run.
            e.Handled = true;
        }

        #endregion

        #region Public Properties

        public static readonly DependencyProperty IsEnabledProperty =
            DependencyProperty.RegisterAttached("IsEnabled", typeof(bool),
                typeof(SuppressSelectItemOnRightClickBehavior), new UIPropertyMetadata(false, OnIsEnabledChanged));

        #endregion
    }
}
