using System.ComponentModel;
using Ixvatro.Languages.Biml.DataFactory;
using Ixvatro.Windows.Controls.ViewModel;

namespace Ixvatro.BimlStudio.ViewModels.DataFactory
{
    /// <summary>
    /// A ViewModel representing a Biml element - <see cref="AstAdfAmazonS3DatasetNode"/>.
    /// </summary>
    public class AstAdfAmazonS3DatasetViewModel : AstAdfFilePathDatasetBaseViewModel
    {
        public AstAdfAmazonS3DatasetViewModel(AstAdfAmazonS3DatasetNode astAdfAmazonS3DatasetNode, ViewModelBase logicalParent, ViewModelBase treeParent) : base(astAdfAmazonS3DatasetNode, logicalParent, treeParent)
        {
            InitializeViewModel(astAdfAmazonS3DatasetNode, logicalParent);
        }

        /// <summary>
        /// Allows safe creation of view models through a static constructor. Never call the constructors
        /// directly from other view models, always use the map.
        /// </summary>
        public static AstAdfAmazonS3DatasetViewModel CreateViewModel(AstAdfAmazonS3DatasetNode astAdfAmazonS3DatasetNode, ViewModelBase logicalParent, ViewModelBase treeParent)
        {
            if (astAdfAmazonS3DatasetNode.PropertyChangeNotificationTarget != null)
                return (AstAdfAmazonS3DatasetViewModel)astAdfAmazonS3DatasetNode.PropertyChangeNotificationTarget;

            return new AstAdfAmazonS3DatasetViewModel(astAdfAmazonS3DatasetNode, logicalParent, treeParent);
        }

        private void InitializeViewModel(AstAdfAmazonS3DatasetNode astAdfAmazonS3DatasetNode, ViewModelBase logicalParent)
        {
            AstAdfAmazonS3DatasetNode = astAdfAmazonS3DatasetNode;
        }

        /// <summary>
        /// The <see cref="AstAdfAmazonS3DatasetNode"/> associated with this <see cref="AstAdfAmazonS3DatasetViewModel"/>.
        /// </summary>
        [Browsable(false)]
        public AstAdfAmazonS3DatasetNode AstAdfAmazonS3DatasetNode { get; private set; }
    }
}
