/*
 * Attached property that makes a right-button press on a ListBox select the item under the
 * pointer. The handler uses the tunneling preview event, so it runs before the item or the ListBox
 * handles the press. It walks up from the element actually hit to its enclosing ListBoxItem.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Ixvatro.Windows.Controls.Behaviors.ListBoxBehaviors
{
    public static class SelectItemOnRightClickBehavior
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
            // OriginalSource is the innermost element hit, such as a text element inside the item
            // template. When no enclosing ListBoxItem is found, the selection is left unchanged.
            ListBoxItem item = WpfHelper.GetVisualTreeAncestor<ListBoxItem>(e.OriginalSource as DependencyObject);

            // In a multiple or extended selection mode, setting IsSelected adds the item to the
            // selection; in single mode it replaces the selection.
            if (item != null)
                item.IsSelected = true;
        }

        #endregion

        #region Public Properties

        public static readonly DependencyProperty IsEnabledProperty =
            DependencyProperty.RegisterAttached("IsEnabled", typeof(bool), typeof(SelectItemOnRightClickBehavior), new UIPropertyMetadata(false, OnIsEnabledChanged));

        #endregion
    }
}
