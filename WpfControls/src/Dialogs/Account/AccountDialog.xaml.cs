/*
 * A modal dialog that hosts the account view. It receives its AccountViewModel through the
 * constructor and stores it in a dependency property that the dialog's XAML can bind to. The
 * property's change callback is empty, so the dialog does no work of its own when the view model
 * is replaced.
 */
namespace Ixvatro.Windows.Controls.Dialogs.Account
{
    #region Namespaces

    using System.Diagnostics.CodeAnalysis;
    using System.Windows;
    using ActiproSoftware.Windows.Controls.Ribbon.Controls;

    #endregion

    /// <summary>
    /// Interaction logic for AccountDialog.xaml
    /// </summary>
    [ExcludeFromCodeCoverage]
    [SuppressMessage("StyleCop.CSharp.ReadabilityRules", "SA1126:PrefixCallsCorrectly", Justification = "Broken in Visual Studio 2015; VS 2017 doesn't alias SetCurrentValue when GetType is evoked. See https://github.com/StyleCop/StyleCopVSIX/issues/245 for more info.")]
    public partial class AccountDialog : ModernDialog
    {
        public AccountDialog(AccountViewModel accountViewModel)
        {
            this.InitializeComponent();
            // Runs after InitializeComponent, so bindings declared in XAML already exist and see
            // this value. SetCurrentValue sets the value without replacing any binding on the
            // property.
            this.SetCurrentValue(AccountViewModelProperty, accountViewModel);
        }

        #region Account Control View Model

        public static readonly DependencyProperty AccountViewModelProperty =
            DependencyProperty.Register("AccountViewModel", typeof(AccountViewModel), typeof(AccountDialog), new FrameworkPropertyMetadata(OnAccountViewModelChanged));

        /// <summary>
        /// This callback does nothing. Any reaction to a new view model comes from bindings
        /// instead.
        /// </summary>
        private static void OnAccountViewModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        public AccountViewModel AccountViewModel
        {
            get { return (AccountViewModel)GetValue(AccountViewModelProperty); }
            set { SetValue(AccountViewModelProperty, value); }
        }

        #endregion
    }
}
