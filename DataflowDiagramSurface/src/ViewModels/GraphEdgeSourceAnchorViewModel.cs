/*
 * Places an outgoing edge's anchor along the bottom of its node, spaced evenly by its order in
 * EdgeSourceAnchors with a margin on each side. Where the bottom lies depends on whether the node
 * is expanded. It also builds the path geometry for the anchor marker and reports facing compared
 * with the sink anchor of its edge, which is found by searching the parent graph's edges for a
 * matching SourceAnchor. It re-raises dependent properties when the node's IsExpanded, the node's
 * source-anchor collection or its own IsSelected change. UpdateGraphEdgeViewModel lets callers
 * re-announce the edge lookup after edges change.
 */
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using Ixvatro.Flow.FlowFramework.Dataflow;
using Ixvatro.Languages.Biml.Transformation;
using Ixvatro.Utility.Graph;

namespace DataflowDiagramSurface.ViewModels
{
    public class GraphEdgeSourceAnchorViewModel : GraphEdgeAnchorViewModel
    {
        public GraphEdgeSourceAnchorViewModel(GraphEdgeSourceAnchor graphEdgeSourceAnchor, GraphNodeViewModel<IDataflowItem> graphNodeViewModel)
            : base(graphEdgeSourceAnchor, graphNodeViewModel)
        {
            this.GraphEdgeSourceAnchor = graphEdgeSourceAnchor;
            AddWeakEventListener(this.GraphNodeViewModel, OnGraphNodeViewModelPropertyChanged);
            AddWeakEventListener(this.GraphNodeViewModel.EdgeSourceAnchors, OnEdgeSourceAnchorsCollectionChanged);
            // Listening to its own PropertyChanged lets an IsSelected change re-raise ZIndex,
            // which the base computes from IsSelected.
            AddWeakEventListener(this, OnGraphEdgeSourceAnchorViewModelPropertyChanged);
        }

        public AnchorOrientation AnchorOrientation
        {
            get
            {
                // Only the sink end is checked here, because this anchor is the source end of the
                // edge.
                if (this.GraphEdgeViewModel == null || this.GraphEdgeViewModel.SinkAnchorViewModel == null)
                {
                    return AnchorOrientation.Disconnected;
                }
                // For example, a source Left of 300 and a sink Left of 120 give LeftFacing,
                // meaning the edge heads left.
                if (Left > this.GraphEdgeViewModel.SinkAnchorViewModel.Left)
                {
                    return AnchorOrientation.LeftFacing;
                }
                else if (Left == this.GraphEdgeViewModel.SinkAnchorViewModel.Left)
                {
                    return AnchorOrientation.CenterFacing;
                }
                return AnchorOrientation.RightFacing;
            }
        }
        public GraphEdgeSourceAnchor GraphEdgeSourceAnchor { get; private set; }
        public GraphEdgeViewModel<IDataflowItem> GraphEdgeViewModel
        {
            get
            {
                return this.GraphNodeViewModel.ParentGraph.Edges.FirstOrDefault(item => item.SourceAnchor == this.GraphEdgeSourceAnchor);
            }
        }
        public string PathData
        {
            get
            {
                // The path uses the WPF path mini-language with h = SourceAnchorHalfWidth and H =
                // SourceAnchorHeight: "M 0,13 L h,H h,0 h,H 2h,13". For h = 5 and H = 10 that is
                // "M 0,13 L 5,10 5,0 5,10 10,13". InvariantCulture keeps "." as the decimal mark,
                // so it cannot be confused with the comma between X and Y.
                string anchorPoint2 = this.GraphNodeViewModel.ParentGraph.LayoutConstants.SourceAnchorHalfWidth.ToString(CultureInfo.InvariantCulture) + "," + GraphNodeViewModel.ParentGraph.LayoutConstants.SourceAnchorHeight.ToString(CultureInfo.InvariantCulture);
                string anchorPoint3 = this.GraphNodeViewModel.ParentGraph.LayoutConstants.SourceAnchorHalfWidth.ToString(CultureInfo.InvariantCulture) + ",0";
                string anchorPoint4 = (this.GraphNodeViewModel.ParentGraph.LayoutConstants.SourceAnchorHalfWidth * 2).ToString(CultureInfo.InvariantCulture) + ",13";
                return "M 0,13 L " + anchorPoint2 + " " + anchorPoint3 + " " + anchorPoint2 + " " + anchorPoint4;
            }
        }
        public override int EdgeConnectionPointIndex
        {
            get { return GraphNodeViewModel.EdgeSourceAnchors.IndexOf(this); }
        }
        public override int TotalEdgeConnectionPoints
        {
            get { return this.GraphNodeViewModel.EdgeSourceAnchors.Count; }
        }
        public override Point Position
        {
            get
            {
                Rect bounds = GraphNodeViewModel.Bounds;
                // The bottom is recomputed from the node's state. An expanded node uses its
                // Height. A collapsed node uses CollapsedHeight plus
                // SourceAnchorDistanceFromCollapsedNode, so Rect.Bottom (Top + Height) follows
                // expansion.
                bounds.Height = GraphNodeViewModel.IsExpanded ? GraphNodeViewModel.Height : GraphNodeViewModel.CollapsedHeight + GraphNodeViewModel.ParentGraph.LayoutConstants.SourceAnchorDistanceFromCollapsedNode;
                // With width 200 and 3 source anchors the spacing is 200 / 4 = 50, so indices 0 to
                // 2 sit at Left + 50, 100 and 150, and no anchor touches either corner.
                double sourceAnchorConnectionPointDistance = bounds.Width / (TotalEdgeConnectionPoints + 1);
                return new Point(bounds.Left + (EdgeConnectionPointIndex + 1) * sourceAnchorConnectionPointDistance, bounds.Bottom);
            }
        }

        /// <summary>
        /// Makes bindings re-run the edge search. GraphEdgeViewModel.Delete calls this after
        /// removing the edge, so this anchor then finds no edge.
        /// </summary>
        public void UpdateGraphEdgeViewModel()
        {
            OnPropertyChanged("GraphEdgeViewModel");
        }

        private void OnEdgeSourceAnchorsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            OnPropertyChanged("TotalEdgeConnectionPoints");
        }

        private void OnGraphNodeViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Expanding or collapsing changes only the bottom, so only Top and the position
            // properties are raised, not Left.
            if (e.PropertyName == "IsExpanded")
            {
                OnPropertyChanged("Top");
                OnPropertyChanged("Position");
                OnPropertyChanged("PositionCalc");
            }
        }

        private void OnGraphEdgeSourceAnchorViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsSelected")
            {
                OnPropertyChanged("ZIndex");
            }
        }
    }
}
