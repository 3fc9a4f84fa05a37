using System;
using System.Windows.Controls;
using System.Windows.Input;
using Ixvatro.Windows.Controls.Command;

namespace Ixvatro.Windows.Controls.Dialogs.WinFormsInterop
{
    /// <summary>
    /// The content of a dialog hosted in a Windows Forms window. The host listens to Finished and Closed, because the
    /// control has no WPF window to close.
    /// </summary>
    public class ModernDialogControl : ContentControl
    {
        public ModernDialogControl()
        {
            Close = new DelegateCommand(OnClose);
        }

        /// <summary>
        /// Raised when the dialog's work is finished (its OK/finish button was clicked).
        /// </summary>
        public event EventHandler Finished;

        /// <summary>
        /// Raised when the dialog asks to be closed.
        /// </summary>
        public event EventHandler Closed;

        /// <summary>
        /// Gets the command that closes the dialog.
        /// </summary>
        public ICommand Close { get; private set; }

        /// <summary>
        /// Gets or sets the delegator that forwards mouse input to the hosting Windows Forms dialog.
        /// </summary>
        public IInteropMouseDelegator MouseDelegator { get; set; }

        public void OnFinished()
        {
            Finished?.Invoke(this, EventArgs.Empty);
        }

        private void OnClose()
        {
            Closed?.Invoke(this, EventArgs.Empty);
        }
    }
}
