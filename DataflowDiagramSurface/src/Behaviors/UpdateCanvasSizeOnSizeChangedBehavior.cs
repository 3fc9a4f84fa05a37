#region Imports

using System.Windows;
using System.Windows.Controls;
using Ixvatro.Windows.Controls;

#endregion // Imports

namespace DataflowDiagramSurface.Behaviors
{
    /// <summary>
    /// Contains a behavior to update the surface size of the root dataflow surface on SizeChanged.
    /// </summary>
    public static class UpdateCanvasSizeOnSizeChangedBehavior
    {
        /// <summary>
        /// Attached to a DataflowSurface; it resizes the canvas when the nearest enclosing
        /// ScrollViewer changes size.
        /// </summary>
        public static readonly DependencyProperty IsEnabledProperty =
          DependencyProperty.RegisterAttached("IsEnabled",
          typeof(bool),
          typeof(UpdateCanvasSizeOnSizeChangedBehavior),
          new UIPropertyMetadata(false, OnIsEnabledChanged));

        /// <summary>
        /// Gets the attached property IsEnabledProperty, which determines whether the root dataflow surface's
        /// canvas size should be updated when the parent scroll viewer's SizeChanged event is raised.
        /// </summary>
        public static bool GetIsEnabled(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsEnabledProperty);
        }

        /// <summary>
        /// Sets the attached property IsEnabledProperty, which determines whether the root dataflow surface's
        /// canvas size should be updated when the parent scroll viewer's SizeChanged event is raised.
        /// </summary>
        public static void SetIsEnabled(DependencyObject obj, bool value)
        {
            obj.SetValue(IsEnabledProperty, value);
        }

        /// <summary>
        /// Adds or removes the event handler to update the root dataflow surface's canvas size, 
        /// when the value of the attached property changes.
        /// </summary>
        private static void OnIsEnabledChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var dataflowSurface = obj as DataflowSurface;

            if (dataflowSurface == null)
                return;

            if (!((e.NewValue is bool)))
                return;

            if ((bool)e.NewValue)
            {
                // The ancestor is looked up when the value changes. If the surface is not yet
                // in a visual tree, the lookup is repeated once the surface has loaded.
                var scrollViewer = dataflowSurface.GetVisualTreeAncestor<ScrollViewer>();

                if (scrollViewer != null)
                    scrollViewer.SizeChanged += OnSizeChanged;
                else
                    dataflowSurface.Loaded += OnSurfaceLoaded;
            }
            else
            {
                dataflowSurface.Loaded -= OnSurfaceLoaded;
                // Unsubscribing finds the ancestor again, so it only works if the surface is still
                // under the same ScrollViewer.
                var scrollViewer = dataflowSurface.GetVisualTreeAncestor<ScrollViewer>();

                if (scrollViewer != null)
                    scrollViewer.SizeChanged -= OnSizeChanged;
            }
        }

        private static void OnSurfaceLoaded(object sender, RoutedEventArgs e)
        {
            var dataflowSurface = sender as DataflowSurface;
            if (dataflowSurface == null)
                return;

            dataflowSurface.Loaded -= OnSurfaceLoaded;

            if (!GetIsEnabled(dataflowSurface))
                return;

            var scrollViewer = dataflowSurface.GetVisualTreeAncestor<ScrollViewer>();
            if (scrollViewer != null)
                scrollViewer.SizeChanged += OnSizeChanged;
        }

        private static void OnSizeChanged(object sender, SizeChangedEventArgs sizeChangedEventArgs)
        {
            var scrollViewer = sender as ScrollViewer;
            if (scrollViewer != null)
            {
                // This goes from the viewer back to the DataflowSurface through its visual child;
                // if none is found, the size change is ignored.
                var dataflowSurface = scrollViewer.GetVisualChild<DataflowSurface>();
                if (dataflowSurface != null)
                {
                    dataflowSurface.UpdateRootSurfaceSize();
                }
            }
        }
    }
}
