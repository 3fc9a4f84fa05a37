namespace Ixvatro.Windows.Controls.AstFramework.SyntaxEditor
{
    using ActiproSoftware.Text.Languages.Xml.Implementation;

    /// <summary>
    /// Ids of the tokens that the structure matcher pairs: the C# lexer's brackets and multiline comments (the ids the
    /// indent provider and text formatter name as well), and the XML lexer's tags, CDATA, comments and processing
    /// instructions, which the BimlScript language lexes with the XML lexer. The XML lexer has no doctype or
    /// whitespace-marker tokens, so those ids are taken apart from every lexer's and never match.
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
        StartXmlTagBegin = XmlTokenId.StartTagStartDelimiter,
        StartXmlTagMiddle = XmlTokenId.StartTagName,
        StartXmlTagEnd = XmlTokenId.StartTagEndDelimiter,
        EndXmlTagBegin = XmlTokenId.EndTagStartDelimiter,
        EndXmlTagMiddle = XmlTokenId.EndTagName,
        EndXmlTagEnd = XmlTokenId.EndTagEndDelimiter,
        BeginXmlCData = XmlTokenId.CDataStartDelimiter,
        EndXmlCData = XmlTokenId.CDataEndDelimiter,
        BeginXmlComment = XmlTokenId.CommentStartDelimiter,
        EndXmlComment = XmlTokenId.CommentEndDelimiter,
        BeginXmlDoctype = 10206,
        EndXmlDoctype,
        BeginXmlPI = XmlTokenId.ProcessingInstructionStartDelimiter,
        EndXmlPI = XmlTokenId.ProcessingInstructionEndDelimiter,
        BeginXmlWhitespace = 10208,
        EndXmlWhitespace
    }
}
