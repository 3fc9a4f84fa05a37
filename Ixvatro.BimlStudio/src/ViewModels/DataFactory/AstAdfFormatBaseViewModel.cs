using System.ComponentModel;
using Ixvatro.Languages.Biml.DataFactory;
using Ixvatro.Windows.Controls.ViewModel;

namespace Ixvatro.BimlStudio.ViewModels.DataFactory
{
    /// <summary>
    /// A base ViewModel representing a Biml element - <see cref="AstAdfFormatBaseNode"/>.
    /// </summary>
    public abstract class AstAdfFormatBaseViewModel : AstNodeViewModel
    {
        protected AstAdfFormatBaseViewModel(AstAdfFormatBaseNode astAdfFormatBaseNode, ViewModelBase logicalParent, ViewModelBase treeParent) : base(astAdfFormatBaseNode, logicalParent, treeParent)
        {
            InitializeViewModel(astAdfFormatBaseNode, logicalParent);
        }

        /// <summary>
        /// Allows safe creation of view models through a static constructor. Never call the constructors
        /// directly from other view models, always use the map.
        /// </summary>
        public static AstAdfFormatBaseViewModel CreateViewModel(AstAdfFormatBaseNode astAdfFormatBaseNode, ViewModelBase logicalParent, ViewModelBase treeParent)
        {
            if (astAdfFormatBaseNode.PropertyChangeNotificationTarget != null)
                return (AstAdfFormatBaseViewModel)astAdfFormatBaseNode.PropertyChangeNotificationTarget;

            if (CreateLanguageExtensionViewModel(astAdfFormatBaseNode, logicalParent, treeParent) is AstAdfFormatBaseViewModel result) return result;
            if (astAdfFormatBaseNode is AstAdfTextFormatNode astAdfTextFormatNode) return AstAdfTextFormatViewModel.CreateViewModel(astAdfTextFormatNode, logicalParent, treeParent);
            return null;
        }

        private void InitializeViewModel(AstAdfFormatBaseNode astAdfFormatBaseNode, ViewModelBase logicalParent)
        {
            AstAdfFormatBaseNode = astAdfFormatBaseNode;
        }

        /// <summary>
        /// The <see cref="AstAdfFormatBaseNode"/> associated with this <see cref="AstAdfFormatBaseViewModel"/>.
        /// </summary>
        [Browsable(false)]
        public AstAdfFormatBaseNode AstAdfFormatBaseNode { get; private set; }
    }
}
