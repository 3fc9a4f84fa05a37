using System.ComponentModel;
using Ixvatro.Languages.Biml.DataFactory;
using Ixvatro.Windows.Controls.ViewModel;

namespace Ixvatro.BimlStudio.ViewModels.DataFactory
{
    /// <summary>
    /// A ViewModel representing a Biml element - <see cref="AstAdfAzureDataLakeGen2SourceNode"/>.
    /// </summary>
    public class AstAdfAzureDataLakeGen2SourceViewModel : AstAdfCloudStorageSourceBaseViewModel
    {
        public AstAdfAzureDataLakeGen2SourceViewModel(AstAdfAzureDataLakeGen2SourceNode astAdfAzureDataLakeGen2SourceNode, ViewModelBase logicalParent, ViewModelBase treeParent) : base(astAdfAzureDataLakeGen2SourceNode, logicalParent, treeParent)
        {
            InitializeViewModel(astAdfAzureDataLakeGen2SourceNode, logicalParent);
        }

        /// <summary>
        /// Allows safe creation of view models through a static constructor. Never call the constructors
        /// directly from other view models, always use the map.
        /// </summary>
        public static AstAdfAzureDataLakeGen2SourceViewModel CreateViewModel(AstAdfAzureDataLakeGen2SourceNode astAdfAzureDataLakeGen2SourceNode, ViewModelBase logicalParent, ViewModelBase treeParent)
        {
            if (astAdfAzureDataLakeGen2SourceNode.PropertyChangeNotificationTarget != null)
                return (AstAdfAzureDataLakeGen2SourceViewModel)astAdfAzureDataLakeGen2SourceNode.PropertyChangeNotificationTarget;

            return new AstAdfAzureDataLakeGen2SourceViewModel(astAdfAzureDataLakeGen2SourceNode, logicalParent, treeParent);
        }

        private void InitializeViewModel(AstAdfAzureDataLakeGen2SourceNode astAdfAzureDataLakeGen2SourceNode, ViewModelBase logicalParent)
        {
            AstAdfAzureDataLakeGen2SourceNode = astAdfAzureDataLakeGen2SourceNode;
        }

        /// <summary>
        /// The <see cref="AstAdfAzureDataLakeGen2SourceNode"/> associated with this <see cref="AstAdfAzureDataLakeGen2SourceViewModel"/>.
        /// </summary>
        [Browsable(false)]
        public AstAdfAzureDataLakeGen2SourceNode AstAdfAzureDataLakeGen2SourceNode { get; private set; }
    }
}
