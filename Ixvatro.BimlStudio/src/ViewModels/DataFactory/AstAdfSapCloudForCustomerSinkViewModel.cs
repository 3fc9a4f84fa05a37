using System.ComponentModel;
using Ixvatro.Languages.Biml.DataFactory;
using Ixvatro.Windows.Controls.ViewModel;

namespace Ixvatro.BimlStudio.ViewModels.DataFactory
{
    /// <summary>
    /// A ViewModel representing a Biml element - <see cref="AstAdfSapCloudForCustomerSinkNode"/>.
    /// </summary>
    public class AstAdfSapCloudForCustomerSinkViewModel : AstAdfWriteBatchTimeoutSinkBaseViewModel
    {
        public AstAdfSapCloudForCustomerSinkViewModel(AstAdfSapCloudForCustomerSinkNode astAdfSapCloudForCustomerSinkNode, ViewModelBase logicalParent, ViewModelBase treeParent) : base(astAdfSapCloudForCustomerSinkNode, logicalParent, treeParent)
        {
            InitializeViewModel(astAdfSapCloudForCustomerSinkNode, logicalParent);
        }

        /// <summary>
        /// Allows safe creation of view models through a static constructor. Never call the constructors
        /// directly from other view models, always use the map.
        /// </summary>
        public static AstAdfSapCloudForCustomerSinkViewModel CreateViewModel(AstAdfSapCloudForCustomerSinkNode astAdfSapCloudForCustomerSinkNode, ViewModelBase logicalParent, ViewModelBase treeParent)
        {
            if (astAdfSapCloudForCustomerSinkNode.PropertyChangeNotificationTarget != null)
                return (AstAdfSapCloudForCustomerSinkViewModel)astAdfSapCloudForCustomerSinkNode.PropertyChangeNotificationTarget;

            return new AstAdfSapCloudForCustomerSinkViewModel(astAdfSapCloudForCustomerSinkNode, logicalParent, treeParent);
        }

        private void InitializeViewModel(AstAdfSapCloudForCustomerSinkNode astAdfSapCloudForCustomerSinkNode, ViewModelBase logicalParent)
        {
            AstAdfSapCloudForCustomerSinkNode = astAdfSapCloudForCustomerSinkNode;
        }

        /// <summary>
        /// The <see cref="AstAdfSapCloudForCustomerSinkNode"/> associated with this <see cref="AstAdfSapCloudForCustomerSinkViewModel"/>.
        /// </summary>
        [Browsable(false)]
        public AstAdfSapCloudForCustomerSinkNode AstAdfSapCloudForCustomerSinkNode { get; private set; }
    }
}
