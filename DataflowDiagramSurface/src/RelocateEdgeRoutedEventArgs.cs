/*
 * Holds the data for a routed event, derived from Actipro's CancelRoutedEventArgs, that describes
 * moving an existing edge to new endpoints. It carries the graph, the edge being replaced, and the
 * new source and sink nodes together with their data objects. Every value is set once in the
 * constructor and is read-only outside the class.
 */
using ActiproSoftware.Windows;
using System.Windows;
using Ixvatro.Flow.FlowFramework.Dataflow;
using Ixvatro.Utility.Graph;

namespace DataflowDiagramSurface
{
    public class RelocateEdgeRoutedEventArgs : CancelRoutedEventArgs
    {
        public DataflowGraph DataflowGraph { get; private set; }
        public GraphEdge<IDataflowItem> OldEdge { get; private set; }
        public GraphNode<IDataflowItem> NewSourceNode { get; private set; }
        public GraphNode<IDataflowItem> NewSinkNode { get; private set; }
        public object NewSourceData { get; private set; }
        public object NewSinkData { get; private set; }
        public RelocateEdgeRoutedEventArgs(RoutedEvent routedEvent, DataflowGraph dataflowGraph, GraphEdge<IDataflowItem> oldEdge, GraphNode<IDataflowItem> newSourceNode, GraphNode<IDataflowItem> newSinkNode, object newSourceData, object newSinkData)
        {
            // WPF RaiseEvent needs RoutedEvent to be set on the args, so the constructor sets it
            // along with the payload.
            this.RoutedEvent = routedEvent;
            this.DataflowGraph = dataflowGraph;
            this.OldEdge = oldEdge;
            this.NewSourceNode = newSourceNode;
            this.NewSinkNode = newSinkNode;
            this.NewSourceData = newSourceData;
            this.NewSinkData = newSinkData;
        }
    }
}
