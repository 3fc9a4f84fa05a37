#region Imports

using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using DataflowDiagramSurface.ViewModels;
using Ixvatro.Flow.FlowFramework.Dataflow;
using Ixvatro.Windows.Controls;

#endregion // Imports

namespace DataflowDiagramSurface.Behaviors
{
    /// <summary>
    /// Contains a behavior to change the SelectedIem property of a DataflowSurface upon a mouse left click
    /// </summary>
    public static class SelectedItemChangedOnMouseClickBehavior
    {
        /// <summary>
        /// Attached to a ListBoxItem; it toggles a left-button handler that picks the node, edge or
        /// source anchor under the mouse.
        /// </summary>
        public static readonly DependencyProperty IsEnabledProperty =
          DependencyProperty.RegisterAttached("IsEnabled",
          typeof(bool),
          typeof(SelectedItemChangedOnMouseClickBehavior),
          new UIPropertyMetadata(false, OnIsEnabledChanged));

        /// <summary>
        /// Gets the attached property IsEnabledProperty, which determines whether the selected list
        /// box item changes on a mouse click event.
        /// </summary>
        public static bool GetIsEnabled(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsEnabledProperty);
        }

        /// <summary>
        /// Sets the attached property IsEnabledProperty, which determines whether the selected list
        /// box item changes on a mouse click event.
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
                // The handledEventsToo flag set to true lets the handler run even after an inner
                // element has marked the click handled.
                listBoxItem.AddHandler(
                    UIElement.MouseLeftButtonDownEvent, 
                    new MouseButtonEventHandler(OnMouseLeftButtonDown), 
                    true);
            }
            else
            {
                // RemoveHandler matches on the same static method, so a new delegate instance
                // removes the one added earlier.
                listBoxItem.RemoveHandler(
                    UIElement.MouseLeftButtonDownEvent, 
                    new MouseButtonEventHandler(OnMouseLeftButtonDown));
            }
        }

        /// <summary>
        /// Change the selected item of the DataflowSurface.  Positive hits are registered in the
        /// following order - Nodes, Edges, and Source Anchors.
        /// </summary>
        private static void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ListBoxItem mouseOverListBoxItem = (e.OriginalSource as DependencyObject).GetVisualTreeAncestor<ListBoxItem>();
            ListBoxItem listBoxItem = sender as ListBoxItem;

            // Clicks are ignored when they come from a nested item inside this one, so only the
            // innermost item reacts.
            if (listBoxItem != null && mouseOverListBoxItem == listBoxItem)
            {
                DataflowSurface dataflowSurface = listBoxItem.GetVisualTreeAncestor<DataflowSurface>();

                if (dataflowSurface == null)
                    return;

                // Nodes
                var viewModel = listBoxItem.DataContext as GraphNodeViewModel<IDataflowItem>;
                if (viewModel != null &&
                    MoveListBoxItemBehavior.IsListBoxItemMovable(listBoxItem))
                {
                    // Selection and drag state are set only if mouse capture succeeds, because the
                    // move handler requires capture.
                    var captureSuccess = listBoxItem.CaptureMouse();

                    if (captureSuccess)
                    {
                        dataflowSurface.SelectedItemChanged(viewModel);
                        // These values are the drag origin and the starting Canvas position used
                        // by the move behavior to compute new positions.
                        dataflowSurface.DragPoint = e.GetPosition(listBoxItem.Parent as Panel);
                        dataflowSurface.DragLeft = Canvas.GetLeft(listBoxItem);
                        dataflowSurface.DragTop = Canvas.GetTop(listBoxItem);
                        e.Handled = true;
                    }
                }

                // Edges
                var edgeViewModel = listBoxItem.DataContext as GraphEdgeViewModel<IDataflowItem>;
                if (edgeViewModel != null)
                {
                    // An edge is selected only when one of its Path shapes is under the mouse, so
                    // clicks on empty parts of its bounding box are ignored.
                    foreach (var path in listBoxItem.GetVisualTreeDescendants<Path>())
                    {
                        if (path != null)
                        {
                            if (path.IsMouseOver)
                            {
                                dataflowSurface.SelectedItemChanged(edgeViewModel);
                                e.Handled = true;
                            }
                        }
                    }
                }

                // Source anchors
                var source = listBoxItem.DataContext as GraphEdgeSourceAnchorViewModel;
                if (source != null)
                {
                    // Clicking a source anchor selects the edge it belongs to; an anchor with no
                    // edge leaves the selection unchanged.
                    edgeViewModel = source.GraphEdgeViewModel;

                    if (edgeViewModel != null)
                    {
                        dataflowSurface.SelectedItemChanged(edgeViewModel);
                        e.Handled = true;
                    }
                }
            }
        }
    }
}
