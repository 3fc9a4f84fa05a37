using System.ComponentModel;
using Ixvatro.Languages.Biml.DataFactory;
using Ixvatro.Windows.Controls.ViewModel;

namespace Ixvatro.BimlStudio.ViewModels.DataFactory
{
    /// <summary>
    /// A ViewModel representing a Biml element - <see cref="AstAdfSftpSourceNode"/>.
    /// </summary>
    public class AstAdfSftpSourceViewModel : AstAdfDeleteAfterCompletionSourceBaseViewModel
    {
        public AstAdfSftpSourceViewModel(AstAdfSftpSourceNode astAdfSftpSourceNode, ViewModelBase logicalParent, ViewModelBase treeParent) : base(astAdfSftpSourceNode, logicalParent, treeParent)
        {
            InitializeViewModel(astAdfSftpSourceNode, logicalParent);
        }

        /// <summary>
        /// Allows safe creation of view models through a static constructor. Never call the constructors
        /// directly from other view models, always use the map.
        /// </summary>
        public static AstAdfSftpSourceViewModel CreateViewModel(AstAdfSftpSourceNode astAdfSftpSourceNode, ViewModelBase logicalParent, ViewModelBase treeParent)
        {
            if (astAdfSftpSourceNode.PropertyChangeNotificationTarget != null)
                return (AstAdfSftpSourceViewModel)astAdfSftpSourceNode.PropertyChangeNotificationTarget;

            return new AstAdfSftpSourceViewModel(astAdfSftpSourceNode, logicalParent, treeParent);
        }

        private void InitializeViewModel(AstAdfSftpSourceNode astAdfSftpSourceNode, ViewModelBase logicalParent)
        {
            AstAdfSftpSourceNode = astAdfSftpSourceNode;
        }

        /// <summary>
        /// The <see cref="AstAdfSftpSourceNode"/> associated with this <see cref="AstAdfSftpSourceViewModel"/>.
        /// </summary>
        [Browsable(false)]
        public AstAdfSftpSourceNode AstAdfSftpSourceNode { get; private set; }
    }
}
