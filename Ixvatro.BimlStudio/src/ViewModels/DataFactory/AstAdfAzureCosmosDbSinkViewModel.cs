using System.ComponentModel;
using Ixvatro.Languages.Biml.DataFactory;
using Ixvatro.Windows.Controls.ViewModel;

namespace Ixvatro.BimlStudio.ViewModels.DataFactory
{
    /// <summary>
    /// A ViewModel representing a Biml element - <see cref="AstAdfAzureCosmosDbSinkNode"/>.
    /// </summary>
    public class AstAdfAzureCosmosDbSinkViewModel : AstAdfWriteBatchTimeoutSinkBaseViewModel
    {
        public AstAdfAzureCosmosDbSinkViewModel(AstAdfAzureCosmosDbSinkNode astAdfAzureCosmosDbSinkNode, ViewModelBase logicalParent, ViewModelBase treeParent) : base(astAdfAzureCosmosDbSinkNode, logicalParent, treeParent)
        {
            InitializeViewModel(astAdfAzureCosmosDbSinkNode, logicalParent);
        }

        /// <summary>
        /// Allows safe creation of view models through a static constructor. Never call the constructors
        /// directly from other view models, always use the map.
        /// </summary>
        public static AstAdfAzureCosmosDbSinkViewModel CreateViewModel(AstAdfAzureCosmosDbSinkNode astAdfAzureCosmosDbSinkNode, ViewModelBase logicalParent, ViewModelBase treeParent)
        {
            if (astAdfAzureCosmosDbSinkNode.PropertyChangeNotificationTarget != null)
                return (AstAdfAzureCosmosDbSinkViewModel)astAdfAzureCosmosDbSinkNode.PropertyChangeNotificationTarget;

            return new AstAdfAzureCosmosDbSinkViewModel(astAdfAzureCosmosDbSinkNode, logicalParent, treeParent);
        }

        private void InitializeViewModel(AstAdfAzureCosmosDbSinkNode astAdfAzureCosmosDbSinkNode, ViewModelBase logicalParent)
        {
            AstAdfAzureCosmosDbSinkNode = astAdfAzureCosmosDbSinkNode;
        }

        /// <summary>
        /// The <see cref="AstAdfAzureCosmosDbSinkNode"/> associated with this <see cref="AstAdfAzureCosmosDbSinkViewModel"/>.
        /// </summary>
        [Browsable(false)]
        public AstAdfAzureCosmosDbSinkNode AstAdfAzureCosmosDbSinkNode { get; private set; }
    }
}
