/*
 * Attached behavior that makes a ListBox on the diagram a drop target. Enabling it sets AllowDrop
 * and hooks DragOver and Drop, and disabling it undoes all three. DragOver auto-scrolls and asks
 * the surface's graph view model whether the data could be dropped, without performing the drop.
 * Drop repeats the same evaluation with performDrop set to true. After a successful move the new
 * node is selected and the surrounding list box or root surface is resized. The view then scrolls
 * to the node, and a follow-up evaluation on the node is queued for when the application is idle.
 * The public scroll helpers bring an item's padded bounds into view.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using System.Windows.Threading;
using DataflowDiagramSurface;
using DataflowDiagramSurface.ViewModels;
using Ixvatro.Flow.FlowFramework.Dataflow;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Windows.Controls;

namespace DataflowDiagramSurface.Behaviors
{
    public static class DropBehavior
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
            DependencyProperty.RegisterAttached("IsEnabled", typeof(bool), typeof(DropBehavior), new UIPropertyMetadata(false, OnIsEnabledChanged));

        private static void OnIsEnabledChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var listBox = obj as ListBox;
            if (listBox == null) 
                return;

            if (!(e.NewValue is bool)) 
                return;

            if ((bool) e.NewValue)
            {
                listBox.AllowDrop = true;

                listBox.DragOver += OnDragOver;
                listBox.Drop += OnDrop;
            }
            else
            {
                listBox.AllowDrop = false;

                listBox.DragOver -= OnDragOver;
                listBox.Drop -= OnDrop;
            }
        }

        /// <summary>
        /// A static value shared by every list box and surface. It holds the effect last computed
        /// by the innermost list box under the pointer.
        /// </summary>
        public static DragDropEffects CachedDragEffects { get; set; }
        private static void OnDragOver(object sender, DragEventArgs e)
        {
            var listBox = sender as ListBox;

            if (listBox == null) 
                return;

            DataflowSurface dataflowSurface = listBox.GetVisualTreeAncestor<DataflowSurface>();

            if (dataflowSurface == null)
                { return; }

            // Scrolling happens on every DragOver, including events that bubble up from nested
            // list boxes.
            WpfHelper.ScrollOnDragOver(listBox, e.GetPosition(listBox));

            // Only the list box that is the nearest ListBox ancestor of the element under the
            // pointer evaluates the drop. Outer list boxes receiving the bubbled event reuse the
            // cached result instead of overriding it with their own answer.
            if (WpfHelper.GetVisualTreeAncestor<ListBox>(e.OriginalSource as DependencyObject) == listBox)
            {
                e.Effects = DragDropEffects.None;
                ListBox_DragDropHandler(listBox, false, e);
                CachedDragEffects = e.Effects;
            }
            else
            {
                e.Effects = CachedDragEffects;
            }
        }

        private static void OnDrop(object sender, DragEventArgs e)
        {
            // Marking Drop handled keeps outer list boxes that also use this behavior from running
            // the drop a second time as the event bubbles.
            ListBox_DragDropHandler(sender as ListBox, true, e);
            e.Handled = true;
        }

        /// <summary>
        /// The effect is reset to None first, so every early return and every refused drop reports
        /// that no drop is possible.
        /// </summary>
        private static void ListBox_DragDropHandler(ListBox listBox, Boolean performDrop, DragEventArgs e)
        {
            e.Effects = DragDropEffects.None;
            var dataflowSurface = listBox.GetVisualTreeAncestor<DataflowSurface>();

            if (dataflowSurface == null)
                return;

            if (dataflowSurface.GraphViewModel != null)
            {
                // By default the new item goes into the surface's container. If the list box is
                // bound to a node or a graph whose item is a DataflowGraph, the item goes into
                // that graph's root container instead.
                IFrameworkItem parentContainer = dataflowSurface.Container;
                GraphNodeViewModel<IDataflowItem> graphNodeViewModel = listBox.DataContext as GraphNodeViewModel<IDataflowItem>;
                GraphViewModel<IDataflowItem> graphViewModel = listBox.DataContext as GraphViewModel<IDataflowItem>;
                if (graphNodeViewModel != null)
                {
                    DataflowGraph dataflowGraph = graphNodeViewModel.Item as DataflowGraph;
                    if (dataflowGraph != null)
                    {
                        parentContainer = dataflowGraph.RootContainer as IFrameworkItem;
                    }
                }
                else if (graphViewModel != null)
                {
                    DataflowGraph dataflowGraph = graphViewModel.Graph as DataflowGraph;
                    if (dataflowGraph != null)
                    {
                        parentContainer = dataflowGraph.RootContainer as IFrameworkItem;
                    }
                }

                // The drop position is taken relative to the surface rather than the list box,
                // whatever the nesting depth. When performDrop is false, the call only reports the
                // effect that a drop would have.
                e.Effects = dataflowSurface.GraphViewModel.DropDataObject(e.Data, performDrop, parentContainer, e.GetPosition(dataflowSurface), out GraphNodeViewModel<IDataflowItem> newGraphNodeViewModel);

                if (newGraphNodeViewModel != null)
                {
                    // Focus moves to the list box before the new node is selected, so the
                    // selection lands in the list box that just received the drop.
                    listBox.Focus();
                    dataflowSurface.SelectedItemChanged(newGraphNodeViewModel);
                }

                /********* UI UPDATES **********/
                if (e.Effects == DragDropEffects.Move & performDrop)
                {
                    // A list box inside a ListBoxItem belongs to a group node, so that item's
                    // bounding box is recomputed and the inner list box is grown to fit it. At the
                    // root, the whole surface is resized instead, and the view scrolls to the new
                    // node.
                    var listboxItem = listBox.GetVisualTreeAncestor<ListBoxItem>();
                    if (listboxItem != null)
                    {
                        dataflowSurface.SetListBoxItemsBoundingBox(listboxItem);
                        dataflowSurface.ExpandListBoxToBounds(listBox, dataflowSurface.ListBoxItemsBoundingBox);
                    }
                    else
                    {
                        dataflowSurface.UpdateRootSurfaceSize();
                        if (newGraphNodeViewModel != null)
                        {
                            ScrollToItem(DragOverBehavior.GetRootSurfaceScrollViewer(listBox), newGraphNodeViewModel.Bounds, dataflowSurface.GraphTemplateSelector.LayoutConstants);
                        }
                    }
                    if (newGraphNodeViewModel != null)
                    {
                        // The call is queued at ApplicationIdle, so it runs after the resize and
                        // layout work triggered above has been processed.
                        listBox.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        dataflowSurface.EvaluateObfuscationAndImpersonation(newGraphNodeViewModel);
                    }), DispatcherPriority.ApplicationIdle);
                    }
                }
            }
        }

        /// <summary>
        /// Scrolls just far enough to show the item plus the layout padding. For example, with
        /// ViewportHeight 500, VerticalOffset 100, a Bottom of 650 and a padding of 20, the padded
        /// bottom is 670, which exceeds 600, so the view scrolls to 170. A null scroll viewer does
        /// nothing.
        /// </summary>
        public static void ScrollToItem(ScrollViewer scrollViewer, Rect itemBounds, LayoutConstants layoutConstants)
        {
            if (scrollViewer != null)
            {
                ScrollVerticallyToItem(scrollViewer, itemBounds, layoutConstants);
                ScrollHorizontallyToItem(scrollViewer, itemBounds, layoutConstants);
            }
        }

        private static void ScrollVerticallyToItem(ScrollViewer scrollViewer, Rect itemBounds, LayoutConstants layoutConstants)
        {
            // The bottom edge is checked first, so an item taller than the viewport is aligned by
            // its padded bottom and its top may stay out of view.
            double paddedBottom = itemBounds.Bottom + layoutConstants.ExpandedListBoxItemBoundsHeightPadding;
            if (paddedBottom > scrollViewer.ViewportHeight + scrollViewer.VerticalOffset)
            {
                scrollViewer.ScrollToVerticalOffset(paddedBottom - scrollViewer.ViewportHeight);
            }
            else if (itemBounds.Top < scrollViewer.VerticalOffset)
            {
                scrollViewer.ScrollToVerticalOffset(itemBounds.Top);
            }
        }

        private static void ScrollHorizontallyToItem(ScrollViewer scrollViewer, Rect itemBounds, LayoutConstants layoutConstants)
        {
            double paddedRight = itemBounds.Right + layoutConstants.ExpandedListBoxItemBoundsWidthPadding;
            if (paddedRight > scrollViewer.ViewportWidth + scrollViewer.HorizontalOffset)
            {
                scrollViewer.ScrollToHorizontalOffset(paddedRight - scrollViewer.ViewportWidth);
            }
            else if (itemBounds.Left < scrollViewer.HorizontalOffset)
            {
                scrollViewer.ScrollToHorizontalOffset(itemBounds.Left);
            }
        }

        /// <summary>
        /// Unlike ScrollToItem, this only scrolls in the direction of motion. An item moving
        /// downward can push the view down but never pulls it up, and the same holds for rightward
        /// moves horizontally.
        /// </summary>
        public static void ScrollToMovingItem(ScrollViewer scrollViewer, Rect itemBounds, bool movingDownward, bool movingRightward, LayoutConstants layoutConstants)
        {
            if (scrollViewer != null)
            {
                ScrollVerticallyToMovingItem(scrollViewer, itemBounds, movingDownward, layoutConstants);
                ScrollHorizontallyToMovingItem(scrollViewer, itemBounds, movingRightward, layoutConstants);
            }
        }

        private static void ScrollVerticallyToMovingItem(ScrollViewer scrollViewer, Rect itemBounds, bool movingDownward, LayoutConstants layoutConstants)
        {
            double paddedBottom = itemBounds.Bottom + layoutConstants.ExpandedListBoxItemBoundsHeightPadding;
            if (movingDownward && paddedBottom > scrollViewer.ViewportHeight + scrollViewer.VerticalOffset)
            {
                scrollViewer.ScrollToVerticalOffset(paddedBottom - scrollViewer.ViewportHeight);
            }
            else if (!movingDownward && itemBounds.Top < scrollViewer.VerticalOffset)
            {
                scrollViewer.ScrollToVerticalOffset(itemBounds.Top);
            }
        }

        private static void ScrollHorizontallyToMovingItem(ScrollViewer scrollViewer, Rect itemBounds, bool movingRightward, LayoutConstants layoutConstants)
        {
            double paddedRight = itemBounds.Right + layoutConstants.ExpandedListBoxItemBoundsWidthPadding;
            if (movingRightward && paddedRight > scrollViewer.ViewportWidth + scrollViewer.HorizontalOffset)
            {
                scrollViewer.ScrollToHorizontalOffset(paddedRight - scrollViewer.ViewportWidth);
            }
            else if (!movingRightward && itemBounds.Left < scrollViewer.HorizontalOffset)
            {
                scrollViewer.ScrollToHorizontalOffset(itemBounds.Left);
            }
        }
    }
}
