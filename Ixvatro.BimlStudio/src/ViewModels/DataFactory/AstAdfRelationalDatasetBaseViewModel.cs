using System.ComponentModel;
using Ixvatro.Languages.Biml.DataFactory;
using Ixvatro.Windows.Controls.ViewModel;

namespace Ixvatro.BimlStudio.ViewModels.DataFactory
{
    /// <summary>
    /// A base ViewModel representing a Biml element - <see cref="AstAdfRelationalDatasetBaseNode"/>.
    /// </summary>
    public abstract class AstAdfRelationalDatasetBaseViewModel : AstAdfDatasetBaseViewModel
    {
        protected AstAdfRelationalDatasetBaseViewModel(AstAdfRelationalDatasetBaseNode astAdfRelationalDatasetBaseNode, ViewModelBase logicalParent, ViewModelBase treeParent) : base(astAdfRelationalDatasetBaseNode, logicalParent, treeParent)
        {
            InitializeViewModel(astAdfRelationalDatasetBaseNode, logicalParent);
        }

        /// <summary>
        /// Allows safe creation of view models through a static constructor. Never call the constructors
        /// directly from other view models, always use the map.
        /// </summary>
        public static AstAdfRelationalDatasetBaseViewModel CreateViewModel(AstAdfRelationalDatasetBaseNode astAdfRelationalDatasetBaseNode, ViewModelBase logicalParent, ViewModelBase treeParent)
        {
            if (astAdfRelationalDatasetBaseNode.PropertyChangeNotificationTarget != null)
                return (AstAdfRelationalDatasetBaseViewModel)astAdfRelationalDatasetBaseNode.PropertyChangeNotificationTarget;

            if (CreateLanguageExtensionViewModel(astAdfRelationalDatasetBaseNode, logicalParent, treeParent) is AstAdfRelationalDatasetBaseViewModel result) return result;
            if (astAdfRelationalDatasetBaseNode is AstAdfMagnetoDatasetNode astAdfMagnetoDatasetNode) return AstAdfMagnetoDatasetViewModel.CreateViewModel(astAdfMagnetoDatasetNode, logicalParent, treeParent);
            return null;
        }

        private void InitializeViewModel(AstAdfRelationalDatasetBaseNode astAdfRelationalDatasetBaseNode, ViewModelBase logicalParent)
        {
            AstAdfRelationalDatasetBaseNode = astAdfRelationalDatasetBaseNode;
        }

        /// <summary>
        /// The <see cref="AstAdfRelationalDatasetBaseNode"/> associated with this <see cref="AstAdfRelationalDatasetBaseViewModel"/>.
        /// </summary>
        [Browsable(false)]
        public AstAdfRelationalDatasetBaseNode AstAdfRelationalDatasetBaseNode { get; private set; }
    }
}
