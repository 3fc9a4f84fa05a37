using System.ComponentModel;
using Ixvatro.Languages.Biml.DataFactory;
using Ixvatro.Windows.Controls.ViewModel;

namespace Ixvatro.BimlStudio.ViewModels.DataFactory
{
    /// <summary>
    /// A ViewModel representing a Biml element - <see cref="AstAdfFileShareSourceNode"/>.
    /// </summary>
    public class AstAdfFileShareSourceViewModel : AstAdfDeleteAfterCompletionSourceBaseViewModel
    {
        public AstAdfFileShareSourceViewModel(AstAdfFileShareSourceNode astAdfFileShareSourceNode, ViewModelBase logicalParent, ViewModelBase treeParent) : base(astAdfFileShareSourceNode, logicalParent, treeParent)
        {
            InitializeViewModel(astAdfFileShareSourceNode, logicalParent);
        }

        /// <summary>
        /// Allows safe creation of view models through a static constructor. Never call the constructors
        /// directly from other view models, always use the map.
        /// </summary>
        public static AstAdfFileShareSourceViewModel CreateViewModel(AstAdfFileShareSourceNode astAdfFileShareSourceNode, ViewModelBase logicalParent, ViewModelBase treeParent)
        {
            if (astAdfFileShareSourceNode.PropertyChangeNotificationTarget != null)
                return (AstAdfFileShareSourceViewModel)astAdfFileShareSourceNode.PropertyChangeNotificationTarget;

            return new AstAdfFileShareSourceViewModel(astAdfFileShareSourceNode, logicalParent, treeParent);
        }

        private void InitializeViewModel(AstAdfFileShareSourceNode astAdfFileShareSourceNode, ViewModelBase logicalParent)
        {
            AstAdfFileShareSourceNode = astAdfFileShareSourceNode;
        }

        /// <summary>
        /// The <see cref="AstAdfFileShareSourceNode"/> associated with this <see cref="AstAdfFileShareSourceViewModel"/>.
        /// </summary>
        [Browsable(false)]
        public AstAdfFileShareSourceNode AstAdfFileShareSourceNode { get; private set; }
    }
}
