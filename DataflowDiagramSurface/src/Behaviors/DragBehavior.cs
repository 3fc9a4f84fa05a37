/*
 * Attached behavior on a ListBox that starts a drag-and-drop when the mouse moves over a selected
 * item's drag grip. The MouseMove handler finds the ListBoxItem under the pointer and checks three
 * things: the item is selected, it is not under a Thumb or button, and its Expander is hovered. It
 * then requires the pointer to lie inside the canvas named "dragDropGripCanvas" in the expander's
 * content template. Only when all of these hold does it call DragAndDrop.StartDrag with the item's
 * DataContext as the payload. The two public checks can also be used on their own.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;

using System;
using DataflowDiagramSurface;
using Ixvatro.Windows.Controls;
using Ixvatro.Windows.Controls.DragAndDrop;

namespace DataflowDiagramSurface.Behaviors
{
    public static class DragBehavior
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
            DependencyProperty.RegisterAttached("IsEnabled", typeof(bool), typeof(DragBehavior), new UIPropertyMetadata(false, OnIsEnabledChanged));

        private static void OnIsEnabledChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var listBox = obj as ListBox;
            if (listBox == null) 
                return;

            if (!(e.NewValue is bool)) 
                return;

            if ((bool) e.NewValue)
            {
                listBox.MouseMove += OnMouseMove;
            }
            else
            {
                listBox.MouseMove -= OnMouseMove;
            }
            
        }
        private static void OnMouseMove(object sender, MouseEventArgs e)
        {
            var draggableElement = e.OriginalSource as DependencyObject;
            // A Run is a text content element, not a Visual, so the visual-tree search must start
            // from its parent instead.
            if (e.OriginalSource is Run)
            {
                draggableElement = ((Run)e.OriginalSource).Parent;
            }
            // The element under the pointer may be deep inside the item's template, so the search
            // climbs to the nearest ListBoxItem. A null result means the pointer is not over any
            // item.
            var listBoxItem = WpfHelper.GetVisualTreeAncestor<ListBoxItem>(draggableElement);
            if (listBoxItem != null && listBoxItem.IsSelected && IsListBoxItemDraggable(listBoxItem))
            {
                DragAndDrop.StartDrag(e, listBoxItem, listBoxItem.DataContext);
            }
        }

        /// <summary>
        /// Returns true only when the pointer is not over a Thumb or ButtonBase, the item's
        /// Expander reports the mouse over it, and WpfHelper reports this item as the first hit
        /// ListBoxItem. In every other case it returns false, which leaves resize thumbs and
        /// buttons free to handle the mouse themselves.
        /// </summary>
        public static Boolean CanListBoxItemBeManipulated(ListBoxItem listBoxItem)
        {
            // If we're over a thumb, let the thumb have it.
            if (!listBoxItem.IsMouseOverVisual<Thumb>() && !listBoxItem.IsMouseOverVisual<ButtonBase>())
            {
                Expander expander = listBoxItem.GetVisualChild<Expander>();
                if (expander != null && expander.IsMouseOver && WpfHelper.IsFirstHitVisual<ListBoxItem>(listBoxItem))
                {
                    return true;
                }
            }
            return false;
        }

        private static Boolean IsListBoxItemDraggable(ListBoxItem listBoxItem)
        {
            // The item must sit under some ListBox before the hover and grip checks are run.
            if (listBoxItem.GetVisualTreeAncestor<ListBox>() != null)
            {
                if (CanListBoxItemBeManipulated(listBoxItem))
                {
                    if(IsMouseOverDragDropGrip(listBoxItem))
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Looks up the part named "contentPresenter" in the expander's template, then the canvas
        /// named "dragDropGripCanvas" in that presenter's content template. It returns false if the
        /// expander, canvas, window or mouse position is missing.
        /// </summary>
        public static Boolean IsMouseOverDragDropGrip(ListBoxItem listBoxItem)
        {
            Expander expander = listBoxItem.GetVisualChild<Expander>();
            if (expander != null)
            {
                Canvas dragDropCanvas = null;
                ContentPresenter cp = expander.Template.FindName("contentPresenter", expander) as ContentPresenter;
                if (cp != null)
                {
                    dragDropCanvas = cp.ContentTemplate.FindName("dragDropGripCanvas", cp) as Canvas;
                }

                if (dragDropCanvas != null)
                {
                    var window = dragDropCanvas.GetVisualTreeAncestor<Window>();
                    if (window != null)
                    {
                        // The canvas bounds and the mouse position are both taken relative to the
                        // same Window, so the containment test compares like coordinates.
                        var bounds = DataflowSurface.GetBounds<Window>(dragDropCanvas);
                        var mousePos = window.GetMousePosition();
                        if (mousePos != null && bounds.Contains((Point)mousePos))
                        {
                            return true;
                        }
                    }
                }

            }
            
            return false;
        }

    }
}
