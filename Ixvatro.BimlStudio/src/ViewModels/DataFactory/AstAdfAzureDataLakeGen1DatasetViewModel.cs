using System.ComponentModel;
using Ixvatro.Languages.Biml.DataFactory;
using Ixvatro.Windows.Controls.ViewModel;

namespace Ixvatro.BimlStudio.ViewModels.DataFactory
{
    /// <summary>
    /// A ViewModel representing a Biml element - <see cref="AstAdfAzureDataLakeGen1DatasetNode"/>.
    /// </summary>
    public class AstAdfAzureDataLakeGen1DatasetViewModel : AstAdfFilePathDatasetBaseViewModel
    {
        public AstAdfAzureDataLakeGen1DatasetViewModel(AstAdfAzureDataLakeGen1DatasetNode astAdfAzureDataLakeGen1DatasetNode, ViewModelBase logicalParent, ViewModelBase treeParent) : base(astAdfAzureDataLakeGen1DatasetNode, logicalParent, treeParent)
        {
            InitializeViewModel(astAdfAzureDataLakeGen1DatasetNode, logicalParent);
        }

        /// <summary>
        /// Allows safe creation of view models through a static constructor. Never call the constructors
        /// directly from other view models, always use the map.
        /// </summary>
        public static AstAdfAzureDataLakeGen1DatasetViewModel CreateViewModel(AstAdfAzureDataLakeGen1DatasetNode astAdfAzureDataLakeGen1DatasetNode, ViewModelBase logicalParent, ViewModelBase treeParent)
        {
            if (astAdfAzureDataLakeGen1DatasetNode.PropertyChangeNotificationTarget != null)
                return (AstAdfAzureDataLakeGen1DatasetViewModel)astAdfAzureDataLakeGen1DatasetNode.PropertyChangeNotificationTarget;

            return new AstAdfAzureDataLakeGen1DatasetViewModel(astAdfAzureDataLakeGen1DatasetNode, logicalParent, treeParent);
        }

        private void InitializeViewModel(AstAdfAzureDataLakeGen1DatasetNode astAdfAzureDataLakeGen1DatasetNode, ViewModelBase logicalParent)
        {
            AstAdfAzureDataLakeGen1DatasetNode = astAdfAzureDataLakeGen1DatasetNode;
        }

        /// <summary>
        /// The <see cref="AstAdfAzureDataLakeGen1DatasetNode"/> associated with this <see cref="AstAdfAzureDataLakeGen1DatasetViewModel"/>.
        /// </summary>
        [Browsable(false)]
        public AstAdfAzureDataLakeGen1DatasetNode AstAdfAzureDataLakeGen1DatasetNode { get; private set; }
    }
}
