using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Ixvatro.Windows.Controls.ViewModel;

namespace Ixvatro.Windows.Controls.Behaviors.DataGridBehaviors
{
    /// <summary>
    /// Passes drag-over and drop on a cell or group header to the view model under the pointer,
    /// which decides the effect.
    /// </summary>
    public static class DropBehavior
    {
        #region Dependency Properties

        public static readonly DependencyProperty IsEnabledProperty =
            DependencyProperty.RegisterAttached("IsEnabled", typeof(bool), typeof(DropBehavior),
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

            if ((bool) e.NewValue)
            {
                // Without AllowDrop the grid raises no DragOver or Drop. Disabling the behaviour
                // clears it even if it was set elsewhere.
                dataGrid.AllowDrop = true;
                dataGrid.DragOver += DragOver;
                dataGrid.Drop += Drop;
            }
            else
            {
                dataGrid.AllowDrop = false;
                dataGrid.DragOver -= DragOver;
                dataGrid.Drop -= Drop;
            }
        }

        private static void DragOver(object sender, DragEventArgs e)
        {
            // Reset first so that a position over no cell or view model shows that nothing can be
            // dropped.
            e.Effects = DragDropEffects.None;
            // DragOver only asks for the effect; Drop calls the same path with performDrop true.
            DragDropHandler(false, e);
        }

        private static void Drop(object sender, DragEventArgs e)
        {
            DragDropHandler(true, e);
        }

        private static void DragDropHandler(bool performDrop, DragEventArgs e)
        {                       
            // Only events whose Source is a DataGrid are handled; others leave the effect as it
            // is.
            if(e.Source is DataGrid)
            {
                //it's a DataGrid, so it must be a DataGridCell...
                DataGridCell dataGridCell = WpfHelper.GetVisualTreeAncestor<DataGridCell>(e.OriginalSource as UIElement);

                if (dataGridCell != null)
                {
                    //cast the cell's data context to a ViewModelBase since that is what we want to send to the parent.
                    ViewModelBase data = dataGridCell.DataContext as ViewModelBase;

                    if (data != null)
                    {
                        //since we are in a cell, send the view model only...
                        e.Effects = data.DropDataObject(e.Data, null, performDrop);
                        return; //return here--- prevent it from checking for a groupItem...
                    }

                }

                //didn't find a dataGridCell, so this must be a group
                GroupItem groupItem = WpfHelper.GetVisualTreeAncestor<GroupItem>(e.OriginalSource as UIElement);

                if (groupItem != null)
                {
                    //cast the group's name to a ViewModelBase since that is what we want to send to the parent.
                    ViewModelBase data = ((CollectionViewGroup)groupItem.DataContext).Name as ViewModelBase;

                    if (data != null)
                    {
                        e.Effects = data.DropDataObject(e.Data, null, performDrop);
                    }
                                        
                }
            }
        }

        #endregion Private Methods
    }
}
