namespace Ixvatro.Windows.Controls.AstFramework.SyntaxEditor
{
    /// <summary>
    /// Ids of the C# lexer's tokens that the structure matcher pairs: brackets and multiline comments (the ids the
    /// indent provider and text formatter name as well), and the XML tags, CDATA, comments, doctypes, processing
    /// instructions and whitespace markers of XML documentation comments.
    /// </summary>
    public enum CSharpTokenType
    {
        MultilineComment = 10001,
        OpenCurlyBrace = 10002,
        CloseCurlyBrace = 10003,
        OpenParenthesis = 10004,
        CloseParenthesis = 10005,
        OpenSquareBrace = 10006,
        CloseSquareBrace = 10007,
        StartXmlTagBegin = 10200,
        StartXmlTagMiddle,
        StartXmlTagEnd,
        EndXmlTagBegin,
        EndXmlTagMiddle,
        EndXmlTagEnd,
        BeginXmlCData,
        EndXmlCData,
        BeginXmlComment,
        EndXmlComment,
        BeginXmlDoctype,
        EndXmlDoctype,
        BeginXmlPI,
        EndXmlPI,
        BeginXmlWhitespace,
        EndXmlWhitespace
    }
}
