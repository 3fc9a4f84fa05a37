using System.ComponentModel;
using Ixvatro.Languages.Biml.DataFactory;
using Ixvatro.Windows.Controls.ViewModel;

namespace Ixvatro.BimlStudio.ViewModels.DataFactory
{
    /// <summary>
    /// A ViewModel representing a Biml element - <see cref="AstAdfSalesforceSourceNode"/>.
    /// </summary>
    public class AstAdfSalesforceSourceViewModel : AstAdfSalesforceSourceBaseViewModel
    {
        public AstAdfSalesforceSourceViewModel(AstAdfSalesforceSourceNode astAdfSalesforceSourceNode, ViewModelBase logicalParent, ViewModelBase treeParent) : base(astAdfSalesforceSourceNode, logicalParent, treeParent)
        {
            InitializeViewModel(astAdfSalesforceSourceNode, logicalParent);
        }

        /// <summary>
        /// Allows safe creation of view models through a static constructor. Never call the constructors
        /// directly from other view models, always use the map.
        /// </summary>
        public static AstAdfSalesforceSourceViewModel CreateViewModel(AstAdfSalesforceSourceNode astAdfSalesforceSourceNode, ViewModelBase logicalParent, ViewModelBase treeParent)
        {
            if (astAdfSalesforceSourceNode.PropertyChangeNotificationTarget != null)
                return (AstAdfSalesforceSourceViewModel)astAdfSalesforceSourceNode.PropertyChangeNotificationTarget;

            return new AstAdfSalesforceSourceViewModel(astAdfSalesforceSourceNode, logicalParent, treeParent);
        }

        private void InitializeViewModel(AstAdfSalesforceSourceNode astAdfSalesforceSourceNode, ViewModelBase logicalParent)
        {
            AstAdfSalesforceSourceNode = astAdfSalesforceSourceNode;
        }

        /// <summary>
        /// The <see cref="AstAdfSalesforceSourceNode"/> associated with this <see cref="AstAdfSalesforceSourceViewModel"/>.
        /// </summary>
        [Browsable(false)]
        public AstAdfSalesforceSourceNode AstAdfSalesforceSourceNode { get; private set; }
    }
}
