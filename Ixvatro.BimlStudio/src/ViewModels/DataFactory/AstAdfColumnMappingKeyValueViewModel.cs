using System.ComponentModel;
using Ixvatro.Languages.Biml.DataFactory;
using Ixvatro.Windows.Controls.ViewModel;

namespace Ixvatro.BimlStudio.ViewModels.DataFactory
{
    public class AstAdfColumnMappingKeyValueViewModel : AstAdfTabularTranslatorBaseViewModel
    {
        /// <summary>
        /// The constructor takes the node and the two parents, hands them to the base view model,
        /// and then keeps its own typed reference to the node.
        /// </summary>
        public AstAdfColumnMappingKeyValueViewModel(AstAdfColumnMappingKeyValueNode astAdfColumnMappingKeyValueNode, ViewModelBase logicalParent, ViewModelBase treeParent) 
	        : base(astAdfColumnMappingKeyValueNode,logicalParent, treeParent)
        {
            InitializeViewModel(astAdfColumnMappingKeyValueNode, logicalParent);
        }

        /// <summary>
        /// Use this factory rather than the constructor so that a node which already has a view
        /// model gets that same wrapper back.
        /// </summary>
        public static AstAdfColumnMappingKeyValueViewModel CreateViewModel(AstAdfColumnMappingKeyValueNode astAdfColumnMappingKeyValueNode, ViewModelBase logicalParent, ViewModelBase treeParent)
        {
            // If the node already has a PropertyChangeNotificationTarget, that object is returned
            // as is. A target of another type throws InvalidCastException here instead of being
            // replaced.
            if (null != astAdfColumnMappingKeyValueNode.PropertyChangeNotificationTarget)
                return (AstAdfColumnMappingKeyValueViewModel) astAdfColumnMappingKeyValueNode.PropertyChangeNotificationTarget;
            return new AstAdfColumnMappingKeyValueViewModel(astAdfColumnMappingKeyValueNode, logicalParent, treeParent);
        }

        private void InitializeViewModel(AstAdfColumnMappingKeyValueNode astAdfColumnMappingKeyValueNode, ViewModelBase logicalParent)
        {
            // The typed node reference is set only after the base constructor has run, and it
            // backs both column properties below.
            AstAdfColumnMappingKeyValueNode = astAdfColumnMappingKeyValueNode;            
        }

        [Browsable(false)]
        public AstAdfColumnMappingKeyValueNode AstAdfColumnMappingKeyValueNode { get; private set; }


        /// <summary>
        /// Value used to indicate the source column mapping key.
        /// </summary>
        [Category("Required")]
        [Description("Name of the Source column to map the sink column to.")]
        [Browsable(false)]
        [DisplayName("Source Column")]
        public string SourceColumn
        {
            // There is no local copy. Reads and writes go straight to the node, so edits made here
            // and edits made elsewhere on the node always agree.
            get { return AstAdfColumnMappingKeyValueNode.SourceColumn; }
            set { AstAdfColumnMappingKeyValueNode.SourceColumn = value; }
        }

        /// <summary>
        /// Value used to indicate the sink column mapping key.
        /// </summary>
        [Category("Required")]
        [Description("Name of the sink column to map the source column to.")]
        [Browsable(false)]
        [DisplayName("Sink Column")]
        public string SinkColumn
        {
            get { return AstAdfColumnMappingKeyValueNode.SinkColumn; }
            set { AstAdfColumnMappingKeyValueNode.SinkColumn = value; }
        }
    }
}
