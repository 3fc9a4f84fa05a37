/*
 * On a DataGrid, this commits pending item and cell edits when keyboard focus moves outside the
 * grid. Focus that lands under the same grid is ignored, and so is focus on a ContextMenu whose
 * PlacementTarget is under the grid, so moving within the grid or using its context menu does not
 * commit. CommitTransactions does the actual commit and is public, so other code can also call it
 * directly.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace Ixvatro.Windows.Controls.Behaviors.DataGridBehaviors
{
    public static class CommitTransactionOnLostKeyboardFocusBehavior
    {
        #region Dependency Properties

        public static readonly DependencyProperty IsEnabledProperty =
            DependencyProperty.RegisterAttached("IsEnabled", typeof(bool), typeof(CommitTransactionOnLostKeyboardFocusBehavior),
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

            if (dataGrid == null)
                return;

            if (!(e.NewValue is bool))
                return;

            if ((bool) e.NewValue)
            {
                dataGrid.LostKeyboardFocus += LostKeyboardFocus;
            }
            else
            {
                dataGrid.LostKeyboardFocus -= LostKeyboardFocus;
            }
        }

        private static void LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            DataGrid dataGrid = sender as DataGrid;

            // When NewFocus is null the commit is skipped entirely.
            if (dataGrid != null && e.NewFocus != null)
            {
                DataGrid ancestor = WpfHelper.GetVisualTreeAncestor<DataGrid>(e.NewFocus as DependencyObject);

                // The commit happens when WpfHelper finds no DataGrid ancestor for the new focus,
                // or when the DataGrid it returns is a different grid.
                if (ancestor == null || ancestor != dataGrid)
                {
                    if (!IsContextMenuWithinDataGrid(e.NewFocus, dataGrid))
                    {
                        CommitTransactions(dataGrid);
                    }
                }
            }
        }

        /// <summary>
        /// A ContextMenu opens in its own popup outside the grid's visual tree, so the grid is
        /// reached through the menu's PlacementTarget instead.
        /// </summary>
        private static bool IsContextMenuWithinDataGrid(IInputElement inputElement, DataGrid dataGrid)
        {
            ContextMenu inputElementAsContextMenu = inputElement as ContextMenu;

            return (inputElementAsContextMenu != null &&
                    WpfHelper.GetVisualTreeAncestor<DataGrid>(inputElementAsContextMenu.PlacementTarget) == dataGrid);
        }

        /// <summary>
        /// The default collection view commits first, the item being edited and then the new item,
        /// and only then does the grid's own CommitEdit run. If the view is not an
        /// IEditableCollectionView, only DataGrid.CommitEdit runs.
        /// </summary>
        public static void CommitTransactions(DataGrid dataGrid)
        {
            IEditableCollectionView collectionView = CollectionViewSource.GetDefaultView(dataGrid.Items) as IEditableCollectionView;

            if (collectionView != null)
            {
                if (collectionView.IsEditingItem)
                    collectionView.CommitEdit();

                if (collectionView.IsAddingNew)
                    collectionView.CommitNew();
            }

            dataGrid.CommitEdit();
        }

        #endregion Private Methods
    }
}
