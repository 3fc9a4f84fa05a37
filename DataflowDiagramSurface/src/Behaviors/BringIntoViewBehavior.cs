/*
 * Attached behavior for a Canvas that cancels automatic scroll-into-view requests. Enabling it
 * adds a RequestBringIntoView handler and disabling it removes the handler. The handler looks up
 * the enclosing DataflowSurface and marks the request handled in two cases: the surface has
 * SwallowBringIntoView set, or the requesting element is a ListBoxItem whose DataContext is an
 * edge view model. Objects that are not a Canvas are ignored.
 */
using System.Windows;
using System.Windows.Controls;
using DataflowDiagramSurface;
using DataflowDiagramSurface.ViewModels;
using Ixvatro.Flow.FlowFramework.Dataflow;
using Ixvatro.Windows.Controls;

namespace DataflowDiagramSurface.Behaviors
{
    public static class BringIntoViewBehavior
    {
        #region IsEnabled Attached Property

        public static bool GetIsEnabled(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsEnabledProperty);
        }

        public static void SetIsEnabled(DependencyObject obj, bool value)
        {
            obj.SetValue(IsEnabledProperty, value);
        }

        #endregion

        public static readonly DependencyProperty IsEnabledProperty =
            DependencyProperty.RegisterAttached("IsEnabled", typeof(bool), typeof(BringIntoViewBehavior), new UIPropertyMetadata(false, OnIsEnabledChanged));

        private static void OnIsEnabledChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var canvas = obj as Canvas;
            if (canvas == null) 
                { return; }
            if (!(e.NewValue is bool))
                { return; }

            // The change callback runs only when the value actually changes, so repeated
            // assignments of true do not subscribe the shared static handler twice.
            if ((bool)e.NewValue)
                canvas.RequestBringIntoView += OnRequestBringIntoView;
            else
                canvas.RequestBringIntoView -= OnRequestBringIntoView;
        }

        private static void OnRequestBringIntoView(object sender, RequestBringIntoViewEventArgs e)
        {
            var canvas = sender as Canvas;
            if (canvas != null)
            {
                var dataflowSurface = canvas.GetVisualTreeAncestor<DataflowSurface>();
                if (dataflowSurface != null)
                {
                    var targetListBoxItem = e.TargetObject as ListBoxItem;
                    // RequestBringIntoView bubbles, so marking it handled here keeps ancestors
                    // such as the surface's ScrollViewer from scrolling to the target. Selecting
                    // an edge therefore never moves the view.
                    if (dataflowSurface.SwallowBringIntoView || (targetListBoxItem != null && targetListBoxItem.DataContext is GraphEdgeViewModel<IDataflowItem>))
                        e.Handled = true;
                }
            }
        }
    }
}
