/*
 * Attached property for editing a ListBox's selected item in place through IEditableObject.
 * Enabling it binds Escape, Return and F2 to the Cancel, Commit and Edit transaction commands, and
 * hooks focus loss, selection change and unload. Disabling it removes those bindings and handlers.
 * F2 stores the selected item on the ListBox and calls BeginEdit. Return ends the edit with
 * EndEdit; Escape, leaving the ListBox, a selection change or unloading end it with CancelEdit.
 * The editing flag and the edited object are attached properties, so each ListBox edits on its
 * own.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Ixvatro.Windows.Controls.AttachedProperties;

namespace Ixvatro.Windows.Controls.Behaviors.ListBoxBehaviors
{
    public static class EditSelectedItemBehavior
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

        private static void OnIsEnabledChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            if (!(obj is ListBox listBox))
                return;

            if (!(e.NewValue is bool))
                return;

            if ((bool)e.NewValue)
            {
                // The callback fires only on a real change, so each enable adds one set of
                // bindings and each disable removes them.
                listBox.CommandBindings.Add(new CommandBinding(TransactionCommands.Cancel, CancelExecuted));
                listBox.CommandBindings.Add(new CommandBinding(TransactionCommands.Commit, CommitExecuted));
                listBox.CommandBindings.Add(new CommandBinding(TransactionCommands.Edit, EditExecuted));
                listBox.InputBindings.Add(new KeyBinding(TransactionCommands.Cancel, Key.Escape,
                    ModifierKeys.None));
                listBox.InputBindings.Add(new KeyBinding(TransactionCommands.Commit, Key.Return,
                    ModifierKeys.None));
                listBox.InputBindings.Add(new KeyBinding(TransactionCommands.Edit, Key.F2, ModifierKeys.None));
                listBox.LostKeyboardFocus += OnLostKeyboardFocus;
                listBox.SelectionChanged += SelectionChanged;
                listBox.Unloaded += Unloaded;
            }
            else
            {
                // Walks backwards so RemoveAt does not shift indexes still to be visited. Only
                // bindings for the three transaction commands are removed; any other command
                // bindings on the ListBox stay.
                for (int i = listBox.CommandBindings.Count - 1; i >= 0; i--)
                {
                    CommandBinding commandBinding = listBox.CommandBindings[i];

                    if (commandBinding == null)
                        continue;

                    if (commandBinding.Command == TransactionCommands.Cancel ||
                        commandBinding.Command == TransactionCommands.Commit ||
                        commandBinding.Command == TransactionCommands.Edit)
                    {
                        listBox.CommandBindings.RemoveAt(i);
                    }
                }

                // Same backward walk for input bindings. Entries that are not KeyBinding are
                // skipped, so other kinds of input binding for these commands are left in place.
                for (int i = listBox.InputBindings.Count - 1; i >= 0; i--)
                {
                    if (!(listBox.InputBindings[i] is KeyBinding keyBinding))
                        continue;

                    if (keyBinding.Command == TransactionCommands.Cancel ||
                        keyBinding.Command == TransactionCommands.Commit ||
                        keyBinding.Command == TransactionCommands.Edit)
                    {
                        listBox.InputBindings.RemoveAt(i);
                    }
                }

                listBox.LostKeyboardFocus -= OnLostKeyboardFocus;
                listBox.SelectionChanged -= SelectionChanged;
                listBox.Unloaded -= Unloaded;
            }
        }

        private static void EditExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (sender is ListBox listBox)
                EditExecuted(listBox);
        }

        private static void CommitExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (sender is ListBox listBox)
                EditEnding(listBox, true);
        }

        private static void CancelExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (sender is ListBox listbox)
                EditEnding(listbox, false);
        }

        private static void OnLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Focus moving to another element inside the ListBox, or into a context menu, keeps
            // the edit open. Moving anywhere else cancels it.
            if (sender is ListBox listBox && !listBox.IsKeyboardFocusWithin && !(e.NewFocus is ContextMenu))
                EditEnding(listBox, false);
        }

        private static void SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged bubbles, so a selector inside an item template would also raise it
            // here. The source check limits cancelling to this ListBox's own selection changes.
            if (sender is ListBox listbox && ReferenceEquals(e.OriginalSource, listbox))
                EditEnding(listbox, false);
        }

        private static void Unloaded(object sender, RoutedEventArgs e)
        {
            if (sender is ListBox listbox)
                EditEnding(listbox, false);
        }

        private static void EditExecuted(ListBox listBox)
        {
            // Pressing F2 again while editing does nothing, so BeginEdit is not called twice on
            // the same object.
            if (!ListBoxAttachedProperties.GetIsEditingObject(listBox))
            {
                IEditableObject selectedItem = listBox.SelectedItem as IEditableObject;
                // The stored object is replaced even when the selection is not an IEditableObject.
                // In that case it becomes null and the editing flag stays false.
                ListBoxAttachedProperties.SetEditableObject(listBox, selectedItem);

                if (selectedItem != null)
                {
                    ListBoxAttachedProperties.SetIsEditingObject(listBox, true);
                    selectedItem.BeginEdit();
                }
            }
        }

        private static void EditEnding(ListBox listBox, bool commitEdit)
        {
            if (ListBoxAttachedProperties.GetIsEditingObject(listBox))
            {
                // The flag is cleared before EndEdit or CancelEdit runs. A nested call reaching
                // this method during those calls therefore finds no edit in progress and returns.
                ListBoxAttachedProperties.SetIsEditingObject(listBox, false);
                IEditableObject editableObject = ListBoxAttachedProperties.GetEditableObject(listBox);

                if (editableObject != null)
                {
                    if (commitEdit)
                    {
                        // Only ArgumentOutOfRangeException from EndEdit is caught and written to
                        // the console, and the edit is already marked finished by then. Other
                        // exceptions reach the command's caller.
                        try
                        {
                            editableObject.EndEdit();
                        }
                        catch (ArgumentOutOfRangeException ex)
                        {
                            Console.WriteLine(ex.Message + " " + ex.InnerException);
                        }
                    }
                    else
                    {
                        editableObject.CancelEdit();
                    }
                }
            }
        }

        #endregion

        #region Public Properties

        public static readonly DependencyProperty IsEnabledProperty =
            DependencyProperty.RegisterAttached("IsEnabled", typeof(bool), typeof(EditSelectedItemBehavior),
                new UIPropertyMetadata(false, OnIsEnabledChanged));

        #endregion
    }
}
