// Stand-in for the quick-info tooltips of the editor controls library
// (ActiproSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt.Implementation), written from the callers in 011 (the
// BimlScript quick-info provider and language): a provider finds the context at an offset of a view and opens a
// session with content there. The stand-in shows no popup; a session records that it is open and what it shows.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using ActiproSoftware.Text;
using ActiproSoftware.Text.Utility;

namespace ActiproSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt.Implementation
{
    using ActiproSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt;

    /// <summary>
    /// Gives the text of simple HTML markup (span, b, i, br) as content: tags removed, line breaks kept, entities
    /// decoded.
    /// </summary>
    public class HtmlContentProvider : IContentProvider
    {
        private readonly string _htmlSnippet;

        public HtmlContentProvider(string htmlSnippet)
        {
            _htmlSnippet = htmlSnippet;
        }

        public string HtmlSnippet
        {
            get { return _htmlSnippet; }
        }

        /// <summary>
        /// Escapes plain text for use in a snippet.
        /// </summary>
        public static string Escape(string text)
        {
            return System.Net.WebUtility.HtmlEncode(text);
        }

        public object GetContent()
        {
            if (_htmlSnippet == null)
            {
                return null;
            }

            string text = Regex.Replace(_htmlSnippet, @"<br\s*/?>", Environment.NewLine, RegexOptions.IgnoreCase);
            return System.Net.WebUtility.HtmlDecode(Regex.Replace(text, "<[^>]*>", string.Empty));
        }
    }

    /// <summary>
    /// A tooltip opened over a range of a view.
    /// </summary>
    public class QuickInfoSession : ICompletionSession
    {
        public object Context { get; set; }

        public object Content { get; set; }

        public IEditorView View { get; private set; }

        public bool IsOpen { get; private set; }

        public TextRange SnapshotRange { get; private set; }

        public void Open(IEditorView view, TextRange textRange)
        {
            View = view;
            SnapshotRange = textRange;
            IsOpen = true;
        }

        public void Open(IEditorView view, TextSnapshotRange snapshotRange)
        {
            Open(view, snapshotRange.TextRange);
        }

        public void Close()
        {
            IsOpen = false;
        }
    }

    /// <summary>
    /// Base of a quick-info provider: the context at an offset decides whether and what a session shows.
    /// </summary>
    public abstract class QuickInfoProviderBase
    {
        protected QuickInfoProviderBase(string key, params Ordering[] orderings)
        {
            Key = key;
            Orderings = orderings;
        }

        public string Key { get; private set; }

        public IEnumerable<Ordering> Orderings { get; private set; }

        /// <summary>
        /// The kinds of context this provider handles.
        /// </summary>
        protected virtual IEnumerable<Type> ContextTypes
        {
            get { return new Type[0]; }
        }

        public abstract object GetContext(IEditorView view, int offset);

        protected abstract bool RequestSession(IEditorView view, object context);

        /// <summary>
        /// Opens a session for the context at the offset, if there is one.
        /// </summary>
        public bool RequestSession(IEditorView view, int offset)
        {
            object context = GetContext(view, offset);
            return context != null && RequestSession(view, context);
        }
    }

    /// <summary>
    /// Shows the tooltip of a squiggle (e.g. a parse error's description). Registered on a language; the stand-in
    /// editor does not track the mouse, so it is not asked.
    /// </summary>
    public class SquiggleTagQuickInfoProvider
    {
    }

    /// <summary>
    /// Shows the text of a collapsed outlining region. Registered on a language; the stand-in editor collapses no
    /// regions.
    /// </summary>
    public class CollapsedRegionQuickInfoProvider
    {
    }
}
