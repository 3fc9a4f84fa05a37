/*
 * Attached IsEnabled flag for DataGrids. On a right mouse press outside any row (in full-row mode)
 * or outside any cell (in other modes), it sets the grid's ContextMenu to the DefaultContextMenu
 * attached value. The check walks up the visual tree from the event's original source, so presses
 * on headers, scroll bars or empty space below the rows count as empty. Presses on a row or cell
 * leave the ContextMenu as it is.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Ixvatro.Windows.Controls.AttachedProperties;

namespace Ixvatro.Windows.Controls.Behaviors.DataGridBehaviors
{
    public static class ShowDefaultMenuWhenRightClickingInEmptyAreaBehavior
    {
        public static readonly DependencyProperty IsEnabledProperty = DependencyProperty.RegisterAttached("IsEnabled", typeof(bool), typeof(ShowDefaultMenuWhenRightClickingInEmptyAreaBehavior), new UIPropertyMetadata(false, OnIsEnabledChanged));
        public static bool GetIsEnabled(DependencyObject obj) { return (bool)obj.GetValue(IsEnabledProperty); }
        public static void SetIsEnabled(DependencyObject obj, bool value) { obj.SetValue(IsEnabledProperty, value); }

        private static void OnIsEnabledChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            if (obj is not DataGrid dataGrid)
            {
                return;
            }

            if (e.NewValue is not bool)
            {
                return;
            }

            if ((bool)e.NewValue)
            {
                // The preview event runs on the button press, before the context menu opens, so
                // the menu chosen here is the one shown.
                dataGrid.PreviewMouseRightButtonDown += OnPreviewMouseRightButtonDown;
            }
            else
            {
                dataGrid.PreviewMouseRightButtonDown -= OnPreviewMouseRightButtonDown;
            }
        }

        private static void OnPreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (sender is DataGrid dataGrid)
            {
                if (dataGrid.SelectionUnit == DataGridSelectionUnit.FullRow)
                {
                    if (WpfHelper.GetVisualTreeAncestor<DataGridRow>(e.OriginalSource as DependencyObject) == null)
                    {
                        // SetCurrentValue changes the effective value without replacing an
                        // existing binding or style setter on ContextMenu.
                        dataGrid.SetCurrentValue(FrameworkElement.ContextMenuProperty, DataGridAttachedProperties.GetDefaultContextMenu(dataGrid));
                    }
                }
                else
                {
                    // In cell-based selection modes, only a press outside every cell counts as
                    // empty space.
                    if (WpfHelper.GetVisualTreeAncestor<DataGridCell>(e.OriginalSource as DependencyObject) == null)
                    {
                        dataGrid.SetCurrentValue(FrameworkElement.ContextMenuProperty, DataGridAttachedProperties.GetDefaultContextMenu(dataGrid));
                    }
                }
            }
        }
    }
}
