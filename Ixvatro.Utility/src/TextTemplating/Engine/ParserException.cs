using Ixvatro.Utility.TextTemplating.Engine.Parsed;

namespace Ixvatro.Utility.TextTemplating.Engine
{
    /// <summary>
    /// Thrown by the Tokenizer when template text cannot be split into tags, for example when a
    /// tag is never closed. It is a ScriptSyntaxErrorException, so callers that report syntax
    /// errors by file and position catch it too.
    /// </summary>
    public class ParserException : ScriptSyntaxErrorException
    {
        public ParserException(string message, Location location)
            : base(message, location.FileName, location.Line, location.Column)
        {
            this.Location = location;
        }

        public Location Location { get; private set; }
    }
}
