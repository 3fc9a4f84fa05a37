/*
 * Chooses the WPF data template for each diagram item by the type of its view model. A node view
 * model gets the graph template when its Item is a DataflowGraph and the node template otherwise.
 * Edges, sink anchors and source anchors each get their own template. Any other item gets a new,
 * empty DataTemplate.
 */
using System.Windows;
using System.Windows.Controls;
using DataflowDiagramSurface.ViewModels;
using Ixvatro.Flow.FlowFramework.Dataflow;

namespace DataflowDiagramSurface
{
    public class GraphTemplateSelector : DataTemplateSelector
    {
        public DataTemplate GraphNodeDataTemplate { get; set; }
        public DataTemplate GraphDataTemplate { get; set; }
        public DataTemplate GraphEdgeDataTemplate { get; set; }
        public DataTemplate GraphEdgeSinkAnchorDataTemplate { get; set; }
        public DataTemplate GraphEdgeSourceAnchorDataTemplate { get; set; }
        public LayoutConstants LayoutConstants { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // The pattern matches only the closed type GraphNodeViewModel<IDataflowItem>. A node
            // view model built with another type argument falls through to the empty template.
            if (item is GraphNodeViewModel<IDataflowItem> graphNodeViewModel)
            {
                if (graphNodeViewModel.Item is DataflowGraph)
                {
                    return GraphDataTemplate;
                }
                else
                {
                    return this.GraphNodeDataTemplate;
                }
            }
            else if (item is GraphEdgeViewModel<IDataflowItem>)
            {
                return GraphEdgeDataTemplate;
            }
            else if (item is GraphEdgeSinkAnchorViewModel)
            {
                return GraphEdgeSinkAnchorDataTemplate;
            }
            else if (item is GraphEdgeSourceAnchorViewModel)
            {
                return GraphEdgeSourceAnchorDataTemplate;
            }
            // Unmatched items receive a fresh empty template rather than null.
            return new DataTemplate();
        }
    }
}
