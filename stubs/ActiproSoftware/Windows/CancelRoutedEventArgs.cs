// Stand-in for ActiproSoftware.Windows.CancelRoutedEventArgs of the editor controls library, written from its callers
// in 004 (AddEdgeRoutedEventArgs, RelocateEdgeRoutedEventArgs: a routed event a handler can cancel).
using System.Windows;

namespace ActiproSoftware.Windows
{
    /// <summary>
    /// Routed event data with a Cancel flag that handlers set to stop the action being announced.
    /// </summary>
    public class CancelRoutedEventArgs : RoutedEventArgs
    {
        public CancelRoutedEventArgs()
        {
        }

        public CancelRoutedEventArgs(RoutedEvent routedEvent) : base(routedEvent)
        {
        }

        public bool Cancel { get; set; }
    }
}
