/*
 * Adds an attached IsEnabled property for a ComboBox inside a NullableComboBox, which forwards the
 * inner selection to that ancestor. Enabling the property subscribes to the inner ComboBox's
 * SelectionChanged event. Each change then copies the selected item to the NullableComboBox and
 * raises that control's own SelectionChanged event, turning the NullPlaceholder item into a null
 * selection.
 */
namespace Ixvatro.Windows.Controls.LocalBehaviors
{
    using System.Windows;
    using System.Windows.Controls;

    public static class RaiseSelectionChangedEventOnSelectionChangedBehavior
    {
        public static readonly DependencyProperty IsEnabledProperty = DependencyProperty.RegisterAttached(
            "IsEnabled",
            typeof(bool),
            typeof(RaiseSelectionChangedEventOnSelectionChangedBehavior),
            new UIPropertyMetadata(false, OnIsEnabledChanged));

        public static bool GetIsEnabled(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsEnabledProperty);
        }

        public static void SetIsEnabled(DependencyObject obj, bool value)
        {
            obj.SetValue(IsEnabledProperty, value);
        }

        /// <summary>
        /// Only ComboBox instances are wired up; on any other target the property has no effect.
        /// </summary>
        private static void OnIsEnabledChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var comboBox = obj as ComboBox;
            if (comboBox == null)
            {
                return;
            }

            if (!(e.NewValue is bool))
            {
                return;
            }

            if ((bool)e.NewValue)
            {
                comboBox.SelectionChanged += OnSelectionChanged;
            }
            else
            {
                comboBox.SelectionChanged -= OnSelectionChanged;
            }
        }

        private static void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var comboBox = sender as ComboBox;
            if (comboBox != null)
            {
                // The enclosing NullableComboBox is found by walking up the visual tree; when
                // there is none, the change is not forwarded.
                var parentNullableComboBox = WpfHelper.GetVisualTreeAncestor<NullableComboBox>(comboBox);
                if (parentNullableComboBox != null)
                {
                    // The placeholder stands for "no value": the outer control gets a null
                    // selection, and the raised event lists a single null as its added item.
                    if (comboBox.SelectedItem is NullPlaceholder)
                    {
                        parentNullableComboBox.SelectedItem = null;
                        parentNullableComboBox.RaiseEvent(new SelectionChangedEventArgs(NullableComboBox.SelectionChangedEvent, e.RemovedItems, new object[1]));
                    }
                    else
                    {
                        parentNullableComboBox.SelectedItem = comboBox.SelectedItem;
                        // For a real item, the removed and added items pass through unchanged.
                        parentNullableComboBox.RaiseEvent(new SelectionChangedEventArgs(NullableComboBox.SelectionChangedEvent, e.RemovedItems, e.AddedItems));
                    }
                }
            }
        }
    }
}
