/*
 * Hosts a diagram of dataflow nodes and edges in a list box laid out on a canvas; container nodes
 * hold nested surfaces of the same type, so the visual tree repeats list box, item, list box down
 * through each level. Thumb drags resize a node's list box item, and each resize pushes outward:
 * an enclosing container grows to fit, or the root surface grows or shrinks inside its scroll
 * viewer. After each resize step, hit tests flag nodes that fully contain, or sit fully inside, a
 * node that is neither their ancestor nor their descendant. Dragging from an anchor draws a
 * direction line and auto-scrolls; on release, a hit test picks a sibling target node and an edge
 * is added or relocated once a cancellable bubbling preview event allows it. Anchor drags run in
 * the order mouse down (captures the mouse and records the starting anchor), move, then up; thumb
 * drags must start with ThumbDragStarted, which caches the child bounding box that resizing reads.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using DataflowDiagramSurface.ViewModels;
using Ixvatro.Flow.FlowFramework.Dataflow;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Languages.Biml.Transformation;
using Ixvatro.Utility.Graph;
using Ixvatro.Windows.Controls;
using Point = System.Windows.Point;
using Label = System.Windows.Controls.Label;
using DataflowDiagramSurface.Behaviors;
using DataflowDiagramSurface.Helpers;

namespace DataflowDiagramSurface
{
    /// <summary>
    /// The DataflowSurface class provides the surface for displaying and manipulating graph components.
    /// The diagram surface contains the graph's nodes, edges, edge anchors, and labels.
    /// </summary>
    public partial class DataflowSurface : UserControl
    {
        /// <summary>
        /// Anchor the current edge drag started from. It is set on mouse down (to the pressed sink
        /// anchor for a sink drag) and read on mouse up by the sibling test, AddEdge and
        /// ReplaceEdge. Nothing here resets it, so it keeps the last drag's anchor until the next
        /// mouse down.
        /// </summary>
        private GraphEdgeAnchorViewModel _graphEdgeSourceAnchorViewModel;
        /// <summary>
        /// Edge whose sink anchor matches the anchor pressed in
        /// OnSinkAnchorGridMouseLeftButtonDown; a sink drag only proceeds when this lookup finds an
        /// edge.
        /// </summary>
        private GraphEdgeViewModel<IDataflowItem> _graphEdgeViewModelBeingMoved;
        /// <summary>
        /// Width of the child bounding box from the previous horizontal shrink pass. The shrink
        /// clears the explicit width only when the viewport width is below this value; it starts at
        /// 0, so the first pass can never clear.
        /// </summary>
        private double _prevSurfaceItemsBoundingBoxWidth;
        /// <summary>
        /// Height from the previous vertical shrink pass, padding included. Example: previous 1000,
        /// usable viewer height 890, children 620 → 620 ≤ 890 and 890 &lt; 1000, so the explicit
        /// height is cleared.
        /// </summary>
        private double _prevSurfaceItemsBoundingBoxHeight;

        /// <summary>The PreviewAddEdgeEvent is raised before a new edge is added to the graph.</summary>
        public static readonly RoutedEvent PreviewAddEdgeEvent;

        /// <summary>The PreviewRelocateEdgeEvent is raised before an edge is relocated in the graph.</summary>
        public static readonly RoutedEvent PreviewRelocateEdgeEvent;

        /// <summary>Automatically initializes the static fields of this class.</summary>
        static DataflowSurface()
        {
            // Registered as bubbling, so handlers on any ancestor, including an outer surface that
            // hosts this one, can see the request and set Cancel before the graph changes.
            PreviewAddEdgeEvent = EventManager.RegisterRoutedEvent(nameof(PreviewAddEdge), RoutingStrategy.Bubble, typeof(AddEdgeRoutedEventHandler), typeof(DataflowSurface));
            // Same pattern for relocation; OnPreviewRelocateEdge raises it and only relocates the
            // edge when no handler set Cancel.
            PreviewRelocateEdgeEvent = EventManager.RegisterRoutedEvent(nameof(PreviewRelocateEdge), RoutingStrategy.Bubble, typeof(RelocateEdgeRoutedEventHandler), typeof(DataflowSurface));
        }

        public DataflowSurface()
        {
            // InitializeComponent must run first because it creates the named elements (listBox,
            // directionLine) that the methods below use.
            InitializeComponent();
            // Overrides the property's false initializer, so every surface starts at true;
            // ScrollItemIntoView lowers it only around its own BringIntoView call.
            SwallowBringIntoView = true;
        }

        /// <summary>Raised before a new edge is added to the graph.</summary>
        public event AddEdgeRoutedEventHandler PreviewAddEdge
        {
            // Handlers are kept by the routed event system rather than a delegate field, so
            // RaiseEvent in the preview helpers reaches them as the event bubbles.
            add { AddHandler(PreviewAddEdgeEvent, value); }
            remove { RemoveHandler(PreviewAddEdgeEvent, value); }
        }
        
        /// <summary>Raised before an edge is relocated in the graph.</summary>
        public event RelocateEdgeRoutedEventHandler PreviewRelocateEdge
        {
            add { AddHandler(PreviewRelocateEdgeEvent, value); }
            remove { RemoveHandler(PreviewRelocateEdgeEvent, value); }
        }

        /// <summary>The CachedDragEffects property provides a cache to temporary store the DragOver event arguments..</summary>
        public object CachedDragEffects { get; set; }

        /// <summary>The DragPoint property provides the x, y coordinates of a drop on the graph.</summary>
        public Point? DragPoint { get; set; }

        /// <summary>The DragLeft property provides the x coordinate of a drop on the graph.</summary>
        public double DragLeft { get; set; }

        /// <summary>The DragTop property provides the y coordinate of a drop on the graph.</summary>
        public double DragTop { get; set; }

        /// <summary>
        /// Union of the child node bounds of the item being resized, captured once by
        /// SetListBoxItemsBoundingBox at drag start. ResizeListBoxItem uses it as the floor for
        /// shrinking, so it reflects the children as they were when the drag began.
        /// </summary>
        public Rect ListBoxItemsBoundingBox { get; set; }

        /// <summary>
        /// Lowered to false only for the duration of ScrollItemIntoView's BringIntoView call, then
        /// restored to true.
        /// </summary>
        public bool SwallowBringIntoView { get; set; } = false;

        /// <summary>
        /// Its LayoutConstants supply every padding, minimum size and scroll setting used here.
        /// Most sizing and scrolling methods read it without a null check, and
        /// OnGraphViewModelChanged reads it too, so it has to be set before GraphViewModel and
        /// before any resize or anchor drag.
        /// </summary>
        public GraphTemplateSelector GraphTemplateSelector
        {
            get { return (GraphTemplateSelector)GetValue(GraphTemplateSelectorProperty); }
            set { SetValue(GraphTemplateSelectorProperty, value); }
        }

        public IPersistedGraphLayoutManager PersistedGraphLayoutManager
        {
            get { return (IPersistedGraphLayoutManager)GetValue(PersistedGraphLayoutManagerProperty); }
            set { SetValue(PersistedGraphLayoutManagerProperty, value); }
        }

        /// <summary>
        /// Accessor for the attached CollapsedExpanderHeight value; it throws ArgumentNullException
        /// on a null element instead of failing inside GetValue.
        /// </summary>
        public static double GetCollapsedExpanderHeight(DependencyObject element)
        {
            if (element == null)
            {
                throw new ArgumentNullException(nameof(element));
            }

            return (double)element.GetValue(CollapsedExpanderHeightProperty);
        }
        /// <summary>
        /// Setting the value triggers OnCollapsedExpanderHeightPropertyChanged, which is what
        /// forwards it to the node view model.
        /// </summary>
        public static void SetCollapsedExpanderHeight(DependencyObject element, double value)
        {
            if (element == null)
            {
                throw new ArgumentNullException(nameof(element));
            }

            element.SetValue(CollapsedExpanderHeightProperty, value);
        }
        /// <summary>
        /// Acts only when the attached value is on a Grid named "Header" whose DataContext is a
        /// node view model; it copies the new value into CollapsedHeight. Any other element, or a
        /// header without such a DataContext, is ignored silently.
        /// </summary>
        private static void OnCollapsedExpanderHeightPropertyChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            if (o is not Grid headerGrid)
                return;

            if (headerGrid.Name == "Header")
            {
                GraphNodeViewModel<IDataflowItem> graphNodeViewModel = headerGrid.DataContext as GraphNodeViewModel<IDataflowItem>;
                if (graphNodeViewModel is not null)
                {
                    graphNodeViewModel.CollapsedHeight = (double)e.NewValue;
                }
            }
        }

        public IFrameworkItem Container
        {
            get { return (IFrameworkItem)GetValue(ContainerProperty); }
            set { SetValue(ContainerProperty, value); }
        }

        public GraphViewModel<IDataflowItem> GraphViewModel
        {
            get { return (GraphViewModel<IDataflowItem>)GetValue(GraphViewModelProperty); }
            set { SetValue(GraphViewModelProperty, value); }
        }

        /// <summary>
        /// Moves the AutoLayoutExecuted subscription from the old view model to the new one, so
        /// only the current graph triggers UpdateRootSurfaceSize and a replaced view model stops
        /// calling into this surface. It also copies this surface's layout constants into the new
        /// view model.
        /// </summary>
        private static void OnGraphViewModelChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            if (o is not DataflowSurface view)
                return;

            if (e.OldValue is GraphViewModel<IDataflowItem> oldViewModel)
            {
                oldViewModel.AutoLayoutExecuted -= view.OnAutoLayoutExecuted;
            }

            if (e.NewValue is GraphViewModel<IDataflowItem> newViewModel)
            {
                newViewModel.AutoLayoutExecuted += view.OnAutoLayoutExecuted;
                // Reads GraphTemplateSelector directly, so the selector must already be assigned
                // when GraphViewModel is set.
                newViewModel.RootLayoutConstants = view.GraphTemplateSelector.LayoutConstants;
            }
        }

        public GraphItemViewModel SelectedGraphItem
        {
            get { return (GraphItemViewModel)GetValue(SelectedGraphItemProperty); }
            set { SetValue(SelectedGraphItemProperty, value); }
        }

        /// <summary>Specifies relative stacking order at the same level..</summary>
        public int ZIndex
        {
            // Each overlap evaluation raises this value by one and stamps it onto the node and its
            // ancestors. Example: 4 becomes 5, so the node chain touched last stacks above chains
            // evaluated earlier.
            get { return (int)GetValue(ZIndexProperty); }
            set { SetValue(ZIndexProperty, value); }
        }

        /// <summary>Provides the event when the selected node/edge changed.</summary>
        public event EventHandler SelectedNodeChanging;

        /// <summary>The ZIndexProperty DependencyProperty identifies the ZIndex dependency property.</summary>
        public static readonly DependencyProperty ZIndexProperty = DependencyProperty.Register(nameof(ZIndex), typeof(int), typeof(DataflowSurface));

        /// <summary>The GraphViewModelProperty DependencyProperty identifies the GraphViewModel dependency property.</summary>
        public static readonly DependencyProperty GraphViewModelProperty = DependencyProperty.Register(nameof(GraphViewModel), typeof(GraphViewModel<IDataflowItem>), typeof(DataflowSurface), new FrameworkPropertyMetadata(OnGraphViewModelChanged));

        /// <summary>The SelectedGraphItemProperty DependencyProperty identifies the SelectedGraphItem dependency property.</summary>
        public static readonly DependencyProperty SelectedGraphItemProperty = DependencyProperty.Register(nameof(SelectedGraphItem), typeof(GraphItemViewModel), typeof(DataflowSurface));

        /// <summary>
        /// Attached property with a default of 0.0. The change callback forwards new values only
        /// for header grids, as described on OnCollapsedExpanderHeightPropertyChanged.
        /// </summary>
        public static readonly DependencyProperty CollapsedExpanderHeightProperty =
            DependencyProperty.RegisterAttached("CollapsedExpanderHeight", typeof(double),
            typeof(DataflowSurface), new PropertyMetadata(0.0, OnCollapsedExpanderHeightPropertyChanged));

        public static readonly DependencyProperty ContainerProperty = DependencyProperty.Register(nameof(Container), typeof(IFrameworkItem), typeof(DataflowSurface));

        public static readonly DependencyProperty GraphTemplateSelectorProperty = DependencyProperty.Register(nameof(GraphTemplateSelector), typeof(GraphTemplateSelector), typeof(DataflowSurface));

        public static readonly DependencyProperty PersistedGraphLayoutManagerProperty = DependencyProperty.Register(nameof(PersistedGraphLayoutManager), typeof(IPersistedGraphLayoutManager), typeof(DataflowSurface));

        /// <summary>
        /// A surface is the root when no DataflowSurface lies above it in the visual tree. Nested
        /// surfaces sit inside container nodes, so each of them has one.
        /// </summary>
        public static bool IsRootDataflowSurface(DataflowSurface dataflowSurface)
        {
            // A root surface (grid view template surface) will not have an ancestor that is a dataflow surface.
            DataflowSurface ancestorDataflowSurface = dataflowSurface.GetVisualTreeAncestor<DataflowSurface>();
            if (ancestorDataflowSurface is not null)
                return false;

            return true;
        }

        /// <summary>
        /// Climbs ListBoxItem ancestors until none is left, so nested containers resolve to the
        /// top-level node's item. Example: node in container B in container A returns A's item; an
        /// item with no ListBoxItem ancestor is returned as is.
        /// </summary>
        private static ListBoxItem GetOutermostListBoxItem(ListBoxItem listBoxItem)
        {
            ListBoxItem outermostListBoxItem = listBoxItem;
            bool parentListBoxItemExists;

            do
            {
                ListBoxItem parentListBoxItem = outermostListBoxItem.GetVisualTreeAncestor<ListBoxItem>();
                parentListBoxItemExists = (parentListBoxItem is not null);
                if (parentListBoxItemExists)
                {
                    outermostListBoxItem = parentListBoxItem;
                }
            }
            while (parentListBoxItemExists);

            return outermostListBoxItem;
        }

        /// <summary>
        /// Goes from the outermost item to the Canvas that holds it and then to the surface above
        /// that canvas. It returns null as soon as a step finds no ancestor.
        /// </summary>
        private static DataflowSurface GetRootDataflowSurface(ListBoxItem listBoxItem)
        {
            ListBoxItem outermostListBoxItem = GetOutermostListBoxItem(listBoxItem);
            if (outermostListBoxItem is null)
                return null;

            Canvas canvas = outermostListBoxItem.GetVisualTreeAncestor<Canvas>();
            if (canvas is null)
                return null;

            DataflowSurface dataflowSurface = canvas.GetVisualTreeAncestor<DataflowSurface>();
            if (dataflowSurface is null)
                return null;

            return dataflowSurface;
        }

        public static ScrollViewer GetRootScrollViewer(DataflowSurface rootDataflowSurface)
        {
            // The first scroll viewer ancestor of the root surface will always be the scroll viewer that defines the boundaries of the root surface.
            return rootDataflowSurface.GetVisualTreeAncestor<ScrollViewer>();
        }

        /// <summary>
        /// Measures the children of the list box that holds the item, adds height padding, and
        /// compares the result with the scroll viewer height minus a constant. There are three
        /// outcomes: clear the explicit height and let layout size the surface, pin the height to
        /// the children, or leave it unchanged when the children fit but the viewer is not smaller
        /// than the previous pass. Example with a previous value of 500, children 620 and viewer
        /// 890: neither branch runs.
        /// </summary>
        private void VerticallyShrinkSurface(DataflowSurface rootSurface, ScrollViewer scrollViewer, ListBoxItem listBoxItem)
        {
            ListBox containingListBox = listBoxItem.GetVisualTreeAncestor<ListBox>();
            Rect listBoxItemsBoundingBox = GetListBoxItemsBoundingBox(containingListBox);
            // The padding is added before both comparisons and before the value is saved, so
            // _prevSurfaceItemsBoundingBoxHeight always includes it.
            listBoxItemsBoundingBox.Height += GraphTemplateSelector.LayoutConstants.ExpandedListBoxItemBoundsHeightPadding;

            // If the rootSurface.ActualHeight is equal to the scrollViewer.ViewportHeight then the rootSurface will always have the smallest possible height while still fitting within its boundaries.
            // If there is any horizontal scrolling, the viewport height will be smaller by the height difference of HorizontalScrollBar Visibility.Visible versus Visibility.Hidden.
            // So rather than trying to shrink the surface height right to the edge within its boundaries, we subtract a layout constant to capture the height difference.
            double scrollViewerHeight = scrollViewer.ActualHeight - GraphTemplateSelector.LayoutConstants.HeightDifferenceOfScrollContentPresenterAndCanvasHeight;

            if ((listBoxItemsBoundingBox.Height <= scrollViewerHeight) && (scrollViewerHeight < _prevSurfaceItemsBoundingBoxHeight))
            {
                // Use automatic layout resizing.
                rootSurface.ClearValue(HeightProperty);
            }
            else if (listBoxItemsBoundingBox.Height >= scrollViewerHeight)
            {
                // Since the manual resizing has gone over / under the threshold, use a manual height.
                rootSurface.SetCurrentValue(HeightProperty, listBoxItemsBoundingBox.Height);
            }

            // Saved for the next call's comparison, even when neither branch changed the height.
            _prevSurfaceItemsBoundingBoxHeight = listBoxItemsBoundingBox.Height;
        }

        /// <summary>
        /// Horizontal counterpart of VerticallyShrinkSurface, with one difference: no padding is
        /// added to the children's width before the comparisons or before the value is saved.
        /// </summary>
        private void HorizontallyShrinkSurface(DataflowSurface rootSurface, ScrollViewer scrollViewer, ListBoxItem listBoxItem)
        {
            ListBox containingListBox = listBoxItem.GetVisualTreeAncestor<ListBox>();
            // The bounding box starts from a zero rectangle at the origin, so its Width is the
            // right edge of the farthest child and not only the span of the children.
            Rect listBoxItemsBoundingBox = GetListBoxItemsBoundingBox(containingListBox);

            // If the rootSurface.ActualWidth is equal to the scrollViewer.ViewportWidth then the rootSurface will always have the smallest possible width while still fitting within its boundaries.
            // If there is any vertical scrolling, the viewport width will be smaller by the width difference of VerticalScrollBar Visibility.Visible versus Visibility.Hidden.
            // So rather than trying to shrink the surface width right to the edge within its boundaries, we subtract a layout constant to capture the width difference.
            double scrollViewerWidth = scrollViewer.ActualWidth - GraphTemplateSelector.LayoutConstants.WidthDifferenceOfScrollContentPresenterAndCanvasWidth;

            if ((listBoxItemsBoundingBox.Width <= scrollViewerWidth) && (scrollViewerWidth < _prevSurfaceItemsBoundingBoxWidth))
            {
                // Use automatic layout resizing.
                rootSurface.ClearValue(WidthProperty);
            }
            else if (listBoxItemsBoundingBox.Width >= scrollViewerWidth)
            {
                // Since the manual resizing has gone over / under the threshold, use a manual width.
                rootSurface.SetCurrentValue(WidthProperty, listBoxItemsBoundingBox.Width);
            }

            // Saved for the next call; as with height, it is saved even when the width was left as
            // is.
            _prevSurfaceItemsBoundingBoxWidth = listBoxItemsBoundingBox.Width;
        }

        /// <summary>
        /// Fits the root surface around one item, one axis at a time. Its far edge plus padding is
        /// compared with the surface's actual size: a shortfall grows the surface by exactly that
        /// amount, and a surplus hands over to the shrink helpers. It returns early when no root
        /// surface or scroll viewer is found.
        /// </summary>
        public void UpdateRootSurfaceSize(ListBoxItem listBoxItem, double leftPosition, double topPosition)
        {
            DataflowSurface rootSurface = GetRootDataflowSurface(listBoxItem);
            if (rootSurface is null)
                return;

            ScrollViewer scrollViewer = GetRootScrollViewer(rootSurface);
            if (scrollViewer is null)
                return;

            #region Calculating the height of root surface.
            // Uses the item's explicit Height. If that is NaN (unset), the difference is NaN, both
            // comparisons below are false, and the height is left unchanged. Example: top 500,
            // height 100, padding 40 → 640; surface 600 → −40 → new height 640.
            double listBoxItemsHeight = topPosition + listBoxItem.Height + GraphTemplateSelector.LayoutConstants.ExpandedListBoxItemBoundsHeightPadding;
            double surfaceToListBoxItemsHeightDifference = rootSurface.ActualHeight - listBoxItemsHeight;
            if (surfaceToListBoxItemsHeightDifference < 0)
            {
                // Added the ExpandedListBoxItemBoundsHeightPadding so that the next item added near the edge does not cause an immediate expansion also.
                double newHeight = rootSurface.ActualHeight + Math.Abs(surfaceToListBoxItemsHeightDifference);
                // SetCurrentValue changes the value without removing any binding or style setter
                // on Height.
                rootSurface.SetCurrentValue(HeightProperty, newHeight);
            }
            else if (surfaceToListBoxItemsHeightDifference > 0)
            {
                // always shrink right away, no point in having a large blank area in rootSurface.
                VerticallyShrinkSurface(rootSurface, scrollViewer, listBoxItem);
            }
            #endregion
            #region Calculating the width of root surface.
            // Same calculation for width. Example: left 300, width 200, padding 30 → 530; surface
            // 480 → −50 → new width 530. An exact fit (difference 0) leaves the width untouched.
            double listBoxItemsWidth = leftPosition + listBoxItem.Width + GraphTemplateSelector.LayoutConstants.ExpandedListBoxItemBoundsWidthPadding;
            double surfaceToListBoxItemsWidthDifference = rootSurface.ActualWidth - listBoxItemsWidth;
            if (surfaceToListBoxItemsWidthDifference < 0)
            {
                // Added the ExpandedListBoxItemBoundsWidthPadding so that the next item added near the edge does not cause an immediate expansion also.
                double newWidth = rootSurface.ActualWidth + Math.Abs(surfaceToListBoxItemsWidthDifference);
                rootSurface.SetCurrentValue(WidthProperty, newWidth);
            }
            else if (surfaceToListBoxItemsWidthDifference > 0)
            {
                // always shrink right away, no point in having a large blank area in rootSurface.
                HorizontallyShrinkSurface(rootSurface, scrollViewer, listBoxItem);
            }
            #endregion
        }

        /// <summary>
        /// Refits this surface when it is the root, using all of its items at once;
        /// OnAutoLayoutExecuted calls it after auto layout. Unlike the per-item overload, it
        /// compares against the scroll viewer's size: overflow pins the surface to the children's
        /// extent, and anything that fits clears the explicit size.
        /// </summary>
        public void UpdateRootSurfaceSize()
        {
            if (!IsRootDataflowSurface(this))
                return;

            ScrollViewer scrollViewer = GetRootScrollViewer(this);
            if (scrollViewer is null)
                return;

            // listBox is this surface's own item host. The box includes the origin, so Top is 0
            // whenever all nodes have non-negative positions, and Top + Height is the bottom edge.
            Rect bounds = GetListBoxItemsBoundingBox(listBox);

            #region Calculating the height of root surface.
            // Example: children reach 700 down, padding 40 → 740; viewer 600 → −140 → height 600 +
            // 140 = 740, which equals the needed extent.
            double listBoxItemsHeight = bounds.Top + bounds.Height + GraphTemplateSelector.LayoutConstants.ExpandedListBoxItemBoundsHeightPadding;
            double surfaceToListBoxItemsHeightDifference = scrollViewer.ActualHeight - listBoxItemsHeight;
            if (surfaceToListBoxItemsHeightDifference < 0)
            {
                // Added the ExpandedListBoxItemBoundsHeightPadding so that the next item added near the edge does not cause an immediate expansion also.
                double newHeight = scrollViewer.ActualHeight + Math.Abs(surfaceToListBoxItemsHeightDifference);
                this.SetCurrentValue(HeightProperty, newHeight);
            }
            else if (surfaceToListBoxItemsHeightDifference >= 0)
            {
                // Fitting content clears the local or current value, so the surface goes back to
                // its layout-driven size inside the viewer.
                this.ClearValue(HeightProperty);
            }
            #endregion
            #region Calculating the width of root surface.
            // Same for width. Example: bounds Left 0, Width 1050, padding 30 → 1080; viewer 1000 →
            // width 1080.
            double listBoxItemsWidth = bounds.Left + bounds.Width + GraphTemplateSelector.LayoutConstants.ExpandedListBoxItemBoundsWidthPadding;
            double surfaceToListBoxItemsWidthDifference = scrollViewer.ActualWidth - listBoxItemsWidth;
            if (surfaceToListBoxItemsWidthDifference < 0)
            {
                // Added the ExpandedListBoxItemBoundsWidthPadding so that the next item added near the edge does not cause an immediate expansion also.
                double newWidth = scrollViewer.ActualWidth + Math.Abs(surfaceToListBoxItemsWidthDifference);
                this.SetCurrentValue(WidthProperty, newWidth);
            }
            else if (surfaceToListBoxItemsWidthDifference >= 0)
            {
                this.ClearValue(WidthProperty);
            }
            #endregion
        }

        /// <summary>
        /// Runs the per-item fit only for a root surface, then scrolls to the item if the explicit
        /// size changed. Width and Height are explicit values, not actual sizes; double.Equals
        /// treats NaN as equal to NaN, so a size that stays unset counts as unchanged.
        /// </summary>
        private void UpdateRootSurfaceSize(DataflowSurface rootDataflowSurface, ListBoxItem listBoxItem)
        {
            if (!IsRootDataflowSurface(rootDataflowSurface))
                return;

            // Snapshot taken before the fit so the comparison below can tell whether any explicit
            // size was written.
            Size dataflowSurfaceSize = new(rootDataflowSurface.Width, rootDataflowSurface.Height);

            // The public overload finds the root again from the item itself and uses this
            // surface's GraphTemplateSelector padding.
            UpdateRootSurfaceSize(listBoxItem, Canvas.GetLeft(listBoxItem), Canvas.GetTop(listBoxItem));

            Size updatedDataflowSurfaceSize = new(rootDataflowSurface.Width, rootDataflowSurface.Height);

            if (!updatedDataflowSurfaceSize.Height.Equals(dataflowSurfaceSize.Height) || !updatedDataflowSurfaceSize.Width.Equals(dataflowSurfaceSize.Width))
            {
                ScrollViewer scrollViewer = GetRootScrollViewer(rootDataflowSurface);
                Rect listBoxItemBounds = new(Canvas.GetLeft(listBoxItem), Canvas.GetTop(listBoxItem), listBoxItem.Width, listBoxItem.Height);
                // The item bounds are in canvas coordinates of the item's own list box.
                // DropBehavior scrolls them into view using the root surface's layout constants.
                DropBehavior.ScrollToItem(scrollViewer, listBoxItemBounds, rootDataflowSurface.GraphTemplateSelector.LayoutConstants);
            }
        }

        /// <summary>
        /// Passes true, so only the outermost ancestor item of the selection is brought into view,
        /// not the nested item itself.
        /// </summary>
        public void ScrollSelectedItemIntoView()
        {
            ScrollItemIntoView(SelectedGraphItem, true);
        }

        /// <summary>
        /// Edges and other non-node items give a null view model and then a null item, so nothing
        /// is scrolled. The flag is lowered only around this one BringIntoView, so code that reads
        /// it during this request sees false.
        /// </summary>
        private void ScrollItemIntoView(object item, bool scrollToTopmostItem)
        {
            var listBoxItem = GetListBoxItem(item as GraphNodeViewModel<IDataflowItem>, scrollToTopmostItem);
            if (listBoxItem is not null)
            {
                SwallowBringIntoView = false;
                listBoxItem.BringIntoView();
                SwallowBringIntoView = true;
            }
        }

        /// <summary>
        /// Raises ZIndex, gives the new value to the node and every ancestor, and runs the overlap
        /// test on each, so moving a nested node also re-checks the containers around it. A null
        /// node does nothing.
        /// </summary>
        public void EvaluateObfuscationAndImpersonation(GraphNodeViewModel<IDataflowItem> graphNodeViewModel)
        {
            if (graphNodeViewModel is not null)
            {
                SetCurrentValue(ZIndexProperty, ZIndex + 1);

                foreach (GraphNodeViewModel<IDataflowItem> ancestorNodeViewModel in graphNodeViewModel.GetAllAncestorsAndSelf())
                {
                    ancestorNodeViewModel.ZIndex = ZIndex;
                    // Looks in this surface's list box first and then in each enclosing list box;
                    // when no container is found, the overlap test gets null and returns without
                    // changing the flag.
                    EvaluateObfuscationAndImpersonationOf(ancestorNodeViewModel, GetListBoxItem(listBox, ancestorNodeViewModel));
                }
            }
        }

        /// <summary>
        /// Entry point used after each thumb delta. It maps the item to its node view model through
        /// DataContext and ignores items that are not nodes.
        /// </summary>
        public void EvaluateObfuscationAndImpersonation(ListBoxItem listBoxItem)
        {
            // First evaluate if it is obfuscating other container nodes. 
            GraphNodeViewModel<IDataflowItem> graphNodeViewModel = GetGraphNodeViewModel(listBoxItem);
            if (graphNodeViewModel is not null)
            {
                EvaluateObfuscationAndImpersonation(graphNodeViewModel);
            }
        }

        /// <summary>
        /// Sets or clears the node's IsObscuringOrImpersonating flag. It takes the node's Expander
        /// rectangle in window coordinates, hit tests the whole window with that rectangle, and
        /// collects the Expanders the walk hands to the filter. Only unrelated nodes are then
        /// compared: full containment in either direction sets the flag and a message, and the
        /// first match ends the search. Partial overlap is not flagged.
        /// </summary>
        private static void EvaluateObfuscationAndImpersonationOf(GraphNodeViewModel<IDataflowItem> nodeViewModel, ListBoxItem nodeListBoxItem)
        {
            List<Expander> hitExpanders = new();

            // When the item, its window or its Expander is missing, the method returns without
            // touching the flag, so an earlier value stays.
            if (nodeListBoxItem is null)
                return;

            Window window = nodeListBoxItem.GetVisualTreeAncestor<Window>();
            Expander graphNodeExpander = nodeListBoxItem.GetVisualChild<Expander>();
            if (window is not null && graphNodeExpander is not null)
            {
                // Window coordinates make rectangles from different nesting levels comparable;
                // canvas coordinates would be relative to each node's own list box.
                Rect windowRect = GetBounds<Window>(graphNodeExpander);
                RectangleGeometry expanderGeometry = new(windowRect);

                VisualTreeHelper.HitTest(window,
                    (obj) =>
                    {
                        if (obj is Expander expander)
                        {
                            hitExpanders.Add(expander);
                        }
                        return HitTestFilterBehavior.Continue;
                    },
                    (result) => { return HitTestResultBehavior.Continue; },
                    new GeometryHitTestParameters(expanderGeometry));

                // Removes the node's own Expander so it cannot match itself; the view model
                // comparison below excludes it a second time.
                hitExpanders.Remove(graphNodeExpander);

                foreach (Expander intersectingGraphNodeExpander in hitExpanders)
                {
                    GraphNodeViewModel<IDataflowItem> intersectingNodeViewModel = GetGraphNodeViewModel(intersectingGraphNodeExpander);
                    // Ancestors and descendants are skipped because containment between them is
                    // normal nesting and not an overlap.
                    if (intersectingNodeViewModel is not null && intersectingNodeViewModel != nodeViewModel && !intersectingNodeViewModel.IsAncestorOf(nodeViewModel) && !intersectingNodeViewModel.IsDescendantOf(nodeViewModel))
                    {
                        // These checks are here so as to not include ancestors and descendants.
                        Rect intersectingGraphNodeRect = GetBounds<Window>(intersectingGraphNodeExpander);

                        // Logic for determining whether the node being checked is intersecting with any other node.
                        if (intersectingGraphNodeRect.Contains(windowRect))
                        {
                            // Example: this node at (100,100,50,40) and another at
                            // (80,80,200,200); the other fully contains it, so the message says
                            // this node is not that node's child.
                            nodeViewModel.IsObscuringOrImpersonating = true;
                            nodeViewModel.IsObscuringOrImpersonatingMessage = string.Format(CultureInfo.CurrentCulture, Properties.Resources.NodeIsNotAChild, GetGraphNodeName(graphNodeExpander), GetGraphNodeName(intersectingGraphNodeExpander));
                            return; // If intersects with another node of any kind, inside this node, then there is no need to continue evaluating other nodes under this cursor.
                        }
                        else if (windowRect.Contains(intersectingGraphNodeRect))
                        {
                            // The opposite case: this node fully encloses an unrelated node, so
                            // the message says it is covering that node.
                            nodeViewModel.IsObscuringOrImpersonating = true;
                            nodeViewModel.IsObscuringOrImpersonatingMessage = string.Format(CultureInfo.CurrentCulture, Properties.Resources.NodeIsCoveringAnotherNode, GetGraphNodeName(graphNodeExpander), GetGraphNodeName(intersectingGraphNodeExpander));
                            return; // If intersects with another node of any kind, outside of this node, then there is no need to continue evaluating other nodes under this cursor.
                        }
                    }
                }

                // Reached only when no unrelated node fully contains, or is fully contained by,
                // this one, so an earlier flag is cleared here.
                nodeViewModel.IsObscuringOrImpersonating = false;
            }
        }

        /// <summary>
        /// Reverses ancestors-and-self so the walk starts at the top-level node. At each level it
        /// asks the current list box for the container of that view model and then steps into the
        /// ListBox inside that container. Example: chain [Leaf, Mid, Top] becomes [Top, Mid, Leaf],
        /// which takes three lookups. A failed lookup ends the walk and null is returned.
        /// </summary>
        private ListBoxItem GetListBoxItem(GraphNodeViewModel<IDataflowItem> graphNodeViewModel, bool returnTopmostItem)
        {
            // Walk down the nested list boxes from the outermost ancestor to the node itself.
            var workingListBox = listBox;
            ListBoxItem workingListBoxItem = null;
            if (graphNodeViewModel is not null)
            {
                var allAncestorsAndItself = graphNodeViewModel.GetAllAncestorsAndSelf();
                var reversedViewModels = Enumerable.Reverse(allAncestorsAndItself).ToList();
                for (int i = 0; i < reversedViewModels.Count && workingListBox is not null; i++)
                {
                    workingListBoxItem = workingListBox.ItemContainerGenerator.ContainerFromItem(reversedViewModels[i]) as ListBoxItem;
                    workingListBox = workingListBoxItem?.GetVisualChild<ListBox>();
                    // With returnTopmostItem the loop stops after the first level and returns the
                    // top-level node's container.
                    if (i == 0 && returnTopmostItem)
                        break;
                }
            }
            return workingListBoxItem;
        }

        /// <summary>
        /// Walks outward instead: it tries this list box and then each enclosing ListBox
        /// recursively. It returns null when no level has generated a container for the node.
        /// </summary>
        private static ListBoxItem GetListBoxItem(ListBox nestedListBox, GraphNodeViewModel<IDataflowItem> nodeViewModel)
        {
            if (nestedListBox.ItemContainerGenerator.ContainerFromItem(nodeViewModel) is ListBoxItem listBoxItem)
            {
                return listBoxItem;
            }

            ListBox parentListBox = nestedListBox.GetVisualTreeAncestor<ListBox>();
            if (parentListBox is not null)
            {
                return GetListBoxItem(parentListBox, nodeViewModel);
            }

            return null;
        }

        /// <summary>
        /// Position of the element's top-left corner in its first ancestor of type T, combined with
        /// its actual size. It returns a zero rectangle at the origin, not Rect.Empty, when the
        /// element is null or has no such ancestor.
        /// </summary>
        public static Rect GetBounds<T>(FrameworkElement frameworkElement) where T : FrameworkElement
        {
            if (frameworkElement is not null)
            {
                T window = frameworkElement.GetVisualTreeAncestor<T>();
                if (window is not null)
                {
                    Point graphNodeWindowPoint = frameworkElement.TransformToAncestor(window).Transform(new Point(0, 0));
                    return new Rect(graphNodeWindowPoint.X, graphNodeWindowPoint.Y, frameworkElement.ActualWidth, frameworkElement.ActualHeight);
                }
            }
            return new Rect();
        }

        /// <summary>
        /// Name used in the overlap messages: the node type name for plain nodes and the root
        /// container name for containers. It returns an empty string when DataContext is not a node
        /// view model.
        /// </summary>
        private static string GetGraphNodeName(FrameworkElement frameworkElement)
        {
            if (frameworkElement is not null)
            {
                GraphNodeViewModel<IDataflowItem> graphNodeViewModel = frameworkElement.DataContext as GraphNodeViewModel<IDataflowItem>;
                if (graphNodeViewModel is not null)
                {
                    if (graphNodeViewModel.IsContainer is false)
                    {
                        return graphNodeViewModel.NodeTypeName;
                    }
                    else
                    {
                        return graphNodeViewModel.RootContainerName;
                    }
                }
            }

            return string.Empty;
        }

        private static GraphNodeViewModel<IDataflowItem> GetGraphNodeViewModel(FrameworkElement frameworkElement)
        {
            return frameworkElement is not null ? frameworkElement.DataContext as GraphNodeViewModel<IDataflowItem> : null;
        }

        /// <summary>
        /// Grows the container item that hosts parentListBox when a child's far edge passes the
        /// list box's inner size. Example: list box height 300, top border 2, child at Y 250 with
        /// height 80 → 330 − 298 = 32, plus padding 10 = 42. A list box with no enclosing item is
        /// left alone.
        /// </summary>
        public void ExpandListBoxToBounds(ListBox parentListBox, Rect changedListBoxItemBounds)
        {
            ListBoxItem listBoxItemParentContainer = parentListBox.GetVisualTreeAncestor<ListBoxItem>();
            if (listBoxItemParentContainer is not null)
            {
                // Adjust for the border thickness.
                double horizontalBorderThickness = GetHorizontalBorderThickness(listBoxItemParentContainer);
                double verticalBorderThickness = GetVerticalBorderThickness(listBoxItemParentContainer);

                // Height uses only the top border thickness, while width below subtracts left plus
                // right. Each difference gets its padding added before the sign test.
                double verticalHeightDifference = GetHeightDifference(parentListBox.ActualHeight, changedListBoxItemBounds, horizontalBorderThickness) + GraphTemplateSelector.LayoutConstants.ExpandedListBoxBoundsHeightPadding;
                double horizontalWidthDifference = GetWidthDifference(parentListBox.ActualWidth, changedListBoxItemBounds, verticalBorderThickness) + GraphTemplateSelector.LayoutConstants.ExpandedListBoxBoundsWidthPadding;

                // Hand-off to ExpandListBoxItemToBounds, which grows the container item by these
                // differences.
                ExpandListBoxItemToBounds(listBoxItemParentContainer, verticalHeightDifference, horizontalWidthDifference);
            }
        }

        /// <summary>
        /// Chooses bottom and/or right thumb alignments so that ResizeListBoxItem treats the
        /// positive differences as growth; Stretch on the other axis makes that switch a no-op.
        /// Differences of zero or less do nothing, so the container is never shrunk here. Because
        /// ResizeListBoxItem propagates again, the growth cascades out through every enclosing
        /// container up to the root.
        /// </summary>
        private void ExpandListBoxItemToBounds(ListBoxItem listBoxItemContainer, double verticalHeightDifference, double horizontalWidthDifference)
        {
            if (verticalHeightDifference > 0 && horizontalWidthDifference > 0)
            {
                ResizeListBoxItem(listBoxItemContainer, VerticalAlignment.Bottom, HorizontalAlignment.Right, verticalHeightDifference, horizontalWidthDifference);
            }
            else if (verticalHeightDifference > 0)
            {
                ResizeListBoxItem(listBoxItemContainer, VerticalAlignment.Bottom, HorizontalAlignment.Stretch, verticalHeightDifference, 0.0);
            }
            else if (horizontalWidthDifference > 0)
            {
                ResizeListBoxItem(listBoxItemContainer, VerticalAlignment.Stretch, HorizontalAlignment.Right, 0.0, horizontalWidthDifference);
            }
        }

        /// <summary>
        /// Bottom edge of the changed item minus the list box's height less its border; a positive
        /// result is the overflow.
        /// </summary>
        private static double GetHeightDifference(double parentContainerHeight, Rect changedItemBounds, double horizontalBorderThickness)
        {
            double changedItemHeight = changedItemBounds.Y + changedItemBounds.Height;
            var parentContainerHorizontalBorderThicknes = parentContainerHeight - horizontalBorderThickness;
            return changedItemHeight - parentContainerHorizontalBorderThicknes;
        }

        /// <summary>
        /// Right edge of the changed item minus the list box's width less its side borders; a
        /// positive result is the overflow.
        /// </summary>
        private static double GetWidthDifference(double parentContainerWidth, Rect changedItemBounds, double verticalBorderThickness)
        {
            double changedItemWidth = changedItemBounds.X + changedItemBounds.Width;
            var parentContainerVerticalBorderThickness = parentContainerWidth - verticalBorderThickness;
            return changedItemWidth - parentContainerVerticalBorderThickness;
        }

        /// <summary>
        /// Reads the Border named dataflowGraphNodeHostBorder from the item's Expander template and
        /// returns only its top thickness; it returns 0 when the Expander or the Border is absent.
        /// </summary>
        private static double GetHorizontalBorderThickness(ListBoxItem listBoxItem)
        {
            Expander expander = listBoxItem.GetVisualChild<Expander>();
            if (expander is not null)
            {
                if (expander.Template.FindName("dataflowGraphNodeHostBorder", expander) is Border border)
                {
                    return border.BorderThickness.Top;
                }
            }

            return 0;
        }

        /// <summary>
        /// Same lookup, but it returns left plus right thickness; the width minimum in
        /// ResizeListBoxItem uses it as well.
        /// </summary>
        private static double GetVerticalBorderThickness(ListBoxItem listBoxItem)
        {
            Expander expander = listBoxItem.GetVisualChild<Expander>();
            if (expander is not null)
            {
                if (expander.Template.FindName("dataflowGraphNodeHostBorder", expander) is Border border)
                {
                    return border.BorderThickness.Left + border.BorderThickness.Right;
                }
            }

            return 0;
        }

        /// <summary>
        /// Resizing depends on this step: the child bounding box is cached here only after mouse
        /// capture succeeds, and ResizeListBoxItem later reads it as the shrink floor. It returns
        /// false when capture fails, so a caller can treat the drag as not started.
        /// </summary>
        public bool ThumbDragStarted(Thumb thumb)
        {
            // Capture the mouse so that we continue to get mouse events until we release it
            if (thumb is not null && thumb.CaptureMouse())
            {
                ListBoxItem listBoxItem = thumb.GetVisualTreeAncestor<ListBoxItem>();
                SetListBoxItemsBoundingBox(listBoxItem);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Every delta resizes the item and then re-runs the overlap test. It returns true for any
        /// non-null thumb, even when no item is found above it.
        /// </summary>
        public bool ThumbDragDelta(Thumb thumb, double verticalChange, double horizontalChange)
        {
            if (thumb is not null)
            {
                ListBoxItem listBoxItem = thumb.GetVisualTreeAncestor<ListBoxItem>();
                if (listBoxItem is not null)
                {
                    ResizeListBoxItem(listBoxItem, thumb.VerticalAlignment, thumb.HorizontalAlignment, verticalChange, horizontalChange);
                    EvaluateObfuscationAndImpersonation(listBoxItem);
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Releases capture only when the thumb holds it, and reports whether anything was
        /// released.
        /// </summary>
        public static bool ThumbDragCompleted(Thumb thumb)
        {
            // Release the mouse capture so that subsequent events are no longer captured by this control.
            if (thumb is not null && thumb.IsMouseCaptured)
            {
                thumb.ReleaseMouseCapture();
                return true;
            }
            return false;
        }

        /// <summary>
        /// A container's item holds a nested ListBox of its children; other nodes have none, so the
        /// cached box becomes the zero rectangle.
        /// </summary>
        public void SetListBoxItemsBoundingBox(ListBoxItem listBoxItem)
        {
            ListBox nestedListBox = listBoxItem.GetVisualChild<ListBox>();
            ListBoxItemsBoundingBox = GetListBoxItemsBoundingBox(nestedListBox);
        }

        /// <summary>
        /// Unions the view models' Bounds, not the visual sizes, starting from the zero rectangle
        /// at the origin. Example: (100,50,200,80) and (400,300,100,60) give (0,0,500,360), so
        /// Width and Height are the right and bottom edges. Entries that are not nodes are skipped,
        /// and a null list box gives the zero rectangle.
        /// </summary>
        public static Rect GetListBoxItemsBoundingBox(ListBox listBox)
        {
            Rect listBoxItemsBoundingBox = new Rect();

            if (listBox is not null)
            {
                foreach (object item in listBox.Items)
                {
                    GraphNodeViewModel<IDataflowItem> graphNodeViewModel = item as GraphNodeViewModel<IDataflowItem>;
                    if (graphNodeViewModel is not null)
                    {
                        listBoxItemsBoundingBox.Union(graphNodeViewModel.Bounds);
                    }
                }
            }

            return listBoxItemsBoundingBox;
        }

        /// <summary>
        /// Applies a thumb's mouse delta to the item on each axis picked by the thumb's alignment.
        /// Bottom and Right negate the delta, so dragging outward grows the item. Top and Left also
        /// move the Canvas position, so the opposite edge stays fixed. Each Math.Min clamp keeps
        /// the item from shrinking below its MinHeight or MinWidth. Afterwards the change is
        /// propagated to the enclosing container or the root surface.
        /// </summary>
        private void ResizeListBoxItem(ListBoxItem listBoxItem, VerticalAlignment verticalAlignment, HorizontalAlignment horizontalAlignment, double verticalChange, double horizontalChange)
        {
            double actualHeightDifference;
            double elementHeightDifference;
            double minimumNodeHeight;
            double nodeHeight = 0.0; // Instead of using the node.ActualHeight we use this, because we might be shrinking the node where mouse position can be anywhere in the surface while thumb is within the bounds of the node.
            // The flag means a positive delta. For the Bottom and Right thumbs that is growth; for
            // the Top and Left thumbs it is shrinking, which is why their tests below are
            // mirrored.
            bool isExtendingVerticalSize = (verticalChange > 0);
            bool isExtendingHorizontalSize = (horizontalChange > 0);

            double actualWidthDifference;
            double elementWidthDifference;
            double minimumNodeWidth;

            // Items whose DataContext is not a node are ignored before any size or propagation
            // work.
            GraphNodeViewModel<IDataflowItem> graphNodeViewModel = listBoxItem.DataContext as GraphNodeViewModel<IDataflowItem>;
            if (graphNodeViewModel is null)
                return;

            switch (verticalAlignment)
            {
                case VerticalAlignment.Bottom:
                    // Example: ActualHeight 200, MinHeight 50. A delta of −30 → min(30,150) = 30 →
                    // new height 170. A delta of +40 → −40 → new height 240. A delta of −300 →
                    // clamped to 150 → new height 50.
                    actualHeightDifference = Math.Min(-verticalChange, listBoxItem.ActualHeight - listBoxItem.MinHeight);
                    elementHeightDifference = listBoxItem.ActualHeight - actualHeightDifference;

                    if (graphNodeViewModel.IsContainer)
                    {
                        Rect listBoxItemsBoundingBox = ListBoxItemsBoundingBox;
                        // A container cannot shrink below its children's cached extent plus the
                        // height padding.
                        minimumNodeHeight = listBoxItemsBoundingBox.Height + GraphTemplateSelector.LayoutConstants.ExpandedListBoxItemBoundsHeightPadding;

                        if (!isExtendingVerticalSize)
                        {
                            // WHenver we are shrinking the surface (either manually or automatically), the actual size of the node should be used.
                            DataflowSurface dataflowSurface = listBoxItem.GetVisualChild<DataflowSurface>();
                            if (dataflowSurface is not null)
                            {
                                // For containers the shrink test measures the nested surface's
                                // current height, not the proposed new height.
                                nodeHeight = dataflowSurface.ActualHeight; // Constraining the surfaces height to not be smaller than the height of all the sibling nodes that its parent is shrinking around.
                            }
                        }
                    }
                    else
                    {
                        // Plain nodes use a fixed minimum, and the test below measures the
                        // proposed new height.
                        minimumNodeHeight = GraphTemplateSelector.LayoutConstants.MinimumNodeHeight;
                        if (!isExtendingVerticalSize)
                        {
                            // WHenver we are shrinking the surface (either manually or automatically), the actual size of the node should be used.
                            nodeHeight = elementHeightDifference;
                        }
                    }

                    // Growth always applies; shrinking applies only while the measured height is
                    // above the minimum. Example for a plain node with minimum 40: a step to 45 is
                    // applied, a later step to 38 is rejected, and the node stays at 45.
                    if (isExtendingVerticalSize || (nodeHeight > minimumNodeHeight))
                    {
                        listBoxItem.SetCurrentValue(HeightProperty, elementHeightDifference);
                    }
                    break;
                case VerticalAlignment.Top:
                    // Top thumb: a positive delta (dragging down) shrinks. Example: ActualHeight
                    // 200, delta 30 → new height 170.
                    actualHeightDifference = Math.Min(verticalChange, listBoxItem.ActualHeight - listBoxItem.MinHeight);
                    elementHeightDifference = listBoxItem.ActualHeight - actualHeightDifference;

                    if (graphNodeViewModel.IsContainer)
                    {
                        Rect listBoxItemsBoundingBox = ListBoxItemsBoundingBox;
                        minimumNodeHeight = listBoxItemsBoundingBox.Height + GraphTemplateSelector.LayoutConstants.ExpandedListBoxItemBoundsHeightPadding;

                        if (isExtendingVerticalSize)
                        {
                            // WHenver we are shrinking the surface (either manually or automatically), the actual size of the node should be used.
                            DataflowSurface dataflowSurface = listBoxItem.GetVisualChild<DataflowSurface>();
                            if (dataflowSurface is not null)
                            {
                                nodeHeight = dataflowSurface.ActualHeight;
                            }
                        }
                    }
                    else
                    {
                        minimumNodeHeight = GraphTemplateSelector.LayoutConstants.MinimumNodeHeight;
                        if (isExtendingVerticalSize)
                        {
                            // WHenver we are shrinking the surface (either manually or automatically), the actual size of the node should be used.
                            nodeHeight = elementHeightDifference;
                        }
                    }

                    // Mirrored condition: a delta of zero or less (growing upward) always applies,
                    // while a positive, shrinking delta applies only while the measured height is
                    // above the minimum.
                    if (!isExtendingVerticalSize || (nodeHeight > minimumNodeHeight))
                    {
                        listBoxItem.SetCurrentValue(HeightProperty, elementHeightDifference);
                        // Moves the top edge by the applied amount so the bottom edge stays put.
                        // Example: top 100, difference 30 → 130.
                        Canvas.SetTop(listBoxItem, Canvas.GetTop(listBoxItem) + actualHeightDifference);
                    }
                    break;
            }

            switch (horizontalAlignment)
            {
                case HorizontalAlignment.Left:
                    // Left thumb: a positive delta shrinks the item and shifts it right by the
                    // same amount, which keeps the right edge fixed.
                    actualWidthDifference = Math.Min(horizontalChange, listBoxItem.ActualWidth - listBoxItem.MinWidth);
                    elementWidthDifference = listBoxItem.ActualWidth - actualWidthDifference;

                    Rect listBoxItemsBoundingBox = ListBoxItemsBoundingBox;
                    // The width floor is the cached children width plus side borders and padding.
                    // For plain nodes the cached box is the zero rectangle, so the floor is just
                    // borders plus padding.
                    minimumNodeWidth = listBoxItemsBoundingBox.Width + GetVerticalBorderThickness(listBoxItem) + GraphTemplateSelector.LayoutConstants.ResizedListBoxItemWidthPadding;

                    // Unlike the height checks, both width branches compare the proposed new width
                    // itself.
                    if (!isExtendingHorizontalSize || (elementWidthDifference > minimumNodeWidth))
                    {
                        listBoxItem.SetCurrentValue(WidthProperty, elementWidthDifference);
                        Canvas.SetLeft(listBoxItem, Canvas.GetLeft(listBoxItem) + actualWidthDifference);
                    }

                    break;
                case HorizontalAlignment.Right:
                    // Right thumb: negating the delta makes dragging right grow the item. Example:
                    // ActualWidth 300, delta +20 → min(−20, …) = −20 → 320.
                    actualWidthDifference = Math.Min(-horizontalChange, listBoxItem.ActualWidth - listBoxItem.MinWidth);
                    elementWidthDifference = listBoxItem.ActualWidth - actualWidthDifference;

                    listBoxItemsBoundingBox = ListBoxItemsBoundingBox;
                    minimumNodeWidth = listBoxItemsBoundingBox.Width + GetVerticalBorderThickness(listBoxItem) + GraphTemplateSelector.LayoutConstants.ResizedListBoxItemWidthPadding;

                    if (isExtendingHorizontalSize || (elementWidthDifference > minimumNodeWidth))
                    {
                        listBoxItem.SetCurrentValue(WidthProperty, elementWidthDifference);
                    }
                    break;
            }

            // On the root surface the surface itself is refitted. Inside a nested surface, the
            // enclosing container item grows, or, when the list box is not inside an item, the
            // surface that holds it is refitted.
            if (IsRootDataflowSurface(this))
            {
                UpdateRootSurfaceSize(this, listBoxItem);
            }
            else
            {
                // Built from the explicit size just written, in the list box's canvas coordinates,
                // which is what GetHeightDifference and GetWidthDifference expect.
                Rect listBoxItemMinimumRect = new(Canvas.GetLeft(listBoxItem), Canvas.GetTop(listBoxItem), listBoxItem.Width, listBoxItem.Height);
                ListBox parentListBox = listBoxItem.GetVisualTreeAncestor<ListBox>();
                if (parentListBox is not null)
                {
                    // A ListBoxItem above the list box means this node lives inside a container
                    // node.
                    if (parentListBox.GetVisualTreeAncestor<ListBoxItem>() is not null)
                    {
                        ExpandListBoxToBounds(parentListBox, listBoxItemMinimumRect);
                    }
                    else
                    {
                        DataflowSurface parentDataflowSurface = parentListBox.GetVisualTreeAncestor<DataflowSurface>();
                        // The private overload returns at once unless that surface is the root.
                        UpdateRootSurfaceSize(parentDataflowSurface, listBoxItem);
                    }
                }
            }
        }

        /// <summary>
        /// Accepts only nodes and edges. It turns off related-node highlighting of a previously
        /// selected edge, raises SelectedNodeChanging while the old selection is still in place,
        /// and stores the new item with SetCurrentValue so bindings on SelectedGraphItem survive.
        /// If the new item is an edge, its end nodes are highlighted.
        /// </summary>
        public void SelectedItemChanged(object data)
        {
            GraphNodeViewModel<IDataflowItem> graphNodeViewModel = data as GraphNodeViewModel<IDataflowItem>;
            GraphEdgeViewModel<IDataflowItem> graphEdgeViewModel = data as GraphEdgeViewModel<IDataflowItem>;
            if (graphNodeViewModel is not null || graphEdgeViewModel is not null)
            {
                GraphEdgeViewModel<IDataflowItem> graphEdgeToUnselect = this.SelectedGraphItem as GraphEdgeViewModel<IDataflowItem>;
                if (graphEdgeToUnselect is not null)
                {
                    graphEdgeToUnselect.SelectRelatedNodes(false);
                }

                OnSelectedNodeChanging();
                this.SetCurrentValue(SelectedGraphItemProperty, data);

                if (graphEdgeViewModel is not null)
                {
                    graphEdgeViewModel.SelectRelatedNodes(true);
                }
            }
        }

        /// <summary>
        /// Raises with a fresh EventArgs and this surface as sender; it does nothing when there are
        /// no subscribers.
        /// </summary>
        protected void OnSelectedNodeChanging()
        {
            if (SelectedNodeChanging is not null)
            {
                SelectedNodeChanging(this, new());
            }
        }

        /// <summary>
        /// Edges are allowed only between two different nodes of the same graph level: same
        /// ParentGraph, different node. A null anchor or a target that is not a node fails the
        /// test.
        /// </summary>
        private static bool AreTargetAndSourceListBoxItemsSiblings(ListBoxItem targetListBoxItem, GraphEdgeSourceAnchorViewModel graphEdgeSourceAnchorViewModel)
        {
            // Siblings need to have the same parent.
            GraphNodeViewModel<IDataflowItem> targetNode = targetListBoxItem.DataContext as GraphNodeViewModel<IDataflowItem>;

            return (targetNode is not null &&
                graphEdgeSourceAnchorViewModel is not null &&
                targetNode != graphEdgeSourceAnchorViewModel.GraphNodeViewModel &&
                targetNode.ParentGraph == graphEdgeSourceAnchorViewModel.GraphNodeViewModel.ParentGraph);
        }

        /// <summary>
        /// Point hit test in listBox coordinates. The filter reassigns hitListBoxItem for every
        /// visual it is handed and halts the walk as soon as a sibling node's item comes up, which
        /// leaves that item in place.
        /// </summary>
        private bool IsMouseOverSiblingNode(GraphEdgeSourceAnchorViewModel graphEdgeSourceAnchorViewModel, Point mousePosition)
        {
            ListBoxItem hitListBoxItem = null;

            VisualTreeHelper.HitTest(listBox,
                (obj) =>
                {
                    hitListBoxItem = obj as ListBoxItem;
                    if (hitListBoxItem is not null && AreTargetAndSourceListBoxItemsSiblings(hitListBoxItem, graphEdgeSourceAnchorViewModel))
                    {
                        return HitTestFilterBehavior.Stop;
                    }

                    return HitTestFilterBehavior.Continue;
                },
                (result) => { return HitTestResultBehavior.Continue; },
                new PointHitTestParameters(mousePosition));

            return (hitListBoxItem is not null);
        }

        /// <summary>
        /// Starts a new-edge drag: captures the mouse, collapses the direction line to a
        /// zero-length line at the pointer, and records the source anchor for OnAnchorMouseUp. It
        /// returns false when capture fails or the pointer position is unknown.
        /// </summary>
        public bool OnSourceAnchorGridMouseLeftButtonDown(Grid sourceAnchorGrid)
        {
            // Capture the mouse so that we continue to get mouse events until we release it.
            if (sourceAnchorGrid is not null && sourceAnchorGrid.CaptureMouse())
            {
                Point? mousePosition = listBox.GetMousePosition();
                if (mousePosition.HasValue)
                {
                    directionLine.X1 = mousePosition.Value.X;
                    directionLine.Y1 = mousePosition.Value.Y;
                    directionLine.X2 = mousePosition.Value.X;
                    directionLine.Y2 = mousePosition.Value.Y;

                    _graphEdgeSourceAnchorViewModel = sourceAnchorGrid.DataContext as GraphEdgeSourceAnchorViewModel;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Runs only while the anchor grid holds capture. For source anchors the endpoint freezes
        /// while the pointer is over a sibling node, so the line stops at its last point off the
        /// node; other anchors always follow the pointer. In both cases the view auto-scrolls
        /// toward the endpoint. It returns true while captured, even when the position is unknown.
        /// </summary>
        public bool OnAnchorGridMouseMove(Grid anchorGrid)
        {
            if (anchorGrid is not null && anchorGrid.IsMouseCaptured)
            {
                // Note the mouse point is relative to the listbox origin (top left corner).
                // This won't work if we scroll and want to have the line reach an off screen point.
                Point? mousePosition = listBox.GetMousePosition();
                if (mousePosition.HasValue)
                {
                    if (anchorGrid.DataContext is GraphEdgeSourceAnchorViewModel sourceAnchorViewModel)
                    {
                        if (!IsMouseOverSiblingNode(sourceAnchorViewModel, mousePosition.Value))
                        {
                            // Snap the direction and connecting line to the edge of the ScrollViewer which won't have the horizontal and vertical offset.

                            UpdateDirectionLineEndpoint(mousePosition.GetValueOrDefault());
                            ScrollToDirectionLineEndpoint();
                        }
                    }
                    else
                    {
                        UpdateDirectionLineEndpoint(mousePosition.GetValueOrDefault());
                        ScrollToDirectionLineEndpoint();
                    }
                }
                return true;
            }
            return false;
        }

        public bool OnSourceAnchorGridMouseUp(Grid sourceAnchorGrid)
        {
            return OnAnchorMouseUp(sourceAnchorGrid);
        }

        /// <summary>
        /// Starts a drag from an existing edge's sink end. It finds that edge in the node's parent
        /// graph by matching the sink anchor and moves the line's start point to the pointer. The
        /// pressed sink anchor is stored as the drag's starting anchor, which OnAnchorMouseUp then
        /// reads.
        /// </summary>
        public bool OnSinkAnchorGridMouseLeftButtonDown(Grid sinkAnchorGrid)
        {
            // Capture the mouse so that we continue to get mouse events until we release it.
            if (sinkAnchorGrid is not null && sinkAnchorGrid.CaptureMouse())
            {
                GraphEdgeSinkAnchorViewModel sinkAnchorViewModel = sinkAnchorGrid.DataContext as GraphEdgeSinkAnchorViewModel;
                if (sinkAnchorViewModel is not null)
                {
                    // Find the edge related to the anchor we want to move.
                    _graphEdgeViewModelBeingMoved = sinkAnchorViewModel.GraphNodeViewModel.ParentGraph.Edges.FirstOrDefault(item => item.SinkAnchor == sinkAnchorViewModel.GraphEdgeSinkAnchor); // there should only be 1.

                    if (_graphEdgeViewModelBeingMoved is not null)
                    {
                        Point? mousePosition = listBox.GetMousePosition();
                        if (mousePosition.HasValue)
                        {
                            // Point the direction line toward the source anchor, because no matter what, this edge will end up on the opposite anchor.
                            directionLine.X1 = mousePosition.Value.X;
                            directionLine.Y1 = mousePosition.Value.Y;

                            // Assign a source anchor which will be the current sink anchor for the edge being moved.
                            _graphEdgeSourceAnchorViewModel = sinkAnchorViewModel;
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        public bool OnSinkAnchorGridMouseUp(Grid sinkAnchorGrid)
        {
            return OnAnchorMouseUp(sinkAnchorGrid);
        }

        /// <summary>
        /// Ends either kind of anchor drag: it releases capture and hit tests at the pointer, and
        /// the first sibling node the filter meets decides the action. A single-input node has its
        /// existing edge relocated or gets a new one; a node whose input count is limited gets the
        /// sink anchor nearest the drop; any other node gets its first free anchor. The direction
        /// line is cleared whether or not capture was held.
        /// </summary>
        private bool OnAnchorMouseUp(Grid anchorGrid)
        {
            Point? mousePosition;
            bool handled = false;
            if (anchorGrid is not null && anchorGrid.IsMouseCaptured)
            {
                // Release the mouse capture so that subsequent events are no longer captured by this control.
                anchorGrid.ReleaseMouseCapture();

                mousePosition = listBox.GetMousePosition();
                if (mousePosition.HasValue)
                {
                    VisualTreeHelper.HitTest(
                        listBox,
                        new HitTestFilterCallback((obj) =>
                        {
                            var hitListBoxItem = obj as ListBoxItem;
                            if (hitListBoxItem is not null)
                            {
                                // Only do stuff if the target is a node AND it is a sibling in the same graph container as the source.
                                GraphNodeViewModel<IDataflowItem> hitGraphNodeViewModel = hitListBoxItem.DataContext as GraphNodeViewModel<IDataflowItem>;
                                if (hitGraphNodeViewModel is not null && AreTargetAndSourceListBoxItemsSiblings(hitListBoxItem, _graphEdgeSourceAnchorViewModel as GraphEdgeSourceAnchorViewModel))
                                {
                                    // A single-input node can have only one incoming edge, so an
                                    // existing connection is relocated to the new source instead
                                    // of a second edge being added.
                                    if (hitGraphNodeViewModel.FrameworkItem is AstSingleInTransformationNode)
                                    {
                                        GraphEdgeSinkAnchorViewModel connectedSinkAnchorViewModel = hitGraphNodeViewModel.EdgeSinkAnchors.FirstOrDefault(item => item.GraphEdgeViewModel is not null); // should only ever be one
                                        if (connectedSinkAnchorViewModel is not null)
                                        {
                                            ReplaceEdge(hitGraphNodeViewModel, connectedSinkAnchorViewModel);
                                        }
                                        else
                                        {
                                            AddEdge(hitGraphNodeViewModel);
                                        }

                                        return HitTestFilterBehavior.Stop;
                                    }
                                    else if (hitGraphNodeViewModel.FrameworkItem.PropertyChangeNotificationTarget is ILimitedInTransformationViewModel limitedInTransformationViewModel)
                                    {
                                        // The drop position picks the anchor; if no anchor is
                                        // chosen, no edge is added, but the walk still stops.
                                        GraphEdgeSinkAnchorViewModel targetSinkAnchorViewModel = GetTargetedSinkAnchor(hitGraphNodeViewModel, limitedInTransformationViewModel.SinkAnchorsCount, hitListBoxItem, mousePosition.GetValueOrDefault(), out int tempHintSinkIndex);
                                        if (targetSinkAnchorViewModel is not null)
                                        {
                                            AddEdge(hitGraphNodeViewModel, targetSinkAnchorViewModel, tempHintSinkIndex);
                                        }

                                        return HitTestFilterBehavior.Stop;
                                    }

                                    // Default path: AddEdge uses the first sink anchor without an
                                    // edge and does nothing when every anchor is taken.
                                    AddEdge(hitGraphNodeViewModel);
                                    return HitTestFilterBehavior.Stop;
                                }
                            }

                            return HitTestFilterBehavior.Continue;
                        }),
                        new HitTestResultCallback((result) => { return HitTestResultBehavior.Continue; }), // required param but not needed
                        new PointHitTestParameters(mousePosition.Value));
                }
                // Reports handled whenever capture was held, even if the drop hit no valid node.
                handled = true;
            }


            // Clear the direction marker and connecting line in all cases just to be safe.
            directionLine.Clear();

            return handled;
        }

        /// <summary>
        /// Moves the endpoint only while the pointer stays inside the visible region in listBox
        /// coordinates; otherwise the previous endpoint is kept, so the line stops at the visible
        /// edge. When the content scrolls, the region ends at viewport plus offset. Example:
        /// viewport 800, offset 200 → X up to 999 is accepted, while 1050 leaves X2 unchanged.
        /// </summary>
        private void UpdateDirectionLineEndpoint(Point mousePosition)
        {
            ScrollViewer scrollViewer = this.GetVisualTreeAncestor<ScrollViewer>();
            if (scrollViewer is null)
                return;

            if (scrollViewer.ScrollableWidth > 0)
            {
                // Don't snap to edge if mouse position is past visible surface.
                if (mousePosition.X < (scrollViewer.ViewportWidth + scrollViewer.HorizontalOffset))
                    directionLine.X2 = mousePosition.X;

            }
            else
            {
                // Don't snap to edge if mouse position is past visible surface.
                if (mousePosition.X < scrollViewer.ViewportWidth)
                    directionLine.X2 = mousePosition.X;
            }

            if (scrollViewer.ScrollableHeight > 0)
            {
                // Don't snap to edge if mouse position is past visible surface.
                if (mousePosition.Y < (scrollViewer.ViewportHeight + scrollViewer.VerticalOffset))
                    directionLine.Y2 = mousePosition.Y;
            }
            else
            {
                // Don't snap to edge if mouse position is past visible surface.
                if (mousePosition.Y < scrollViewer.ViewportHeight)
                    directionLine.Y2 = mousePosition.Y;
            }
        }

        /// <summary>
        /// On each axis where the content exceeds the viewport, converts the endpoint to a
        /// viewport-relative position and lets DragOverBehavior scroll near the edges. Example: X2
        /// 950, offset 200 → translation 750.
        /// </summary>
        private void ScrollToDirectionLineEndpoint()
        {
            ScrollViewer scrollViewer = this.GetVisualTreeAncestor<ScrollViewer>();
            if (scrollViewer is null)
                return;

            if (scrollViewer.ExtentWidth - scrollViewer.ViewportWidth > 0)
            {
                double translation = directionLine.X2 - scrollViewer.HorizontalOffset; // instead of just (e.GetPosition(scrollViewer).X) as implemented in MS docs
                DragOverBehavior.ScrollHorizontally(scrollViewer, translation, GraphTemplateSelector.LayoutConstants);
            }

            if (scrollViewer.ExtentHeight - scrollViewer.ViewportHeight > 0)
            {
                double translation = directionLine.Y2 - scrollViewer.VerticalOffset;
                DragOverBehavior.ScrollVertically(scrollViewer, translation, GraphTemplateSelector.LayoutConstants);
            }
        }

        /// <summary>
        /// Picks a sink anchor by drop position, only for nodes with exactly two anchors, ordered
        /// left to right by X. A drop left of the node's horizontal midpoint picks index 0,
        /// otherwise index 1; the index is also returned as the edge's sink hint. Example: bounds X
        /// 300, width 120 → midpoint 360; a drop at 350 picks the first anchor. Any other anchor
        /// count returns null with hint 0.
        /// </summary>
        private static GraphEdgeSinkAnchorViewModel GetTargetedSinkAnchor(GraphNodeViewModel<IDataflowItem> hitGraphNodeViewModel, int sinkAnchorsCount, ListBoxItem hitListBoxItem, Point mousePosition, out int hintSinkIndex)
        {
            // Find the targeted sink anchor view model on the node that was hit.
            GraphEdgeSinkAnchorViewModel targetSinkAnchorViewModel = null;

            // Note this code assumes we have 2 anchors which are always positioned horizontally.
            // Find which sink anchor is closest to the mouse position at drop.
            var sortedSinkAnchors = hitGraphNodeViewModel.EdgeSinkAnchors.OrderBy(item => item.Position.X);
            // Assigned before the count check because an out parameter must be set on every path.
            hintSinkIndex = 0;
            if (sinkAnchorsCount == 2)
            {
                Rect targetNodeBounds = DataflowSurface.GetBounds<ScrollViewer>(hitListBoxItem);
                if (mousePosition.X < (targetNodeBounds.X + (targetNodeBounds.Width / 2)))
                {
                    targetSinkAnchorViewModel = sortedSinkAnchors.ElementAt(0);
                }
                else
                {
                    targetSinkAnchorViewModel = sortedSinkAnchors.ElementAt(1);
                    hintSinkIndex = 1;
                }
            }

            return targetSinkAnchorViewModel;
        }

        /// <summary>
        /// Uses the first sink anchor with no edge attached; when every anchor is already
        /// connected, nothing is added.
        /// </summary>
        private void AddEdge(GraphNodeViewModel<IDataflowItem> hitGraphNodeViewModel)
        {
            GraphEdgeSinkAnchorViewModel targetSinkAnchorViewModel = hitGraphNodeViewModel.EdgeSinkAnchors.FirstOrDefault(item => item.GraphEdgeViewModel is null);
            if (targetSinkAnchorViewModel is not null)
            {
                AddEdge(hitGraphNodeViewModel, targetSinkAnchorViewModel);
            }
        }

        /// <summary>
        /// Collects the source and sink items and their anchor data, raises the cancellable
        /// preview, and adds the edge to the graph model only if no handler cancelled. The view
        /// model is expected to update from the graph, since no view model is created here.
        /// </summary>
        private void AddEdge(GraphNodeViewModel<IDataflowItem> hitGraphNodeViewModel, GraphEdgeSinkAnchorViewModel targetSinkAnchorViewModel, int hintSinkIndex = 0)
        {
            IDataflowItem sourceFrameworkItem = _graphEdgeSourceAnchorViewModel.GraphNodeViewModel.Item;
            IDataflowItem sinkFrameworkItem = hitGraphNodeViewModel.Item;
            object sourceData = _graphEdgeSourceAnchorViewModel.Item;
            object sinkData = targetSinkAnchorViewModel.GraphEdgeSinkAnchor.Item;

            if (OnPreviewAddEdge(sourceFrameworkItem, sinkFrameworkItem, sourceData, sinkData))
            {
                GraphViewModel.Graph.AddEdge(sourceFrameworkItem, sinkFrameworkItem, null, sourceData, sinkData, hintSinkIndex);
            }
        }

        /// <summary>
        /// Relocates the edge already on the sink anchor so that it comes from the dragged anchor's
        /// node, keeping the same sink node and anchor data. Both graph nodes are looked up from
        /// their items, and the preview event can veto the move.
        /// </summary>
        private void ReplaceEdge(GraphNodeViewModel<IDataflowItem> hitGraphNodeViewModel, GraphEdgeSinkAnchorViewModel connectedSinkAnchorViewModel)
        {
            GraphEdgeViewModel<IDataflowItem> existingGraphEdgeViewModel = connectedSinkAnchorViewModel.GraphEdgeViewModel;
            if (existingGraphEdgeViewModel is not null)
            {
                IDataflowItem sourceFrameworkItem = _graphEdgeSourceAnchorViewModel.GraphNodeViewModel.Item;
                IDataflowItem sinkFrameworkItem = hitGraphNodeViewModel.Item;

                object newSourceData = _graphEdgeSourceAnchorViewModel.Item;
                object newSinkData = connectedSinkAnchorViewModel.GraphEdgeSinkAnchor.Item;

                GraphEdge<IDataflowItem> edgeToMove = existingGraphEdgeViewModel.Edge;
                if (edgeToMove is not null)
                {
                    GraphNode<IDataflowItem> newSourceNode = GraphViewModel.Graph.FindNode(sourceFrameworkItem);
                    GraphNode<IDataflowItem> newSinkNode = GraphViewModel.Graph.FindNode(sinkFrameworkItem);

                    if (OnPreviewRelocateEdge(edgeToMove, newSourceNode, newSinkNode, newSourceData, newSinkData))
                    {
                        GraphViewModel.Graph.RelocateEdge(edgeToMove, newSourceNode, newSinkNode, null, newSourceData, newSinkData);
                    }
                }
            }
        }

        /// <summary>
        /// Wraps the request in routed event args, passing the graph as DataflowGraph (null for any
        /// other graph type), and raises it to bubble up. It returns true unless a handler set
        /// Cancel.
        /// </summary>
        protected bool OnPreviewAddEdge(IDataflowItem sourceItem, IDataflowItem sinkItem, object sourceData, object sinkData)
        {
            AddEdgeRoutedEventArgs newAddEdgeRoutedEventArgs = new(PreviewAddEdgeEvent, GraphViewModel.Graph as DataflowGraph, sourceItem, sinkItem, sourceData, sinkData);
            RaiseEvent(newAddEdgeRoutedEventArgs);
            return newAddEdgeRoutedEventArgs.Cancel == false;
        }

        /// <summary>
        /// Relocation counterpart: it carries the old edge, the new endpoint nodes and their anchor
        /// data, and returns true unless a handler set Cancel.
        /// </summary>
        protected bool OnPreviewRelocateEdge(GraphEdge<IDataflowItem> oldEdge, GraphNode<IDataflowItem> newSourceNode, GraphNode<IDataflowItem> newSinkNode, object newSourceData, object newSinkData)
        {
            RelocateEdgeRoutedEventArgs newRelocateEdgeRoutedEventArgs = new(PreviewRelocateEdgeEvent, GraphViewModel.Graph as DataflowGraph, oldEdge, newSourceNode, newSinkNode, newSourceData, newSinkData);
            RaiseEvent(newRelocateEdgeRoutedEventArgs);
            return newRelocateEdgeRoutedEventArgs.Cancel == false;
        }

        /// <summary>
        /// Subscribed in OnGraphViewModelChanged. Auto layout moves every node, so the root
        /// surface's size is refitted to the new extent.
        /// </summary>
        private void OnAutoLayoutExecuted(object sender, GraphViewModelAutoLayoutExecutedEventArgs graphViewModelAutoLayoutExecutedEventArgs)
        {
            UpdateRootSurfaceSize();
        }
    }
}
