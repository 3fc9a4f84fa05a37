#region Imports

using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DataflowDiagramSurface.AttachedProperties;
using Ixvatro.Windows.Controls;

#endregion // Imports

namespace DataflowDiagramSurface.Behaviors
{
    /// <summary>
    /// Contains behavior to enable dragging a ListBoxItem
    /// </summary>
    public static class MoveListBoxItemBehavior
    {
        /// <summary>
        /// Attached to a ListBoxItem; setting it true subscribes the drag handlers and false
        /// unsubscribes them, so each item should toggle it once per state.
        /// </summary>
        public static readonly DependencyProperty IsEnabledProperty =
          DependencyProperty.RegisterAttached("IsEnabled", typeof(bool), typeof(MoveListBoxItemBehavior), new UIPropertyMetadata(false, OnIsEnabledChanged));

        /// <summary>
        /// Gets the attached property IsEnabledProperty, which determines whether the list
        /// box item can be dragged.
        /// </summary>
        public static bool GetIsEnabled(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsEnabledProperty);
        }

        /// <summary>
        /// Sets the attached property IsEnabledProperty, which determines whether the list
        /// box item can be dragged.
        /// </summary>
        public static void SetIsEnabled(DependencyObject obj, bool value)
        {
            obj.SetValue(IsEnabledProperty, value);
        }

        /// <summary>
        /// Adds or removes the event handlers to implement the drag behavior, when the value of the attached
        /// property changes.  The event handlers are added to the parent ListBoxItem.
        /// </summary>
        private static void OnIsEnabledChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            ListBoxItem listBoxItem = obj as ListBoxItem;

            // Only ListBoxItems carry the drag handlers; on any other element the property is
            // stored but has no effect.
            if (listBoxItem == null)
                return;

            if (!((e.NewValue is bool)))
                return;

            if ((bool)e.NewValue)
            {
                listBoxItem.PreviewMouseDown += OnPreviewMouseDown;
                listBoxItem.MouseMove += OnMouseMove;
                listBoxItem.MouseLeave += OnMouseLeave;
            }
            else
            {
                // Handlers are static, so removal matches the added delegates; removing twice or
                // without adding is harmless.
                listBoxItem.MouseMove -= OnMouseMove;
                listBoxItem.MouseLeave -= OnMouseLeave;
                listBoxItem.PreviewMouseDown -= OnPreviewMouseDown;
            }
        }

        private static void OnPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            ListBoxItem listBoxItem = sender as ListBoxItem;

            if (listBoxItem != null)
            {
                // Positions are taken relative to the hosting panel, the same frame used by the
                // Canvas Left and Top values being set.
                Point position = e.GetPosition(listBoxItem.Parent
                    as Panel);

                ListBoxItemAttachedProperties.SetMoveStartPoint(listBoxItem, position);
            }
        }

        /// <summary>
        /// Handles the mouse move event for a ListBoxItem attached property.  This provides the ability to drag
        /// the ListBoxItem.  Since the parent ListBox contains the Canvas (Absolute layout) where these items are hosted,
        /// we need to update the Canvas.SetLeft and Canvas.SetTop properties.
        /// </summary>
        private static void OnMouseMove(object sender, MouseEventArgs e)
        {
            ListBoxItem listBoxItem = sender as ListBoxItem;
            DataflowSurface dataflowSurface = null;
            if (listBoxItem != null)
            {
                dataflowSurface = listBoxItem.GetVisualTreeAncestor<DataflowSurface>();
            }
            if (dataflowSurface == null)
                return;

            // The cursor override is global, so it is cleared to null whenever the item is not
            // movable.
            Mouse.OverrideCursor = IsListBoxItemMovable(listBoxItem) ? Cursors.SizeAll : null;

            // A move only happens while the item holds mouse capture and a drag origin is recorded
            // on the surface, both set on left button down.
            if (dataflowSurface.DragPoint.HasValue && listBoxItem.IsMouseCaptured)
            {
                Point position = e.GetPosition(listBoxItem.Parent
                    as Panel);
                // Offsets are measured from the fixed drag origin, not the previous move. From
                // origin (50, 40) to (70, 30) with DragLeft 100 and DragTop 200 the item goes to
                // (120, 190).
                double dx = position.X - dataflowSurface.DragPoint.Value.X;
                double dy = position.Y - dataflowSurface.DragPoint.Value.Y;
                var newLeft = dataflowSurface.DragLeft + dx;
                var newTop = dataflowSurface.DragTop + dy;

                // Don't move an item further into negative x, y coordinates
                if ((dx >= 0 ||
                    newLeft > 0) &&
                    (dy >= 0 || newTop > 0))
                {
                    Canvas.SetLeft(listBoxItem, newLeft);
                    Canvas.SetTop(listBoxItem, newTop);

                    e.Handled = true;

                    // The root surface grows its canvas and scrolls the root viewer; nested
                    // surfaces instead expand their own list box to the item bounds.
                    if (DataflowSurface.IsRootDataflowSurface(dataflowSurface))
                    {
                        dataflowSurface.UpdateRootSurfaceSize(
                            listBoxItem,
                            newLeft,
                            newTop
                            );

                        var rootScrollViewer = DataflowSurface.GetRootScrollViewer(dataflowSurface);

                        var listBoxItemRectangle =
                            new Rect(newLeft, newTop, listBoxItem.ActualWidth, listBoxItem.ActualHeight);

                        // The two flags tell the scroll logic whether the item is moving down and
                        // right, or up and left.
                        DropBehavior.ScrollToMovingItem(rootScrollViewer,
                            listBoxItemRectangle,
                            dy >= 0,
                            dx >= 0,
                            dataflowSurface.GraphTemplateSelector
                            .LayoutConstants);
                    }
                    else
                    {
                        listBoxItem.BringIntoView();
                        var listBoxItemRectangle =
                            new Rect(newLeft, newTop, listBoxItem.ActualWidth, listBoxItem.ActualHeight);
                        dataflowSurface.ExpandListBoxToBounds(dataflowSurface.listBox, listBoxItemRectangle);
                    }

                    dataflowSurface.EvaluateObfuscationAndImpersonation(listBoxItem);

                    // This stores the latest position on the item, but the offset above is still
                    // taken from the surface's drag origin.
                    ListBoxItemAttachedProperties.SetMoveStartPoint(listBoxItem, position);
                }
            }
        }

        /// <summary>
        /// Clears the global size-all cursor set while hovering a movable item once the mouse leaves it.
        /// </summary>
        private static void OnMouseLeave(object sender, MouseEventArgs e)
        {
            if (Mouse.OverrideCursor == Cursors.SizeAll)
                Mouse.OverrideCursor = null;
        }

        /// <summary>
        /// An item can move only when it may be manipulated and the mouse is not over its drag-drop
        /// grip, so that the grip keeps its own drag and drop.
        /// </summary>
        public static bool IsListBoxItemMovable(ListBoxItem listBoxItem)
        {
            return DragBehavior.CanListBoxItemBeManipulated(listBoxItem) &&
                   !DragBehavior.IsMouseOverDragDropGrip(listBoxItem);
        }
    }
}
