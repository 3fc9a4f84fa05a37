using System.ComponentModel;
using Ixvatro.Languages.Biml.DataFactory;
using Ixvatro.Windows.Controls.ViewModel;

namespace Ixvatro.BimlStudio.ViewModels.DataFactory
{
    /// <summary>
    /// A ViewModel representing a Biml element - <see cref="AstAdfSalesforceServiceCloudSourceNode"/>.
    /// </summary>
    public class AstAdfSalesforceServiceCloudSourceViewModel : AstAdfSalesforceSourceBaseViewModel
    {
        public AstAdfSalesforceServiceCloudSourceViewModel(AstAdfSalesforceServiceCloudSourceNode astAdfSalesforceServiceCloudSourceNode, ViewModelBase logicalParent, ViewModelBase treeParent) : base(astAdfSalesforceServiceCloudSourceNode, logicalParent, treeParent)
        {
            InitializeViewModel(astAdfSalesforceServiceCloudSourceNode, logicalParent);
        }

        /// <summary>
        /// Allows safe creation of view models through a static constructor. Never call the constructors
        /// directly from other view models, always use the map.
        /// </summary>
        public static AstAdfSalesforceServiceCloudSourceViewModel CreateViewModel(AstAdfSalesforceServiceCloudSourceNode astAdfSalesforceServiceCloudSourceNode, ViewModelBase logicalParent, ViewModelBase treeParent)
        {
            if (astAdfSalesforceServiceCloudSourceNode.PropertyChangeNotificationTarget != null)
                return (AstAdfSalesforceServiceCloudSourceViewModel)astAdfSalesforceServiceCloudSourceNode.PropertyChangeNotificationTarget;

            return new AstAdfSalesforceServiceCloudSourceViewModel(astAdfSalesforceServiceCloudSourceNode, logicalParent, treeParent);
        }

        private void InitializeViewModel(AstAdfSalesforceServiceCloudSourceNode astAdfSalesforceServiceCloudSourceNode, ViewModelBase logicalParent)
        {
            AstAdfSalesforceServiceCloudSourceNode = astAdfSalesforceServiceCloudSourceNode;
        }

        /// <summary>
        /// The <see cref="AstAdfSalesforceServiceCloudSourceNode"/> associated with this <see cref="AstAdfSalesforceServiceCloudSourceViewModel"/>.
        /// </summary>
        [Browsable(false)]
        public AstAdfSalesforceServiceCloudSourceNode AstAdfSalesforceServiceCloudSourceNode { get; private set; }
    }
}
