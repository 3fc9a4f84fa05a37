/*
 * View model for the Salesforce-style query sources, which shows the node's read behavior setting
 * in the property grid. Instances come from a factory that picks a view model in a set order.
 * First comes a view model already attached to the node, then one supplied by a language
 * extension, then the view model for the concrete node type. It returns null when none of these
 * matches.
 */
using System.ComponentModel;
using Ixvatro.Languages.Biml.DataFactory;
using Ixvatro.Windows.Controls.ViewModel;
namespace Ixvatro.BimlStudio.ViewModels.DataFactory
{
    public abstract class AstAdfSalesforceSourceBaseViewModel:AstAdfQueryableSourceBaseViewModel
    {

        protected AstAdfSalesforceSourceBaseViewModel(AstAdfSalesforceSourceBaseNode astAdfSalesforceSourceBaseNode, ViewModelBase logicalParent, ViewModelBase treeParent)
            :base(astAdfSalesforceSourceBaseNode,logicalParent, treeParent)
        {
            InitializeViewModel(astAdfSalesforceSourceBaseNode, logicalParent);
        }



        /// <summary>
        /// The order of these checks matters: an existing or extension-supplied view model wins
        /// over the built-in subtype view models.
        /// </summary>
        public static AstAdfSalesforceSourceBaseViewModel CreateViewModel(AstAdfSalesforceSourceBaseNode astAdfSalesforceSourceBaseNode, ViewModelBase logicalParent, ViewModelBase treeParent)
         {
             // A PropertyChangeNotificationTarget of another type makes this cast throw rather
             // than fall through to the later checks.
             if (null != astAdfSalesforceSourceBaseNode.PropertyChangeNotificationTarget)
                 return (AstAdfSalesforceSourceBaseViewModel)astAdfSalesforceSourceBaseNode.PropertyChangeNotificationTarget;

             // Using "as" means an extension result of an unrelated type becomes null and the
             // lookup moves on to the built-in types.
             var result = CreateLanguageExtensionViewModel(astAdfSalesforceSourceBaseNode, logicalParent, treeParent) as AstAdfSalesforceSourceBaseViewModel;
             if (null != result)
                 return result;

            // Each subtype is tested in turn, and the matching subtype factory does the
            // construction and its own reuse check.
            var theAstAdfSalesforceSourceNode = astAdfSalesforceSourceBaseNode as AstAdfSalesforceSourceNode;
            if (null != theAstAdfSalesforceSourceNode)
                return AstAdfSalesforceSourceViewModel.CreateViewModel(theAstAdfSalesforceSourceNode, logicalParent, treeParent);

            var theAstAdfSalesforceServiceCloudSourceNode = astAdfSalesforceSourceBaseNode as AstAdfSalesforceServiceCloudSourceNode;
            if (null != theAstAdfSalesforceServiceCloudSourceNode)
                return AstAdfSalesforceServiceCloudSourceViewModel.CreateViewModel(theAstAdfSalesforceServiceCloudSourceNode, logicalParent, treeParent);

            // A node that is neither known subtype and has no extension view model yields null, so
            // callers must handle a missing view model.
            return null;
        }

        private void InitializeViewModel(AstAdfSalesforceSourceBaseNode astAdfSalesforceSourceBaseNode, ViewModelBase logicalParent)
        {
            AstAdfSalesforceSourceBaseNode = astAdfSalesforceSourceBaseNode;
        }

        [Browsable(false)]
        public AstAdfSalesforceSourceBaseNode AstAdfSalesforceSourceBaseNode { get; private set; }
        
        
        /// <summary>
        /// Value used to indicate the read behavior of the source.
        /// </summary>
        [Category("Optional")]
        [Description("Specifies the behavior for querying. 'QueryAll' includes deleted records while 'Query' does not.")]
        [Browsable(true)]
        [DisplayName("Read Behavior")]
        public AdfReadBehavior ReadBehavior
        {
            // The value is passed straight through to the node. Per the description, QueryAll also
            // returns deleted records and Query does not.
            get { return AstAdfSalesforceSourceBaseNode.ReadBehavior; }
            set { AstAdfSalesforceSourceBaseNode.ReadBehavior = value; }
        }
    }
}
