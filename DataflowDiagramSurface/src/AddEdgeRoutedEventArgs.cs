using System.Windows;
using ActiproSoftware.Windows;
using Ixvatro.Flow.FlowFramework.Dataflow;

namespace DataflowDiagramSurface
{
    /// <summary>
    /// Custom event arguments that are passed when creating an edge on the dataflow diagram surface.
    /// </summary>
    public class AddEdgeRoutedEventArgs : CancelRoutedEventArgs
    {
        /// <summary>
        /// The dataflow graph on which edge creation is occurring
        /// </summary>
        public DataflowGraph DataflowGraph { get; private set; }

        /// <summary>
        /// For an existing edge, the dataflow item that will be the source of the new edge.  This is null when creating a new edge as it will be set later.
        /// </summary>
        public IDataflowItem SourceItem { get; private set; }

        /// <summary>
        /// For an existing edge, the dataflow item that will be the sink of the new edge.  This is null when creating a new edge as it will be set later.
        /// </summary>
        public IDataflowItem SinkItem { get; private set; }

        /// <summary>
        /// For an existing edge, the data item that will be the source of the new edge.  This is null when creating a new edge as it will be set later.
        /// </summary>
        public object SourceData { get; private set; }

        /// <summary>
        /// For an existing edge, the data item that will be the sink of the new edge.  This is null when creating a new edge as it will be set later.
        /// </summary>
        public object SinkData { get; private set; }

        /// <summary>
        /// Constructs the AddEdgeRoutedEventArgs
        /// </summary>
        /// <param name="routedEvent">The event to be routed</param>
        /// <param name="dataflowGraph">The dataflow graph</param>
        /// <param name="sourceItem">The source DataflowItem</param>
        /// <param name="sinkItem">The sink DataflowItem</param>
        /// <param name="sourceData">The source data item</param>
        /// <param name="sinkData">The sink data item</param>
        public AddEdgeRoutedEventArgs(RoutedEvent routedEvent, DataflowGraph dataflowGraph, IDataflowItem sourceItem, IDataflowItem sinkItem, object sourceData, object sinkData)
            : base()
        {
            // RoutedEvent is assigned here rather than passed to the base constructor, so it must
            // be set before the args are raised; routing an args object with no RoutedEvent set
            // throws in WPF. Callers must pass the event they intend to raise with these args.
            this.RoutedEvent = routedEvent;
            this.DataflowGraph = dataflowGraph;
            // Source and sink values are stored as given with no null checks, so handlers must
            // allow for nulls on a new edge. Setting Cancel in a handler is the only way to stop
            // the edge, because every property has a private setter.
            this.SourceItem = sourceItem;
            this.SinkItem = sinkItem;
            this.SourceData = sourceData;
            this.SinkData = sinkData;
        }
    }
}
