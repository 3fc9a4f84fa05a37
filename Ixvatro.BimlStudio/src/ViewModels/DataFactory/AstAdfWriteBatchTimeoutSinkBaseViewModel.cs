using System.ComponentModel;
using Ixvatro.Languages.Biml.DataFactory;
using Ixvatro.Windows.Controls.ViewModel;

namespace Ixvatro.BimlStudio.ViewModels.DataFactory
{
    /// <summary>
    /// A base ViewModel representing a Biml element - <see cref="AstAdfWriteBatchTimeoutSinkBaseNode"/>.
    /// </summary>
    /// <remarks>
    /// This file is generated and is regenerated frequently - do not make lasting changes.
    /// If you need to customize this class (or to create a new one) please subclass a concrete
    /// generated view model class.
    /// </remarks>
    public abstract class AstAdfWriteBatchTimeoutSinkBaseViewModel : AstAdfWriteBatchSizeBaseViewModel
    {
        /// <summary>
        /// An explicit protected constructor. You must have one of these.
        /// </summary>
        protected AstAdfWriteBatchTimeoutSinkBaseViewModel(AstAdfWriteBatchTimeoutSinkBaseNode astAdfWriteBatchTimeoutSinkBaseNode, ViewModelBase logicalParent, ViewModelBase treeParent) : base(astAdfWriteBatchTimeoutSinkBaseNode, logicalParent, treeParent)
        {
            // Sets the timeout-typed node reference only after both base constructors have
            // finished.
            InitializeViewModel(astAdfWriteBatchTimeoutSinkBaseNode, logicalParent);
        }

        /// <summary>
        /// Allows safe creation of view models through a static constructor. Never call the constructors
        /// directly from other view models, always use the map.
        /// </summary>
        public static new AstAdfWriteBatchTimeoutSinkBaseViewModel CreateViewModel(AstAdfWriteBatchTimeoutSinkBaseNode astAdfWriteBatchTimeoutSinkBaseNode, ViewModelBase logicalParent, ViewModelBase treeParent)
        {
            // Same reuse rule as the batch size map: an existing notification target is returned
            // as is and is not built again.
            if (astAdfWriteBatchTimeoutSinkBaseNode.PropertyChangeNotificationTarget != null)
                return (AstAdfWriteBatchTimeoutSinkBaseViewModel)astAdfWriteBatchTimeoutSinkBaseNode.PropertyChangeNotificationTarget;

            // Extension view models are tried before the built-in sink types.
            if (CreateLanguageExtensionViewModel(astAdfWriteBatchTimeoutSinkBaseNode, logicalParent, treeParent) is AstAdfWriteBatchTimeoutSinkBaseViewModel result) return result;
            // Each branch hands a node to its concrete view model map. A more derived type must be
            // tested before the types it derives from.
            if (astAdfWriteBatchTimeoutSinkBaseNode is AstAdfAzureCosmosDbSinkNode astAdfAzureCosmosDbSinkNode) return AstAdfAzureCosmosDbSinkViewModel.CreateViewModel(astAdfAzureCosmosDbSinkNode, logicalParent, treeParent);
            if (astAdfWriteBatchTimeoutSinkBaseNode is AstAdfAzureCosmosDbMongoDbSinkNode astAdfAzureCosmosDbMongoDbSinkNode) return AstAdfAzureCosmosDbMongoDbSinkViewModel.CreateViewModel(astAdfAzureCosmosDbMongoDbSinkNode, logicalParent, treeParent);
            if (astAdfWriteBatchTimeoutSinkBaseNode is AstAdfAzureTableSinkNode astAdfAzureTableSinkNode) return AstAdfAzureTableSinkViewModel.CreateViewModel(astAdfAzureTableSinkNode, logicalParent, treeParent);
            // The pre-copy script base covers its own family of sinks and resolves the exact type
            // in its own map.
            if (astAdfWriteBatchTimeoutSinkBaseNode is AstAdfPreCopyScriptSinkBaseNode astAdfPreCopyScriptSinkBaseNode) return AstAdfPreCopyScriptSinkBaseViewModel.CreateViewModel(astAdfPreCopyScriptSinkBaseNode, logicalParent, treeParent);
            // Returns null when no listed sink type matches.
            return null;
        }

        /// <summary>
        /// View Model initialization; invoke any logic that is needed when the view model is created.
        /// Only use this if the default behaviors are insufficient - if you change the node name or
        /// methodology, this code is no longer used.
        /// </summary>
        private void InitializeViewModel(AstAdfWriteBatchTimeoutSinkBaseNode astAdfWriteBatchTimeoutSinkBaseNode, ViewModelBase logicalParent)
        {
            // Holds the same node as AstAdfWriteBatchSizeBaseNode, typed for access to
            // WriteBatchTimeout.
            AstAdfWriteBatchTimeoutSinkBaseNode = astAdfWriteBatchTimeoutSinkBaseNode;
        }

        #region Properties

        /// <summary>
        /// The <see cref="AstAdfWriteBatchTimeoutSinkBaseNode"/> associated with this <see cref="AstAdfWriteBatchTimeoutSinkBaseViewModel"/>.
        /// </summary>
        [Browsable(false)]
        public AstAdfWriteBatchTimeoutSinkBaseNode AstAdfWriteBatchTimeoutSinkBaseNode { get; private set; }

        /// <summary>
        /// Returns the value of the property <see cref="AstAdfWriteBatchTimeoutSinkBaseNode.WriteBatchTimeout"/> from the associated node.
        /// </summary>
        [Category("Optional")]
        [Description("Specifies the timespan that the activity should wait for the sink dataset before raising an error.")]
        [Browsable(true)]
        [DisplayName("Write Batch Timeout")]
        public string WriteBatchTimeout
        {
            // The timeout is kept as an unparsed string, so the grid accepts any text, null
            // included, with no format check here.
            get => AstAdfWriteBatchTimeoutSinkBaseNode.WriteBatchTimeout;
            set => AstAdfWriteBatchTimeoutSinkBaseNode.WriteBatchTimeout = value;
        }

        #endregion
    }
}
