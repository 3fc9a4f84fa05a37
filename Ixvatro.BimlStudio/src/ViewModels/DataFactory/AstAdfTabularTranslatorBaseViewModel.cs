using System.ComponentModel;
using Ixvatro.Languages.Biml;
using Ixvatro.Languages.Biml.DataFactory;
using Ixvatro.Windows.Controls.ViewModel;

namespace Ixvatro.BimlStudio.ViewModels.DataFactory
{
    /// <summary>
    /// A base ViewModel representing a Biml element - <see cref="AstNode"/>.
    /// </summary>
    public abstract class AstAdfTabularTranslatorBaseViewModel : AstNodeViewModel
    {
        protected AstAdfTabularTranslatorBaseViewModel(AstNode astNode, ViewModelBase logicalParent, ViewModelBase treeParent) : base(astNode, logicalParent, treeParent)
        {
            InitializeViewModel(astNode, logicalParent);
        }

        /// <summary>
        /// Allows safe creation of view models through a static constructor. Never call the constructors
        /// directly from other view models, always use the map.
        /// </summary>
        public static AstAdfTabularTranslatorBaseViewModel CreateViewModel(AstNode astNode, ViewModelBase logicalParent, ViewModelBase treeParent)
        {
            if (astNode.PropertyChangeNotificationTarget != null)
                return (AstAdfTabularTranslatorBaseViewModel)astNode.PropertyChangeNotificationTarget;

            if (CreateLanguageExtensionViewModel(astNode, logicalParent, treeParent) is AstAdfTabularTranslatorBaseViewModel result) return result;
            if (astNode is AstAdfColumnMappingKeyValueNode astAdfColumnMappingKeyValueNode) return AstAdfColumnMappingKeyValueViewModel.CreateViewModel(astAdfColumnMappingKeyValueNode, logicalParent, treeParent);
            if (astNode is AstAdfSchemaMappingKeyValueNode astAdfSchemaMappingKeyValueNode) return AstAdfSchemaMappingKeyValueViewModel.CreateViewModel(astAdfSchemaMappingKeyValueNode, logicalParent, treeParent);
            return null;
        }

        private void InitializeViewModel(AstNode astNode, ViewModelBase logicalParent)
        {
        }
    }
}
