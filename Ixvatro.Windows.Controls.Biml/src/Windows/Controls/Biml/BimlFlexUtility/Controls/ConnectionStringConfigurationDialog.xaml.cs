using System.Windows;
using Ixvatro.Windows.Controls.Dialogs;

namespace Ixvatro.Windows.Controls.Biml.BimlFlexUtility.Controls
{
    /// <summary>
    /// Edits a connection string through a ConnectionBuilderViewModel set as DataContext; OK closes with true.
    /// </summary>
    public partial class ConnectionStringConfigurationDialog : ModernDialog
    {
        public ConnectionStringConfigurationDialog()
        {
            InitializeComponent();
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
