/*
 * Places an incoming edge's anchor on the top edge of its node, spacing the node's sink anchors by
 * their order in EdgeSinkAnchors. It also reports which way the anchor faces compared with the
 * source anchor at the other end of its edge. The edge is found by searching the parent graph's
 * edges for one whose SinkAnchor is this anchor, and the search runs again on every read of
 * GraphEdgeViewModel. Changes to the node's sink-anchor collection re-raise
 * TotalEdgeConnectionPoints.
 */
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using Ixvatro.Flow.FlowFramework.Dataflow;
using Ixvatro.Languages.Biml;
using Ixvatro.Languages.Biml.Task;
using Ixvatro.Languages.Biml.Transformation;
using Ixvatro.Utility.Graph;

namespace DataflowDiagramSurface.ViewModels
{
    public class GraphEdgeSinkAnchorViewModel : GraphEdgeAnchorViewModel
    {
        public GraphEdgeSinkAnchorViewModel(GraphEdgeSinkAnchor graphEdgeSinkAnchor, GraphNodeViewModel<IDataflowItem> graphNodeViewModel)
            : base(graphEdgeSinkAnchor, graphNodeViewModel)
        {
            this.GraphEdgeSinkAnchor = graphEdgeSinkAnchor;
            // The listener keeps TotalEdgeConnectionPoints bindings current as sink anchors are
            // added to or removed from the node.
            AddWeakEventListener(this.GraphNodeViewModel.EdgeSinkAnchors, OnEdgeSinkAnchorsCollectionChanged);
        }

        public AnchorOrientation AnchorOrientation
        {
            get
            {
                // The check covers both the sink and the source view models, since the source
                // view model is read next.
                if (this.GraphEdgeViewModel == null || this.GraphEdgeViewModel.SinkAnchorViewModel == null || this.GraphEdgeViewModel.SourceAnchorViewModel == null)
                {
                    return AnchorOrientation.Disconnected;
                }
                // Facing compares X positions. A sink to the right of its source, for example sink
                // Left 300 against source Left 120, is LeftFacing. Equal X is CenterFacing, and
                // anything else is RightFacing. Each read of GraphEdgeViewModel repeats the edge
                // search.
                if (Left > this.GraphEdgeViewModel.SourceAnchorViewModel.Left)
                {
                    return AnchorOrientation.LeftFacing;
                }
                else if (Left == this.GraphEdgeViewModel.SourceAnchorViewModel.Left)
                {
                    return AnchorOrientation.CenterFacing;
                }
                return AnchorOrientation.RightFacing;
            }
        }
        public GraphEdgeSinkAnchor GraphEdgeSinkAnchor { get; private set; }
        public GraphEdgeViewModel<IDataflowItem> GraphEdgeViewModel
        {
            get
            {
                // Yields null when no edge in the parent graph uses this anchor, which
                // AnchorOrientation reports as Disconnected.
                return this.GraphNodeViewModel.ParentGraph.Edges.FirstOrDefault(item => item.SinkAnchor == this.GraphEdgeSinkAnchor);
            }
        }
        public override int EdgeConnectionPointIndex
        {
            // The zero-based position in the node's EdgeSinkAnchors sets the anchor's slot along
            // the top edge.
            get { return this.GraphNodeViewModel.EdgeSinkAnchors.IndexOf(this); }
        }
        public override Point Position
        {
            get
            {
                Rect bounds = GraphNodeViewModel.Bounds;
                double sinkAnchorConnectionPointDistance;
                var isTask = false;
                var isTransformation = false;
                var isEventHandler = false;
                // All three flags stay false when the node has no FrameworkItem, so the anchor
                // gets the plain spacing below.
                if (this.GraphNodeViewModel.FrameworkItem != null)
                {
                    isTask = this.GraphNodeViewModel.FrameworkItem is AstSingleInTransformationNode;
                    isTransformation = this.GraphNodeViewModel.FrameworkItem.PropertyChangeNotificationTarget is ILimitedInTransformationViewModel;
                    isEventHandler = this.GraphNodeViewModel.FrameworkItem.ParentItem is AstContainerTaskBaseNode ac && (ac.ConstraintMode == ContainerConstraintMode.MultipleUnconstrained || ac.ConstraintMode == ContainerConstraintMode.OR || ac.ConstraintMode == ContainerConstraintMode.AND_OR);
                }
                // Flagged nodes split the width into count + 1 gaps. With width 200 and 3 anchors
                // that gives 50, placing anchors at Left + 50, 100 and 150. Other nodes split it
                // into count gaps: 200 / 3 ≈ 66.7 gives 66.7, 133.3 and 200, so the last anchor
                // lands on the right edge.
                if (isTask || isTransformation || isEventHandler)
                {
                    sinkAnchorConnectionPointDistance = bounds.Width / (TotalEdgeConnectionPoints + 1);
                }
                else sinkAnchorConnectionPointDistance = bounds.Width / (TotalEdgeConnectionPoints);
                // Y is bounds.Top, which puts every sink anchor on the node's top edge.
                return new Point(bounds.Left + (EdgeConnectionPointIndex + 1) * sinkAnchorConnectionPointDistance, bounds.Top);
            }
        }
        public override int TotalEdgeConnectionPoints
        {
            get
            {
                return this.GraphNodeViewModel.EdgeSinkAnchors.Count;
            }
        }

        private void OnEdgeSinkAnchorsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            OnPropertyChanged("TotalEdgeConnectionPoints");
        }
    }
}
