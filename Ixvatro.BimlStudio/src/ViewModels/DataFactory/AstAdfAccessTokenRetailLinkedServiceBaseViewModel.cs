/*
 * Wraps an AstAdfAccessTokenRetailLinkedServiceBaseNode for the view-model tree. The constructor
 * stores the node through InitializeViewModel. CreateViewModel picks what to return in three
 * steps: the node's existing notification target, then a language-extension view model of this
 * type, then the factory of the one concrete subtype it recognizes.
 */
using System.ComponentModel;
using Ixvatro.Languages.Biml.DataFactory;
using Ixvatro.Windows.Controls.ViewModel;

namespace Ixvatro.BimlStudio.ViewModels.DataFactory
{
    /// <summary>
    /// A base ViewModel representing a Biml element - <see cref="AstAdfAccessTokenRetailLinkedServiceBaseNode"/>.
    /// </summary>
    public abstract class AstAdfAccessTokenRetailLinkedServiceBaseViewModel : AstAdfLinkedServiceBaseViewModel
    {
        protected AstAdfAccessTokenRetailLinkedServiceBaseViewModel(AstAdfAccessTokenRetailLinkedServiceBaseNode astAdfAccessTokenRetailLinkedServiceBaseNode, ViewModelBase logicalParent, ViewModelBase treeParent) : base(astAdfAccessTokenRetailLinkedServiceBaseNode, logicalParent, treeParent)
        {
            InitializeViewModel(astAdfAccessTokenRetailLinkedServiceBaseNode, logicalParent);
        }

        /// <summary>
        /// Allows safe creation of view models through a static constructor. Never call the constructors
        /// directly from other view models, always use the map.
        /// </summary>
        public static AstAdfAccessTokenRetailLinkedServiceBaseViewModel CreateViewModel(AstAdfAccessTokenRetailLinkedServiceBaseNode astAdfAccessTokenRetailLinkedServiceBaseNode, ViewModelBase logicalParent, ViewModelBase treeParent)
        {
            // When the node already has a notification target, that object is cast to this type
            // and returned, so repeated calls for one node give back the same view model.
            if (astAdfAccessTokenRetailLinkedServiceBaseNode.PropertyChangeNotificationTarget != null)
                return (AstAdfAccessTokenRetailLinkedServiceBaseViewModel)astAdfAccessTokenRetailLinkedServiceBaseNode.PropertyChangeNotificationTarget;

            // A language-extension view model takes precedence over the built-in subtype, but only
            // when it derives from this class.
            if (CreateLanguageExtensionViewModel(astAdfAccessTokenRetailLinkedServiceBaseNode, logicalParent, treeParent) is AstAdfAccessTokenRetailLinkedServiceBaseViewModel result) return result;
            if (astAdfAccessTokenRetailLinkedServiceBaseNode is AstAdfMagnetoLinkedServiceNode astAdfMagnetoLinkedServiceNode) return AstAdfMagnetoLinkedServiceViewModel.CreateViewModel(astAdfMagnetoLinkedServiceNode, logicalParent, treeParent);
            // Any other node type yields null, because this abstract class cannot create an
            // instance of itself.
            return null;
        }

        private void InitializeViewModel(AstAdfAccessTokenRetailLinkedServiceBaseNode astAdfAccessTokenRetailLinkedServiceBaseNode, ViewModelBase logicalParent)
        {
            // The setter is private, so this is the only place the node reference is assigned.
            AstAdfAccessTokenRetailLinkedServiceBaseNode = astAdfAccessTokenRetailLinkedServiceBaseNode;
        }

        /// <summary>
        /// The <see cref="AstAdfAccessTokenRetailLinkedServiceBaseNode"/> associated with this <see cref="AstAdfAccessTokenRetailLinkedServiceBaseViewModel"/>.
        /// </summary>
        [Browsable(false)]
        public AstAdfAccessTokenRetailLinkedServiceBaseNode AstAdfAccessTokenRetailLinkedServiceBaseNode { get; private set; }
    }
}
