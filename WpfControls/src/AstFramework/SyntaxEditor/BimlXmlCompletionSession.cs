using ActiproSoftware.Text.Languages.Xml;
using ActiproSoftware.Windows.Controls.SyntaxEditor;
using ActiproSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt;
using ActiproSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt.Implementation;
using System;
using System.Windows.Input;

namespace Ixvatro.Windows.Controls.AstFramework.SyntaxEditor
{
    #region BimlXmlCompletionSession

    /// <summary>
    /// Represents a session of IntelliPrompt completion that is active for XML code.
    /// </summary>
    public class BimlXmlCompletionSession : CompletionSession
    {
        /// <summary>
        /// Called after the <see cref="ICompletionSession"/> is committed.
        /// </summary>
        /// <param name="e">The <see cref="EventArgs"/> that contains the event data.</param>
        protected override void OnCommitted(EventArgs e)
        {
            // Call the base method
            base.OnCommitted(e);

            // Without a view there is no IntelliPrompt to request a follow-up session from.
            if (View == null)
                return;

            // Committing an attribute name at once requests a new completion session, so the user
            // does not have to ask for one.
            if (Context is IXmlContext && ((IXmlContext)Context).Type == XmlContextType.ElementAttributeName)
                View.IntelliPrompt.RequestCompletionSession();
        }

        /// <summary>
        /// Called after text is input into a view.
        /// </summary>
        /// <param name="view">The <see cref="IEditorView"/> that the text was input into.</param>
        /// <param name="e">A <see cref="TextCompositionEventArgs"/> that contains the event data.</param>
        protected override void OnViewTextInput(IEditorView view, System.Windows.Input.TextCompositionEventArgs e)
        {
            if (e != null && e.Text == "=")
            {
                if (Context is IXmlContext && ((IXmlContext)Context).Type == XmlContextType.ElementAttributeName)
                {
                    if (Selection != null && Selection.State == CompletionSelectionState.Full)
                    {
                        // Marking the "=" handled stops the editor from inserting it. Only the
                        // committed item's text goes in.
                        e.Handled = true;
                        Commit();
                    }
                    else
                        Cancel();
                    // With no fully matched selection the session is cancelled, and the unhandled
                    // "=" is still typed into the editor.
                    return;
                }
            }

            base.OnViewTextInput(view, e);
        }
    }
    #endregion // BimlXmlCompletionSession
}
