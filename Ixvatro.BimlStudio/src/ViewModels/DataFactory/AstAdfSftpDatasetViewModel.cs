using System.ComponentModel;
using Ixvatro.Languages.Biml.DataFactory;
using Ixvatro.Windows.Controls.ViewModel;

namespace Ixvatro.BimlStudio.ViewModels.DataFactory
{
    /// <summary>
    /// A ViewModel representing a Biml element - <see cref="AstAdfSftpDatasetNode"/>.
    /// </summary>
    public class AstAdfSftpDatasetViewModel : AstAdfFilePathDatasetBaseViewModel
    {
        public AstAdfSftpDatasetViewModel(AstAdfSftpDatasetNode astAdfSftpDatasetNode, ViewModelBase logicalParent, ViewModelBase treeParent) : base(astAdfSftpDatasetNode, logicalParent, treeParent)
        {
            InitializeViewModel(astAdfSftpDatasetNode, logicalParent);
        }

        /// <summary>
        /// Allows safe creation of view models through a static constructor. Never call the constructors
        /// directly from other view models, always use the map.
        /// </summary>
        public static AstAdfSftpDatasetViewModel CreateViewModel(AstAdfSftpDatasetNode astAdfSftpDatasetNode, ViewModelBase logicalParent, ViewModelBase treeParent)
        {
            if (astAdfSftpDatasetNode.PropertyChangeNotificationTarget != null)
                return (AstAdfSftpDatasetViewModel)astAdfSftpDatasetNode.PropertyChangeNotificationTarget;

            return new AstAdfSftpDatasetViewModel(astAdfSftpDatasetNode, logicalParent, treeParent);
        }

        private void InitializeViewModel(AstAdfSftpDatasetNode astAdfSftpDatasetNode, ViewModelBase logicalParent)
        {
            AstAdfSftpDatasetNode = astAdfSftpDatasetNode;
        }

        /// <summary>
        /// The <see cref="AstAdfSftpDatasetNode"/> associated with this <see cref="AstAdfSftpDatasetViewModel"/>.
        /// </summary>
        [Browsable(false)]
        public AstAdfSftpDatasetNode AstAdfSftpDatasetNode { get; private set; }
    }
}
