/*
 * Lists the answers a file dialog can return, with to-all variants of Yes and No.
 */
namespace Ixvatro.Windows.Controls.Dialogs
{
    public enum FileDialogResult
    {
        Yes,
        YesToAll,
        No,
        NoToAll,
        Cancel
    }
}
