using System.ComponentModel;
using Ixvatro.Languages.Biml.DataFactory;
using Ixvatro.Windows.Controls.ViewModel;

namespace Ixvatro.BimlStudio.ViewModels.DataFactory
{
    /// <summary>
    /// A base ViewModel representing a Biml element - <see cref="AstAdfPreCopyScriptSinkBaseNode"/>.
    /// </summary>
    public abstract class AstAdfPreCopyScriptSinkBaseViewModel : AstAdfWriteBatchTimeoutSinkBaseViewModel
    {
        protected AstAdfPreCopyScriptSinkBaseViewModel(AstAdfPreCopyScriptSinkBaseNode astAdfPreCopyScriptSinkBaseNode, ViewModelBase logicalParent, ViewModelBase treeParent) : base(astAdfPreCopyScriptSinkBaseNode, logicalParent, treeParent)
        {
            InitializeViewModel(astAdfPreCopyScriptSinkBaseNode, logicalParent);
        }

        /// <summary>
        /// Allows safe creation of view models through a static constructor. Never call the constructors
        /// directly from other view models, always use the map.
        /// </summary>
        public static AstAdfPreCopyScriptSinkBaseViewModel CreateViewModel(AstAdfPreCopyScriptSinkBaseNode astAdfPreCopyScriptSinkBaseNode, ViewModelBase logicalParent, ViewModelBase treeParent)
        {
            if (astAdfPreCopyScriptSinkBaseNode.PropertyChangeNotificationTarget != null)
                return (AstAdfPreCopyScriptSinkBaseViewModel)astAdfPreCopyScriptSinkBaseNode.PropertyChangeNotificationTarget;

            if (CreateLanguageExtensionViewModel(astAdfPreCopyScriptSinkBaseNode, logicalParent, treeParent) is AstAdfPreCopyScriptSinkBaseViewModel result) return result;
            return null;
        }

        private void InitializeViewModel(AstAdfPreCopyScriptSinkBaseNode astAdfPreCopyScriptSinkBaseNode, ViewModelBase logicalParent)
        {
            AstAdfPreCopyScriptSinkBaseNode = astAdfPreCopyScriptSinkBaseNode;
        }

        /// <summary>
        /// The <see cref="AstAdfPreCopyScriptSinkBaseNode"/> associated with this <see cref="AstAdfPreCopyScriptSinkBaseViewModel"/>.
        /// </summary>
        [Browsable(false)]
        public AstAdfPreCopyScriptSinkBaseNode AstAdfPreCopyScriptSinkBaseNode { get; private set; }
    }
}
