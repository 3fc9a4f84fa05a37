/*
 * A cell in a row just added to a DataGrid receives focus. Because the handler is static and
 * shared, it recovers the owning grid from the Items collection through its non-public ModelParent
 * property. It then queues the focus at Loaded dispatcher priority, so it runs after the
 * higher-priority layout and binding work already queued. The cell is in the first text column, or
 * column 0 if there is none, and nothing happens when the main window's focused element lies
 * inside a SyntaxEditor.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ActiproSoftware.Windows.Controls.SyntaxEditor;
using Ixvatro.Windows.Controls.AttachedProperties;

namespace Ixvatro.Windows.Controls.Behaviors.DataGridBehaviors
{
    public static class FocusAddedItemBehavior
    {
        #region Dependency Properties

        public static readonly DependencyProperty IsEnabledProperty =
            DependencyProperty.RegisterAttached("IsEnabled", typeof(bool), typeof(FocusAddedItemBehavior),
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

            // The subscription is on dataGrid.Items rather than the grid, and nothing here stores
            // the grid, which is why CollectionChanged has to find it again from the sender.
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
            // Only Add actions move focus; Reset, Replace, Move and Remove are ignored.
            if (e.Action == NotifyCollectionChangedAction.Add && e.NewItems != null)
            {
                ItemCollection collection = sender as ItemCollection;
              
                if (collection != null)
                {
                    // This is looked up as a non-public instance property. If the property is
                    // missing or its value isn't a DataGrid, the add is ignored.
                    PropertyInfo property = collection.GetType().GetProperty("ModelParent", BindingFlags.NonPublic | BindingFlags.Instance);
                    
                    if(property != null)
                    {     
                        DataGrid dataGrid = property.GetValue(collection, null) as DataGrid;

                        if (dataGrid != null)
                        {                            
                            // NewStartingIndex becomes the row index. For example, an item
                            // appended after 5 rows arrives as 5.
                            dataGrid.Dispatcher.BeginInvoke(new Action<DataGrid, int>(FocusTextCellInAddedRow),
                                   System.Windows.Threading.DispatcherPriority.Loaded,
                                   dataGrid,
                                   e.NewStartingIndex);
                        }
                    }
                }
            }
        }

        private static void FocusTextCellInAddedRow(DataGrid dataGrid, int rowIndex)
        {
            int columnIndex = 0;

            // When the main window's focused element has a SyntaxEditor ancestor, focus stays
            // there and no cell is chosen.
            if (WpfHelper.GetVisualTreeAncestor<SyntaxEditor>(
                FocusManager.GetFocusedElement(Application.Current.MainWindow) as DependencyObject) != null)
                return;

            //iterate through columns, get the first textcolumn
            DataGridColumn column = dataGrid.Columns.FirstOrDefault(item => item is DataGridTextColumn);

            if (column != null)
            {
                columnIndex = dataGrid.Columns.IndexOf(column);
            }

            // A null cell leaves focus unchanged.
            DataGridCell cell = DataGridAttachedProperties.GetCell(dataGrid, rowIndex, columnIndex);

            if (cell != null)
            {
                // Focus the cell if found.
                cell.Focus();
            }
        }

        #endregion Private Methods
    }
}
