/*
 * Exposes a file-path-based Data Factory dataset node to a property grid, adding folder and file
 * settings to the inherited format and compression handling. Its factory picks the view model for
 * the node's concrete type and reuses any view model already attached to the node. Node types it
 * does not list fall back to this class. The properties read and write the node directly, so the
 * node stays the single store of values and the view model holds no copies.
 */
using System.ComponentModel;
using Ixvatro.Languages.Biml.DataFactory;
using Ixvatro.Windows.Controls.ViewModel;

namespace Ixvatro.BimlStudio.ViewModels.DataFactory
{
    public class AstAdfFilePathDatasetBaseViewModel : AstAdfFormatCompressionDatasetBaseViewModel
    {
        #region Constructor

        public AstAdfFilePathDatasetBaseViewModel(AstAdfFilePathDatasetBaseNode astAdfFilePathDatasetBaseNode, ViewModelBase logicalParent, ViewModelBase treeParent) :
            base(astAdfFilePathDatasetBaseNode, logicalParent, treeParent)
        {
            // The base constructor, including its own format and compression setup, has already
            // run before this sets the node reference that FolderPath and File use.
            InitializeViewModel(astAdfFilePathDatasetBaseNode, logicalParent);
        }

        #endregion

        #region Factory

        public static AstAdfFilePathDatasetBaseViewModel CreateViewModel(AstAdfFilePathDatasetBaseNode astAdfFilePathDatasetBaseNode, ViewModelBase logicalParent, ViewModelBase treeParent)
        {
            // A node that already has a notification target gets that same object back, cast to
            // this type, so repeated calls don't build a second view model; the cast throws if the
            // target is of another type.
            if (astAdfFilePathDatasetBaseNode.PropertyChangeNotificationTarget != null)
                return (AstAdfFilePathDatasetBaseViewModel)astAdfFilePathDatasetBaseNode.PropertyChangeNotificationTarget;

            // Checks run top to bottom and the first match wins, so a type deriving from one
            // listed earlier would be taken by the earlier branch.
            if (astAdfFilePathDatasetBaseNode is AstAdfAzureBlobDatasetNode) return AstAdfAzureBlobDatasetViewModel.CreateViewModel((AstAdfAzureBlobDatasetNode)astAdfFilePathDatasetBaseNode, logicalParent, treeParent);
            if (astAdfFilePathDatasetBaseNode is AstAdfAzureDataLakeGen1DatasetNode) return AstAdfAzureDataLakeGen1DatasetViewModel.CreateViewModel((AstAdfAzureDataLakeGen1DatasetNode)astAdfFilePathDatasetBaseNode, logicalParent, treeParent);
            if (astAdfFilePathDatasetBaseNode is AstAdfAzureDataLakeGen2DatasetNode) return AstAdfAzureDataLakeGen2DatasetViewModel.CreateViewModel((AstAdfAzureDataLakeGen2DatasetNode)astAdfFilePathDatasetBaseNode, logicalParent, treeParent);
            if (astAdfFilePathDatasetBaseNode is AstAdfFtpDatasetNode) return AstAdfFtpDatasetViewModel.CreateViewModel((AstAdfFtpDatasetNode)astAdfFilePathDatasetBaseNode, logicalParent, treeParent);
            if (astAdfFilePathDatasetBaseNode is AstAdfHdfsDatasetNode) return AstAdfHdfsDatasetViewModel.CreateViewModel((AstAdfHdfsDatasetNode)astAdfFilePathDatasetBaseNode, logicalParent, treeParent);
            if (astAdfFilePathDatasetBaseNode is AstAdfSftpDatasetNode) return AstAdfSftpDatasetViewModel.CreateViewModel((AstAdfSftpDatasetNode)astAdfFilePathDatasetBaseNode, logicalParent, treeParent);
            if (astAdfFilePathDatasetBaseNode is AstAdfFileShareDatasetNode) return AstAdfFileShareDatasetViewModel.CreateViewModel((AstAdfFileShareDatasetNode)astAdfFilePathDatasetBaseNode, logicalParent, treeParent);

            // Reached for any node matching none of the listed types, including a plain file-path
            // dataset node.
            return new AstAdfFilePathDatasetBaseViewModel(astAdfFilePathDatasetBaseNode, logicalParent, treeParent);
        }

        #endregion

        #region Functionality

        private void InitializeViewModel(AstAdfFilePathDatasetBaseNode astAdfFilePathDatasetBaseNode, ViewModelBase logicalParent)
        {
            AstAdfFilePathDatasetBaseNode = astAdfFilePathDatasetBaseNode;
        }

        #endregion

        #region Properties

        [Browsable(false)]
        public AstAdfFilePathDatasetBaseNode AstAdfFilePathDatasetBaseNode { get; private set; }

        #region FolderPath Property

        [DisplayName("Folder Path")]
        [Category("Optional")]
        [Description("Specifies the path to the folder.")]
        public string FolderPath
        {
            // Reads and writes pass straight to the node; this class raises no PropertyChanged for
            // it.
            get => AstAdfFilePathDatasetBaseNode.FolderPath;
            set => AstAdfFilePathDatasetBaseNode.FolderPath = value;
        }
        #endregion

        #region File Property

        [DisplayName("File")]
        [Category("Optional")]
        [Description("Specifies the target Azure blob file name. If not supplied, all blobs in the specified FolderPath will be used.")]
        public string File
        {
            get => AstAdfFilePathDatasetBaseNode.File;
            set => AstAdfFilePathDatasetBaseNode.File = value;
        }
        #endregion
        #endregion
    }
}
