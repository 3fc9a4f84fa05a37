/*
 * Presents a license activation dialog that works on a clone of the caller's license key, titles
 * itself and builds a get-key link from InstallationManager data, and exposes status, validation
 * and trial-extension state as dependency properties. The attached behaviors beside it drive the
 * flow: TryUpdatingLicenseBehavior sets IsValidatingWithServer and later calls
 * UpdateStatusMessage, which clears it again, while SaveLicenseOnActivateClickBehavior pushes the
 * text box content into both OriginalLicenseKey and the clone.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using Ixvatro.Utility.LicenseKeys;
using Ixvatro.Windows.Controls.Dialogs.Eula;
using Ixvatro.Windows.Controls.Managers;

namespace Ixvatro.Windows.Controls.Dialogs.LicenseActivation
{
    /// <summary>
    /// Interaction logic for LicenseActivationDialog.xaml
    /// </summary>
    public partial class LicenseActivationDialog : ModernDialog
    {
        /// <summary>
        /// licenseKey must not be null because it is cloned here; validation works on the clone
        /// held in LicenseKey, while the caller's instance stays reachable through
        /// OriginalLicenseKey.
        /// </summary>
        public LicenseActivationDialog(string title, LicenseKey licenseKey, bool canExtendTrial, Window ownerWindow, string initialStatusMessage)
            : base(ownerWindow)
        {
            InitializeComponent();

            OriginalLicenseKey = licenseKey;
            // SetCurrentValue changes the value without discarding any binding or style that
            // targets these properties.
            SetCurrentValue(LicenseKeyProperty, licenseKey.Clone());
            SetCurrentValue(CanExtendTrialProperty, canExtendTrial);

            //setup default key pages
            string getKeyUrl = "https://www.ixvatro.example/license/getkey";
            // Title selection: with friendly name App and an empty title the result is Enter your
            // App product key; with title Activation it is App Activation; with no friendly name a
            // non-empty title is used as is, otherwise this default stays.
            string windowTitle = "Enter your product key";
            string productFriendlyName = GetProductFriendlyName();
            if (productFriendlyName != null)
            {
                if (string.IsNullOrEmpty(title))
                {
                    windowTitle = "Enter your " + productFriendlyName + " product key";
                }
                else
                {
                    windowTitle = productFriendlyName + " " + title;
                }
            }
            else if (!string.IsNullOrEmpty(title))
            {
                windowTitle = title;
            }
            SetCurrentValue(Window.TitleProperty, windowTitle);

            if (InstallationManager.AssemblyName != null && !string.IsNullOrWhiteSpace(InstallationManager.AssemblyName.Name))
            {
                // The assembly name is escaped before it becomes a query value, so a name such as
                // My App is appended as ?product=My%20App.
                getKeyUrl = getKeyUrl + "?product=" + Uri.EscapeDataString(InstallationManager.AssemblyName.Name);
            }

            GetKeyUrl = new Uri(getKeyUrl);
            GetUrlHyperlink.NavigateUri = GetKeyUrl;

            if (!string.IsNullOrEmpty(initialStatusMessage))
            {
                // A non-empty initial message is shown at once, which also clears
                // IsValidatingWithServer.
                UpdateStatusMessage(String.Format(CultureInfo.CurrentCulture, initialStatusMessage));
            }

            if (LicenseKey != null)
            {
                // The text box starts with the clone's serial or license code.
                licenseKeyTextBox.Text = LicenseKey.GetSerialOrLicenseCode();
            }
        }

        /// <summary>
        /// Prefers InstallationManager.ProductFriendlyName, falls back to the non-blank assembly
        /// simple name, and returns null when neither exists, which the constructor treats as
        /// having no friendly name.
        /// </summary>
        private string GetProductFriendlyName()
        {
            if (InstallationManager.ProductFriendlyName != null)
            {
                return InstallationManager.ProductFriendlyName;
            }
            if (InstallationManager.AssemblyName != null && !string.IsNullOrWhiteSpace(InstallationManager.AssemblyName.Name))
            {
                return InstallationManager.AssemblyName.Name;
            }
            return null;
        }

        /// <summary>
        /// Same as the main constructor with CanExtendTrial set to false.
        /// </summary>
        public LicenseActivationDialog(string title, LicenseKey licenseKey, Window ownerWindow, string initialStatusMessage)
            : this(title, licenseKey, false, ownerWindow, initialStatusMessage)
        {
        }

        public LicenseKey OriginalLicenseKey { get; set; }
        public Uri GetKeyUrl { get; set; }
        public bool CanExtendTrial
        {
            get
            {
                return (bool)GetValue(CanExtendTrialProperty);
            }
            set
            {
                SetValue(CanExtendTrialProperty, value);
            }
        }

        public static readonly DependencyProperty CanExtendTrialProperty =
            DependencyProperty.Register("CanExtendTrial", typeof(bool), typeof(LicenseActivationDialog));

        public LicenseKey LicenseKey
        {
            get
            {
                return (LicenseKey)GetValue(LicenseKeyProperty);
            }
            set
            {
                SetValue(LicenseKeyProperty, value);
            }
        }

        public static readonly DependencyProperty LicenseKeyProperty =
            DependencyProperty.Register("LicenseKey", typeof(LicenseKey), typeof(LicenseActivationDialog));

        public string StatusMessage
        {
            get
            {
                return (string)GetValue(StatusMessageProperty);
            }
            set
            {
                SetValue(StatusMessageProperty, value);
            }
        }

        public static readonly DependencyProperty StatusMessageProperty =
            DependencyProperty.Register("StatusMessage", typeof(string), typeof(LicenseActivationDialog));

        /// <summary>
        /// True while a validation started by TryUpdatingLicenseBehavior is pending;
        /// UpdateStatusMessage resets it to false.
        /// </summary>
        public bool IsValidatingWithServer
        {
            get
            {
                return (bool)GetValue(IsValidatingWithServerProperty);
            }
            set
            {
                SetValue(IsValidatingWithServerProperty, value);
            }
        }

        public static readonly DependencyProperty IsValidatingWithServerProperty =
            DependencyProperty.Register("IsValidatingWithServer", typeof(bool), typeof(LicenseActivationDialog));

        /// <summary>
        /// Updates the status message.
        /// </summary>
        /// <param name="statusMessage">Status message.</param>
        public void UpdateStatusMessage(string statusMessage)
        {
            // Any status update ends the validating state, whether it reports success or an error.
            SetCurrentValue(LicenseActivationDialog.StatusMessageProperty, statusMessage);
            SetCurrentValue(IsValidatingWithServerProperty, false);

            // Invoke blocks until the dispatcher has run this empty delegate at Normal priority,
            // so queued work of equal or higher priority is processed before the method returns;
            // from a worker thread it also waits on the UI thread.
            Dispatcher.Invoke(DispatcherPriority.Normal, (ThreadStart)delegate()
            {
                //just trigger update, no need to actually do anything
            });
        }

        private void CopyMachineCode_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // Any exception from reading the machine code or writing the clipboard is ignored,
                // so a failed copy leaves the dialog unchanged.
                Clipboard.SetText(LicenseKey.GetMachineCode(), TextDataFormat.Text);
            }
            catch (Exception)
            {
            }
        }
    }
}
