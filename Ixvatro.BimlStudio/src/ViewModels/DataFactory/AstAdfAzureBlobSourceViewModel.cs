using System.ComponentModel;
using Ixvatro.Languages.Biml.DataFactory;
using Ixvatro.Windows.Controls.ViewModel;

namespace Ixvatro.BimlStudio.ViewModels.DataFactory
{
    /// <summary>
    /// A ViewModel representing a Biml element - <see cref="AstAdfAzureBlobSourceNode"/>.
    /// </summary>
    public class AstAdfAzureBlobSourceViewModel : AstAdfCloudStorageSourceBaseViewModel
    {
        public AstAdfAzureBlobSourceViewModel(AstAdfAzureBlobSourceNode astAdfAzureBlobSourceNode, ViewModelBase logicalParent, ViewModelBase treeParent) : base(astAdfAzureBlobSourceNode, logicalParent, treeParent)
        {
            InitializeViewModel(astAdfAzureBlobSourceNode, logicalParent);
        }

        /// <summary>
        /// Allows safe creation of view models through a static constructor. Never call the constructors
        /// directly from other view models, always use the map.
        /// </summary>
        public static AstAdfAzureBlobSourceViewModel CreateViewModel(AstAdfAzureBlobSourceNode astAdfAzureBlobSourceNode, ViewModelBase logicalParent, ViewModelBase treeParent)
        {
            if (astAdfAzureBlobSourceNode.PropertyChangeNotificationTarget != null)
                return (AstAdfAzureBlobSourceViewModel)astAdfAzureBlobSourceNode.PropertyChangeNotificationTarget;

            return new AstAdfAzureBlobSourceViewModel(astAdfAzureBlobSourceNode, logicalParent, treeParent);
        }

        private void InitializeViewModel(AstAdfAzureBlobSourceNode astAdfAzureBlobSourceNode, ViewModelBase logicalParent)
        {
            AstAdfAzureBlobSourceNode = astAdfAzureBlobSourceNode;
        }

        /// <summary>
        /// The <see cref="AstAdfAzureBlobSourceNode"/> associated with this <see cref="AstAdfAzureBlobSourceViewModel"/>.
        /// </summary>
        [Browsable(false)]
        public AstAdfAzureBlobSourceNode AstAdfAzureBlobSourceNode { get; private set; }
    }
}
