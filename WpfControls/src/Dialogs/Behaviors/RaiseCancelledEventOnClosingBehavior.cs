namespace Ixvatro.Windows.Controls.Dialogs.Behaviors
{
    #region Namespaces

    using System.ComponentModel;
    using System.Diagnostics.CodeAnalysis;
    using System.Windows;

    #endregion

    /// <summary>
    /// Raise Cancelled Event On Closing Behavior.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public static class RaiseCancelledEventOnClosingBehavior
    {
        /// <summary>
        /// Is Enabled Property.
        /// </summary>
        public static readonly DependencyProperty IsEnabledProperty =
            DependencyProperty.RegisterAttached("IsEnabled", typeof(bool), typeof(RaiseCancelledEventOnClosingBehavior), new UIPropertyMetadata(false, OnIsEnabledChanged));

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
            if (!(obj is Window window))
            {
                return;
            }

            if (!(e.NewValue is bool))
            {
                return;
            }

            // The handler is attached on a change to true and removed on a change to false, so it
            // never runs twice for one close.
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
        /// On closing, raise the cancelled event of a progress bar dialog.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">Cancel event args.</param>
        static void OnClosing(object sender, CancelEventArgs e)
        {
            // Runs on every close attempt, however it started, and whether or not another Closing
            // handler cancels it. Windows other than ProgressBarDialogBox are ignored.
            if (sender is ProgressBarDialogBox dialogBox)
            {
                dialogBox.RaiseCanceledEvent();
            }
        }
    }
}
