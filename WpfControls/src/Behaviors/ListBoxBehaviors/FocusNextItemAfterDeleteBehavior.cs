/*
 * Attached property that, after an item is removed from a ListBox, focuses the item now at the
 * removed position, or the new last item if the removed one was last. It listens to the ListBox's
 * ItemCollection. It recovers the owning ListBox from the collection's non-public ModelParent
 * property through reflection. The container at the old index is focused right away, inside the
 * change notification.
 */
using System;
using System.Collections.Specialized;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Ixvatro.Windows.Controls.Behaviors.ListBoxBehaviors
{
    public static class FocusNextItemAfterDeleteBehavior
    {
        #region Public Methods

        public static bool GetIsEnabled(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsEnabledProperty);
        }


        public static void SetIsEnabled(DependencyObject obj, bool value)
        {
            obj.SetValue(IsEnabledProperty, value);
        }

        #endregion

        #region Private Methods

        private static void OnIsEnabledChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            if (!(obj is ListBox listBox))
                return;

            if (!(e.NewValue is bool))
                return;

            if (listBox.Items is INotifyCollectionChanged itemsSource)
            {
                if ((bool)e.NewValue)
                {
                    itemsSource.CollectionChanged += CollectionChanged;
                }
                else
                {
                    itemsSource.CollectionChanged -= CollectionChanged;
                }
            }
        }

        private static void CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Remove && e.OldItems != null &&
                sender is ItemCollection)
            {
                // The shared handler gets only the collection as sender, so reflection is the
                // route back to the ListBox. When the property is missing, no focus change
                // happens.
                PropertyInfo propertyInfo = sender.GetType().GetProperty("ModelParent",
                    BindingFlags.Instance | BindingFlags.NonPublic);

                if (propertyInfo != null)
                {
                    if (propertyInfo.GetValue(sender, null) is ListBox listBox)
                    {
                        // Runs synchronously with no dispatcher hop, unlike the queued focus used
                        // for added items.
                        FocusSelectedItem(listBox, e.OldStartingIndex);
                    }
                }
            }
        }

        private static void FocusSelectedItem(ListBox listBox, int listBoxItemIndex)
        {
            // Example: with five items, removing index 4 leaves four, so 4 is out of range and
            // becomes 3, the new last item. Removing index 2 keeps 2, which is now the item that
            // followed the removed one.
            if (listBoxItemIndex >= listBox.Items.Count)
            {
                listBoxItemIndex = listBox.Items.Count - 1;
            }

            // When the list is now empty, Count - 1 gives -1 and nothing is focused.
            if (listBoxItemIndex >= 0)
            {
                // Leaves focus unchanged when no container exists for that index, as with a
                // virtualized item out of view.
                if (listBox.ItemContainerGenerator.ContainerFromIndex(listBoxItemIndex) is not ListBoxItem item)
                    return;

                FocusManager.SetFocusedElement(listBox, item);
            }
        }

        #endregion

        #region Public Properties

        public static readonly DependencyProperty IsEnabledProperty =
            DependencyProperty.RegisterAttached("IsEnabled", typeof(bool), typeof(FocusNextItemAfterDeleteBehavior),
                new UIPropertyMetadata(false, OnIsEnabledChanged));

        #endregion
    }
}
