using System.ComponentModel;
using Ixvatro.Languages.Biml.DataFactory;
using Ixvatro.Windows.Controls.ViewModel;

namespace Ixvatro.BimlStudio.ViewModels.DataFactory
{
    /// <summary>
    /// A base ViewModel representing a Biml element - <see cref="AstAdfDataflowComponentColumnBaseNode"/>.
    /// </summary>
    public abstract class AstAdfDataflowComponentColumnBaseViewModel : AstNodeViewModel
    {
        protected AstAdfDataflowComponentColumnBaseViewModel(AstAdfDataflowComponentColumnBaseNode astAdfDataflowComponentColumnBaseNode, ViewModelBase logicalParent, ViewModelBase treeParent) : base(astAdfDataflowComponentColumnBaseNode, logicalParent, treeParent)
        {
            InitializeViewModel(astAdfDataflowComponentColumnBaseNode, logicalParent);
        }

        /// <summary>
        /// Allows safe creation of view models through a static constructor. Never call the constructors
        /// directly from other view models, always use the map.
        /// </summary>
        public static AstAdfDataflowComponentColumnBaseViewModel CreateViewModel(AstAdfDataflowComponentColumnBaseNode astAdfDataflowComponentColumnBaseNode, ViewModelBase logicalParent, ViewModelBase treeParent)
        {
            if (astAdfDataflowComponentColumnBaseNode.PropertyChangeNotificationTarget != null)
                return (AstAdfDataflowComponentColumnBaseViewModel)astAdfDataflowComponentColumnBaseNode.PropertyChangeNotificationTarget;

            if (CreateLanguageExtensionViewModel(astAdfDataflowComponentColumnBaseNode, logicalParent, treeParent) is AstAdfDataflowComponentColumnBaseViewModel result) return result;
            if (astAdfDataflowComponentColumnBaseNode is AstAdfDataflowWindowSortColumnNode astAdfDataflowWindowSortColumnNode) return AstAdfDataflowWindowSortColumnViewModel.CreateViewModel(astAdfDataflowWindowSortColumnNode, logicalParent, treeParent);
            return null;
        }

        private void InitializeViewModel(AstAdfDataflowComponentColumnBaseNode astAdfDataflowComponentColumnBaseNode, ViewModelBase logicalParent)
        {
            AstAdfDataflowComponentColumnBaseNode = astAdfDataflowComponentColumnBaseNode;
        }

        /// <summary>
        /// The <see cref="AstAdfDataflowComponentColumnBaseNode"/> associated with this <see cref="AstAdfDataflowComponentColumnBaseViewModel"/>.
        /// </summary>
        [Browsable(false)]
        public AstAdfDataflowComponentColumnBaseNode AstAdfDataflowComponentColumnBaseNode { get; private set; }
    }
}
