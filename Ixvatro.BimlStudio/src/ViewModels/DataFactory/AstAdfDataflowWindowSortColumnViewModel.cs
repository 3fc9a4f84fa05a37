/*
 * Exposes a window sort column node to the designer. The properties Name, Expression, Direction
 * and IsNullsFirst are plain getters and setters over the node, so the view model holds no copies
 * of their values. Construction follows the usual pattern: the base column view model is built
 * first, then the typed node reference is stored. CreateViewModel reuses a view model already
 * attached to the node, and only creates a new one when there is none.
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
    public class AstAdfDataflowWindowSortColumnViewModel : AstAdfDataflowComponentColumnBaseViewModel
    {
        public AstAdfDataflowWindowSortColumnViewModel(AstAdfDataflowWindowSortColumnNode astAdfDataflowWindowSortColumnNode, ViewModelBase logicalParent, ViewModelBase treeParent) : base(astAdfDataflowWindowSortColumnNode, logicalParent, treeParent)
        {
            InitializeViewModel(astAdfDataflowWindowSortColumnNode, logicalParent);
        }
        /// <summary>
        /// When the node's PropertyChangeNotificationTarget is set, it is cast and returned; a
        /// target of another type makes the cast throw InvalidCastException. Otherwise a new view
        /// model wraps the node.
        /// </summary>
        public static AstAdfDataflowWindowSortColumnViewModel CreateViewModel(AstAdfDataflowWindowSortColumnNode astAdfDataflowWindowSortColumnNode, ViewModelBase logicalParent, ViewModelBase treeParent)
        {
            return astAdfDataflowWindowSortColumnNode.PropertyChangeNotificationTarget != null ?
                (AstAdfDataflowWindowSortColumnViewModel)astAdfDataflowWindowSortColumnNode.PropertyChangeNotificationTarget :
                new AstAdfDataflowWindowSortColumnViewModel(astAdfDataflowWindowSortColumnNode, logicalParent, treeParent);
        }
        private void InitializeViewModel(AstAdfDataflowWindowSortColumnNode astAdfDataflowWindowSortColumnNode, ViewModelBase logicalParent)
        {
            AstAdfDataflowWindowSortColumnNode = astAdfDataflowWindowSortColumnNode;
        }
        /// <summary>
        /// This is set once during construction, after the base constructor has run.
        /// Browsable(false) keeps it out of the property grid.
        /// </summary>
        [Browsable(false)]
        public AstAdfDataflowWindowSortColumnNode AstAdfDataflowWindowSortColumnNode { get; private set; }
        
        /// <summary>
        /// Each getter and setter from here on reads or writes the node directly, with no
        /// validation in this class.
        /// </summary>
        [DisplayName("Name")]
        [Category("Optional")]
        [Description("The name of the column to sort by.")]
        [Browsable(true)]
        public string Name
        {
            get { return AstAdfDataflowWindowSortColumnNode.Name; }
            set
            {
                AstAdfDataflowWindowSortColumnNode.Name = value;
            }
        }
        [DisplayName("Expression")]
        [Category("Optional")]
        [Description("Specifies the expression that will be used to populate the column value.")]
        [Browsable(true)]
        public string Expression
        {
            get { return AstAdfDataflowWindowSortColumnNode.Expression; }
            set
            {
                AstAdfDataflowWindowSortColumnNode.Expression = value;
            }
        }
        /// <summary>
        /// The value is one of the AdfDataflowWindowSortDirection enum values, stored on the node
        /// unchanged.
        /// </summary>
        [DisplayName("Direction")]
        [Category("Required")]
        [Description("Specifies the direction of the sort.")]
        [Browsable(true)]
        public AdfDataflowWindowSortDirection Direction
        {
            get { return AstAdfDataflowWindowSortColumnNode.Direction; }
            set
            {
                AstAdfDataflowWindowSortColumnNode.Direction = value;
            }
        }
        /// <summary>
        /// Category Required only groups the property in the grid; it does not enforce anything in
        /// this class.
        /// </summary>
        [DisplayName("Is Nulls First")]
        [Category("Required")]
        [Description("Determines whether nulls should come at the beginning or end of a sort.")]
        [Browsable(true)]
        public bool IsNullsFirst
        {
            get { return AstAdfDataflowWindowSortColumnNode.IsNullsFirst; }
            set
            {
                AstAdfDataflowWindowSortColumnNode.IsNullsFirst = value;
            }
        }
    }
}
