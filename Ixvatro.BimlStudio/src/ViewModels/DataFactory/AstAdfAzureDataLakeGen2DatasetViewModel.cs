using System.ComponentModel;
using Ixvatro.Languages.Biml.DataFactory;
using Ixvatro.Windows.Controls.ViewModel;

namespace Ixvatro.BimlStudio.ViewModels.DataFactory
{
    /// <summary>
    /// A ViewModel representing a Biml element - <see cref="AstAdfAzureDataLakeGen2DatasetNode"/>.
    /// </summary>
    public class AstAdfAzureDataLakeGen2DatasetViewModel : AstAdfFilePathDatasetBaseViewModel
    {
        public AstAdfAzureDataLakeGen2DatasetViewModel(AstAdfAzureDataLakeGen2DatasetNode astAdfAzureDataLakeGen2DatasetNode, ViewModelBase logicalParent, ViewModelBase treeParent) : base(astAdfAzureDataLakeGen2DatasetNode, logicalParent, treeParent)
        {
            InitializeViewModel(astAdfAzureDataLakeGen2DatasetNode, logicalParent);
        }

        /// <summary>
        /// Allows safe creation of view models through a static constructor. Never call the constructors
        /// directly from other view models, always use the map.
        /// </summary>
        public static AstAdfAzureDataLakeGen2DatasetViewModel CreateViewModel(AstAdfAzureDataLakeGen2DatasetNode astAdfAzureDataLakeGen2DatasetNode, ViewModelBase logicalParent, ViewModelBase treeParent)
        {
            if (astAdfAzureDataLakeGen2DatasetNode.PropertyChangeNotificationTarget != null)
                return (AstAdfAzureDataLakeGen2DatasetViewModel)astAdfAzureDataLakeGen2DatasetNode.PropertyChangeNotificationTarget;

            return new AstAdfAzureDataLakeGen2DatasetViewModel(astAdfAzureDataLakeGen2DatasetNode, logicalParent, treeParent);
        }

        private void InitializeViewModel(AstAdfAzureDataLakeGen2DatasetNode astAdfAzureDataLakeGen2DatasetNode, ViewModelBase logicalParent)
        {
            AstAdfAzureDataLakeGen2DatasetNode = astAdfAzureDataLakeGen2DatasetNode;
        }

        /// <summary>
        /// The <see cref="AstAdfAzureDataLakeGen2DatasetNode"/> associated with this <see cref="AstAdfAzureDataLakeGen2DatasetViewModel"/>.
        /// </summary>
        [Browsable(false)]
        public AstAdfAzureDataLakeGen2DatasetNode AstAdfAzureDataLakeGen2DatasetNode { get; private set; }
    }
}
