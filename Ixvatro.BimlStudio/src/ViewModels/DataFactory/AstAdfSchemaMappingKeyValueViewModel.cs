/*
 * View model that wraps a schema mapping node and exposes its source and sink values as string
 * properties that read and write the node directly. A static factory returns the node's existing
 * PropertyChangeNotificationTarget when one is set. Otherwise it builds a new view model, whose
 * constructor stores the typed node after the base class has been set up.
 */
using System.ComponentModel;
using Ixvatro.Languages.Biml.DataFactory;
using Ixvatro.Windows.Controls.ViewModel;

namespace Ixvatro.BimlStudio.ViewModels.DataFactory
{
    public class AstAdfSchemaMappingKeyValueViewModel : AstAdfTabularTranslatorBaseViewModel
    {
        public AstAdfSchemaMappingKeyValueViewModel(AstAdfSchemaMappingKeyValueNode astAdfSchemaMappingKeyValueNode, ViewModelBase logicalParent, ViewModelBase treeParent)
	        : base(astAdfSchemaMappingKeyValueNode,logicalParent, treeParent)
        {
            InitializeViewModel(astAdfSchemaMappingKeyValueNode, logicalParent);
        }

        public static AstAdfSchemaMappingKeyValueViewModel CreateViewModel(AstAdfSchemaMappingKeyValueNode astAdfSchemaMappingKeyValueNode, ViewModelBase logicalParent, ViewModelBase treeParent)
        {
            // Returning the existing target means repeated calls for one node give the same
            // wrapper. A target of a different type throws InvalidCastException.
            if (null != astAdfSchemaMappingKeyValueNode.PropertyChangeNotificationTarget)
                return (AstAdfSchemaMappingKeyValueViewModel)astAdfSchemaMappingKeyValueNode.PropertyChangeNotificationTarget;
            return new AstAdfSchemaMappingKeyValueViewModel(astAdfSchemaMappingKeyValueNode, logicalParent, treeParent);
        }

        private void InitializeViewModel(AstAdfSchemaMappingKeyValueNode astAdfSchemaMappingKeyValueNode, ViewModelBase logicalParent)
        {
            // The logicalParent parameter is not used here. Only the node reference is kept, and
            // it backs both properties.
            AstAdfSchemaMappingKeyValueNode = astAdfSchemaMappingKeyValueNode;            
        }

        [Browsable(false)]
        public AstAdfSchemaMappingKeyValueNode AstAdfSchemaMappingKeyValueNode { get; private set; }
        

        /// <summary>
        /// Value used to indicate the source schema key value to map from.
        /// </summary>
        [Category("Required")]
        [Description("Name of the source schema value to map the sink column to.")]
        [Browsable(false)]
        [DisplayName("Source Value")]
        public string SourceValue
        {
            // There is no local copy, so the value shown is always the node's current value, and
            // setting it changes the node immediately.
            get { return AstAdfSchemaMappingKeyValueNode.SourceValue; }
            set { AstAdfSchemaMappingKeyValueNode.SourceValue = value; }
        }

        /// <summary>
        /// Value used to indicate the target schema key value to map to.
        /// </summary>
        [Category("Required")]
        [Description("Name of the sink schema value to map the source schema value to.")]
        [Browsable(false)]
        [DisplayName("Sink Value")]
        public string SinkValue
        {
            get { return AstAdfSchemaMappingKeyValueNode.SinkValue; }
            set { AstAdfSchemaMappingKeyValueNode.SinkValue = value; }
        }

    }
}
