using System.ComponentModel;
using Ixvatro.Languages.Biml.DataFactory;
using Ixvatro.Windows.Controls.ViewModel;

namespace Ixvatro.BimlStudio.ViewModels.DataFactory
{
    /// <summary>
    /// A base ViewModel representing a Biml element - <see cref="AstAdfWriteBatchSizeBaseNode"/>.
    /// </summary>
    /// <remarks>
    /// This file is generated and is regenerated frequently - do not make lasting changes.
    /// If you need to customize this class (or to create a new one) please subclass a concrete
    /// generated view model class.
    /// </remarks>
    public abstract class AstAdfWriteBatchSizeBaseViewModel : AstAdfDatasetSinkBaseViewModel
    {
        /// <summary>
        /// An explicit protected constructor. You must have one of these.
        /// </summary>
        protected AstAdfWriteBatchSizeBaseViewModel(AstAdfWriteBatchSizeBaseNode astAdfWriteBatchSizeBaseNode, ViewModelBase logicalParent, ViewModelBase treeParent) : base(astAdfWriteBatchSizeBaseNode, logicalParent, treeParent)
        {
            // Runs after the base constructor, so the typed node reference is not set while base
            // constructors run; code reached from there must not read
            // AstAdfWriteBatchSizeBaseNode.
            InitializeViewModel(astAdfWriteBatchSizeBaseNode, logicalParent);
        }

        /// <summary>
        /// Allows safe creation of view models through a static constructor. Never call the constructors
        /// directly from other view models, always use the map.
        /// </summary>
        public static new AstAdfWriteBatchSizeBaseViewModel CreateViewModel(AstAdfWriteBatchSizeBaseNode astAdfWriteBatchSizeBaseNode, ViewModelBase logicalParent, ViewModelBase treeParent)
        {
            // A node that already has a notification target is reused rather than wrapped again,
            // so one node maps to at most one view model. The cast throws if that target is some
            // other view model type.
            if (astAdfWriteBatchSizeBaseNode.PropertyChangeNotificationTarget != null)
                return (AstAdfWriteBatchSizeBaseViewModel)astAdfWriteBatchSizeBaseNode.PropertyChangeNotificationTarget;

            // A language extension gets first claim on the node and overrides the built-in types
            // below. A result of any other view model type is ignored and the type checks go on.
            if (CreateLanguageExtensionViewModel(astAdfWriteBatchSizeBaseNode, logicalParent, treeParent) is AstAdfWriteBatchSizeBaseViewModel result) return result;
            // The checks run in order and the first match wins, so a subclass test has to come
            // before the test for its base type.
            if (astAdfWriteBatchSizeBaseNode is AstAdfAzureSearchIndexSinkNode astAdfAzureSearchIndexSinkNode) return AstAdfAzureSearchIndexSinkViewModel.CreateViewModel(astAdfAzureSearchIndexSinkNode, logicalParent, treeParent);
            if (astAdfWriteBatchSizeBaseNode is AstAdfDynamicsCrmSinkNode astAdfDynamicsCrmSinkNode) return AstAdfDynamicsCrmSinkViewModel.CreateViewModel(astAdfDynamicsCrmSinkNode, logicalParent, treeParent);
            if (astAdfWriteBatchSizeBaseNode is AstAdfSalesforceSinkNode astAdfSalesforceSinkNode) return AstAdfSalesforceSinkViewModel.CreateViewModel(astAdfSalesforceSinkNode, logicalParent, treeParent);
            if (astAdfWriteBatchSizeBaseNode is AstAdfSapCloudForCustomerSinkNode astAdfSapCloudForCustomerSinkNode) return AstAdfSapCloudForCustomerSinkViewModel.CreateViewModel(astAdfSapCloudForCustomerSinkNode, logicalParent, treeParent);
            // The timeout base is tested last and hands its own subtypes on to its own map.
            if (astAdfWriteBatchSizeBaseNode is AstAdfWriteBatchTimeoutSinkBaseNode astAdfWriteBatchTimeoutSinkBaseNode) return AstAdfWriteBatchTimeoutSinkBaseViewModel.CreateViewModel(astAdfWriteBatchTimeoutSinkBaseNode, logicalParent, treeParent);
            // Returns null for a node type not listed here, so callers must handle a missing view
            // model.
            return null;
        }

        /// <summary>
        /// View Model initialization; invoke any logic that is needed when the view model is created.
        /// Only use this if the default behaviors are insufficient - if you change the node name or
        /// methodology, this code is no longer used.
        /// </summary>
        private void InitializeViewModel(AstAdfWriteBatchSizeBaseNode astAdfWriteBatchSizeBaseNode, ViewModelBase logicalParent)
        {
            // Keeps a typed reference to the same node passed to the base class, so the sink
            // properties below need no cast.
            AstAdfWriteBatchSizeBaseNode = astAdfWriteBatchSizeBaseNode;
        }

        #region Properties

        /// <summary>
        /// The <see cref="AstAdfWriteBatchSizeBaseNode"/> associated with this <see cref="AstAdfWriteBatchSizeBaseViewModel"/>.
        /// </summary>
        [Browsable(false)]
        public AstAdfWriteBatchSizeBaseNode AstAdfWriteBatchSizeBaseNode { get; private set; }

        /// <summary>
        /// Returns the value of the property <see cref="AstAdfWriteBatchSizeBaseNode.WriteBatchSize"/> from the associated node.
        /// </summary>
        [Category("Optional")]
        [Description("Specifies the number of rows that should be stored in the write buffer before sending to the sink dataset.")]
        [Browsable(true)]
        [DisplayName("Write Batch Size")]
        public int WriteBatchSize
        {
            // Reads and writes go straight to the node with no range check or change tracking
            // here. Zero or negative values pass through as given.
            get => AstAdfWriteBatchSizeBaseNode.WriteBatchSize;
            set => AstAdfWriteBatchSizeBaseNode.WriteBatchSize = value;
        }

        #endregion
    }
}
