// Stand-in for the completion lists of the editor controls library
// (ActiproSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt and .Implementation), written from the callers in 011
// (the T-SQL completion provider): a provider is asked for a session at the caret; a session collects its options and
// is opened over a range of the view. The stand-in shows no popup; it records that the session is open.
using System;
using System.Collections.Generic;
using ActiproSoftware.Text;
using ActiproSoftware.Text.Utility;

namespace ActiproSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt
{
    /// <summary>
    /// Provides completion sessions for a language.
    /// </summary>
    public interface ICompletionProvider
    {
        string Key { get; }

        IEnumerable<Ordering> Orderings { get; }

        bool RequestSession(IEditorView view, bool canCommitWithoutPopup);
    }

    /// <summary>
    /// How typed text is matched against completion items.
    /// </summary>
    [Flags]
    public enum CompletionMatchOptions
    {
        None = 0,
        IsCaseInsensitive = 1,
        MatchStart = 2,
        UseAcronyms = 4,
        UseShorthand = 8,
        TargetsDisplayText = 16
    }
}

namespace ActiproSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt.Implementation
{
    using ActiproSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt;

    /// <summary>
    /// A completion list session.
    /// </summary>
    public partial class CompletionSession
    {
        public CompletionSession()
        {
            AllowedCharacters = new HashSet<char>();
            CanCommitWithoutPopup = true;
        }

        public CompletionMatchOptions MatchOptions { get; set; }

        public ICollection<char> AllowedCharacters { get; private set; }

        public bool CanCommitWithoutPopup { get; set; }

        public bool IsOpen { get; private set; }

        public IEditorView View { get; private set; }

        public TextRange SnapshotRange { get; private set; }

        /// <summary>
        /// Opens the session in a view over the range its items replace.
        /// </summary>
        public void Open(IEditorView view, TextRange textRange)
        {
            View = view;
            SnapshotRange = textRange;
            IsOpen = true;
        }

        public void Close()
        {
            IsOpen = false;
        }
    }
}
