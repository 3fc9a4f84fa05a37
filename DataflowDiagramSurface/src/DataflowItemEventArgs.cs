using System;
using System.Windows;
using Ixvatro.Flow.FlowFramework.Dataflow;

namespace DataflowDiagramSurface
{
    /// <summary>
    /// Custom event arguments that are passed when single DataflowItem related event occurs on the dataflow diagram surface.
    /// </summary>
    public class DataflowItemEventArgs : EventArgs
    {
        /// <summary>
        /// The dataflow item this event targets.
        /// </summary>
        public IDataflowItem DataflowItem { get; set; }
    }
}
