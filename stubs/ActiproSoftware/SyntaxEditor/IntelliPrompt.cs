// Stand-in for the completion lists of the editor controls library
// (ActiproSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt and .Implementation), written from the callers in 011
// (the T-SQL and BimlScript completion providers): a provider is asked for a session at the caret; a session collects
// its options, matchers and sorted items and is opened over a range of the view. The stand-in shows no popup; it
// records that the session is open.
using System;
using System.Collections.Generic;
using System.Linq;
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
    /// A session of a list or tooltip opened in a view.
    /// </summary>
    public interface ICompletionSession
    {
        IEditorView View { get; }

        bool IsOpen { get; }
    }

    /// <summary>
    /// How fully the selected item matches the typed text.
    /// </summary>
    public enum CompletionSelectionState
    {
        Partial,
        Full
    }

    /// <summary>
    /// The selected item of a completion session.
    /// </summary>
    public class CompletionSelection
    {
        public CompletionSelection(ICompletionItem item, CompletionSelectionState state)
        {
            Item = item;
            State = state;
        }

        public ICompletionItem Item { get; private set; }

        public CompletionSelectionState State { get; private set; }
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
    public partial class CompletionSession : ICompletionSession
    {
        public CompletionSession()
        {
            AllowedCharacters = new HashSet<char>();
            CanCommitWithoutPopup = true;
            ItemMatchers = new List<ICompletionItemMatcher> { new StartsWithCompletionItemMatcher() };
        }

        /// <summary>
        /// Gets or sets whether items the typed text matches no matcher of are hidden.
        /// </summary>
        public bool CanFilterUnmatchedItems { get; set; }

        /// <summary>
        /// Gets the matchers that test items against the typed text, in order; the first is a starts-with matcher.
        /// </summary>
        public IList<ICompletionItemMatcher> ItemMatchers { get; private set; }

        /// <summary>
        /// Sorts the items by text.
        /// </summary>
        public void SortItems()
        {
            SortItems(Comparer<ICompletionItem>.Create((x, y) => string.Compare(x.Text, y.Text, StringComparison.CurrentCultureIgnoreCase)));
        }

        public void SortItems(IComparer<ICompletionItem> comparer)
        {
            var sorted = Items.OrderBy(item => (ICompletionItem)item, comparer).ToList();
            Items.Clear();
            foreach (var item in sorted)
            {
                Items.Add(item);
            }
        }

        /// <summary>
        /// Opens the session at the caret, over the word before it.
        /// </summary>
        public void Open(IEditorView view)
        {
            int caret = view.SyntaxEditor.Caret.Offset;
            string text = view.SyntaxEditor.Document.CurrentSnapshot.Text;
            int start = caret;
            while (start > 0 && (char.IsLetterOrDigit(text[start - 1]) || text[start - 1] == '_'))
            {
                start--;
            }

            Open(view, new TextRange(start, caret));
        }

        private sealed class StartsWithCompletionItemMatcher : ICompletionItemMatcher
        {
            public string Key
            {
                get { return "StartsWith"; }
            }

            public bool IsMatch(ICompletionItem item, string typedText)
            {
                return item != null && item.Text != null && item.Text.StartsWith(typedText ?? string.Empty, StringComparison.CurrentCultureIgnoreCase);
            }
        }

        public CompletionMatchOptions MatchOptions { get; set; }

        public ICollection<char> AllowedCharacters { get; private set; }

        public bool CanCommitWithoutPopup { get; set; }

        public bool IsOpen { get; private set; }

        public IEditorView View { get; private set; }

        public TextRange SnapshotRange { get; private set; }

        /// <summary>
        /// Gets or sets the context the session was opened in (e.g. an XML context), set by the provider.
        /// </summary>
        public object Context { get; set; }

        /// <summary>
        /// Gets or sets the selected item and how fully it matches the typed text.
        /// </summary>
        public CompletionSelection Selection { get; set; }

        /// <summary>
        /// Opens the session in a view over the range its items replace.
        /// </summary>
        public void Open(IEditorView view, TextRange textRange)
        {
            View = view;
            SnapshotRange = textRange;
            IsOpen = true;
        }

        /// <summary>
        /// Commits the selected item: its text replaces the session's range, then the session closes.
        /// </summary>
        public void Commit()
        {
            if (IsOpen && View != null && Selection != null && Selection.Item != null)
            {
                View.SyntaxEditor.Document.ReplaceText(ActiproSoftware.Text.TextChangeTypes.Custom, SnapshotRange, Selection.Item.Text);
            }

            IsOpen = false;
            OnCommitted(EventArgs.Empty);
        }

        /// <summary>
        /// Closes the session without inserting anything.
        /// </summary>
        public void Cancel()
        {
            IsOpen = false;
        }

        public void Close()
        {
            Cancel();
        }

        protected virtual void OnCommitted(EventArgs e)
        {
        }

        /// <summary>
        /// Called with text typed in the view while the session is open. The base does nothing with it.
        /// </summary>
        protected virtual void OnViewTextInput(IEditorView view, System.Windows.Input.TextCompositionEventArgs e)
        {
        }
    }
}
