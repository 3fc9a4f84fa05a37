using System;
using System.Linq;
using System.Windows;

namespace DataflowDiagramSurface
{
    public class LayoutConstants
    {
        #region Public Properties

        #region General Layout Constant Properties

        /// <summary>
        /// The initial width of a node when it is initially rendered onto the design surface.
        /// </summary>
        public double InitialNodeWidth { get; set; }

        /// <summary>
        /// The initial height of a node when it is initially rendered onto the design surface.
        /// </summary>
        public double InitialNodeHeight { get; set; }

        /// <summary>
        /// The minimum width that a node should be collapsed to.
        /// </summary>
        public double MinimumNodeWidth { get; set; }

        /// <summary>
        /// The minimum height that a node should be collapsed to.
        /// </summary>
        public double MinimumNodeHeight { get; set; }

        /// <summary>
        /// The initial width of a container when it is initially rendered onto the design surface.
        /// </summary>
        public double InitialContainerWidth { get; set; }

        /// <summary>
        /// The initial height of a container when it is initially rendered onto the design surface.
        /// </summary>
        public double InitialContainerHeight { get; set; }

        /// <summary>
        /// The minimum width that a container should be collapsed to.
        /// </summary>
        public double MinimumContainerWidth { get; set; }

        /// <summary>
        /// The minimum height that a container should be collapsed to.
        /// </summary>
        public double MinimumContainerHeight { get; set; }

        /// <summary>
        /// The margin to leave, at minimum, between two parallel Nodes in a graph.
        /// </summary>
        public double GraphEdgeMinimumHorizontalNodeSpacing { get; set; }

        /// <summary>
        /// The margin to leave, at minimum, between two parallel Nodes in a graph.
        /// </summary>
        public double GraphEdgeMinimumVerticalNodeSpacing { get; set; }

        /// <summary>
        /// The vertical spacing between sink anchor points.
        /// </summary>
        public double SinkAnchorDisplaySpacing { get; set; }

        /// <summary>
        /// The horizontal multiplier between anchor horizontal offsets and the width of an anchor.
        /// </summary>
        public double AnchorHorizontalSpacingMultiplier { get; set; }

        /// <summary>
        /// The horizontal distance from a collapsed component to the source anchor used by the selected component.
        /// </summary>
        public double SourceAnchorDistanceFromCollapsedNode { get; set; }

        /// <summary>
        /// The half Width of the source anchor arrow
        /// </summary>
        public Int32 SourceAnchorHalfWidth { get; set; }

        /// <summary>
        /// The Height of the source anchor arrow
        /// </summary>
        public Int32 SourceAnchorHeight { get; set; }

        /// <summary>
        /// The estimated height of the headers between nodes for initial graph layout
        /// </summary>
        public Int32 AutoLayoutApproximateHeaderHeight { get; set; }

        /// <summary>
        /// The padding applied to the width of containers for the layout
        /// </summary>
        public Int32 AutoLayoutContainerWidthPadding { get; set; }

        /// <summary>
        /// The maximum height of a node in the initial graph layout
        /// </summary>
        public Int32 AutoLayoutGraphNodeMaximumHeight { get; set; }

        /// <summary>
        /// The maximum width of a node in the initial graph layout
        /// </summary>
        public Int32 AutoLayoutGraphNodeMaximumWidth { get; set; }

        /// <summary>
        /// The estimated height of the edges in the initial graph layout
        /// </summary>
        public Int32 AutoLayoutEstimatedEdgeHeight { get; set; }

        /// <summary>
        /// This distance is applied to the vertical distance between the canvasScrollViewer and the max child element to ensure that the scrollbar appears.
        /// </summary>
        public Int32 HeightDifferenceOfScrollContentPresenterAndCanvasHeight { get; set; }

        /// <summary>
        /// This distance is applied to the horizontal distance between the canvasScrollViewer and the max child element to ensure that the scrollbar appears.
        /// </summary>
        public Int32 WidthDifferenceOfScrollContentPresenterAndCanvasWidth { get; set; }

        /// <summary>
        /// This distance is applied to the height difference between the expanded list box and the viewing bounds to ensure that the scroll bars appear
        /// </summary>
        public Int32 ExpandedListBoxBoundsHeightPadding { get; set; }

        /// <summary>
        /// This distance is applied to the width difference between the expanded list box and the viewing bounds to ensure that the scroll bars appear
        /// </summary>
        public Int32 ExpandedListBoxBoundsWidthPadding { get; set; }

        /// <summary>
        /// This ensures that the dashes/arrow of the items in the source/sink list appear correctly
        /// </summary>
        public Int32 ExpandedListBoxItemBoundsHeightPadding { get; set; }

        /// <summary>
        /// This ensures that the dashes/arrow of the items in the source/sink list appear correctly
        /// </summary>
        public Int32 ExpandedListBoxItemBoundsWidthPadding { get; set; }

        /// <summary>
        /// This ensures the scroll bar does not appear on items in the source/sink list when resized accordingly
        /// </summary>
        public Int32 ResizedListBoxItemWidthPadding { get; set; }

        /// <summary>
        /// This is the stroke thickness of the line portion of the source/sink path lines
        /// </summary>
        public Double ArrowLineThickness { get; set; }

        /// <summary>
        /// This is the length of the arrow triangle at the end of the source/sink path lines
        /// </summary>
        public Double ArrowLineArrowLength { get; set; }

        /// <summary>
        /// This is the amount of pixels to the scroll viewer should scroll by on a given event
        /// </summary>
        public Double UnitsToScroll { get; set; }

        /// <summary>
        /// This is the distance away from the edge (left,right,top, bottom) of when scrolling should
        /// begin when dragging an item over the design surface
        /// </summary>
        public double ScrollTriggerDistance { get; set; }

        #endregion

        #endregion
    }
}
