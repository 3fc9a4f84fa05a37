using System.ComponentModel;
using Ixvatro.Languages.Biml.DataFactory;
using Ixvatro.Windows.Controls.ViewModel;

namespace Ixvatro.BimlStudio.ViewModels.DataFactory
{
    /// <summary>
    /// A ViewModel representing a Biml element - <see cref="AstAdfDynamicsCrmSinkNode"/>.
    /// </summary>
    public class AstAdfDynamicsCrmSinkViewModel : AstAdfWriteBatchTimeoutSinkBaseViewModel
    {
        public AstAdfDynamicsCrmSinkViewModel(AstAdfDynamicsCrmSinkNode astAdfDynamicsCrmSinkNode, ViewModelBase logicalParent, ViewModelBase treeParent) : base(astAdfDynamicsCrmSinkNode, logicalParent, treeParent)
        {
            InitializeViewModel(astAdfDynamicsCrmSinkNode, logicalParent);
        }

        /// <summary>
        /// Allows safe creation of view models through a static constructor. Never call the constructors
        /// directly from other view models, always use the map.
        /// </summary>
        public static AstAdfDynamicsCrmSinkViewModel CreateViewModel(AstAdfDynamicsCrmSinkNode astAdfDynamicsCrmSinkNode, ViewModelBase logicalParent, ViewModelBase treeParent)
        {
            if (astAdfDynamicsCrmSinkNode.PropertyChangeNotificationTarget != null)
                return (AstAdfDynamicsCrmSinkViewModel)astAdfDynamicsCrmSinkNode.PropertyChangeNotificationTarget;

            return new AstAdfDynamicsCrmSinkViewModel(astAdfDynamicsCrmSinkNode, logicalParent, treeParent);
        }

        private void InitializeViewModel(AstAdfDynamicsCrmSinkNode astAdfDynamicsCrmSinkNode, ViewModelBase logicalParent)
        {
            AstAdfDynamicsCrmSinkNode = astAdfDynamicsCrmSinkNode;
        }

        /// <summary>
        /// The <see cref="AstAdfDynamicsCrmSinkNode"/> associated with this <see cref="AstAdfDynamicsCrmSinkViewModel"/>.
        /// </summary>
        [Browsable(false)]
        public AstAdfDynamicsCrmSinkNode AstAdfDynamicsCrmSinkNode { get; private set; }
    }
}
