namespace Ixvatro.Windows.Controls.ViewModel
{
    /// <summary>
    /// Marks the root group of a logical display folder tree; walking up the parent groups stops there.
    /// </summary>
    public interface IRootLogicalDisplayFolderGroupViewModel
    {
    }
}
