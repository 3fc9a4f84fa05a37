using System.ComponentModel;
using Ixvatro.Languages.Biml.DataFactory;
using Ixvatro.Windows.Controls.ViewModel;

namespace Ixvatro.BimlStudio.ViewModels.DataFactory
{
    /// <summary>
    /// A base ViewModel representing a Biml element - <see cref="AstAdfQueryableSourceBaseNode"/>.
    /// </summary>
    public abstract class AstAdfQueryableSourceBaseViewModel : AstAdfDatasetSourceBaseViewModel
    {
        protected AstAdfQueryableSourceBaseViewModel(AstAdfQueryableSourceBaseNode astAdfQueryableSourceBaseNode, ViewModelBase logicalParent, ViewModelBase treeParent) : base(astAdfQueryableSourceBaseNode, logicalParent, treeParent)
        {
            InitializeViewModel(astAdfQueryableSourceBaseNode, logicalParent);
        }

        /// <summary>
        /// Allows safe creation of view models through a static constructor. Never call the constructors
        /// directly from other view models, always use the map.
        /// </summary>
        public static AstAdfQueryableSourceBaseViewModel CreateViewModel(AstAdfQueryableSourceBaseNode astAdfQueryableSourceBaseNode, ViewModelBase logicalParent, ViewModelBase treeParent)
        {
            if (astAdfQueryableSourceBaseNode.PropertyChangeNotificationTarget != null)
                return (AstAdfQueryableSourceBaseViewModel)astAdfQueryableSourceBaseNode.PropertyChangeNotificationTarget;

            if (CreateLanguageExtensionViewModel(astAdfQueryableSourceBaseNode, logicalParent, treeParent) is AstAdfQueryableSourceBaseViewModel result) return result;
            if (astAdfQueryableSourceBaseNode is AstAdfMagnetoSourceNode astAdfMagnetoSourceNode) return AstAdfMagnetoSourceViewModel.CreateViewModel(astAdfMagnetoSourceNode, logicalParent, treeParent);
            if (astAdfQueryableSourceBaseNode is AstAdfSalesforceSourceBaseNode astAdfSalesforceSourceBaseNode) return AstAdfSalesforceSourceBaseViewModel.CreateViewModel(astAdfSalesforceSourceBaseNode, logicalParent, treeParent);
            return null;
        }

        private void InitializeViewModel(AstAdfQueryableSourceBaseNode astAdfQueryableSourceBaseNode, ViewModelBase logicalParent)
        {
            AstAdfQueryableSourceBaseNode = astAdfQueryableSourceBaseNode;
        }

        /// <summary>
        /// The <see cref="AstAdfQueryableSourceBaseNode"/> associated with this <see cref="AstAdfQueryableSourceBaseViewModel"/>.
        /// </summary>
        [Browsable(false)]
        public AstAdfQueryableSourceBaseNode AstAdfQueryableSourceBaseNode { get; private set; }
    }
}
