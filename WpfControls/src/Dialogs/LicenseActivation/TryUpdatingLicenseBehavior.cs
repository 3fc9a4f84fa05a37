/*
 * Validates the license key text as the user types or clicks: the attached IsEnabled property
 * hooks TextChanged on a HintedTextBox or Click on a Button, and either event starts an
 * asynchronous update of the enclosing dialog's working key. A progress message is shown first,
 * and the completion callback, marshalled to the dialog's dispatcher, runs UpdateStatusText, which
 * checks that the key covers the running product and version before choosing the status.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Ixvatro.Utility.LicenseKeys;
using Ixvatro.Windows.Controls.Managers;

namespace Ixvatro.Windows.Controls.Dialogs.LicenseActivation
{
    /// <summary>
    /// Text box change or Button click behavior updating license.
    /// </summary>
    public static class TryUpdatingLicenseBehavior
    {
        /// <summary>
        /// Is enabled property.
        /// </summary>
        public static readonly DependencyProperty IsEnabledProperty =
            DependencyProperty.RegisterAttached("IsEnabled", typeof(bool), typeof(TryUpdatingLicenseBehavior),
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
        /// A target that is neither a HintedTextBox nor a Button is ignored, with the text box test
        /// made first; since the callback runs only on a real value change, repeated true values do
        /// not add a handler twice.
        /// </summary>
        private static void OnIsEnabledChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            if (!(e.NewValue is bool))
            {
                return;
            }

            HintedTextBox textBox = obj as HintedTextBox;
            Button button = obj as Button;
            if (textBox != null)
            {
                if ((bool)e.NewValue)
                {
                    textBox.TextChanged += OnTextChanged;
                }
                else
                {
                    textBox.TextChanged -= OnTextChanged;
                }
            }
            else if (button != null)
            {
                if ((bool)e.NewValue)
                {
                    button.Click += OnButtonClicked;
                }
                else
                {
                    button.Click -= OnButtonClicked;
                }
            }
        }

        private static void OnButtonClicked(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;
            if (button != null)
            {
                // A button or text box outside a LicenseActivationDialog yields null, which
                // ProcessLicenseChange ignores.
                ProcessLicenseChange(WpfHelper.GetVisualTreeAncestor<LicenseActivationDialog>(button));
            }
        }

        private static void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            HintedTextBox textBox = sender as HintedTextBox;
            if (textBox != null)
            {
                ProcessLicenseChange(WpfHelper.GetVisualTreeAncestor<LicenseActivationDialog>(textBox));
            }
        }

        /// <summary>
        /// Shared by every dialog: the last dialog to start a validation is the one the completion
        /// callback updates, whichever request finishes.
        /// </summary>
        private static LicenseActivationDialog _currentLicenseActivationControl;

        private static void ProcessLicenseChange(LicenseActivationDialog licenseActivationControl)
        {
            if (licenseActivationControl != null)
            {
                _currentLicenseActivationControl = licenseActivationControl;

                // Sets the validating state before the request starts; UpdateStatusMessage clears
                // it when a result is shown.
                licenseActivationControl.StatusMessage = "Validating Product Key...";
                licenseActivationControl.IsValidatingWithServer = true;
                licenseActivationControl.LicenseKey.UpdateLicenseAsync(licenseActivationControl.licenseKeyTextBox.Text, new AsyncCallback(OnUpdateLicenseComplete));

                // Without waiting for the callback, a key that already reports an error or is
                // locked to a machine code gets its status shown now; the callback later updates
                // it again.
                if (licenseActivationControl.LicenseKey.HasError || (licenseActivationControl.LicenseKey.Details != null && licenseActivationControl.LicenseKey.Details.IsLockedToMachineCode))
                {
                    UpdateStatusText(licenseActivationControl);
                }
            }
        }

        private static void OnUpdateLicenseComplete(IAsyncResult ar)
        {
            if (_currentLicenseActivationControl != null)
            {
                // The callback may arrive off the UI thread, so the status work is marshalled to
                // the dialog's dispatcher, and Invoke blocks the callback thread until it
                // finishes.
                _currentLicenseActivationControl.Dispatcher.Invoke(DispatcherPriority.Normal, (ThreadStart)delegate()
                {
                    UpdateStatusText(_currentLicenseActivationControl);
                });
            }
        }

        private static void UpdateStatusText(LicenseActivationDialog licenseActivationControl)
        {
            LicenseKey licenseKey = licenseActivationControl.LicenseKey;
            // Stays empty when the key has an error or warning, no product mismatch was found and
            // the key's Message is null; an empty status is then shown.
            string statusMessage = "";

            if (licenseKey.Details != null)
            {
                var executingAssemblyFriendlyName = InstallationManager.ResourceAssembly.GetName();

                // The expected product is InstallationManager.OverrideProduct when set, else the
                // simple name of the resource assembly, whose version is the one compared below.
                var overrideProduct = InstallationManager.OverrideProduct ?? executingAssemblyFriendlyName.Name;

                // Products and the single Product are merged into one list; a null Products
                // collection counts as empty.
                var products = licenseKey.Details.Products == null ? new List<string>() : licenseKey.Details.Products.ToList();
                if (licenseKey.Details.Product != null)
                {
                    products.Add(licenseKey.Details.Product);
                }

                //BimlStudio could be previously packed as Mist
                var foundProduct = false;
                foreach (var product in products)
                {
                    var productName = product;

                    // One legacy product name is rewritten to another before the comparison,
                    // matched case-insensitively.
                    if (String.Equals(productName, "Mist", StringComparison.OrdinalIgnoreCase))
                    {
                        //BimlStudio could be permanently packed as Mist
                        productName = "BimlStudio";
                    }

                    AssemblyName licensedAssemblyFriendlyName = !String.IsNullOrWhiteSpace(licenseKey.Details.Version) ? new AssemblyName(productName + ", Version=" + licenseKey.Details.Version) : null;

                    // Names are compared with ==, which is ordinal and case-sensitive.
                    if (productName == overrideProduct) //could be a case where they supplied a product that isn't installed
                    {
                        if (licensedAssemblyFriendlyName == null || licensedAssemblyFriendlyName.Version <= executingAssemblyFriendlyName.Version)
                        {
                            foundProduct = true;
                            break;
                        }
                    }
                }

                if (!foundProduct)
                {
                    // Marks the key itself as failed, so the branch below keeps this message
                    // instead of the key's own.
                    licenseKey.HasError = true;
                    statusMessage = "This product key is not valid for this version of " + overrideProduct;
                }
            }

            if (licenseKey.HasError || licenseKey.HasWarning)
            {
                if (String.IsNullOrWhiteSpace(statusMessage) && licenseKey.Message != null)
                {
                    statusMessage = licenseKey.Message;
                }
            }
            else if (licenseKey.Details != null && licenseKey.Details.IsTrialLicense)
            {
                // Trial keys report remaining days, for example Days remaining in trial: 14; with
                // no Details and no error or warning the last branch reports a valid key.
                statusMessage = "Days remaining in trial: " + licenseKey.RemainingUsageDays.ToString();
            }
            else if (licenseKey.Details != null && licenseKey.Details.IsSubscriptionLicense)
            {
                statusMessage = "Your subscription is valid.";
            }
            else
            {
                statusMessage = "Your product key is valid.";
            }

            // Showing the message also ends the validating state.
            licenseActivationControl.UpdateStatusMessage(String.Format(CultureInfo.CurrentCulture, statusMessage));
        }
    }
}
