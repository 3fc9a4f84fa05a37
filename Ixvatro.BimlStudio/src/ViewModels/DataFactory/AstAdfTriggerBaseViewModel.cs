using System.ComponentModel;
using Ixvatro.Languages.Biml.DataFactory;
using Ixvatro.Windows.Controls.ViewModel;

namespace Ixvatro.BimlStudio.ViewModels.DataFactory
{
    /// <summary>
    /// A base ViewModel representing a Biml element - <see cref="AstAdfTriggerBaseNode"/>.
    /// </summary>
    public abstract class AstAdfTriggerBaseViewModel : AstNodeViewModel
    {
        protected AstAdfTriggerBaseViewModel(AstAdfTriggerBaseNode astAdfTriggerBaseNode, ViewModelBase logicalParent, ViewModelBase treeParent) : base(astAdfTriggerBaseNode, logicalParent, treeParent)
        {
            InitializeViewModel(astAdfTriggerBaseNode, logicalParent);
        }

        /// <summary>
        /// Allows safe creation of view models through a static constructor. Never call the constructors
        /// directly from other view models, always use the map.
        /// </summary>
        public static AstAdfTriggerBaseViewModel CreateViewModel(AstAdfTriggerBaseNode astAdfTriggerBaseNode, ViewModelBase logicalParent, ViewModelBase treeParent)
        {
            if (astAdfTriggerBaseNode.PropertyChangeNotificationTarget != null)
                return (AstAdfTriggerBaseViewModel)astAdfTriggerBaseNode.PropertyChangeNotificationTarget;

            if (CreateLanguageExtensionViewModel(astAdfTriggerBaseNode, logicalParent, treeParent) is AstAdfTriggerBaseViewModel result) return result;
            return null;
        }

        private void InitializeViewModel(AstAdfTriggerBaseNode astAdfTriggerBaseNode, ViewModelBase logicalParent)
        {
            AstAdfTriggerBaseNode = astAdfTriggerBaseNode;
        }

        /// <summary>
        /// The <see cref="AstAdfTriggerBaseNode"/> associated with this <see cref="AstAdfTriggerBaseViewModel"/>.
        /// </summary>
        [Browsable(false)]
        public AstAdfTriggerBaseNode AstAdfTriggerBaseNode { get; private set; }
    }
}
