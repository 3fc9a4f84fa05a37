using System.ComponentModel;
using Ixvatro.Languages.Biml.DataFactory;
using Ixvatro.Windows.Controls.ViewModel;

namespace Ixvatro.BimlStudio.ViewModels.DataFactory
{
    /// <summary>
    /// A ViewModel representing a Biml element - <see cref="AstAdfFtpDatasetNode"/>.
    /// </summary>
    public class AstAdfFtpDatasetViewModel : AstAdfFilePathDatasetBaseViewModel
    {
        public AstAdfFtpDatasetViewModel(AstAdfFtpDatasetNode astAdfFtpDatasetNode, ViewModelBase logicalParent, ViewModelBase treeParent) : base(astAdfFtpDatasetNode, logicalParent, treeParent)
        {
            InitializeViewModel(astAdfFtpDatasetNode, logicalParent);
        }

        /// <summary>
        /// Allows safe creation of view models through a static constructor. Never call the constructors
        /// directly from other view models, always use the map.
        /// </summary>
        public static AstAdfFtpDatasetViewModel CreateViewModel(AstAdfFtpDatasetNode astAdfFtpDatasetNode, ViewModelBase logicalParent, ViewModelBase treeParent)
        {
            if (astAdfFtpDatasetNode.PropertyChangeNotificationTarget != null)
                return (AstAdfFtpDatasetViewModel)astAdfFtpDatasetNode.PropertyChangeNotificationTarget;

            return new AstAdfFtpDatasetViewModel(astAdfFtpDatasetNode, logicalParent, treeParent);
        }

        private void InitializeViewModel(AstAdfFtpDatasetNode astAdfFtpDatasetNode, ViewModelBase logicalParent)
        {
            AstAdfFtpDatasetNode = astAdfFtpDatasetNode;
        }

        /// <summary>
        /// The <see cref="AstAdfFtpDatasetNode"/> associated with this <see cref="AstAdfFtpDatasetViewModel"/>.
        /// </summary>
        [Browsable(false)]
        public AstAdfFtpDatasetNode AstAdfFtpDatasetNode { get; private set; }
    }
}
