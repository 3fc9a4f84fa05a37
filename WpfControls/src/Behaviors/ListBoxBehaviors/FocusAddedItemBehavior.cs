/*
 * Attached property that moves focus to an item newly added to a ListBox. It subscribes to the
 * ListBox's ItemCollection. On an Add it finds the owning ListBox by reading the collection's
 * non-public ModelParent property through reflection. It then queues the focus change on the
 * dispatcher at Loaded priority, so layout can generate the new item's container before it is
 * looked up.
 */
using System;
using System.Collections.Specialized;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace Ixvatro.Windows.Controls.Behaviors.ListBoxBehaviors
{
    public static class FocusAddedItemBehavior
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

            // Items is the ItemCollection, which reports changes whether items are added directly
            // or arrive through a bound source.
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
            if (e.Action == NotifyCollectionChangedAction.Add && e.NewItems != null && sender is ItemCollection)
            {
                // One static handler serves every ListBox and receives only the collection as
                // sender, so the ListBox has to be recovered from it. If the property is not
                // found, nothing happens.
                PropertyInfo propertyInfo = sender.GetType().GetProperty("ModelParent",
                    BindingFlags.Instance | BindingFlags.NonPublic);

                if (propertyInfo != null)
                {
                    if (propertyInfo.GetValue(sender, null) is ListBox listBox)
                    {
                        // NewStartingIndex is the position of the first added item. When several
                        // items arrive in one notification, that first one is focused.
                        listBox.Dispatcher.BeginInvoke(DispatcherPriority.Loaded,
                            new Action<ListBox, int>(FocusAddedListBoxItem), listBox, e.NewStartingIndex);
                    }
                }
            }
        }

        private static void FocusAddedListBoxItem(ListBox listBox, int listBoxItemIndex)
        {
            // ContainerFromIndex returns null when no container exists for that index, such as a
            // virtualized item out of view; the as-cast then passes null on.
            ListBoxItem listBoxItem = listBox.ItemContainerGenerator.ContainerFromIndex(listBoxItemIndex) as ListBoxItem;

            FocusManager.SetFocusedElement(listBox, listBoxItem);
        }

        #endregion

        #region Public Properties

        public static readonly DependencyProperty IsEnabledProperty =
            DependencyProperty.RegisterAttached("IsEnabled", typeof(bool), typeof(FocusAddedItemBehavior),
                new UIPropertyMetadata(false, OnIsEnabledChanged));

        #endregion
    }
}
