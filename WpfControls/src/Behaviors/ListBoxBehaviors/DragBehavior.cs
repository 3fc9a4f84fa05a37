/*
 * Attached property that makes a ListBox a drag source for its selected item. A left-button press
 * raises a static flag and records the press position on the ListBox. Each preview mouse move
 * checks the pointer against that position and the system drag thresholds, then stores whether a
 * drag is under way. The bubbling MouseMove that follows starts the drag through the view-model
 * helper using the selected index. Any mouse-up clears the flag, so every drag needs a fresh
 * press. The flag is a static on WindowAttachedProperties, so every ListBox using this behavior
 * shares it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Ixvatro.Windows.Controls.AttachedProperties;
using Ixvatro.Windows.Controls.ViewModel;

namespace Ixvatro.Windows.Controls.Behaviors.ListBoxBehaviors
{
    public static class DragBehavior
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

            // All four handlers are attached or detached together; the drag depends on all of them
            // being in place.
            if ((bool)e.NewValue)
            {
                listBox.PreviewMouseLeftButtonDown += OnPreviewMouseLeftButtonDown;
                listBox.PreviewMouseMove += OnPreviewMouseMove;
                listBox.MouseMove += OnMouseMove;
                listBox.PreviewMouseUp += OnPreviewMouseUp;
            }
            else
            {
                listBox.PreviewMouseLeftButtonDown -= OnPreviewMouseLeftButtonDown;
                listBox.PreviewMouseMove -= OnPreviewMouseMove;
                listBox.MouseMove -= OnMouseMove;
                listBox.PreviewMouseUp -= OnPreviewMouseUp;
            }
        }

        private static void OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (sender is not ListBox listBox)
                return;

            WindowAttachedProperties.IsMouseLeftButtonDownForDrag = true;
            // The position is taken relative to the root (null argument), the same reference the
            // move handler uses, so the two points can be compared directly.
            UiElementAttachedProperties.SetDragStartPoint(listBox, e.GetPosition(null));
        }

        private static void OnPreviewMouseMove(object sender, MouseEventArgs e)
        {
            bool isDragging = false;
            ListBox listBox = sender as ListBox;

            if (listBox != null && WindowAttachedProperties.IsMouseLeftButtonDownForDrag && e.LeftButton == MouseButtonState.Pressed)
            {
                Point position = e.GetPosition(null);
                Point dragStartPoint = UiElementAttachedProperties.GetDragStartPoint(listBox);

                // Example: with a minimum horizontal distance of 4, a press at X=100 and a move to
                // X=105 gives 5 > 4 and counts as dragging. A move to X=104 does not, because the
                // test is strictly greater.
                if (Math.Abs(position.X - dragStartPoint.X) > SystemParameters.MinimumHorizontalDragDistance ||
                    Math.Abs(position.Y - dragStartPoint.Y) > SystemParameters.MinimumVerticalDragDistance)
                {
                    // No drag begins while a context menu is shown, so moving across an open menu
                    // is not taken as a drag.
                    if (!ContextMenuAttachedProperties.IsContextMenuVisible)
                    {
                        isDragging = true;
                    }
                }
            }

            // Written on every preview move, so the value drops back to false once the button is
            // released or the pointer returns inside the threshold.
            UiElementAttachedProperties.SetIsUserDragging(listBox, isDragging);
        }

        private static void OnMouseMove(object sender, MouseEventArgs e)
        {
            // The tunneling preview handler runs before this bubbling one for the same move, so it
            // sees the value just stored. With no selection the index is -1 and nothing is
            // dragged.
            if (sender is ListBox listBox && listBox.SelectedIndex > -1 && UiElementAttachedProperties.GetIsUserDragging(listBox))
            {
                ViewModelDragAndDropHelper.StartDrag(e, listBox, listBox.SelectedIndex);
            }
        }

        private static void OnPreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Listens to any mouse button going up, not only the left one, and clears the flag for
            // every ListBox.
            WindowAttachedProperties.IsMouseLeftButtonDownForDrag = false;
        }

        #endregion

        #region Public Properties

        public static readonly DependencyProperty IsEnabledProperty =
            DependencyProperty.RegisterAttached("IsEnabled", typeof(bool), typeof(DragBehavior),
                new UIPropertyMetadata(false, OnIsEnabledChanged));

        #endregion
    }
}
