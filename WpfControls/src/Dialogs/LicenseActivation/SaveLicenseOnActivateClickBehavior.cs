/*
 * Attached IsEnabled property for a Button that, when true, makes each click find the enclosing
 * LicenseActivationDialog and hand the current text box content to the original license key and
 * then to the working clone. Subscription follows the same pattern as the other behaviors here:
 * true adds the click handler, false removes it.
 */
using System.Windows;
using System.Windows.Controls;

namespace Ixvatro.Windows.Controls.Dialogs.LicenseActivation
{
    /// <summary>
    /// Button click behavior saving and persisting license.
    /// </summary>
    public static class SaveLicenseOnActivateClickBehavior
    {
        /// <summary>
        /// Is enabled property.
        /// </summary>
        public static readonly DependencyProperty IsEnabledProperty =
            DependencyProperty.RegisterAttached(
                "IsEnabled", typeof (bool), typeof (SaveLicenseOnActivateClickBehavior),
                new UIPropertyMetadata(false, OnIsEnabledChanged));

        /// <summary>
        /// Gets is enabled value.
        /// </summary>
        /// <param name="obj">DependencyObject.</param>
        /// <returns><c>true</c> if is enabled value; otherwise, <c>false</c>.</returns>
        public static bool GetIsEnabled(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsEnabledProperty);
        }

        /// <summary>
        /// Set is enabled value to a dependency object.
        /// </summary>
        /// <param name="obj">DependencyObject.</param>
        /// <param name="value">Value.</param>
        public static void SetIsEnabled(DependencyObject obj, bool value)
        {
            obj.SetValue(IsEnabledProperty, value);
        }

        /// <summary>
        /// Called only on an effective value change, so repeated true values do not subscribe
        /// twice; non-Button targets are ignored.
        /// </summary>
        private static void OnIsEnabledChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            Button button = obj as Button;
            if (button == null)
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

        private static void OnClick(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;
            if (button != null)
            {
                // A button outside any LicenseActivationDialog does nothing.
                LicenseActivationDialog licenseActivationControl = WpfHelper.GetVisualTreeAncestor<LicenseActivationDialog>(button);
                if (licenseActivationControl != null)
                {
                    // UpdateLicense runs on the caller's instance first, then SaveLicense on the
                    // clone, both with the same text; the dialog itself is not closed here.
                    licenseActivationControl.OriginalLicenseKey.UpdateLicense(licenseActivationControl.licenseKeyTextBox.Text);
                    licenseActivationControl.LicenseKey.SaveLicense(licenseActivationControl.licenseKeyTextBox.Text);
                }
            }
        }
    }
}
