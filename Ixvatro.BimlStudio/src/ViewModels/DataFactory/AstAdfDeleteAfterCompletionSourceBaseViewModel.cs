/*
 * Abstract base view model for source nodes that carry a DeleteAfterCompletion setting, built on
 * the modified-date-time source view model. Its main job is the CreateViewModel factory, which
 * turns a node of this base type into the view model of its concrete kind. It first reuses an
 * attached view model, then offers a language extension the chance to supply one, and then tests
 * the concrete source node types in a fixed order. The only setting added here,
 * DeleteAfterCompletion, reads and writes straight through to the node.
 */
using Ixvatro.Windows.Controls.ViewModel;
using Ixvatro.Languages.Biml.DataFactory;
using Ixvatro.Languages.Biml.VisualStudioExtensionInterop;
using System.ComponentModel;
using Ixvatro.Windows.Controls.Common;
using Ixvatro.Windows.KeyBinding;
using Ixvatro.Languages.Biml;
using Ixvatro.Windows.Controls;
using Ixvatro.Windows.Controls.PropertyGrid;
using Ixvatro.Windows.Controls.Editors;
using Ixvatro.Windows.Controls.AutoFilter;

namespace Ixvatro.BimlStudio.ViewModels.DataFactory
{
    public abstract class AstAdfDeleteAfterCompletionSourceBaseViewModel : AstAdfModifiedDateTimeSourceBaseViewModel
    {
        protected AstAdfDeleteAfterCompletionSourceBaseViewModel(AstAdfDeleteAfterCompletionSourceBaseNode astAdfDeleteAfterCompletionSourceBaseNode, ViewModelBase logicalParent, ViewModelBase treeParent) : base(astAdfDeleteAfterCompletionSourceBaseNode, logicalParent, treeParent)
        {
            InitializeViewModel(astAdfDeleteAfterCompletionSourceBaseNode, logicalParent);
        }
        /// <summary>
        /// Declared with new, so it hides the base class's CreateViewModel: a call made through the
        /// base type binds to the base method, not this one.
        /// </summary>
        public static new AstAdfDeleteAfterCompletionSourceBaseViewModel CreateViewModel(AstAdfDeleteAfterCompletionSourceBaseNode astAdfDeleteAfterCompletionSourceBaseNode, ViewModelBase logicalParent, ViewModelBase treeParent)
        {
            if (astAdfDeleteAfterCompletionSourceBaseNode.PropertyChangeNotificationTarget != null)
            {
                // A view model already attached to the node is returned as is; if it is not of
                // this base type, the cast throws InvalidCastException.
                return (AstAdfDeleteAfterCompletionSourceBaseViewModel)astAdfDeleteAfterCompletionSourceBaseNode.PropertyChangeNotificationTarget;
            }
            // The as cast turns an extension result of some other type into null, so such a result
            // falls through to the type checks below instead of being returned.
            AstAdfDeleteAfterCompletionSourceBaseViewModel language_extension_result = AstNodeViewModel.CreateLanguageExtensionViewModel(astAdfDeleteAfterCompletionSourceBaseNode, logicalParent, treeParent) as AstAdfDeleteAfterCompletionSourceBaseViewModel;
            if (language_extension_result != null)
            {
                return language_extension_result;
            }
            // The checks run in the order written, and the first match decides which concrete
            // factory builds the view model.
            if (astAdfDeleteAfterCompletionSourceBaseNode is AstAdfAzureDataLakeGen1SourceNode)
            {
                return AstAdfAzureDataLakeGen1SourceViewModel.CreateViewModel((AstAdfAzureDataLakeGen1SourceNode)astAdfDeleteAfterCompletionSourceBaseNode, logicalParent, treeParent);
            }
            if (astAdfDeleteAfterCompletionSourceBaseNode is AstAdfAzureDataLakeGen2SourceNode)
            {
                return AstAdfAzureDataLakeGen2SourceViewModel.CreateViewModel((AstAdfAzureDataLakeGen2SourceNode)astAdfDeleteAfterCompletionSourceBaseNode, logicalParent, treeParent);
            }
            if (astAdfDeleteAfterCompletionSourceBaseNode is AstAdfSftpSourceNode)
            {
                return AstAdfSftpSourceViewModel.CreateViewModel((AstAdfSftpSourceNode)astAdfDeleteAfterCompletionSourceBaseNode, logicalParent, treeParent);
            }
            if (astAdfDeleteAfterCompletionSourceBaseNode is AstAdfAzureBlobSourceNode)
            {
                return AstAdfAzureBlobSourceViewModel.CreateViewModel((AstAdfAzureBlobSourceNode)astAdfDeleteAfterCompletionSourceBaseNode, logicalParent, treeParent);
            }
            if (astAdfDeleteAfterCompletionSourceBaseNode is AstAdfFileShareSourceNode)
            {
                return AstAdfFileShareSourceViewModel.CreateViewModel((AstAdfFileShareSourceNode)astAdfDeleteAfterCompletionSourceBaseNode, logicalParent, treeParent);
            }
            // The check for AstAdfCloudStorageSourceBaseNode comes after all the concrete types
            // above, so it is reached only when none of them matched.
            if (astAdfDeleteAfterCompletionSourceBaseNode is AstAdfCloudStorageSourceBaseNode)
            {
                return AstAdfCloudStorageSourceBaseViewModel.CreateViewModel((AstAdfCloudStorageSourceBaseNode)astAdfDeleteAfterCompletionSourceBaseNode, logicalParent, treeParent);
            }
            // A node that matches no branch gets no view model, and callers receive null.
            return null;
        }
        private void InitializeViewModel(AstAdfDeleteAfterCompletionSourceBaseNode astAdfDeleteAfterCompletionSourceBaseNode, ViewModelBase logicalParent)
        {
            // The base constructors have already run by now, so this typed reference is set last.
            AstAdfDeleteAfterCompletionSourceBaseNode = astAdfDeleteAfterCompletionSourceBaseNode;
        }
        [Browsable(false)]
        public AstAdfDeleteAfterCompletionSourceBaseNode AstAdfDeleteAfterCompletionSourceBaseNode { get; private set; }
        
        /// <summary>
        /// The getter and setter go straight to the node, with no copy kept in the view model.
        /// </summary>
        [DisplayName("Delete After Completion")]
        [Category("Optional")]
        [Description("Whether to delete the file in the source after the copy completes.")]
        [Browsable(true)]
        public bool DeleteAfterCompletion
        {
            get { return AstAdfDeleteAfterCompletionSourceBaseNode.DeleteAfterCompletion; }
            set
            {
                AstAdfDeleteAfterCompletionSourceBaseNode.DeleteAfterCompletion = value;
            }
        }
    }
}
