/*
 * Wraps a recursive dataset source node for the property grid and exposes its Is Recursive
 * setting. CreateViewModel is the entry point: it reuses the view model already stored on the
 * node's PropertyChangeNotificationTarget, then tries a language extension view model, then hands
 * off to the factory of the matching concrete source type. If none of these applies it returns
 * null. The constructor stores the node, and IsRecursive reads and writes that node directly, with
 * no copy kept here.
 */
using System.ComponentModel;
using Ixvatro.Languages.Biml;
using Ixvatro.Languages.Biml.DataFactory;
using Ixvatro.Languages.Biml.IntermediateModel.BimlCode;
using Ixvatro.Windows.Controls.ViewModel;

namespace Ixvatro.BimlStudio.ViewModels.DataFactory
{
    public abstract class AstAdfRecursiveSourceBaseViewMode : AstAdfDatasetSourceBaseViewModel
    {
        protected AstAdfRecursiveSourceBaseViewMode(AstAdfRecursiveSourceBaseNode astAdfRecursiveSourceBaseNode, ViewModelBase logicalParent, ViewModelBase treeParent)
            : base(astAdfRecursiveSourceBaseNode, logicalParent, treeParent)
        {         
            // Runs after the base constructor, so the node property is set before any caller can
            // read IsRecursive.
            InitializeViewModel(astAdfRecursiveSourceBaseNode, logicalParent);
        }

        public static AstAdfRecursiveSourceBaseViewMode CreateViewModel(AstAdfRecursiveSourceBaseNode astAdfRecursiveSourceBaseNode, ViewModelBase logicalParent, ViewModelBase treeParent)
        {
            // A node that already has a notification target gets that same view model back. The
            // cast assumes the target is of this type and throws otherwise.
            if (astAdfRecursiveSourceBaseNode.PropertyChangeNotificationTarget != null)
                return (AstAdfRecursiveSourceBaseViewMode)astAdfRecursiveSourceBaseNode.PropertyChangeNotificationTarget;

            // Language extensions are checked before the built-in source types. If the extension
            // returns some other view model type, the as-cast gives null and the type checks below
            // are used instead.
            AstAdfRecursiveSourceBaseViewMode langExtViewModel = AstNodeViewModel.CreateLanguageExtensionViewModel(astAdfRecursiveSourceBaseNode, logicalParent, treeParent) as AstAdfRecursiveSourceBaseViewMode;
            if (langExtViewModel != null)
                return langExtViewModel;

            // Each block tries one concrete node type and returns the first match, passing the
            // same parents to that type's own factory.
            var astAdfAmazonS3Source = astAdfRecursiveSourceBaseNode as AstAdfAmazonS3SourceNode;
            if (astAdfAmazonS3Source != null)
                return AstAdfAmazonS3SourceViewModel.CreateViewModel(astAdfAmazonS3Source, logicalParent, treeParent);

            var astAdfAzureBlobSource = astAdfRecursiveSourceBaseNode as AstAdfAzureBlobSourceNode;
            if (astAdfAzureBlobSource != null)
                return AstAdfAzureBlobSourceViewModel.CreateViewModel(astAdfAzureBlobSource, logicalParent, treeParent);

            var astAdfAzureDataLakeGen1Source = astAdfRecursiveSourceBaseNode as AstAdfAzureDataLakeGen1SourceNode;
            if (astAdfAzureDataLakeGen1Source != null)
                return AstAdfAzureDataLakeGen1SourceViewModel.CreateViewModel(astAdfAzureDataLakeGen1Source, logicalParent, treeParent);

            var astAdfAzureDataLakeGen2Source = astAdfRecursiveSourceBaseNode as AstAdfAzureDataLakeGen2SourceNode;
            if (astAdfAzureDataLakeGen2Source != null)
                return AstAdfAzureDataLakeGen2SourceViewModel.CreateViewModel(astAdfAzureDataLakeGen2Source, logicalParent, treeParent);

            var astAdfFileShareSource = astAdfRecursiveSourceBaseNode as AstAdfFileShareSourceNode;
            if (astAdfFileShareSource != null)
                return AstAdfFileShareSourceViewModel.CreateViewModel(astAdfFileShareSource, logicalParent, treeParent);

            var astAdfFtpSource = astAdfRecursiveSourceBaseNode as AstAdfFtpSourceNode;
            if (astAdfFtpSource != null)
                return AstAdfFtpSourceViewModel.CreateViewModel(astAdfFtpSource, logicalParent, treeParent);

            var astAdfHdfsSource = astAdfRecursiveSourceBaseNode as AstAdfHdfsSourceNode;
            if (astAdfHdfsSource != null)
                return AstAdfHdfsSourceViewModel.CreateViewModel(astAdfHdfsSource, logicalParent, treeParent);

            var astAdfSftpSource = astAdfRecursiveSourceBaseNode as AstAdfSftpSourceNode;
            if (astAdfSftpSource != null)
                return AstAdfSftpSourceViewModel.CreateViewModel(astAdfSftpSource, logicalParent, treeParent);
      
            // Node types not listed above produce null, so callers must handle a missing view
            // model.
            return null;
        }
        
        private void InitializeViewModel(AstAdfRecursiveSourceBaseNode astAdfRecursiveSourceBaseNode, ViewModelBase logicalParent)
        {
            AstAdfRecursiveSourceBaseNode = astAdfRecursiveSourceBaseNode;
        }

        /// <summary>
        /// Hidden from the grid, so only IsRecursive is shown for this class.
        /// </summary>
        [Browsable(false)]
        public AstAdfRecursiveSourceBaseNode AstAdfRecursiveSourceBaseNode { get; private set; }
        [Category("Optional")]
        [Description("Specifies whether or not subfolders should be recursively scanned for source files. The default is true.")]
        [Browsable(true)]
        [DisplayName(@"Is Recursive")]
        public bool IsRecursive
        {
            get
            {
                // Reads straight from the node, so edits made to the node elsewhere show up here.
                return AstAdfRecursiveSourceBaseNode.IsRecursive;
            }
            set
            {
                // Writes straight to the node. No change notification is raised in this setter.
                AstAdfRecursiveSourceBaseNode.IsRecursive = value;
            }
        }  
    }
}
