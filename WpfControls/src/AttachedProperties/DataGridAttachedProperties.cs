/*
 * Static attached dependency properties that let other code store per-grid state and settings on a
 * WPF DataGrid, plus one setting on DataGridRow, without subclassing. None registers a change
 * callback, so setting a value only stores it and raises the normal WPF property-change
 * notification for any binding, trigger or handler. The file also has two lookup helpers. GetCell
 * calls GetRow to find the row container, then finds the row's cells presenter and asks it for the
 * cell container. If the cell has not been generated, GetCell scrolls it into view once and asks
 * again.
 */
namespace Ixvatro.Windows.Controls.AttachedProperties
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.ComponentModel;

    public static class DataGridAttachedProperties
	{
		#region EditableObject Attached DependencyProperty

        /// <summary>
        /// Holds an IEditableObject against a grid. It is typed as IEditableObject, so SetValue
        /// rejects any other kind of object with an exception. The default is null.
        /// </summary>
        public static readonly DependencyProperty EditableObjectProperty = DependencyProperty.RegisterAttached("EditableObject", typeof(IEditableObject), typeof(DataGridAttachedProperties));

        public static void SetEditableObject(DataGrid dataGrid, IEditableObject obj)
		{
			dataGrid.SetValue(EditableObjectProperty, obj);
		}

        public static IEditableObject GetEditableObject(DataGrid dataGrid)
		{
			return (IEditableObject)dataGrid.GetValue(EditableObjectProperty);
		}

        #endregion

		#region IsCellSelectionChanging Attached DependencyProperty

        /// <summary>
        /// Registered with an explicit default of false. Like the other flags here, nothing in this
        /// class reads it; it is only stored for code that reads and writes the flag on the grid.
        /// </summary>
        public static readonly DependencyProperty IsCellSelectionChangingProperty = DependencyProperty.RegisterAttached("IsCellSelectionChanging", typeof(bool), typeof(DataGridAttachedProperties), new PropertyMetadata(false));

        public static void SetIsCellSelectionChanging(DataGrid element, bool value)
        {
            element.SetValue(IsCellSelectionChangingProperty, value);
        }

        public static bool GetIsCellSelectionChanging(DataGrid element)
        {
            return (bool)element.GetValue(IsCellSelectionChangingProperty);
        }

        #endregion

		#region IsEditingObject Attached DependencyProperty

        /// <summary>
        /// Registered with no metadata. Because bool is a value type, the default is still false,
        /// the same as the flags that state it explicitly.
        /// </summary>
        public static readonly DependencyProperty IsEditingObjectProperty = DependencyProperty.RegisterAttached("IsEditingObject", typeof(bool), typeof(DataGridAttachedProperties));

        public static void SetIsEditingObject(DataGrid dataGrid, bool value)
		{
			dataGrid.SetValue(IsEditingObjectProperty, value);
		}

        public static bool GetIsEditingObject(DataGrid dataGrid)
		{
			return (bool)dataGrid.GetValue(IsEditingObjectProperty);
		}

        #endregion	

		#region IsImpliedEdit Attached DependencyProperty

        public static readonly DependencyProperty IsImpliedEditProperty = DependencyProperty.RegisterAttached("IsImpliedEdit", typeof(bool), typeof(DataGridAttachedProperties), new PropertyMetadata(false));

        public static void SetIsImpliedEdit(DataGrid element, bool value)
        {
            element.SetValue(IsImpliedEditProperty, value);
        }

        public static bool GetIsImpliedEdit(DataGrid element)
        {
            return (bool)element.GetValue(IsImpliedEditProperty);
        }

        #endregion	

		#region IsNested Attached DependencyProperty

        public static readonly DependencyProperty IsNestedProperty = DependencyProperty.RegisterAttached("IsNested", typeof(bool), typeof(DataGridAttachedProperties), new PropertyMetadata(false));

        public static void SetIsNested(DataGrid element, bool value)
        {
            element.SetValue(IsNestedProperty, value);
        }

        public static bool GetIsNested(DataGrid element)
        {
            return (bool)element.GetValue(IsNestedProperty);
        }

        #endregion

		#region CanInitiateDrag Attached DependencyProperty

        public static readonly DependencyProperty CanInitiateDragProperty = DependencyProperty.RegisterAttached("CanInitiateDrag", typeof(bool), typeof(DataGridAttachedProperties), new PropertyMetadata(false));

        public static void SetCanInitiateDrag(DataGrid element, bool value)
        {
            element.SetValue(CanInitiateDragProperty, value);
        }

        public static bool GetCanInitiateDrag(DataGrid element)
        {
            return (bool)element.GetValue(CanInitiateDragProperty);
        }

        #endregion

		#region DisplayRowNumbers Attached DependencyProperty

        public static readonly DependencyProperty DisplayRowNumbersProperty = DependencyProperty.RegisterAttached("DisplayRowNumbers", typeof(bool), typeof(DataGridAttachedProperties), new PropertyMetadata(false));

        public static void SetDisplayRowNumbers(DataGrid element, bool value)
        {
            element.SetValue(DisplayRowNumbersProperty, value);
        }

        public static bool GetDisplayRowNumbers(DataGrid element)
        {
            return (bool)element.GetValue(DisplayRowNumbersProperty);
        }

        #endregion

		#region DefaultContextMenu Attached DependencyProperty

        public static readonly DependencyProperty DefaultContextMenuProperty = DependencyProperty.RegisterAttached("DefaultContextMenu", typeof(ContextMenu), typeof(DataGridAttachedProperties));

        public static void SetDefaultContextMenu(DataGrid element, ContextMenu value)
        {
            element.SetValue(DefaultContextMenuProperty, value);
        }

        public static ContextMenu GetDefaultContextMenu(DataGrid element)
        {
            return (ContextMenu)element.GetValue(DefaultContextMenuProperty);
        }

        #endregion

		#region RowDetailsHasContent Attached DependencyProperty

        /// <summary>
        /// Unlike the other properties in this class, this one is set on a DataGridRow rather than
        /// a DataGrid, and its default is true. A row reports true until something explicitly sets
        /// false on it.
        /// </summary>
        public static readonly DependencyProperty RowDetailsHasContentProperty = DependencyProperty.RegisterAttached("RowDetailsHasContent", typeof(bool), typeof(DataGridAttachedProperties), new PropertyMetadata(true));

        public static void SetRowDetailsHasContent(DataGridRow element, bool value)
        {
            element.SetValue(RowDetailsHasContentProperty, value);
        }

        public static bool GetRowDetailsHasContent(DataGridRow element)
        {
            return (bool)element.GetValue(RowDetailsHasContentProperty);
        }

        #endregion		

		#region IsRestoringSelectedItem Attached DependencyProperty

        public static readonly DependencyProperty IsRestoringSelectedItemProperty = DependencyProperty.RegisterAttached("IsRestoringSelectedItem", typeof(bool), typeof(DataGridAttachedProperties), new PropertyMetadata(false));

        public static void SetIsRestoringSelectedItem(DataGrid element, bool value)
        {
            element.SetValue(IsRestoringSelectedItemProperty, value);
        }

        public static bool GetIsRestoringSelectedItem(DataGrid element)
        {
            return (bool)element.GetValue(IsRestoringSelectedItemProperty);
        }

        #endregion

		#region CachedSelectedItem Attached DependencyProperty

        /// <summary>
        /// Typed as object, so any item or null can be stored. The default is null.
        /// </summary>
        public static readonly DependencyProperty CachedSelectedItemProperty = DependencyProperty.RegisterAttached("CachedSelectedItem", typeof(object), typeof(DataGridAttachedProperties));

        public static void SetCachedSelectedItem(DataGrid element, object value)
        {
            element.SetValue(CachedSelectedItemProperty, value);
        }

        public static object GetCachedSelectedItem(DataGrid element)
        {
            return element.GetValue(CachedSelectedItemProperty);
        }

        #endregion
		
		#region SelectedCell Attached DependencyProperty

        /// <summary>
        /// DataGridCellInfo is a struct, so until it is set the getter returns the struct's default
        /// value rather than null.
        /// </summary>
        public static readonly DependencyProperty SelectedCellProperty = DependencyProperty.RegisterAttached("SelectedCell", typeof(DataGridCellInfo), typeof(DataGridAttachedProperties));

        public static void SetSelectedCell(DataGrid element, DataGridCellInfo value)
        {
            element.SetValue(SelectedCellProperty, value);
        }

        public static DataGridCellInfo GetSelectedCell(DataGrid element)
        {
            return (DataGridCellInfo)element.GetValue(SelectedCellProperty);
        }

        #endregion            
    
        /// <summary>
        /// Returns null when the row is out of range or has not been generated, when no cells
        /// presenter is found in the row's visual tree, or when the column index is outside
        /// 0..Columns.Count-1. For example, with 5 columns, column 5 or -1 returns null without
        /// scrolling. Otherwise the cell may still be null after the single scroll-and-retry.
        /// </summary>
        public static DataGridCell GetCell(DataGrid dataGrid, int row, int column)
        {           
            DataGridRow rowContainer = GetRow(dataGrid, row);

            if (rowContainer != null)
            {
                // The cells sit inside the row's DataGridCellsPresenter, which has its own
                // container generator indexed by column.
                System.Windows.Controls.Primitives.DataGridCellsPresenter presenter = WpfHelper.GetVisualChild<System.Windows.Controls.Primitives.DataGridCellsPresenter>(rowContainer);

                if (presenter != null)
                {
                    // try to get the cell but it may possibly be virtualized
                    if (0 <= column && column < dataGrid.Columns.Count)
                    {
                        // ContainerFromIndex returns null for a cell that has not been generated;
                        // the as-cast also yields null if the container is not a DataGridCell.
                        DataGridCell cell = presenter.ItemContainerGenerator.ContainerFromIndex(column) as DataGridCell;

                        if (cell == null)
                        {
                            // now try to bring into view and retrieve the cell                            
                            dataGrid.ScrollIntoView(rowContainer, dataGrid.Columns[column]);

                            cell = presenter.ItemContainerGenerator.ContainerFromIndex(column) as DataGridCell;
                        }

                        return cell;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns null for an index outside 0..Items.Count-1. It also returns null for a row whose
        /// container has not been generated, because this helper never scrolls. For example, with
        /// 10 items, index 10 or -1 returns null at once.
        /// </summary>
        public static DataGridRow GetRow(DataGrid dataGrid, int index)
        {
            DataGridRow row = null;

            if (0 <= index && index < dataGrid.Items.Count)
            {
                row = dataGrid.ItemContainerGenerator.ContainerFromIndex(index) as DataGridRow;
            }

            return row;
        }

		#region Attached BoolTag Property

        /// <summary>
        /// Registered with no metadata, so the default is false.
        /// </summary>
        public static readonly DependencyProperty BoolTagProperty = DependencyProperty.RegisterAttached("BoolTag", typeof(bool), typeof(DataGridAttachedProperties));

        public static void SetBoolTag(DataGrid dataGrid, bool boolTag)
        {
            dataGrid.SetValue(BoolTagProperty, boolTag);
        }

        public static bool GetBoolTag(DataGrid dataGrid)
        {
            return (bool)dataGrid.GetValue(BoolTagProperty);
        }

        #endregion

		#region Attached SelectedItemsChangeBeacon Property

        /// <summary>
        /// The default is int.MinValue. WPF raises a change notification only when the new value
        /// differs from the old one, so a caller must write a value different from the current one
        /// for listeners to see a change.
        /// </summary>
        public static readonly DependencyProperty SelectedItemsChangeBeaconProperty = DependencyProperty.RegisterAttached("SelectedItemsChangeBeacon", typeof(int), typeof(DataGridAttachedProperties), new PropertyMetadata(int.MinValue));

        public static void SetSelectedItemsChangeBeacon(DataGrid element, int value)
        {
            element.SetValue(SelectedItemsChangeBeaconProperty, value);
        }

        public static int GetSelectedItemsChangeBeacon(DataGrid element)
        {
            return (int)element.GetValue(SelectedItemsChangeBeaconProperty);
        }

        #endregion
	}
}
