/*
 * Adds an attached IsEnabled property that switches an element's Style to the resource keyed
 * "dataGridComboBoxStyle" once the element has loaded, provided its Tag holds true. Enabling the
 * property subscribes to Loaded and disabling it unsubscribes, and the Tag is read again on each
 * Loaded.
 */
namespace Ixvatro.Windows.Controls.LocalBehaviors
{
    using System.Windows;

    public static class UpdateControlStyleOnLoadedBehavior
    {
        public static readonly DependencyProperty IsEnabledProperty = DependencyProperty.RegisterAttached(
            "IsEnabled",
            typeof(bool),
            typeof(UpdateControlStyleOnLoadedBehavior),
            new UIPropertyMetadata(false, OnIsEnabledChanged));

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
            var element = obj as FrameworkElement;
            if (element == null)
            {
                return;
            }

            if (!(e.NewValue is bool))
            {
                return;
            }

            if ((bool)e.NewValue)
            {
                element.Loaded += OnLoaded;
            }
            else
            {
                element.Loaded -= OnLoaded;
            }
        }

        /// <summary>
        /// SetResourceReference keeps the style tied to the resource key, so the style is looked up
        /// through the element's resource scope and follows later changes to that resource. A Tag
        /// that is false, null or not a bool leaves the style unchanged.
        /// </summary>
        private static void OnLoaded(object sender, RoutedEventArgs e)
        {
            var element = sender as FrameworkElement;
            if (element != null && element.Tag is bool && (bool)element.Tag)
            {
                element.SetResourceReference(FrameworkElement.StyleProperty, "dataGridComboBoxStyle");
            }
        }
    }
}
