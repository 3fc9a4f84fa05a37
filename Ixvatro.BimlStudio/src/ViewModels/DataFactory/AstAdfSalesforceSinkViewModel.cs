using System.ComponentModel;
using Ixvatro.Languages.Biml.DataFactory;
using Ixvatro.Windows.Controls.ViewModel;

namespace Ixvatro.BimlStudio.ViewModels.DataFactory
{
    /// <summary>
    /// A ViewModel representing a Biml element - <see cref="AstAdfSalesforceSinkNode"/>.
    /// </summary>
    public class AstAdfSalesforceSinkViewModel : AstAdfWriteBatchTimeoutSinkBaseViewModel
    {
        public AstAdfSalesforceSinkViewModel(AstAdfSalesforceSinkNode astAdfSalesforceSinkNode, ViewModelBase logicalParent, ViewModelBase treeParent) : base(astAdfSalesforceSinkNode, logicalParent, treeParent)
        {
            InitializeViewModel(astAdfSalesforceSinkNode, logicalParent);
        }

        /// <summary>
        /// Allows safe creation of view models through a static constructor. Never call the constructors
        /// directly from other view models, always use the map.
        /// </summary>
        public static AstAdfSalesforceSinkViewModel CreateViewModel(AstAdfSalesforceSinkNode astAdfSalesforceSinkNode, ViewModelBase logicalParent, ViewModelBase treeParent)
        {
            if (astAdfSalesforceSinkNode.PropertyChangeNotificationTarget != null)
                return (AstAdfSalesforceSinkViewModel)astAdfSalesforceSinkNode.PropertyChangeNotificationTarget;

            return new AstAdfSalesforceSinkViewModel(astAdfSalesforceSinkNode, logicalParent, treeParent);
        }

        private void InitializeViewModel(AstAdfSalesforceSinkNode astAdfSalesforceSinkNode, ViewModelBase logicalParent)
        {
            AstAdfSalesforceSinkNode = astAdfSalesforceSinkNode;
        }

        /// <summary>
        /// The <see cref="AstAdfSalesforceSinkNode"/> associated with this <see cref="AstAdfSalesforceSinkViewModel"/>.
        /// </summary>
        [Browsable(false)]
        public AstAdfSalesforceSinkNode AstAdfSalesforceSinkNode { get; private set; }
    }
}
