/*
 * When IsEnabled is set to true on a DataGrid, the grid's CellEditEnding is hooked, and ending an
 * edit in a template column is vetoed while the Popup that WpfHelper.GetVisualChild returns for
 * the editing element is open. Setting IsEnabled back to false unhooks the handler, and the class
 * keeps no other state.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Ixvatro.Windows.Controls.Behaviors.DataGridBehaviors
{
    public static class CancelCellEditOnPopupBehavior
    {
        #region Dependency Properties

        /// <summary>
        /// Defaults to false, and the changed callback wires and unwires the grid's event whenever
        /// the value is set from XAML or code.
        /// </summary>
        public static readonly DependencyProperty IsEnabledProperty =
            DependencyProperty.RegisterAttached("IsEnabled", typeof(bool), typeof(CancelCellEditOnPopupBehavior),
                new UIPropertyMetadata(false, OnIsEnabledChanged));

        #endregion Dependency Properties

        #region Public Methods

        public static bool GetIsEnabled(DependencyObject obj)
        {
            return (bool)(obj.GetValue(IsEnabledProperty));
        }

        public static void SetIsEnabled(DependencyObject obj, bool value)
        {
            obj.SetValue(IsEnabledProperty, value);
        }

        #endregion Public Methods

        #region Private Methods

        private static void OnIsEnabledChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            DataGrid dataGrid = obj as DataGrid;

            // Only a DataGrid target is handled; on any other element the value is stored but has
            // no effect.
            if (dataGrid == null)
                return;

            if (!(e.NewValue is bool))
                return;

            if ((bool) e.NewValue)
            {
                dataGrid.CellEditEnding += CellEditEnding;
            }
            else
            {
                dataGrid.CellEditEnding -= CellEditEnding;
            }
        }

        private static void CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            // This is an exact type match, so columns of types derived from DataGridTemplateColumn
            // are not checked.
            if (e.Column.GetType() == typeof(DataGridTemplateColumn))
            {
                Popup popup = WpfHelper.GetVisualChild<Popup>(e.EditingElement);

                if (popup != null && popup.IsOpen)
                {
                    // Setting Cancel keeps the cell in edit mode for as long as the popup stays
                    // open.
                    e.Cancel = true;
                }
            }
        }

        #endregion Private Methods
    }
}
