/*
 * Wraps a cloud storage source node for the view-model tree and picks which concrete view model
 * represents such a node. CreateViewModel first reuses the view model already set as the node's
 * PropertyChangeNotificationTarget, then accepts one from a language extension, and only then
 * dispatches on the node's runtime type to the matching subclass factory. The constructor lets the
 * base constructors run before storing the typed node.
 */
using System.ComponentModel;
using Ixvatro.Languages.Biml.DataFactory;
using Ixvatro.Windows.Controls.ViewModel;

namespace Ixvatro.BimlStudio.ViewModels.DataFactory
{
    /// <summary>
    /// A base ViewModel representing a Biml element - <see cref="AstAdfCloudStorageSourceBaseNode"/>.
    /// </summary>
    public abstract class AstAdfCloudStorageSourceBaseViewModel : AstAdfDeleteAfterCompletionSourceBaseViewModel
    {
        /// <summary>
        /// Protected on an abstract class, so instances come only from subclass constructors
        /// reached through the factories.
        /// </summary>
        protected AstAdfCloudStorageSourceBaseViewModel(AstAdfCloudStorageSourceBaseNode astAdfCloudStorageSourceBaseNode, ViewModelBase logicalParent, ViewModelBase treeParent) : base(astAdfCloudStorageSourceBaseNode, logicalParent, treeParent)
        {
            InitializeViewModel(astAdfCloudStorageSourceBaseNode, logicalParent);
        }

        /// <summary>
        /// Allows safe creation of view models through a static constructor. Never call the constructors
        /// directly from other view models, always use the map.
        /// </summary>
        public static AstAdfCloudStorageSourceBaseViewModel CreateViewModel(AstAdfCloudStorageSourceBaseNode astAdfCloudStorageSourceBaseNode, ViewModelBase logicalParent, ViewModelBase treeParent)
        {
            // Reusing the existing target keeps a node from getting a second view model.
            if (astAdfCloudStorageSourceBaseNode.PropertyChangeNotificationTarget != null)
                return (AstAdfCloudStorageSourceBaseViewModel)astAdfCloudStorageSourceBaseNode.PropertyChangeNotificationTarget;

            // The extension result counts only if it derives from this class; null or any other
            // type falls through to the type checks.
            if (CreateLanguageExtensionViewModel(astAdfCloudStorageSourceBaseNode, logicalParent, treeParent) is AstAdfCloudStorageSourceBaseViewModel result) return result;
            // The checks run in order and the first matching type wins, so a type listed later is
            // reached only if no earlier check matched.
            if (astAdfCloudStorageSourceBaseNode is AstAdfAmazonS3SourceNode astAdfAmazonS3SourceNode) return AstAdfAmazonS3SourceViewModel.CreateViewModel(astAdfAmazonS3SourceNode, logicalParent, treeParent);
            if (astAdfCloudStorageSourceBaseNode is AstAdfAzureBlobSourceNode astAdfAzureBlobSourceNode) return AstAdfAzureBlobSourceViewModel.CreateViewModel(astAdfAzureBlobSourceNode, logicalParent, treeParent);
            if (astAdfCloudStorageSourceBaseNode is AstAdfAzureDataLakeGen1SourceNode astAdfAzureDataLakeGen1SourceNode) return AstAdfAzureDataLakeGen1SourceViewModel.CreateViewModel(astAdfAzureDataLakeGen1SourceNode, logicalParent, treeParent);
            if (astAdfCloudStorageSourceBaseNode is AstAdfAzureDataLakeGen2SourceNode astAdfAzureDataLakeGen2SourceNode) return AstAdfAzureDataLakeGen2SourceViewModel.CreateViewModel(astAdfAzureDataLakeGen2SourceNode, logicalParent, treeParent);
            // With no extension result and no listed type, callers get null rather than an
            // exception.
            return null;
        }

        private void InitializeViewModel(AstAdfCloudStorageSourceBaseNode astAdfCloudStorageSourceBaseNode, ViewModelBase logicalParent)
        {
            // The same node given to the base constructor, kept here under its more specific type.
            AstAdfCloudStorageSourceBaseNode = astAdfCloudStorageSourceBaseNode;
        }

        /// <summary>
        /// The <see cref="AstAdfCloudStorageSourceBaseNode"/> associated with this <see cref="AstAdfCloudStorageSourceBaseViewModel"/>.
        /// </summary>
        [Browsable(false)]
        public AstAdfCloudStorageSourceBaseNode AstAdfCloudStorageSourceBaseNode { get; private set; }
    }
}
