// Stand-in for the snapshot reader of the editor controls library (ActiproSoftware.Text.ITextSnapshotReader), written
// from the callers in 011 (file-path links, matching tags, the BimlScript indent, format, outlining and structure
// matching): a reader walks the tokens of a snapshot from an offset. The tokens come from the lexer of the document's
// language when it is a dynamic lexer; otherwise the text is split into words, whitespace runs and single other
// characters.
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
        /// The token at the reader's position: null in an empty snapshot, or once the reader moved past the first or
        /// last token.
        /// </summary>
        IToken Token { get; }

        string TokenText { get; }

        bool IsAtTokenStart { get; }

        /// <summary>
        /// Gets or sets the reader's offset; setting it moves to the token there.
        /// </summary>
        int Offset { get; set; }

        /// <summary>
        /// The line the reader's offset is on.
        /// </summary>
        ITextSnapshotLine SnapshotLine { get; }

        TextSnapshotReaderOptions Options { get; }

        /// <summary>
        /// Moves to the next token; at the last token, moves past it to the end of the text and returns false.
        /// </summary>
        bool GoToNextToken();

        bool GoToNextTokenWithId(int id);

        bool GoToNextTokenWithKey(string key);

        bool GoToPreviousToken();

        bool GoToPreviousToken(int count);

        /// <summary>
        /// Moves back to the previous token the predicate accepts.
        /// </summary>
        bool GoToPreviousToken(Func<IToken, bool> predicate);

        bool GoToPreviousTokenWithId(int id);

        bool GoToPreviousTokenWithKey(string key);

        void GoToCurrentTokenStart();

        /// <summary>
        /// Returns the current token and moves to the next one.
        /// </summary>
        IToken ReadToken();

        /// <summary>
        /// Returns the token ReadToken would return, without moving.
        /// </summary>
        IToken PeekToken();

        /// <summary>
        /// Returns the token ReadTokenReverse would return, without moving.
        /// </summary>
        IToken PeekTokenReverse();

        /// <summary>
        /// Moves to the previous token and returns it (null, past the first token, when there is none).
        /// </summary>
        IToken ReadTokenReverse();

        /// <summary>
        /// The character at the offset, or '\0' at the end.
        /// </summary>
        char PeekCharacter();

        char PeekCharacterReverse();

        /// <summary>
        /// Moves the offset back one character and returns that character.
        /// </summary>
        char ReadCharacterReverse();
    }

    /// <summary>
    /// How many tokens a reader loads at a time. The stand-in reads all tokens of a snapshot at once and keeps these
    /// values only.
    /// </summary>
    public class TextSnapshotReaderOptions
    {
        public int DefaultTokenLoadBufferLength { get; set; }

        public int InitialTokenLoadBufferLength { get; set; }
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
        private static readonly System.Runtime.CompilerServices.ConditionalWeakTable<ITextSnapshot, IList<IToken>> TokenCache = new System.Runtime.CompilerServices.ConditionalWeakTable<ITextSnapshot, IList<IToken>>();

        private readonly IList<IToken> _tokens;
        private int _offset;
        private int _index;

        public TextSnapshotReader(ITextSnapshot snapshot, int offset)
        {
            Snapshot = snapshot;
            Options = new TextSnapshotReaderOptions();
            _tokens = TokenCache.GetValue(snapshot, Tokenize);
            Offset = offset;
        }

        public ITextSnapshot Snapshot { get; private set; }

        public TextSnapshotReaderOptions Options { get; private set; }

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

        public int Offset
        {
            get
            {
                return _offset;
            }

            set
            {
                _offset = Math.Max(0, Math.Min(value, Snapshot.Length));
                _index = 0;
                while (_index < _tokens.Count - 1 && _tokens[_index].EndOffset <= _offset)
                {
                    _index++;
                }
            }
        }

        public ITextSnapshotLine SnapshotLine
        {
            get { return Snapshot.Lines[Snapshot.OffsetToPosition(_offset).Line]; }
        }

        public bool GoToNextToken()
        {
            if (_index + 1 >= _tokens.Count)
            {
                MoveTo(_tokens.Count);
                return false;
            }

            MoveTo(_index + 1);
            return true;
        }

        public bool GoToNextTokenWithId(int id)
        {
            return GoToNextToken(token => token.Id == id);
        }

        public bool GoToNextTokenWithKey(string key)
        {
            return GoToNextToken(token => token.Key == key);
        }

        public bool GoToPreviousToken()
        {
            if (_index <= 0)
            {
                return false;
            }

            MoveTo(_index - 1);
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
            int index = Math.Min(_index, _tokens.Count) - 1;
            while (index >= 0 && !predicate(_tokens[index]))
            {
                index--;
            }

            if (index < 0)
            {
                return false;
            }

            MoveTo(index);
            return true;
        }

        public bool GoToPreviousTokenWithId(int id)
        {
            return GoToPreviousToken(token => token.Id == id);
        }

        public bool GoToPreviousTokenWithKey(string key)
        {
            return GoToPreviousToken(token => token.Key == key);
        }

        public void GoToCurrentTokenStart()
        {
            if (Token != null)
            {
                _offset = Token.StartOffset;
            }
        }

        public IToken ReadToken()
        {
            IToken token = Token;
            if (_index < _tokens.Count)
            {
                MoveTo(_index + 1);
            }

            return token;
        }

        public IToken PeekToken()
        {
            return Token;
        }

        public IToken PeekTokenReverse()
        {
            return _index > 0 && _index <= _tokens.Count ? _tokens[_index - 1] : null;
        }

        public IToken ReadTokenReverse()
        {
            if (_index >= 0)
            {
                MoveTo(_index - 1);
            }

            return Token;
        }

        public char PeekCharacter()
        {
            return _offset < Snapshot.Length ? Snapshot.Text[_offset] : '\0';
        }

        public char PeekCharacterReverse()
        {
            return _offset > 0 ? Snapshot.Text[_offset - 1] : '\0';
        }

        public char ReadCharacterReverse()
        {
            if (_offset == 0)
            {
                return '\0';
            }

            Offset = _offset - 1;
            return Snapshot.Text[_offset];
        }

        private bool GoToNextToken(Func<IToken, bool> predicate)
        {
            int index = _index + 1;
            while (index < _tokens.Count && !predicate(_tokens[index]))
            {
                index++;
            }

            if (index >= _tokens.Count)
            {
                return false;
            }

            MoveTo(index);
            return true;
        }

        /// <summary>
        /// Moves to a token index; -1 and the token count stand before the start and past the end of the text.
        /// </summary>
        private void MoveTo(int index)
        {
            _index = index;
            _offset = index < 0 ? 0 : index >= _tokens.Count ? Snapshot.Length : _tokens[index].StartOffset;
        }

        private static IList<IToken> Tokenize(ITextSnapshot snapshot)
        {
            var document = snapshot.Document as ICodeDocument;
            var lexer = document == null || document.Language == null ? null : document.Language.GetLexer() as DynamicLexer;
            if (lexer != null)
            {
                return lexer.Tokenize(snapshot);
            }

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
