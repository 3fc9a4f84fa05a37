/*
 * Makes a right-click on a tree item select that item and store its data as the TreeView's context
 * menu provider. The attached flag adds or removes a PreviewMouseRightButtonDown handler on the
 * TreeView. The handler looks for the TreeViewItem around the clicked element and does nothing
 * when there is none.
 */
#region Usings

using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Ixvatro.Windows.Controls.AttachedProperties;

#endregion

namespace Ixvatro.Windows.Controls.Behaviors.TreeViewBehaviors
{
    public static class SelectItemOnRightClickBehavior
    {
        public static readonly DependencyProperty IsEnabledProperty =
            DependencyProperty.RegisterAttached("IsEnabled", typeof(bool), typeof(SelectItemOnRightClickBehavior),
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
            TreeView treeView = obj as TreeView;

            if (treeView == null)
                return;

            if (!(e.NewValue is bool))
                return;

            if ((bool)(e.NewValue))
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
            // Make sure we're right clicking on a TreeViewItem and not something else like a scrollbar or padding
            var treeViewItem = WpfHelper.GetVisualTreeAncestor<TreeViewItem>(e.OriginalSource as DependencyObject);
            // This is the tunnelling preview event, so it runs before the item gets the bubbling
            // right-button event. The event is left unhandled, so the click continues on its way.
            if (treeViewItem != null)
            {
                var treeView = sender as TreeView;
                // Always remember which TreeViewItem we right clicked on
                if (treeView != null)
                {
                    // The provider is set on every right-click on an item, even an item that is
                    // already selected, so it matches the item under the pointer.
                    treeView.SetContextMenuProvider(treeViewItem.DataContext);
                }

                // Select the TreeViewItem if is not already selected
                if (!treeViewItem.IsSelected)
                {
                    treeViewItem.IsSelected = true;
                }
            }
        }
    }
}
