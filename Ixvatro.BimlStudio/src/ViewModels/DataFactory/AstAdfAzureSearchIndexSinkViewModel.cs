using System.ComponentModel;
using Ixvatro.Languages.Biml.DataFactory;
using Ixvatro.Windows.Controls.ViewModel;

namespace Ixvatro.BimlStudio.ViewModels.DataFactory
{
    /// <summary>
    /// A ViewModel representing a Biml element - <see cref="AstAdfAzureSearchIndexSinkNode"/>.
    /// </summary>
    public class AstAdfAzureSearchIndexSinkViewModel : AstAdfWriteBatchSizeBaseViewModel
    {
        public AstAdfAzureSearchIndexSinkViewModel(AstAdfAzureSearchIndexSinkNode astAdfAzureSearchIndexSinkNode, ViewModelBase logicalParent, ViewModelBase treeParent) : base(astAdfAzureSearchIndexSinkNode, logicalParent, treeParent)
        {
            InitializeViewModel(astAdfAzureSearchIndexSinkNode, logicalParent);
        }

        /// <summary>
        /// Allows safe creation of view models through a static constructor. Never call the constructors
        /// directly from other view models, always use the map.
        /// </summary>
        public static AstAdfAzureSearchIndexSinkViewModel CreateViewModel(AstAdfAzureSearchIndexSinkNode astAdfAzureSearchIndexSinkNode, ViewModelBase logicalParent, ViewModelBase treeParent)
        {
            if (astAdfAzureSearchIndexSinkNode.PropertyChangeNotificationTarget != null)
                return (AstAdfAzureSearchIndexSinkViewModel)astAdfAzureSearchIndexSinkNode.PropertyChangeNotificationTarget;

            return new AstAdfAzureSearchIndexSinkViewModel(astAdfAzureSearchIndexSinkNode, logicalParent, treeParent);
        }

        private void InitializeViewModel(AstAdfAzureSearchIndexSinkNode astAdfAzureSearchIndexSinkNode, ViewModelBase logicalParent)
        {
            AstAdfAzureSearchIndexSinkNode = astAdfAzureSearchIndexSinkNode;
        }

        /// <summary>
        /// The <see cref="AstAdfAzureSearchIndexSinkNode"/> associated with this <see cref="AstAdfAzureSearchIndexSinkViewModel"/>.
        /// </summary>
        [Browsable(false)]
        public AstAdfAzureSearchIndexSinkNode AstAdfAzureSearchIndexSinkNode { get; private set; }
    }
}
