using System.ComponentModel;
using Ixvatro.Languages.Biml.DataFactory;
using Ixvatro.Windows.Controls.ViewModel;

namespace Ixvatro.BimlStudio.ViewModels.DataFactory
{
    /// <summary>
    /// A base ViewModel representing a Biml element - <see cref="AstAdfDataflowDatasetBaseNode"/>.
    /// </summary>
    public abstract class AstAdfDataflowDatasetBaseViewModel : AstNodeViewModel
    {
        protected AstAdfDataflowDatasetBaseViewModel(AstAdfDataflowDatasetBaseNode astAdfDataflowDatasetBaseNode, ViewModelBase logicalParent, ViewModelBase treeParent) : base(astAdfDataflowDatasetBaseNode, logicalParent, treeParent)
        {
            InitializeViewModel(astAdfDataflowDatasetBaseNode, logicalParent);
        }

        /// <summary>
        /// Allows safe creation of view models through a static constructor. Never call the constructors
        /// directly from other view models, always use the map.
        /// </summary>
        public static AstAdfDataflowDatasetBaseViewModel CreateViewModel(AstAdfDataflowDatasetBaseNode astAdfDataflowDatasetBaseNode, ViewModelBase logicalParent, ViewModelBase treeParent)
        {
            if (astAdfDataflowDatasetBaseNode.PropertyChangeNotificationTarget != null)
                return (AstAdfDataflowDatasetBaseViewModel)astAdfDataflowDatasetBaseNode.PropertyChangeNotificationTarget;

            if (CreateLanguageExtensionViewModel(astAdfDataflowDatasetBaseNode, logicalParent, treeParent) is AstAdfDataflowDatasetBaseViewModel result) return result;
            if (astAdfDataflowDatasetBaseNode is AstAdfDataflowDatasetSinkNode astAdfDataflowDatasetSinkNode) return AstAdfDataflowDatasetSinkViewModel.CreateViewModel(astAdfDataflowDatasetSinkNode, logicalParent, treeParent);
            if (astAdfDataflowDatasetBaseNode is AstAdfDataflowDatasetSourceNode astAdfDataflowDatasetSourceNode) return AstAdfDataflowDatasetSourceViewModel.CreateViewModel(astAdfDataflowDatasetSourceNode, logicalParent, treeParent);
            return null;
        }

        private void InitializeViewModel(AstAdfDataflowDatasetBaseNode astAdfDataflowDatasetBaseNode, ViewModelBase logicalParent)
        {
            AstAdfDataflowDatasetBaseNode = astAdfDataflowDatasetBaseNode;
        }

        /// <summary>
        /// The <see cref="AstAdfDataflowDatasetBaseNode"/> associated with this <see cref="AstAdfDataflowDatasetBaseViewModel"/>.
        /// </summary>
        [Browsable(false)]
        public AstAdfDataflowDatasetBaseNode AstAdfDataflowDatasetBaseNode { get; private set; }
    }
}
