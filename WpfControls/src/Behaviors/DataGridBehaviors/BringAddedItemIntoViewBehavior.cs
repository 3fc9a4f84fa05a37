/*
 * Attached IsEnabled property that, when turned on for a DataGrid, subscribes to the grid's Items
 * collection changes and scrolls the first newly added item into view. The static change handler
 * gets only the ItemCollection as sender, so it finds the owning DataGrid by reading a non-public
 * property through reflection. Turning the property off unsubscribes the same handler.
 */
using System.Collections.Specialized;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;

namespace Ixvatro.Windows.Controls.Behaviors.DataGridBehaviors
{
    // Bring DataGrid Newly Added Item Into View Using MVVM
    public static class BringAddedItemIntoViewBehavior
    {
        public static readonly DependencyProperty IsEnabledProperty = DependencyProperty.RegisterAttached("IsEnabled", typeof(bool), typeof(BringAddedItemIntoViewBehavior), new UIPropertyMetadata(false, OnIsEnabledChanged));

        public static bool GetIsEnabled(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsEnabledProperty);
        }

        public static void SetIsEnabled(DependencyObject obj, bool value)
        {
            obj.SetValue(IsEnabledProperty, value);
        }

        /// <summary>
        /// WPF runs this callback only when the value actually changes, so each switch to true adds
        /// one subscription and each switch back to false removes it.
        /// </summary>
        private static void OnIsEnabledChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var dataGrid = obj as DataGrid;
            if (dataGrid == null)
                return;

            if (!(e.NewValue is bool))
                return;

            INotifyCollectionChanged itemCollection = dataGrid.Items;
            if (itemCollection != null)
            {
                if ((bool)e.NewValue)
                    itemCollection.CollectionChanged += CollectionChanged;
                else
                    itemCollection.CollectionChanged -= CollectionChanged;
            }
        }

        /// <summary>
        /// Only Add notifications that carry items act. NewStartingIndex is the position of the
        /// first added item in the grid's Items view; for example, adding one item after 5 existing
        /// rows gives index 5, and Items[5] is scrolled into view.
        /// </summary>
        private static void CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                if (e.NewItems != null)
                {
                    var itemCollection = sender as ItemCollection;
                    if (itemCollection != null)
                    {
                        // If the property or its value cannot be found, the notification is
                        // ignored and nothing scrolls.
                        var propertyInfo = itemCollection.GetType().GetProperty("ModelParent", BindingFlags.NonPublic | BindingFlags.Instance);
                        if (propertyInfo != null)
                        {
                            var dataGrid = propertyInfo.GetValue(itemCollection, null) as DataGrid;
                            if (dataGrid != null)
                                dataGrid.ScrollIntoView(dataGrid.Items[e.NewStartingIndex]);
                        }
                    }
                }
            }
        }
    }
}
