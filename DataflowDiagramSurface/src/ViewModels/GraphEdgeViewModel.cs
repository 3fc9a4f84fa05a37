/*
 * View model for one graph edge. It finds the node view models at each end and the matching source
 * and sink anchor view models, then turns their positions into WPF path strings for the line and
 * the arrowhead. When both anchors are found it listens for their Position changes and regenerates
 * PathData and ArrowheadData. The line takes a short orthogonal route when the sink node lies far
 * enough below the source, and otherwise detours through a middle column. Source anchors facing
 * the same way get staggered drop distances, so their horizontal runs stack instead of
 * overlapping.
 */
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Utility.Graph;
using Ixvatro.Windows.Controls.ViewModel;

namespace DataflowDiagramSurface.ViewModels
{
    public class GraphEdgeViewModel<T> : GraphItemViewModel where T : class
    {
        private readonly GraphEdge<T> _graphEdge;
        private GraphNodeViewModel<T> _graphSourceNodeViewModel;
        private GraphNodeViewModel<T> _graphSinkNodeViewModel;
        private GraphEdgeSourceAnchorViewModel _graphSourceAnchorViewModel;
        private GraphEdgeSinkAnchorViewModel _graphSinkAnchorViewModel;

        public GraphEdgeViewModel(GraphEdge<T> graphEdge, ViewModelBase treeParent) : base(treeParent)
        {
            _graphEdge = graphEdge;
            // Graph must be set before InitializeViewModel, which looks up node view models
            // through it.
            this.Graph = treeParent as GraphViewModel<T>;
            InitializeViewModel();
        }

        private void InitializeViewModel()
        {
            // Node view models are looked up by graph node, and anchors are matched by reference
            // to the edge's own anchor objects. If either node view model is missing, both anchor
            // fields stay null.
            _graphSourceNodeViewModel = this.Graph.GetGraphNodeViewModel(this.Source);
            _graphSinkNodeViewModel = this.Graph.GetGraphNodeViewModel(this.Sink);
            if (_graphSourceNodeViewModel != null && _graphSinkNodeViewModel != null)
            {
                _graphSourceAnchorViewModel = _graphSourceNodeViewModel.EdgeSourceAnchors.FirstOrDefault(item => item.GraphEdgeSourceAnchor == this.SourceAnchor);
                _graphSinkAnchorViewModel = _graphSinkNodeViewModel.EdgeSinkAnchors.FirstOrDefault(item => item.GraphEdgeSinkAnchor == this.SinkAnchor);
            }
            // Without both anchors no listeners are attached and no paths are built, so PathData
            // and ArrowheadData stay null.
            if (_graphSourceAnchorViewModel != null && _graphSinkAnchorViewModel != null)
            {
                this.AddWeakEventListener(_graphSourceAnchorViewModel, GraphAnchorViewModel_PropertyChanged);
                this.AddWeakEventListener(_graphSinkAnchorViewModel, GraphAnchorViewModel_PropertyChanged);
                GeneratePaths();
            }
        }

        public GraphViewModel<T> Graph { get; private set; }
        public GraphEdge<T> Edge
        {
            get { return _graphEdge; }
        }
        public GraphNode<T> Source
        {
            get { return _graphEdge.Source; }
        }
        public GraphNode<T> Sink
        {
            get { return _graphEdge.Sink; }
        }
        public object SourceData
        {
            get { return _graphEdge.SourceData; }
        }
        public object SinkData
        {
            get { return _graphEdge.SinkData; }
        }
        public GraphEdgeSourceAnchorViewModel SourceAnchorViewModel
        {
            get { return _graphSourceAnchorViewModel; }
        }
        public GraphEdgeSinkAnchorViewModel SinkAnchorViewModel
        {
            get { return _graphSinkAnchorViewModel; }
        }
        public GraphEdgeSourceAnchor SourceAnchor
        {
            get { return _graphEdge.SourceAnchor; }
        }
        public GraphEdgeSinkAnchor SinkAnchor
        {
            get { return _graphEdge.SinkAnchor; }
        }
        public string Label
        {
            get { return _graphEdge.Label; }
        }
        public string PathData { get; set; }
        public string ArrowheadData { get; set; }
        /// <summary>
        /// A fixed value that ignores selection, unlike anchors, whose ZIndex follows their node.
        /// </summary>
        public int ZIndex
        {
            get { return -100; }
        }
        /// <summary>
        /// The edge's FrameworkItem is its sink data, or null when that data is not an
        /// IFrameworkItem.
        /// </summary>
        public override IFrameworkItem FrameworkItem
        {
            get { return this.Edge.SinkData as IFrameworkItem; }
        }

        private void GraphAnchorViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only Position triggers a rebuild. The anchors raise it when their node moves or
            // resizes, or when their index changes.
            if (e.PropertyName == "Position")
            {
                GeneratePaths();
            }
        }

        /// <summary>
        /// The order matters. The source anchor is deselected while the edge still exists, then the
        /// edge is removed from the underlying graph. Next the source anchor re-announces
        /// GraphEdgeViewModel, so its lookup now finds nothing and reads as Disconnected. Last,
        /// selection moves to the source node.
        /// </summary>
        public override void Delete(bool confirm)
        {
            base.Delete(confirm);
            SelectRelatedNodes(false);
            this.Source.Graph.RemoveEdge(_graphEdge);
            this.SourceAnchorViewModel.UpdateGraphEdgeViewModel();
            this._graphSourceNodeViewModel.IsSelected = true;
        }

        /// <summary>
        /// Marks only the source side, setting the source anchor's IsSelected (which re-raises its
        /// ZIndex) and the source node's HasSelectedEdge. The sink side is left unchanged.
        /// </summary>
        public void SelectRelatedNodes(bool isSelected)
        {
            SourceAnchorViewModel.IsSelected = isSelected;
            _graphSourceNodeViewModel.HasSelectedEdge = isSelected;
        }

        private void GeneratePaths()
        {
            Path arrow = new Path
            {
                Stroke = Brushes.Black,
                StrokeThickness = 1
            };

            // Both path strings are rebuilt only when all four end view models are known.
            if (_graphSourceAnchorViewModel != null && _graphSinkAnchorViewModel != null && _graphSourceNodeViewModel != null && _graphSinkNodeViewModel != null)
            {
                CreatePath(_graphSourceAnchorViewModel.Position, _graphSinkAnchorViewModel.Position, _graphSourceNodeViewModel.Bounds, _graphSinkNodeViewModel.Bounds);
                CreateArrowhead(_graphSinkAnchorViewModel.Position);
            }
        }

        /// <summary>
        /// Gives the distance the line drops below the source anchor before turning sideways.
        /// Anchors with a higher index sit further right. Left-facing anchors count up in
        /// collection order and right-facing ones count down from RightFacingSourceAnchorCount - 1.
        /// With spacing 20, multiplier 5 and three left-facing anchors, the drops are 20, 25 and
        /// 30, and the right-facing order gives 30, 25 and 20. Center-facing and disconnected
        /// anchors use the base spacing.
        /// </summary>
        public double ExtensionPointVerticalSpacing
        {
            get
            {
                if (_graphSourceAnchorViewModel.AnchorOrientation == AnchorOrientation.LeftFacing)
                {
                    int index = 0;
                    foreach (GraphEdgeSourceAnchorViewModel anchor in _graphSourceNodeViewModel.EdgeSourceAnchors.Where(anchor => anchor.AnchorOrientation == AnchorOrientation.LeftFacing))
                    {
                        if (anchor == _graphSourceAnchorViewModel)
                        {
                            return Graph.LayoutConstants.GraphEdgeMinimumHorizontalNodeSpacing + (index * Graph.LayoutConstants.AnchorHorizontalSpacingMultiplier);
                        }
                        index++;
                    }
                }
                else if (_graphSourceAnchorViewModel.AnchorOrientation == AnchorOrientation.RightFacing)
                {
                    int index = _graphSourceNodeViewModel.RightFacingSourceAnchorCount - 1;
                    foreach (GraphEdgeSourceAnchorViewModel anchor in _graphSourceNodeViewModel.EdgeSourceAnchors.Where(anchor => anchor.AnchorOrientation == AnchorOrientation.RightFacing))
                    {
                        if (anchor == _graphSourceAnchorViewModel)
                        {
                            return Graph.LayoutConstants.GraphEdgeMinimumHorizontalNodeSpacing + (index * Graph.LayoutConstants.AnchorHorizontalSpacingMultiplier);
                        }
                        index--;
                    }
                }
                return Graph.LayoutConstants.GraphEdgeMinimumHorizontalNodeSpacing;
            }
        }

        private void CreatePath(Point sourceAnchorPosition, Point sinkAnchorPosition, Rect sourceNodeBounds, Rect sinkNodeBounds)
        {
            string pathData = "M " + sourceAnchorPosition.ToString(CultureInfo.InvariantCulture);
            // The short route applies when the sink's top clears the source's bottom by both
            // spacings. For example, with source bottom 100, vertical spacing 20 and display
            // spacing 10, a sink top of 130 or more qualifies. The line then drops, runs across to
            // the sink X and goes down into the anchor.
            if (sourceNodeBounds.Bottom + Graph.LayoutConstants.GraphEdgeMinimumVerticalNodeSpacing + Graph.LayoutConstants.SinkAnchorDisplaySpacing <= sinkNodeBounds.Top)
            {
                Point pt1 = new Point(sourceAnchorPosition.X, sourceAnchorPosition.Y + ExtensionPointVerticalSpacing);
                Point pt2 = new Point(sinkAnchorPosition.X, pt1.Y);
                pathData += " L " + pt1.ToString(CultureInfo.InvariantCulture) + " L " + pt2.ToString(CultureInfo.InvariantCulture) + " L " + sinkAnchorPosition.ToString(CultureInfo.InvariantCulture);
            }
            else
            {
                // Otherwise the route has five segments. It drops below the source, runs to the
                // middle column, goes to a point GraphEdgeMinimumVerticalNodeSpacing above the
                // sink anchor, runs across to the sink X, then goes down into the anchor.
                Point pt1 = new Point(sourceAnchorPosition.X, sourceAnchorPosition.Y + Graph.LayoutConstants.GraphEdgeMinimumVerticalNodeSpacing + ExtensionPointVerticalSpacing);
                Point pt2 = new Point(GetMiddleXPosition(sourceNodeBounds, sinkNodeBounds), pt1.Y);
                Point pt3 = new Point(pt2.X, sinkAnchorPosition.Y - Graph.LayoutConstants.GraphEdgeMinimumVerticalNodeSpacing);
                Point pt4 = new Point(sinkAnchorPosition.X, pt3.Y);
                pathData += " L " + pt1.ToString(CultureInfo.InvariantCulture) + " L " + pt2.ToString(CultureInfo.InvariantCulture) + " L " + pt3.ToString(CultureInfo.InvariantCulture) + " L " + pt4.ToString(CultureInfo.InvariantCulture) + " L " + sinkAnchorPosition.ToString(CultureInfo.InvariantCulture);
            }
            // Auto-properties raise nothing themselves, so the change is announced explicitly
            // after assignment.
            PathData = pathData;
            OnPropertyChanged("PathData");
        }

        /// <summary>
        /// When the nodes are separated horizontally by at least
        /// GraphEdgeMinimumHorizontalNodeSpacing, the column sits midway in the gap. For example,
        /// source [300,400], sink [100,200] and spacing 40 give 200 + 40 ≤ 300, so X is 250.
        /// Overlapping or near columns route to the right of both nodes by the spacing.
        /// </summary>
        private double GetMiddleXPosition(Rect sourceNodeBounds, Rect sinkNodeBounds)
        {
            if (sinkNodeBounds.Right + Graph.LayoutConstants.GraphEdgeMinimumHorizontalNodeSpacing <= sourceNodeBounds.Left)
            {
                return (sinkNodeBounds.Right + sourceNodeBounds.Left) / 2;
            }
            if (sourceNodeBounds.Right + Graph.LayoutConstants.GraphEdgeMinimumHorizontalNodeSpacing <= sinkNodeBounds.Left)
            {
                return (sourceNodeBounds.Right + sinkNodeBounds.Left) / 2;
            }
            return Rect.Union(sourceNodeBounds, sinkNodeBounds).Right + Graph.LayoutConstants.GraphEdgeMinimumHorizontalNodeSpacing;
        }

        /// <summary>
        /// Draws a V with arms 7 units to each side and 7 up, its tip on the sink anchor. Because
        /// sink anchors sit on a node's top edge, the V points down into the node.
        /// </summary>
        private void CreateArrowhead(Point sinkAnchorPosition)
        {
            ArrowheadData = "M " + new Point(sinkAnchorPosition.X - 7, sinkAnchorPosition.Y - 7).ToString(CultureInfo.InvariantCulture) + " L " + sinkAnchorPosition.ToString(CultureInfo.InvariantCulture) + " L " + new Point(sinkAnchorPosition.X + 7, sinkAnchorPosition.Y - 7).ToString(CultureInfo.InvariantCulture);
            OnPropertyChanged("ArrowheadData");
        }
    }
}
