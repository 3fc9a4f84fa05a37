/*
 * Attached property that swaps a ListBox's ContextMenu on every right-button press. A press on an
 * item whose DataContext is a ViewModelBase shows that view model's menu. A press outside any item
 * shows the default menu stored in an attached property on the ListBox. The swap happens on the
 * preview press, so the menu assigned here is the one used for that click.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Ixvatro.Windows.Controls.AttachedProperties;
using Ixvatro.Windows.Controls.ViewModel;

namespace Ixvatro.Windows.Controls.Behaviors.ListBoxBehaviors
{
    public static class ShowDefaultMenuWhenRightClickingInEmptyAreaBehavior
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
            if (sender is ListBox listBox)
            {
                // Walking up from OriginalSource tells whether the press landed inside an item or
                // on the ListBox's own surface.
                ListBoxItem item = WpfHelper.GetVisualTreeAncestor<ListBoxItem>(e.OriginalSource as
                    DependencyObject);

                if (item != null)
                {
                    // When the item's DataContext is not a ViewModelBase, the ListBox keeps
                    // whatever menu the previous press left on it.
                    if (item.DataContext is ViewModelBase viewModelBase)
                        listBox.ContextMenu = viewModelBase.ContextMenu;
                }
                else
                {
                    // Also reached for presses on parts that are not inside any ListBoxItem, such
                    // as scroll bars or the padding around the items.
                    listBox.ContextMenu = ListBoxAttachedProperties.GetDefaultContextMenu(listBox);
                }
            }
        }

        #endregion

        #region Public Properties

        public static readonly DependencyProperty IsEnabledProperty =
            DependencyProperty.RegisterAttached("IsEnabled", typeof(bool),
                typeof(ShowDefaultMenuWhenRightClickingInEmptyAreaBehavior), new UIPropertyMetadata(false, OnIsEnabledChanged));

        #endregion
    }
}
