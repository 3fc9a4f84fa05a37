/*
 * Base for the diagram's item view models, such as edges and anchors. It passes the tree parent to
 * ViewModelBase and requires each subclass to expose its underlying IFrameworkItem.
 */
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Windows.Controls.ViewModel;

namespace DataflowDiagramSurface.ViewModels
{
    public abstract class GraphItemViewModel : ViewModelBase
    {
        protected GraphItemViewModel(ViewModelBase treeParent) : base(treeParent)
        {
        }

        public abstract IFrameworkItem FrameworkItem { get; }
    }
}
