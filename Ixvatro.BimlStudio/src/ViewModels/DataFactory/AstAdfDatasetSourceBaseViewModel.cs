using System.ComponentModel;
using Ixvatro.Languages.Biml.DataFactory;
using Ixvatro.Windows.Controls.ViewModel;

namespace Ixvatro.BimlStudio.ViewModels.DataFactory
{
    /// <summary>
    /// A base ViewModel representing a Biml element - <see cref="AstAdfDatasetSourceBaseNode"/>.
    /// </summary>
    public abstract class AstAdfDatasetSourceBaseViewModel : AstNodeViewModel
    {
        protected AstAdfDatasetSourceBaseViewModel(AstAdfDatasetSourceBaseNode astAdfDatasetSourceBaseNode, ViewModelBase logicalParent, ViewModelBase treeParent) : base(astAdfDatasetSourceBaseNode, logicalParent, treeParent)
        {
            InitializeViewModel(astAdfDatasetSourceBaseNode, logicalParent);
        }

        /// <summary>
        /// Allows safe creation of view models through a static constructor. Never call the constructors
        /// directly from other view models, always use the map.
        /// </summary>
        public static AstAdfDatasetSourceBaseViewModel CreateViewModel(AstAdfDatasetSourceBaseNode astAdfDatasetSourceBaseNode, ViewModelBase logicalParent, ViewModelBase treeParent)
        {
            if (astAdfDatasetSourceBaseNode.PropertyChangeNotificationTarget != null)
                return (AstAdfDatasetSourceBaseViewModel)astAdfDatasetSourceBaseNode.PropertyChangeNotificationTarget;

            if (CreateLanguageExtensionViewModel(astAdfDatasetSourceBaseNode, logicalParent, treeParent) is AstAdfDatasetSourceBaseViewModel result) return result;
            if (astAdfDatasetSourceBaseNode is AstAdfQueryableSourceBaseNode astAdfQueryableSourceBaseNode) return AstAdfQueryableSourceBaseViewModel.CreateViewModel(astAdfQueryableSourceBaseNode, logicalParent, treeParent);
            if (astAdfDatasetSourceBaseNode is AstAdfRecursiveSourceBaseNode astAdfRecursiveSourceBaseNode) return AstAdfRecursiveSourceBaseViewMode.CreateViewModel(astAdfRecursiveSourceBaseNode, logicalParent, treeParent);
            return null;
        }

        private void InitializeViewModel(AstAdfDatasetSourceBaseNode astAdfDatasetSourceBaseNode, ViewModelBase logicalParent)
        {
            AstAdfDatasetSourceBaseNode = astAdfDatasetSourceBaseNode;
        }

        /// <summary>
        /// The <see cref="AstAdfDatasetSourceBaseNode"/> associated with this <see cref="AstAdfDatasetSourceBaseViewModel"/>.
        /// </summary>
        [Browsable(false)]
        public AstAdfDatasetSourceBaseNode AstAdfDatasetSourceBaseNode { get; private set; }
    }
}
