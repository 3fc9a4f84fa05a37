/*
 * Swaps a TreeView's ContextMenu on each preview right-button press. Over an item, it uses the
 * menu of the view model in the item's Header; over empty space, it uses the DefaultContextMenu
 * stored on the tree via TreeViewAttachedProperties.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Ixvatro.Windows.Controls.AttachedProperties;
using Ixvatro.Windows.Controls.ViewModel;

namespace Ixvatro.Windows.Controls.Behaviors.TreeViewBehaviors
{
    public static class ShowDefaultMenuWhenRightClickingInEmptyAreaBehavior
    {

        public static readonly DependencyProperty IsEnabledProperty =
            DependencyProperty.RegisterAttached("IsEnabled", typeof(bool),
                typeof(ShowDefaultMenuWhenRightClickingInEmptyAreaBehavior),
                new UIPropertyMetadata(false, OnIsEnabledChanged));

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
            if (!(obj is TreeView treeView))
            {
                return;
            }

            if (!(e.NewValue is bool))
            {
                return;
            }

            // True hooks the handler and false unhooks it; objects other than a TreeView are
            // ignored.
            if ((bool)e.NewValue)
            {
                treeView.PreviewMouseRightButtonDown += PreviewMouseRightButtonDown;
            }
            else
            {
                treeView.PreviewMouseRightButtonDown -= PreviewMouseRightButtonDown;
            }
        }

        private static void PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (sender is TreeView treeView)
            {
                if (WpfHelper.GetVisualTreeAncestor<TreeViewItem>(e.OriginalSource as DependencyObject) is TreeViewItem treeViewItem)
                {
                    // When the item's Header is not a ViewModelBase, ContextMenu is left
                    // unchanged, so it may still hold the menu set by an earlier press, including
                    // the default one.
                    if (treeViewItem.Header is ViewModelBase viewModel)
                    {
                        treeView.ContextMenu = viewModel.ContextMenu;
                    }
                }
                else
                {
                    // No TreeViewItem encloses the pressed element, so the empty-area menu is
                    // assigned.
                    treeView.ContextMenu = TreeViewAttachedProperties.GetDefaultContextMenu(treeView);
                }
            }
        }
    }
}
