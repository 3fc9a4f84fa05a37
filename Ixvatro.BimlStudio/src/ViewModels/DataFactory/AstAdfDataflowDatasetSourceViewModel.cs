/*
 * Exposes a dataflow dataset source node to the designer as a set of properties that read and
 * write straight through to the node. The view model keeps no state beyond a typed reference to
 * the node, so every edit made in the property grid lands on the node at once. Query is marked
 * Browsable(false), so the property grid does not show it, but code can still get and set it.
 */
using Ixvatro.Windows.Controls.ViewModel;
using Ixvatro.Languages.Biml.DataFactory;
using Ixvatro.Languages.Biml.VisualStudioExtensionInterop;
using System.ComponentModel;
using Ixvatro.Windows.Controls.Common;
using Ixvatro.Windows.KeyBinding;
using Ixvatro.Languages.Biml;
using Ixvatro.Windows.Controls;
using Ixvatro.Windows.Controls.PropertyGrid;
using Ixvatro.Windows.Controls.Editors;
using Ixvatro.Windows.Controls.AutoFilter;

namespace Ixvatro.BimlStudio.ViewModels.DataFactory
{
    public class AstAdfDataflowDatasetSourceViewModel : AstAdfDataflowDatasetBaseViewModel
    {
        public AstAdfDataflowDatasetSourceViewModel(AstAdfDataflowDatasetSourceNode astAdfDataflowDatasetSourceNode, ViewModelBase logicalParent, ViewModelBase treeParent) : base(astAdfDataflowDatasetSourceNode, logicalParent, treeParent)
        {
            InitializeViewModel(astAdfDataflowDatasetSourceNode, logicalParent);
        }
        /// <summary>
        /// Reuses the node's existing PropertyChangeNotificationTarget when there is one; the cast
        /// throws InvalidCastException if that target is another type. Otherwise it constructs a
        /// new view model.
        /// </summary>
        public static AstAdfDataflowDatasetSourceViewModel CreateViewModel(AstAdfDataflowDatasetSourceNode astAdfDataflowDatasetSourceNode, ViewModelBase logicalParent, ViewModelBase treeParent)
        {
            return astAdfDataflowDatasetSourceNode.PropertyChangeNotificationTarget != null ?
                (AstAdfDataflowDatasetSourceViewModel)astAdfDataflowDatasetSourceNode.PropertyChangeNotificationTarget :
                new AstAdfDataflowDatasetSourceViewModel(astAdfDataflowDatasetSourceNode, logicalParent, treeParent);
        }
        private void InitializeViewModel(AstAdfDataflowDatasetSourceNode astAdfDataflowDatasetSourceNode, ViewModelBase logicalParent)
        {
            // The base constructor has already run by now, so this typed reference is set last.
            AstAdfDataflowDatasetSourceNode = astAdfDataflowDatasetSourceNode;
        }
        [Browsable(false)]
        public AstAdfDataflowDatasetSourceNode AstAdfDataflowDatasetSourceNode { get; private set; }
        
        /// <summary>
        /// Browsable(false) hides this setting from the property grid, although it is still
        /// readable and writable here.
        /// </summary>
        [DisplayName("Query")]
        [Category("Optional")]
        [Description("This the query to generate the source columns.")]
        [Browsable(false)]
        public string Query
        {
            get { return AstAdfDataflowDatasetSourceNode.Query; }
            set
            {
                AstAdfDataflowDatasetSourceNode.Query = value;
            }
        }
        [DisplayName("Infer Drifted Column Types")]
        [Category("Optional")]
        [Description("Allow the auto-detection of the data type of drifted columns")]
        [Browsable(true)]
        public bool InferDriftedColumnTypes
        {
            get { return AstAdfDataflowDatasetSourceNode.InferDriftedColumnTypes; }
            set
            {
                AstAdfDataflowDatasetSourceNode.InferDriftedColumnTypes = value;
            }
        }
        /// <summary>
        /// No range check is made here; any int, including zero or a negative value, is passed to
        /// the node as given.
        /// </summary>
        [DisplayName("Rows Limit")]
        [Category("Optional")]
        [Description("Limit of number of rows to be imported.")]
        [Browsable(true)]
        public int RowsLimit
        {
            get { return AstAdfDataflowDatasetSourceNode.RowsLimit; }
            set
            {
                AstAdfDataflowDatasetSourceNode.RowsLimit = value;
            }
        }
        [DisplayName("Isolation Level")]
        [Category("Optional")]
        [Description("Specifies the SQL read isolation level.")]
        [Browsable(true)]
        public AdfDataflowSourceIsolationLevel IsolationLevel
        {
            get { return AstAdfDataflowDatasetSourceNode.IsolationLevel; }
            set
            {
                AstAdfDataflowDatasetSourceNode.IsolationLevel = value;
            }
        }
    }
}
