using System.Windows;
using System.Windows.Controls;

namespace DataflowDiagramSurface.Helpers
{
    /// <summary>
    /// Attached NodePosition for the surface's list box items: setting it places the item on the
    /// hosting Canvas (Canvas.Left/Top), so a node's position can be bound in one setter.
    /// </summary>
    public static class NodePositioningHelper
    {
        public static readonly DependencyProperty NodePositionProperty = DependencyProperty.RegisterAttached("NodePosition", typeof(Point), typeof(NodePositioningHelper), new FrameworkPropertyMetadata(new Point(), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnNodePositionChanged));

        public static Point GetNodePosition(DependencyObject obj)
        {
            return (Point)obj.GetValue(NodePositionProperty);
        }

        public static void SetNodePosition(DependencyObject obj, Point value)
        {
            obj.SetValue(NodePositionProperty, value);
        }

        private static void OnNodePositionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var position = (Point)e.NewValue;
            Canvas.SetLeft((UIElement)d, position.X);
            Canvas.SetTop((UIElement)d, position.Y);
        }
    }
}
