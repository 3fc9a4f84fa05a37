/*
 * Contract for passing left mouse button down and up events on to another handler. It also passes
 * thumb drag deltas along with minimum width and height limits.
 */
using System.Web;
using System.Windows.Input;

namespace Ixvatro.Windows.Controls.Dialogs.WinFormsInterop
{
    public interface IInteropMouseDelegator
    {
        void MouseLeftButtonDown(object sender, MouseButtonEventArgs e);
        void MouseLeftButtonUp(object sender, MouseButtonEventArgs e);
        void ThumbDragDelta(double horizontalChange, double verticalChange, double minWidth, double minHeight);
    }
}
