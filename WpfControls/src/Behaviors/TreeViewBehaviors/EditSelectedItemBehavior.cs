/*
 * Adds in-place editing of IEditableObject items to a TreeView. F2, or a slow second click on the
 * selected item, starts an edit. Enter, a click elsewhere or a selection change commits it;
 * Escape, focus leaving the tree or unloading cancels it. Enabling the attached flag wires three
 * command bindings, their key bindings and five event handlers, and disabling removes them. The
 * handlers share state kept on the TreeView in attached properties: the editing flag, the object
 * being edited, the last click count, the item remembered at the previous mouse-up and a pending
 * single-click-edit flag. EditExecuted and EditEnding are the only places that start or finish an
 * edit.
 */
#region Usings

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;
using System.Windows.Input;
using Ixvatro.Utility.Common;
using Ixvatro.Windows.Controls.AttachedProperties;

#endregion

namespace Ixvatro.Windows.Controls.Behaviors.TreeViewBehaviors
{
    public static class EditSelectedItemBehavior
    {
        public static readonly DependencyProperty IsEnabledProperty =
            DependencyProperty.RegisterAttached("IsEnabled", typeof(bool), typeof(EditSelectedItemBehavior),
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
                // Escape, Enter and F2 drive Cancel, Commit and Edit. Their handlers call
                // EditEnding(false), EditEnding(true) and EditExecuted.
                treeView.CommandBindings.Add(new CommandBinding(TransactionCommands.Cancel, CancelExecuted));
                treeView.CommandBindings.Add(new CommandBinding(TransactionCommands.Commit, CommitExecuted));
                treeView.CommandBindings.Add(new CommandBinding(TransactionCommands.Edit, EditExecuted));
                treeView.InputBindings.Add(new KeyBinding(TransactionCommands.Cancel, Key.Escape, ModifierKeys.None));
                treeView.InputBindings.Add(new KeyBinding(TransactionCommands.Commit, Key.Enter, ModifierKeys.None));
                treeView.InputBindings.Add(new KeyBinding(TransactionCommands.Edit, Key.F2, ModifierKeys.None));
                treeView.MouseLeftButtonUp += TreeViewOnMouseLeftButtonUp;
                treeView.PreviewMouseDown += TreeViewOnPreviewMouseDown;
                treeView.LostKeyboardFocus += OnLostKeyboardFocus;
                treeView.SelectedItemChanged += SelectedItemChanged;
                treeView.Unloaded += Unloaded;
            }
            else
            {
                // Bindings are removed from the end so RemoveAt skips no entries. Bindings for
                // these three commands are removed even if something else added them.
                for (int i = treeView.CommandBindings.Count - 1; i >= 0; i--)
                {
                    CommandBinding commandBinding = treeView.CommandBindings[i];
                    if (commandBinding != null)
                    {
                        if (commandBinding.Command == TransactionCommands.Cancel || commandBinding.Command == TransactionCommands.Commit || commandBinding.Command == TransactionCommands.Edit)
                        {
                            treeView.CommandBindings.RemoveAt(i);
                        }
                    }
                }

                for (int i = treeView.InputBindings.Count - 1; i >= 0; i--)
                {
                    KeyBinding keyBinding = treeView.InputBindings[i] as KeyBinding;
                    if (keyBinding != null)
                    {
                        if (keyBinding.Command == TransactionCommands.Cancel || keyBinding.Command == TransactionCommands.Commit || keyBinding.Command == TransactionCommands.Edit)
                        {
                            treeView.InputBindings.RemoveAt(i);
                        }
                    }
                }

                treeView.MouseLeftButtonUp -= TreeViewOnMouseLeftButtonUp;
                treeView.PreviewMouseDown -= TreeViewOnPreviewMouseDown;
                treeView.LostKeyboardFocus -= OnLostKeyboardFocus;
                treeView.SelectedItemChanged -= SelectedItemChanged;
                treeView.Unloaded -= Unloaded;
            }
        }

        /// <summary>
        /// This tunnelling handler runs before the clicked element sees the press, and it records
        /// the click count that the mouse-up handler tests.
        /// </summary>
        private static void TreeViewOnPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            TreeView treeView = sender as TreeView;
            if (treeView != null)
            {
                // Remembers the most recent click count.  Required for determining if a delayed single-click edit should be canceled
                treeView.SetMostRecentClickCount(e.ClickCount);

                // If we're processing a double click, cancel any pending single-click edit operations
                if (e.ClickCount > 1)
                {
                    treeView.SetIsSingleClickEditPendingOnTreeView(false);
                }

                TreeViewItem treeViewItemWithEditInProgress =
                    treeView.GetPreviouslySelectedSingletonTreeViewItem();
                // If we're in edit mode and the user clicks elsewhere in the treeview, end the edit and allow our normal selection code to run
                if (treeViewItemWithEditInProgress != null && treeView.GetIsEditingObject() &&
                    !WpfHelper.IsMouseOverVisual<TextBox>(treeViewItemWithEditInProgress))
                {
                    EditEnding(treeView, true);
                    // Zeroing the click count makes the mouse-up of this same click fail the
                    // count-of-one test in TreeViewOnMouseLeftButtonUp. That way, the click that
                    // ends an edit cannot also schedule a new one.
                    if (e.ClickCount == 1)
                    {
                        treeView.SetMostRecentClickCount(0);
                    }
                }
            }
        }

        private static void TreeViewOnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            TreeView treeView = sender as TreeView;

            if (treeView != null)
            {
                // Cancel any pending single-click edit operations
                treeView.SetIsSingleClickEditPendingOnTreeView(false);
                // The selection is used only when it is an IList<TreeViewItem> with exactly one
                // item. Otherwise the remembered item is cleared below, so the next click cannot
                // start an edit.
                IList<TreeViewItem> treeViewItemSelection = treeView.GetSelectedTreeViewItems() as IList<TreeViewItem>;
                if (treeViewItemSelection != null && treeViewItemSelection.Count == 1)
                {
                    TreeViewItem singleSelectedTreeViewItem = treeViewItemSelection[0];
                    TreeViewItem treeViewItemClicked = WpfHelper.GetVisualTreeAncestor<TreeViewItem>(e.OriginalSource as DependencyObject);
                    TreeViewItem previousTreeViewItemSelection = treeView.GetPreviouslySelectedSingletonTreeViewItem();
                    // A single-click edit needs four things: a single click, the selected item
                    // having focus, the click landing inside that item, and that item already
                    // being remembered from an earlier mouse-up. Example: the first click on an
                    // item only selects and remembers it; a later second click on it passes every
                    // test and schedules the edit.
                    if (treeView.GetMostRecentClickCount() == 1 &&
                        singleSelectedTreeViewItem.IsFocused &&
                        treeViewItemClicked == singleSelectedTreeViewItem &&
                        (previousTreeViewItemSelection == singleSelectedTreeViewItem))
                    {
                        treeView.SetIsSingleClickEditPendingOnTreeView(true);
                        // Waiting one millisecond past the system double-click time lets a second
                        // click arrive first. That click's PreviewMouseDown with ClickCount 2
                        // clears the pending flag, as does any later mouse-up, and the delayed
                        // action then does nothing.
                        ExecutionService.DelayedExecute((int)(NativeMethods.GetDoubleClickTime() + 1),
                                                         () =>
                                                         {
                                                             if (treeView.GetIsSingleClickEditPendingOnTreeView())
                                                             {
                                                                 treeView.SetIsSingleClickEditPendingOnTreeView(false);
                                                                 EditExecuted(treeView);
                                                             }
                                                         });
                    }

                    // A click outside any TreeViewItem keeps the earlier remembered item and
                    // leaves the event unhandled.
                    if (treeViewItemClicked != null)
                    {
                        treeView.SetPreviouslySelectedSingletonTreeViewItem(singleSelectedTreeViewItem);
                        e.Handled = true;
                    }
                }
                else
                {
                    treeView.SetPreviouslySelectedSingletonTreeViewItem(null);
                }
            }
        }

        // When focus moves to another WPF window, we should exit edit mode. In the case of a context menukeep it open. 
        // We would expect context menus opened on a node being edited to trigger edit mode exit, but not deletion of the node 
        // or any other menu items that are specific to the node. 
        private static void OnLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            TreeView treeView = sender as TreeView;
            // Focus moving between elements inside the tree keeps the edit open. Only focus
            // leaving the tree for something other than a ContextMenu cancels it.
            if (treeView != null && !treeView.IsKeyboardFocusWithin && !(e.NewFocus is ContextMenu))
            {
                EditEnding(treeView, false);
            }
        }

        // Fixes the case where a IEditableObject item was being edited before selecting another IEditableObject item.
        private static void SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            TreeView treeView = sender as TreeView;
            if (treeView != null)
            {
                // Selecting another item commits the edit rather than cancelling it.
                EditEnding(treeView, true);
            }
        }

        // Unloaded event handler that terminates edit mode.
        private static void Unloaded(object sender, RoutedEventArgs e)
        {
            TreeView treeView = sender as TreeView;
            if (treeView != null)
            {
                EditEnding(treeView, false);
            }
        }

        private static void EditExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            TreeView treeView = sender as TreeView;
            if (treeView != null)
            {
                EditExecuted(treeView);
            }
        }

        private static void CommitExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            TreeView treeView = sender as TreeView;
            if (treeView != null)
            {
                EditEnding(treeView, true);
            }
        }

        private static void CancelExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            TreeView treeView = sender as TreeView;
            if (treeView != null)
            {
                EditEnding(treeView, false);
            }
        }

        private static void EditExecuted(TreeView treeView)
        {
            // Repeated F2 presses or delayed clicks during an edit are ignored. The selected item
            // is stored even when it is not an IEditableObject, which replaces any earlier stored
            // object with null. Only a non-null object sets the editing flag and gets BeginEdit.
            if (!treeView.GetIsEditingObject())
            {
                IEditableObject editableObject = treeView.SelectedItem as IEditableObject;
                treeView.SetEditableObject(editableObject);

                if (editableObject != null)
                {
                    treeView.SetIsEditingObject(true);
                    editableObject.BeginEdit();
                }
            }
        }

        private static void EditEnding(TreeView treeView, bool commitEdit)
        {
            if (treeView.GetIsEditingObject())
            {
                // The flag is cleared before EndEdit or CancelEdit runs. If ending the edit causes
                // a selection or focus change that calls back into this method, that nested call
                // finds no edit and returns.
                treeView.SetIsEditingObject(false);

                IEditableObject editableObject = treeView.GetEditableObject();
                if (editableObject != null)
                {
                    // To avoid exceptions with textbox during rename
                    if (commitEdit)
                    {
                        // Only an ArgumentOutOfRangeException from EndEdit is caught and written
                        // to the console. Any other exception, and any exception from CancelEdit,
                        // reaches the caller with the editing flag already cleared.
                        try
                        {
                            editableObject.EndEdit();
                        }
                        catch (ArgumentOutOfRangeException e)
                        {
                            Console.WriteLine(e.Message + " " + e.InnerException);
                        }
                    }
                    else
                    {
                        editableObject.CancelEdit();
                    }
                }
            }
        }
    }
}
