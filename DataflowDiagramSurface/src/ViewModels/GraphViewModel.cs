/*
 * Keeps an observable view-model mirror of a Graph<T> for a diagram surface, creates nodes from
 * dropped types or moves dropped node view models between graphs, and runs a layered auto-layout
 * over nested container graphs. The constructor builds node, edge, item and container collections
 * from the graph, then listens to the graph's Nodes and Edges collections so later model changes
 * add or remove matching view models. Drops hand data between methods through static fields: the
 * drop location, a creating-new-node flag, and a queue of node bounds that CreateNodeViewModel
 * drains as reparented nodes reappear. Auto-layout lays out nested graphs innermost first, so each
 * container is sized to its content before its parent is laid out.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using Microsoft.Msagl;
using Microsoft.Msagl.Splines;
using Microsoft.Msagl.Layout.Layered;
using Ixvatro.Flow.FlowFramework.Dataflow;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Languages.Biml;
using Ixvatro.Languages.Biml.Task;
using Ixvatro.Languages.Biml.Transformation;
using Ixvatro.Languages.Biml.Transformation.Destination;
using Ixvatro.Utility.Collections;
using Ixvatro.Utility.Graph;
using Ixvatro.Windows.Controls.Command;
using Ixvatro.Windows.Controls.Naming;
using Ixvatro.Windows.Controls.ViewModel;
using Point = System.Windows.Point;

namespace DataflowDiagramSurface.ViewModels
{       
    /// <summary>
    /// T is limited to reference types so the reflection path can use an `as T` cast and null
    /// checks on created nodes.
    /// </summary>
    public class GraphViewModel<T> : ViewModelBase where T : class
    {
        /// <summary>
        /// Static, so it is shared by every GraphViewModel&lt;T&gt; with the same T.
        /// PopulateDroppedViewModels fills it and CreateNodeViewModel drains it. Each dequeue takes
        /// the oldest stored bounds, so saved positions are paired with recreated view models
        /// purely by order.
        /// </summary>
        private static readonly Queue<Rect> DroppedGraphNodeBounds = new Queue<Rect>();

        public GraphViewModel(Graph<T> graph, ViewModelBase treeParent, LayoutConstants layoutConstants) : base(treeParent)
        { 
            // Graph must be assigned before InitializeViewModel, which reads Graph.Nodes and
            // Graph.Edges.
            Graph = graph;
            AutoLayout = new DelegateCommand(OnAutoLayout);
            // The zoomed graph starts as this graph itself, so a freshly built surface shows its
            // own level.
            _zoomedGraphViewModel = this;
            RootLayoutConstants = layoutConstants;
            InitializeViewModel();
        }

        /// <summary>
        /// Static flag that is true only while AddNodeOfType's Graph.AddNode call runs. It tells
        /// CreateNodeViewModel to place the node at the drop point rather than dequeue stored
        /// bounds.
        /// </summary>
        private static bool _isCreatingNewNode;
        /// <summary>
        /// Static, so the location recorded by one drop is what every later CreateNodeViewModel or
        /// PopulateDroppedViewModels call reads, whichever instance makes the call.
        /// </summary>
        private static Point _droppedNodeLocation;
        private GraphViewModel<T> _zoomedGraphViewModel;

        private void InitializeViewModel()
        {
            this.Nodes = new ObservableCollection<GraphNodeViewModel<T>>();
            this.Edges = new ObservableCollection<GraphEdgeViewModel<T>>();
            this.Items = new ObservableCollection<GraphItemViewModel>();
            this.Containers = new ObservableCollection<GraphViewModel<T>>();
            // The model receives the Items collection itself, not a copy, so it sees every later
            // add and remove made here.
            this.Graph.SubGraphViewModels = this.Items;

            foreach (var graphNode in this.Graph.Nodes)
            {
                var nodeViewModel = CreateNodeViewModel(graphNode, this);
                Nodes.Add(nodeViewModel);
                Items.Add(nodeViewModel);
                if (nodeViewModel.IsContainer)
                {
                    Containers.Add(nodeViewModel.NestedGraph);
                }
            }
            // The listener is attached only after the initial loop, so nodes that already exist
            // are not wrapped a second time by the handler.
            this.AddWeakEventListener(Graph.Nodes, Nodes_CollectionChanged);

            foreach (var edge in this.Graph.Edges)
            {
                var edgeViewModel = new GraphEdgeViewModel<T>(edge, this);
                Edges.Add(edgeViewModel);
                Items.Add(edgeViewModel);
            }
            this.AddWeakEventListener(Graph.Edges, Edges_CollectionChanged);
        }

        /// <summary>
        /// Tries a dragged Type first, then a dragged node view model. When performDrop is false
        /// the call only reports the effect (Move or None) without changing anything.
        /// newGraphNodeViewModel is set only on a performed type drop.
        /// </summary>
        public DragDropEffects DropDataObject(IDataObject dataObject, bool performDrop, IFrameworkItem parentItem, Point droppedNodeLocation, out GraphNodeViewModel<T> newGraphNodeViewModel)
        {
            // Stored even for a drag-over query. The static value is read later by
            // PopulateDroppedViewModels and CreateNodeViewModel.
            _droppedNodeLocation = droppedNodeLocation;

            var draggedType = GetDraggedType(dataObject);
            if (draggedType != null)
            {
                return OnDragDropType(draggedType, performDrop, parentItem, out newGraphNodeViewModel);
            }

            newGraphNodeViewModel = null;
            var draggedGraphNode = GetDraggedObject<GraphNodeViewModel<T>>(dataObject);
            if (draggedGraphNode != null)
            {
                return OnDragDropGraphNodeViewModel(draggedGraphNode, performDrop);
            }

            return DragDropEffects.None;
        }

        private static Type GetDraggedType(IDataObject dataObject)
        {
            // Reads the data stored under the runtime type class's format name, which holds a Type
            // object. The `as` cast yields null for any other payload.
            return dataObject.GetData("System.RuntimeType") as Type;
        }

        public DragDropEffects OnDragDropType(Type type, bool performDrop, IFrameworkItem parentItem, out GraphNodeViewModel<T> newGraphNodeViewModel)
        {
            newGraphNodeViewModel = null;
            // A type drop needs both a graph that accepts the type and a parent item to pass to
            // the new node's constructor.
            if (CanDropItemOfType(type) == false || parentItem == null)
            {
                return DragDropEffects.None;
            }

            if (performDrop)
            {
                newGraphNodeViewModel = AddNodeOfType(type, parentItem);
            }

            return DragDropEffects.Move;
        }

        /// <summary>
        /// Builds the node through reflection, using a constructor that takes a single
        /// IFrameworkItem, then adds it to the model. It returns the view model that the Nodes
        /// collection handler created for it, or null if none matches.
        /// </summary>
        private GraphNodeViewModel<T> AddNodeOfType(Type type, IFrameworkItem parentItem)
        {
            T newNode = null;
            var constructor = type.GetConstructor(new[] { typeof(IFrameworkItem) });
            if (constructor != null)
            {
                // The `as T` cast yields null when the constructed object is not a T.
                newNode = constructor.Invoke(new object[] {parentItem}) as T;
                InitializeValues(newNode);
            }

            // Graph.AddNode raises the collection change whose handler builds the view model. The
            // lookup that follows expects that view model to exist already, and the flag makes it
            // use the drop location.
            _isCreatingNewNode = true;
            Graph.AddNode(newNode);

            // Matches by reference on the framework item across all items, edges included. The
            // `as` cast filters out anything that is not a node view model.
            var viewModel = Items.FirstOrDefault(item => item.FrameworkItem == newNode) as GraphNodeViewModel<T>;
            if (viewModel != null)
            {
                viewModel.FrameworkItem.ForceNotifyPropertyChanged("PropertyChangeNotificationTarget");
            }
            _isCreatingNewNode = false;

            return viewModel;
        }

        /// <summary>
        /// Gives a new node a generated name and type-specific defaults. The chain is if/else-if,
        /// so at most one branch runs: if a listed type derives from an earlier listed type, only
        /// the earlier branch's defaults apply.
        /// </summary>
        private void InitializeValues(T node)
        {
            if (node is IReferenceableItem referenceableItem)
            {
                // The node has not been added yet, so the count is the number of existing nodes.
                // With 3 nodes in the graph, 4 is passed to the generator.
                referenceableItem.Name = NameGenerator.Generate(referenceableItem as INamedNode, Graph.Nodes.Count + 1);
                if (referenceableItem is AstContainerTaskBaseNode containerTask)
                {
                    containerTask.ConstraintMode = ContainerConstraintMode.Linear;
                }
                else if (referenceableItem is AstRetryContainerTaskNode retryContainerTask)
                {
                    retryContainerTask.RetryCount = 1;
                }
                else if (referenceableItem is AstMergeTaskNode mergeTask)
                {
                    mergeTask.UnspecifiedColumnDefaultUsageType = MergeColumnUsage.Ignore;
                }
                else if (referenceableItem is AstFileSystemTaskNode fileSystemTask)
                {
                    fileSystemTask.Operation = FileSystemTaskOperation.Copy;
                }
                else if (referenceableItem is AstFtpTaskNode ftpTask)
                {
                    ftpTask.Operation = FtpTaskOperation.Receive;
                }
                else if (referenceableItem is AstXmlTaskNode xmlTask)
                {
                    xmlTask.OperationType = XmlTaskOperationType.ValidateXml;
                }
                else if (referenceableItem is AstTransferLoginsTaskNode transferLoginsTask)
                {
                    transferLoginsTask.LoginsToTransfer = TransferLoginsTaskLoginsToTransfer.All;
                }
                else if (referenceableItem is AstBackupDatabaseTaskNode backupDatabaseTask)
                {
                    backupDatabaseTask.BackupAction = BackupDatabaseTaskBackupAction.Database;
                    backupDatabaseTask.DatabaseSelectionMode = MaintenancePlanDatabaseSelectionMode.All;
                }
                else if (referenceableItem is AstCheckDatabaseIntegrityTaskNode checkDatabaseIntegrityTask)
                {
                    checkDatabaseIntegrityTask.DatabaseSelectionMode = MaintenancePlanDatabaseSelectionMode.All;
                }
                else if (referenceableItem is AstReorganizeIndexTaskNode reorganizeIndexTask)
                {
                    reorganizeIndexTask.ObjectSelectionMode = MaintenancePlanObjectSelectionMode.All;
                    reorganizeIndexTask.DatabaseSelectionMode = MaintenancePlanDatabaseSelectionMode.All;
                }
                else if (referenceableItem is AstRebuildIndexTaskNode rebuildIndexTask)
                {
                    rebuildIndexTask.DatabaseSelectionMode = MaintenancePlanDatabaseSelectionMode.All;
                    rebuildIndexTask.ObjectSelectionMode = MaintenancePlanObjectSelectionMode.All;
                }
                else if (referenceableItem is AstUpdateStatisticsTaskNode updateStatisticsTask)
                {
                    updateStatisticsTask.ObjectSelectionMode = MaintenancePlanObjectSelectionMode.All;
                    updateStatisticsTask.DatabaseSelectionMode = MaintenancePlanDatabaseSelectionMode.All;
                }
                else if (referenceableItem is AstShrinkDatabaseTaskNode shrinkDatabaseTask)
                {
                    shrinkDatabaseTask.DatabaseSelectionMode = MaintenancePlanDatabaseSelectionMode.All;
                }
                else if (referenceableItem is AstMergeJoinNode mergeJoinTransform)
                {
                    mergeJoinTransform.JoinType = MergeJoinTransformJoinType.Inner;
                }
                else if (referenceableItem is AstScriptTaskNode scriptTask)
                {
                    // The "N" format writes the GUID as 32 hex digits with no hyphens, so each
                    // created script task gets a distinct project name. Script components use
                    // their own prefix.
                    scriptTask.ProjectCoreName = "ST_" + Guid.NewGuid().ToString("N");
                }
                else if (referenceableItem is AstScriptComponentSourceNode scriptComponentSource)
                {
                    scriptComponentSource.ProjectCoreName = "SC_" + Guid.NewGuid().ToString("N");
                }
                else if (referenceableItem is AstScriptComponentTransformationNode scriptComponentTransformation)
                {
                    scriptComponentTransformation.ProjectCoreName = "SC_" + Guid.NewGuid().ToString("N");
                }
                else if (referenceableItem is AstScriptComponentDestinationNode scriptComponentDestination)
                {
                    scriptComponentDestination.ProjectCoreName = "SC_" + Guid.NewGuid().ToString("N");
                }
            }
        }

        private bool CanDropItemOfType(Type draggedItemType)
        {
            // Any graph that is not a DataflowGraph accepts no drops at all.
            return (Graph is DataflowGraph dataflowGraph && dataflowGraph.CanDropItemOfType(draggedItemType));
        }

        private bool CanDrop(GraphNodeViewModel<T> graphNodeViewModel)
        {
            if (graphNodeViewModel != null)
            {
                var frameworkItem = graphNodeViewModel.FrameworkItem;
                if (frameworkItem != null)
                {
                    // Three conditions must hold. The node's type must be accepted. The node must
                    // not already belong to this graph, since that would not be a move. This graph
                    // must not lie inside the dragged node's nested subtree: dragging container A
                    // onto a graph nested in A finds this graph among A's descendants and is
                    // refused.
                    return (CanDropItemOfType(frameworkItem.GetType()) && graphNodeViewModel.ParentGraph != this && (graphNodeViewModel.NestedGraph == null || !graphNodeViewModel.NestedGraph.GetAllDescendantsAndSelf().Contains(this)));
                }
            }

            return false;
        }

        public DragDropEffects OnDragDropGraphNodeViewModel(GraphNodeViewModel<T> graphNodeViewModel, bool performDrop)
        {
            // Cleared on every call, drag-over queries included, so bounds left from an earlier
            // drop are never consumed by this one.
            DroppedGraphNodeBounds.Clear();
            if (CanDrop(graphNodeViewModel))
            {
                if (performDrop)
                {
                    // Bounds must be captured before Reparent. Reparenting recreates the view
                    // models through CreateNodeViewModel, which dequeues these bounds.
                    PopulateDroppedViewModels(graphNodeViewModel);
                    
                    graphNodeViewModel.Reparent(Graph);
                }

                return DragDropEffects.Move;
            }

            return DragDropEffects.None;
        }

        private static void PopulateDroppedViewModels(GraphNodeViewModel<T> graphNodeViewModel)
        {
            // The dragged node is moved to the drop point before its bounds are captured. Its
            // recreated view model lands there, while its descendants keep their earlier bounds.
            graphNodeViewModel.Left = _droppedNodeLocation.X;
            graphNodeViewModel.Top = _droppedNodeLocation.Y;

            var draggedNodeViewModels = graphNodeViewModel.GetAllDescendantsAndSelf().ToList();
            foreach (var nodeViewModel in draggedNodeViewModels)
            {
                DroppedGraphNodeBounds.Enqueue(nodeViewModel.Bounds);
            }
        }

        [Browsable(false)]
        public ICommand AutoLayout { get; private set; }

        /// <summary>
        /// Collects this graph and every nested graph breadth-first, level by level, then lays them
        /// out in reverse order.
        /// </summary>
        private void OnAutoLayout()
        {
            var layoutOrderedList = new List<GraphViewModel<T>> { this };

            var queue = new Queue<GraphViewModel<T>>();
            foreach (var node in Nodes)
            {
                if (node.NestedGraph != null)
                { 
                    queue.Enqueue(node.NestedGraph);
                }
            }

            while (queue.Count > 0)
            {
                var graphViewModel = queue.Dequeue();
                layoutOrderedList.Add(graphViewModel);
                if (graphViewModel.Nodes != null)
                {
                    foreach (var node in graphViewModel.Nodes)
                    {
                        if (node.NestedGraph != null)
                        { 
                            queue.Enqueue(node.NestedGraph);
                        }
                    }
                }
            }

            // Reversing puts the deepest graphs first. For a root R holding container C, which
            // holds container D, the list R, C, D becomes D, C, R. D is laid out and C's node is
            // resized to fit D's content before C, and then R, are laid out.
            layoutOrderedList.Reverse();
            foreach (var graphViewModel in layoutOrderedList)
            {
                graphViewModel.ApplyCalculatedLayout();
                // Resizes the container node that owns the graph just laid out, so its parent's
                // layout uses the new size.
                graphViewModel.ResizeToInnerNodesBounds();

                foreach (var node in Nodes)
                {
                    node.IsObscuringOrImpersonating = false;
                }
            }
        }

        /// <summary>
        /// Builds an MSAGL geometry graph from the nodes reachable from root nodes and adds edges
        /// in discovery order. It then runs a Sugiyama layered layout and copies the positions back
        /// to the view models. Nodes that no root reaches are not added and keep their positions.
        /// </summary>
        private void ApplyCalculatedLayout()
        {
            var nodeViewModelToMsaglNode = new Dictionary<GraphNode<T>, Microsoft.Msagl.Node>();
            var geometryToNodeViewModel = new Dictionary<Microsoft.Msagl.Node, GraphNode<T>>();
            var geometryGraph = new GeometryGraph();

            var dummyNodeCounter = 0;

            var firstNode = Nodes.FirstOrDefault();
            if (firstNode != null && firstNode.Item is AstTransformationNode)
            {
                // Pipeline component layout is only correct when starting root node is a Transformation type and dummy node in created
                geometryGraph.AddNode(new Microsoft.Msagl.Node("__IXVATRO_DUMMY_NODE" + dummyNodeCounter++, new Ellipse(0, 0, new Microsoft.Msagl.Point())));
            }

            // The breadth-first walk is seeded with the nodes marked as root nodes.
            var queue = new Queue<GraphNodeViewModel<T>>(Nodes.Where(node => node.IsRootNode));
            var visited = new HashSet<GraphNodeViewModel<T>>();
            var edgeViewModelsInQueueOrder = new List<GraphEdgeViewModel<T>>();
            while (queue.Count > 0)
            {
                var nodeViewModel = queue.Dequeue();
                // The node is resized first, so the Width and Height read below are current.
                nodeViewModel.ResizeNode(LayoutConstants);
                // The item text plus a new GUID gives a distinct MSAGL id even when two items
                // render the same text.
                var nodeHash = $"{nodeViewModel.Item}{Guid.NewGuid()}";

                var maxFacingCount = Math.Max(nodeViewModel.LeftFacingSourceAnchorCount, nodeViewModel.RightFacingSourceAnchorCount);
                // Reserves vertical room for edges leaving the busier side. With 3 left-facing and
                // 1 right-facing anchors and an estimated edge height of 20, the extra is (3-1)*20
                // = 40. With one anchor or none the extra is 0, which the next line raises to the
                // source anchor height.
                var extraMultiFacingedEdgeHeight = Math.Max(0, (maxFacingCount - 1)) * LayoutConstants.AutoLayoutEstimatedEdgeHeight;
                extraMultiFacingedEdgeHeight = Math.Max(LayoutConstants.SourceAnchorHeight, extraMultiFacingedEdgeHeight);
                var estimatedHeightWithEdges = nodeViewModel.Height + extraMultiFacingedEdgeHeight;

                // The ellipse radii are half the width and half the estimated height, so the
                // node's box is width by estimated height.
                var node = new Microsoft.Msagl.Node(nodeHash, new Ellipse(nodeViewModel.Width / 2.0, estimatedHeightWithEdges / 2.0, new Microsoft.Msagl.Point()));
                geometryGraph.AddNode(node);
                nodeViewModelToMsaglNode[nodeViewModel.GraphNode] = node;
                geometryToNodeViewModel[node] = nodeViewModel.GraphNode;

                visited.Add(nodeViewModel);

                foreach (var edge in nodeViewModel.GraphNode.OutgoingEdges)
                {
                    // Every sink must have a view model in this graph's Nodes, because First
                    // throws otherwise.
                    var node2 = Nodes.First(item => item.GraphNode == edge.Sink);
                    // Nodes are marked visited when enqueued, so a node with several incoming
                    // edges is queued once. Each edge is still recorded once, under its source.
                    if (!visited.Contains(node2))
                    {
                        queue.Enqueue(node2);
                        visited.Add(node2);
                    }

                    edgeViewModelsInQueueOrder.Add(Edges.First(item => item.Edge == edge));
                }
            }

            // Edges are added only after every reachable node exists, because each MSAGL edge
            // needs both of its node objects.
            foreach (var edgeViewModel in edgeViewModelsInQueueOrder)
            {
                geometryGraph.AddEdge(new Microsoft.Msagl.Edge(nodeViewModelToMsaglNode[edgeViewModel.Source], nodeViewModelToMsaglNode[edgeViewModel.Sink]) { Weight = 1 });
            }

            geometryGraph.LayoutAlgorithmSettings = new SugiyamaLayoutSettings();

            geometryGraph.CalculateLayout();

            // Nodes with no view-model mapping, such as the leading placeholder, are removed
            // before the bounding box is used for translation, so they do not shift the result.
            var dummyNodes = geometryGraph.NodeMap.Values.Where(node => geometryToNodeViewModel.ContainsKey(node) == false).ToList();
            foreach (var dummyNode in dummyNodes)
            {
                geometryGraph.RemoveNode(dummyNode);
            }

            // Shifts the layout so its left and bottom edges sit at zero.
            geometryGraph.Translate(new Microsoft.Msagl.Point(-geometryGraph.BoundingBox.Left, -geometryGraph.BoundingBox.Bottom));

            foreach (var node in geometryGraph.NodeMap.Values)
            {
                if (geometryToNodeViewModel.ContainsKey(node))
                {
                    var rectangle = node.BoundingBox;
                    var graphNode = geometryToNodeViewModel[node];
                    var graphNodeViewModel = Nodes.FirstOrDefault(item => item.GraphNode == graphNode);
                    if (graphNodeViewModel != null)
                    {
                        // MSAGL's y axis grows upward while WPF's grows downward, so Top is
                        // measured down from the box's top. With a box top of 300 and a node top
                        // of 250, the node's Top becomes 50.
                        graphNodeViewModel.Top = geometryGraph.BoundingBox.Top - rectangle.Top;
                        graphNodeViewModel.Left = rectangle.Left;
                    }
                }
            }

            foreach (var nodeViewModel in Nodes)
            {
                // Anchor positions depend on node positions, so every node is recalculated after
                // the move.
                nodeViewModel.RecalculateAnchors();
            }

            // Converts the MSAGL box into a WPF Rect for the handlers of AutoLayoutExecuted.
            var boundsRectangle = new Rect(geometryGraph.BoundingBox.Left, geometryGraph.BoundingBox.Top, geometryGraph.BoundingBox.Width, geometryGraph.BoundingBox.Height);
            OnAutoLayoutExecuted(new GraphViewModelAutoLayoutExecutedEventArgs(boundsRectangle));
        }

        /// <summary>
        /// Sizes the container node that owns this graph to fit its nodes. Root graphs, whose tree
        /// parent is not a node view model, are left as they are.
        /// </summary>
        private void ResizeToInnerNodesBounds()
        {
            // A default Rect sits at the origin with zero size, so the union always includes
            // (0,0). Nodes spanning Y from 20 to 80 give a height of 80, not 60.
            var rectangle = new Rect();
            foreach (var node in Nodes)
            {
                rectangle.Union(node.Bounds);
            }

            if (TreeParent is GraphNodeViewModel<T> graphNodeViewModel)
            {
                if (Nodes.Count == 0)
                {
                    graphNodeViewModel.Height = LayoutConstants.MinimumContainerHeight;
                    graphNodeViewModel.Width = LayoutConstants.MinimumContainerWidth;
                    return;
                }

                // With content height 200, header height 30 and padding 10, the height becomes the
                // larger of the minimum and 240.
                graphNodeViewModel.Height = Math.Max(LayoutConstants.MinimumContainerHeight, rectangle.Height + LayoutConstants.AutoLayoutApproximateHeaderHeight + LayoutConstants.ExpandedListBoxItemBoundsHeightPadding);
                graphNodeViewModel.Width = Math.Max(LayoutConstants.MinimumContainerWidth, rectangle.Width + LayoutConstants.AutoLayoutContainerWidthPadding);
            }
        }

        public event EventHandler<GraphViewModelAutoLayoutExecutedEventArgs> AutoLayoutExecuted;

        protected virtual void OnAutoLayoutExecuted(GraphViewModelAutoLayoutExecutedEventArgs e)
        {
            AutoLayoutExecuted?.Invoke(this, e);
        }

        /// <summary>
        /// Chooses one of three placements. A node created by a type drop goes at the drop point. A
        /// node recreated after a move takes the next stored bounds, size included. Otherwise the
        /// view model keeps its defaults.
        /// </summary>
        private static GraphNodeViewModel<T> CreateNodeViewModel(GraphNode<T> graphNode, ViewModelBase parent)
        {
            Rect? storedRectangle = null;
            // Dequeues only when bounds are waiting, so an ordinary model-side add with an empty
            // queue consumes nothing.
            if (_isCreatingNewNode == false && DroppedGraphNodeBounds.Count > 0)
            {
                storedRectangle = DroppedGraphNodeBounds.Dequeue();
            }

            var nodeViewModel = new GraphNodeViewModel<T>(graphNode, parent);
            if (_isCreatingNewNode)
            {
                nodeViewModel.Left = _droppedNodeLocation.X;
                nodeViewModel.Top = _droppedNodeLocation.Y;
            }
            else if (storedRectangle.HasValue)
            {
                var nonNullRectangle = storedRectangle.Value;
                nodeViewModel.Left = nonNullRectangle.Left;
                nodeViewModel.Top = nonNullRectangle.Top;
                nodeViewModel.Width = nonNullRectangle.Width;
                nodeViewModel.Height = nonNullRectangle.Height;
            }

            return nodeViewModel;
        }

        public override void Delete(bool confirm)
        {
            base.Delete(confirm);

            // Removes nodes last to first, so index i stays valid while the collection shrinks.
            // Each removal goes through Nodes_CollectionChanged, which also deletes nested
            // container graphs.
            for (var i = Graph.Nodes.Count - 1; i >= 0; i--)
            {
                Graph.RemoveNode(Graph.Nodes.ElementAt(i));
            }

            if (Graph is DataflowGraph dataflowGraph)
            {
                dataflowGraph.Dispose();
            }

            // Graph is null after this, so the instance should not be used to reach the model
            // again.
            Graph = null;
        }

        public GraphNodeViewModel<T> GetGraphNodeViewModel(GraphNode<T> graphNode)
        {
            return Nodes.FirstOrDefault(item => item.GraphNode == graphNode);
        }

        /// <summary>
        /// Searches depth-first, checking a node's nested graph before its later siblings, and
        /// returns the first match or null.
        /// </summary>
        public GraphNodeViewModel<T> GetGraphNodeViewModel(IFrameworkItem frameworkItem)
        {
            foreach (var nodeViewModel in this.Nodes)
            {
                if (nodeViewModel.FrameworkItem == frameworkItem)
                {
                    return nodeViewModel;
                }
                else
                {
                    if (nodeViewModel.NestedGraph != null)
                    {
                        var nodeViewModelInNestedGraph = nodeViewModel.NestedGraph.GetGraphNodeViewModel(frameworkItem);
                        if (nodeViewModelInNestedGraph != null)
                        {
                            return nodeViewModelInNestedGraph;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Climbs alternately from the owning node view model to that node's parent graph. The list
        /// starts with this graph and ends with the root, which RootGraph takes as Last.
        /// </summary>
        public List<GraphViewModel<T>> GetGraphsToRoot()
        {
            var graphsToRoot = new List<GraphViewModel<T>> { this };
            var currentTreeParent = TreeParent as GraphNodeViewModel<T>;
            while (currentTreeParent != null)
            {
                var graphViewModel = currentTreeParent.TreeParent as GraphViewModel<T>;
                if (graphViewModel != null)
                {
                    graphsToRoot.Add(graphViewModel);
                    currentTreeParent = graphViewModel.TreeParent as GraphNodeViewModel<T>;
                }
            }

            return graphsToRoot;
        }

        /// <summary>
        /// Pre-order recursion: each graph comes before the graphs nested in its nodes.
        /// </summary>
        public List<GraphViewModel<T>> GetAllDescendantsAndSelf()
        {
            var descendantGraphsAndSelf = new List<GraphViewModel<T>>();
            descendantGraphsAndSelf.Add(this);
            foreach (var nodeViewModel in this.Nodes)
            {
                if (nodeViewModel.NestedGraph != null)
                {
                    descendantGraphsAndSelf.AddRange(nodeViewModel.NestedGraph.GetAllDescendantsAndSelf());
                }
            }

            return descendantGraphsAndSelf;
        }

        /// <summary>
        /// Returns the container node whose nested graph is the given graph, searching depth-first,
        /// or null if no such node exists.
        /// </summary>
        public GraphNodeViewModel<T> GetDescendentGraphNodeWithNestedGraphOf(GraphViewModel<T> graphViewModel)
        {
            foreach (var nodeViewModel in Nodes)
            {
                if (nodeViewModel.NestedGraph == graphViewModel)
                {
                    return nodeViewModel;
                }

                if (nodeViewModel.NestedGraph != null)
                {
                    var descendantNodeViewModel = nodeViewModel.NestedGraph.GetDescendentGraphNodeWithNestedGraphOf(graphViewModel);
                    if (descendantNodeViewModel != null)
                    {
                        return descendantNodeViewModel;
                    }
                }
            }

            return null;
        }

        public Rect BoundingBox
        {
            get
            {
                // As in ResizeToInnerNodesBounds, the starting Rect sits at the origin, so the box
                // always reaches (0,0).
                Rect rect = new Rect();
                foreach (var nodeViewModel in this.Nodes)
                { 
                    rect.Union(new Rect(nodeViewModel.Left, nodeViewModel.Top, nodeViewModel.Width, nodeViewModel.Height));
                }

                return new Rect(rect.X, rect.Y, rect.Width, rect.Height);
            }
        }

        public LayoutConstants RootLayoutConstants { get; set; }
        /// <summary>
        /// Only the root's RootLayoutConstants are read, so values set on nested graphs have no
        /// effect here. Each access walks up to the root.
        /// </summary>
        public LayoutConstants LayoutConstants => RootGraph.RootLayoutConstants;

        public Graph<T> Graph { get; private set; }

        public GraphViewModel<T> RootGraph => GetGraphsToRoot().Last();

        public ObservableCollection<GraphNodeViewModel<T>> Nodes { get; private set; }
        public ObservableCollection<GraphEdgeViewModel<T>> Edges { get; private set; }
        public ObservableCollection<GraphItemViewModel> Items { get; private set; }
        public ObservableCollection<GraphViewModel<T>> Containers { get; private set; }

        public GraphViewModel<T> ZoomedGraphViewModel
        {
            get => _zoomedGraphViewModel;
            set
            {
                // Raises the notification only when the reference actually changes.
                if (_zoomedGraphViewModel != value)
                {
                    _zoomedGraphViewModel = value;
                    OnPropertyChanged(nameof(ZoomedGraphViewModel));
                }
            }
        }

        /// <summary>
        /// Mirrors model-side node adds and removes into Nodes, Items and Containers. Other
        /// actions, such as Replace, Move and Reset, are ignored.
        /// </summary>
        private void Nodes_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                {
                    foreach (var item in e.NewItems)
                    {
                        if (item is GraphNode<T> graphNode)
                        {
                            var nodeViewModel = CreateNodeViewModel(graphNode, this);
                            Nodes.Add(nodeViewModel);
                            Items.Add(nodeViewModel);
                            if (nodeViewModel.IsContainer)
                            {
                                Containers.Add(nodeViewModel.NestedGraph);
                            }
                        }
                    }
                    break;
                }
                case NotifyCollectionChangedAction.Remove:
                {
                    foreach (var item in e.OldItems)
                    {
                        if (item is GraphNode<T> graphNode)
                        {
                            var nodeViewModel = Nodes.FirstOrDefault(nodeViewModelItem => nodeViewModelItem.GraphNode == graphNode);
                            if (nodeViewModel != null)
                            {
                                // The view model is told it is being deleted before leaving the
                                // collections. A container also deletes its nested graph without
                                // confirmation, which recursively removes the nested nodes.
                                nodeViewModel.Deleting();
                                Nodes.Remove(nodeViewModel);
                                Items.Remove(nodeViewModel);
                                if (nodeViewModel.IsContainer)
                                {
                                    nodeViewModel.NestedGraph.Delete(false);
                                    Containers.Remove(nodeViewModel.NestedGraph);
                                }

                                // The node's anchor lists are emptied after its view model is
                                // gone.
                                nodeViewModel.GraphNode.EdgeSinkAnchors.Clear();
                                nodeViewModel.GraphNode.EdgeSourceAnchors.Clear();
                            }
                        }
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Mirrors model-side edge adds and removes into Edges and Items. As with nodes, other
        /// collection actions are ignored.
        /// </summary>
        private void Edges_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                {
                    foreach (var item in e.NewItems)
                    {
                        if (item is GraphEdge<T> graphEdge)
                        {
                            var edgeViewModel = new GraphEdgeViewModel<T>(graphEdge, this);
                            Edges.Add(edgeViewModel);
                            Items.Add(edgeViewModel);
                        }
                    }
                    break;
                }
                case NotifyCollectionChangedAction.Remove:
                {
                    foreach (var item in e.OldItems)
                    {
                        if (item is GraphEdge<T> graphEdge)
                        {
                            var edgeViewModel = Edges.FirstOrDefault(edgeViewModelItem => edgeViewModelItem.Edge == graphEdge);
                            if (edgeViewModel != null)
                            {
                                edgeViewModel.Deleting();
                                Edges.Remove(edgeViewModel);
                                Items.Remove(edgeViewModel);
                            }
                        }
                    }
                    break;
                }
            }
        }
    }
}
