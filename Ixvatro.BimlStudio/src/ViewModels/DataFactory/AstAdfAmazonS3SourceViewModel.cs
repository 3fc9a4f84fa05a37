using System.ComponentModel;
using Ixvatro.Languages.Biml.DataFactory;
using Ixvatro.Windows.Controls.ViewModel;

namespace Ixvatro.BimlStudio.ViewModels.DataFactory
{
    /// <summary>
    /// A ViewModel representing a Biml element - <see cref="AstAdfAmazonS3SourceNode"/>.
    /// </summary>
    public class AstAdfAmazonS3SourceViewModel : AstAdfCloudStorageSourceBaseViewModel
    {
        public AstAdfAmazonS3SourceViewModel(AstAdfAmazonS3SourceNode astAdfAmazonS3SourceNode, ViewModelBase logicalParent, ViewModelBase treeParent) : base(astAdfAmazonS3SourceNode, logicalParent, treeParent)
        {
            InitializeViewModel(astAdfAmazonS3SourceNode, logicalParent);
        }

        /// <summary>
        /// Allows safe creation of view models through a static constructor. Never call the constructors
        /// directly from other view models, always use the map.
        /// </summary>
        public static AstAdfAmazonS3SourceViewModel CreateViewModel(AstAdfAmazonS3SourceNode astAdfAmazonS3SourceNode, ViewModelBase logicalParent, ViewModelBase treeParent)
        {
            if (astAdfAmazonS3SourceNode.PropertyChangeNotificationTarget != null)
                return (AstAdfAmazonS3SourceViewModel)astAdfAmazonS3SourceNode.PropertyChangeNotificationTarget;

            return new AstAdfAmazonS3SourceViewModel(astAdfAmazonS3SourceNode, logicalParent, treeParent);
        }

        private void InitializeViewModel(AstAdfAmazonS3SourceNode astAdfAmazonS3SourceNode, ViewModelBase logicalParent)
        {
            AstAdfAmazonS3SourceNode = astAdfAmazonS3SourceNode;
        }

        /// <summary>
        /// The <see cref="AstAdfAmazonS3SourceNode"/> associated with this <see cref="AstAdfAmazonS3SourceViewModel"/>.
        /// </summary>
        [Browsable(false)]
        public AstAdfAmazonS3SourceNode AstAdfAmazonS3SourceNode { get; private set; }
    }
}
