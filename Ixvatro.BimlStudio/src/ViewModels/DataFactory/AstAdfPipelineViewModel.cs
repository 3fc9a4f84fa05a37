using System.ComponentModel;
using Ixvatro.Languages.Biml.DataFactory;
using Ixvatro.Windows.Controls.ViewModel;

namespace Ixvatro.BimlStudio.ViewModels.DataFactory
{
    /// <summary>
    /// A ViewModel representing a Biml element - <see cref="AstAdfPipelineNode"/>.
    /// </summary>
    public class AstAdfPipelineViewModel : AstNodeViewModel
    {
        public AstAdfPipelineViewModel(AstAdfPipelineNode astAdfPipelineNode, ViewModelBase logicalParent, ViewModelBase treeParent) : base(astAdfPipelineNode, logicalParent, treeParent)
        {
            InitializeViewModel(astAdfPipelineNode, logicalParent);
        }

        /// <summary>
        /// Allows safe creation of view models through a static constructor. Never call the constructors
        /// directly from other view models, always use the map.
        /// </summary>
        public static AstAdfPipelineViewModel CreateViewModel(AstAdfPipelineNode astAdfPipelineNode, ViewModelBase logicalParent, ViewModelBase treeParent)
        {
            if (astAdfPipelineNode.PropertyChangeNotificationTarget != null)
                return (AstAdfPipelineViewModel)astAdfPipelineNode.PropertyChangeNotificationTarget;

            return new AstAdfPipelineViewModel(astAdfPipelineNode, logicalParent, treeParent);
        }

        private void InitializeViewModel(AstAdfPipelineNode astAdfPipelineNode, ViewModelBase logicalParent)
        {
            AstAdfPipelineNode = astAdfPipelineNode;
        }

        /// <summary>
        /// The <see cref="AstAdfPipelineNode"/> associated with this <see cref="AstAdfPipelineViewModel"/>.
        /// </summary>
        [Browsable(false)]
        public AstAdfPipelineNode AstAdfPipelineNode { get; private set; }
    }
}
