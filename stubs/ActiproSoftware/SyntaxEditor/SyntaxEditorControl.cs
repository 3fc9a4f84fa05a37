// Stand-in for the SyntaxEditor control of the editor controls library (ActiproSoftware.Windows.Controls.SyntaxEditor),
// written from its callers in 011: a code editor that edits a document, with a caret, an active view and its selection,
// and DocumentTextChanging/DocumentTextChanged events telling what is typed, also told to the language's text change
// sinks (completion, parameter info, indent). The stand-in edits the document's text in a text box.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Windows.Input;
using ActiproSoftware.Text;
using ActiproSoftware.Text.Implementation;
using ActiproSoftware.Text.Tagging;
using ActiproSoftware.Text.Tagging.Implementation;

namespace ActiproSoftware.Windows.Controls.SyntaxEditor
{
    /// <summary>
    /// The document edited by a SyntaxEditor.
    /// </summary>
    public class EditorDocument : CodeDocument, IEditorDocument
    {
    }

    /// <summary>
    /// Arguments of SyntaxEditor.DocumentTextChanged.
    /// </summary>
    public class EditorSnapshotChangedEventArgs : TextSnapshotChangedEventArgs
    {
        public EditorSnapshotChangedEventArgs(TextSnapshotChangedEventArgs e)
            : base(e.OldSnapshot, e.NewSnapshot, e.ChangeType, e.ChangedSnapshotRange, e.TypedText, e.TextChange)
        {
        }

        /// <summary>
        /// Gets whether the typed text is one word character that starts a word.
        /// </summary>
        public bool IsTypedWordStart
        {
            get
            {
                int offset = ChangedSnapshotRange.StartOffset;
                return TypedText != null && TypedText.Length == 1 && IsWordCharacter(TypedText[0]) && (offset == 0 || !IsWordCharacter(NewSnapshot.Text[offset - 1]));
            }
        }

        private static bool IsWordCharacter(char character)
        {
            return char.IsLetterOrDigit(character) || character == '_';
        }
    }

    /// <summary>
    /// The selection of a view: from its start (anchor) to its end (caret) offset.
    /// </summary>
    public class EditorViewSelection
    {
        private readonly SyntaxEditor _editor;

        internal EditorViewSelection(SyntaxEditor editor)
        {
            _editor = editor;
        }

        public int StartOffset
        {
            get { return _editor.TextBox.SelectionStart; }
            set { _editor.TextBox.Select(value, 0); }
        }

        public int EndOffset
        {
            get { return _editor.TextBox.SelectionStart + _editor.TextBox.SelectionLength; }
        }

        public TextSnapshotOffset EndSnapshotOffset
        {
            get { return new TextSnapshotOffset(_editor.Document.CurrentSnapshot, EndOffset); }
        }
    }

    public class EditorViewSelectionEventArgs : EventArgs
    {
        public EditorViewSelectionEventArgs(IEditorView view)
        {
            View = view;
        }

        public IEditorView View { get; private set; }
    }

    /// <summary>
    /// A view of a document's text.
    /// </summary>
    public interface ITextView
    {
        SyntaxEditor SyntaxEditor { get; }

        /// <summary>
        /// Returns an aggregator of the tags of type <typeparamref name="T"/> of the view's document.
        /// </summary>
        ITagAggregator<T> CreateTagAggregator<T>() where T : ITag;
    }

    /// <summary>
    /// Where a point of a view lies in its document.
    /// </summary>
    public interface IHitTestResult
    {
        IEditorView View { get; }

        ITextSnapshot Snapshot { get; }

        int Offset { get; }

        ITextSnapshotReader GetReader();
    }

    /// <summary>
    /// Told about mouse input in the views of a language's documents.
    /// </summary>
    public interface IEditorViewMouseInputEventSink
    {
        void NotifyMouseDown(IEditorView view, MouseButtonEventArgs e);

        void NotifyMouseEnter(IEditorView view, MouseEventArgs e);

        void NotifyMouseHover(IEditorView view, MouseEventArgs e);

        void NotifyMouseLeave(IEditorView view, MouseEventArgs e);

        void NotifyMouseMove(IEditorView view, MouseEventArgs e);

        void NotifyMouseUp(IEditorView view, MouseButtonEventArgs e);

        void NotifyMouseWheel(IEditorView view, MouseWheelEventArgs e);
    }

    /// <summary>
    /// A view of the editor's document.
    /// </summary>
    public interface IEditorView : ITextView
    {
        event EventHandler<EditorViewSelectionEventArgs> SelectionChanged;

        EditorViewSelection Selection { get; }

        string SelectedText { get; }

        /// <summary>
        /// Gets the element that shows the view.
        /// </summary>
        FrameworkElement VisualElement { get; }

        /// <summary>
        /// Gets the view's IntelliPrompt (completion) access.
        /// </summary>
        ViewIntelliPrompt IntelliPrompt { get; }

        ITextSnapshot CurrentSnapshot { get; }

        /// <summary>
        /// Returns a reader of the current snapshot at the caret.
        /// </summary>
        ITextSnapshotReader GetReader();
    }

    /// <summary>
    /// Opens IntelliPrompt sessions in a view through the language's completion provider.
    /// </summary>
    public class ViewIntelliPrompt
    {
        private readonly IEditorView _view;

        internal ViewIntelliPrompt(IEditorView view)
        {
            _view = view;
        }

        /// <summary>
        /// Asks the completion provider registered on the document's language for a session at the caret.
        /// </summary>
        public bool RequestCompletionSession()
        {
            var language = _view.SyntaxEditor.Document.Language;
            var provider = language == null ? null : language.GetService<IntelliPrompt.ICompletionProvider>();
            return provider != null && provider.RequestSession(_view, false);
        }
    }

    /// <summary>
    /// The caret of the editor.
    /// </summary>
    public class EditorCaret
    {
        private readonly SyntaxEditor _editor;

        internal EditorCaret(SyntaxEditor editor)
        {
            _editor = editor;
        }

        public int Offset
        {
            get { return _editor.TextBox.CaretIndex; }
        }

        public TextPosition Position
        {
            get { return _editor.Document.CurrentSnapshot.OffsetToPosition(Offset); }
        }
    }

    /// <summary>
    /// A code editor over an EditorDocument.
    /// </summary>
    public class SyntaxEditor : ContentControl
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(SyntaxEditor), new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnTextChanged));

        private bool _updating;

        public SyntaxEditor()
        {
            TextBox = new TextBox { AcceptsReturn = true, AcceptsTab = true, FontFamily = new System.Windows.Media.FontFamily("Consolas"), HorizontalScrollBarVisibility = ScrollBarVisibility.Auto, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
            Content = TextBox;
            Document = new EditorDocument();
            Caret = new EditorCaret(this);
            ActiveView = new EditorView(this);
            Document.TextChanging += OnDocumentTextChanging;
            Document.TextChanged += OnDocumentTextChanged;
            TextBox.TextChanged += OnTextBoxTextChanged;
            TextBox.PreviewMouseDown += (sender, e) => GetMouseInputEventSink()?.NotifyMouseDown(ActiveView, e);
            TextBox.PreviewMouseUp += (sender, e) => GetMouseInputEventSink()?.NotifyMouseUp(ActiveView, e);
            TextBox.MouseMove += (sender, e) => GetMouseInputEventSink()?.NotifyMouseMove(ActiveView, e);
        }

        /// <summary>
        /// The mouse input sink registered on the document's language, if any.
        /// </summary>
        private IEditorViewMouseInputEventSink GetMouseInputEventSink()
        {
            return Document.Language == null ? null : Document.Language.GetService<IEditorViewMouseInputEventSink>();
        }

        /// <summary>
        /// Raised after the document's text changed, from typing or from code.
        /// </summary>
        public event EventHandler<EditorSnapshotChangedEventArgs> DocumentTextChanged;

        /// <summary>
        /// Raised before a change of the document's text; a handler may cancel it.
        /// </summary>
        public event EventHandler<EditorSnapshotChangingEventArgs> DocumentTextChanging;

        public EditorDocument Document { get; private set; }

        public IEditorView ActiveView { get; private set; }

        public EditorCaret Caret { get; private set; }

        /// <summary>
        /// Gets or sets the edited text.
        /// </summary>
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        internal TextBox TextBox { get; private set; }

        private static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var editor = (SyntaxEditor)d;
            var text = (string)e.NewValue ?? string.Empty;
            if (!editor._updating && editor.Document.CurrentSnapshot.Text != text)
            {
                editor.Document.SetText(text);
            }
        }

        /// <summary>
        /// Passes each edit of the text box to the document as typed text.
        /// </summary>
        private void OnTextBoxTextChanged(object sender, TextChangedEventArgs e)
        {
            if (_updating)
            {
                return;
            }

            foreach (System.Windows.Controls.TextChange change in e.Changes)
            {
                string inserted = TextBox.Text.Substring(change.Offset, change.AddedLength);
                var changeType = inserted == "\n" || inserted == "\r\n" ? TextChangeTypes.Enter : TextChangeTypes.Typing;
                if (!Document.ApplyChange(changeType, new TextRange(change.Offset, change.Offset + change.RemovedLength), inserted, inserted))
                {
                    ShowDocumentText();
                    return;
                }
            }
        }

        /// <summary>
        /// Returns where <paramref name="point"/> (relative to the view's element) lies in the document, or null when it
        /// is outside the text.
        /// </summary>
        public IHitTestResult HitTest(Point point)
        {
            int offset = TextBox.GetCharacterIndexFromPoint(point, true);
            return offset < 0 ? null : new HitTestResult(ActiveView, Document.CurrentSnapshot, offset);
        }

        /// <summary>
        /// Shows document changes made in code and raises DocumentTextChanged.
        /// </summary>
        private void OnDocumentTextChanged(object sender, TextSnapshotChangedEventArgs e)
        {
            ShowDocumentText();
            var args = new EditorSnapshotChangedEventArgs(e);
            DocumentTextChanged?.Invoke(this, args);
            foreach (var sink in GetTextChangeEventSinks())
            {
                sink.NotifyDocumentTextChanged(this, args);
            }
        }

        /// <summary>
        /// Raises DocumentTextChanging and tells the language's sinks; a handler that sets Cancel stops the change.
        /// </summary>
        private void OnDocumentTextChanging(object sender, TextSnapshotChangingEventArgs e)
        {
            var args = new EditorSnapshotChangingEventArgs(e);
            DocumentTextChanging?.Invoke(this, args);
            foreach (var sink in GetTextChangeEventSinks())
            {
                sink.NotifyDocumentTextChanging(this, args);
            }

            e.Cancel = args.Cancel;
        }

        private IEnumerable<IEditorDocumentTextChangeEventSink> GetTextChangeEventSinks()
        {
            return Document.Language == null ? new IEditorDocumentTextChangeEventSink[0] : Document.Language.GetServices<IEditorDocumentTextChangeEventSink>();
        }

        private void ShowDocumentText()
        {
            _updating = true;
            try
            {
                string text = Document.CurrentSnapshot.Text;
                if (TextBox.Text != text)
                {
                    int caret = TextBox.CaretIndex;
                    TextBox.Text = text;
                    TextBox.CaretIndex = Math.Min(caret, text.Length);
                }

                SetCurrentValue(TextProperty, text);
            }
            finally
            {
                _updating = false;
            }
        }

        private sealed class HitTestResult : IHitTestResult
        {
            public HitTestResult(IEditorView view, ITextSnapshot snapshot, int offset)
            {
                View = view;
                Snapshot = snapshot;
                Offset = offset;
            }

            public IEditorView View { get; private set; }

            public ITextSnapshot Snapshot { get; private set; }

            public int Offset { get; private set; }

            public ITextSnapshotReader GetReader()
            {
                return Snapshot.GetReader(Offset);
            }
        }

        private sealed class EditorView : IEditorView
        {
            public EditorView(SyntaxEditor editor)
            {
                SyntaxEditor = editor;
                Selection = new EditorViewSelection(editor);
                IntelliPrompt = new ViewIntelliPrompt(this);
                editor.TextBox.SelectionChanged += (sender, e) => SelectionChanged?.Invoke(this, new EditorViewSelectionEventArgs(this));
            }

            public event EventHandler<EditorViewSelectionEventArgs> SelectionChanged;

            public string SelectedText
            {
                get { return SyntaxEditor.TextBox.SelectedText; }
            }

            public FrameworkElement VisualElement
            {
                get { return SyntaxEditor.TextBox; }
            }

            public ITagAggregator<T> CreateTagAggregator<T>() where T : ITag
            {
                return SyntaxEditor.Document.CreateTagAggregator<T>();
            }

            public SyntaxEditor SyntaxEditor { get; private set; }

            public EditorViewSelection Selection { get; private set; }

            public ViewIntelliPrompt IntelliPrompt { get; private set; }

            public ITextSnapshot CurrentSnapshot
            {
                get { return SyntaxEditor.Document.CurrentSnapshot; }
            }

            public ITextSnapshotReader GetReader()
            {
                return CurrentSnapshot.GetReader(SyntaxEditor.Caret.Offset);
            }
        }
    }
}
