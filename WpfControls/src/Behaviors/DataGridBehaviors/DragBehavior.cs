/*
 * A drag of a DataGrid's selected items starts once the mouse, with the left button pressed, moves
 * past the system drag threshold. Mouse down records the start point on the grid and sets the
 * shared WindowAttachedProperties.IsMouseLeftButtonDownForDrag flag. Mouse move then checks that
 * flag, the button state, the grid's CanInitiateDrag value and the distance moved, and any
 * mouse-up clears the flag. This code only ever sets CanInitiateDrag to false, so a drag also
 * depends on that value being true.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Ixvatro.Windows.Controls.AttachedProperties;
using Ixvatro.Windows.Controls.ViewModel;

namespace Ixvatro.Windows.Controls.Behaviors.DataGridBehaviors
{
    public static class DragBehavior
    {
        #region Dependency Properties

        public static readonly DependencyProperty IsEnabledProperty =
            DependencyProperty.RegisterAttached("IsEnabled", typeof(bool), typeof(DragBehavior),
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
                dataGrid.PreviewMouseLeftButtonDown += OnPreviewMouseLeftButtonDown;
                dataGrid.PreviewMouseMove += OnPreviewMouseMove;
                dataGrid.PreviewMouseUp += OnPreviewMouseUp; 
            }
            else
            {
                dataGrid.PreviewMouseLeftButtonDown -= OnPreviewMouseLeftButtonDown;
                dataGrid.PreviewMouseMove -= OnPreviewMouseMove;
                dataGrid.PreviewMouseUp -= OnPreviewMouseUp; 
            }
        }

        private static void OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DataGrid dataGrid = sender as DataGrid;

            if (dataGrid == null)
                return;

            // This is a single static flag rather than one per grid, and OnPreviewMouseUp clears
            // it on any button release.
            WindowAttachedProperties.IsMouseLeftButtonDownForDrag = true;
            // The null argument gives a position relative to the root, which matches the
            // coordinates read in OnPreviewMouseMove.
            UiElementAttachedProperties.SetDragStartPoint(dataGrid, e.GetPosition(null));
        }

        private static void OnPreviewMouseMove(object sender, MouseEventArgs e)
        {
            bool isDragging = false;

            DataGrid dataGrid = sender as DataGrid;

            if (dataGrid != null && 
                WindowAttachedProperties.IsMouseLeftButtonDownForDrag &&
                e.LeftButton == MouseButtonState.Pressed &&
                DataGridAttachedProperties.GetCanInitiateDrag(dataGrid))
            {
                Point position = e.GetPosition(null);
                Point startPoint = UiElementAttachedProperties.GetDragStartPoint(dataGrid);

                // Crossing either axis's minimum is enough. For example, with a 4-pixel minimum,
                // moving from (10,10) to (15,11) starts a drag because 5 > 4.
                if (Math.Abs(position.X - startPoint.X) > SystemParameters.MinimumHorizontalDragDistance ||
                    Math.Abs(position.Y - startPoint.Y) > SystemParameters.MinimumVerticalDragDistance)
                {
                    //check to make sure not opening a context menu
                    if (!ContextMenuAttachedProperties.IsContextMenuVisible)
                    {
                        isDragging = true;

                        //this will also fire a other stuff, exit edit mode
                        dataGrid.CancelEdit();

                        //check to see if you are over an item
                        ViewModelDragAndDropHelper.StartDrag(e, dataGrid, dataGrid.SelectedItems);

                        //once this is fired, clear out the drag event/point.
                        DataGridAttachedProperties.SetCanInitiateDrag(dataGrid, false);
                    }
                }
            }

            // This is true only on the move that starts the drag; every other move sets
            // IsUserDragging back to false.
            UiElementAttachedProperties.SetIsUserDragging(dataGrid, isDragging);
        }

        private static void OnPreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            // This fires for any button, so a right or middle release also clears the pending
            // drag.
            WindowAttachedProperties.IsMouseLeftButtonDownForDrag = false;
        }

        #endregion Private Methods
    }
}
