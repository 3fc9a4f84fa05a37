// Stand-in for the tokens of the editor controls library (ActiproSoftware.Text.Lexing), written from the callers in 011
// (the BimlScript XML token and token readers, lexical scopes, structure matcher): a token is a classified range of a
// snapshot; a mergable token also tells which lexer (of a language merging several) read it.
using ActiproSoftware.Text.Lexing;

namespace ActiproSoftware.Text.Lexing
{
    public interface IToken
    {
        int Id { get; }

        string Key { get; }

        int StartOffset { get; }

        int EndOffset { get; }

        int Length { get; }

        TextPosition StartPosition { get; }

        TextPosition EndPosition { get; }

        TextRange TextRange { get; }

        /// <summary>
        /// The id of the lexical state the token was read in.
        /// </summary>
        int LexicalStateId { get; }
    }

    /// <summary>
    /// A token of a lexer that merges other languages' lexers: it tells which lexer read it and how it is classified.
    /// </summary>
    public interface IMergableToken : IToken
    {
        IMergableLexer Lexer { get; }

        IClassificationType ClassificationType { get; }
    }

    /// <summary>
    /// Reads the tokens of a text one after another.
    /// </summary>
    public interface ITokenReader
    {
        bool IsAtEnd { get; }

        IToken ReadToken();
    }
}

namespace ActiproSoftware.Text.Lexing.Implementation
{
    /// <summary>
    /// The offsets and positions of a token; derived classes give its id.
    /// </summary>
    public abstract class TokenBase : IToken
    {
        protected TokenBase(int startOffset, int length, TextPosition startPosition, TextPosition endPosition)
        {
            StartOffset = startOffset;
            Length = length;
            StartPosition = startPosition;
            EndPosition = endPosition;
        }

        public abstract int Id { get; }

        public virtual string Key
        {
            get { return null; }
        }

        public int StartOffset { get; private set; }

        public int Length { get; private set; }

        public int EndOffset
        {
            get { return StartOffset + Length; }
        }

        public TextPosition StartPosition { get; private set; }

        public TextPosition EndPosition { get; private set; }

        public TextRange TextRange
        {
            get { return new TextRange(StartOffset, EndOffset); }
        }

        public virtual int LexicalStateId
        {
            get { return 0; }
        }
    }

    /// <summary>
    /// A token read by a (possibly nested) lexer of a merged language.
    /// </summary>
    public class MergableToken : TokenBase, IMergableToken
    {
        private readonly int _id;
        private readonly string _key;
        private readonly int _lexicalStateId;

        public MergableToken(IMergableLexer lexer, int id, string key, IClassificationType classificationType, int lexicalStateId, int startOffset, int length, TextPosition startPosition, TextPosition endPosition)
            : base(startOffset, length, startPosition, endPosition)
        {
            Lexer = lexer;
            _id = id;
            _key = key;
            ClassificationType = classificationType;
            _lexicalStateId = lexicalStateId;
        }

        public IMergableLexer Lexer { get; private set; }

        public IClassificationType ClassificationType { get; private set; }

        public override int Id
        {
            get { return _id; }
        }

        public override string Key
        {
            get { return _key; }
        }

        public override int LexicalStateId
        {
            get { return _lexicalStateId; }
        }

        public override string ToString()
        {
            return Key + "[" + StartOffset + "," + EndOffset + ")";
        }
    }
}
