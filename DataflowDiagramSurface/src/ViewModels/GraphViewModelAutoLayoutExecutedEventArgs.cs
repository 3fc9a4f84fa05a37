/*
 * Event data carrying the bounding rectangle produced by an auto-layout run. The rectangle is set
 * only in the constructor.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows;

namespace DataflowDiagramSurface.ViewModels
{
    public class GraphViewModelAutoLayoutExecutedEventArgs : EventArgs
    {
        public GraphViewModelAutoLayoutExecutedEventArgs(Rect boundingBox)
        {
            LayoutBoundingBox = boundingBox;
        }
        public Rect LayoutBoundingBox { get; private set; }

    }
}
