/*
 * After items are removed from a DataGrid, focus moves to the cell now at the removed position in
 * the current column, or to the last row if the removal was at the end. Like
 * FocusAddedItemBehavior, it listens to the grid's Items collection and recovers the grid through
 * the non-public ModelParent property. Unlike that behavior, it focuses synchronously inside
 * CollectionChanged instead of through the dispatcher.
 */
using System;
using System.Collections.Specialized;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Ixvatro.Windows.Controls.AttachedProperties;

namespace Ixvatro.Windows.Controls.Behaviors.DataGridBehaviors
{
    public static class FocusNextRowAfterDeleteBehavior
    {
        #region Dependency Properties

        public static readonly DependencyProperty IsEnabledProperty =
            DependencyProperty.RegisterAttached("IsEnabled", typeof(bool), typeof(FocusNextRowAfterDeleteBehavior),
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

            INotifyCollectionChanged notifyCollectionChanged = dataGrid.Items as INotifyCollectionChanged;

            if (notifyCollectionChanged != null)
            {
                if ((bool) e.NewValue)
                {
                    notifyCollectionChanged.CollectionChanged += CollectionChanged;
                }
                else
                {
                    notifyCollectionChanged.CollectionChanged -= CollectionChanged;
                }
            }
        }

        private static void CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only Remove actions that carry OldItems are handled; a Reset does not reach the
            // focusing code.
            if (e.Action == NotifyCollectionChangedAction.Remove &&
                e.OldItems != null)
            {
                ItemCollection collection = sender as ItemCollection;

                if (collection != null)
                {
                    PropertyInfo property = collection.GetType().GetProperty("ModelParent",
                                                                                        BindingFlags.NonPublic |
                                                                                        BindingFlags.Instance);

                    if (property != null)
                    {
                        DataGrid dataGrid = property.GetValue(collection, null) as DataGrid;

                        if (dataGrid != null)
                        {
                            // OldStartingIndex is where the first removed item was, so the item
                            // that followed it now sits at that index.
                            FocusSelectedCell(dataGrid, e.OldStartingIndex);
                        }
                    }
                }
            }
        }

        private static void FocusSelectedCell(DataGrid dataGrid, int rowIndex)
        {
            // The index is clamped to the last row. For example, removing row 4 of 5 leaves 4
            // rows, so index 4 becomes 3; removing the only row gives -1, and focusing is skipped.
            if(rowIndex >= dataGrid.Items.Count)
            {
                rowIndex = dataGrid.Items.Count - 1;
            }

            if (rowIndex >= 0)
            {
                // When CurrentColumn is null, IndexOf yields -1 and that value is passed to
                // GetCell unchanged.
                DataGridCell cell = DataGridAttachedProperties.GetCell(dataGrid, rowIndex, dataGrid.Columns.IndexOf(dataGrid.CurrentColumn));

                if (cell != null)
                {
                    // This sets the focused element of the grid's focus scope instead of calling
                    // cell.Focus() as FocusAddedItemBehavior does.
                    FocusManager.SetFocusedElement(dataGrid, cell);
                }
            }
        }

        #endregion Private Methods
    }
}
