// Stand-in for the text model of the editor controls library (ActiproSoftware.Text and ActiproSoftware.Text.Implementation:
// positions, ranges, snapshots, documents), written from the callers in 011 (the T-SQL completion provider, the
// BimlScript block auto-complete behaviour and the SyntaxEditor stand-in). A snapshot is an immutable copy of a
// document's text; a document hands out a new snapshot on every change.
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
        public static readonly ITextChangeType AutoFormat = new TextChangeType("AutoFormat");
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
        {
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
    }

    /// <summary>
    /// A document whose text changes through snapshots.
    /// </summary>
    public interface ITextDocument
    {
        ITextSnapshot CurrentSnapshot { get; }

        string FileName { get; set; }

        event EventHandler<TextSnapshotChangedEventArgs> TextChanged;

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
            Lines = new ReadOnlyCollection<ITextSnapshotLine>(SplitLines(Text));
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

        private static List<ITextSnapshotLine> SplitLines(string text)
        {
            var lines = new List<ITextSnapshotLine>();
            int start = 0;
            for (int i = 0; i < text.Length; i++)
            {
                if (text[i] == '\n' || text[i] == '\r')
                {
                    lines.Add(new TextSnapshotLine(lines.Count, start, text.Substring(start, i - start)));
                    if (text[i] == '\r' && i + 1 < text.Length && text[i + 1] == '\n')
                    {
                        i++;
                    }

                    start = i + 1;
                }
            }

            lines.Add(new TextSnapshotLine(lines.Count, start, text.Substring(start)));
            return lines;
        }

        private sealed class TextSnapshotLine : ITextSnapshotLine
        {
            public TextSnapshotLine(int index, int startOffset, string text)
            {
                Index = index;
                StartOffset = startOffset;
                Text = text;
            }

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

        public CodeDocument()
        {
            _currentSnapshot = new TextSnapshot(this, string.Empty);
        }

        public event EventHandler<TextSnapshotChangedEventArgs> TextChanged;

        public ITextSnapshot CurrentSnapshot
        {
            get { return _currentSnapshot; }
        }

        public string FileName { get; set; }

        public SyntaxLanguage Language { get; set; }

        public ActiproSoftware.Text.Parsing.IParseData ParseData { get; set; }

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

        /// <summary>
        /// Replaces a range with text and raises TextChanged; typedText is the text the user typed, if any.
        /// </summary>
        protected internal bool ApplyChange(ITextChangeType changeType, TextRange textRange, string text, string typedText)
        {
            ITextSnapshot oldSnapshot = _currentSnapshot;
            int start = Math.Max(0, Math.Min(textRange.StartOffset, oldSnapshot.Length));
            int end = Math.Max(start, Math.Min(textRange.EndOffset, oldSnapshot.Length));
            text = text ?? string.Empty;

            string newText = oldSnapshot.Text.Substring(0, start) + text + oldSnapshot.Text.Substring(end);
            _currentSnapshot = new TextSnapshot(this, newText);

            var handler = TextChanged;
            if (handler != null)
            {
                handler(this, new TextSnapshotChangedEventArgs(oldSnapshot, _currentSnapshot, changeType, new TextSnapshotRange(_currentSnapshot, start, start + text.Length), typedText));
            }

            return true;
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
