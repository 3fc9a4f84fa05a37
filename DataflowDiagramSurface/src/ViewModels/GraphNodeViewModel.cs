/*
 * View model for one node of a diagram surface, wrapping a GraphNode<T> and exposing its position,
 * size, display name, type and documentation to the view. It mirrors the model node's sink and
 * source anchor collections into observable collections of anchor view models, which are also
 * added to the parent graph's Items so they are drawn on the same surface. Weak listeners on the
 * model collections keep both sides in step as anchors are added or removed. A node whose item is
 * a DataflowGraph is a container and gets its own nested GraphViewModel, which the ancestor and
 * descendant walks step through. Delete and Reparent work on the model graph rather than only on
 * the view.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Input;
using Ixvatro.Flow.FlowFramework.Connection;
using Ixvatro.Flow.FlowFramework.Dataflow;
using Ixvatro.Flow.FlowFramework.Global;
using Ixvatro.Flow.FlowFramework.Logging;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Flow.FlowFramework.Variables;
using Ixvatro.Globalization;
using Ixvatro.Utility;
using Ixvatro.Utility.Documentation;
using Ixvatro.Utility.Graph;
using Ixvatro.Utility.Logging;
using Ixvatro.Windows.Controls.Services;
using Ixvatro.Windows.Controls.ViewModel;
using Ixvatro.Windows.Controls.Command;
using Ixvatro.Windows.Controls;
using Ixvatro.Windows.Controls.AstFramework.Converters;

namespace DataflowDiagramSurface.ViewModels
{
    public class GraphNodeViewModel<T> : GraphItemViewModel where T : class
    {
        public GraphNodeViewModel(GraphNode<T> graphNode, ViewModelBase treeParent) : base(treeParent)
        {
            // GraphNode and ParentGraph must be set before InitializeViewModel runs, because it
            // reads the model anchors from GraphNode and the layout constants and Items list from
            // ParentGraph, so treeParent has to be a GraphViewModel<T>.
            GraphNode = graphNode;
            ParentGraph = treeParent as GraphViewModel<T>;
            Zoom = new DelegateCommand(OnZoom);

            base.IsExpanded = true;

            InitializeViewModel();
        }

        public ICommand Zoom { get; private set; }

        /// <summary>
        /// NestedGraph is assigned only by CreateNestedGraph, for container nodes, so zooming makes
        /// sense only on containers; it points the root graph's zoomed view at this node's nested
        /// graph.
        /// </summary>
        private void OnZoom()
        {
            NestedGraph.RootGraph.ZoomedGraphViewModel = NestedGraph;
        }

        private double _left;

        public double Left
        {
            get { return this._left; }
            set
            {
                // Bounds and PositionCalc are both computed from Left, so their bindings are
                // notified here as well.
                this._left = value;
                this.OnPropertyChanged("Left");
                this.OnPropertyChanged("Bounds");
                this.OnPropertyChanged("PositionCalc");
            }
        }

        private double _top;

        public double Top
        {
            get { return this._top; }
            set
            {
                this._top = value;
                this.OnPropertyChanged("Top");
                this.OnPropertyChanged("Bounds");
                this.OnPropertyChanged("PositionCalc");
            }
        }

        private double _width;

        public double Width
        {
            get { return this._width; }
            set
            {
                // Width feeds only Bounds, so PositionCalc is not notified.
                this._width = value;
                this.OnPropertyChanged("Width");
                this.OnPropertyChanged("Bounds");
            }
        }

        private double _height;

        public double Height
        {
            get { return this._height; }
            set
            {
                this._height = value;
                this.OnPropertyChanged("Height");
                this.OnPropertyChanged("Bounds");
            }
        }

        private double _collapsedHeight;

        public double CollapsedHeight
        {
            get { return this._collapsedHeight; }
            set
            {
                this._collapsedHeight = value;
                this.OnPropertyChanged("CollapsedHeight");
            }
        }

        public Rect Bounds
        {
            // Built fresh on every read from the four backing values; it is never stored.
            get { return new Rect(this.Left, this.Top, this.Width, this.Height); }
        }

        /// <summary>
        /// The node's canvas position (Left, Top), as one value for the surface's list box item.
        /// </summary>
        public Point PositionCalc
        {
            get { return new Point(this.Left, this.Top); }
            set
            {
                // Goes through the Left and Top setters so that each raises its own change
                // notifications.
                this.Left = value.X;
                this.Top = value.Y;
            }
        }
        
        private bool _hasSelectedEdge;
        public bool HasSelectedEdge
        {
            get { return _hasSelectedEdge; }
            set
            {
                _hasSelectedEdge = value;
                OnPropertyChanged("HasSelectedEdge");
            }
        }

        private bool _isObscuringOrImpersonating;
        public bool IsObscuringOrImpersonating
        {
            get { return _isObscuringOrImpersonating; }
            set
            {
                _isObscuringOrImpersonating = value;
                OnPropertyChanged("IsObscuringOrImpersonating");
            }
        }

        private string _isObscuringOrImpersonatingMessage;
        public string IsObscuringOrImpersonatingMessage
        {
            get { return _isObscuringOrImpersonatingMessage; }
            set
            {
                _isObscuringOrImpersonatingMessage = value;
                OnPropertyChanged("IsObscuringOrImpersonatingMessage");
            }
        }
        public GraphViewModel<T> ParentGraph { get; private set; }

        public string NodeTypeName { get; private set; }

        public Type NodeType { get; private set; }

        public void ResizeNode(LayoutConstants layoutConstants)
        {
            // Containers keep their size, and so does a node with no item.
            if (IsContainer == false && Item != null)
            {

                var iReferenceableItem = Item as IReferenceableItem;

                if (iReferenceableItem != null && iReferenceableItem.Name != null)
                {
                    // Width grows by 8 units per name character but never drops below
                    // InitialNodeWidth; for example a 25-character name gives 200 if
                    // InitialNodeWidth is smaller than that.
                    Width = Math.Max(layoutConstants.InitialNodeWidth, (iReferenceableItem.Name.Length * 8));
                }

                // Height is reset to the minimum whether or not a name was found.
                Height = layoutConstants.MinimumNodeHeight;
            }
        }

        public string Documentation
        {
            get
            {
                // Looks up the XML documentation member "T:" plus the node type's full name in
                // Biml.xml under the plugin directory.
                string documentation = DocumentationProvider.GetXmlDocumentationText("T:" + this.NodeType.FullName, Ixvatro.Flow.FlowFramework.Engine.Utility.PluginDirectory, "Biml.xml");

                // Null or whitespace-only text comes back as an empty string, so bindings never
                // see null.
                if (string.IsNullOrWhiteSpace(documentation)) return string.Empty;

                return documentation.Trim();
            }
        }

        public void RecalculateSourceAnchors(IEnumerable<GraphEdgeSourceAnchorViewModel> list)
        {
            // Callers pass a list that was already materialised with ToList from this same
            // collection; a lazy query over it would see an empty collection after Clear.
            EdgeSourceAnchors.Clear();
            foreach (var anchor in list)
            {
                EdgeSourceAnchors.Add(anchor);
            }
            // Left is raised without changing its value so that bindings on Left are evaluated
            // again after the anchor order changes.
            OnPropertyChanged("Left");
        }         
            
        public void RecalculateSinkAnchors(IEnumerable<GraphEdgeSinkAnchorViewModel> list)
        {
            EdgeSinkAnchors.Clear();
            foreach (var anchor in list)
            {
                EdgeSinkAnchors.Add(anchor);
            }
            OnPropertyChanged("Left");
        }
        public void RecalculateAnchors()
        {
            // Runs only for dataflow items, and each side is reordered only when the item allows
            // auto-layout to move that side's anchors.
            if (Item is IDataflowItem dataflowItem)
            {
                // Sink anchors are sorted by the Left of the source anchor at the far end of their
                // edge; anchors with no edge or no far anchor get double.MaxValue and go last. For
                // example remote positions 300, none and 100 give the order 100, 300, none, and
                // OrderBy keeps equal keys in their current order.
                if(dataflowItem.CanAutoLayoutMoveSinkAnchors)
                    RecalculateSinkAnchors(EdgeSinkAnchors.OrderBy(anchor => (anchor.GraphEdgeViewModel != null && anchor.GraphEdgeViewModel.SourceAnchorViewModel != null) ? anchor.GraphEdgeViewModel.SourceAnchorViewModel.Left : double.MaxValue).ToList());
                // Same ordering for source anchors, keyed on the Left of the sink anchor at the
                // far end of each edge.
                if (dataflowItem.CanAutoLayoutMoveSourceAnchors)
                    RecalculateSourceAnchors(EdgeSourceAnchors.OrderBy(anchor => (anchor.GraphEdgeViewModel != null && anchor.GraphEdgeViewModel.SinkAnchorViewModel != null) ? anchor.GraphEdgeViewModel.SinkAnchorViewModel.Left : double.MaxValue).ToList());
            }
        }
        public void MoveSourceAnchor(GraphEdgeSourceAnchorViewModel movingSourceAnchorViewModel, GraphEdgeSourceAnchorViewModel newLocationSourceAnchorViewModel)
        {
            // Nothing happens unless both anchors are given, are different objects, and both
            // report this node as their owner.
            if (movingSourceAnchorViewModel != null &&
                newLocationSourceAnchorViewModel != null &&
                !ReferenceEquals(movingSourceAnchorViewModel, newLocationSourceAnchorViewModel) &&
                movingSourceAnchorViewModel.GraphNodeViewModel.Equals(this) &&
                newLocationSourceAnchorViewModel.GraphNodeViewModel.Equals(this))
            {
                // We have previously ensured that the moving anchor is actually on this node
                // Figure out where the remote anchor is and move to that location
                EdgeSourceAnchors.Remove(movingSourceAnchorViewModel);
                // The index is taken after the removal, so the moved anchor goes just before the
                // target. For [A,B,C,D], moving A to C gives [B,A,C,D], while moving D to B gives
                // [A,D,B,C].
                var newIndex = EdgeSourceAnchors.IndexOf(newLocationSourceAnchorViewModel);
                EdgeSourceAnchors.Insert(newIndex, movingSourceAnchorViewModel);
                OnPropertyChanged("Left");
            }
        }
        public void MoveSinkAnchor(GraphEdgeSinkAnchorViewModel movingSinkAnchorViewModel, GraphEdgeSinkAnchorViewModel newLocationSinkAnchorViewModel)
        {
            if (movingSinkAnchorViewModel != null && 
                newLocationSinkAnchorViewModel != null &&
                !ReferenceEquals(movingSinkAnchorViewModel, newLocationSinkAnchorViewModel) &&
                movingSinkAnchorViewModel.GraphNodeViewModel.Equals(this) &&
                newLocationSinkAnchorViewModel.GraphNodeViewModel.Equals(this))
            {
                                // We have previously ensured that the moving anchor is actually on this node
                // Figure out where the remote anchor is and move to that location
                EdgeSinkAnchors.Remove(movingSinkAnchorViewModel);
                // As for source anchors, the index is read after removing the moving anchor, so it
                // is inserted in front of the target.
                var newIndex = EdgeSinkAnchors.IndexOf(newLocationSinkAnchorViewModel);
                EdgeSinkAnchors.Insert(newIndex, movingSinkAnchorViewModel);
                OnPropertyChanged("Left");
            }
        }


        public int LeftFacingSinkAnchorCount
        {
            // Counts sink anchors that sit to the right of the source anchor feeding them. Anchors
            // with no edge or no far anchor are counted by none of the three sink counts, so the
            // three can add up to less than the collection's count.
            get { return EdgeSinkAnchors.Count(anchor => anchor.GraphEdgeViewModel != null && anchor.GraphEdgeViewModel.SourceAnchorViewModel != null && anchor.Left > anchor.GraphEdgeViewModel.SourceAnchorViewModel.Left); }
        }

        public int CenterFacingSinkAnchorCount
        {
            // Uses exact equality of double positions, so only anchors at exactly the same Left
            // count as centred.
            get { return EdgeSinkAnchors.Count(anchor => anchor.GraphEdgeViewModel != null && anchor.GraphEdgeViewModel.SourceAnchorViewModel != null && anchor.Left == anchor.GraphEdgeViewModel.SourceAnchorViewModel.Left); }
        }

        public int RightFacingSinkAnchorCount
        {
            get { return EdgeSinkAnchors.Count(anchor => anchor.GraphEdgeViewModel != null && anchor.GraphEdgeViewModel.SourceAnchorViewModel != null && anchor.Left < anchor.GraphEdgeViewModel.SourceAnchorViewModel.Left); }
        }

        public int LeftFacingSourceAnchorCount
        {
            // Counts source anchors that sit to the right of the sink anchor they lead to; anchors
            // without an edge or far end are left out, as for the sink counts.
            get { return EdgeSourceAnchors.Count(anchor => anchor.GraphEdgeViewModel != null && anchor.GraphEdgeViewModel.SinkAnchorViewModel != null && anchor.Left > anchor.GraphEdgeViewModel.SinkAnchorViewModel.Left); }
        }

        public int CenterFacingSourceAnchorCount
        {
            get { return EdgeSourceAnchors.Count(anchor => anchor.GraphEdgeViewModel != null && anchor.GraphEdgeViewModel.SinkAnchorViewModel != null && anchor.Left == anchor.GraphEdgeViewModel.SinkAnchorViewModel.Left); }
        }

        public int RightFacingSourceAnchorCount
        {
            get { return EdgeSourceAnchors.Count(anchor => anchor.GraphEdgeViewModel != null && anchor.GraphEdgeViewModel.SinkAnchorViewModel != null && anchor.Left < anchor.GraphEdgeViewModel.SinkAnchorViewModel.Left); }
        }

        private void InitializeViewModel()
        {
            // Container status, name and type all come from Item, which is already available
            // through GraphNode.
            CreateNestedGraph();
            SetName();
            SetNodeType();
            Left = 0.0;
            Top = 0.0;
             
            // Containers and leaf nodes start from separate default sizes in the parent graph's
            // layout constants.
            if (IsContainer)
            {
                Width = ParentGraph.LayoutConstants.InitialContainerWidth;
                Height = ParentGraph.LayoutConstants.InitialContainerHeight;
            }
            else
            {
                Width = ParentGraph.LayoutConstants.InitialNodeWidth;
                Height = ParentGraph.LayoutConstants.InitialNodeHeight;
            }

            // The anchor collections are first created here; until then EdgeSinkAnchors and
            // EdgeSourceAnchors are null.
            EdgeSinkAnchors = new System.Collections.ObjectModel.ObservableCollection<GraphEdgeSinkAnchorViewModel>();
            EdgeSourceAnchors = new System.Collections.ObjectModel.ObservableCollection<GraphEdgeSourceAnchorViewModel>();
            // Anchor view models take a GraphNodeViewModel<IDataflowItem>, so this cast gives them
            // this node only when T is IDataflowItem and null otherwise.
            var node = this as GraphNodeViewModel<IDataflowItem>;
            foreach (GraphEdgeSinkAnchor anchor in GraphNode.EdgeSinkAnchors)
            {
                var anchorViewModel = new GraphEdgeSinkAnchorViewModel(anchor, node);
                EdgeSinkAnchors.Add(anchorViewModel);
                // Each anchor view model is also placed in the parent graph's Items, which the
                // Remove handlers undo.
                ParentGraph.Items.Add(anchorViewModel);
            }
            // The listener is attached after the existing anchors have been copied, so those
            // anchors are not added a second time; being weak, it does not keep this view model
            // alive through the model collection.
            this.AddWeakEventListener(GraphNode.EdgeSinkAnchors, EdgeSinkAnchors_CollectionChanged);
            foreach (GraphEdgeSourceAnchor anchor in GraphNode.EdgeSourceAnchors)
            {
                var anchorViewModel = new GraphEdgeSourceAnchorViewModel(anchor, node);
                EdgeSourceAnchors.Add(anchorViewModel);
                ParentGraph.Items.Add(anchorViewModel);
            }
            this.AddWeakEventListener(GraphNode.EdgeSourceAnchors, EdgeSourceAnchors_CollectionChanged);
        }

        private void CreateNestedGraph()
        {
            if (IsContainer)
            {
                var graph = Item as Graph<T>;
                // A nested graph is built only when the container item is also a Graph<T>, with
                // this node as its tree parent; otherwise NestedGraph is null.
                NestedGraph = graph != null ? new GraphViewModel<T>(graph, this, null) : null;
            }
        }
        
        private void EdgeSinkAnchors_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only Add and Remove are acted on; other collection actions leave the view-model
            // anchors as they are.
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    {
                        foreach (var item in e.NewItems)
                        {
                            if (item is GraphEdgeSinkAnchor graphAnchor)
                            {
                                var anchorViewModel = new GraphEdgeSinkAnchorViewModel(graphAnchor, this as GraphNodeViewModel<IDataflowItem>);        
                                // A single added anchor is inserted at the model's
                                // NewStartingIndex, so it takes the same position it has in the
                                // model collection.
                                EdgeSinkAnchors.Insert(e.NewStartingIndex, anchorViewModel);
                                ParentGraph.Items.Add(anchorViewModel);
                                OnPropertyChanged("EdgeSinkAnchors");
                            }
                        }
                    }
                    break;

                case NotifyCollectionChangedAction.Remove:
                    {
                        foreach (var oldItem in e.OldItems)
                        {
                            if (oldItem is GraphEdgeSinkAnchor graphAnchor)
                            {
                                // The view model is found by reference to the model anchor it
                                // wraps; a removed anchor with no view model is skipped.
                                var anchorViewModel = EdgeSinkAnchors.FirstOrDefault(item => item.GraphEdgeSinkAnchor == graphAnchor);
                                if (anchorViewModel != null)
                                {
                                    // Deleting is called before the view model leaves both lists.
                                    anchorViewModel.Deleting();
                                    EdgeSinkAnchors.Remove(anchorViewModel);
                                    ParentGraph.Items.Remove(anchorViewModel);
                                    OnPropertyChanged("EdgeSinkAnchors");
                                }
                            }
                        }
                    }
                    break;
            }
        }

        private void EdgeSourceAnchors_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Same handling as for sink anchors, applied to the source side.
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    {
                        foreach (var item in e.NewItems)
                        {
                            if (item is GraphEdgeSourceAnchor graphAnchor)
                            {
                                var anchorViewModel = new GraphEdgeSourceAnchorViewModel(graphAnchor, this as GraphNodeViewModel<IDataflowItem>);
                                // A single added anchor is inserted at the model's starting index
                                // so its position matches the model collection.
                                EdgeSourceAnchors.Insert(e.NewStartingIndex, anchorViewModel);
                                ParentGraph.Items.Add(anchorViewModel);
                                OnPropertyChanged("EdgeSourceAnchors");
                            }
                        }
                    }
                    break;

                case NotifyCollectionChangedAction.Remove:
                    {
                        foreach (var oldItem in e.OldItems)
                        {
                            if (oldItem is GraphEdgeSourceAnchor graphAnchor)
                            {
                                // Matched by reference to the wrapped model anchor, as on the sink
                                // side.
                                var anchorViewModel = EdgeSourceAnchors.FirstOrDefault(item => item.GraphEdgeSourceAnchor == graphAnchor);
                                if (anchorViewModel != null)
                                {
                                    anchorViewModel.Deleting();
                                    EdgeSourceAnchors.Remove(anchorViewModel);
                                    ParentGraph.Items.Remove(anchorViewModel);
                                    OnPropertyChanged("EdgeSourceAnchors");
                                }
                            }
                        }
                    }
                    break;
            }
        }

        private void SetName()
        {
            if (IsContainer)
            {
                // A container takes the friendly type name of its root container, stored as both
                // RootContainerName and NodeTypeName; with no root container both stay null.
                if ((Item as DataflowGraph) is DataflowGraph dataflowGraph && dataflowGraph.RootContainer != null)
                {
                    RootContainerName = new ObjectToFriendlyTypeNameConverter().Convert(dataflowGraph.RootContainer, null, null, null) as string;
                    NodeTypeName = RootContainerName;
                }
            }
            else
            {
                // Leaf nodes are named after the friendly type name of the item itself.
                NodeTypeName = new ObjectToFriendlyTypeNameConverter().Convert(Item, null, null, null) as string;
            }
        }

        public string RootContainerName { get; private set; }

        private void SetNodeType()
        {
            if (IsContainer)
            {
                if ((Item as DataflowGraph) is DataflowGraph dataflowGraph && dataflowGraph.RootContainer != null)
                {
                    // For containers the reported type is the root container's type, not
                    // DataflowGraph; with no root container NodeType stays null.
                    this.NodeType = dataflowGraph.RootContainer.GetType();
                }
            }
            else
            {
                this.NodeType = Item.GetType();
            }
        }

        public override void Delete(bool confirm)
        {
            // The base deletion runs first; then the model node's anchor lists are emptied before
            // the node is removed from the graph that holds it.
            base.Delete(confirm);

            GraphNode.EdgeSinkAnchors.Clear();
            GraphNode.EdgeSourceAnchors.Clear();

            GraphNode.Graph.RemoveNode(GraphNode);
        }

        public GraphNode<T> GraphNode { get; private set; }

        public T Item { get { return GraphNode.Item; } }

        public override IFrameworkItem FrameworkItem
        {
            get
            {
                // Containers expose their root container, leaf nodes their item, each only if it
                // is an IFrameworkItem; anything else gives null.
                if (IsContainer)
                {
                    var datflowGraph = (Item as DataflowGraph);

                    if (datflowGraph != null)
                        return datflowGraph.RootContainer as IFrameworkItem;
                }
                else
                    return (Item as IFrameworkItem);

                return null;
            }
        }

        public bool IsRootNode { get { return GraphNode.IsRootNode; } }

        public bool IsLeafNode { get { return GraphNode.IsLeafNode; } }

        public bool IsContainer { get { return Item is DataflowGraph; } }

        public bool IsDescendantOf(GraphNodeViewModel<T> nodeViewModel)
        {
            // The walk starts at this item's parent, so a node is never its own descendant, and a
            // node with no framework item is a descendant of nothing.
            var testedFrameworkItem = nodeViewModel.FrameworkItem;

            var frameworkItem = this.FrameworkItem;

            var parentItem = frameworkItem != null ? frameworkItem.ParentItem : null;

            while (parentItem != null)
            {
                // Matching is by reference along the ParentItem chain of the framework items, not
                // by the view-model tree.
                if (parentItem == testedFrameworkItem)
                    return true;

                parentItem = parentItem.ParentItem;
            }

            return false;
        }

        public bool IsAncestorOf(GraphNodeViewModel<T> nodeViewModel)
        {
            // Defined through IsDescendantOf, so the same framework-item parent chain decides both
            // directions.
            return nodeViewModel.IsDescendantOf(this);
        }

        public Collection<GraphNodeViewModel<T>> GetAllAncestorsAndSelf()
        {
            var items = new Collection<GraphNodeViewModel<T>>();

            ViewModelBase item = this;

            while (item != null)
            {
                // Self comes first, followed by ancestors from the nearest outward.
                items.Add(item as GraphNodeViewModel<T>);

                // Each step climbs two tree levels: from a node to the graph view model holding
                // it, then to that graph's tree parent, which is the container node for a nested
                // graph. The loop ends when that parent is not a node view model, as at the root
                // graph.
                item = item.TreeParent;

                if (item != null)
                    item = item.TreeParent as GraphNodeViewModel<T>;
            }

            return items;
        }

        public List<GraphNodeViewModel<T>> GetAllDescendantsAndSelf()
        {
            var list = new List<GraphNodeViewModel<T>>();

            // Depth-first and pre-order: this node first, then each nested node followed by its
            // own descendants.
            list.Add(this);

            if (NestedGraph != null)
            {
                foreach (var node in NestedGraph.Nodes)
                {
                    list.AddRange(node.GetAllDescendantsAndSelf());
                }
            }

            return list;
        }

        public GraphViewModel<T> NestedGraph { get; private set; }

        private int _zIndex;

        public int ZIndex
        {
            get { return this._zIndex; }
            set
            {
                this._zIndex = value;
                this.OnPropertyChanged("ZIndex");
            }
        }

        public System.Collections.ObjectModel.ObservableCollection<GraphEdgeSinkAnchorViewModel> EdgeSinkAnchors { get; private set; }
        public System.Collections.ObjectModel.ObservableCollection<GraphEdgeSourceAnchorViewModel> EdgeSourceAnchors { get; private set; }

        public void Reparent(Graph<T> newParentGraph)
        {
            // The duplicate is made before Delete, while the item is still in its old graph, and
            // only when the new parent is a DataflowGraph; it is created under that graph's root
            // container.
            var duplicateItem = newParentGraph is DataflowGraph ? FrameworkItem.Duplicate((newParentGraph as DataflowGraph).RootContainer as IFrameworkItem) : null;

            this.Delete(false);

            // With no duplicate, the existing framework item itself is moved to the new graph.
            if(duplicateItem == null && FrameworkItem != null)
                duplicateItem = FrameworkItem;

            // The item is added to the new graph only if it is a T; otherwise the node is deleted
            // and nothing is added.
            T duplicateNodeItem = duplicateItem as T;

            if (duplicateNodeItem != null)
                newParentGraph.AddNode(duplicateNodeItem);
        }
    }
}
