/*
 * Wraps an AstAdfLinkedServiceBaseNode in an abstract view model and supplies a factory that picks
 * the view model for a given node. CreateViewModel first reuses the view model already registered
 * as the node's PropertyChangeNotificationTarget. Failing that, it offers the node to language
 * extensions, then dispatches on the node's runtime type to a derived factory, and returns null
 * when nothing matches. The constructor stores the node through InitializeViewModel after the base
 * constructor has run.
 */
using System.ComponentModel;
using Ixvatro.Languages.Biml.DataFactory;
using Ixvatro.Windows.Controls.ViewModel;

namespace Ixvatro.BimlStudio.ViewModels.DataFactory
{
    /// <summary>
    /// A base ViewModel representing a Biml element - <see cref="AstAdfLinkedServiceBaseNode"/>.
    /// </summary>
    public abstract class AstAdfLinkedServiceBaseViewModel : AstNodeViewModel
    {
        protected AstAdfLinkedServiceBaseViewModel(AstAdfLinkedServiceBaseNode astAdfLinkedServiceBaseNode, ViewModelBase logicalParent, ViewModelBase treeParent) : base(astAdfLinkedServiceBaseNode, logicalParent, treeParent)
        {
            InitializeViewModel(astAdfLinkedServiceBaseNode, logicalParent);
        }

        /// <summary>
        /// Allows safe creation of view models through a static constructor. Never call the constructors
        /// directly from other view models, always use the map.
        /// </summary>
        public static AstAdfLinkedServiceBaseViewModel CreateViewModel(AstAdfLinkedServiceBaseNode astAdfLinkedServiceBaseNode, ViewModelBase logicalParent, ViewModelBase treeParent)
        {
            // Returning the existing target keeps a single view model per node; the cast throws
            // InvalidCastException if that target is of another type.
            if (astAdfLinkedServiceBaseNode.PropertyChangeNotificationTarget != null)
                return (AstAdfLinkedServiceBaseViewModel)astAdfLinkedServiceBaseNode.PropertyChangeNotificationTarget;

            // Extensions are asked before the built-in types, so an extension result of this base
            // type takes precedence; a result of any other type is ignored and dispatch continues.
            if (CreateLanguageExtensionViewModel(astAdfLinkedServiceBaseNode, logicalParent, treeParent) is AstAdfLinkedServiceBaseViewModel result) return result;
            // The type tests run in order and the first match returns.
            if (astAdfLinkedServiceBaseNode is AstAdfAccessTokenRetailLinkedServiceBaseNode astAdfAccessTokenRetailLinkedServiceBaseNode) return AstAdfAccessTokenRetailLinkedServiceBaseViewModel.CreateViewModel(astAdfAccessTokenRetailLinkedServiceBaseNode, logicalParent, treeParent);
            if (astAdfLinkedServiceBaseNode is AstAdfConnectionStringLinkedServiceBaseNode astAdfConnectionStringLinkedServiceBaseNode) return AstAdfSnowflakeLinkedServiceBaseViewModel.CreateViewModel(astAdfConnectionStringLinkedServiceBaseNode, logicalParent, treeParent);
            // Callers get null for a node type that no extension or branch handles.
            return null;
        }

        private void InitializeViewModel(AstAdfLinkedServiceBaseNode astAdfLinkedServiceBaseNode, ViewModelBase logicalParent)
        {
            AstAdfLinkedServiceBaseNode = astAdfLinkedServiceBaseNode;
        }

        /// <summary>
        /// The <see cref="AstAdfLinkedServiceBaseNode"/> associated with this <see cref="AstAdfLinkedServiceBaseViewModel"/>.
        /// </summary>
        [Browsable(false)]
        public AstAdfLinkedServiceBaseNode AstAdfLinkedServiceBaseNode { get; private set; }
    }
}
