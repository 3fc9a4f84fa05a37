/*
 * Starts a WPF drag-and-drop operation from a tree, data grid or list box, and picks which visual
 * element stands for the dragged item. StartDrag checks the mouse button and the payload, then
 * asks GetDraggedElement for that element; for data grids, GetDragAdornerForRow picks the row's
 * cell area. It sets up a DragVisual on the element around the blocking DoDragDrop call, then
 * clears the window-wide drag flag and cleans up the visual. Exceptions along the way are
 * swallowed, so callers only see a DragDropEffects value.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using Ixvatro.Windows.Controls.AttachedProperties;

namespace Ixvatro.Windows.Controls.DragAndDrop
{
    /// <summary>
    /// Summary description for DragAndDrop.
    /// </summary>
    public static class DragAndDrop
    {
        /// <summary>
        /// The type checks below run in turn without else, so a later match replaces an earlier
        /// result; null is returned when the object is none of these controls or yields no item.
        /// </summary>
        private static UIElement GetDraggedElement(DependencyObject dependencyObject) {
            UIElement draggedElement = null;

            if (dependencyObject is TreeViewItem || dependencyObject is TreeView) {
                TreeViewItem draggedItem = dependencyObject as TreeViewItem;

                if (draggedItem == null) {
                    TreeView tree = dependencyObject as TreeView;

                    if (tree != null)
                        draggedItem = TreeViewAttachedProperties.GetSelectedTreeViewItem(tree);
                }

                if (draggedItem != null) {
                    // Collapses the item before dragging, so its children are folded away in the
                    // tree.
                    draggedItem.IsExpanded = false;
                    // Takes the template's header part when present, so the dragged element is the
                    // item's own header rather than the item with its child list; otherwise the
                    // whole item is used.
                    var headerPanel = draggedItem.Template.FindName("PART_Header", draggedItem) as FrameworkElement;

                    if (headerPanel != null)
                        draggedElement = headerPanel;

                    if (draggedElement == null)
                        draggedElement = draggedItem;
                }
            }

            var dataGrid = dependencyObject as DataGrid;
            // The first selected cell picks the row: if that cell's item sits at index 4 in Items,
            // the container generated for index 4 is used.
            if ((dataGrid != null) && (dataGrid.SelectedCells.Count > 0)) {
                //Obtain the index of the selected Row/Item
                DataGridCellInfo selectedCell = dataGrid.SelectedCells[0];
                int index = dataGrid.Items.IndexOf(selectedCell.Item);

                //Get the corresponding rows presenter
                draggedElement = GetDragAdornerForRow((DataGridRow) dataGrid.ItemContainerGenerator.ContainerFromIndex(index));
            }

            var listBox = dependencyObject as ListBox;
            if (listBox != null)
                draggedElement =
                    (ListBoxItem) listBox.ItemContainerGenerator.ContainerFromIndex(listBox.SelectedIndex);

            var listBoxItem = dependencyObject as ListBoxItem;
            if (listBoxItem != null)
                draggedElement = listBoxItem;

            return draggedElement;
        }

        //This has been implemented as a method, because we might want 
        //to implement it differently
        private static UIElement GetDragAdornerForRow(DataGridRow dataGridRow) {
            //The cells presenter is the UIElement that displays the Cells
            Type type = dataGridRow.GetType();
            // Reads the row's non-public CellsPresenter property by reflection; if it is missing
            // or not a DataGridCellsPresenter, the whole row is returned instead.
            PropertyInfo property = type.GetProperty("CellsPresenter",
                BindingFlags.NonPublic|BindingFlags.Instance);

            if (property != null) {
                DataGridCellsPresenter dataGridCellsPresenter = property.GetValue(dataGridRow, null) as DataGridCellsPresenter;

                if (dataGridCellsPresenter != null)
                    return dataGridCellsPresenter;
            }

            //Too bad, we didnt get the DataGridCellsPresenter, just take the row as DragElement
            return dataGridRow;
        }

        /// <summary>
        /// Starts the drag.
        /// </summary>
        /// <param name="e">The <see cref="System.Windows.Input.MouseEventArgs"/> instance containing the event data.</param>
        /// <param name="dependencyObject">The dependency object.</param>
        /// <param name="data">The data.</param>
        public static DragDropEffects StartDrag(System.Windows.Input.MouseEventArgs e,
            DependencyObject dependencyObject, object data) {
            DragDropEffects ddEffects = DragDropEffects.None;

            // Nothing is dragged unless the left button is down and there is data; the result then
            // stays None.
            if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed) {
                if (data != null) {
                    try {
                        UIElement draggedElement = GetDraggedElement(dependencyObject);
                        // A press over a scroll bar inside the control does not start a drag.
                        bool isOverScroll =
                            (dependencyObject as Visual).IsMouseOverVisual<System.Windows.Controls.Primitives.ScrollBar>();

                        if ((draggedElement != null) && !isOverScroll) {
                            var dragVisual = new DragVisual();
                            dragVisual.Initialize(draggedElement);

                            try {
                                // DoDragDrop blocks until the drop ends and allows only Move; a
                                // failure inside it is swallowed so the flag reset and Cleanup
                                // below still run.
                                ddEffects = System.Windows.DragDrop.DoDragDrop(dependencyObject, data, DragDropEffects.Move);
                            } catch (Exception) {
                            }

                            WindowAttachedProperties.IsMouseLeftButtonDownForDrag = false;
                            dragVisual.Cleanup();
                        }
                    } catch (Exception) {
                    }
                }
            }

            // None when no drag started or a step before DoDragDrop threw.
            return ddEffects;
        }
    }
}
