namespace Ixvatro.Windows.Controls.Dialogs.Behaviors
{
    #region Namespaces

    using System.ComponentModel;
    using System.Diagnostics.CodeAnalysis;
    using System.Windows;
    using Ixvatro.Windows.Controls.AttachedProperties;

    #endregion

    /// <summary>
    /// Cancel Illegal Close Behavior.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public static class CancelIllegalCloseBehavior
    {
        /// <summary>
        /// Is Enabled Property.
        /// </summary>
        public static readonly DependencyProperty IsEnabledProperty =
            DependencyProperty.RegisterAttached("IsEnabled", typeof(bool), typeof(CancelIllegalCloseBehavior), new UIPropertyMetadata(false, OnIsEnabledChanged));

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
            // Only Windows take part, because the Closing event is needed.
            if (!(obj is Window window))
            {
                return;
            }

            if (!(e.NewValue is bool))
            {
                return;
            }

            if ((bool)e.NewValue)
            {
                window.Closing += OnClosing;
            }
            else
            {
                window.Closing -= OnClosing;
            }
        }

        /// <summary>
        /// On closing, cancel unless a button triggered the close.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">Cancel event args.</param>
        static void OnClosing(object sender, CancelEventArgs e)
        {
            // Cancels every close, whether from the title bar, Alt+F4 or a Close call from code,
            // until PermitDialogCloseOnClickBehavior has set the flag on this window. Once the
            // flag is set, closes are no longer cancelled here.
            e.Cancel = !WindowAttachedProperties.GetHasButtonTriggeredClose(sender as Window);
        }
    }
}
