/*
 * Attached boolean property for a DataGridCell. When it is set to true, a left-button press on the
 * cell is checked against the cell's column. If that column is marked draggable, the owning
 * DataGrid is flagged as allowed to start a drag. Setting it back to false detaches the handler,
 * and setting it on anything other than a DataGridCell does nothing.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Ixvatro.Windows.Controls.AttachedProperties;

namespace Ixvatro.Windows.Controls.Behaviors.DataGridCellBehaviors
{
    public static class DragBehavior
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

        /// <summary>
        /// Adds or removes one static handler shared by every cell. Because a static method group
        /// makes equal delegates, the -= removes exactly the handler the += added.
        /// </summary>
        private static void OnIsEnabledChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            if (!(obj is DataGridCell datagridCell))
                return;

            // Guards against a non-bool value before the cast below.
            if (!(e.NewValue is bool))
                return;

            if ((bool)e.NewValue)
            {
                datagridCell.PreviewMouseLeftButtonDown += PreviewMouseLeftButtonDown;
            }
            else
            {
                datagridCell.PreviewMouseLeftButtonDown -= PreviewMouseLeftButtonDown;
            }
        }

        private static void PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (sender is not DataGridCell cell) 
                return;

            // The column is read at press time, so changing its draggable flag later takes effect
            // on the next press.
            if (DataGridColumnAttachedProperties.GetIsDraggable(cell.Column))
            {
                // This handler only ever sets the DataGrid flag to true; nothing in it clears the
                // flag again.
                DataGridAttachedProperties.SetCanInitiateDrag(DataGridCellAttachedProperties.GetDataGrid(cell), true);
            }
        }

        #endregion
        
        #region Public Properties

        /// <summary>
        /// Defaults to false, so no handler is attached until a cell opts in.
        /// </summary>
        public static readonly DependencyProperty IsEnabledProperty =
            DependencyProperty.RegisterAttached("IsEnabled", typeof(bool), typeof(DragBehavior),
                new UIPropertyMetadata(false, OnIsEnabledChanged));

        #endregion
    }
}
