using System.ComponentModel;
using Ixvatro.Languages.Biml.DataFactory;
using Ixvatro.Windows.Controls.ViewModel;

namespace Ixvatro.BimlStudio.ViewModels.DataFactory
{
    /// <summary>
    /// A ViewModel representing a Biml element - <see cref="AstAdfDataFactoryNode"/>.
    /// </summary>
    public class AstAdfDataFactoryViewModel : AstNodeViewModel
    {
        public AstAdfDataFactoryViewModel(AstAdfDataFactoryNode astAdfDataFactoryNode, ViewModelBase logicalParent, ViewModelBase treeParent) : base(astAdfDataFactoryNode, logicalParent, treeParent)
        {
            InitializeViewModel(astAdfDataFactoryNode, logicalParent);
        }

        /// <summary>
        /// Allows safe creation of view models through a static constructor. Never call the constructors
        /// directly from other view models, always use the map.
        /// </summary>
        public static AstAdfDataFactoryViewModel CreateViewModel(AstAdfDataFactoryNode astAdfDataFactoryNode, ViewModelBase logicalParent, ViewModelBase treeParent)
        {
            if (astAdfDataFactoryNode.PropertyChangeNotificationTarget != null)
                return (AstAdfDataFactoryViewModel)astAdfDataFactoryNode.PropertyChangeNotificationTarget;

            return new AstAdfDataFactoryViewModel(astAdfDataFactoryNode, logicalParent, treeParent);
        }

        private void InitializeViewModel(AstAdfDataFactoryNode astAdfDataFactoryNode, ViewModelBase logicalParent)
        {
            AstAdfDataFactoryNode = astAdfDataFactoryNode;
        }

        /// <summary>
        /// The <see cref="AstAdfDataFactoryNode"/> associated with this <see cref="AstAdfDataFactoryViewModel"/>.
        /// </summary>
        [Browsable(false)]
        public AstAdfDataFactoryNode AstAdfDataFactoryNode { get; private set; }
    }
}
