/*
 * Attached behavior for ListBoxItems that clears leftover drag state when the mouse leaves an item
 * or its left button is released. Both cases reset any cursor override. On button-up it also
 * releases mouse capture held by the item and clears the enclosing DataflowSurface's DragPoint,
 * DragLeft and DragTop. Enabling adds both handlers and disabling removes them.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Ixvatro.Windows.Controls;

namespace DataflowDiagramSurface.Behaviors
{
    public static class CleanupDragOnLeftButtonUpBehavior
    {
        #region IsEnabled Attached Property

        public static bool GetIsEnabled(DependencyObject obj)
        {
            return (bool) obj.GetValue(IsEnabledProperty);
        }

        public static void SetIsEnabled(DependencyObject obj, bool value)
        {
            obj.SetValue(IsEnabledProperty, value);
        }

        #endregion

        public static readonly DependencyProperty IsEnabledProperty =
            DependencyProperty.RegisterAttached("IsEnabled", typeof(bool), typeof(CleanupDragOnLeftButtonUpBehavior), new UIPropertyMetadata(false, OnIsEnabledChanged));

        private static void OnIsEnabledChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var barButton = obj as ListBoxItem;
            if (barButton == null) 
                return;

            if (!(e.NewValue is bool)) 
                return;

            if ((bool)e.NewValue)
            {
                barButton.MouseLeave += OnMouseLeave;
                barButton.MouseLeftButtonUp += OnMouseLeftButtonUp;
            }
            else
            {
                barButton.MouseLeave -= OnMouseLeave;
                barButton.MouseLeftButtonUp -= OnMouseLeftButtonUp;
            }
        }

        /// <summary>
        /// Leaving the item only resets the cursor. Capture and the surface's drag fields stay as
        /// they are until the button is released.
        /// </summary>
        private static void OnMouseLeave(object sender, MouseEventArgs e)
        {
            Mouse.OverrideCursor = null;
        }

        private static void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Mouse.OverrideCursor = null;

            var barButton = sender as ListBoxItem;
            if (barButton != null)
            {
                if (barButton.IsMouseCaptured)
                {
                    // Capture is released before the drag fields are cleared, so later mouse input
                    // no longer goes only to this item.
                    barButton.ReleaseMouseCapture();
                }

                var surface = barButton.GetVisualTreeAncestor<DataflowSurface>();
                // The reset runs only while a drag point is recorded. The event is marked handled
                // only then, so a plain click-release with no drag in progress keeps routing to
                // other handlers.
                if (surface != null && surface.DragPoint != null)
                {
                    surface.DragPoint = null;
                    surface.DragLeft = 0;
                    surface.DragTop = 0;
                    e.Handled = true;
                }
            }
        }
    }
}
