/*
 * Attached IsEnabled flag for DataGrids that copies the first entry of SelectedCells into the
 * SelectedCell attached property each time the cell selection changes, so bindings can follow a
 * single selected cell.
 */
using System.Windows;
using System.Windows.Controls;
using Ixvatro.Windows.Controls.AttachedProperties;

namespace Ixvatro.Windows.Controls.Behaviors.DataGridBehaviors
{
    public static class StoreSelectedCellBehavior
    {
        public static readonly DependencyProperty IsEnabledProperty = DependencyProperty.RegisterAttached("IsEnabled", typeof(bool), typeof(StoreSelectedCellBehavior), new UIPropertyMetadata(false, OnIsEnabledChanged));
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
                // The handler uses only the grid's SelectedCells, not the event's added and
                // removed lists, so the stored cell always reflects the whole selection after the
                // change.
                dataGrid.SelectedCellsChanged += OnSelectedCellsChanged;
            }
            else
            {
                dataGrid.SelectedCellsChanged -= OnSelectedCellsChanged;
            }
        }

        private static void OnSelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
        {
            if (sender is DataGrid dataGrid)
            {
                // When the selection becomes empty, an empty DataGridCellInfo with no item or
                // column is stored instead of the last selected cell.
                DataGridCellInfo dataGridCellInfo = dataGrid.SelectedCells.Count > 0 ? dataGrid.SelectedCells[0] : new DataGridCellInfo();
                DataGridAttachedProperties.SetSelectedCell(dataGrid, dataGridCellInfo);
            }
        }
    }
}
