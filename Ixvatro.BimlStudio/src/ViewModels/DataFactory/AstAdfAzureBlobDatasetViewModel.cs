using System.ComponentModel;
using Ixvatro.Languages.Biml.DataFactory;
using Ixvatro.Windows.Controls.ViewModel;

namespace Ixvatro.BimlStudio.ViewModels.DataFactory
{
    /// <summary>
    /// A ViewModel representing a Biml element - <see cref="AstAdfAzureBlobDatasetNode"/>.
    /// </summary>
    public class AstAdfAzureBlobDatasetViewModel : AstAdfFilePathDatasetBaseViewModel
    {
        public AstAdfAzureBlobDatasetViewModel(AstAdfAzureBlobDatasetNode astAdfAzureBlobDatasetNode, ViewModelBase logicalParent, ViewModelBase treeParent) : base(astAdfAzureBlobDatasetNode, logicalParent, treeParent)
        {
            InitializeViewModel(astAdfAzureBlobDatasetNode, logicalParent);
        }

        /// <summary>
        /// Allows safe creation of view models through a static constructor. Never call the constructors
        /// directly from other view models, always use the map.
        /// </summary>
        public static AstAdfAzureBlobDatasetViewModel CreateViewModel(AstAdfAzureBlobDatasetNode astAdfAzureBlobDatasetNode, ViewModelBase logicalParent, ViewModelBase treeParent)
        {
            if (astAdfAzureBlobDatasetNode.PropertyChangeNotificationTarget != null)
                return (AstAdfAzureBlobDatasetViewModel)astAdfAzureBlobDatasetNode.PropertyChangeNotificationTarget;

            return new AstAdfAzureBlobDatasetViewModel(astAdfAzureBlobDatasetNode, logicalParent, treeParent);
        }

        private void InitializeViewModel(AstAdfAzureBlobDatasetNode astAdfAzureBlobDatasetNode, ViewModelBase logicalParent)
        {
            AstAdfAzureBlobDatasetNode = astAdfAzureBlobDatasetNode;
        }

        /// <summary>
        /// The <see cref="AstAdfAzureBlobDatasetNode"/> associated with this <see cref="AstAdfAzureBlobDatasetViewModel"/>.
        /// </summary>
        [Browsable(false)]
        public AstAdfAzureBlobDatasetNode AstAdfAzureBlobDatasetNode { get; private set; }
    }
}
