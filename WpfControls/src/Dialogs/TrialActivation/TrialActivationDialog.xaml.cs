using System;
using System.Windows;
using Ixvatro.Utility.LicenseKeys;
using Ixvatro.Windows.Controls.Managers;

namespace Ixvatro.Windows.Controls.Dialogs.TrialActivation
{
    /// <summary>
    /// Asks the licensing service for an evaluation key and activates the key the user then enters. The dialog result
    /// is true when a key was entered and Continue clicked; the caller checks whether the key became valid.
    /// </summary>
    public partial class TrialActivationDialog : ModernDialog
    {
        public static readonly DependencyProperty StatusMessageProperty =
            DependencyProperty.Register("StatusMessage", typeof(string), typeof(TrialActivationDialog));

        public TrialActivationDialog(string title, LicenseKey licenseKey, Window ownerWindow)
            : base(ownerWindow)
        {
            InitializeComponent();

            LicenseKey = licenseKey;
            SetCurrentValue(Window.TitleProperty, title);
        }

        public LicenseKey LicenseKey { get; private set; }

        public string StatusMessage
        {
            get { return (string)GetValue(StatusMessageProperty); }
            set { SetValue(StatusMessageProperty, value); }
        }

        private void RequestButton_OnClick(object sender, RoutedEventArgs e)
        {
            // The product is named by the assembly the installation manager checks the licence for.
            var assemblyName = InstallationManager.AssemblyName;
            string product = assemblyName != null ? assemblyName.Name ?? string.Empty : string.Empty;
            string version = assemblyName != null && assemblyName.Version != null ? assemblyName.Version.ToString() : string.Empty;
            bool requested = LicenseKey.RequestTrialLicenseKey(firstNameTextBox.Text, lastNameTextBox.Text, emailTextBox.Text, phoneTextBox.Text, promoTextBox.Text, product, version);

            SetCurrentValue(StatusMessageProperty, requested
                ? "Your evaluation key has been sent to " + emailTextBox.Text + "."
                : "The evaluation key could not be requested. Check your details and connection, then try again.");
        }

        private void ContinueButton_OnClick(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(licenseKeyTextBox.Text))
            {
                SetCurrentValue(StatusMessageProperty, "Enter the product key you received.");
                return;
            }

            // As in the activation dialog: the key is validated first, then saved.
            LicenseKey.UpdateLicense(licenseKeyTextBox.Text);
            LicenseKey.SaveLicense(licenseKeyTextBox.Text);
            DialogResult = true;
        }
    }
}
