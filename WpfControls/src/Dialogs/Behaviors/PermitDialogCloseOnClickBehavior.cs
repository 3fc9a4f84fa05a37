namespace Ixvatro.Windows.Controls.Dialogs.Behaviors
{
    #region Namespaces

    using System.Diagnostics.CodeAnalysis;
    using System.Windows;
    using System.Windows.Controls;
    using Ixvatro.Windows.Controls.AttachedProperties;

    #endregion

    /// <summary>
    /// Permit Dialog Close On Click Behavior.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public static class PermitDialogCloseOnClickBehavior
    {
        /// <summary>
        /// Is Enabled Property.
        /// </summary>
        public static readonly DependencyProperty IsEnabledProperty =
            DependencyProperty.RegisterAttached("IsEnabled", typeof(bool), typeof(PermitDialogCloseOnClickBehavior), new UIPropertyMetadata(false, OnIsEnabledChanged));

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
            if (!(obj is Button button))
            {
                return;
            }

            if (!(e.NewValue is bool))
            {
                return;
            }

            if ((bool)e.NewValue)
            {
                button.Click += OnClick;
            }
            else
            {
                button.Click -= OnClick;
            }
        }

        /// <summary>
        /// On click, mark the parent window as closed by a button.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">Routed event args.</param>
        static void OnClick(object sender, RoutedEventArgs e)
        {
            if (sender is Button button)
            {
                // Finds the nearest Window up the visual tree. A button not inside a Window's
                // visual tree sets nothing.
                var parentWindow = WpfHelper.GetVisualTreeAncestor<Window>(button);

                if (parentWindow != null)
                {
                    // This only sets the flag and never closes the window itself. Nothing here
                    // clears the flag, so after one such click CancelIllegalCloseBehavior lets
                    // every later close of that window through.
                    WindowAttachedProperties.SetHasButtonTriggeredClose(parentWindow, true);
                }
            }
        }
    }
}
