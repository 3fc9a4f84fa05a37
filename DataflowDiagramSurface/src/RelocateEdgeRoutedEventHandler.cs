using System;
using System.Windows;

namespace DataflowDiagramSurface
{
    /// <summary>
    /// Delegate definition to handle relocating edges before they are updated
    /// on the underlying dataflow task.  Args contain the source and sink to be connected 
    /// by the new relocated Edge, as well as the dataItem being edited.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="args"> Contains EdgeViewModel with source and sink information </param>
    public delegate void RelocateEdgeRoutedEventHandler(object sender, RelocateEdgeRoutedEventArgs args);
}
