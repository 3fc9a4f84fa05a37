using System.ComponentModel;
using Ixvatro.Languages.Biml.DataFactory;
using Ixvatro.Windows.Controls.ViewModel;

namespace Ixvatro.BimlStudio.ViewModels.DataFactory
{
    /// <summary>
    /// A base ViewModel representing a Biml element - <see cref="AstAdfDatasetBaseNode"/>.
    /// </summary>
    public abstract class AstAdfDatasetBaseViewModel : AstNodeViewModel
    {
        protected AstAdfDatasetBaseViewModel(AstAdfDatasetBaseNode astAdfDatasetBaseNode, ViewModelBase logicalParent, ViewModelBase treeParent) : base(astAdfDatasetBaseNode, logicalParent, treeParent)
        {
            InitializeViewModel(astAdfDatasetBaseNode, logicalParent);
        }

        /// <summary>
        /// Allows safe creation of view models through a static constructor. Never call the constructors
        /// directly from other view models, always use the map.
        /// </summary>
        public static AstAdfDatasetBaseViewModel CreateViewModel(AstAdfDatasetBaseNode astAdfDatasetBaseNode, ViewModelBase logicalParent, ViewModelBase treeParent)
        {
            if (astAdfDatasetBaseNode.PropertyChangeNotificationTarget != null)
                return (AstAdfDatasetBaseViewModel)astAdfDatasetBaseNode.PropertyChangeNotificationTarget;

            if (CreateLanguageExtensionViewModel(astAdfDatasetBaseNode, logicalParent, treeParent) is AstAdfDatasetBaseViewModel result) return result;
            if (astAdfDatasetBaseNode is AstAdfFormatCompressionDatasetBaseNode astAdfFormatCompressionDatasetBaseNode) return AstAdfFormatCompressionDatasetBaseViewModel.CreateViewModel(astAdfFormatCompressionDatasetBaseNode, logicalParent, treeParent);
            if (astAdfDatasetBaseNode is AstAdfRelationalDatasetBaseNode astAdfRelationalDatasetBaseNode) return AstAdfRelationalDatasetBaseViewModel.CreateViewModel(astAdfRelationalDatasetBaseNode, logicalParent, treeParent);
            return null;
        }

        private void InitializeViewModel(AstAdfDatasetBaseNode astAdfDatasetBaseNode, ViewModelBase logicalParent)
        {
            AstAdfDatasetBaseNode = astAdfDatasetBaseNode;
        }

        /// <summary>
        /// The <see cref="AstAdfDatasetBaseNode"/> associated with this <see cref="AstAdfDatasetBaseViewModel"/>.
        /// </summary>
        [Browsable(false)]
        public AstAdfDatasetBaseNode AstAdfDatasetBaseNode { get; private set; }
    }
}
