namespace Ixvatro.Utility.Graph
{
    /// <summary>
    /// A directed edge from Source to Sink. The anchors are the edge's ends on the two nodes; the
    /// graph creates them when the edge is added.
    /// </summary>
    public class GraphEdge<T>
    {
        public GraphNode<T> Source { get; private set; }

        public GraphNode<T> Sink { get; private set; }

        public string Label { get; private set; }

        public object SourceData { get; private set; }

        public object SinkData { get; private set; }

        public GraphEdgeSourceAnchor SourceAnchor { get; internal set; }

        public GraphEdgeSinkAnchor SinkAnchor { get; internal set; }

        /// <summary>
        /// The position wanted for the sink anchor among the sink node's anchors; -1 for the end.
        /// </summary>
        internal int HintSinkIndex { get; set; }

        public GraphEdge(GraphNode<T> source, GraphNode<T> sink, string label, object sourceData, object sinkData)
        {
            Source = source;
            Sink = sink;
            Label = label;
            SourceData = sourceData;
            SinkData = sinkData;
            HintSinkIndex = -1;
        }

        public override string ToString()
        {
            return string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0} -> {1}", Source, Sink);
        }
    }
}
