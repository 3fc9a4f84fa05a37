/*
 * On a DataGrid, the Delete key is bound to TransactionCommands.Delete, and that command passes
 * the grid's SelectedItems to ViewModelBase.OnRemoveAll. Turning it off removes every command
 * binding and key binding on the grid that uses TransactionCommands.Delete, including ones added
 * elsewhere.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Ixvatro.Windows.Controls.ViewModel;

namespace Ixvatro.Windows.Controls.Behaviors.DataGridBehaviors
{
    public static class DeleteItemOnKeyPressBehavior
    {
        #region Dependency Properties

        public static readonly DependencyProperty IsEnabledProperty =
            DependencyProperty.RegisterAttached("IsEnabled", typeof(bool), typeof(DeleteItemOnKeyPressBehavior),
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
                // The callback runs only when the value actually changes, so one pair of bindings
                // is added per switch from false to true.
                dataGrid.CommandBindings.Add(new CommandBinding(TransactionCommands.Delete, DeleteSelectedItemExecuted));
                dataGrid.InputBindings.Add(new KeyBinding(TransactionCommands.Delete, Key.Delete, ModifierKeys.None));
            }
            else
            {
                // The loop walks backwards so that RemoveAt doesn't shift indexes still to be
                // visited. For example, with 3 bindings where 0 and 2 match, removing 2 first
                // leaves 0 where it was.
                for (int i = dataGrid.CommandBindings.Count - 1; i >= 0; i--)
                {
                    CommandBinding item = dataGrid.CommandBindings[i];

                    if (item != null && item.Command == TransactionCommands.Delete)
                    {
                        dataGrid.CommandBindings.RemoveAt(i);
                    }
                }

                for (int i = dataGrid.InputBindings.Count - 1; i >= 0; i--)
                {
                    // Only KeyBindings are matched; other InputBinding kinds that use the same
                    // command are left in place.
                    KeyBinding item = dataGrid.InputBindings[i] as KeyBinding;

                    if (item != null && item.Command == TransactionCommands.Delete)
                    {
                        dataGrid.InputBindings.RemoveAt(i);
                    }
                }
            }
        }

        private static void DeleteSelectedItemExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            DataGrid dataGrid = sender as DataGrid;

            if (dataGrid != null)
            {
                // All selected items go in one call, so a multi-row selection is removed together.
                ViewModelBase.OnRemoveAll(dataGrid.SelectedItems);
            }
        }

        #endregion Private Methods
    }
}
