/*
 * An attached property that stores a reference to a DataGrid on a DataGridCell. The default is
 * null, and the getter uses an as-cast, so it returns null when nothing is set.
 */
namespace Ixvatro.Windows.Controls.AttachedProperties
{
    using System.Windows;
    using System.Windows.Controls;

    public static class DataGridCellAttachedProperties
    {
        /// <summary>
        /// The value is only stored; nothing here fills it in from the cell's visual ancestors.
        /// </summary>
        public static readonly DependencyProperty DataGridProperty = DependencyProperty.RegisterAttached("DataGrid", typeof(DataGrid), typeof(DataGridCellAttachedProperties), new PropertyMetadata(null));

        public static void SetDataGrid(DataGridCell element, DataGrid value)
        {
            element.SetValue(DataGridProperty, value);
        }

        public static DataGrid GetDataGrid(DataGridCell element)
        {
            return element.GetValue(DataGridProperty) as DataGrid;
        }
    }
}
