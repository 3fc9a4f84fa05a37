using System.Collections.Specialized;
using System.ComponentModel;
using Ixvatro.Languages.Biml.DataFactory;
using Ixvatro.Windows.Controls.ViewModel;

namespace Ixvatro.BimlStudio.ViewModels.DataFactory
{
    /// <summary>
    /// A ViewModel representing a Biml element - <see cref="AstAdfDataFactoryNode"/>. Its linked services, datasets,
    /// pipelines and triggers are shown in a group each, which follows the changes of its collection.
    /// </summary>
    public class AstAdfDataFactoryViewModel : AstNodeViewModel
    {
        public AstAdfDataFactoryViewModel(AstAdfDataFactoryNode astAdfDataFactoryNode, ViewModelBase logicalParent, ViewModelBase treeParent) : base(astAdfDataFactoryNode, logicalParent, treeParent)
        {
            InitializeViewModel(astAdfDataFactoryNode, logicalParent);
        }

        /// <summary>
        /// Allows safe creation of view models through a static constructor. Never call the constructors
        /// directly from other view models, always use the map.
        /// </summary>
        public static AstAdfDataFactoryViewModel CreateViewModel(AstAdfDataFactoryNode astAdfDataFactoryNode, ViewModelBase logicalParent, ViewModelBase treeParent)
        {
            if (astAdfDataFactoryNode.PropertyChangeNotificationTarget != null)
                return (AstAdfDataFactoryViewModel)astAdfDataFactoryNode.PropertyChangeNotificationTarget;

            return new AstAdfDataFactoryViewModel(astAdfDataFactoryNode, logicalParent, treeParent);
        }

        private void InitializeViewModel(AstAdfDataFactoryNode astAdfDataFactoryNode, ViewModelBase logicalParent)
        {
            AstAdfDataFactoryNode = astAdfDataFactoryNode;
            AstAdfDataFactoryNodeLinkedServicesViewModelGroup = new AstAdfDataFactoryNodeLinkedServicesViewModelGroup(astAdfDataFactoryNode, this, this);
            AstAdfDataFactoryNodeDatasetsViewModelGroup = new AstAdfDataFactoryNodeDatasetsViewModelGroup(astAdfDataFactoryNode, this, this);
            AstAdfDataFactoryNodePipelinesViewModelGroup = new AstAdfDataFactoryNodePipelinesViewModelGroup(astAdfDataFactoryNode, this, this);
            AstAdfDataFactoryNodeTriggersViewModelGroup = new AstAdfDataFactoryNodeTriggersViewModelGroup(astAdfDataFactoryNode, this, this);
        }

        /// <summary>
        /// A change of one of the node's collections is passed on to every group; each group takes only its own.
        /// </summary>
        public override void NotifyCollectionPropertyChanged(object sender, string propertyName, NotifyCollectionChangedEventArgs e)
        {
            AstAdfDataFactoryNodeLinkedServicesViewModelGroup.NotifyCollectionPropertyChanged(sender, propertyName, e);
            AstAdfDataFactoryNodeDatasetsViewModelGroup.NotifyCollectionPropertyChanged(sender, propertyName, e);
            AstAdfDataFactoryNodePipelinesViewModelGroup.NotifyCollectionPropertyChanged(sender, propertyName, e);
            AstAdfDataFactoryNodeTriggersViewModelGroup.NotifyCollectionPropertyChanged(sender, propertyName, e);
            base.NotifyCollectionPropertyChanged(sender, propertyName, e);
        }

        /// <summary>
        /// The <see cref="AstAdfDataFactoryNode"/> associated with this <see cref="AstAdfDataFactoryViewModel"/>.
        /// </summary>
        [Browsable(false)]
        public AstAdfDataFactoryNode AstAdfDataFactoryNode { get; private set; }

        [Browsable(false)]
        public AstAdfDataFactoryNodeLinkedServicesViewModelGroup AstAdfDataFactoryNodeLinkedServicesViewModelGroup { get; private set; }

        [Browsable(false)]
        public AstAdfDataFactoryNodeDatasetsViewModelGroup AstAdfDataFactoryNodeDatasetsViewModelGroup { get; private set; }

        [Browsable(false)]
        public AstAdfDataFactoryNodePipelinesViewModelGroup AstAdfDataFactoryNodePipelinesViewModelGroup { get; private set; }

        [Browsable(false)]
        public AstAdfDataFactoryNodeTriggersViewModelGroup AstAdfDataFactoryNodeTriggersViewModelGroup { get; private set; }
    }
}
