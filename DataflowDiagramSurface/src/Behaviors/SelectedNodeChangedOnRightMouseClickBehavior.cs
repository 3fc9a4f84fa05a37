#region Imports

using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DataflowDiagramSurface.ViewModels;
using Ixvatro.Flow.FlowFramework.Dataflow;
using Ixvatro.Windows.Controls;

#endregion // Imports

namespace DataflowDiagramSurface.Behaviors
{
    /// <summary>
    /// Contains a behavior to change the SelectedIem property of a DataflowSurface upon a mouse right click
    /// </summary>
    public static class SelectedNodeChangedOnRightMouseClickBehavior
    {
        /// <summary>
        /// Attached to a ListBoxItem; it selects the node under a right click, for example before a
        /// context menu opens.
        /// </summary>
        public static readonly DependencyProperty IsEnabledProperty =
          DependencyProperty.RegisterAttached("IsEnabled",
          typeof(bool),
          typeof(SelectedNodeChangedOnRightMouseClickBehavior),
          new UIPropertyMetadata(false, OnIsEnabledChanged));

        /// <summary>
        /// Gets the attached property IsEnabledProperty, which determines whether the selected list
        /// box item changes on a right mouse click event.
        /// </summary>
        public static bool GetIsEnabled(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsEnabledProperty);
        }

        /// <summary>
        /// Sets the attached property IsEnabledProperty, which determines whether the selected list
        /// box item changes on a right mouse click event.
        /// </summary>
        public static void SetIsEnabled(DependencyObject obj, bool value)
        {
            obj.SetValue(IsEnabledProperty, value);
        }

        /// <summary>
        /// Adds or removes the event handlers to change the DataflowSurface's SelectedItem, 
        /// when the value of the attached property changes.  The event handlers are added 
        /// to the parent ListBoxItem.
        /// </summary>
        private static void OnIsEnabledChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            ListBoxItem listBoxItem = obj as ListBoxItem;

            if (listBoxItem == null)
                return;

            if (!((e.NewValue is bool)))
                return;

            if ((bool)e.NewValue)
            {
                // The preview event runs while tunneling, ahead of bubbling handlers on inner
                // elements, so selection is already set when they run.
                listBoxItem.PreviewMouseRightButtonDown += OnPreviewMouseRightButtonDown;
            }
            else
            {
                listBoxItem.PreviewMouseRightButtonDown -= OnPreviewMouseRightButtonDown;
            }
        }

        private static void OnPreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            ListBoxItem mouseOverListBoxItem = (e.OriginalSource as DependencyObject).GetVisualTreeAncestor<ListBoxItem>();
            ListBoxItem listBoxItem = sender as ListBoxItem;

            // This ignores clicks that start in a nested item, so only the innermost item selects.
            if (listBoxItem != null && mouseOverListBoxItem == listBoxItem)
            {
                SelectDataflowSurfaceGraphNode(listBoxItem);
            }
        }

        /// <summary>
        /// Calls the DataflowSurface's SelectedItemChanged method on the view model held by the ListBoxItem
        /// </summary>
        /// <param name="listBoxItem"> The ListBoxItem hosting the view model </param>
        public static void SelectDataflowSurfaceGraphNode(ListBoxItem listBoxItem)
        {
            // Nodes
            var viewModel = listBoxItem.DataContext as GraphNodeViewModel<IDataflowItem>;
            if (viewModel != null)
            {
                DataflowSurface dataflowSurface = listBoxItem.GetVisualTreeAncestor<DataflowSurface>();
                // Items outside a DataflowSurface do nothing.
                if (dataflowSurface != null)
                    dataflowSurface.SelectedItemChanged(viewModel);
            }
        }
    }
}
