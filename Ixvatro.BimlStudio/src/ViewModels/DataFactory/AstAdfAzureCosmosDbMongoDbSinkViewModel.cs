using System.ComponentModel;
using Ixvatro.Languages.Biml.DataFactory;
using Ixvatro.Windows.Controls.ViewModel;

namespace Ixvatro.BimlStudio.ViewModels.DataFactory
{
    /// <summary>
    /// A ViewModel representing a Biml element - <see cref="AstAdfAzureCosmosDbMongoDbSinkNode"/>.
    /// </summary>
    public class AstAdfAzureCosmosDbMongoDbSinkViewModel : AstAdfWriteBatchTimeoutSinkBaseViewModel
    {
        public AstAdfAzureCosmosDbMongoDbSinkViewModel(AstAdfAzureCosmosDbMongoDbSinkNode astAdfAzureCosmosDbMongoDbSinkNode, ViewModelBase logicalParent, ViewModelBase treeParent) : base(astAdfAzureCosmosDbMongoDbSinkNode, logicalParent, treeParent)
        {
            InitializeViewModel(astAdfAzureCosmosDbMongoDbSinkNode, logicalParent);
        }

        /// <summary>
        /// Allows safe creation of view models through a static constructor. Never call the constructors
        /// directly from other view models, always use the map.
        /// </summary>
        public static AstAdfAzureCosmosDbMongoDbSinkViewModel CreateViewModel(AstAdfAzureCosmosDbMongoDbSinkNode astAdfAzureCosmosDbMongoDbSinkNode, ViewModelBase logicalParent, ViewModelBase treeParent)
        {
            if (astAdfAzureCosmosDbMongoDbSinkNode.PropertyChangeNotificationTarget != null)
                return (AstAdfAzureCosmosDbMongoDbSinkViewModel)astAdfAzureCosmosDbMongoDbSinkNode.PropertyChangeNotificationTarget;

            return new AstAdfAzureCosmosDbMongoDbSinkViewModel(astAdfAzureCosmosDbMongoDbSinkNode, logicalParent, treeParent);
        }

        private void InitializeViewModel(AstAdfAzureCosmosDbMongoDbSinkNode astAdfAzureCosmosDbMongoDbSinkNode, ViewModelBase logicalParent)
        {
            AstAdfAzureCosmosDbMongoDbSinkNode = astAdfAzureCosmosDbMongoDbSinkNode;
        }

        /// <summary>
        /// The <see cref="AstAdfAzureCosmosDbMongoDbSinkNode"/> associated with this <see cref="AstAdfAzureCosmosDbMongoDbSinkViewModel"/>.
        /// </summary>
        [Browsable(false)]
        public AstAdfAzureCosmosDbMongoDbSinkNode AstAdfAzureCosmosDbMongoDbSinkNode { get; private set; }
    }
}
