/*
 * A user control whose code-behind only declares two dependency properties, LicenseKey and
 * HideLicenseCountdown, for its XAML to use. Neither property registers a change callback, so the
 * values arrive only from callers or bindings. For example, AccountControl holds matching
 * properties copied from its view model.
 */
namespace Ixvatro.Windows.Controls.Dialogs.Account
{
    #region Namespaces

    using System.Diagnostics.CodeAnalysis;
    using System.Windows;
    using System.Windows.Controls;
    using Ixvatro.Utility.LicenseKeys;
    using Ixvatro.Windows.Controls.AttachedProperties;

    #endregion

    /// <summary>
    /// Interaction logic for LicenseCountdown.xaml
    /// </summary>
    [ExcludeFromCodeCoverage]
    public partial class LicenseCountdown : UserControl
    {
        public LicenseCountdown()
        {
            this.InitializeComponent();
        }
        #region License Key

        /// <summary>
        /// Registered without metadata, so the default is null and nothing runs when the value
        /// changes.
        /// </summary>
        public static readonly DependencyProperty LicenseKeyProperty =
            DependencyProperty.Register("LicenseKey", typeof(LicenseKey), typeof(LicenseCountdown));

        public LicenseKey LicenseKey
        {
            get { return (LicenseKey)GetValue(LicenseKeyProperty); }
            set { SetValue(LicenseKeyProperty, value); }
        }

        #endregion

        #region HideLicenseCountdown

        /// <summary>
        /// The default is false, so the countdown is shown unless a caller sets this property.
        /// </summary>
        public static readonly DependencyProperty HideLicenseCountdownProperty =
            DependencyProperty.Register("HideLicenseCountdown", typeof(bool), typeof(LicenseCountdown));

        public bool HideLicenseCountdown
        {
            get { return (bool)GetValue(HideLicenseCountdownProperty); }
            set { SetValue(HideLicenseCountdownProperty, value); }
        }

        #endregion
    }
}
