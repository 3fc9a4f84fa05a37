using System.ComponentModel;
using Ixvatro.Languages.Biml.DataFactory;
using Ixvatro.Windows.Controls.ViewModel;

namespace Ixvatro.BimlStudio.ViewModels.DataFactory
{
    /// <summary>
    /// A ViewModel representing a Biml element - <see cref="AstAdfHdfsDatasetNode"/>.
    /// </summary>
    public class AstAdfHdfsDatasetViewModel : AstAdfFilePathDatasetBaseViewModel
    {
        public AstAdfHdfsDatasetViewModel(AstAdfHdfsDatasetNode astAdfHdfsDatasetNode, ViewModelBase logicalParent, ViewModelBase treeParent) : base(astAdfHdfsDatasetNode, logicalParent, treeParent)
        {
            InitializeViewModel(astAdfHdfsDatasetNode, logicalParent);
        }

        /// <summary>
        /// Allows safe creation of view models through a static constructor. Never call the constructors
        /// directly from other view models, always use the map.
        /// </summary>
        public static AstAdfHdfsDatasetViewModel CreateViewModel(AstAdfHdfsDatasetNode astAdfHdfsDatasetNode, ViewModelBase logicalParent, ViewModelBase treeParent)
        {
            if (astAdfHdfsDatasetNode.PropertyChangeNotificationTarget != null)
                return (AstAdfHdfsDatasetViewModel)astAdfHdfsDatasetNode.PropertyChangeNotificationTarget;

            return new AstAdfHdfsDatasetViewModel(astAdfHdfsDatasetNode, logicalParent, treeParent);
        }

        private void InitializeViewModel(AstAdfHdfsDatasetNode astAdfHdfsDatasetNode, ViewModelBase logicalParent)
        {
            AstAdfHdfsDatasetNode = astAdfHdfsDatasetNode;
        }

        /// <summary>
        /// The <see cref="AstAdfHdfsDatasetNode"/> associated with this <see cref="AstAdfHdfsDatasetViewModel"/>.
        /// </summary>
        [Browsable(false)]
        public AstAdfHdfsDatasetNode AstAdfHdfsDatasetNode { get; private set; }
    }
}
