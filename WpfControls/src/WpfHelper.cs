using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;

namespace Ixvatro.Windows.Controls
{
    /// <summary>
    /// Helpers for walking the visual tree, hit testing and owning windows.
    /// </summary>
    public static class WpfHelper
    {
        /// <summary>
        /// Distance from the edge of a scroll viewer, in pixels, within which a drag scrolls it.
        /// </summary>
        private const double DragScrollMargin = 20.0;

        /// <summary>
        /// Returns the element itself or its nearest visual (or logical, for content elements) ancestor of type
        /// <typeparamref name="T"/>, or null.
        /// </summary>
        public static T GetVisualTreeAncestor<T>(this DependencyObject element) where T : DependencyObject
        {
            while (element != null && !(element is T))
            {
                element = element is Visual || element is System.Windows.Media.Media3D.Visual3D
                    ? VisualTreeHelper.GetParent(element)
                    : LogicalTreeHelper.GetParent(element);
            }

            return element as T;
        }

        /// <summary>
        /// Returns the first visual descendant of type <typeparamref name="T"/>, searched depth first, or null.
        /// </summary>
        public static T GetVisualChild<T>(this DependencyObject element) where T : DependencyObject
        {
            if (element == null)
            {
                return null;
            }

            int count = VisualTreeHelper.GetChildrenCount(element);
            for (int i = 0; i < count; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(element, i);
                T result = child as T ?? GetVisualChild<T>(child);
                if (result != null)
                {
                    return result;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns whether the visual under the mouse inside <paramref name="element"/> is, or lies within, a
        /// <typeparamref name="T"/>.
        /// </summary>
        public static bool IsMouseOverVisual<T>(this Visual element) where T : DependencyObject
        {
            var inputElement = element as IInputElement;
            if (inputElement == null)
            {
                return false;
            }

            HitTestResult hit = VisualTreeHelper.HitTest(element, Mouse.GetPosition(inputElement));
            return hit != null && GetVisualTreeAncestor<T>(hit.VisualHit) != null;
        }

        /// <summary>
        /// Returns whether the nearest <typeparamref name="T"/> above the visual under the mouse is
        /// <paramref name="element"/> itself, i.e. no nested <typeparamref name="T"/> is hit first.
        /// </summary>
        public static bool IsFirstHitVisual<T>(this T element) where T : UIElement
        {
            HitTestResult hit = VisualTreeHelper.HitTest(element, Mouse.GetPosition(element));
            return hit != null && GetVisualTreeAncestor<T>(hit.VisualHit) == element;
        }

        /// <summary>
        /// Scrolls the scroll viewer inside <paramref name="element"/> when a drag comes near one of its edges.
        /// </summary>
        public static void ScrollOnDragOver(DependencyObject element, Point position)
        {
            ScrollViewer scrollViewer = element as ScrollViewer ?? GetVisualChild<ScrollViewer>(element);
            if (scrollViewer == null)
            {
                return;
            }

            if (position.Y < DragScrollMargin)
            {
                scrollViewer.LineUp();
            }
            else if (position.Y > scrollViewer.ActualHeight - DragScrollMargin)
            {
                scrollViewer.LineDown();
            }

            if (position.X < DragScrollMargin)
            {
                scrollViewer.LineLeft();
            }
            else if (position.X > scrollViewer.ActualWidth - DragScrollMargin)
            {
                scrollViewer.LineRight();
            }
        }

        /// <summary>
        /// Makes the main window (or else the active window) the owner of <paramref name="window"/>, when there is one
        /// other than the window itself.
        /// </summary>
        public static void SafeSetWindowOwner(Window window)
        {
            Window owner = null;
            if (Application.Current != null)
            {
                foreach (Window candidate in Application.Current.Windows)
                {
                    if (candidate.IsActive && candidate != window)
                    {
                        owner = candidate;
                        break;
                    }
                }

                if (owner == null && Application.Current.MainWindow != window)
                {
                    owner = Application.Current.MainWindow;
                }
            }

            SafeSetWindowOwner(window, owner);
        }

        /// <summary>
        /// Makes <paramref name="ownerWindow"/> the owner of <paramref name="window"/> when it is shown and is not the
        /// window itself.
        /// </summary>
        public static void SafeSetWindowOwner(Window window, Window ownerWindow)
        {
            if (window != null && ownerWindow != null && ownerWindow != window && ownerWindow.IsLoaded)
            {
                window.Owner = ownerWindow;
            }
        }
    }
}
