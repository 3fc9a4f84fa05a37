/*
 * Delegate type for a parameterless factory that returns a WPF Visual.
 */
using System.Web;
using System.Windows.Media;

namespace Ixvatro.Windows.Controls.BackgroundVisuals
{
    public delegate Visual CreateContentFunction();
}
