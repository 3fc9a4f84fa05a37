/*
 * Keeps per-TreeView state in attached dependency properties, so any code holding the TreeView can
 * read and write it without subclassing. The two selection lists, data items and their containers,
 * are created by their getters on first read and stored back, so callers change the returned list
 * in place. GetSelectedTreeViewItem prefers the last container of the multiselection and otherwise
 * searches generated containers recursively for TreeView.SelectedItem. The other properties hold
 * flags and references whose getters return the type default when unset: null for references,
 * false for bools and zero for the click count.
 */
namespace Ixvatro.Windows.Controls.AttachedProperties
{
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// State kept on a TreeView by the multiselect, edit, drag and context menu behaviours.
    /// </summary>
    public static class TreeViewAttachedProperties
    {
        #region SelectedItems Attached DependencyProperty

        /// <summary>
        /// The data items of the multiselection. The list is created on the first read.
        /// </summary>
        public static readonly DependencyProperty SelectedItemsProperty = DependencyProperty.RegisterAttached("SelectedItems", typeof(IList<object>), typeof(TreeViewAttachedProperties));

        /// <summary>
        /// Replaces the stored list; passing null makes the next GetSelectedItems create and store
        /// a fresh empty list.
        /// </summary>
        public static void SetSelectedItems(TreeView treeView, IList<object> value)
        {
            treeView.SetValue(SelectedItemsProperty, value);
        }

        public static IList<object> GetSelectedItems(TreeView treeView)
        {
            // A registration without metadata defaults to null, so a tree that was never given a
            // list reads null here.
            var value = (IList<object>)treeView.GetValue(SelectedItemsProperty);
            if (value == null)
            {
                value = new List<object>();
                // Storing the new list before returning makes every later read return the same
                // instance, so items added through it stay on the tree without a call to
                // SetSelectedItems.
                treeView.SetValue(SelectedItemsProperty, value);
            }

            return value;
        }

        #endregion

        #region SelectedTreeViewItems Attached DependencyProperty

        /// <summary>
        /// The containers of the multiselection. The list is created on the first read.
        /// </summary>
        public static readonly DependencyProperty SelectedTreeViewItemsProperty = DependencyProperty.RegisterAttached("SelectedTreeViewItems", typeof(IList<TreeViewItem>), typeof(TreeViewAttachedProperties));

        /// <summary>
        /// Declared as an extension method, unlike the SelectedItems pair, so it can also be called
        /// as treeView.SetSelectedTreeViewItems(list).
        /// </summary>
        public static void SetSelectedTreeViewItems(this TreeView treeView, IList<TreeViewItem> value)
        {
            treeView.SetValue(SelectedTreeViewItemsProperty, value);
        }

        public static IList<TreeViewItem> GetSelectedTreeViewItems(this TreeView treeView)
        {
            // Same lazy creation as GetSelectedItems: a null value is replaced by a new empty list
            // that is stored and shared by later reads.
            var value = (IList<TreeViewItem>)treeView.GetValue(SelectedTreeViewItemsProperty);
            if (value == null)
            {
                value = new List<TreeViewItem>();
                treeView.SetValue(SelectedTreeViewItemsProperty, value);
            }

            return value;
        }

        /// <summary>
        /// Returns the container of the selected item: the last item of the multiselection, or else the container
        /// of TreeView.SelectedItem found among the generated containers.
        /// </summary>
        public static TreeViewItem GetSelectedTreeViewItem(TreeView treeView)
        {
            // Reads the raw value instead of calling GetSelectedTreeViewItems, so a mere lookup
            // never creates and stores an empty list.
            var selectedTreeViewItems = (IList<TreeViewItem>)treeView.GetValue(SelectedTreeViewItemsProperty);
            if (selectedTreeViewItems != null && selectedTreeViewItems.Count > 0)
            {
                // The last entry wins: with containers [A, B, C] the result is C, whatever
                // TreeView.SelectedItem holds.
                return selectedTreeViewItems[selectedTreeViewItems.Count - 1];
            }

            // With an empty multiselection and nothing selected the result is null; a selected
            // item can still yield null when no generated container holds it.
            return treeView.SelectedItem == null ? null : FindContainer(treeView, treeView.SelectedItem);
        }

        /// <summary>
        /// Depth-first search for the TreeViewItem that wraps a data item, starting at a TreeView
        /// or at a TreeViewItem.
        /// </summary>
        private static TreeViewItem FindContainer(ItemsControl parent, object item)
        {
            // ContainerFromItem only finds direct children of this parent that already have a
            // generated container; for anything else it gives null and the search goes deeper.
            var container = parent.ItemContainerGenerator.ContainerFromItem(item) as TreeViewItem;
            if (container != null)
            {
                return container;
            }

            foreach (object child in parent.Items)
            {
                // Children whose container is not generated are skipped, so an item below them is
                // never found.
                var childContainer = parent.ItemContainerGenerator.ContainerFromItem(child) as TreeViewItem;
                if (childContainer != null)
                {
                    // Recurses into the child container and returns the first match, so the
                    // earliest branch in item order wins if an item appears twice.
                    container = FindContainer(childContainer, item);
                    if (container != null)
                    {
                        return container;
                    }
                }
            }

            // Null means no generated container at any depth wraps the item.
            return null;
        }

        #endregion

        #region ShiftSelectAnchorTreeViewItem Attached DependencyProperty

        /// <summary>
        /// Unset it reads null, since no metadata gives another default.
        /// </summary>
        public static readonly DependencyProperty ShiftSelectAnchorTreeViewItemProperty = DependencyProperty.RegisterAttached("ShiftSelectAnchorTreeViewItem", typeof(TreeViewItem), typeof(TreeViewAttachedProperties));

        public static void SetShiftSelectAnchorTreeViewItem(TreeView treeView, TreeViewItem value)
        {
            treeView.SetValue(ShiftSelectAnchorTreeViewItemProperty, value);
        }

        public static TreeViewItem GetShiftSelectAnchorTreeViewItem(TreeView treeView)
        {
            return (TreeViewItem)treeView.GetValue(ShiftSelectAnchorTreeViewItemProperty);
        }

        #endregion

        #region MultiselectPendingSelectedItemClick Attached DependencyProperty

        public static readonly DependencyProperty MultiselectPendingSelectedItemClickProperty = DependencyProperty.RegisterAttached("MultiselectPendingSelectedItemClick", typeof(bool), typeof(TreeViewAttachedProperties));

        public static void SetMultiselectPendingSelectedItemClick(TreeView treeView, bool value)
        {
            treeView.SetValue(MultiselectPendingSelectedItemClickProperty, value);
        }

        public static bool GetMultiselectPendingSelectedItemClick(TreeView treeView)
        {
            // The bool cast also works when the flag was never set, because WPF gives a value-type
            // property without metadata the type's default, false.
            return (bool)treeView.GetValue(MultiselectPendingSelectedItemClickProperty);
        }

        #endregion

        #region DefaultContextMenu Attached DependencyProperty

        /// <summary>
        /// Unset it reads null.
        /// </summary>
        public static readonly DependencyProperty DefaultContextMenuProperty = DependencyProperty.RegisterAttached("DefaultContextMenu", typeof(ContextMenu), typeof(TreeViewAttachedProperties));

        public static void SetDefaultContextMenu(TreeView treeView, ContextMenu value)
        {
            treeView.SetValue(DefaultContextMenuProperty, value);
        }

        public static ContextMenu GetDefaultContextMenu(TreeView treeView)
        {
            return (ContextMenu)treeView.GetValue(DefaultContextMenuProperty);
        }

        #endregion

        #region ContextMenuProvider Attached DependencyProperty

        /// <summary>
        /// The data item that was right-clicked last.
        /// </summary>
        public static readonly DependencyProperty ContextMenuProviderProperty = DependencyProperty.RegisterAttached("ContextMenuProvider", typeof(object), typeof(TreeViewAttachedProperties));

        /// <summary>
        /// Holds any object; the property is typed object, so nothing limits what is stored.
        /// </summary>
        public static void SetContextMenuProvider(this TreeView treeView, object value)
        {
            treeView.SetValue(ContextMenuProviderProperty, value);
        }

        public static object GetContextMenuProvider(this TreeView treeView)
        {
            return treeView.GetValue(ContextMenuProviderProperty);
        }

        #endregion

        #region Editing Attached DependencyProperties

        public static readonly DependencyProperty EditableObjectProperty = DependencyProperty.RegisterAttached("EditableObject", typeof(IEditableObject), typeof(TreeViewAttachedProperties));
        public static readonly DependencyProperty IsEditingObjectProperty = DependencyProperty.RegisterAttached("IsEditingObject", typeof(bool), typeof(TreeViewAttachedProperties));
        /// <summary>
        /// Typed int with no metadata, so an unset count reads as 0.
        /// </summary>
        public static readonly DependencyProperty MostRecentClickCountProperty = DependencyProperty.RegisterAttached("MostRecentClickCount", typeof(int), typeof(TreeViewAttachedProperties));
        public static readonly DependencyProperty IsSingleClickEditPendingOnTreeViewProperty = DependencyProperty.RegisterAttached("IsSingleClickEditPendingOnTreeView", typeof(bool), typeof(TreeViewAttachedProperties));
        /// <summary>
        /// Holds a TreeViewItem reference and reads null until set.
        /// </summary>
        public static readonly DependencyProperty PreviouslySelectedSingletonTreeViewItemProperty = DependencyProperty.RegisterAttached("PreviouslySelectedSingletonTreeViewItem", typeof(TreeViewItem), typeof(TreeViewAttachedProperties));

        public static void SetEditableObject(this TreeView treeView, IEditableObject value)
        {
            treeView.SetValue(EditableObjectProperty, value);
        }

        public static IEditableObject GetEditableObject(this TreeView treeView)
        {
            return (IEditableObject)treeView.GetValue(EditableObjectProperty);
        }

        public static void SetIsEditingObject(this TreeView treeView, bool value)
        {
            treeView.SetValue(IsEditingObjectProperty, value);
        }

        public static bool GetIsEditingObject(this TreeView treeView)
        {
            // Unset reads false, the bool default.
            return (bool)treeView.GetValue(IsEditingObjectProperty);
        }

        public static void SetMostRecentClickCount(this TreeView treeView, int value)
        {
            treeView.SetValue(MostRecentClickCountProperty, value);
        }

        public static int GetMostRecentClickCount(this TreeView treeView)
        {
            // The cast unboxes the default 0 when the count was never set.
            return (int)treeView.GetValue(MostRecentClickCountProperty);
        }

        public static void SetIsSingleClickEditPendingOnTreeView(this TreeView treeView, bool value)
        {
            treeView.SetValue(IsSingleClickEditPendingOnTreeViewProperty, value);
        }

        public static bool GetIsSingleClickEditPendingOnTreeView(this TreeView treeView)
        {
            // Unset reads false.
            return (bool)treeView.GetValue(IsSingleClickEditPendingOnTreeViewProperty);
        }

        public static void SetPreviouslySelectedSingletonTreeViewItem(this TreeView treeView, TreeViewItem value)
        {
            treeView.SetValue(PreviouslySelectedSingletonTreeViewItemProperty, value);
        }

        public static TreeViewItem GetPreviouslySelectedSingletonTreeViewItem(this TreeView treeView)
        {
            // Returns null when no item was stored.
            return (TreeViewItem)treeView.GetValue(PreviouslySelectedSingletonTreeViewItemProperty);
        }

        #endregion
    }
}
