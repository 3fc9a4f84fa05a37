/*
 * Attached behavior that scrolls the diagram while something is dragged over a ListBox. Each
 * DragOver event climbs to the outermost ListBox, then to its DataflowSurface, and then to that
 * surface's root ScrollViewer. The pointer position relative to that viewer is tested against the
 * edge bands set by the surface's LayoutConstants. If the pointer is in a band, the offset moves
 * by UnitsToScroll in that direction, clamped to the scrollable range. The vertical and horizontal
 * axes are handled independently, so a corner scrolls both ways at once.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using DataflowDiagramSurface;
using Ixvatro.Windows.Controls;

namespace DataflowDiagramSurface.Behaviors
{
    public static class DragOverBehavior
    {
        #region IsEnabled Attached Property

        public static bool GetIsEnabled(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsEnabledProperty);
        }

        public static void SetIsEnabled(DependencyObject obj, bool value)
        {
            obj.SetValue(IsEnabledProperty, value);
        }

        #endregion

        public static readonly DependencyProperty IsEnabledProperty =
            DependencyProperty.RegisterAttached("IsEnabled", typeof(bool), typeof(DragOverBehavior), new UIPropertyMetadata(false, OnIsEnabledChanged));

        private static void OnIsEnabledChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var listBox = obj as ListBox;
            if (listBox == null) 
                return;

            if (!(e.NewValue is bool)) 
                return;

            if ((bool) e.NewValue)
            {
                listBox.DragOver += OnDragOver;
            }
            else
            {
                listBox.DragOver -= OnDragOver;
            }
        }

        private static void OnDragOver(object sender, DragEventArgs e)
        {
            var listBox = sender as ListBox;
            if (listBox == null) 
                return;

            // Each DragOver event moves the view by at most one step per axis, so a pointer held
            // still near an edge keeps scrolling only because DragOver keeps firing.
            Scroll(listBox);
        }

        public static void Scroll(ListBox listBox)
        {
            var scrollViewer = GetRootSurfaceScrollViewer(listBox);
            if (scrollViewer == null)
            {
                return;
            }

            // If no mouse position is available, (0,0) is used instead. That point lies in the top
            // and left bands whenever ScrollTriggerDistance is positive, so this case scrolls up
            // and left.
            var mousePosition = scrollViewer.GetMousePosition() ?? new Point();
            var surface = listBox.GetVisualTreeAncestor<DataflowSurface>();
            // The trigger distance and step size come from the current template selector, so
            // compact and normal modes can scroll differently.
            ScrollVertically(scrollViewer, mousePosition.Y, surface.GraphTemplateSelector.LayoutConstants);
            ScrollHorizontally(scrollViewer, mousePosition.X, surface.GraphTemplateSelector.LayoutConstants);
        }

        /// <summary>
        /// For example, with ScrollTriggerDistance 20, UnitsToScroll 10, ViewportHeight 500,
        /// VerticalOffset 100 and ScrollableHeight 400: Y=15 scrolls to 90, and Y=490 scrolls to
        /// 110 because 480 &lt; 490 &lt; 500. Y=300 does nothing, and Y=500 or more does nothing
        /// because both comparisons are strict.
        /// </summary>
        public static void ScrollVertically(ScrollViewer scrollViewer, double verticalPosition, LayoutConstants layoutConstants)
        {
            if (verticalPosition < layoutConstants.ScrollTriggerDistance)
            {
                double newVerticalOffset = scrollViewer.VerticalOffset - layoutConstants.UnitsToScroll;
                double boundedVerticalOffset = BoundScrollOffset(scrollViewer.ScrollableHeight, newVerticalOffset);
                scrollViewer.ScrollToVerticalOffset(boundedVerticalOffset);
            }
            else if (scrollViewer.ViewportHeight - layoutConstants.ScrollTriggerDistance < verticalPosition
                && verticalPosition < scrollViewer.ViewportHeight)
            {
                double newVerticalOffset = scrollViewer.VerticalOffset + layoutConstants.UnitsToScroll;
                double boundedVerticalOffset = BoundScrollOffset(scrollViewer.ScrollableHeight, newVerticalOffset);
                scrollViewer.ScrollToVerticalOffset(boundedVerticalOffset);
            }
        }

        /// <summary>
        /// Mirrors ScrollVertically using X, ViewportWidth, HorizontalOffset and ScrollableWidth. A
        /// pointer within the trigger distance of the left edge moves one step left, and one just
        /// inside the right edge moves one step right.
        /// </summary>
        public static void ScrollHorizontally(ScrollViewer scrollViewer, double horizontalPosition, LayoutConstants layoutConstants)
        {
            if (horizontalPosition < layoutConstants.ScrollTriggerDistance)
            {
                double newHorizontalOffset = scrollViewer.HorizontalOffset - layoutConstants.UnitsToScroll;
                double boundedHorizontalOffset = BoundScrollOffset(scrollViewer.ScrollableWidth, newHorizontalOffset);
                scrollViewer.ScrollToHorizontalOffset(boundedHorizontalOffset);
            }
            else if (scrollViewer.ViewportWidth - layoutConstants.ScrollTriggerDistance < horizontalPosition
                && horizontalPosition < scrollViewer.ViewportWidth)
            {
                double newHorizontalOffset = scrollViewer.HorizontalOffset + layoutConstants.UnitsToScroll;
                double boundedHorizontalOffset = BoundScrollOffset(scrollViewer.ScrollableWidth, newHorizontalOffset);
                scrollViewer.ScrollToHorizontalOffset(boundedHorizontalOffset);
            }
        }

        /// <summary>
        /// Returns null if the listbox is not a descendent of the root surface.
        /// </summary>
        public static ScrollViewer GetRootSurfaceScrollViewer(ListBox listBox)
        {
            // Need to find the outermost ListBox in case group had been used.
            ListBox outerMostListBox = GetOutermostListBox(listBox);
            if (outerMostListBox == null)
            {
                return null;
            }

            // The surface is searched for from the outermost ListBox, so a list box nested inside
            // a group node still resolves to the surface that owns the scrolling.
            var surface = outerMostListBox.GetVisualTreeAncestor<DataflowSurface>();  
            if (surface == null)
            {
                return null;
            }

            var scrollViewer = DataflowSurface.GetRootScrollViewer(surface);
            if (scrollViewer == null)
            {
                return null;
            }
            return scrollViewer;
        }

        /// <summary>
        /// Repeatedly climbs to the next ListBox ancestor until there are none left. It returns the
        /// input itself when the input has no ListBox ancestor.
        /// </summary>
        private static ListBox GetOutermostListBox(ListBox listBox)
        {
            ListBox outermostListBox = listBox;
            bool isAncestorListBoxFound;
            do
            {
                ListBox ancestorLiseBox = outermostListBox.GetVisualTreeAncestor<ListBox>();
                isAncestorListBoxFound = (ancestorLiseBox != null);
                if (isAncestorListBoxFound)
                {
                    outermostListBox = ancestorLiseBox;
                }
            } while (isAncestorListBoxFound);

            return outermostListBox;
        }

        /// <summary>
        /// Clamps the offset to the range from 0 to scrollableDistance. For example, with a
        /// scrollable distance of 400, an offset of -5 becomes 0 and an offset of 420 becomes 400.
        /// </summary>
        private static double BoundScrollOffset(double scrollableDistance, double scrollOffset)
        {
            return Math.Min(Math.Max(scrollOffset, 0.0), scrollableDistance);
        }
    }
}
