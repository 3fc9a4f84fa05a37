using System.ComponentModel;
using Ixvatro.Languages.Biml.DataFactory;
using Ixvatro.Windows.Controls.ViewModel;

namespace Ixvatro.BimlStudio.ViewModels.DataFactory
{
    /// <summary>
    /// A ViewModel representing a Biml element - <see cref="AstAdfHdfsSourceNode"/>.
    /// </summary>
    public class AstAdfHdfsSourceViewModel : AstAdfRecursiveSourceBaseViewMode
    {
        public AstAdfHdfsSourceViewModel(AstAdfHdfsSourceNode astAdfHdfsSourceNode, ViewModelBase logicalParent, ViewModelBase treeParent) : base(astAdfHdfsSourceNode, logicalParent, treeParent)
        {
            InitializeViewModel(astAdfHdfsSourceNode, logicalParent);
        }

        /// <summary>
        /// Allows safe creation of view models through a static constructor. Never call the constructors
        /// directly from other view models, always use the map.
        /// </summary>
        public static AstAdfHdfsSourceViewModel CreateViewModel(AstAdfHdfsSourceNode astAdfHdfsSourceNode, ViewModelBase logicalParent, ViewModelBase treeParent)
        {
            if (astAdfHdfsSourceNode.PropertyChangeNotificationTarget != null)
                return (AstAdfHdfsSourceViewModel)astAdfHdfsSourceNode.PropertyChangeNotificationTarget;

            return new AstAdfHdfsSourceViewModel(astAdfHdfsSourceNode, logicalParent, treeParent);
        }

        private void InitializeViewModel(AstAdfHdfsSourceNode astAdfHdfsSourceNode, ViewModelBase logicalParent)
        {
            AstAdfHdfsSourceNode = astAdfHdfsSourceNode;
        }

        /// <summary>
        /// The <see cref="AstAdfHdfsSourceNode"/> associated with this <see cref="AstAdfHdfsSourceViewModel"/>.
        /// </summary>
        [Browsable(false)]
        public AstAdfHdfsSourceNode AstAdfHdfsSourceNode { get; private set; }
    }
}
