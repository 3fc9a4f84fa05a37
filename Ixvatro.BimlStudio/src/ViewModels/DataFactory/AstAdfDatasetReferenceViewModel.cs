using System.ComponentModel;
using Ixvatro.Languages.Biml.DataFactory;
using Ixvatro.Windows.Controls.ViewModel;

namespace Ixvatro.BimlStudio.ViewModels.DataFactory
{
    /// <summary>
    /// A ViewModel representing a Biml element - <see cref="AstAdfDatasetReferenceNode"/>.
    /// </summary>
    public class AstAdfDatasetReferenceViewModel : AstNodeViewModel
    {
        public AstAdfDatasetReferenceViewModel(AstAdfDatasetReferenceNode astAdfDatasetReferenceNode, ViewModelBase logicalParent, ViewModelBase treeParent) : base(astAdfDatasetReferenceNode, logicalParent, treeParent)
        {
            InitializeViewModel(astAdfDatasetReferenceNode, logicalParent);
        }

        /// <summary>
        /// Allows safe creation of view models through a static constructor. Never call the constructors
        /// directly from other view models, always use the map.
        /// </summary>
        public static AstAdfDatasetReferenceViewModel CreateViewModel(AstAdfDatasetReferenceNode astAdfDatasetReferenceNode, ViewModelBase logicalParent, ViewModelBase treeParent)
        {
            if (astAdfDatasetReferenceNode.PropertyChangeNotificationTarget != null)
                return (AstAdfDatasetReferenceViewModel)astAdfDatasetReferenceNode.PropertyChangeNotificationTarget;

            return new AstAdfDatasetReferenceViewModel(astAdfDatasetReferenceNode, logicalParent, treeParent);
        }

        private void InitializeViewModel(AstAdfDatasetReferenceNode astAdfDatasetReferenceNode, ViewModelBase logicalParent)
        {
            AstAdfDatasetReferenceNode = astAdfDatasetReferenceNode;
        }

        /// <summary>
        /// The <see cref="AstAdfDatasetReferenceNode"/> associated with this <see cref="AstAdfDatasetReferenceViewModel"/>.
        /// </summary>
        [Browsable(false)]
        public AstAdfDatasetReferenceNode AstAdfDatasetReferenceNode { get; private set; }
    }
}
