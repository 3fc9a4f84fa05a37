/*
 * Attached IsEnabled flag for DataGrids that makes a right mouse press select what was clicked. In
 * full-row selection mode, the row under the pointer is found by walking up from the event's
 * original source; in other modes, the cell is found instead. An item that is already selected is
 * left alone, so a multi-selection survives a right-click inside it. Otherwise the grid's cell
 * selection is cleared and only the clicked item is selected.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Ixvatro.Windows.Controls.AttachedProperties;

namespace Ixvatro.Windows.Controls.Behaviors.DataGridBehaviors
{
    public static class SelectItemOnRightClickBehavior
    {
        public static readonly DependencyProperty IsEnabledProperty = DependencyProperty.RegisterAttached("IsEnabled", typeof(bool), typeof(SelectItemOnRightClickBehavior), new UIPropertyMetadata(false, OnIsEnabledChanged));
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
                // The preview (tunnelling) event runs before the grid's own handlers, so the
                // selection is in place before any context menu opens.
                dataGrid.PreviewMouseRightButtonDown += PreviewMouseRightButtonDown;
            }
            else
            {
                dataGrid.PreviewMouseRightButtonDown -= PreviewMouseRightButtonDown;
            }
        }

        private static void PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (sender is DataGrid dataGrid)
            {
                if (dataGrid.SelectionUnit == DataGridSelectionUnit.FullRow)
                {
                    // A source that is not a DependencyObject becomes null here, and a press
                    // outside any row gives no row, so nothing changes.
                    DataGridRow row = WpfHelper.GetVisualTreeAncestor<DataGridRow>(e.OriginalSource as DependencyObject);

                    if (row != null && !row.IsSelected)
                    {
                        dataGrid.UnselectAllCells();
                        row.IsSelected = true;
                    }
                }
                else
                {
                    // This branch covers every selection unit other than FullRow, where single
                    // cells are selected.
                    DataGridCell cell = WpfHelper.GetVisualTreeAncestor<DataGridCell>(e.OriginalSource as DependencyObject);

                    if (cell != null && !cell.IsSelected)
                    {
                        dataGrid.UnselectAllCells();
                        cell.IsSelected = true;
                    }
                }
            }
        }
    }
}
