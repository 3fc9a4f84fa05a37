namespace Ixvatro.Windows.Controls.Dialogs.Behaviors
{
    #region Namespaces

    using System.Diagnostics.CodeAnalysis;
    using System.Windows;
    using System.Windows.Documents;
    using System.Windows.Navigation;
    using Ixvatro.Windows.Controls.Behaviors.ButtonBehaviors;

    #endregion

    /// <summary>
    /// Hyperlink Navigate Behavior.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public static class HyperlinkNavigateBehavior
    {
        /// <summary>
        /// Is Enabled Property.
        /// </summary>
        public static readonly DependencyProperty IsEnabledProperty =
            DependencyProperty.RegisterAttached("IsEnabled", typeof(bool), typeof(HyperlinkNavigateBehavior), new UIPropertyMetadata(false, OnIsEnabledChanged));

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
            if (!(obj is Hyperlink hyperlink))
            {
                return;
            }

            if (!(e.NewValue is bool))
            {
                return;
            }

            // The handler is added only on a change to true and removed on a change to false, so
            // it is never attached twice.
            if ((bool)e.NewValue)
            {
                hyperlink.RequestNavigate += OnRequestNavigate;
            }
            else
            {
                hyperlink.RequestNavigate -= OnRequestNavigate;
            }
        }

        /// <summary>
        /// On navigate request, open the hyperlink's URI.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">Request navigate event args.</param>
        static void OnRequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // AbsoluteUri throws InvalidOperationException for a relative URI, so the hyperlink's
            // target must be absolute. Handled is set only when UriNavigate reports success;
            // otherwise the event keeps routing to other handlers.
            if (sender is Hyperlink && UriNavigateBehavior.UriNavigate(e.Uri.AbsoluteUri))
            {
                e.Handled = true;
            }
        }
    }
}
