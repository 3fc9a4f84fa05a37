/*
 * Lets a view model expose its BimlFile through one read-only property.
 */
using System.Web;
using Ixvatro.Flow.FlowFramework.Files;

namespace Ixvatro.Windows.Controls.AstFramework.ViewModels
{
    public interface IBimlFileViewModel
    {
        BimlFile BimlFile { get; }
    }
}
