using System.ComponentModel;
using Ixvatro.Languages.Biml.DataFactory;
using Ixvatro.Windows.Controls.ViewModel;

namespace Ixvatro.BimlStudio.ViewModels.DataFactory
{
    /// <summary>
    /// A ViewModel representing a Biml element - <see cref="AstAdfAzureDataLakeGen1SourceNode"/>.
    /// </summary>
    public class AstAdfAzureDataLakeGen1SourceViewModel : AstAdfCloudStorageSourceBaseViewModel
    {
        public AstAdfAzureDataLakeGen1SourceViewModel(AstAdfAzureDataLakeGen1SourceNode astAdfAzureDataLakeGen1SourceNode, ViewModelBase logicalParent, ViewModelBase treeParent) : base(astAdfAzureDataLakeGen1SourceNode, logicalParent, treeParent)
        {
            InitializeViewModel(astAdfAzureDataLakeGen1SourceNode, logicalParent);
        }

        /// <summary>
        /// Allows safe creation of view models through a static constructor. Never call the constructors
        /// directly from other view models, always use the map.
        /// </summary>
        public static AstAdfAzureDataLakeGen1SourceViewModel CreateViewModel(AstAdfAzureDataLakeGen1SourceNode astAdfAzureDataLakeGen1SourceNode, ViewModelBase logicalParent, ViewModelBase treeParent)
        {
            if (astAdfAzureDataLakeGen1SourceNode.PropertyChangeNotificationTarget != null)
                return (AstAdfAzureDataLakeGen1SourceViewModel)astAdfAzureDataLakeGen1SourceNode.PropertyChangeNotificationTarget;

            return new AstAdfAzureDataLakeGen1SourceViewModel(astAdfAzureDataLakeGen1SourceNode, logicalParent, treeParent);
        }

        private void InitializeViewModel(AstAdfAzureDataLakeGen1SourceNode astAdfAzureDataLakeGen1SourceNode, ViewModelBase logicalParent)
        {
            AstAdfAzureDataLakeGen1SourceNode = astAdfAzureDataLakeGen1SourceNode;
        }

        /// <summary>
        /// The <see cref="AstAdfAzureDataLakeGen1SourceNode"/> associated with this <see cref="AstAdfAzureDataLakeGen1SourceViewModel"/>.
        /// </summary>
        [Browsable(false)]
        public AstAdfAzureDataLakeGen1SourceNode AstAdfAzureDataLakeGen1SourceNode { get; private set; }
    }
}
