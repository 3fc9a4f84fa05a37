/*
 * Code-behind for an OData source editor panel that lets outside code expand the parameters or
 * columns section and move keyboard focus into that section's grid.
 */
using Ixvatro.BimlStudio.Editors.Package.DetailsControls.Transformations.Transformation;

namespace Ixvatro.BimlStudio.Editors.Package.DetailsControls.Transformations.OdataSource
{
    /// <summary>
    /// Interaction logic for OdataSourceEditor.xaml
    /// </summary>
    public partial class OdataSourceEditor : TransformationEditorBase, IFocusDataflowColumn, IFocusDataflowParameter
    {
        public OdataSourceEditor()
        {
            InitializeComponent();
        }

        public void FocusDataflowParameters()
        {
            // Expanding first is needed because a collapsed expander's content is not visible, and
            // WPF will not give focus to a non-visible grid.
            dataflowParameters.Expander.IsExpanded = true;
            dataflowParameters.expressionsDataGrid.Focus();
        }

        public void FocusDataflowColumns()
        {
            dataflowColumns.Expander.IsExpanded = true;
            dataflowColumns.mappingsDataGrid.Focus();
        }
    }
}
