using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Ixvatro.Windows.Controls.DragAndDrop
{
    /// <summary>
    /// Shows a faded copy of the dragged element at the mouse while a drag runs.
    /// </summary>
    public class DragVisual
    {
        private Popup _popup;

        /// <summary>
        /// Opens the copy of <paramref name="draggedElement"/> at the mouse position.
        /// </summary>
        public void Initialize(UIElement draggedElement)
        {
            var size = draggedElement.RenderSize;
            var copy = new Rectangle
            {
                Width = size.Width,
                Height = size.Height,
                Fill = new VisualBrush(draggedElement),
                Opacity = 0.6,
                IsHitTestVisible = false
            };

            _popup = new Popup
            {
                Child = copy,
                AllowsTransparency = true,
                IsHitTestVisible = false,
                Placement = PlacementMode.Mouse,
                PlacementTarget = draggedElement,
                IsOpen = true
            };
        }

        /// <summary>
        /// Closes the copy.
        /// </summary>
        public void Cleanup()
        {
            if (_popup != null)
            {
                _popup.IsOpen = false;
                _popup = null;
            }
        }
    }
}
