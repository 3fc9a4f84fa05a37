using System.ComponentModel;
using Ixvatro.Languages.Biml.DataFactory;
using Ixvatro.Windows.Controls.ViewModel;

namespace Ixvatro.BimlStudio.ViewModels.DataFactory
{
    /// <summary>
    /// A ViewModel representing a Biml element - <see cref="AstAdfFtpSourceNode"/>.
    /// </summary>
    public class AstAdfFtpSourceViewModel : AstAdfRecursiveSourceBaseViewMode
    {
        public AstAdfFtpSourceViewModel(AstAdfFtpSourceNode astAdfFtpSourceNode, ViewModelBase logicalParent, ViewModelBase treeParent) : base(astAdfFtpSourceNode, logicalParent, treeParent)
        {
            InitializeViewModel(astAdfFtpSourceNode, logicalParent);
        }

        /// <summary>
        /// Allows safe creation of view models through a static constructor. Never call the constructors
        /// directly from other view models, always use the map.
        /// </summary>
        public static AstAdfFtpSourceViewModel CreateViewModel(AstAdfFtpSourceNode astAdfFtpSourceNode, ViewModelBase logicalParent, ViewModelBase treeParent)
        {
            if (astAdfFtpSourceNode.PropertyChangeNotificationTarget != null)
                return (AstAdfFtpSourceViewModel)astAdfFtpSourceNode.PropertyChangeNotificationTarget;

            return new AstAdfFtpSourceViewModel(astAdfFtpSourceNode, logicalParent, treeParent);
        }

        private void InitializeViewModel(AstAdfFtpSourceNode astAdfFtpSourceNode, ViewModelBase logicalParent)
        {
            AstAdfFtpSourceNode = astAdfFtpSourceNode;
        }

        /// <summary>
        /// The <see cref="AstAdfFtpSourceNode"/> associated with this <see cref="AstAdfFtpSourceViewModel"/>.
        /// </summary>
        [Browsable(false)]
        public AstAdfFtpSourceNode AstAdfFtpSourceNode { get; private set; }
    }
}
