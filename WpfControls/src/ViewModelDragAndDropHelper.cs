using System.Windows;
using System.Windows.Input;
using Ixvatro.Windows.Controls.DragAndDrop;

namespace Ixvatro.Windows.Controls
{
    /// <summary>
    /// Starts drags of view models. The data travels in a DraggedDataWrapper, which ViewModelBase.GetDraggedObject
    /// unwraps on the drop side.
    /// </summary>
    public static class ViewModelDragAndDropHelper
    {
        public static DragDropEffects StartDrag(MouseEventArgs e, DependencyObject source, object data)
        {
            return DragAndDrop.DragAndDrop.StartDrag(e, source, new DraggedDataWrapper(data));
        }
    }
}
