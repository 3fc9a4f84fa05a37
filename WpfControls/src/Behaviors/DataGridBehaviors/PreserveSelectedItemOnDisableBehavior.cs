/*
 * A DataGrid's selection is kept across being disabled and enabled again. When the grid's own
 * IsEnabled turns false, the current SelectedItem is cached in an attached property. When it turns
 * true, the cached item is written back, and IsRestoringSelectedItem is true only while that write
 * runs.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Ixvatro.Windows.Controls.AttachedProperties;

namespace Ixvatro.Windows.Controls.Behaviors.DataGridBehaviors
{
    public static class PreserveSelectedItemOnDisableBehavior
    {
        #region Dependency Properties

        public static readonly DependencyProperty IsEnabledProperty =
            DependencyProperty.RegisterAttached("IsEnabled", typeof(bool), typeof(PreserveSelectedItemOnDisableBehavior),
                new UIPropertyMetadata(false, OnIsEnabledChanged));

        #endregion Dependency Properties

        #region Public Methods

        public static bool GetIsEnabled(DependencyObject obj)
        {
            return (bool)(obj.GetValue(IsEnabledProperty));
        }

        public static void SetIsEnabled(DependencyObject obj, bool value)
        {
            obj.SetValue(IsEnabledProperty, value);
        }

        #endregion Public Methods

        #region Private Methods

        private static void OnIsEnabledChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            DataGrid dataGrid = obj as DataGrid;

            if (dataGrid == null)
                return;

            if (!(e.NewValue is bool))
                return;

            if ((bool) e.NewValue)
            {
                // This is the grid's own UIElement.IsEnabledChanged, not this class's attached
                // IsEnabled property.
                dataGrid.IsEnabledChanged += IsEnabledChanged;
            }
            else
            {
                dataGrid.IsEnabledChanged -= IsEnabledChanged;
            }
        }

        private static void IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            DataGrid dataGrid = sender as DataGrid;

            if (dataGrid != null && e.NewValue is bool)
            {
                if ((bool) e.NewValue)
                {
                    DataGridAttachedProperties.SetIsRestoringSelectedItem(dataGrid, true);
                    // SetCurrentValue leaves any binding on SelectedItem in place, whereas
                    // SetValue would replace it. If the cached value is null, null is written and
                    // the selection is cleared.
                    dataGrid.SetCurrentValue(Selector.SelectedItemProperty,
                                             DataGridAttachedProperties.GetCachedSelectedItem(dataGrid));
                    // The flag is reset right after the write, so it is true only during the write
                    // and the change notifications it raises synchronously.
                    DataGridAttachedProperties.SetIsRestoringSelectedItem(dataGrid, false);
                }
                else
                {
                    DataGridAttachedProperties.SetCachedSelectedItem(dataGrid, dataGrid.SelectedItem);
                }
            }          
        }

        #endregion Private Methods
    }
}
