#region Imports

using System.Windows;

#endregion // Imports

namespace DataflowDiagramSurface.Behaviors
{
    /// <summary>
    /// Contains a behavior to update the surface size of the root dataflow surface on Loaded
    /// </summary>
    public static class UpdateCanvasSizeOnLoadedBehavior
    {
        /// <summary>
        /// Attached to a DataflowSurface; it sizes the root surface canvas each time Loaded fires,
        /// which can happen more than once.
        /// </summary>
        public static readonly DependencyProperty IsEnabledProperty =
          DependencyProperty.RegisterAttached("IsEnabled",
          typeof(bool),
          typeof(UpdateCanvasSizeOnLoadedBehavior),
          new UIPropertyMetadata(false, OnIsEnabledChanged));

        /// <summary>
        /// Gets the attached property IsEnabledProperty, which determines whether the root dataflow surface's
        /// canvas size should be updated when the dataflow surface's Loaded event is raised.
        /// </summary>
        public static bool GetIsEnabled(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsEnabledProperty);
        }

        /// <summary>
        /// Sets the attached property IsEnabledProperty, which determines whether the root dataflow surface's
        /// canvas size should be updated when the dataflow surface's Loaded event is raised.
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
            var listBoxItem = obj as DataflowSurface;

            // Despite its name, this variable holds the DataflowSurface; other element types are
            // ignored.
            if (listBoxItem == null)
                return;

            if (!((e.NewValue is bool)))
                return;

            if ((bool)e.NewValue)
            {
                listBoxItem.Loaded += OnLoaded;
            }
            else
            {
                listBoxItem.Loaded -= OnLoaded;
            }
        }

        private static void OnLoaded(object sender, RoutedEventArgs e)
        {
            var dataflowSurface = sender as DataflowSurface;

            if (dataflowSurface != null)
            {
                // This uses the size overload with no arguments, which is not tied to a moved
                // item.
                dataflowSurface.UpdateRootSurfaceSize();
            }
        }
    }
}
