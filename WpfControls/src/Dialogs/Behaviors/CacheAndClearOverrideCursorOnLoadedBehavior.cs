namespace Ixvatro.Windows.Controls.Dialogs.Behaviors
{
    #region Namespaces

    using System.Diagnostics.CodeAnalysis;
    using System.Windows;
    using System.Windows.Input;
    using Ixvatro.Windows.Controls.AttachedProperties;

    #endregion

    /// <summary>
    /// Cache And Clear Override Cursor On Loaded Behavior.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public static class CacheAndClearOverrideCursorOnLoadedBehavior
    {
        /// <summary>
        /// Is Enabled Property.
        /// </summary>
        public static readonly DependencyProperty IsEnabledProperty =
            DependencyProperty.RegisterAttached("IsEnabled", typeof(bool), typeof(CacheAndClearOverrideCursorOnLoadedBehavior), new UIPropertyMetadata(false, OnIsEnabledChanged));

        /// <summary>
        /// Gets a value of the attached IsEnabled property with specified object.
        /// </summary>
        /// <param name="obj">Dependency object with attached IsEnabled property.</param>
        /// <returns>Value of attached IsEnabled property.</returns>
        public static bool GetIsEnabled(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsEnabledProperty);
        }

        /// <summary>
        /// Set value of the attached IsEnabled property on specified object.
        /// </summary>
        /// <param name="obj">Dependency object to set attached property on.</param>
        /// <param name="value">Value to set on dependency object.</param>
        public static void SetIsEnabled(DependencyObject obj, bool value)
        {
            obj.SetValue(IsEnabledProperty, value);
        }

        /// <summary>
        /// Is Enabled changed.
        /// </summary>
        /// <param name="obj">Dependency object.</param>
        /// <param name="e">Dependency property changed event args.</param>
        static void OnIsEnabledChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            // Any FrameworkElement qualifies, because only its Loaded event is needed.
            if (!(obj is FrameworkElement element))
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
        /// Loaded element; cache the override cursor on it and clear the override cursor.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">Routed event args.</param>
        static void OnLoaded(object sender, RoutedEventArgs e)
        {
            // The cursor is cached before it is cleared; in the reverse order the cached value
            // would always be null. Loaded can fire again when the element re-enters the tree, and
            // that later run overwrites the cache with the cursor current at that point, which may
            // already be null.
            FrameworkElementAttachedProperties.SetCachedOverrideCursor(sender as FrameworkElement, Mouse.OverrideCursor);
            Mouse.OverrideCursor = null;
        }
    }
}
