using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace Ixvatro.Windows.Controls.Behaviors.DataGridBehaviors
{
    /// <summary>
    /// An very in-directed method to get the datagrid to keep selection when doign a RightClick context menu.
    /// This question was asked on StackOverflow.
    /// </summary>
    /// <remarks>
    /// There were two options on the table:
    /// 1) Handle the ContextMenuOpening event
    ///     -This did not work because datagrid was no longer in edit mode, and therefore lost focus
    /// 2) Handle the PreviewMouseRightButtonDown event.
    ///     -Focus was still part of the overall DataGrid, so nothing changed during edit mode.
    ///     
    /// So this work-around was used, with a new attached property to focus the overall control.
    /// </remarks>
    public static class FocusOnRightClickBehavior
    {
        #region Dependency Properties

        public static readonly DependencyProperty IsEnabledProperty =
            DependencyProperty.RegisterAttached("IsEnabled", typeof(bool), typeof(FocusOnRightClickBehavior),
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

        /// <summary>
        /// Only a DataGrid takes the handler; on any other element the property is set but does
        /// nothing.
        /// </summary>
        private static void OnIsEnabledChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            DataGrid dataGrid = obj as DataGrid;

            if (dataGrid == null)
                return;

            if (!(e.NewValue is bool))
                return;

            if ((bool) e.NewValue)
            {
                // The preview handler runs before the right click reaches the row or cell under
                // the pointer.
                dataGrid.PreviewMouseRightButtonDown += PreviewMouseRightButtonDown;
            }
            else
            {
                dataGrid.PreviewMouseRightButtonDown -= PreviewMouseRightButtonDown;
            }
        }

        /// <summary>
        /// Does nothing while an item is being edited, so the edit keeps its focus.
        /// </summary>
        private static void PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            DataGrid dataGrid = sender as DataGrid;

            if (dataGrid != null)
            {
                // A default view that is not an IEditableCollectionView never focuses the grid.
                var collectionView = CollectionViewSource.GetDefaultView(dataGrid.Items) as IEditableCollectionView;

                //check to make sure not already in edit mode...
                if (collectionView != null && !collectionView.IsEditingItem)
                {
                    // Focus the DataGrid control so that we don't lose our selection once we attempt to
                    // open the context menu
                    dataGrid.Focus();
                }
            }
        }

        #endregion Private Methods
    }
}
