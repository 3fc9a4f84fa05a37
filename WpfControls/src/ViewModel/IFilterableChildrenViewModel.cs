/*
 * Asks whether every child is filtered out by the given filter text.
 */
namespace Ixvatro.Windows.Controls.ViewModel
{
    public interface IFilterableChildrenViewModel
    {
        bool AreAllChildrenFiltered(string filterText);
    }
}
