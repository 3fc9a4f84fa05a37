/*
 * Stores one Point per ListBoxItem as an attached dependency property; the drag behavior records
 * the pointer position relative to the item's parent panel here on mouse down and after each move.
 */
#region Imports

using System.Windows;
using System.Windows.Controls;

#endregion // Imports

namespace DataflowDiagramSurface.AttachedProperties
{
    public static class ListBoxItemAttachedProperties
    {
        /// <summary>
        /// No metadata is given, so an item that was never set reads back as the default Point
        /// (0,0).
        /// </summary>
        public static readonly DependencyProperty MoveStartPointProperty = DependencyProperty.RegisterAttached("MoveStartPoint", typeof(Point), typeof(ListBoxItemAttachedProperties));

        public static void SetMoveStartPoint(ListBoxItem listBoxItem, Point point)
        {
            listBoxItem.SetValue(MoveStartPointProperty, point);
        }

        public static Point GetMoveStartPoint(ListBoxItem listBoxItem)
        {
            return (Point)listBoxItem.GetValue(MoveStartPointProperty);
        }
    }
}
