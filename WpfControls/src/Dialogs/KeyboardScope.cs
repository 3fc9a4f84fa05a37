/*
 * An attached property that makes an element take keyboard focus each time its Loaded event fires,
 * which happens again if the element is reloaded. Setting FocusOnLoad to true hooks one shared
 * static Loaded handler, and setting it to false unhooks it. Elements that are not
 * FrameworkElements are ignored because they have no Loaded event.
 */
using System.Windows;

namespace Ixvatro.Windows.Controls.Dialogs
{
    /// <summary>
    /// Attached properties for keyboard focus in dialogs.
    /// </summary>
    public static class KeyboardScope
    {
        /// <summary>
        /// When true, the element takes keyboard focus once it is loaded.
        /// </summary>
        public static readonly DependencyProperty FocusOnLoadProperty = DependencyProperty.RegisterAttached("FocusOnLoad", typeof(bool), typeof(KeyboardScope), new PropertyMetadata(false, OnFocusOnLoadChanged));

        public static bool GetFocusOnLoad(DependencyObject element)
        {
            return (bool)element.GetValue(FocusOnLoadProperty);
        }

        public static void SetFocusOnLoad(DependencyObject element, bool value)
        {
            element.SetValue(FocusOnLoadProperty, value);
        }

        private static void OnFocusOnLoadChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var element = d as FrameworkElement;
            if (element == null)
            {
                return;
            }

            // The handler is removed unconditionally, so it is never attached twice and the false
            // case needs no branch of its own; removing a handler that was never added does
            // nothing.
            element.Loaded -= OnElementLoaded;
            if ((bool)e.NewValue)
            {
                element.Loaded += OnElementLoaded;
            }
        }

        private static void OnElementLoaded(object sender, RoutedEventArgs e)
        {
            ((FrameworkElement)sender).Focus();
        }
    }
}
