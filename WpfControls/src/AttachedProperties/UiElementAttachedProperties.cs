/*
 * Keeps drag state on a UIElement in attached dependency properties: where the drag began, whether
 * a drag is in progress, and the dragged object and element. Each static method is a plain
 * SetValue or GetValue wrapper; nothing here starts, tracks or ends a drag, so callers set and
 * clear these values in their own order.
 */
namespace Ixvatro.Windows.Controls.AttachedProperties
{
    using System.Windows;

    /// <summary>
    /// Drag state kept on the element a drag starts from.
    /// </summary>
    public static class UiElementAttachedProperties
    {
        /// <summary>
        /// Unset, the start point reads as (0,0), since WPF uses the type default when no metadata
        /// is given.
        /// </summary>
        public static readonly DependencyProperty DragStartPointProperty = DependencyProperty.RegisterAttached("DragStartPoint", typeof(Point), typeof(UiElementAttachedProperties));
        /// <summary>
        /// Unset, the dragging flag reads as false.
        /// </summary>
        public static readonly DependencyProperty IsUserDraggingProperty = DependencyProperty.RegisterAttached("IsUserDragging", typeof(bool), typeof(UiElementAttachedProperties));
        /// <summary>
        /// Unset, the dragged object reads as null; it may hold any object.
        /// </summary>
        public static readonly DependencyProperty DraggedObjectProperty = DependencyProperty.RegisterAttached("DraggedObject", typeof(object), typeof(UiElementAttachedProperties));
        /// <summary>
        /// Unset, the dragged element reads as null.
        /// </summary>
        public static readonly DependencyProperty DraggedUIElementProperty = DependencyProperty.RegisterAttached("DraggedUIElement", typeof(UIElement), typeof(UiElementAttachedProperties));

        public static void SetDragStartPoint(UIElement element, Point value)
        {
            element.SetValue(DragStartPointProperty, value);
        }

        public static Point GetDragStartPoint(UIElement element)
        {
            // The Point cast unboxes the default (0,0) when no start point was stored.
            return (Point)element.GetValue(DragStartPointProperty);
        }

        public static void SetIsUserDragging(UIElement element, bool value)
        {
            element.SetValue(IsUserDraggingProperty, value);
        }

        public static bool GetIsUserDragging(UIElement element)
        {
            return (bool)element.GetValue(IsUserDraggingProperty);
        }

        public static void SetDraggedObject(UIElement element, object value)
        {
            element.SetValue(DraggedObjectProperty, value);
        }

        public static object GetDraggedObject(UIElement element)
        {
            return element.GetValue(DraggedObjectProperty);
        }

        public static void SetDraggedUIElement(UIElement element, UIElement value)
        {
            element.SetValue(DraggedUIElementProperty, value);
        }

        public static UIElement GetDraggedUIElement(UIElement element)
        {
            return (UIElement)element.GetValue(DraggedUIElementProperty);
        }
    }
}
