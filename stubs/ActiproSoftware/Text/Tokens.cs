// Stand-in for the tokens of the editor controls library (ActiproSoftware.Text.Lexing), written from the callers in 011
// (the BimlScript XML token and token readers): a token is a classified range of a snapshot.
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
    }
}
