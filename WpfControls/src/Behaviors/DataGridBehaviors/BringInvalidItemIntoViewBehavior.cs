/*
 * Attached IsEnabled property that, on a DataGrid, watches for ItemsSource being replaced. It then
 * selects and scrolls to the first item that is a ViewModelBase with IsSelected set. The work is
 * queued on the dispatcher so it runs once the grid has taken in the new source. Setting the
 * property to false detaches the ItemsSource watcher.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Ixvatro.Windows.Controls.ViewModel;
using System;

namespace Ixvatro.Windows.Controls.Behaviors.DataGridBehaviors
{
    // Scroll DataGrid Item Into View Using MVVM
    public static class BringInvalidItemIntoViewBehavior
    {
        public static readonly DependencyProperty IsEnabledProperty = DependencyProperty.RegisterAttached("IsEnabled", typeof(bool), typeof(BringInvalidItemIntoViewBehavior), new UIPropertyMetadata(false, OnIsEnabledChanged));

        public static bool GetIsEnabled(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsEnabledProperty);
        }

        public static void SetIsEnabled(DependencyObject obj, bool value)
        {
            obj.SetValue(IsEnabledProperty, value);
        }

        private static void OnIsEnabledChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var dataGrid = obj as DataGrid;
            if (dataGrid == null)
                return;

            if (!(e.NewValue is bool))
                return;

            // The descriptor reports changes to ItemsSource on this one grid instance without
            // subclassing DataGrid. AddValueChanged and RemoveValueChanged must be given the same
            // grid and handler.
            var descriptor = DependencyPropertyDescriptor.FromProperty(ItemsControl.ItemsSourceProperty, typeof(DataGrid));
            if (descriptor != null)
            {
                if ((bool)e.NewValue)
                    descriptor.AddValueChanged(dataGrid, OnItemsSourcePropertyChanged);
                else
                    descriptor.RemoveValueChanged(dataGrid, OnItemsSourcePropertyChanged);
            }
        }

        private static void OnItemsSourcePropertyChanged(object sender, EventArgs e)
        {
            DataGrid dataGrid = sender as DataGrid;
            if (dataGrid == null)
                return;

            // A null source, or a source with no selected view model, leaves selection and scroll
            // position unchanged. Only the first match is used, because the loop returns right
            // after queueing it.
            if (dataGrid.ItemsSource != null)
            {
                foreach (object item in dataGrid.ItemsSource)
                {
                    ViewModelBase viewModel = item as ViewModelBase;
                    if (viewModel != null && viewModel.IsSelected)
                    {
                        // Loaded priority runs after pending data-binding and render work queued
                        // at higher priority, so the grid has bound the new source before the item
                        // is selected and scrolled to.
                        dataGrid.Dispatcher.BeginInvoke(new Action<DataGrid, object>(ScrollSelectedItemIntoView), System.Windows.Threading.DispatcherPriority.Loaded, new object[] { dataGrid, item });
                        return;
                    }
                }
            }
        }

        private static void ScrollSelectedItemIntoView(DataGrid dataGrid, object item)
        {
            dataGrid.SelectedItem = item;
            dataGrid.ScrollIntoView(item);
        }
    }
}
