/*
 * Builds the child view models for a dataset node's Format and Compression and keeps them in step
 * with the node. Construction stores the node and builds both children at once. After that, change
 * notifications named "Format" or "Compression" rebuild the matching child, and the private
 * setters raise PropertyChanged only when the child object actually differs. The static factory
 * dispatches to concrete dataset view models, trying a language extension first.
 */
using System.ComponentModel;
using Ixvatro.Languages.Biml.DataFactory;
using Ixvatro.Windows.Controls.ViewModel;

namespace Ixvatro.BimlStudio.ViewModels.DataFactory
{
    public abstract class AstAdfFormatCompressionDatasetBaseViewModel : AstAdfDatasetBaseViewModel
    {
        #region Constructor

        public AstAdfFormatCompressionDatasetBaseViewModel(AstAdfFormatCompressionDatasetBaseNode astAdfFormatCompressionDatasetBaseNode, ViewModelBase logicalParent, ViewModelBase treeParent) :
            base(astAdfFormatCompressionDatasetBaseNode, logicalParent, treeParent)
        {
            InitializeViewModel(astAdfFormatCompressionDatasetBaseNode, logicalParent);
        }

        #endregion

        #region Factory

        public static AstAdfFormatCompressionDatasetBaseViewModel CreateViewModel(AstAdfFormatCompressionDatasetBaseNode astAdfFormatCompressionDatasetBaseNode, ViewModelBase logicalParent, ViewModelBase treeParent)
        {
            // A view model already attached to the node is returned as is instead of building
            // another.
            if (astAdfFormatCompressionDatasetBaseNode.PropertyChangeNotificationTarget != null)
                return (AstAdfFormatCompressionDatasetBaseViewModel)astAdfFormatCompressionDatasetBaseNode.PropertyChangeNotificationTarget;

            // The as cast yields null when no extension view model exists or it isn't of this
            // type, and the built-in types are then tried.
            var langExt = AstNodeViewModel.CreateLanguageExtensionViewModel(astAdfFormatCompressionDatasetBaseNode, logicalParent, treeParent) as AstAdfFormatCompressionDatasetBaseViewModel;
            if (langExt != null) return langExt;

            if (astAdfFormatCompressionDatasetBaseNode is AstAdfAmazonS3DatasetNode) return AstAdfAmazonS3DatasetViewModel.CreateViewModel((AstAdfAmazonS3DatasetNode)astAdfFormatCompressionDatasetBaseNode, logicalParent, treeParent);
            if (astAdfFormatCompressionDatasetBaseNode is AstAdfHttpDatasetNode) return AstAdfHttpDatasetViewModel.CreateViewModel((AstAdfHttpDatasetNode)astAdfFormatCompressionDatasetBaseNode, logicalParent, treeParent);
            // A file-path node goes on to a further dispatch by its own concrete type.
            if (astAdfFormatCompressionDatasetBaseNode is AstAdfFilePathDatasetBaseNode) return AstAdfFilePathDatasetBaseViewModel.CreateViewModel((AstAdfFilePathDatasetBaseNode)astAdfFormatCompressionDatasetBaseNode, logicalParent, treeParent);

            // Null for any other node type, since this abstract class cannot be instantiated;
            // callers must handle it.
            return null;
        }

        #endregion

        #region Functionality

        public override void NotifySingletonPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any other property name passes to the base handling unchanged, and children are
            // rebuilt before the base handler runs.
            if (e.PropertyName == "Format") OnFormatChanged();
            if (e.PropertyName == "Compression") OnCompressionChanged();

            base.NotifySingletonPropertyChanged(sender, e);
        }

        protected void OnFormatChanged()
        {
            // A cleared Format drops the child view model. Otherwise the factory returns the
            // node's attached view model if it has one, so a repeated "Format" notification for
            // the same node yields the same object and the setter raises nothing.
            if (AstAdfFormatCompressionDatasetBaseNode.Format == null)
            {
                Format = null;
                return;
            }

            Format = AstAdfFormatBaseViewModel.CreateViewModel(AstAdfFormatCompressionDatasetBaseNode.Format, this, this);
        }

        protected void OnCompressionChanged()
        {
            if (AstAdfFormatCompressionDatasetBaseNode.Compression == null)
            {
                Compression = null;
                return;
            }

            Compression = AstAdfFileCompressionViewModel.CreateViewModel(AstAdfFormatCompressionDatasetBaseNode.Compression, this, this);
        }

        private void InitializeViewModel(AstAdfFormatCompressionDatasetBaseNode astAdfFormatCompressionDatasetBaseNode, ViewModelBase logicalParent)
        {
            // Must be assigned before the two calls below, which read the node through this
            // property.
            AstAdfFormatCompressionDatasetBaseNode = astAdfFormatCompressionDatasetBaseNode;

            // Builds both children during construction, so they exist before any derived
            // constructor body runs.
            OnFormatChanged();
            OnCompressionChanged();
        }

        #endregion

        #region Properties

        [Browsable(false)]
        public AstAdfFormatCompressionDatasetBaseNode AstAdfFormatCompressionDatasetBaseNode { get; private set; }

        #region Format Property

        AstAdfFormatBaseViewModel _format;

        /// <summary>
        /// Browsable(false) hides it from the property grid despite the display attributes; within
        /// this class it is set only by OnFormatChanged.
        /// </summary>
        [Browsable(false)]
        [DisplayName("Format")]
        [Category("Optional")]
        [Description("Specifies the file format that should be used to process the dataset.")]
        public AstAdfFormatBaseViewModel Format
        {
            get => _format;

            private set
            {
                // Skipping an equal value avoids a PropertyChanged event when the factory hands
                // back the same view model.
                if (_format != value)
                {
                    _format = value;

                    OnPropertyChanged("Format");
                }
            }
        }
        #endregion

        #region Compression Property

        AstAdfFileCompressionViewModel _compression;

        [Browsable(false)]
        [DisplayName("Compression")]
        [Category("Optional")]
        [Description("Specifies the configuration of compression/decompression for the file associated with this dataset.")]
        public AstAdfFileCompressionViewModel Compression
        {
            get => _compression;

            private set
            {
                if (_compression != value)
                {
                    _compression = value;

                    OnPropertyChanged("Compression");
                }
            }
        }
        #endregion
        #endregion
    }
}
