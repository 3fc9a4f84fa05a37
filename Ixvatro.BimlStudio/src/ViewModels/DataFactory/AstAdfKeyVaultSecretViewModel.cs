using System.ComponentModel;
using Ixvatro.Languages.Biml.DataFactory;
using Ixvatro.Windows.Controls.ViewModel;

namespace Ixvatro.BimlStudio.ViewModels.DataFactory
{
    /// <summary>
    /// A ViewModel representing a Biml element - <see cref="AstAdfKeyVaultSecretNode"/>.
    /// </summary>
    public class AstAdfKeyVaultSecretViewModel : AstNodeViewModel
    {
        public AstAdfKeyVaultSecretViewModel(AstAdfKeyVaultSecretNode astAdfKeyVaultSecretNode, ViewModelBase logicalParent, ViewModelBase treeParent) : base(astAdfKeyVaultSecretNode, logicalParent, treeParent)
        {
            InitializeViewModel(astAdfKeyVaultSecretNode, logicalParent);
        }

        /// <summary>
        /// Allows safe creation of view models through a static constructor. Never call the constructors
        /// directly from other view models, always use the map.
        /// </summary>
        public static AstAdfKeyVaultSecretViewModel CreateViewModel(AstAdfKeyVaultSecretNode astAdfKeyVaultSecretNode, ViewModelBase logicalParent, ViewModelBase treeParent)
        {
            if (astAdfKeyVaultSecretNode.PropertyChangeNotificationTarget != null)
                return (AstAdfKeyVaultSecretViewModel)astAdfKeyVaultSecretNode.PropertyChangeNotificationTarget;

            return new AstAdfKeyVaultSecretViewModel(astAdfKeyVaultSecretNode, logicalParent, treeParent);
        }

        private void InitializeViewModel(AstAdfKeyVaultSecretNode astAdfKeyVaultSecretNode, ViewModelBase logicalParent)
        {
            AstAdfKeyVaultSecretNode = astAdfKeyVaultSecretNode;
        }

        /// <summary>
        /// The <see cref="AstAdfKeyVaultSecretNode"/> associated with this <see cref="AstAdfKeyVaultSecretViewModel"/>.
        /// </summary>
        [Browsable(false)]
        public AstAdfKeyVaultSecretNode AstAdfKeyVaultSecretNode { get; private set; }
    }
}
