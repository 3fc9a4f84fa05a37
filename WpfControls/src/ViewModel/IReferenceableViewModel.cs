/*
 * Named, editable view model with a scoped name, a filter state and edit flags; Browsable(false)
 * keeps IsFiltered and IsInEditMode out of property grids.
 */
using System.ComponentModel;
using Ixvatro.Utility.Naming;

namespace Ixvatro.Windows.Controls.ViewModel
{
    public interface IReferenceableViewModel : IEditableObject, INamedObject
    {
        string ScopedName { get; }
        [Browsable(false)]
        bool IsFiltered { get; set; }
        bool IsEditEligible { get; }
        [Browsable(false)]
        bool IsInEditMode { get; }
    }
}
