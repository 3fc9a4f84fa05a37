using System.ComponentModel;
using Ixvatro.Languages.Biml.DataFactory;
using Ixvatro.Windows.Controls.ViewModel;

namespace Ixvatro.BimlStudio.ViewModels.DataFactory
{
    /// <summary>
    /// A base ViewModel representing a Biml element - <see cref="AstAdfModifiedDateTimeSourceBaseNode"/>.
    /// </summary>
    public abstract class AstAdfModifiedDateTimeSourceBaseViewModel : AstAdfRecursiveSourceBaseViewMode
    {
        protected AstAdfModifiedDateTimeSourceBaseViewModel(AstAdfModifiedDateTimeSourceBaseNode astAdfModifiedDateTimeSourceBaseNode, ViewModelBase logicalParent, ViewModelBase treeParent) : base(astAdfModifiedDateTimeSourceBaseNode, logicalParent, treeParent)
        {
            InitializeViewModel(astAdfModifiedDateTimeSourceBaseNode, logicalParent);
        }

        /// <summary>
        /// Allows safe creation of view models through a static constructor. Never call the constructors
        /// directly from other view models, always use the map.
        /// </summary>
        public static AstAdfModifiedDateTimeSourceBaseViewModel CreateViewModel(AstAdfModifiedDateTimeSourceBaseNode astAdfModifiedDateTimeSourceBaseNode, ViewModelBase logicalParent, ViewModelBase treeParent)
        {
            if (astAdfModifiedDateTimeSourceBaseNode.PropertyChangeNotificationTarget != null)
                return (AstAdfModifiedDateTimeSourceBaseViewModel)astAdfModifiedDateTimeSourceBaseNode.PropertyChangeNotificationTarget;

            if (CreateLanguageExtensionViewModel(astAdfModifiedDateTimeSourceBaseNode, logicalParent, treeParent) is AstAdfModifiedDateTimeSourceBaseViewModel result) return result;
            if (astAdfModifiedDateTimeSourceBaseNode is AstAdfDeleteAfterCompletionSourceBaseNode astAdfDeleteAfterCompletionSourceBaseNode) return AstAdfDeleteAfterCompletionSourceBaseViewModel.CreateViewModel(astAdfDeleteAfterCompletionSourceBaseNode, logicalParent, treeParent);
            return null;
        }

        private void InitializeViewModel(AstAdfModifiedDateTimeSourceBaseNode astAdfModifiedDateTimeSourceBaseNode, ViewModelBase logicalParent)
        {
            AstAdfModifiedDateTimeSourceBaseNode = astAdfModifiedDateTimeSourceBaseNode;
        }

        /// <summary>
        /// The <see cref="AstAdfModifiedDateTimeSourceBaseNode"/> associated with this <see cref="AstAdfModifiedDateTimeSourceBaseViewModel"/>.
        /// </summary>
        [Browsable(false)]
        public AstAdfModifiedDateTimeSourceBaseNode AstAdfModifiedDateTimeSourceBaseNode { get; private set; }
    }
}
