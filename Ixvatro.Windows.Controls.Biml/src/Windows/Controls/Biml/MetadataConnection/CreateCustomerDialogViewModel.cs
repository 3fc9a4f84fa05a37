using Ixvatro.Windows.Controls.ViewModel;

namespace Ixvatro.Windows.Controls.Biml.MetadataConnection
{
    /// <summary>
    /// Data context of the create-customer dialog, over the metadata connection settings the customer is created for.
    /// </summary>
    public class CreateCustomerDialogViewModel : ViewModelBase
    {
        public CreateCustomerDialogViewModel(IMetadataConnectionSettingsProvider settingsProvider)
            : base(null)
        {
            SettingsProvider = settingsProvider;
        }

        public IMetadataConnectionSettingsProvider SettingsProvider { get; private set; }
    }
}
