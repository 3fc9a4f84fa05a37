/*
 * Abstract base for the view models of the connection anchors drawn on a node, where edges attach.
 * Subclasses say how many connection points the node side has, which index this anchor takes and
 * where that puts its Position. The base derives Left, Top and PositionCalc from Position, and
 * ZIndex from the owning node. It keeps them current by turning node property changes and anchor
 * index changes into its own PropertyChanged notifications. Position is always computed, so
 * nothing set through Left, Top or PositionCalc is stored.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Ixvatro.Flow.FlowFramework.Dataflow;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Languages.Biml.Transformation;
using Ixvatro.Utility.Graph;
using Ixvatro.Windows.Controls.ViewModel;

namespace DataflowDiagramSurface.ViewModels
{
    public abstract class GraphEdgeAnchorViewModel : GraphItemViewModel
    {
        public abstract int TotalEdgeConnectionPoints { get; }
        public abstract int EdgeConnectionPointIndex { get; }
        public abstract Point Position { get; }

        protected GraphEdgeAnchorViewModel(GraphEdgeAnchor graphEdgeAnchor, GraphNodeViewModel<IDataflowItem> graphNodeViewModel) : base(graphNodeViewModel)
        {
            this.GraphEdgeAnchor = graphEdgeAnchor;
            this.GraphNodeViewModel = graphNodeViewModel;
            // Node property changes are routed to GraphNodeViewModel_PropertyChanged, which
            // re-raises the anchor properties that depend on them.
            this.AddWeakEventListener(this.GraphNodeViewModel, GraphNodeViewModel_PropertyChanged);
            // A changed index moves the anchor along the node, so GraphEdgeAnchor_IndexChanged
            // re-announces the position.
            graphEdgeAnchor.AddIndexChangedEventListener(graphEdgeAnchor, GraphEdgeAnchor_IndexChanged);
        }

        private void GraphEdgeAnchor_IndexChanged(object sender, EventArgs e)
        {
            OnPropertyChanged("Position");
            OnPropertyChanged("PositionCalc");
        }

        public object Item
        {
            get { return GraphEdgeAnchor.Item; }
        }
        public GraphEdgeAnchor GraphEdgeAnchor { get; private set; }
        public GraphNodeViewModel<IDataflowItem> GraphNodeViewModel { get; private set; }
        /// <summary>
        /// Left is computed from Position.X. Its setter does not change the position, so a value
        /// pushed back by a binding leaves the anchor where it is.
        /// </summary>
        public double Left
        {
            get { return this.Position.X; }
            set { System.Console.WriteLine(value); }
        }
        /// <summary>
        /// Top mirrors Left for the Y coordinate, and its setter likewise leaves the position
        /// unchanged.
        /// </summary>
        public double Top
        {
            get { return this.Position.Y; }
            set { System.Console.WriteLine(value); }
        }

        /// <summary>
        /// The anchor's canvas position (Left, Top); like Left and Top it follows Position and a set stores nothing.
        /// </summary>
        public Point PositionCalc
        {
            get { return new Point(this.Left, this.Top); }
            set { }
        }
        /// <summary>
        /// The anchor draws at its node's z-order, one higher when selected. For example, a node
        /// ZIndex of 5 gives 5, or 6 for a selected anchor.
        /// </summary>
        public int ZIndex
        {
            get
            {
                int zIndex = GraphNodeViewModel.ZIndex;
                if (IsSelected)
                {
                    zIndex++;
                }
                return zIndex;
            }
        }

        /// <summary>
        /// Returns null when the anchor's Item is not an IFrameworkItem.
        /// </summary>
        public override IFrameworkItem FrameworkItem
        {
            get { return this.Item as IFrameworkItem; }
        }

        /// <summary>
        /// Width, Left and changes in either anchor collection shift the horizontal placement,
        /// because they change the node's X span or this anchor's index or count. Height and Top
        /// shift the vertical placement. The relevant computed properties are re-raised for each.
        /// </summary>
        private void GraphNodeViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "Width":
                case "Left":
                case "EdgeSinkAnchors":
                case "EdgeSourceAnchors":
                    OnPropertyChanged("Left");
                    OnPropertyChanged("Position");
                    OnPropertyChanged("PositionCalc");
                    break;
                case "Height":
                case "Top":
                    OnPropertyChanged("Top");
                    OnPropertyChanged("Position");
                    OnPropertyChanged("PositionCalc");
                    break;
                case "ZIndex":
                    OnPropertyChanged("ZIndex");
                    break;
                case "Item":
                    OnPropertyChanged("Item");
                    break;
            }
        }
    }
}
