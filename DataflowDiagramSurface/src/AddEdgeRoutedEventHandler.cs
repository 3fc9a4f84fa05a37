using System;
using System.Windows;

namespace DataflowDiagramSurface
{
    /// <summary>
    /// Delegate definition to handle adding edges before they are added to the underlying
    /// dataflow task.  Args contain the source and sink to be connected by the new Edge.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="args"> Contains EdgeViewModel with source and sink information </param>
    public delegate void AddEdgeRoutedEventHandler(object sender, AddEdgeRoutedEventArgs args);
}
