using System.ComponentModel;
using Ixvatro.Languages.Biml.DataFactory;
using Ixvatro.Windows.Controls.ViewModel;

namespace Ixvatro.BimlStudio.ViewModels.DataFactory
{
    /// <summary>
    /// A ViewModel representing a Biml element - <see cref="AstAdfHttpDatasetNode"/>.
    /// </summary>
    public class AstAdfHttpDatasetViewModel : AstAdfFilePathDatasetBaseViewModel
    {
        public AstAdfHttpDatasetViewModel(AstAdfHttpDatasetNode astAdfHttpDatasetNode, ViewModelBase logicalParent, ViewModelBase treeParent) : base(astAdfHttpDatasetNode, logicalParent, treeParent)
        {
            InitializeViewModel(astAdfHttpDatasetNode, logicalParent);
        }

        /// <summary>
        /// Allows safe creation of view models through a static constructor. Never call the constructors
        /// directly from other view models, always use the map.
        /// </summary>
        public static AstAdfHttpDatasetViewModel CreateViewModel(AstAdfHttpDatasetNode astAdfHttpDatasetNode, ViewModelBase logicalParent, ViewModelBase treeParent)
        {
            if (astAdfHttpDatasetNode.PropertyChangeNotificationTarget != null)
                return (AstAdfHttpDatasetViewModel)astAdfHttpDatasetNode.PropertyChangeNotificationTarget;

            return new AstAdfHttpDatasetViewModel(astAdfHttpDatasetNode, logicalParent, treeParent);
        }

        private void InitializeViewModel(AstAdfHttpDatasetNode astAdfHttpDatasetNode, ViewModelBase logicalParent)
        {
            AstAdfHttpDatasetNode = astAdfHttpDatasetNode;
        }

        /// <summary>
        /// The <see cref="AstAdfHttpDatasetNode"/> associated with this <see cref="AstAdfHttpDatasetViewModel"/>.
        /// </summary>
        [Browsable(false)]
        public AstAdfHttpDatasetNode AstAdfHttpDatasetNode { get; private set; }
    }
}
