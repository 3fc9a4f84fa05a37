/*
 * Defines single dialog buttons, and the button sets a confirmation dialog can offer.
 */
namespace Ixvatro.Windows.Controls.Dialogs
{
    public enum ConfirmationDialogButton
    {
        Ok,
        Yes,
        No,
        Cancel
    }

    public enum ConfirmationDialogType
    {
        Ok,
        YesNo,        
        YesNoCancel,
        OkCancel
    }
}
