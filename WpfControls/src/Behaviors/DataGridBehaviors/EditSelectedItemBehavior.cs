/*
 * A DataGrid gets keyboard commands for its edit cycle: Escape cancels, Return commits and F2
 * begins an edit, each through a TransactionCommands command bound on the grid. Turning it off
 * removes every command binding and key binding for those three commands, whoever added them.
 * Before calling BeginEdit, the Edit handler moves focus to a cell in the selected row, preferring
 * the first text column.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Ixvatro.Windows.Controls.AttachedProperties;

namespace Ixvatro.Windows.Controls.Behaviors.DataGridBehaviors
{
    public static class EditSelectedItemBehavior
    {
        #region Dependency Properties

        public static readonly DependencyProperty IsEnabledProperty =
            DependencyProperty.RegisterAttached("IsEnabled", typeof(bool), typeof(EditSelectedItemBehavior),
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

            if ((bool)e.NewValue)
            {
                // Command bindings handle the three commands and key bindings raise them. Both
                // sets are added only when the value actually changes to true, so each switch from
                // false to true adds one of each.
                dataGrid.CommandBindings.Add(new CommandBinding(TransactionCommands.Cancel, CancelExecuted));
                dataGrid.CommandBindings.Add(new CommandBinding(TransactionCommands.Commit, CommitExecuted));
                dataGrid.CommandBindings.Add(new CommandBinding(TransactionCommands.Edit, EditExecuted));
                dataGrid.InputBindings.Add(new KeyBinding(TransactionCommands.Cancel, Key.Escape, ModifierKeys.None));
                dataGrid.InputBindings.Add(new KeyBinding(TransactionCommands.Commit, Key.Return, ModifierKeys.None));
                dataGrid.InputBindings.Add(new KeyBinding(TransactionCommands.Edit, Key.F2, ModifierKeys.None));
            }
            else
            {
                // The loop walks backwards so that RemoveAt leaves the indexes still to be visited
                // valid.
                for (int i = dataGrid.CommandBindings.Count - 1; i >= 0; i--)
                {
                    CommandBinding item = dataGrid.CommandBindings[i];

                    if (item != null)
                    {
                        if (item.Command == TransactionCommands.Cancel ||
                            item.Command == TransactionCommands.Commit ||
                            item.Command == TransactionCommands.Edit)
                        {
                            dataGrid.CommandBindings.RemoveAt(i);
                        }
                    }
                }

                for (int i = dataGrid.InputBindings.Count - 1; i >= 0; i--)
                {
                    // Only KeyBindings are matched; other InputBinding kinds are left in place.
                    KeyBinding item = dataGrid.InputBindings[i] as KeyBinding;

                    if (item != null)
                    {
                        if (item.Command == TransactionCommands.Cancel ||
                            item.Command == TransactionCommands.Commit ||
                            item.Command == TransactionCommands.Edit)
                        {
                            dataGrid.InputBindings.RemoveAt(i);
                        }
                    }
                }
            }
        }

        private static void EditExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            DataGrid dataGrid = sender as DataGrid;

            if (dataGrid != null)
            {
                //set the focus on a cell in the row before going into edit,
                //editing will not take place without focus on a cell.
                if (dataGrid.SelectedIndex >= 0)
                {
                    // This falls back to column 0 when there is no DataGridTextColumn. For
                    // example, columns [template, text, text] give index 1.
                    int columnIndex = 0;

                    //iterate through columns, get the first textcolumn
                    DataGridColumn column = dataGrid.Columns.FirstOrDefault(item => item is DataGridTextColumn);

                    if (column != null)
                    {
                        columnIndex = dataGrid.Columns.IndexOf(column);
                    }

                    // If GetCell returns null, focus stays where it is and BeginEdit is still
                    // attempted.
                    DataGridCell cell = DataGridAttachedProperties.GetCell(dataGrid, dataGrid.SelectedIndex, columnIndex);

                    if (cell != null)
                    {
                        // Focus the cell if found.
                        FocusManager.SetFocusedElement(dataGrid, cell);
                    }
                }                

                // This runs even with no selection or no cell found, and its boolean result is
                // ignored.
                dataGrid.BeginEdit();
            }
        }

        private static void CommitExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            DataGrid dataGrid = sender as DataGrid;

            if (dataGrid != null)
            {
                // Commits the current edit; the boolean result is ignored.
                dataGrid.CommitEdit();
            }
        }

        private static void CancelExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            DataGrid dataGrid = sender as DataGrid;

            if (dataGrid != null)
            {
                // Cancels the current edit; the boolean result is ignored.
                dataGrid.CancelEdit();
            }
        }

        #endregion Private Methods
    }
}
