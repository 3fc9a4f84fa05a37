/*
 * Highlights every case-insensitive occurrence of the view's trimmed selected text throughout the
 * document. The constructor subscribes to the view's SelectionChanged. On each change it
 * recomputes the text and, when that text differs, raises TagsChanged for the whole current
 * snapshot. GetTags then scans the requested ranges for matches. The static constructor registers
 * the background style for the highlight classification, and OnClosed detaches from the view.
 */
using ActiproSoftware.Text;
using ActiproSoftware.Text.Tagging;
using ActiproSoftware.Text.Tagging.Implementation;
using ActiproSoftware.Text.Utility;
using ActiproSoftware.Windows.Controls.SyntaxEditor;
using ActiproSoftware.Windows.Controls.SyntaxEditor.Highlighting;
using ActiproSoftware.Windows.Controls.SyntaxEditor.Highlighting.Implementation;
using System.Collections.Generic;
using System.Windows.Media;

namespace Ixvatro.Windows.Controls.AstFramework.SyntaxEditor
{
    public class SelectionHighlightTagger : TaggerBase<IClassificationTag>
    {
        private IEditorView _view;
        /// <summary>
        /// Starting empty means no tags are produced until a selection containing non-whitespace
        /// text exists.
        /// </summary>
        private string _currentSelection = string.Empty;

        public SelectionHighlightTagger(IEditorView view)
            : base("Custom",
            new Ordering[] { new Ordering("Token", OrderPlacement.After) },
            view.SyntaxEditor.Document)
        {
            this._view = view;
            this._view.SelectionChanged += OnViewSelectionChanged;

            UpdateCurrentSelection();
        }

        private void OnViewSelectionChanged(object sender, EditorViewSelectionEventArgs e)
        {
            // _view is null once OnClosed has run.
            if (_view == null)
                return;

            UpdateCurrentSelection();
        }

        private void UpdateCurrentSelection()
        {
            if (_view == null || _view.Selection == null)
                return;

            string oldValue = _currentSelection;
            // Trimming turns a selection of "  foo " into "foo"; a selection of only whitespace
            // becomes empty and clears all highlights.
            _currentSelection = _view.SelectedText.Trim();

            // The changed range covers the whole snapshot because matches may lie anywhere. When
            // the trimmed text is unchanged, nothing is raised.
            if (oldValue != _currentSelection)
                OnTagsChanged(new TagsChangedEventArgs(new TextSnapshotRange(_view.SyntaxEditor.Document.CurrentSnapshot, _view.SyntaxEditor.Document.CurrentSnapshot.TextRange)));
        }

        private static readonly IClassificationType _selectionHighlightClassificationType;

        static SelectionHighlightTagger()
        {
            // A static constructor runs once for the type, so the classification and its
            // background brush are registered a single time for every tagger instance.
            _selectionHighlightClassificationType = new ActiproSoftware.Text.Implementation.ClassificationType("SelectionHighlight", "Selection Highlight");

            IHighlightingStyle highlightStyle = new HighlightingStyle(null, new SolidColorBrush(Color.FromRgb(224, 228, 214)));
            AmbientHighlightingStyleRegistry.Instance.Register(_selectionHighlightClassificationType, highlightStyle);
        }

        public override IEnumerable<TagSnapshotRange<IClassificationTag>> GetTags(NormalizedTextSnapshotRangeCollection snapshotRanges, object parameter)
        {
            // Empty text yields no tags.
            if (string.IsNullOrEmpty(_currentSelection))
                yield break;

            foreach (TextSnapshotRange snapshotRange in snapshotRanges)
            {
                // Ignore zero-length ranges
                if (snapshotRange.IsZeroLength)
                    continue;

                // Find all instances of _currentSelection in the snapshot snapshotRange
                int offset = 0;
                while (offset > -1)
                {
                    // Searching resumes one character after the previous match start, so
                    // overlapping matches are found: "aa" in "aaa" gives starts 0 and 1. For a
                    // range starting at 100 with text "xaax", IndexOf returns 1 and offset becomes
                    // 2. The tag then starts at 100+2-1=101 with length 2. The next search from
                    // index 2 returns -1.
                    offset = snapshotRange.Text.IndexOf(_currentSelection, offset, System.StringComparison.OrdinalIgnoreCase);
                    if (offset > -1)
                    {
                        offset++;
                        // Return the found highlighting snapshotRange
                        yield return new TagSnapshotRange<IClassificationTag>(
                            new TextSnapshotRange(snapshotRange.Snapshot, TextRange.FromSpan(snapshotRange.StartOffset + offset - 1, _currentSelection.Length)),
                            new ClassificationTag(_selectionHighlightClassificationType));
                    }
                }
            }
        }

        protected override void OnClosed()
        {
            if (_view != null)
            {
                // Removing the handler stops the view from keeping this tagger alive through its
                // event list.
                _view.SelectionChanged -= OnViewSelectionChanged;
                _view = null;
            }

            base.OnClosed();
        }
    }
}
