using System.ComponentModel;
using Ixvatro.Languages.Biml.DataFactory;
using Ixvatro.Windows.Controls.ViewModel;

namespace Ixvatro.BimlStudio.ViewModels.DataFactory
{
    /// <summary>
    /// A base ViewModel representing a Biml element - <see cref="AstAdfDatasetSinkBaseNode"/>.
    /// </summary>
    public abstract class AstAdfDatasetSinkBaseViewModel : AstNodeViewModel
    {
        protected AstAdfDatasetSinkBaseViewModel(AstAdfDatasetSinkBaseNode astAdfDatasetSinkBaseNode, ViewModelBase logicalParent, ViewModelBase treeParent) : base(astAdfDatasetSinkBaseNode, logicalParent, treeParent)
        {
            InitializeViewModel(astAdfDatasetSinkBaseNode, logicalParent);
        }

        /// <summary>
        /// Allows safe creation of view models through a static constructor. Never call the constructors
        /// directly from other view models, always use the map.
        /// </summary>
        public static AstAdfDatasetSinkBaseViewModel CreateViewModel(AstAdfDatasetSinkBaseNode astAdfDatasetSinkBaseNode, ViewModelBase logicalParent, ViewModelBase treeParent)
        {
            if (astAdfDatasetSinkBaseNode.PropertyChangeNotificationTarget != null)
                return (AstAdfDatasetSinkBaseViewModel)astAdfDatasetSinkBaseNode.PropertyChangeNotificationTarget;

            if (CreateLanguageExtensionViewModel(astAdfDatasetSinkBaseNode, logicalParent, treeParent) is AstAdfDatasetSinkBaseViewModel result) return result;
            if (astAdfDatasetSinkBaseNode is AstAdfWriteBatchSizeBaseNode astAdfWriteBatchSizeBaseNode) return AstAdfWriteBatchSizeBaseViewModel.CreateViewModel(astAdfWriteBatchSizeBaseNode, logicalParent, treeParent);
            return null;
        }

        private void InitializeViewModel(AstAdfDatasetSinkBaseNode astAdfDatasetSinkBaseNode, ViewModelBase logicalParent)
        {
            AstAdfDatasetSinkBaseNode = astAdfDatasetSinkBaseNode;
        }

        /// <summary>
        /// The <see cref="AstAdfDatasetSinkBaseNode"/> associated with this <see cref="AstAdfDatasetSinkBaseViewModel"/>.
        /// </summary>
        [Browsable(false)]
        public AstAdfDatasetSinkBaseNode AstAdfDatasetSinkBaseNode { get; private set; }
    }
}
