namespace Ixvatro.Windows.Controls.Dialogs.Behaviors
{
    #region Namespaces

    using System.Diagnostics.CodeAnalysis;
    using System.Windows;
    using System.Windows.Controls;
    using Ixvatro.Windows.Controls.AttachedProperties;

    #endregion

    /// <summary>
    /// Set Confirmation Dialog Result On Click Behavior.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public static class SetConfirmationDialogResultOnClickBehavior
    {
        /// <summary>
        /// Is Enabled Property.
        /// </summary>
        public static readonly DependencyProperty IsEnabledProperty =
            DependencyProperty.RegisterAttached("IsEnabled", typeof(bool), typeof(SetConfirmationDialogResultOnClickBehavior), new UIPropertyMetadata(false, OnIsEnabledChanged));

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
            // Anything other than a Button is ignored, so attaching this elsewhere has no effect.
            if (!(obj is Button button))
            {
                return;
            }

            if (!(e.NewValue is bool))
            {
                return;
            }

            // The property system calls this only on a real change, so setting true twice does not
            // add the handler twice, and setting false removes it.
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
        /// On click, set the button's confirmation result on the parent dialog and close it.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">Routed event args.</param>
        static void OnClick(object sender, RoutedEventArgs e)
        {
            if (sender is Button button)
            {
                // Walks up the visual tree to the nearest confirmation dialog. A button outside
                // one does nothing on click.
                var parentWindow = WpfHelper.GetVisualTreeAncestor<ModernConfirmationDialog>(button);

                if (parentWindow != null)
                {
                    // The result is stored before Close so that it is already set when the
                    // dialog's Closing and Closed events run.
                    parentWindow.ConfirmationDialogResult = ButtonAttachedProperties.GetConfirmationDialogResult(button);
                    parentWindow.Close();
                }
            }
        }
    }
}
