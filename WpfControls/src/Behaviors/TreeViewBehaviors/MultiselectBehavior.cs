/*
 * Adds multi-selection to a TreeView through the attached IsEnabled property. The selection is
 * stored on the tree via TreeViewAttachedProperties as two parallel lists: the selected containers
 * and their DataContext objects. A Shift anchor and a pending-click flag are stored there as well.
 * OnSelectedItemChanged reads the tree's non-public _selectedContainer by reflection and looks at
 * the keys held while the left button is down; it then builds a Shift range, keeps the current
 * set, or collapses it to the clicked item. Pressing an already selected item only raises the
 * pending flag, and the next left-button release or drop settles it. The range helpers walk
 * generated, enabled containers in display order.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Ixvatro.Windows.Controls.AttachedProperties;

namespace Ixvatro.Windows.Controls.Behaviors.TreeViewBehaviors
{
    public static class MultiselectBehavior
    {
        public static readonly DependencyProperty IsEnabledProperty =
            DependencyProperty.RegisterAttached("IsEnabled", typeof(bool),
                typeof(MultiselectBehavior),
                new UIPropertyMetadata(false, OnIsEnabledChanged));

        public static bool GetIsEnabled(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsEnabledProperty);
        }
        public static void SetIsEnabled(DependencyObject obj, bool value)
        {
            obj.SetValue(IsEnabledProperty, value);
        }


        /// <summary>
        /// Non-public TreeView property fetched once by reflection. OnSelectedItemChanged sets it
        /// to true while it changes IsSelected on several containers, then restores the saved value
        /// afterwards.
        /// </summary>
        private static readonly PropertyInfo IsSelectionChangeActiveProperty =
            typeof(TreeView).GetProperty("IsSelectionChangeActive",
                BindingFlags.NonPublic | BindingFlags.Instance);

        /// <summary>
        /// Non-public property giving the TreeView or TreeViewItem that holds a container; the
        /// previous/next walkers use it to reach siblings and to climb levels.
        /// </summary>
        private static readonly PropertyInfo ParentItemsControlProperty =
            typeof(TreeViewItem).GetProperty("ParentItemsControl",
                BindingFlags.NonPublic | BindingFlags.Instance);

        private static void OnIsEnabledChanged(
            DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            if (!(obj is TreeView treeView))
            {
                return;
            }

            if (!(e.NewValue is bool))
            {
                return;
            }

            if ((bool)e.NewValue)
            {
                // Syncs before hooking: if TreeView.SelectedItem is not in the SelectedItems list,
                // OnSelectedItemChanged runs once with null event args, which it never reads.
                UpdateSelectedItems(treeView);
                treeView.SelectedItemChanged += OnSelectedItemChanged;
                treeView.MouseLeftButtonUp += OnMouseLeftButtonUp;
                treeView.Drop += OnDrop;
            }
            else
            {
                // Disabling only detaches the handlers; the stored lists, anchor and pending flag
                // keep their contents.
                treeView.Drop -= OnDrop;
                treeView.MouseLeftButtonUp -= OnMouseLeftButtonUp;
                treeView.SelectedItemChanged -= OnSelectedItemChanged;
            }
        }

        /// <summary>
        /// Settles a pending click when the gesture ends in a drop. It acts like a plain release
        /// but without a Ctrl check, so the selection collapses to the current container.
        /// </summary>
        private static void OnDrop(object sender, DragEventArgs e)
        {
            if (!(sender is TreeView treeView))
            {
                return;
            }

            // If the non-public _selectedContainer field is not found or holds no TreeViewItem,
            // the handler does nothing; the other handlers use the same lookup.
            FieldInfo fieldSelectedContainer = treeView.GetType().GetField("_selectedContainer", 
                BindingFlags.NonPublic | BindingFlags.Instance);

            if (fieldSelectedContainer == null)
            {
                return;
            }

            var selectedTreeViewItem = fieldSelectedContainer.GetValue(treeView) as TreeViewItem;
            if (selectedTreeViewItem == null)
            {
                return;
            }

            // Both lists must already be stored on the tree with these element types; otherwise
            // the handler ends without changes.
            if (!(TreeViewAttachedProperties.GetSelectedTreeViewItems(treeView) 
                    is IList<TreeViewItem> selectedTreeViewItems))
            {
                return;
            }

            if (!(TreeViewAttachedProperties.GetSelectedItems(treeView) 
                    is IList<object> selectedItems))
            {
                return;
            }

            // Raised by OnSelectedItemChanged for a press on an item already in the list, and
            // cleared after use so it acts only once.
            if (TreeViewAttachedProperties.GetMultiselectPendingSelectedItemClick(treeView))
            {
                SelectClickedItemFromSelectionRange(treeView, selectedItems, selectedTreeViewItems,
                    selectedTreeViewItem);
                TreeViewAttachedProperties.SetMultiselectPendingSelectedItemClick(treeView, false);
            }
        }

        /// <summary>
        /// Example: A, B and C are selected and the user presses B. The press keeps all three
        /// highlighted and raises the pending flag. The release then leaves only B selected, or,
        /// with Ctrl held, removes B and keeps A and C.
        /// </summary>
        private static void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Ctrl is read at release time, not at the press that raised the flag.
            bool isControl = (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control;

            if (!(sender is TreeView treeView))
            {
                return;
            }

            FieldInfo fieldSelectedContainer = treeView.GetType().GetField("_selectedContainer", 
                BindingFlags.NonPublic | BindingFlags.Instance);

            if (fieldSelectedContainer == null)
            {
                return;
            }

            var selectedTreeViewItem = fieldSelectedContainer.GetValue(treeView) as TreeViewItem;
            if (selectedTreeViewItem == null)
            {
                return;
            }

            if (!(TreeViewAttachedProperties.GetSelectedTreeViewItems(treeView)
                    is IList<TreeViewItem> selectedTreeViewItems))
            {
                return;
            }

            if (!(TreeViewAttachedProperties.GetSelectedItems(treeView) 
                    is IList<object> selectedItems))
            {
                return;
            }

            if (TreeViewAttachedProperties.GetMultiselectPendingSelectedItemClick(treeView))
            {
                if (isControl)
                {
                    DeselectClickedItemFromSelectionRange(selectedTreeViewItems, selectedTreeViewItem,
                        selectedItems, treeView);
                }
                else
                {
                    SelectClickedItemFromSelectionRange(treeView, selectedItems, selectedTreeViewItems,
                        selectedTreeViewItem);
                }

                TreeViewAttachedProperties.SetMultiselectPendingSelectedItemClick(treeView, false);
            }
        }

        /// <summary>
        /// Acts only on a container that is in the list. The data list is scanned from the end so
        /// that removals don't shift entries not yet visited. Every entry that is the same
        /// reference as the item's DataContext is removed.
        /// </summary>
        private static void DeselectClickedItemFromSelectionRange(
            IList<TreeViewItem> selectedTreeViewItems, TreeViewItem clickedTreeViewItem, 
            IList<object> selectedItems, TreeView treeView)
        {
            if (selectedTreeViewItems.Contains(clickedTreeViewItem))
            {
                clickedTreeViewItem.IsSelected = false;
                selectedTreeViewItems.Remove(clickedTreeViewItem);
                for (int t = selectedItems.Count-1; t >= 0; t--)
                {
                    if (selectedItems[t] == clickedTreeViewItem.DataContext)
                    {
                        selectedItems.Remove(selectedItems[t]);
                    }
                }
                TreeViewAttachedProperties.SetSelectedItems(treeView, selectedItems);
            }
        }

        /// <summary>
        /// Leaves the clicked container as the only entry in both lists, marked selected, and makes
        /// it the Shift anchor.
        /// </summary>
        private static void SelectClickedItemFromSelectionRange(
            TreeView treeView, IList<object> selectedItems, 
            IList<TreeViewItem> selectedTreeViewItems,
            TreeViewItem clickedTreeViewItem)
        {
            UnselectUnclickedItems(treeView, selectedItems, selectedTreeViewItems,
                clickedTreeViewItem);

            clickedTreeViewItem.IsSelected = true;
            selectedTreeViewItems.Add(clickedTreeViewItem);
            selectedItems.Add(clickedTreeViewItem.DataContext);
            TreeViewAttachedProperties.SetSelectedItems(treeView, selectedItems);
            TreeViewAttachedProperties.SetShiftSelectAnchorTreeViewItem(
                treeView, clickedTreeViewItem);
        }

        /// <summary>
        /// Ctrl and Shift count only while the left button is pressed. A change made with the
        /// button up, such as by keyboard, is therefore handled like a plain click even with Shift
        /// held.
        /// </summary>
        private static void OnSelectedItemChanged(object sender, 
            RoutedPropertyChangedEventArgs<object> e)
        {
            if (!(sender is TreeView treeView))
            {
                return;
            }

            FieldInfo fieldSelectedContainer = treeView.GetType().GetField("_selectedContainer", 
                BindingFlags.NonPublic | BindingFlags.Instance);

            if (fieldSelectedContainer == null)
            {
                return;
            }

            var selectedTreeViewItem = fieldSelectedContainer.GetValue(treeView) as TreeViewItem;
            if (selectedTreeViewItem == null)
            {
                return;
            }

            if (!(TreeViewAttachedProperties.GetSelectedTreeViewItems(treeView) 
                    is IList<TreeViewItem> selectedTreeViewItems))
            {
                return;
            }

            if (!(TreeViewAttachedProperties.GetSelectedItems(treeView) 
                    is IList<object> selectedItems))
            {
                return;
            }

            // No return lies between here and the restore at the end of the method.
            object isSelectionChangeActive = IsSelectionChangeActiveProperty.GetValue(treeView, null);
            IsSelectionChangeActiveProperty.SetValue(treeView, true, null);
            bool leftMouseButtonDown = Mouse.LeftButton == MouseButtonState.Pressed;
            bool isControl = leftMouseButtonDown && (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control;
            bool isShift = leftMouseButtonDown && (Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift;
            // With an empty list, a Shift press falls through to the branches below and just adds
            // the item.
            if (isShift && selectedTreeViewItems.Count > 0)
            {
                //First clear all of the selected items, as those currently shown in the TreeView will be replaced

                foreach (TreeViewItem treeViewItem in selectedTreeViewItems)
                {
                    treeViewItem.IsSelected = false;
                }

                // The anchor is the item set by the last non-Shift click, or else the newest list
                // entry. Example: with the anchor on row 2, a Shift-press on row 5 makes
                // IsBeforeItem false, so rows 2 to 5 are selected; a Shift-press on row 1 selects
                // rows 1 to 2. The anchor itself is not moved.
                var initialTreeViewItem = TreeViewAttachedProperties.GetShiftSelectAnchorTreeViewItem(treeView)
                                          ?? selectedTreeViewItems.Last();

                //Now find out if the item being currently added to the selection is before or after the first one selected
                if (IsBeforeItem(selectedTreeViewItem, initialTreeViewItem))
                {
                    //Now select all before & including up to the initial item
                    SetRange(treeView, selectedTreeViewItem, initialTreeViewItem, selectedTreeViewItems,
                        selectedItems);
                }
                else
                {
                    //Select all of the items from the initial item up to and including this one
                    SetRange(treeView, initialTreeViewItem, selectedTreeViewItem, selectedTreeViewItems,
                        selectedItems);
                }
            }
            else if (isControl || selectedTreeViewItems.Contains(selectedTreeViewItem))
            {
                // Ctrl-press, or a press on an item already in the list: every listed container is
                // marked selected again, so the existing set stays highlighted.
                foreach (TreeViewItem itemToSelect in selectedTreeViewItems)
                {
                    itemToSelect.IsSelected = true;
                }
            }
            else
            {
                // Plain press on an item not in the list: both lists are emptied, so the step
                // below adds the clicked item as the only entry.
                UnselectUnclickedItems(treeView, selectedItems, selectedTreeViewItems,
                    selectedTreeViewItem);
            }

            // Skipped after a Shift range. For an item already in the list, the decision waits for
            // the release or drop; an item not in the list is appended to both lists and becomes
            // the anchor.
            if (!isShift || selectedTreeViewItems.Count == 0)
            {
                if (selectedTreeViewItems.Contains(selectedTreeViewItem))
                {
                    TreeViewAttachedProperties.SetMultiselectPendingSelectedItemClick(treeView, true);
                }
                else
                {
                    selectedTreeViewItems.Add(selectedTreeViewItem);
                    selectedItems.Add(selectedTreeViewItem.DataContext);
                    TreeViewAttachedProperties.SetSelectedItems(treeView, selectedItems);
                    TreeViewAttachedProperties.SetShiftSelectAnchorTreeViewItem(
                        treeView, selectedTreeViewItem);
                }
            }
            
            IsSelectionChangeActiveProperty.SetValue(treeView, isSelectionChangeActive, null);
        }

        /// <summary>
        /// Unmarks every listed container except the clicked one, which stays marked only if it is
        /// listed. Both lists are then emptied, and the code after the call adds the clicked item
        /// itself.
        /// </summary>
        private static void UnselectUnclickedItems(TreeView treeView, IList<object> selectedItems,
            IList<TreeViewItem> selectedTreeViewItems, TreeViewItem clickedTreeViewItem)
        {
            foreach (TreeViewItem selectedItem in selectedTreeViewItems)
            {
                selectedItem.IsSelected = (selectedItem == clickedTreeViewItem);
            }

            //Deselect all
            selectedTreeViewItems.Clear();
            selectedItems.Clear();
            TreeViewAttachedProperties.SetSelectedItems(treeView, selectedItems);
        }

        private static void UpdateSelectedItems(TreeView treeView)
        {
            if (treeView == null)
            {
                return;
            }

            if (TreeViewAttachedProperties.GetSelectedItems(treeView) is IList<object> selectedItems)
            {
                if (!selectedItems.Contains(treeView.SelectedItem))
                {
                    OnSelectedItemChanged(treeView, null);
                }
            }
        }

        /// <summary>
        /// Walks backward in display order from initialItem; true means targetItem was met along
        /// the way, and the same item gives false. Reaching the TreeView ends the walk, since it is
        /// not a TreeViewItem.
        /// </summary>
        private static bool IsBeforeItem(TreeViewItem targetItem, TreeViewItem initialItem)
        {
            if (targetItem == initialItem)
            {
                return false;
            }

            TreeViewItem currentItem = initialItem;
            while ((currentItem != targetItem) && (currentItem != null))
            {
                currentItem = FindPreviousFocusableItem(currentItem) as TreeViewItem;
            }

            return (currentItem == targetItem);
        }

        /// <summary>
        /// Walks forward from startTreeViewItem, entering expanded items, and marks and lists each
        /// container up to and including endTreeViewItem. If endTreeViewItem is never met, the
        /// range runs to the last reachable container.
        /// </summary>
        private static void SetRange(TreeView treeView, TreeViewItem startTreeViewItem, 
            TreeViewItem endTreeViewItem, IList<TreeViewItem> selectedTreeViewItems, IList<object> selectedItems)
        {
            selectedTreeViewItems.Clear();
            selectedItems.Clear();
            for (TreeViewItem item = startTreeViewItem; item != null; item = FindNextFocusableItem(item, true))
            {
                item.IsSelected = true;
                selectedTreeViewItems.Add(item);
                selectedItems.Add(item.DataContext);
                if (item == endTreeViewItem)
                {
                    break;
                }
            }
            TreeViewAttachedProperties.SetSelectedItems(treeView, selectedItems);
        }

        /// <summary>
        /// Returns the bottom-most shown descendant: from an enabled, expanded item it moves to the
        /// last child, stepping back over disabled ones. Example: A is expanded with B collapsed
        /// and C disabled, so B is returned. If the walk steps back to index 0 without finding one,
        /// the deepest expanded item reached is returned; a disabled start item gives null.
        /// </summary>
        private static TreeViewItem FindLastFocusableItem(TreeViewItem item)
        {
            TreeViewItem itemToReturn = null;
            int index = -1;
            TreeViewItem currentItem = null;

            while (item != null)
            {
                if (item.IsEnabled)
                {
                    if (!item.IsExpanded || !item.HasItems)
                    {
                        return item;
                    }
                    itemToReturn = item;
                    currentItem = item;
                    index = item.Items.Count - 1;
                }
                else if (index > 0)
                {
                    index--;
                }
                else
                {
                    break;
                }
                item = currentItem.ItemContainerGenerator.ContainerFromIndex(index) as TreeViewItem;
            }

            return (TreeViewItem)(itemToReturn == null ? null : itemToReturn);
        }

        /// <summary>
        /// Returns the container shown just above item: the bottom-most descendant of the nearest
        /// earlier enabled sibling. If there is no such sibling, it returns the parent, which is
        /// the TreeView at the top level.
        /// </summary>
        private static ItemsControl FindPreviousFocusableItem(TreeViewItem item)
        {
            var parentItemsControl = ParentItemsControlProperty.GetValue(item, null) as ItemsControl;
            if (parentItemsControl == null)
            {
                return null;
            }
            int index = parentItemsControl.ItemContainerGenerator.IndexFromContainer(item);
            while (index > 0)
            {
                index--;
                var treeViewItem = parentItemsControl.ItemContainerGenerator.ContainerFromIndex(index) 
                    as TreeViewItem;
                if (treeViewItem != null && treeViewItem.IsEnabled)
                {
                    TreeViewItem item2 = FindLastFocusableItem(treeViewItem);
                    if (item2 != null)
                    {
                        return item2;
                    }
                }
            }
            return parentItemsControl;
        }

        /// <summary>
        /// Returns the container shown just below item. This is its first child when
        /// walkIntoSubtree is set and the item is expanded, and a disabled first child is passed
        /// over without entering it. Otherwise it is the next enabled sibling, else the item after
        /// the parent TreeViewItem; the result is null at the end of the top level.
        /// </summary>
        private static TreeViewItem FindNextFocusableItem(TreeViewItem item, bool walkIntoSubtree)
        {
            if (walkIntoSubtree && item.IsExpanded && item.HasItems)
            {
                if (item.ItemContainerGenerator.ContainerFromIndex(0) is TreeViewItem result)
                {
                    if (result.IsEnabled)
                    {
                        return result;
                    }
                    return FindNextFocusableItem(result, false);
                }
            }
            if (ParentItemsControlProperty.GetValue(item, null) is ItemsControl parentItemsControl)
            {
                int index = parentItemsControl.ItemContainerGenerator.IndexFromContainer(item);
                int count = parentItemsControl.Items.Count;
                while (index < count)
                {
                    index++;
                    var itemContainerGenerator = parentItemsControl.ItemContainerGenerator;
                    if (itemContainerGenerator.ContainerFromIndex(index) is TreeViewItem result && result.IsEnabled)
                    {
                        return result;
                    }
                }
                if (parentItemsControl is TreeViewItem treeViewItem)
                {
                    return FindNextFocusableItem(treeViewItem, false);
                }
            }
            return null;
        }
    }
}
