/*
 * Lets the Delete key remove selected tree items through their view models. Turning the attached
 * flag on adds a TransactionCommands.Delete command binding and a Delete-key binding to the
 * TreeView. Turning it off removes every binding for that command. When the command runs on a tree
 * with MultiselectBehavior enabled, all selected items go to ViewModelBase.DeleteItemList
 * together. Otherwise, only a SelectedItem that is a ViewModelBase is deleted.
 */
#region Usings

using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Ixvatro.Windows.Controls.AttachedProperties;
using Ixvatro.Windows.Controls.ViewModel;

#endregion

namespace Ixvatro.Windows.Controls.Behaviors.TreeViewBehaviors
{
    public static class DeleteItemOnKeyPressBehavior
    {
        public static readonly DependencyProperty IsEnabledProperty =
            DependencyProperty.RegisterAttached("IsEnabled", typeof(bool), typeof(DeleteItemOnKeyPressBehavior),
                new UIPropertyMetadata(false, OnIsEnabledChanged));

        public static bool GetIsEnabled(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsEnabledProperty);
        }

        public static void SetIsEnabled(DependencyObject obj, bool value)
        {
            obj.SetValue(IsEnabledProperty, value);
        }

        private static void OnIsEnabledChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            TreeView treeView = obj as TreeView;

            if (treeView == null)
                return;

            if (!(e.NewValue is bool))
                return;

            if ((bool)(e.NewValue))
            {
                treeView.CommandBindings.Add(new CommandBinding(TransactionCommands.Delete, DeleteSelectedItemExecuted));
                treeView.InputBindings.Add(new KeyBinding(TransactionCommands.Delete, Key.Delete, ModifierKeys.None));
            }
            else
            {
                // The loop walks backwards so indices stay valid as RemoveAt shifts later entries
                // down. Every Delete binding is removed, including any the tree had before this
                // behavior added its own.
                for (int i = treeView.CommandBindings.Count - 1; i >= 0; i--)
                {
                    CommandBinding commandBinding = treeView.CommandBindings[i];
                    if (commandBinding != null && commandBinding.Command == TransactionCommands.Delete)
                    {
                        treeView.CommandBindings.RemoveAt(i);
                    }
                }

                for (int i = treeView.InputBindings.Count - 1; i >= 0; i--)
                {
                    KeyBinding keyBinding = treeView.InputBindings[i] as KeyBinding;
                    if (keyBinding != null && keyBinding.Command == TransactionCommands.Delete)
                    {
                        treeView.InputBindings.RemoveAt(i);
                    }
                }
            }
        }

        private static void DeleteSelectedItemExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            TreeView treeView = sender as TreeView;
            if (treeView != null)
            {
                if (MultiselectBehavior.GetIsEnabled(treeView))
                {
                    // The list holds the DataContext of each selected TreeViewItem, passed on
                    // whatever its type.
                    ViewModelBase.DeleteItemList((
                                                   from item in treeView.GetSelectedTreeViewItems().OfType<TreeViewItem>()
                                                   select item.DataContext).ToList());
                }
                else
                {
                    if (treeView.SelectedItem is ViewModelBase viewModelBase)
                    {
                        // If nothing is selected, or the selection is not a ViewModelBase, nothing
                        // is deleted.
                        viewModelBase.Delete(true);
                    }
                }

                // Keyboard focus goes back to the tree after the deletion, so a further Delete key
                // press reaches these bindings again.
                treeView.Focus();
            }
        }
    }
}
