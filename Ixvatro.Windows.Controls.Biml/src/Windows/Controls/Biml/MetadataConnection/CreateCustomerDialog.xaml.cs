/*
 * A ModernDialog whose Loaded handler moves focus to its customer-name text box, so the user can
 * type immediately.
 */
using Ixvatro.Windows.Controls.Dialogs;
using System.Windows;
using System.Windows.Input;

namespace Ixvatro.Windows.Controls.Biml.MetadataConnection
{
    public partial class CreateCustomerDialog : ModernDialog
    {
        public CreateCustomerDialog()
        {
            InitializeComponent();
        }

        #region Event Handlers

        private void CreateCustomerDialog_OnLoaded(object sender, RoutedEventArgs e)
        {
            // Makes the text box the focused element within the dialog's focus scope.
            FocusManager.SetFocusedElement(this, customerNameTextBox);
        }

        #endregion
    }
}
