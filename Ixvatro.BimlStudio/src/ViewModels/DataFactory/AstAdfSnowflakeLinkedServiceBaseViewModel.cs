/*
 * Creates view models for connection-string linked-service nodes on the Snowflake branch, reusing
 * any existing one. CreateViewModel tries three sources in order: the object already held in the
 * node's PropertyChangeNotificationTarget, then a language-extension view model, then the legacy
 * Snowflake factory. If none of them applies, it returns null. The constructor passes the node to
 * the base class and keeps it in a typed property, so subclasses can reach it without casting.
 */
using System.ComponentModel;
using Ixvatro.Languages.Biml.DataFactory;
using Ixvatro.Windows.Controls.ViewModel;

namespace Ixvatro.BimlStudio.ViewModels.DataFactory
{
    /// <summary>
    /// A base ViewModel representing a Biml element - <see cref="AstAdfConnectionStringLinkedServiceBaseNode"/>.
    /// </summary>
    public abstract class AstAdfSnowflakeLinkedServiceBaseViewModel : AstAdfLinkedServiceBaseViewModel
    {
        protected AstAdfSnowflakeLinkedServiceBaseViewModel(AstAdfConnectionStringLinkedServiceBaseNode astAdfConnectionStringLinkedServiceBaseNode, ViewModelBase logicalParent, ViewModelBase treeParent) : base(astAdfConnectionStringLinkedServiceBaseNode, logicalParent, treeParent)
        {
            InitializeViewModel(astAdfConnectionStringLinkedServiceBaseNode, logicalParent);
        }

        /// <summary>
        /// Allows safe creation of view models through a static constructor. Never call the constructors
        /// directly from other view models, always use the map.
        /// </summary>
        public static AstAdfSnowflakeLinkedServiceBaseViewModel CreateViewModel(AstAdfConnectionStringLinkedServiceBaseNode astAdfConnectionStringLinkedServiceBaseNode, ViewModelBase logicalParent, ViewModelBase treeParent)
        {
            if (astAdfConnectionStringLinkedServiceBaseNode.PropertyChangeNotificationTarget != null)
                return (AstAdfSnowflakeLinkedServiceBaseViewModel)astAdfConnectionStringLinkedServiceBaseNode.PropertyChangeNotificationTarget;

            // A language-extension result is used only if it derives from this base type. A null
            // result, or one of another type, falls through to the built-in dispatch below, so an
            // extension can take over legacy nodes.
            if (CreateLanguageExtensionViewModel(astAdfConnectionStringLinkedServiceBaseNode, logicalParent, treeParent) is AstAdfSnowflakeLinkedServiceBaseViewModel result) return result;
            if (astAdfConnectionStringLinkedServiceBaseNode is AstAdfSnowflakeLegacyLinkedServiceNode astAdfSnowflakeLegacyLinkedServiceNode) return AstAdfSnowflakeLegacyLinkedServiceViewModel.CreateViewModel(astAdfSnowflakeLegacyLinkedServiceNode, logicalParent, treeParent);
            // Any other node type yields null, so callers of this factory must handle a missing
            // view model.
            return null;
        }

        private void InitializeViewModel(AstAdfConnectionStringLinkedServiceBaseNode astAdfConnectionStringLinkedServiceBaseNode, ViewModelBase logicalParent)
        {
            // This is the only place the private setter is used, so the property keeps the node
            // given at construction.
            AstAdfConnectionStringLinkedServiceBaseNode = astAdfConnectionStringLinkedServiceBaseNode;
        }

        /// <summary>
        /// The <see cref="AstAdfConnectionStringLinkedServiceBaseNode"/> associated with this <see cref="AstAdfSnowflakeLinkedServiceBaseViewModel"/>.
        /// </summary>
        [Browsable(false)]
        public AstAdfConnectionStringLinkedServiceBaseNode AstAdfConnectionStringLinkedServiceBaseNode { get; private set; }
    }
}
