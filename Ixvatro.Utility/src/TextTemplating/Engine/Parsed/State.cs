namespace Ixvatro.Utility.TextTemplating.Engine.Parsed
{
    /// <summary>
    /// The kind of token the Tokenizer is in. Content must stay first: a new Tokenizer publishes
    /// the default value as its first state.
    /// </summary>
    public enum State
    {
        Content = 0,
        Directive,
        DirectiveName,
        DirectiveValue,
        DirectiveComment,
        Expression,
        Block,
        Helper,
        Comment,
        Eof
    }
}
