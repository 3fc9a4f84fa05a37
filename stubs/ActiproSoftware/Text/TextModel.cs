// Stand-in for the text model of the editor controls library (ActiproSoftware.Text and ActiproSoftware.Text.Implementation:
// positions, ranges, snapshots, documents), written from the callers in 011 (the T-SQL completion provider, the
// BimlScript block auto-complete behaviour, text formatter, indent provider, parser and matching-tag behaviour, and the
// SyntaxEditor stand-in). A snapshot is an immutable copy of a document's text; a document hands out a new snapshot on
// every change, which is a set of queued operations that a TextChanging handler may cancel. A document in a language
// gets the taggers its language's providers make and the parse data its parser makes after each change.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using ActiproSoftware.Text.Implementation;

namespace ActiproSoftware.Text
{
    /// <summary>
    /// A zero-based line and character.
    /// </summary>
    public struct TextPosition
    {
        public TextPosition(int line, int character)
        {
            Line = line;
            Character = character;
        }

        public int Line { get; private set; }

        public int Character { get; private set; }

        public int DisplayLine
        {
            get { return Line + 1; }
        }

        public int DisplayCharacter
        {
            get { return Character + 1; }
        }
    }

    /// <summary>
    /// A range of offsets; the end is exclusive.
    /// </summary>
    public struct TextRange
    {
        public TextRange(int offset)
            : this(offset, offset)
        {
        }

        public TextRange(int startOffset, int endOffset)
        {
            StartOffset = Math.Min(startOffset, endOffset);
            EndOffset = Math.Max(startOffset, endOffset);
        }

        public int StartOffset { get; private set; }

        public int EndOffset { get; private set; }

        public int Length
        {
            get { return EndOffset - StartOffset; }
        }

        public bool IsZeroLength
        {
            get { return Length == 0; }
        }

        public static TextRange FromSpan(int startOffset, int length)
        {
            return new TextRange(startOffset, startOffset + length);
        }
    }

    /// <summary>
    /// A line of a snapshot.
    /// </summary>
    public interface ITextSnapshotLine
    {
        int Index { get; }

        int StartOffset { get; }

        /// <summary>
        /// The offset of the end of the line's text, before its line terminator.
        /// </summary>
        int EndOffset { get; }

        int Length { get; }

        string Text { get; }

        /// <summary>
        /// The column of the line's first non-whitespace character, tabs counted to the next tab stop.
        /// </summary>
        int IndentAmount { get; }
    }

    /// <summary>
    /// The text of a document at one moment.
    /// </summary>
    public interface ITextSnapshot
    {
        ITextDocument Document { get; }

        string Text { get; }

        int Length { get; }

        IList<ITextSnapshotLine> Lines { get; }

        int PositionToOffset(TextPosition position);

        TextPosition OffsetToPosition(int offset);

        string GetSubstring(TextRange textRange);

        /// <summary>
        /// The whole range of the snapshot.
        /// </summary>
        TextRange TextRange { get; }

        ITextSnapshotReader GetReader(int offset);

        ITextSnapshotReader GetReader(TextPosition position);

        /// <summary>
        /// The word (letters, digits, underscore) around the offset, or the single other character at it.
        /// </summary>
        string GetWordText(int offset);
    }

    /// <summary>
    /// A range of a snapshot.
    /// </summary>
    public struct TextSnapshotRange
    {
        public TextSnapshotRange(ITextSnapshot snapshot, TextRange textRange)
            : this(snapshot, textRange.StartOffset, textRange.EndOffset)
        {
        }

        public TextSnapshotRange(ITextSnapshot snapshot, int startOffset, int endOffset)
        {
            Snapshot = snapshot;
            TextRange = new TextRange(startOffset, endOffset);
        }

        public ITextSnapshot Snapshot { get; private set; }

        public TextRange TextRange { get; private set; }

        public int StartOffset
        {
            get { return TextRange.StartOffset; }
        }

        public int EndOffset
        {
            get { return TextRange.EndOffset; }
        }

        public int Length
        {
            get { return TextRange.Length; }
        }

        public bool IsZeroLength
        {
            get { return TextRange.IsZeroLength; }
        }

        public string Text
        {
            get { return Snapshot.GetSubstring(TextRange); }
        }

        public ITextSnapshotLine StartLine
        {
            get { return Snapshot.Lines[Snapshot.OffsetToPosition(StartOffset).Line]; }
        }

        /// <summary>
        /// A range that follows later edits of the document (see TextVersionRange).
        /// </summary>
        public ITextVersionRange ToVersionRange(TextRangeTrackingModes trackingModes)
        {
            return new TextVersionRange(this, trackingModes);
        }
    }

    /// <summary>
    /// How a tracked range moves when text is inserted at its edges.
    /// </summary>
    [Flags]
    public enum TextRangeTrackingModes
    {
        Default = 0,
        ExpandFirstEdge = 1,
        ExpandLastEdge = 2,
        ExpandBothEdges = ExpandFirstEdge | ExpandLastEdge
    }

    /// <summary>
    /// A range of one snapshot that can be carried to a later snapshot of the same document.
    /// </summary>
    public interface ITextVersionRange
    {
        TextRangeTrackingModes TrackingModes { get; }

        TextSnapshotRange Translate(ITextSnapshot snapshot);
    }

    /// <summary>
    /// A tracked range. The stand-in keeps no change history: carried to another snapshot, the range keeps its offsets,
    /// clipped to that snapshot's length.
    /// </summary>
    public sealed class TextVersionRange : ITextVersionRange
    {
        private readonly TextSnapshotRange _snapshotRange;

        public TextVersionRange(TextSnapshotRange snapshotRange, TextRangeTrackingModes trackingModes)
        {
            _snapshotRange = snapshotRange;
            TrackingModes = trackingModes;
        }

        public TextRangeTrackingModes TrackingModes { get; private set; }

        public TextSnapshotRange Translate(ITextSnapshot snapshot)
        {
            if (snapshot == null || snapshot == _snapshotRange.Snapshot)
            {
                return _snapshotRange;
            }

            int start = Math.Min(_snapshotRange.StartOffset, snapshot.Length);
            return new TextSnapshotRange(snapshot, start, Math.Min(_snapshotRange.EndOffset, snapshot.Length));
        }
    }

    /// <summary>
    /// An offset in a snapshot.
    /// </summary>
    public struct TextSnapshotOffset
    {
        public TextSnapshotOffset(ITextSnapshot snapshot, int offset)
        {
            Snapshot = snapshot;
            Offset = offset;
        }

        public ITextSnapshot Snapshot { get; private set; }

        public int Offset { get; private set; }

        public TextPosition Position
        {
            get { return Snapshot.OffsetToPosition(Offset); }
        }

        /// <summary>
        /// True for an offset of no snapshot (the default value).
        /// </summary>
        public bool IsDeleted
        {
            get { return Snapshot == null; }
        }

        public ITextSnapshotLine Line
        {
            get { return Snapshot.Lines[Position.Line]; }
        }

        public static explicit operator int(TextSnapshotOffset snapshotOffset)
        {
            return snapshotOffset.Offset;
        }
    }

    /// <summary>
    /// Why a text change was made (typing, paste, auto-format...).
    /// </summary>
    public interface ITextChangeType
    {
        string Key { get; }
    }

    public static class TextChangeTypes
    {
        public static readonly ITextChangeType AutoComplete = new TextChangeType("AutoComplete");
        public static readonly ITextChangeType AutoFormat = new TextChangeType("AutoFormat");
        public static readonly ITextChangeType Enter = new TextChangeType("Enter");
        public static readonly ITextChangeType Typing = new TextChangeType("Typing");
        public static readonly ITextChangeType Custom = new TextChangeType("Custom");

        private sealed class TextChangeType : ITextChangeType
        {
            public TextChangeType(string key)
            {
                Key = key;
            }

            public string Key { get; private set; }
        }
    }

    /// <summary>
    /// Arguments of a document text change.
    /// </summary>
    public class TextSnapshotChangedEventArgs : EventArgs
    {
        public TextSnapshotChangedEventArgs(ITextSnapshot oldSnapshot, ITextSnapshot newSnapshot, ITextChangeType changeType, TextSnapshotRange changedSnapshotRange, string typedText)
            : this(oldSnapshot, newSnapshot, changeType, changedSnapshotRange, typedText, null)
        {
        }

        public TextSnapshotChangedEventArgs(ITextSnapshot oldSnapshot, ITextSnapshot newSnapshot, ITextChangeType changeType, TextSnapshotRange changedSnapshotRange, string typedText, ITextChange textChange)
        {
            TextChange = textChange;
            OldSnapshot = oldSnapshot;
            NewSnapshot = newSnapshot;
            ChangeType = changeType;
            ChangedSnapshotRange = changedSnapshotRange;
            TypedText = typedText;
        }

        public ITextSnapshot OldSnapshot { get; private set; }

        public ITextSnapshot NewSnapshot { get; private set; }

        public ITextChangeType ChangeType { get; private set; }

        /// <summary>
        /// The range of the new snapshot that holds the inserted text.
        /// </summary>
        public TextSnapshotRange ChangedSnapshotRange { get; private set; }

        /// <summary>
        /// The text typed by the user, or null when the change was not typing.
        /// </summary>
        public string TypedText { get; private set; }

        /// <summary>
        /// The change that was applied: its type and operations.
        /// </summary>
        public ITextChange TextChange { get; private set; }
    }

    /// <summary>
    /// Arguments of a document text change that is about to be applied; setting Cancel stops it.
    /// </summary>
    public class TextSnapshotChangingEventArgs : EventArgs
    {
        public TextSnapshotChangingEventArgs(ITextSnapshot oldSnapshot, ITextChange textChange)
        {
            OldSnapshot = oldSnapshot;
            TextChange = textChange;
        }

        public ITextSnapshot OldSnapshot { get; private set; }

        public ITextChange TextChange { get; private set; }

        public bool Cancel { get; set; }
    }

    /// <summary>
    /// One deletion and/or insertion at an offset of a text change.
    /// </summary>
    public interface ITextChangeOperation
    {
        int StartOffset { get; }

        int DeletionLength { get; }

        string InsertedText { get; }

        bool HasDeletion { get; }

        bool HasInsertion { get; }
    }

    /// <summary>
    /// Edits queued on a document and applied together.
    /// </summary>
    public interface ITextChange
    {
        ITextChangeType Type { get; }

        IList<ITextChangeOperation> Operations { get; }

        bool IsUndo { get; }

        bool IsRedo { get; }

        bool DeleteText(TextRange textRange);

        bool DeleteText(int offset, int length);

        bool InsertText(int offset, string text);

        bool Apply();
    }

    /// <summary>
    /// How the offsets of a change's later operations are read.
    /// </summary>
    public enum TextChangeOffsetDelta
    {
        /// <summary>Each operation's offset is in the text left by the operations before it.</summary>
        None,

        /// <summary>Offsets are in the unchanged text, given in ascending order; each is shifted by the operations
        /// before it.</summary>
        SequentialOnly
    }

    /// <summary>
    /// A document whose text changes through snapshots.
    /// </summary>
    public interface ITextDocument
    {
        ITextSnapshot CurrentSnapshot { get; }

        string FileName { get; set; }

        event EventHandler<TextSnapshotChangingEventArgs> TextChanging;

        event EventHandler<TextSnapshotChangedEventArgs> TextChanged;

        ITextChange CreateTextChange(ITextChangeType type);

        ITextChange CreateTextChange(ITextChangeType type, ActiproSoftware.Text.Implementation.TextChangeOptions options);

        void SetText(string text);

        bool InsertText(ITextChangeType changeType, int offset, string text);

        bool ReplaceText(ITextChangeType changeType, TextRange textRange, string text);
    }

    /// <summary>
    /// A document in a language, with the data its last parse produced.
    /// </summary>
    public interface ICodeDocument : ITextDocument
    {
        SyntaxLanguage Language { get; set; }

        ActiproSoftware.Text.Parsing.IParseData ParseData { get; set; }

        /// <summary>
        /// Raised after ParseData was set to another value.
        /// </summary>
        event EventHandler<ActiproSoftware.Text.Parsing.ParseDataPropertyChangedEventArgs> ParseDataChanged;

        int TabSize { get; set; }

        bool AutoConvertTabsToSpaces { get; set; }
    }
}

namespace ActiproSoftware.Text.Parsing
{
    /// <summary>
    /// What a parser produced for a snapshot.
    /// </summary>
    public interface IParseData
    {
    }
}

namespace ActiproSoftware.Text.Implementation
{
    using System.Linq;

    public class TextSnapshot : ITextSnapshot
    {
        public TextSnapshot(ITextDocument document, string text)
        {
            Document = document;
            Text = text ?? string.Empty;
            var codeDocument = document as ICodeDocument;
            Lines = new ReadOnlyCollection<ITextSnapshotLine>(SplitLines(Text, codeDocument == null ? 4 : codeDocument.TabSize));
        }

        public ITextDocument Document { get; private set; }

        public string Text { get; private set; }

        public int Length
        {
            get { return Text.Length; }
        }

        public IList<ITextSnapshotLine> Lines { get; private set; }

        public int PositionToOffset(TextPosition position)
        {
            int lineIndex = Math.Max(0, Math.Min(position.Line, Lines.Count - 1));
            ITextSnapshotLine line = Lines[lineIndex];
            return line.StartOffset + Math.Max(0, Math.Min(position.Character, line.Length));
        }

        public TextPosition OffsetToPosition(int offset)
        {
            offset = Math.Max(0, Math.Min(offset, Length));
            ITextSnapshotLine line = Lines.Last(item => item.StartOffset <= offset);
            return new TextPosition(line.Index, Math.Min(offset - line.StartOffset, line.Length));
        }

        public string GetSubstring(TextRange textRange)
        {
            int start = Math.Max(0, Math.Min(textRange.StartOffset, Length));
            int end = Math.Max(start, Math.Min(textRange.EndOffset, Length));
            return Text.Substring(start, end - start);
        }

        public TextRange TextRange
        {
            get { return new TextRange(0, Length); }
        }

        public ITextSnapshotReader GetReader(int offset)
        {
            return new TextSnapshotReader(this, offset);
        }

        public ITextSnapshotReader GetReader(TextPosition position)
        {
            return GetReader(PositionToOffset(position));
        }

        public string GetWordText(int offset)
        {
            if (offset < 0 || offset >= Length)
            {
                return string.Empty;
            }

            if (!IsWordCharacter(Text[offset]))
            {
                return Text[offset].ToString();
            }

            int start = offset;
            while (start > 0 && IsWordCharacter(Text[start - 1]))
            {
                start--;
            }

            int end = offset;
            while (end < Length && IsWordCharacter(Text[end]))
            {
                end++;
            }

            return Text.Substring(start, end - start);
        }

        private static bool IsWordCharacter(char character)
        {
            return char.IsLetterOrDigit(character) || character == '_';
        }

        private static List<ITextSnapshotLine> SplitLines(string text, int tabSize)
        {
            var lines = new List<ITextSnapshotLine>();
            int start = 0;
            for (int i = 0; i < text.Length; i++)
            {
                if (text[i] == '\n' || text[i] == '\r')
                {
                    lines.Add(new TextSnapshotLine(lines.Count, start, text.Substring(start, i - start), tabSize));
                    if (text[i] == '\r' && i + 1 < text.Length && text[i + 1] == '\n')
                    {
                        i++;
                    }

                    start = i + 1;
                }
            }

            lines.Add(new TextSnapshotLine(lines.Count, start, text.Substring(start), tabSize));
            return lines;
        }

        private sealed class TextSnapshotLine : ITextSnapshotLine
        {
            public TextSnapshotLine(int index, int startOffset, string text, int tabSize)
            {
                Index = index;
                StartOffset = startOffset;
                Text = text;
                foreach (char character in text)
                {
                    if (character == '\t')
                    {
                        IndentAmount += tabSize - IndentAmount % tabSize;
                    }
                    else if (char.IsWhiteSpace(character))
                    {
                        IndentAmount++;
                    }
                    else
                    {
                        break;
                    }
                }
            }

            public int IndentAmount { get; private set; }

            public int Index { get; private set; }

            public int StartOffset { get; private set; }

            public int EndOffset
            {
                get { return StartOffset + Length; }
            }

            public int Length
            {
                get { return Text.Length; }
            }

            public string Text { get; private set; }
        }
    }

    /// <summary>
    /// A document in a language.
    /// </summary>
    public class CodeDocument : ICodeDocument
    {
        private ITextSnapshot _currentSnapshot;
        private ActiproSoftware.Text.Parsing.IParseData _parseData;
        private SyntaxLanguage _language;
        private readonly List<object> _languageTaggers = new List<object>();

        public CodeDocument()
        {
            _currentSnapshot = new TextSnapshot(this, string.Empty);
        }

        public event EventHandler<TextSnapshotChangingEventArgs> TextChanging;

        public event EventHandler<TextSnapshotChangedEventArgs> TextChanged;

        public event EventHandler<ActiproSoftware.Text.Parsing.ParseDataPropertyChangedEventArgs> ParseDataChanged;

        public ITextSnapshot CurrentSnapshot
        {
            get { return _currentSnapshot; }
        }

        public string FileName { get; set; }

        /// <summary>
        /// Gets or sets the language. Setting it closes the taggers made for the previous language, makes the
        /// taggers the new language's tagger providers give, and parses the text.
        /// </summary>
        public SyntaxLanguage Language
        {
            get
            {
                return _language;
            }

            set
            {
                foreach (var tagger in _languageTaggers)
                {
                    (tagger as ActiproSoftware.Text.Tagging.Implementation.IClosableTagger)?.Close();
                }

                _languageTaggers.Clear();
                _language = value;
                if (value != null)
                {
                    foreach (var provider in value.GetServices<ActiproSoftware.Text.Tagging.Implementation.ICodeDocumentTaggerProvider>())
                    {
                        _languageTaggers.Add(provider.GetTagger(this));
                    }
                }

                Parse();
            }
        }

        /// <summary>
        /// Sets ParseData to what the language's parser makes of the current snapshot (nothing without a parser).
        /// </summary>
        private void Parse()
        {
            var parser = _language == null ? null : _language.GetService<ActiproSoftware.Text.Parsing.IParser>();
            if (parser != null)
            {
                ParseData = parser.Parse(new ActiproSoftware.Text.Parsing.Implementation.ParseRequest(FileName, new StringTextBufferReader(_currentSnapshot.Text), parser, this));
            }
        }

        public int TabSize { get; set; } = 4;

        public bool AutoConvertTabsToSpaces { get; set; }

        public ActiproSoftware.Text.Parsing.IParseData ParseData
        {
            get { return _parseData; }
            set
            {
                if (_parseData != value)
                {
                    var oldValue = _parseData;
                    _parseData = value;
                    ParseDataChanged?.Invoke(this, new ActiproSoftware.Text.Parsing.ParseDataPropertyChangedEventArgs(oldValue, value));
                }
            }
        }

        public void SetText(string text)
        {
            ReplaceText(TextChangeTypes.Custom, new TextRange(0, _currentSnapshot.Length), text ?? string.Empty);
        }

        public bool InsertText(ITextChangeType changeType, int offset, string text)
        {
            return ReplaceText(changeType, new TextRange(offset), text);
        }

        public bool ReplaceText(ITextChangeType changeType, TextRange textRange, string text)
        {
            return ApplyChange(changeType, textRange, text, null);
        }

        public ITextChange CreateTextChange(ITextChangeType type)
        {
            return CreateTextChange(type, null);
        }

        public ITextChange CreateTextChange(ITextChangeType type, TextChangeOptions options)
        {
            return new TextChange(this, type, options);
        }

        /// <summary>
        /// Replaces a range with text and raises TextChanged; typedText is the text the user typed, if any.
        /// </summary>
        protected internal bool ApplyChange(ITextChangeType changeType, TextRange textRange, string text, string typedText)
        {
            var change = new TextChange(this, changeType, null);
            change.ReplaceText(textRange, text);
            return Apply(change, typedText);
        }

        /// <summary>
        /// Applies the operations of a change in order, unless a TextChanging handler cancels it, and raises
        /// TextChanged over the range from the first operation to the end of the last insertion.
        /// </summary>
        internal bool Apply(TextChange change, string typedText)
        {
            ITextSnapshot oldSnapshot = _currentSnapshot;
            var changing = new TextSnapshotChangingEventArgs(oldSnapshot, change);
            TextChanging?.Invoke(this, changing);
            if (changing.Cancel)
            {
                return false;
            }

            string newText = oldSnapshot.Text;
            int first = int.MaxValue, last = 0;
            foreach (ITextChangeOperation operation in change.Operations)
            {
                int start = Math.Max(0, Math.Min(operation.StartOffset, newText.Length));
                int end = Math.Max(start, Math.Min(start + operation.DeletionLength, newText.Length));
                newText = newText.Substring(0, start) + operation.InsertedText + newText.Substring(end);
                first = Math.Min(first, start);
                last = Math.Max(last, start + operation.InsertedText.Length);
            }

            _currentSnapshot = new TextSnapshot(this, newText);
            first = Math.Min(first, last);
            TextChanged?.Invoke(this, new TextSnapshotChangedEventArgs(oldSnapshot, _currentSnapshot, change.Type, new TextSnapshotRange(_currentSnapshot, first, last), typedText, change));
            Parse();
            return true;
        }
    }

    /// <summary>
    /// Options of a text change.
    /// </summary>
    public class TextChangeOptions
    {
        public TextChangeOffsetDelta OffsetDelta { get; set; }

        /// <summary>
        /// Gets or sets whether the views keep their selection over the change.
        /// </summary>
        public bool RetainSelection { get; set; }
    }

    /// <summary>
    /// Edits queued on a code document, applied together by Apply.
    /// </summary>
    public class TextChange : ITextChange
    {
        private readonly CodeDocument _document;
        private readonly TextChangeOptions _options;
        private readonly List<ITextChangeOperation> _operations = new List<ITextChangeOperation>();
        private int _delta;

        internal TextChange(CodeDocument document, ITextChangeType type, TextChangeOptions options)
        {
            _document = document;
            _options = options ?? new TextChangeOptions();
            Type = type;
        }

        public ITextChangeType Type { get; private set; }

        public IList<ITextChangeOperation> Operations
        {
            get { return _operations; }
        }

        /// <summary>
        /// Always false: the stand-in keeps no undo history.
        /// </summary>
        public bool IsUndo
        {
            get { return false; }
        }

        public bool IsRedo
        {
            get { return false; }
        }

        public bool DeleteText(TextRange textRange)
        {
            return ReplaceText(textRange, string.Empty);
        }

        public bool DeleteText(int offset, int length)
        {
            return ReplaceText(new TextRange(offset, offset + length), string.Empty);
        }

        public bool InsertText(int offset, string text)
        {
            return ReplaceText(new TextRange(offset), text);
        }

        /// <summary>
        /// Queues a replacement; with SequentialOnly its offset is moved by what the queued operations add or remove.
        /// Nothing is queued when there is nothing to delete or insert.
        /// </summary>
        public bool ReplaceText(TextRange textRange, string text)
        {
            text = text ?? string.Empty;
            if (textRange.IsZeroLength && text.Length == 0)
            {
                return false;
            }

            int start = textRange.StartOffset + (_options.OffsetDelta == TextChangeOffsetDelta.SequentialOnly ? _delta : 0);
            _operations.Add(new TextChangeOperation(start, textRange.Length, text));
            _delta += text.Length - textRange.Length;
            return true;
        }

        public bool Apply()
        {
            return _document.Apply(this, null);
        }

        private sealed class TextChangeOperation : ITextChangeOperation
        {
            public TextChangeOperation(int startOffset, int deletionLength, string insertedText)
            {
                StartOffset = startOffset;
                DeletionLength = deletionLength;
                InsertedText = insertedText;
            }

            public int StartOffset { get; private set; }

            public int DeletionLength { get; private set; }

            public string InsertedText { get; private set; }

            public bool HasDeletion
            {
                get { return DeletionLength > 0; }
            }

            public bool HasInsertion
            {
                get { return InsertedText.Length > 0; }
            }
        }
    }
}

namespace ActiproSoftware.Text.Utility
{
    public enum OrderPlacement
    {
        Before,
        After
    }

    /// <summary>
    /// Places an item before or after the item with a key.
    /// </summary>
    public class Ordering
    {
        public Ordering(string key, OrderPlacement placement)
        {
            Key = key;
            Placement = placement;
        }

        public string Key { get; private set; }

        public OrderPlacement Placement { get; private set; }
    }
}
