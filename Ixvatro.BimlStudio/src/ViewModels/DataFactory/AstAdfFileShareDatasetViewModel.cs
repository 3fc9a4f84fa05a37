using System.ComponentModel;
using Ixvatro.Languages.Biml.DataFactory;
using Ixvatro.Windows.Controls.ViewModel;

namespace Ixvatro.BimlStudio.ViewModels.DataFactory
{
    /// <summary>
    /// A ViewModel representing a Biml element - <see cref="AstAdfFileShareDatasetNode"/>.
    /// </summary>
    public class AstAdfFileShareDatasetViewModel : AstAdfFilePathDatasetBaseViewModel
    {
        public AstAdfFileShareDatasetViewModel(AstAdfFileShareDatasetNode astAdfFileShareDatasetNode, ViewModelBase logicalParent, ViewModelBase treeParent) : base(astAdfFileShareDatasetNode, logicalParent, treeParent)
        {
            InitializeViewModel(astAdfFileShareDatasetNode, logicalParent);
        }

        /// <summary>
        /// Allows safe creation of view models through a static constructor. Never call the constructors
        /// directly from other view models, always use the map.
        /// </summary>
        public static AstAdfFileShareDatasetViewModel CreateViewModel(AstAdfFileShareDatasetNode astAdfFileShareDatasetNode, ViewModelBase logicalParent, ViewModelBase treeParent)
        {
            if (astAdfFileShareDatasetNode.PropertyChangeNotificationTarget != null)
                return (AstAdfFileShareDatasetViewModel)astAdfFileShareDatasetNode.PropertyChangeNotificationTarget;

            return new AstAdfFileShareDatasetViewModel(astAdfFileShareDatasetNode, logicalParent, treeParent);
        }

        private void InitializeViewModel(AstAdfFileShareDatasetNode astAdfFileShareDatasetNode, ViewModelBase logicalParent)
        {
            AstAdfFileShareDatasetNode = astAdfFileShareDatasetNode;
        }

        /// <summary>
        /// The <see cref="AstAdfFileShareDatasetNode"/> associated with this <see cref="AstAdfFileShareDatasetViewModel"/>.
        /// </summary>
        [Browsable(false)]
        public AstAdfFileShareDatasetNode AstAdfFileShareDatasetNode { get; private set; }
    }
}
