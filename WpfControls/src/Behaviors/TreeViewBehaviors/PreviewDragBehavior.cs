/*
 * Detects a drag gesture that starts on a TreeView. A left press that is not over a scrollbar
 * raises a static flag on WindowAttachedProperties. It also stores on the tree the start point,
 * the pressed element and the object to drag. Each mouse move then sets the tree's IsUserDragging
 * from the distance covered since that point, and any button release lowers the flag.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Ixvatro.Windows.Controls.AttachedProperties;

namespace Ixvatro.Windows.Controls.Behaviors.TreeViewBehaviors
{
    public static class PreviewDragBehavior
    {
        public static readonly DependencyProperty IsEnabledProperty =
            DependencyProperty.RegisterAttached("IsEnabled", typeof(bool),
                typeof(PreviewDragBehavior),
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
            if (!(obj is TreeView sender))
            {
                return;
            }

            if (!(e.NewValue is bool))
            {
                return;
            }

            if ((bool)e.NewValue)
            {
                sender.PreviewMouseLeftButtonDown += OnPreviewMouseLeftButtonDown;
                sender.PreviewMouseMove += OnPreviewMouseMove;
                sender.PreviewMouseUp += OnPreviewMouseUp;
            }
            else
            {
                sender.PreviewMouseLeftButtonDown -= OnPreviewMouseLeftButtonDown;
                sender.PreviewMouseMove -= OnPreviewMouseMove;
                sender.PreviewMouseUp -= OnPreviewMouseUp;
            }
        }

        private static void OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (sender is TreeView treeView && !WpfHelper.IsMouseOverVisual<ScrollBar>(treeView))
            {
                WindowAttachedProperties.IsMouseLeftButtonDownForDrag = true;

                // The position is taken with a null reference element, and the move handler
                // measures the same way, so both points share one coordinate space.
                UiElementAttachedProperties.SetDragStartPoint(
                    treeView, e.GetPosition(null));

                if (e.OriginalSource is FrameworkElement source)
                {
                    UiElementAttachedProperties.SetDraggedUIElement(treeView, source);
                    // With MultiselectBehavior on, the dragged object is the tree's SelectedItems
                    // list object rather than the pressed element's DataContext.
                    if (MultiselectBehavior.GetIsEnabled(treeView))
                    {
                        UiElementAttachedProperties.SetDraggedObject(
                            treeView, TreeViewAttachedProperties.GetSelectedItems(treeView));
                    }
                    else
                    {
                        UiElementAttachedProperties.SetDraggedObject(
                            treeView, source.DataContext);
                    }
                }
                
            }
        }

        private static void OnPreviewMouseMove(object sender, MouseEventArgs e)
        {
            bool isDragging = false;
            if (sender is TreeView treeView)
            {
                if (WindowAttachedProperties.IsMouseLeftButtonDownForDrag && e.LeftButton == MouseButtonState.Pressed)
                {
                    Point mousePosition = e.GetPosition(null);
                    Point lastPosition = UiElementAttachedProperties.GetDragStartPoint(treeView);

                    // The thresholds are eight times the system horizontal minimum and twice the
                    // vertical one. With both minimums at 4 pixels, a move must exceed 32 pixels
                    // sideways or 8 pixels up or down. An open context menu blocks the drag.
                    if (Math.Abs(mousePosition.X - lastPosition.X) >
                        (8 * SystemParameters.MinimumHorizontalDragDistance) ||
                        Math.Abs(mousePosition.Y - lastPosition.Y) >
                        (2 * SystemParameters.MinimumVerticalDragDistance))
                    {
                        if (!ContextMenuAttachedProperties.IsContextMenuVisible)
                        {
                            isDragging = true;
                        }
                    }
                }
                
            }
            // Written on every move, so a move that fails the test, or one made with the button
            // up, sets IsUserDragging back to false.
            UiElementAttachedProperties.SetIsUserDragging(
                sender as TreeView, isDragging);
        }

        private static void OnPreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            // PreviewMouseUp fires for any button, so releasing any of them lowers the flag; it is
            // a single static value rather than one per tree.
            WindowAttachedProperties.IsMouseLeftButtonDownForDrag = false;
        }
    }
}
