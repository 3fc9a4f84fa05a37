/*
 * Shows account and license details from an AccountViewModel and handles the account buttons and
 * the license agreement link. Assigning the AccountViewModel property copies the view model's
 * LicenseKey and HideLicenseCountdown into this control's own dependency properties. These copies
 * are not kept in sync afterwards; only a successful license change copies the key again. Every
 * click handler reads through AccountViewModel, so it must be set before the user can click. The
 * copy handlers build plain text and put it on the clipboard.
 */
namespace Ixvatro.Windows.Controls.Dialogs.Account
{
    #region Namespaces

    using System;
    using System.ComponentModel;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.Linq;
    using System.Reflection;
    using System.Text;
    using System.Windows;
    using System.Windows.Controls;
    using ActiproSoftware.Windows.Controls.Ribbon.Controls;
    using Ixvatro.Utility.LicenseKeys;
    using Ixvatro.Windows.Controls.AttachedProperties;
    using Ixvatro.Windows.Controls.Dialogs.Eula;
    using Ixvatro.Windows.Controls.Dialogs.LicenseActivation;

    #endregion

    /// <summary>
    /// Interaction logic for AccountControl.xaml
    /// </summary>
    [ExcludeFromCodeCoverage]
    [SuppressMessage("StyleCop.CSharp.ReadabilityRules", "SA1126:PrefixCallsCorrectly", Justification = "Broken in Visual Studio 2015; VS 2017 doesn't alias SetCurrentValue when GetType is evoked. See https://github.com/StyleCop/StyleCopVSIX/issues/245 for more info.")]
    public partial class AccountControl : UserControl
    {
        public AccountControl()
        {
            this.InitializeComponent();
        }

        #region Account Control View Model

        public static readonly DependencyProperty AccountViewModelProperty =
            DependencyProperty.Register("AccountViewModel", typeof(AccountViewModel), typeof(AccountControl), new FrameworkPropertyMetadata(OnAccountViewModelChanged));

        private static void OnAccountViewModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Runs only when the new value is an AccountViewModel. Setting the property to null
            // leaves the previously copied key and countdown flag in place.
            if (d is AccountControl control && e.NewValue is AccountViewModel accountViewModel)
            {
                // SetCurrentValue changes the effective value without replacing a binding or local
                // value set on these properties. This is a one-time snapshot of the view model's
                // values.
                control.SetCurrentValue(LicenseKeyProperty, accountViewModel.LicenseKey);
                control.SetCurrentValue(HideLicenseCountdownProperty, accountViewModel.HideLicenseCountdown);
            }
        }

        public AccountViewModel AccountViewModel
        {
            get { return (AccountViewModel)GetValue(AccountViewModelProperty); }
            set { SetValue(AccountViewModelProperty, value); }
        }

        #endregion

        #region License Key

        public static readonly DependencyProperty LicenseKeyProperty =
            DependencyProperty.Register("LicenseKey", typeof(LicenseKey), typeof(AccountControl));      

        public LicenseKey LicenseKey
        {
            get { return (LicenseKey)GetValue(LicenseKeyProperty); }
            set { SetValue(LicenseKeyProperty, value); }
        }

        #endregion

        #region HideLicenseCountdown

        public static readonly DependencyProperty HideLicenseCountdownProperty =
            DependencyProperty.Register("HideLicenseCountdown", typeof(bool), typeof(AccountControl));

        public bool HideLicenseCountdown
        {
            get { return (bool)GetValue(HideLicenseCountdownProperty); }
            set { SetValue(HideLicenseCountdownProperty, value); }
        }

        #endregion

        #region Change License Button

        private void ChangeKey_OnClick(object sender, ExecuteRoutedEventArgs e)
        {
            // Opens the activation dialog modally with the view model's current key, owned by the
            // application's main window.
            LicenseActivationDialog licActivationDialog = new LicenseActivationDialog((string)null, AccountViewModel.LicenseKey, true, Application.Current.MainWindow, (string)null);
            bool? dialogResult = licActivationDialog.ShowDialog();
            // ShowDialog returns a nullable bool. Only an explicit true counts as success; false
            // or null leaves the shown key unchanged.
            if (dialogResult.HasValue && dialogResult.Value)
            {
                // Reads the key from the view model again, because this control does not follow
                // later changes to the view model by itself.
                this.SetCurrentValue(LicenseKeyProperty, AccountViewModel.LicenseKey);
            }
        }

        #endregion

        #region Copy Product Information Button

        private void CopyProductInformation_OnClick(object sender, ExecuteRoutedEventArgs e)
        {
            // The try covers the whole text build as well as the clipboard call, so any exception
            // leaves the clipboard untouched and shows nothing to the user.
            try
            {
                StringBuilder builder = new StringBuilder();
                AssemblyName productAssemblyName = AccountViewModel.ProductAssembly.GetName();
                builder.AppendLine(string.Format(CultureInfo.InvariantCulture, "Ixvatro {3} {0}.{1} {2}", productAssemblyName.Version.Major, productAssemblyName.Version.Minor, Environment.Is64BitProcess ? "(64-bit)" : "(32-bit)", AccountViewModel.ProductName));
                builder.AppendLine(string.Format(CultureInfo.InvariantCulture, "Build {0}", productAssemblyName.Version));
                builder.Append("Features and Bundles: ");
                builder.AppendLine(SerializeStringList("No features or bundles have been authorized", AccountViewModel.ProductFeatures));
                builder.Append("Plugins: ");
                // Uses Append rather than AppendLine, so the copied text has no trailing newline.
                builder.Append(SerializeStringList("No plugins have been loaded", AccountViewModel.PluginAssemblies));
                Clipboard.SetText(builder.ToString(), TextDataFormat.Text);
            }
            catch
            {
                // swallow clipboard errors
            }
        }

        /// <summary>
        /// A null or empty sequence gives emptyMessage. Otherwise the items are joined with ", ",
        /// so ["A", "B"] gives "A, B". The sequence is enumerated twice: once by Any and once by
        /// Join.
        /// </summary>
        private string SerializeStringList(string emptyMessage, System.Collections.Generic.IEnumerable<string> values)
        {
            return values != null && values.Any() ? string.Join(", ", values) : emptyMessage;
        }

        #endregion

        #region Copy Machine Code Button

        private void CopyMachineCode_OnClick(object sender, ExecuteRoutedEventArgs e)
        {
            try
            {
                // Any exception is swallowed, whether it comes from reading the machine code or
                // from the clipboard.
                Clipboard.SetText(this.LicenseKey.GetMachineCode(), TextDataFormat.Text);
            }
            catch
            {
                // swallow clipboard errors
            }
        }

        #endregion

        #region View End-User License Agreement Link

        private void ViewEula_OnClick(object sender, RoutedEventArgs e)
        {
            // Shows the license agreement from the view model's stream as a modal dialog owned by
            // the main window. The dialog result is ignored.
            EulaDialog eulaDialog = new EulaDialog(this.AccountViewModel.EulaStream, Application.Current.MainWindow);
            eulaDialog.ShowDialog();
        }

        #endregion
    }
}
