using System.ComponentModel;
using Ixvatro.Languages.Biml.DataFactory;
using Ixvatro.Windows.Controls.ViewModel;

namespace Ixvatro.BimlStudio.ViewModels.DataFactory
{
    /// <summary>
    /// A ViewModel representing a Biml element - <see cref="AstAdfFileCompressionNode"/>.
    /// </summary>
    public class AstAdfFileCompressionViewModel : AstNodeViewModel
    {
        public AstAdfFileCompressionViewModel(AstAdfFileCompressionNode astAdfFileCompressionNode, ViewModelBase logicalParent, ViewModelBase treeParent) : base(astAdfFileCompressionNode, logicalParent, treeParent)
        {
            InitializeViewModel(astAdfFileCompressionNode, logicalParent);
        }

        /// <summary>
        /// Allows safe creation of view models through a static constructor. Never call the constructors
        /// directly from other view models, always use the map.
        /// </summary>
        public static AstAdfFileCompressionViewModel CreateViewModel(AstAdfFileCompressionNode astAdfFileCompressionNode, ViewModelBase logicalParent, ViewModelBase treeParent)
        {
            if (astAdfFileCompressionNode.PropertyChangeNotificationTarget != null)
                return (AstAdfFileCompressionViewModel)astAdfFileCompressionNode.PropertyChangeNotificationTarget;

            return new AstAdfFileCompressionViewModel(astAdfFileCompressionNode, logicalParent, treeParent);
        }

        private void InitializeViewModel(AstAdfFileCompressionNode astAdfFileCompressionNode, ViewModelBase logicalParent)
        {
            AstAdfFileCompressionNode = astAdfFileCompressionNode;
        }

        /// <summary>
        /// The <see cref="AstAdfFileCompressionNode"/> associated with this <see cref="AstAdfFileCompressionViewModel"/>.
        /// </summary>
        [Browsable(false)]
        public AstAdfFileCompressionNode AstAdfFileCompressionNode { get; private set; }
    }
}
