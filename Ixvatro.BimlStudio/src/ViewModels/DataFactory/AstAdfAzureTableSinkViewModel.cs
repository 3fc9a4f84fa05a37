using System.ComponentModel;
using Ixvatro.Languages.Biml.DataFactory;
using Ixvatro.Windows.Controls.ViewModel;

namespace Ixvatro.BimlStudio.ViewModels.DataFactory
{
    /// <summary>
    /// A ViewModel representing a Biml element - <see cref="AstAdfAzureTableSinkNode"/>.
    /// </summary>
    public class AstAdfAzureTableSinkViewModel : AstAdfWriteBatchTimeoutSinkBaseViewModel
    {
        public AstAdfAzureTableSinkViewModel(AstAdfAzureTableSinkNode astAdfAzureTableSinkNode, ViewModelBase logicalParent, ViewModelBase treeParent) : base(astAdfAzureTableSinkNode, logicalParent, treeParent)
        {
            InitializeViewModel(astAdfAzureTableSinkNode, logicalParent);
        }

        /// <summary>
        /// Allows safe creation of view models through a static constructor. Never call the constructors
        /// directly from other view models, always use the map.
        /// </summary>
        public static AstAdfAzureTableSinkViewModel CreateViewModel(AstAdfAzureTableSinkNode astAdfAzureTableSinkNode, ViewModelBase logicalParent, ViewModelBase treeParent)
        {
            if (astAdfAzureTableSinkNode.PropertyChangeNotificationTarget != null)
                return (AstAdfAzureTableSinkViewModel)astAdfAzureTableSinkNode.PropertyChangeNotificationTarget;

            return new AstAdfAzureTableSinkViewModel(astAdfAzureTableSinkNode, logicalParent, treeParent);
        }

        private void InitializeViewModel(AstAdfAzureTableSinkNode astAdfAzureTableSinkNode, ViewModelBase logicalParent)
        {
            AstAdfAzureTableSinkNode = astAdfAzureTableSinkNode;
        }

        /// <summary>
        /// The <see cref="AstAdfAzureTableSinkNode"/> associated with this <see cref="AstAdfAzureTableSinkViewModel"/>.
        /// </summary>
        [Browsable(false)]
        public AstAdfAzureTableSinkNode AstAdfAzureTableSinkNode { get; private set; }
    }
}
