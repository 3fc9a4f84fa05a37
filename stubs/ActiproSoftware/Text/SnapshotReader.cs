// Stand-in for the snapshot reader of the editor controls library (ActiproSoftware.Text.ITextSnapshotReader), written
// from the callers in 011 (file-path links, matching tags): a reader walks the tokens of a snapshot from an offset. The
// stand-in runs no language lexer; it splits the text into words, whitespace runs and single other characters.
using System;
using System.Collections.Generic;
using ActiproSoftware.Text.Lexing;
using ActiproSoftware.Text.Lexing.Implementation;

namespace ActiproSoftware.Text
{
    public interface ITextSnapshotReader
    {
        ITextSnapshot Snapshot { get; }

        /// <summary>
        /// The token at the reader's position, or null in an empty snapshot.
        /// </summary>
        IToken Token { get; }

        string TokenText { get; }

        bool IsAtTokenStart { get; }

        bool GoToNextToken();

        bool GoToPreviousToken();

        bool GoToPreviousToken(int count);

        /// <summary>
        /// Moves back to the previous token the predicate accepts.
        /// </summary>
        bool GoToPreviousToken(Func<IToken, bool> predicate);

        IToken PeekTokenReverse();

        IToken ReadTokenReverse();
    }
}

namespace ActiproSoftware.Text.Implementation
{
    internal sealed class PlainToken : TokenBase
    {
        public const int WordId = 1;
        public const int WhitespaceId = 2;
        public const int OtherId = 3;

        private readonly int _id;

        public PlainToken(int id, int startOffset, int length, TextPosition startPosition, TextPosition endPosition)
            : base(startOffset, length, startPosition, endPosition)
        {
            _id = id;
        }

        public override int Id
        {
            get { return _id; }
        }

        public override string Key
        {
            get { return _id == WordId ? "Word" : _id == WhitespaceId ? "Whitespace" : "Other"; }
        }
    }

    internal sealed class TextSnapshotReader : ITextSnapshotReader
    {
        private readonly List<IToken> _tokens;
        private readonly int _offset;
        private int _index;

        public TextSnapshotReader(ITextSnapshot snapshot, int offset)
        {
            Snapshot = snapshot;
            _tokens = Tokenize(snapshot);
            _offset = Math.Max(0, Math.Min(offset, snapshot.Length));
            _index = _tokens.FindIndex(token => token.StartOffset <= _offset && _offset < token.EndOffset);
            if (_index < 0)
            {
                _index = _tokens.Count - 1;
            }
        }

        public ITextSnapshot Snapshot { get; private set; }

        public IToken Token
        {
            get { return _index >= 0 && _index < _tokens.Count ? _tokens[_index] : null; }
        }

        public string TokenText
        {
            get { return Token == null ? null : Snapshot.GetSubstring(Token.TextRange); }
        }

        public bool IsAtTokenStart
        {
            get { return Token != null && Token.StartOffset == _offset; }
        }

        public bool GoToNextToken()
        {
            if (_index + 1 >= _tokens.Count)
            {
                return false;
            }

            _index++;
            return true;
        }

        public bool GoToPreviousToken()
        {
            if (_index <= 0)
            {
                return false;
            }

            _index--;
            return true;
        }

        public bool GoToPreviousToken(int count)
        {
            for (int i = 0; i < count; i++)
            {
                if (!GoToPreviousToken())
                {
                    return false;
                }
            }

            return true;
        }

        public bool GoToPreviousToken(Func<IToken, bool> predicate)
        {
            int index = _index - 1;
            while (index >= 0 && !predicate(_tokens[index]))
            {
                index--;
            }

            if (index < 0)
            {
                return false;
            }

            _index = index;
            return true;
        }

        public IToken PeekTokenReverse()
        {
            return _index > 0 ? _tokens[_index - 1] : null;
        }

        public IToken ReadTokenReverse()
        {
            return GoToPreviousToken() ? Token : null;
        }

        private static List<IToken> Tokenize(ITextSnapshot snapshot)
        {
            var tokens = new List<IToken>();
            string text = snapshot.Text;
            int start = 0;
            while (start < text.Length)
            {
                int id = char.IsLetterOrDigit(text[start]) || text[start] == '_' ? PlainToken.WordId : char.IsWhiteSpace(text[start]) ? PlainToken.WhitespaceId : PlainToken.OtherId;
                int end = start + 1;
                while (id != PlainToken.OtherId && end < text.Length && (id == PlainToken.WordId ? char.IsLetterOrDigit(text[end]) || text[end] == '_' : char.IsWhiteSpace(text[end])))
                {
                    end++;
                }

                tokens.Add(new PlainToken(id, start, end - start, snapshot.OffsetToPosition(start), snapshot.OffsetToPosition(end)));
                start = end;
            }

            return tokens;
        }
    }
}
